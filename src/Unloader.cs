/*
 * Builds one XML export file from an ODBC database: a Settings block followed by charge, payment,
 * invoice, catalog, bank and retail sections, written plainly or as the string Common.Encrypt
 * returns. Run checks the settings, opens a connection and creates an XmlDocument. It then calls
 * the section builders in a fixed order. Each builder appends one element under Root holding a
 * Content child per result row, with one attribute per column. The builders share the cmd, xml and
 * root fields that Run fills, so they only work inside Run after the connection is open. Query
 * text comes from three builders that derive their date ranges from Period, and Test only opens
 * and closes a connection to report whether it succeeds.
 */
using System;
using System.Data.Odbc;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace EdelUploader
{
    /// <summary>
    /// Keeps the export settings fixed at construction and the command, document and Root element
    /// that one Run builds. Run recreates cmd, xml and root each time, so an instance can be run
    /// again.
    /// </summary>
    class Unloader
    {
        /// <summary>
        /// Report date from which every date range in the queries is derived; the queries read only
        /// its year, month and day. It is also what Common.LastDay is asked about when Run decides
        /// whether to add the living sections.
        /// </summary>
        private DateTime Period;
        /// <summary>
        /// Filename is the output path, ConnectionString is handed to OdbcConnection, and Version
        /// is copied into the Version attribute of Settings/Content. Check rejects a null or empty
        /// Filename or ConnectionString but does not look at Version.
        /// </summary>
        private readonly String Filename, ConnectionString, Version;
        /// <summary>
        /// When true, the document markup is passed through Common.Encrypt and written as text;
        /// when false, XmlDocument.Save writes it directly.
        /// </summary>
        private readonly bool EncryptData;
        /// <summary>
        /// The single command created from Run's open connection and shared by every section
        /// builder. Each builder sets CommandText and then executes, so calls must follow one
        /// another. It stays null until Run reaches CreateCommand.
        /// </summary>
        private OdbcCommand cmd;
        /// <summary>
        /// The document being built; it also creates every element and attribute, because nodes
        /// have to come from the document they are appended to.
        /// </summary>
        private XmlDocument xml;
        /// <summary>
        /// Root element of the document; each section builder appends its element here, so the
        /// order of sections in the file is the order of calls in Run.
        /// </summary>
        private XmlNode root;

        /// <summary>
        /// Only stores the settings; nothing is validated until Run calls Check. A missing path or
        /// connection string therefore shows up only as a message box when Run starts.
        /// </summary>
        public Unloader(DateTime period, String filename, String connectionString, String version, bool encryptData)
        {
            Period = period;
            Filename = filename;
            ConnectionString = connectionString;
            Version = version;
            EncryptData = encryptData;

            // The working objects start null and are created by Run; the private builders assume
            // Run has already set them.
            cmd = null;
            xml = null;
            root = null;
        }

        /// <summary>
        /// Builds and writes the export in one pass: validate, connect, fill the document section
        /// by section, release the command and connection, then save. A failed check or connection
        /// is reported in a message box and ends the method. A failing query leaves Run as an
        /// exception. In all three cases nothing is written to Filename.
        /// </summary>
        public void Run()
        {
            // Check shows its own message, so Run only has to stop here.
            if (!Check())
                return;

            // The connection is local to Run; only the command created from it is kept in a field.
            OdbcConnection cn = new OdbcConnection(ConnectionString);
            try
            {
                // Open is attempted before the try/finally further down, so a failed open returns
                // without ever reaching the finally block, where cmd would still be null.
                cn.Open();
            }
            catch (Exception ex)
            {
                // The driver's message text is shown as is, with an empty caption.
                MessageBox.Show(ex.Message, "", MessageBoxButtons.OK);
                return;
            }

            // Created only after a successful open; the finally block disposes it, so it never
            // outlives this Run.
            cmd = cn.CreateCommand();

            // Section building sits inside this try. If any section throws, the exception leaves
            // Run after the finally block, so the save and the success message below are skipped
            // and an existing output file is left as it was.
            try
            {
                // A new document for each Run, so a second Run does not add to the previous
                // output.
                xml = new XmlDocument();

                // создаём корневой элемент
                XmlNode xmldecl = xml.CreateXmlDeclaration("1.0", "UTF-8", null);
                // The XML declaration has to be the document's first child, so it is appended
                // before Root. Save writes it out, and it is also part of InnerXml in the
                // encrypted branch.
                xml.AppendChild(xmldecl);

                // Root is the single document element; every section builder reaches it through
                // the root field.
                root = xml.CreateElement("Root");
                xml.AppendChild(root);

                // общие настройки
                CreateXmlNode();

                // начисление за текущий день
                CreateXmlNode("Charges", false, false);

                // если период равен последнему дню месяца, то выгружаем данные на текущую дату и для проживающих на последнее число прошлого месяца
                if (Common.LastDay(Period))
                {
                    // Living charges for the current range: day 1 of Period's month through Period
                    // itself. Every row is tagged IsLiving=1.
                    CreateXmlNode("ChargesIsLiving", true, false);
                    // With lastMonth set, the range moves to the whole previous month. The query
                    // then keeps only rows whose DateOfUsing is that month's last day and whose
                    // Departure is later; the rows are still tagged IsLiving=1.
                    CreateXmlNode("ChargesIsLivingLastMonth", true, true);
                }

                // оплаты
                CreateXmlNode("Payments");

                // счета
                CreateXmlNode("Invoices");

                // справочник услуг
                CreateXmlNode("Catalogs");

                // платежи для банка
                CreateXmlNode("PaymentsBank");

                // начисление за текущий день
                CreateXmlNodeRetail("Retail", false, false);

                // если период равен последнему дню месяца, то выгружаем данные на текущую дату и для проживающих на последнее число прошлого месяца
                if (Common.LastDay(Period))
                {
                    // Same pair as the charges sections, but built from GetQueryTextRetail, so
                    // each row also carries the register account type and its name.
                    CreateXmlNodeRetail("RetailIsLiving", true, false);
                    // Previous-month retail rows, filtered the same way as
                    // ChargesIsLivingLastMonth.
                    CreateXmlNodeRetail("RetailIsLivingLastMonth", true, true);
                }
            }
            finally
            {
                // The whole document is already in memory, so the connection can be closed before the
                // file is written. A section query that fails releases the command and connection here too.
                cmd.Dispose();
                cn.Close();
            }

            // сохранение файла данных
            if (EncryptData)
            {
                // The encrypted branch serializes the whole document, declaration included,
                // through InnerXml and hands the string to Common.Encrypt. Whatever string comes
                // back is what gets stored.
                string text = Common.Encrypt(xml.InnerXml);
                // WriteAllText creates or overwrites Filename and writes the text in UTF-8.
                File.WriteAllText(Filename, text);
            }
            else
            {
                // Save writes the document to Filename, overwriting any existing file.
                xml.Save(Filename);
            }

            // Reached only when every section query and the file write have succeeded.
            MessageBox.Show("Файл данных сформирован.", "", MessageBoxButtons.OK);
        }

        /// <summary>
        /// Only opens and closes a connection with ConnectionString to report whether that works.
        /// It does not call Check, so an empty connection string goes straight to OdbcConnection.
        /// </summary>
        public void Test()
        {
            OdbcConnection cn = new OdbcConnection(ConnectionString);
            try
            {
                // Only Open is guarded; any failure it throws becomes a message box and the method
                // returns.
                cn.Open();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButtons.OK);
                return;
            }

            // Closed at once; nothing is queried.
            cn.Close();
            MessageBox.Show("Подключение прошло успешно.", "", MessageBoxButtons.OK);
        }

        #region Вспомогательные методы

        // проверка корректности данных для выгрузки
        private bool Check()
        {
            // Filename is tested first, so when both settings are empty only the file message
            // appears.
            if (String.IsNullOrEmpty(Filename))
            {
                MessageBox.Show("Не указан файл выгрузки.", "", MessageBoxButtons.OK);
                return false;
            }

            // Only null or empty is rejected here; any other string passes and is left to
            // OdbcConnection.
            if (String.IsNullOrEmpty(ConnectionString))
            {
                MessageBox.Show("Не указаны параметры подключения к АСУ Эдельвейс.", "", MessageBoxButtons.OK);
                return false;
            }

            // True lets Run go on to connect.
            return true;
        }

        // создание узла с настройками
        private void CreateXmlNode()
        {
            // формируем узел с настройками
            XmlNode settingsNode = xml.CreateElement("Settings");
            // Settings goes directly under Root and is the first section in the file, because Run
            // calls this overload before any data section.
            root.AppendChild(settingsNode);

            // формируем атрибуты для данных
            XmlNode contentNode = xml.CreateElement("Content");

            // Version is written exactly as the constructor received it.
            XmlAttribute attr = xml.CreateAttribute("Version");
            attr.Value = Version;
            contentNode.Attributes.Append(attr);

            // The attr variable is reused, but each CreateAttribute call returns a new node, so
            // attributes already appended are not changed.
            attr = xml.CreateAttribute("Period");
            // The yyyy-MM-dd format matches the dates placed in the queries.
            attr.Value = Period.ToString("yyyy-MM-dd");
            contentNode.Attributes.Append(attr);

            // Only the first row of juridical_persons is used; Hotel and City come from its first
            // two columns.
            cmd.CommandText = "SELECT title, hotelcity, inn FROM juridical_persons";
            OdbcDataReader rdr = cmd.ExecuteReader();
            // When the table is empty, Content keeps just Version and Period, and no error is
            // raised.
            if (rdr.Read())
            {
                attr = xml.CreateAttribute("Hotel");
                // The indexer returns DBNull for a database NULL, and its ToString is an empty
                // string, so a missing title becomes Hotel with an empty value.
                attr.Value = rdr[0].ToString();
                contentNode.Attributes.Append(attr);

                attr = xml.CreateAttribute("City");
                attr.Value = rdr[1].ToString();
                contentNode.Attributes.Append(attr);
            }
            // The reader is closed before the next section builder reuses cmd.
            rdr.Close();

            // Attributes keep the order of their Append calls: Version, Period, then Hotel and
            // City when a row was found.
            settingsNode.AppendChild(contentNode);
        }

        // формируем узел с данными по выгрузке
        private void CreateXmlNode(String nodeName)
        {
            // nodeName picks the query text. Run passes only Payments, Invoices, Catalogs and
            // PaymentsBank, each of which GetQueryText handles.
            cmd.CommandText = GetQueryText(nodeName);
            // The query runs before the section element is created, so a failing query adds
            // nothing to the document.
            OdbcDataReader rdr = cmd.ExecuteReader();

            // The section element is appended even when the query returns no rows, so an empty
            // section still appears in the file.
            XmlNode dataNode = xml.CreateElement(nodeName);
            root.AppendChild(dataNode);

            // One Content element per row, in the order set by the query's ORDER BY where it has
            // one.
            while (rdr.Read())
            {
                XmlNode contentNode = xml.CreateElement("Content");

                XmlAttribute attr;
                // Every column becomes an attribute, so the attribute set is exactly the query's
                // SELECT list.
                for (int i = 0; i < rdr.FieldCount; i++)
                {
                    // Attribute names are the column names the driver reports, so renaming an
                    // alias in the SQL renames the attribute in the file. If two columns share a
                    // name, XmlAttributeCollection.Append drops the earlier attribute and keeps
                    // the later one.
                    attr = xml.CreateAttribute(rdr.GetName(i));
                    // Values go through ToString. DBNull becomes an empty string, and dates and
                    // numbers use the current culture's default format, not the yyyy-MM-dd used
                    // for Period.
                    attr.Value = rdr[i].ToString();
                    contentNode.Attributes.Append(attr);
                }

                dataNode.AppendChild(contentNode);
            }

            // Closing the reader here lets the next builder reuse cmd.
            rdr.Close();
        }

        // формируем узел с данными по выгрузке
        private void CreateXmlNode(String nodeName, bool living, bool lastMonth)
        {
            // The living and lastMonth flags decide both the query branch and the date range;
            // nodeName only names the element.
            cmd.CommandText = GetQueryText(living, lastMonth);
            OdbcDataReader rdr = cmd.ExecuteReader();

            XmlNode dataNode = xml.CreateElement(nodeName);
            root.AppendChild(dataNode);

            while (rdr.Read())
            {
                XmlNode contentNode = xml.CreateElement("Content");

                XmlAttribute attr;
                for (int i = 0; i < rdr.FieldCount; i++)
                {
                    attr = xml.CreateAttribute(rdr.GetName(i));
                    attr.Value = rdr[i].ToString();
                    contentNode.Attributes.Append(attr);
                }

                // IsLiving is appended after the column attributes, so it is the last attribute of
                // each Content. Its value is the flag the section was built with, not a value read
                // from the row.
                attr = xml.CreateAttribute("IsLiving");
                attr.Value = living ? "1" : "0";
                contentNode.Attributes.Append(attr);

                dataNode.AppendChild(contentNode);
            }

            rdr.Close();
        }

        // формируем узел с данными по выгрузке
        private void CreateXmlNodeRetail(String nodeName, bool living, bool lastMonth)
        {
            // The loop and the IsLiving handling match CreateXmlNode(nodeName, living, lastMonth);
            // only the source of the query text differs.
            cmd.CommandText = GetQueryTextRetail(living, lastMonth);
            OdbcDataReader rdr = cmd.ExecuteReader();

            XmlNode dataNode = xml.CreateElement(nodeName);
            root.AppendChild(dataNode);

            while (rdr.Read())
            {
                XmlNode contentNode = xml.CreateElement("Content");

                XmlAttribute attr;
                for (int i = 0; i < rdr.FieldCount; i++)
                {
                    attr = xml.CreateAttribute(rdr.GetName(i));
                    attr.Value = rdr[i].ToString();
                    contentNode.Attributes.Append(attr);
                }

                // As in the charges sections, IsLiving repeats the living flag for every row.
                attr = xml.CreateAttribute("IsLiving");
                attr.Value = living ? "1" : "0";
                contentNode.Attributes.Append(attr);

                dataNode.AppendChild(contentNode);
            }

            rdr.Close();
        }

        // формируем текст запроса на получения данных
        private String GetQueryText(String nodeName)
        {
            // Every branch below assigns query, and the method returns it once at the end.
            string query;

            // первый день текущего месяца
            DateTime FirstDate = new DateTime(Period.Year, Period.Month, 1);

            // дата периода
            DateTime LastDate = new DateTime(Period.Year, Period.Month, Period.Day);

            // оплаты
            if (nodeName == "Payments")
            {
                // Payments: accountcontent rows with operationtypeid 13, 18 or 19, dated from day
                // 1 of Period's month through Period. Each row is joined to its paying company and
                // reservation. For type 19, debitbillid and creditbillid swap places between
                // accountid and registerid. ispayment is 1 for types 13 and 18 and 0 for 19. sum
                // is the negated price, so a stored price of -500 exports as 500. Only accounts
                // whose type id is in the list passed as {2} are kept, ordered by
                // accountcontentid.
                query = string.Format(@"
                    SELECT 
	                    accountcontentid,
	                    accountid,
                        bn, 
	                    ispayment,
	                    registerspartetypeid,
                        (SELECT name FROM accounttype WHERE id in (registerspartetypeid)) AS registerspartetypename,
	                    sum,
	                    operationname,
	                    dateofusing,
	                    personid,
	                    personname AS personfullname,
	                    ISNULL(persondocument, '') AS documentnumber,
	                    companyid,
	                    ISNULL(companyname, '') AS companyname,
	                    ISNULL(inn, '') AS inn,
	                    ISNULL(kpp, '') AS kpp,
	                    ISNULL(resnum, 0) AS reservnumber,
	                    ISNULL(arrival, DATE('1900-01-01')) AS arrival,
	                    ISNULL(departure, DATE('1900-01-01')) AS departure,
	                    ISNULL(roomnumber, '') AS roomnumber,
	                    ISNULL(fromaccountroom, '') AS fromaccountroom,
	                    hotelid,
	                    hotelname,
                        ISNULL((SELECT confirmationnumber FROM reserve WHERE id IN (SELECT reservid FROM admin.person WHERE id = personid)), '') as confirmnumber
                    FROM
	                    (SELECT 
		                    id AS accountcontentid,
		                    (IF operationtypeid IN (19) THEN debitbillid ELSE creditbillid ENDIF) AS accountid,
		                    (IF operationtypeid IN (19) THEN creditbillid ELSE debitbillid ENDIF) AS registerid,
		                    (IF operationtypeid IN (13,18) THEN 1 ELSE 0 ENDIF) AS ispayment,
		                    (-price) as sum,
		                    operationname,
		                    dateofusing,
		                    (SELECT isnsp FROM accounts WHERE id=accountid) AS bn,
		                    personid,
		                    (SELECT surname + ' ' + firstname + ' ' + reference1 FROM person WHERE id = personid) AS personname,
		                    (SELECT REPLACE(passtext, ' ', '') + REPLACE(passnumber, ' ', '') FROM person WHERE id = personid) AS persondocument,
		                    (SELECT payingcompanyid FROM person WHERE id = personid) AS payingcompanyid,
		                    (SELECT reservid FROM person WHERE id = personid) AS reservid,
		                    roomnumber,
		                    (SELECT juridicalpersid FROM accounts WHERE id = accountid) AS hotelid,
		                    (SELECT title FROM juridical_persons WHERE id = hotelid) AS hotelname,
		                    (SELECT fromaccountroom FROM artikel WHERE id = operationid) as fromaccountroom,
	                        (SELECT sparteid FROM accounts WHERE id = accountid) AS accountsparteid,
   	                        (SELECT accounttypeid FROM sparte WHERE id = accountsparteid) AS accountspartetypeid,
    	                    (SELECT sparteid FROM accounts WHERE id = registerid) AS registersparteid,
    	                    (SELECT accounttypeid FROM sparte WHERE id = registersparteid) AS registerspartetypeid
	                    FROM 
		                    accountcontent
	                    WHERE 
		                    operationtypeid in (13,18,19)
		                    AND dateofusing BETWEEN '{0}' AND '{1}'
                    ) AS content
                    LEFT JOIN
                    (SELECT
	                    permanentcompany.id AS companyid,
	                    permanentcompany.fullname as companyname,
	                    permanentcompany.inn as inn,
	                    permanentcompany.taxcode as kpp
                    FROM 
	                    permanentcompany
                    ) as c
                    ON
                    c.companyid = content.payingcompanyid
                    LEFT JOIN
                    (SELECT
	                    reserve.id AS reservid,
	                    reserve.resnum,
	                    reserve.arrival,
	                    reserve.departure
                    FROM 
	                    reserve
                    ) as r
                    ON
                    r.reservid = content.reservid
 
                    WHERE 
	                    accountspartetypeid in ({2})
                    ORDER BY
	                    accountcontentid
            ", FirstDate.ToString("yyyy-MM-dd"), LastDate.ToString("yyyy-MM-dd"), "1,7,8,9,22");
            }
            // услуги
            else if (nodeName == "Catalogs")
            {
                // Catalogs does not depend on Period. It lists each artikel name with a positive
                // groupid, one row per groupid and name pair, with groupname looked up from
                // artikelgroup. It is a plain literal, so it has no placeholders.
                query = @"
                    SELECT 
	                    groupid, 
	                    name,
	                    (select name from artikelgroup where id = groupid) as groupname
                    FROM artikel
                    WHERE 
	                    groupid > 0
                    GROUP BY 
	                    groupid,
	                    name 
                    ORDER BY 
	                    groupid,
	                    groupname
                ";
            }
            // Счета
            else if (nodeName == "Invoices")
            {
                // Invoices: reservations not deleted, with stateid 0 or 1, whose creation date
                // falls between day 1 of Period's month and Period. DATE drops the time, so
                // reservations created late on Period's day are included. Guest data comes only
                // from persons with paypercent 100. Accounts, company, hotel and room are
                // left-joined, so several matches multiply the rows and a reservation with none
                // still appears. sum comes from GETPACKPRICE, and the room number is cast to text
                // and trimmed.
                query = string.Format(@"
                    SELECT 
                        r.id AS accountcontentid,
                        a.bn AS bn,
                        p.personid,
                        p.personfullname,
                        p.documentnumber,
                        c.companyid,
                        c.inn,
                        c.kpp,
                        c.companyname,
                        r.resnum AS reservnumber,
                        GETPACKPRICE(r.id) AS sum,
                        r.arrival,
                        r.departure,
                        r.creationtime AS created,
                        TRIM(CAST(k.number AS VARCHAR(5))) AS roomnumber,
                        a.accountid,
                        j.hotelid,
                        j.hotelname
                    FROM admin.reserve AS r
                    LEFT JOIN
                        (SELECT
                            reservid, 
                            id AS personid,
                            surname + ' ' + firstname + ' ' + reference1 AS personfullname,
                            REPLACE(passtext,' ','') + REPLACE(passnumber,' ','') AS documentnumber,
                            payingcompanyid
                        FROM admin.person
                        WHERE paypercent = 100) AS p
                    ON r.id = p.reservid
                    LEFT JOIN
                        (SELECT 
                            ownerid,
                            id AS accountid,
                            isnsp AS bn,
                            juridicalpersid AS hotelid
                        FROM admin.accounts) AS a
                    ON p.personid = a.ownerid
                    LEFT JOIN
                        (SELECT 
                            id AS companyid,
                            inn,
                            taxcode AS kpp,
                            ISNULL(fullname, '') AS companyname
                        FROM admin.permanentcompany) AS c
                    ON p.payingcompanyid = c.companyid
                    LEFT JOIN
                        (SELECT 
                            id AS hotelid,
                            title AS hotelname
                        FROM admin.juridical_persons) AS j
                    ON a.hotelid = j.hotelid
                    LEFT JOIN
                        (SELECT 
                            room.number,
                            period.reservid
                        FROM 
                            admin.room AS room,
                            admin.period AS period
                        WHERE 
                            room.id = period.roomid) AS k
                    ON r.id = k.reservid
                    WHERE 
                        isdeleted = 0 
                        AND stateid IN (0,1) 
                        AND DATE(creationtime) BETWEEN '{0}' AND '{1}'
                    ORDER BY creationtime
            ", FirstDate.ToString("yyyy-MM-dd"), LastDate.ToString("yyyy-MM-dd"));
            }
            // Выгрузка для банка
            else if (nodeName == "PaymentsBank")
            {
                // PaymentsBank starts from the same charge rows as the living charges: operations
                // 10 to 12 in the month-to-date range with stateid 2 or 4, discounts added and
                // negative totals dropped. DISTINCT then reduces them to one row per reservation,
                // room, stay dates, payer and hotel. The room is fromaccountroom when that is not
                // empty, and payer is the company name when bn is 1, otherwise the person's name.
                // The doubled quote in the verbatim string reaches SQL as one double-quote
                // character, so those REPLACE calls strip double quotes. Reservation number 0 is
                // excluded.
                query = string.Format(@"
                    SELECT DISTINCT
                        reservnumber,
                        (IF fromaccountroom IN ('') THEN roomnumber ELSE fromaccountroom ENDIF) AS roomnumber,
                        arrival,
                        departure,
                        (IF bn IN (1) THEN REPLACE(companyname, '""', '') ELSE REPLACE(personfullname, '""', '') ENDIF) AS payer,
                        REPLACE(hotelname, '""', '') AS hotelname
                    FROM
                        (SELECT
                            accountcontentid,
                            bn,
                            personfullname,
                            REPLACE(companyname, ',', '.') AS companyname,
                            resnumguest AS reservnumber,
                            arrival,
                            departure,
                            roomnumber,
                            fromaccountroom,
                            (SELECT juridicalpersid FROM accounts WHERE id = debitbillid) AS hotelid,
                            (SELECT title FROM juridical_persons WHERE id = hotelid) AS hotelname
                        FROM
                            (SELECT
                                ISNULL(d.discount, 0) AS disc,
                                total + disc AS totalwithdiscount,
                                *
                            FROM
                                (SELECT
                                    id AS accountcontentid,
                                    ISNULL((SELECT resnum FROM admin.reserve WHERE id IN(SELECT reservid FROM admin.person WHERE id = payerid)), 0) AS resnumguest,
                                    (SELECT ownerid FROM accounts WHERE id = debitbillid) AS payerid,
        		                    (SELECT surname + ' ' + firstname + ' ' + reference1 FROM admin.person WHERE id = content.personid) AS personfullname,
                                    periods.isnsp AS bn,
        		                    debitbillid,
        		                    quant,
        		                    (price * quant * percent / 100) AS total,
                                    arrival,
                                    departure,
                                    roomnumber,
          		                    (SELECT fromaccountroom FROM admin.artikel WHERE id = operationid) AS fromaccountroom
                                FROM
                                    admin.accountcontent AS content
                                LEFT JOIN
                                    (SELECT
                                        reserve.id AS reservid,
                                        reserve.resnum,
                                        person.id AS payerid,
                                        accounts.id AS accountid,
                                        accounts.isnsp AS isnsp,
                                        arrival,
                                        departure,
                                        reserve.stateid
                                    FROM
                                        admin.reserve,
                                        admin.person,
                                        admin.accounts
                                    WHERE
                                        reserve.id = person.reservid
                                        AND person.id = accounts.ownerid
                                        AND(reserve.id > 0, 10)
                                        AND(person.id > 0, 10)
                                        AND reserve.isdeleted IN(0)
                                    UNION ALL
                                    SELECT DISTINCT
                                        0,
                                        0,
                                        p.id,
                                        accounts.id,
                                        accounts.isnsp,
                                        (SELECT arrival FROM admin.GroupInfo WHERE id = p.groupmasterid),
                	                    (SELECT departure FROM admin.GroupInfo WHERE id = p.groupmasterid),
                	                    (SELECT stateid FROM admin.GroupInfo WHERE id = p.groupmasterid)
             	                    FROM
                                        admin.person AS p, 
                                        admin.accounts
                                        KEY JOIN admin.sparte
                                    WHERE
                                        p.id = ownerid
                                        AND(p.id > 0, 10)
                                        AND accounttypeid = 8
                                        AND groupmasterid > 0
        	                    ) AS periods
                                ON
                                    periods.accountid = content.debitbillid
                                WHERE dateofusing BETWEEN '{0}' AND '{1}'
                                    AND stateid IN(2, 4)
                                    AND isgroup IN(0, 1)
                                    AND operationtypeid IN(10, 11, 12)
                                    AND moneyback IN(0)
        	                    ) AS revenue
                            LEFT JOIN
                                (SELECT
                                     price * quant * percent / 100 AS discount,
                                     discounton,
                                     quant as dquant
                                FROM
                                    admin.accountcontent
                                WHERE
                                    discounton > 0
                                    AND operationtypeid IN(10, 11, 12)
    		                    ) AS d
                            ON
                                revenue.accountcontentid = d.discounton
                                AND revenue.quant = d.dquant
                            WHERE
                                totalwithdiscount >= 0
 	                    ) AS revenuewithdiscount
                    LEFT JOIN
                        (SELECT
                            p.id payerpersonid,
                            p.surname+' ' + p.firstname + ' ' + p.reference1 AS payerfullname,
                            ISNULL(company.fullname, '') AS companyname
                         FROM
                            admin.person AS p
                         LEFT JOIN
                            admin.permanentcompany AS company
                        ON
                            p.payingcompanyid = company.id
                        ) AS payers
                    ON
                        revenuewithdiscount.payerid = payers.payerpersonid
                    ) AS all_revenue_with_sale_points
                    WHERE
                        reservnumber NOT IN(0)
                    ORDER BY
                        arrival, departure            
                ", FirstDate.ToString("yyyy-MM-dd"), LastDate.ToString("yyyy-MM-dd"));
            }
            else
            {
                // Any other nodeName yields an empty query text.
                query = "";
            }

            return query;
        }

        // формируем текст запроса на получения данных
        private String GetQueryText(bool living, bool lastMonth)
        {
            // First day current mouth
            DateTime FirstDate = new DateTime(Period.Year, Period.Month, 1);

            // Period date
            // Rebuilding the date from its parts drops the time of day, so the range end is
            // Period's date itself.
            DateTime LastDate = new DateTime(Period.Year, Period.Month, Period.Day);

            // Show data last month
            String addition = "";
            // lastMonth moves the range back one month and builds an extra WHERE clause. That
            // clause is inserted only into the living query, and Run never passes lastMonth
            // without living.
            if (lastMonth)
            {
                // LastDate has to be set before FirstDate changes. FirstDate is still day 1 of
                // Period's month, so one day earlier is the last day of the previous month,
                // whether that month has 28 or 31 days. Swapping these two lines would move
                // LastDate to the end of the month before that.
                LastDate = FirstDate.AddDays(-1);
                // AddMonths on day 1 never has to clamp the day, so FirstDate becomes day 1 of the
                // previous month, and together with LastDate the range covers that whole month.
                FirstDate = FirstDate.AddMonths(-1);
                // Both {0} places take the previous month's last day: rows must be dated that day
                // and depart after it. The clause filters the outer all_revenue_with_sale_points
                // result, where DateOfUsing and Departure are output columns.
                addition = String.Format("WHERE DateOfUsing = '{0}' AND Departure > '{0}'", LastDate.ToString("yyyy-MM-dd"));
            }

            String query;
            // The living branch filters charges by dateofusing with stateid 2 or 4. The other
            // branch filters by departure with stateid 4 and adds a second UNION ALL part.
            if (living)
            {
                // Living charges: operations 10, 11 and 12 with MoneyBack 0 and isgroup 0 or 1,
                // dated in the range. They are charged to accounts reached through a reservation
                // that is not deleted, or, via the UNION ALL, to group master accounts of account
                // type 8 carrying the group's dates. Total is price * quant * percent / 100,
                // multiplied before dividing. Matching discount rows (same discounton id and
                // quant) are added, and negative results are dropped. Example: price 1000, quant
                // 2, percent 50 gives 1000, and a discount row worth -400 makes sum 600. {2}
                // receives the last-month clause or nothing.
                query = String.Format(@"
                SELECT
	                *
                FROM 
	                (SELECT
		                accountcontentid,
                        accountid,
		                bn,
		                personid,
		                personfullname,
		                (SELECT replace(passtext,' ','') + replace(passnumber,' ','') FROM admin.person WHERE id in (CASE WHEN groupnumber = 0 THEN payerid ELSE personid END)) AS documentnumber,
		                CompanyID AS companyid,
		                inn,
		                kpp,
		                REPLACE(CompanyName, ',', '.') AS companyname,
		                ISNULL((SELECT resnum FROM admin.reserve WHERE id IN (SELECT reservid FROM admin.person WHERE id in (CASE WHEN groupnumber = 0 THEN payerid ELSE personid END))), 0) AS reservnumber,
		                operationgroupid,
		                operationid,
		                operationname,
		                Quant AS quantity,
		                TotalWithDiscount AS sum,
		                dateofusing,
		                arrival,
		                departure,
		                roomnumber,
		                fromaccountroom,
		                (SELECT juridicalpersid FROM accounts WHERE id = DebitBillID) AS hotelid, 
		                (SELECT title FROM juridical_persons WHERE id = hotelid) AS hotelname,
                		(SELECT accounttypeid FROM sparte WHERE id IN (SELECT sparteid FROM accounts WHERE id = debitbillid)) AS accounttypeid,
                        ISNULL((SELECT groupnum FROM groupinfo WHERE id in (SELECT groupmasterid FROM admin.person WHERE id = payerid)), 0) as groupnumber,
                        ISNULL((CASE WHEN ISNULL(fromaccountroom,'') <> '' THEN (SELECT section FROM room WHERE number = fromaccountroom) ELSE (SELECT section FROM room WHERE number = roomnumber) END),0) as sectionid,
                        isgroup,
                        groupid,
                        ISNULL((SELECT confirmationnumber FROM reserve WHERE id IN (SELECT reservid FROM admin.person WHERE id = personid)), '') as confirmnumber
	                FROM
		                (SELECT
    		                ISNULL(d.discount, 0) AS disc,
    		                total + disc AS TotalWithDiscount,
    		                *
		                FROM
    		                (SELECT
        		                id AS AccountContentid,
                                debitbillid as accountid,
        		                (SELECT ownerid FROM accounts WHERE id = debitbillid) AS PayerID,
		        		        content.personid AS personid,
		        		        (select surname + ' ' + firstname + ' ' + reference1 from admin.person where id = content.personid) AS personfullname,
        		                periods.isnsp AS bn,
        		                debitbillid,
        		                operationid,
        		                REPLACE(operationname, ',', '.') AS operationname,
        		                price,
        		                quant,
        		                (price * quant * percent/100) AS Total,
        		                dateofusing,
        		                arrival,
        		                departure,
        		                roomnumber,
        		                (SELECT groupid FROM admin.artikel WHERE ID = operationid) AS OperationGroupID,
        		                (SELECT fromaccountroom FROM admin.artikel WHERE ID = operationid) AS FromAccountRoom,
                                isgroup,
                                groupid
    		                FROM
        		                Admin.accountcontent AS content
    		                LEFT JOIN
        		                (SELECT
            		                Reserve.ID AS reservid,
            		                reserve.resnum,
            		                Person.ID AS payerid,
            		                Accounts.id AS accountid,
            		                Accounts.isnsp AS isnsp,
            		                Arrival,
            		                Departure,
            		                reserve.stateid
            	                FROM
                	                admin.Reserve,
                	                admin.Person,
                	                admin.Accounts
            	                WHERE
                	                Reserve.ID = Person.ReservID
                	                AND person.id = accounts.ownerid
                	                AND (Reserve.ID > 0,10)
                	                AND (Person.ID > 0,10)
                                    AND reserve.isdeleted=0
            	                UNION ALL
              	                SELECT distinct
                	                0,
                	                0,
                	                P.ID,
                	                Accounts.id,
                	                Accounts.isnsp,
                	                (SELECT Arrival from admin.GroupInfo where ID = P.GroupMasterID),
                	                (SELECT Departure from admin.GroupInfo where ID = P.GroupMasterID) as Departure,
                	                (SELECT stateid from admin.GroupInfo where ID = P.GroupMasterID)
             	                FROM
                	                admin.Person AS P, admin.Accounts
                	                key join admin.Sparte
            	                WHERE
                	                P.ID = OwnerID
                	                and(P.ID > 0,10)
                	                and AccountTypeID = 8
                	                and GroupMasterID > 0
        	                ) AS periods
        	                ON
            	                periods.accountid = content.debitbillid
        	                WHERE dateofusing BETWEEN '{0}' AND '{1}'
            	                AND stateid IN (2, 4)
            	                AND isgroup IN (0, 1)
            	                AND operationtypeid IN (10, 11, 12)
            	                AND MoneyBack = 0
        	                ) AS revenue
	            	LEFT JOIN
    	            		(SELECT
    	               		    price * quant * percent/100 AS discount,
	        				discounton,
	        				quant as dquant
    	            		FROM 
	        				Admin.ACCOUNTCONTENT
	            		WHERE 
	        				discounton > 0
                                AND operationtypeid IN (10, 11, 12)
	            		) AS d
	        		ON
	            		revenue.AccountContentid = d.discounton 
	        			AND revenue.quant = d.dquant	
		                WHERE 
			                TotalWithDiscount >= 0
	                ) AS revenueWithDiscount
                LEFT JOIN
	                (SELECT
    	                p.id PayerPersonID,
    	                p.surname+' '+p.firstname+' '+p.reference1 AS PayerFullName,
    	                company.inn AS INN,
		                company.TaxCode AS KPP,
    	                ISNULL(company.fullname, '') AS CompanyName,
    	                p.PAYINGCOMPANYID AS CompanyID
 	                FROM
    	                Admin.PERSON AS p
 	                LEFT JOIN
    	                Admin.PERMANENTCOMPANY AS company
	                ON
    	                p.PAYINGCOMPANYID=company.id) AS payers
                ON
	                revenueWithDiscount.payerid = payers.payerpersonid
                ) AS all_revenue_with_sale_points
                {2}", FirstDate.ToString("yyyy-MM-dd"), LastDate.ToString("yyyy-MM-dd"), addition);
            }
            else
            {
                // Non-living charges have two UNION ALL parts. The first keeps operations 10 to 12
                // on reservation or group accounts whose departure falls in the range with stateid
                // 4, with the same discount handling as the living query. The second adds invoiced
                // charges (invoicenumber above 0) dated in the range, on person accounts whose
                // type id is in the list passed as {2}. In that part the stay dates are a fixed
                // date literal, room is empty, personid is the payer, and a banquet company, when
                // one is found, replaces the payer's company. Column names come from the first
                // SELECT, so the bare 0 fills sectionid.
                query = String.Format(@"
                SELECT
	                * 
                FROM
	                (SELECT
		                accountcontentid,
                        accountid,
		                bn,
		                personid,
		                personfullname,
		                (SELECT replace(passtext,' ','') + replace(passnumber,' ','') FROM admin.person WHERE id in (CASE WHEN groupnumber = 0 THEN payerid ELSE personid END)) AS documentnumber,
		                companyid,
		                inn,
		                kpp,
		                REPLACE(CompanyName, ',', '.') AS companyname,
		                ISNULL((SELECT resnum FROM admin.reserve WHERE id IN (SELECT reservid FROM admin.person WHERE id in (CASE WHEN groupnumber = 0 THEN payerid ELSE personid END))), 0) AS reservnumber,
		                operationgroupid,
		                operationid,
		                operationname,
		                Quant AS quantity,
		                TotalWithDiscount AS sum,
		                dateofusing,
		                arrival,
		                departure,
		                roomnumber,
		                fromaccountroom,
		                (SELECT juridicalpersid FROM accounts WHERE id = DebitBillID) AS hotelid, 
		                (SELECT title FROM juridical_persons WHERE id = hotelid) AS hotelname,
                		(SELECT accounttypeid FROM sparte WHERE id IN (SELECT sparteid FROM accounts WHERE id = debitbillid)) AS accounttypeid,
                        ISNULL((SELECT groupnum FROM groupinfo WHERE id in (SELECT groupmasterid FROM admin.person WHERE id = payerid)), 0) as groupnumber,
                        ISNULL((CASE WHEN ISNULL(fromaccountroom,'') <> '' THEN (SELECT section FROM room WHERE number = fromaccountroom) ELSE (SELECT section FROM room WHERE number = roomnumber) END),0) as sectionid,
                        isgroup,
                        groupid,
                        ISNULL((SELECT confirmationnumber FROM reserve WHERE id IN (SELECT reservid FROM admin.person WHERE id = personid)), '') as confirmnumber
	                FROM
		                (SELECT
    		                ISNULL(d.discount, 0) AS disc,
    		                total + disc AS TotalWithDiscount,
    		                *
		                FROM
    		                (SELECT
        		                id AS AccountContentid,
                                debitbillid as accountid,
        		                (SELECT ownerid FROM accounts WHERE id = debitbillid) AS PayerID,
		        		        content.personid AS personid,
		        		        (select surname + ' ' + firstname + ' ' + reference1 from admin.person where id = content.personid) AS personfullname,
        		                periods.isnsp AS bn,
        		                debitbillid,
        		                operationid,
        		                REPLACE(operationname, ',', '.') AS operationname,
        		                price,
        		                quant,
        		                price * quant * percent/100 AS Total,
        		                dateofusing,
        		                arrival,
        		                departure,
        		                roomnumber,
        		                (SELECT groupid FROM admin.artikel WHERE ID = operationid) AS operationgroupid,
        		                (SELECT fromaccountroom FROM admin.artikel WHERE ID = operationid) AS fromaccountroom,
                                isgroup,
                                groupid
    		                FROM
        		                Admin.accountcontent AS content
    		                LEFT JOIN
        		                (SELECT
            		                Reserve.ID AS reservid,
            		                reserve.resnum,
            		                Person.ID AS payerid,
            		                Accounts.id AS accountid,
            		                Accounts.isnsp AS isnsp,
            		                Arrival,
            		                Departure,
            		                reserve.stateid
            	                FROM
                	                admin.Reserve,
                	                admin.Person,
                	                admin.Accounts
            	                WHERE
                	                Reserve.ID = Person.ReservID
                	                AND person.id = accounts.ownerid
                	                AND (Reserve.ID > 0,10)
                	                AND (Person.ID > 0,10)
            	                UNION ALL
              	                SELECT DISTINCT
               	                0,
               	                0,
               	                P.ID,
               	                Accounts.id,
               	                Accounts.isnsp,
               	                (SELECT Arrival FROM admin.GroupInfo WHERE ID = P.GroupMasterID),
               	                (SELECT Departure FROM admin.GroupInfo WHERE ID = P.GroupMasterID) AS Departure,
               	                (SELECT stateid FROM admin.GroupInfo WHERE ID = P.GroupMasterID)
             	                FROM
               	                admin.Person AS P, 
				                admin.Accounts
               	                KEY JOIN admin.Sparte
            	                WHERE
               	                    P.ID = OwnerID
                	                AND (P.ID > 0,10)
                	                AND AccountTypeID = 8
                	                AND GroupMasterID > 0
        		                ) AS periods
        	                ON
           	                periods.accountid = content.debitbillid
        	                WHERE departure BETWEEN '{0}' AND '{1}'
           	                AND stateid = 4
           	                AND isgroup in (0, 1)
            	                AND operationtypeid in (10, 11, 12)
            	                AND MoneyBack = 0
        	                ) AS revenue
	            	    LEFT JOIN
    	            		    (SELECT
    	               		        price * quant * percent/100 AS discount,
	        				    discounton,
	        				    quant as dquant
    	            		    FROM 
	        				    Admin.ACCOUNTCONTENT
	            		    WHERE 
	        				    discounton > 0
                                    AND operationtypeid IN (10, 11, 12)
	            		    ) AS d
	        		    ON
	            		    revenue.AccountContentid = d.discounton 
	        			    AND revenue.quant = d.dquant	
			                WHERE 
				                TotalWithDiscount >= 0
		                ) AS revenueWithDiscount
	                LEFT JOIN
		                (SELECT
    		                p.id PayerPersonID,
    		                p.surname+' '+p.firstname+' '+p.reference1 AS PayerFullName,
    		                company.inn AS inn,
    		                company.TaxCode AS kpp,
    		                ISNULL(company.fullname, '') AS CompanyName,
    		                p.PAYINGCOMPANYID AS CompanyID
 		                FROM
    		                Admin.PERSON AS p
 		                LEFT JOIN
    		                Admin.PERMANENTCOMPANY AS company
		                ON
    		                p.PAYINGCOMPANYID = company.id) AS payers
	                ON
		                revenueWithDiscount.payerid = payers.payerpersonid
	                UNION ALL
	                SELECT
		                accountcontentid,
                        accountid,
		                bn,
		        		PayerID AS personid,
		        		REPLACE(PayerFullName, ',', '.') AS personfullname,
		                (SELECT replace(passtext,' ','') + replace(passnumber,' ','') FROM admin.person WHERE id in (CASE WHEN groupnumber = 0 THEN payerid ELSE personid END)) AS documentnumber,
                        (IF bcompanyid > 0 THEN bcompanyid ELSE companyid ENDIF) AS companyid,
		                inn,
		                kpp,
                        REPLACE((IF bcompanyid > 0 THEN bcompanyname ELSE companyname ENDIF), ',', '.') AS companyname,
		                ISNULL((SELECT resnum FROM admin.reserve WHERE id IN (SELECT reservid FROM admin.person WHERE id in (CASE WHEN groupnumber = 0 THEN payerid ELSE personid END))), 0) AS reservnumber,
		                operationgroupid,
		                operationid,
		                operationname,
		                Quant AS quantity,
		                TotalWithDiscount AS sum,
		                dateofusing,
		                arrival,
		                departure,
		                roomnumber,
		                fromaccountroom,
		                (SELECT juridicalpersid FROM accounts WHERE id = DebitBillID) AS hotelid, 
		                (SELECT title FROM juridical_persons WHERE id = hotelid) AS hotelname,
                		(SELECT accounttypeid FROM sparte WHERE id IN (SELECT sparteid FROM accounts WHERE id = debitbillid)) AS accounttypeid,
                        ISNULL((SELECT groupnum FROM groupinfo WHERE id in (SELECT groupmasterid FROM admin.person WHERE id = payerid)), 0) as groupnumber,
                        0,
                        isgroup,
                        groupid,
                        ISNULL((SELECT confirmationnumber FROM reserve WHERE id IN (SELECT reservid FROM admin.person WHERE id = personid)), '') as confirmnumber
	                FROM
		                (SELECT
    		                ISNULL(d.discount, 0) AS disc,
    		                total + disc AS TotalWithDiscount,
    		                *
		                FROM
    		                (SELECT
        		                id AS AccountContentid,
                                debitbillid as accountid,
        		                debitbillid AS DebitBillID,
        		                (SELECT ownerid FROM accounts WHERE id = debitbillid) AS PayerID,
        		                periods.isnsp AS bn,
        		                (SELECT surname + ' ' + firstname + ' ' + reference1 FROM admin.person WHERE id = PayerID) AS PayerFullName,
		        		        0 AS personid,
		        		        '' AS personfullname,
        		                (select groupid from admin.artikel where ID = operationid) AS operationgroupid,
        		                operationid,
        		                REPLACE(operationname, ',', '.') AS operationname,
        		                price,
        		                quant,
        		                price * quant * percent/100 AS Total,
        		                dateofusing,
        		                date('1900-01-01') AS Arrival,
        		                date('1900-01-01') AS Departure,
        		                '' AS RoomNumber,
        		                (SELECT fromaccountroom FROM admin.artikel WHERE ID = operationid) AS fromaccountroom,
                                ISNULL(bcompanyid, 0) as bcompanyid,
                                ISNULL(bcompanyname, '') as bcompanyname,
                                isgroup,
                                groupid
    		                FROM
        		                Admin.accountcontent AS content
		                LEFT JOIN
			                (SELECT
				                Accounts.id AS accountid,
				                Accounts.isnsp AS isnsp
			                FROM
				                admin.Accounts
			                ) AS periods
		                ON
			                periods.accountid = content.debitbillid
		                LEFT JOIN
			                (SELECT
				                a.id as bcompanyid, 
                                a.name as bcompanyname,
                                d.ownerid as payerid,
                                d.id as accountid
			                FROM
				                admin.permanentcompany as a,
                                admin.banquetperson as b,
                                admin.banquetreserv as c,
                                admin.accounts as d
                            WHERE
                                a.id = b.permcompanyid
                                AND b.id = c.orgpersid
                                AND c.payingpersonid = d.ownerid
			                ) AS br
		    ON
			    br.accountid = content.debitbillid
    	                WHERE
        	                dateofusing BETWEEN '{0}' AND '{1}'
        	                AND isgroup IN (0, 1)
        	                AND operationtypeid in (10, 11, 12)
        	                AND MoneyBack = 0
        	                AND debitbillid IN 
				                (SELECT distinct
					                Accounts.id AS accountid
				                FROM
					                admin.Person AS P, 
					                admin.Accounts
					                KEY JOIN admin.Sparte
				                WHERE
					                P.ID = OwnerID
					                AND (P.ID > 0,10)
					                AND AccountTypeID IN ({2})
				                )
        	                AND invoicenumber > 0
    	                ) AS revenue
	            	LEFT JOIN
    	            		(SELECT
    	               		    price * quant * percent/100 AS discount,
				discounton,
				quant as dquant
    	            		FROM 
					Admin.ACCOUNTCONTENT
	            		WHERE 
					discounton > 0
                                AND operationtypeid IN (10, 11, 12)
	            		) AS d
	        		ON
	            		revenue.AccountContentid = d.discounton 
				AND revenue.quant = d.dquant	
	                ) AS revenueWithDiscount
	                LEFT JOIN
		                (SELECT
			                p.id PayerPersonID,
			                company.inn AS INN,
			                company.TaxCode AS KPP,
			                ISNULL(company.fullname, '') AS CompanyName,
			                p.PAYINGCOMPANYID AS CompanyID
		                FROM
			                Admin.PERSON AS p
		                LEFT JOIN
			                Admin.PERMANENTCOMPANY AS company
		                ON
			                p.PAYINGCOMPANYID = company.id
		                ) AS payers
	                ON
		                revenueWithDiscount.payerid = payers.payerpersonid
                ) AS all_revenue_with_sale_points
                ", FirstDate.ToString("yyyy-MM-dd"), LastDate.ToString("yyyy-MM-dd"), "9,22");
            }

            // In both queries, the document and reservation numbers come from the payer's person
            // when groupnumber is 0 and from the row's own person otherwise.
            return query;
        }

        // формируем текст запроса на получения данных
        private String GetQueryTextRetail(bool living, bool lastMonth)
        {
            // First day current mouth
            DateTime FirstDate = new DateTime(Period.Year, Period.Month, 1);

            // Period date
            // Rebuilding the date from its parts drops the time of day, so the range end is
            // Period's date itself.
            DateTime LastDate = new DateTime(Period.Year, Period.Month, Period.Day);

            // Show data last month
            String addition = "";
            // Same date logic as GetQueryText(living, lastMonth): with lastMonth the range becomes
            // the whole previous month, and the boundary clause goes only into the living query.
            if (lastMonth)
            {
                // The order matters as in the charges builder: LastDate is taken from the
                // FirstDate that has not yet been moved back.
                LastDate = FirstDate.AddDays(-1);
                FirstDate = FirstDate.AddMonths(-1);
                // The same last-day clause as for ChargesIsLivingLastMonth, applied to the outer
                // retail result.
                addition = String.Format("WHERE DateOfUsing = '{0}' AND Departure > '{0}'", LastDate.ToString("yyyy-MM-dd"));
            }

            String query;
            // living selects by dateofusing with stateid 2 or 4; otherwise rows are selected by
            // departure with stateid 4, plus the invoiced UNION ALL part.
            if (living)
            {
                // Retail rows differ from the living charges query in three ways. reservnumber is
                // the payer's own reservation (ResNumGuest), and documentnumber is always the
                // payer's. Each row also carries registerspartetypeid: the account type of the
                // debit account of any accountcontent row whose creditbillid equals this row's
                // debitbillid and whose invoicenumber matches. That type becomes 2 when bn is 1
                // and 0 when nothing matches, and its name comes from accounttype. Several
                // matching rows produce several output rows.
                query = String.Format(@"
                SELECT
	                *
                FROM 
	                (SELECT
		                accountcontentid,
                        accountid,
		                bn,
		                personid,
		                personfullname,
		                (SELECT replace(passtext,' ','') + replace(passnumber,' ','') FROM admin.person WHERE id = PayerID) AS documentnumber,
		                CompanyID AS companyid,
		                inn,
		                kpp,
		                REPLACE(CompanyName, ',', '.') AS companyname,
		                ResNumGuest AS reservnumber,
		                operationgroupid,
		                operationid,
		                operationname,
		                Quant AS quantity,
		                TotalWithDiscount AS sum,
		                dateofusing,
		                arrival,
		                departure,
		                roomnumber,
		                fromaccountroom,
		                (SELECT juridicalpersid FROM accounts WHERE id = DebitBillID) AS hotelid, 
		                (SELECT title FROM juridical_persons WHERE id = hotelid) AS hotelname,
                		(SELECT accounttypeid FROM sparte WHERE id IN (SELECT sparteid FROM accounts WHERE id = debitbillid)) AS accounttypeid,
                        ISNULL((SELECT groupnum FROM groupinfo WHERE id in (SELECT groupmasterid FROM admin.person WHERE id = payerid)), 0) as groupnumber,
                        ISNULL((CASE WHEN ISNULL(fromaccountroom,'') <> '' THEN (SELECT section FROM room WHERE number = fromaccountroom) ELSE (SELECT section FROM room WHERE number = roomnumber) END),0) as sectionid,
                        isgroup,
                        groupid,
                        ISNULL((SELECT confirmationnumber FROM reserve WHERE id IN (SELECT reservid FROM admin.person WHERE id = personid)), '') as confirmnumber,
		                ISNULL((IF bn IN (1) THEN 2 ELSE registerspartetypeid ENDIF), 0) AS registerspartetypeid,
		                ISNULL((SELECT name FROM accounttype WHERE id in (registerspartetypeid)), '') AS registerspartetypename
	                FROM
		                (SELECT
    		                ISNULL(d.discount, 0) AS disc,
    		                total + disc AS TotalWithDiscount,
    		                *
		                FROM
    		                (SELECT
        		                id AS AccountContentid,
                                debitbillid as accountid,
        		                ISNULL((SELECT resnum FROM admin.reserve WHERE id IN (SELECT reservid FROM admin.person WHERE id = PayerID)), 0) AS ResNumGuest,
        		                (SELECT ownerid FROM accounts WHERE id = debitbillid) AS PayerID,
		        		        content.personid AS personid,
		        		        (select surname + ' ' + firstname + ' ' + reference1 from admin.person where id = content.personid) AS personfullname,
        		                periods.isnsp AS bn,
        		                debitbillid,
        		                operationid,
        		                REPLACE(operationname, ',', '.') AS operationname,
        		                price,
        		                quant,
        		                (price * quant * percent/100) AS Total,
        		                dateofusing,
        		                arrival,
        		                departure,
        		                roomnumber,
        		                (SELECT groupid FROM admin.artikel WHERE ID = operationid) AS OperationGroupID,
        		                (SELECT fromaccountroom FROM admin.artikel WHERE ID = operationid) AS FromAccountRoom,
                                isgroup,
                                groupid,
                                (SELECT accounttypeid FROM Admin.Sparte WHERE id IN (SELECT sparteid FROM Admin.Accounts WHERE id = Payments.db)) AS registerspartetypeid
    		                FROM
        		                Admin.accountcontent AS content
    		                LEFT JOIN
        		                (SELECT
            		                Reserve.ID AS reservid,
            		                reserve.resnum,
            		                Person.ID AS payerid,
            		                Accounts.id AS accountid,
            		                Accounts.isnsp AS isnsp,
            		                Arrival,
            		                Departure,
            		                reserve.stateid
            	                FROM
                	                admin.Reserve,
                	                admin.Person,
                	                admin.Accounts
            	                WHERE
                	                Reserve.ID = Person.ReservID
                	                AND person.id = accounts.ownerid
                	                AND (Reserve.ID > 0,10)
                	                AND (Person.ID > 0,10)
                                    AND reserve.isdeleted=0
            	                UNION ALL
              	                SELECT distinct
                	                0,
                	                0,
                	                P.ID,
                	                Accounts.id,
                	                Accounts.isnsp,
                	                (SELECT Arrival from admin.GroupInfo where ID = P.GroupMasterID),
                	                (SELECT Departure from admin.GroupInfo where ID = P.GroupMasterID) as Departure,
                	                (SELECT stateid from admin.GroupInfo where ID = P.GroupMasterID)
             	                FROM
                	                admin.Person AS P, admin.Accounts
                	                key join admin.Sparte
            	                WHERE
                	                P.ID = OwnerID
                	                and(P.ID > 0,10)
                	                and AccountTypeID = 8
                	                and GroupMasterID > 0
        	                ) AS periods
        	                ON
            	                periods.accountid = content.debitbillid
		        			LEFT JOIN
		        				(SELECT
		        					debitbillid AS db,
		        					creditbillid AS cb,
		           				invoicenumber AS inv
		        				FROM 
		        					Admin.Accountcontent
		        				) AS Payments
		        			ON
		        				Content.debitbillid = Payments.cb 
		        				AND Content.invoicenumber = Payments.inv
        	                WHERE dateofusing BETWEEN '{0}' AND '{1}'
            	                AND stateid IN (2, 4)
            	                AND isgroup IN (0, 1)
            	                AND operationtypeid IN (10, 11, 12)
            	                AND MoneyBack = 0
        	                ) AS revenue
	            	LEFT JOIN
    	            		(SELECT
    	               		    price * quant * percent/100 AS discount,
	        				discounton,
	        				quant as dquant
    	            		FROM 
	        				Admin.ACCOUNTCONTENT
	            		WHERE 
	        				discounton > 0
                                AND operationtypeid IN (10, 11, 12)
	            		) AS d
	        		ON
	            		revenue.AccountContentid = d.discounton 
	        			AND revenue.quant = d.dquant	
		                WHERE 
			                TotalWithDiscount >= 0
	                ) AS revenueWithDiscount
                LEFT JOIN
	                (SELECT
    	                p.id PayerPersonID,
    	                p.surname+' '+p.firstname+' '+p.reference1 AS PayerFullName,
    	                company.inn AS INN,
		                company.TaxCode AS KPP,
    	                ISNULL(company.fullname, '') AS CompanyName,
    	                p.PAYINGCOMPANYID AS CompanyID
 	                FROM
    	                Admin.PERSON AS p
 	                LEFT JOIN
    	                Admin.PERMANENTCOMPANY AS company
	                ON
    	                p.PAYINGCOMPANYID=company.id) AS payers
                ON
	                revenueWithDiscount.payerid = payers.payerpersonid
                ) AS all_revenue_with_sale_points
                {2}", FirstDate.ToString("yyyy-MM-dd"), LastDate.ToString("yyyy-MM-dd"), addition);
            }
            else
            {
                // Departure-based retail rows plus the invoiced UNION ALL part, as in the
                // non-living charges query, with the payer-based reservation and document numbers
                // and register type of the living retail query. The second part sets reservnumber
                // and registerspartetypeid to 0 and registerspartetypename to an empty string, and
                // receives its account type list through {2}.
                query = String.Format(@"
                SELECT
	                * 
                FROM
	                (SELECT
		                accountcontentid,
                        accountid,
		                bn,
		                personid,
		                personfullname,
		                (SELECT REPLACE(passtext,' ','') + REPLACE(passnumber,' ','') FROM admin.person WHERE id = PayerID) AS documentnumber,
		                companyid,
		                inn,
		                kpp,
		                REPLACE(CompanyName, ',', '.') AS companyname,
		                ResNumGuest AS reservnumber,
		                operationgroupid,
		                operationid,
		                operationname,
		                Quant AS quantity,
		                TotalWithDiscount AS sum,
		                dateofusing,
		                arrival,
		                departure,
		                roomnumber,
		                fromaccountroom,
		                (SELECT juridicalpersid FROM accounts WHERE id = DebitBillID) AS hotelid, 
		                (SELECT title FROM juridical_persons WHERE id = hotelid) AS hotelname,
                		(SELECT accounttypeid FROM sparte WHERE id IN (SELECT sparteid FROM accounts WHERE id = debitbillid)) AS accounttypeid,
                        ISNULL((SELECT groupnum FROM groupinfo WHERE id in (SELECT groupmasterid FROM admin.person WHERE id = payerid)), 0) as groupnumber,
                        ISNULL((CASE WHEN ISNULL(fromaccountroom,'') <> '' THEN (SELECT section FROM room WHERE number = fromaccountroom) ELSE (SELECT section FROM room WHERE number = roomnumber) END),0) as sectionid,
                        isgroup,
                        groupid,
                        ISNULL((SELECT confirmationnumber FROM reserve WHERE id IN (SELECT reservid FROM admin.person WHERE id = personid)), '') as confirmnumber,
		                ISNULL((IF bn IN (1) THEN 2 ELSE registerspartetypeid ENDIF), 0) AS registerspartetypeid,
		                ISNULL((SELECT name FROM accounttype WHERE id in (registerspartetypeid)), '') AS registerspartetypename
	                FROM
		                (SELECT
    		                ISNULL(d.discount, 0) AS disc,
    		                total + disc AS TotalWithDiscount,
    		                *
		                FROM
    		                (SELECT
        		                id AS AccountContentid,
                                debitbillid as accountid,
        		                ISNULL((SELECT resnum FROM admin.reserve WHERE id IN (SELECT reservid FROM admin.person WHERE id = PayerID)), 0) AS ResNumGuest,
        		                (SELECT ownerid FROM accounts WHERE id = debitbillid) AS PayerID,
		        		        content.personid AS personid,
		        		        (select surname + ' ' + firstname + ' ' + reference1 from admin.person where id = content.personid) AS personfullname,
        		                periods.isnsp AS bn,
        		                debitbillid,
        		                operationid,
        		                REPLACE(operationname, ',', '.') AS operationname,
        		                price,
        		                quant,
        		                price * quant * percent/100 AS Total,
        		                dateofusing,
        		                arrival,
        		                departure,
        		                roomnumber,
        		                (SELECT groupid FROM admin.artikel WHERE ID = operationid) AS operationgroupid,
        		                (SELECT fromaccountroom FROM admin.artikel WHERE ID = operationid) AS fromaccountroom,
                                isgroup,
                                groupid,
                                (SELECT accounttypeid FROM Admin.Sparte WHERE id IN (SELECT sparteid FROM Admin.Accounts WHERE id = Payments.db)) AS registerspartetypeid
    		                FROM
        		                Admin.accountcontent AS content
    		                LEFT JOIN
        		                (SELECT
            		                Reserve.ID AS reservid,
            		                reserve.resnum,
            		                Person.ID AS payerid,
            		                Accounts.id AS accountid,
            		                Accounts.isnsp AS isnsp,
            		                Arrival,
            		                Departure,
            		                reserve.stateid
            	                FROM
                	                admin.Reserve,
                	                admin.Person,
               	                admin.Accounts
            	                WHERE
                	                Reserve.ID = Person.ReservID
                	                AND person.id = accounts.ownerid
                	                AND (Reserve.ID > 0,10)
                	                AND(Person.ID > 0,10)
            	                UNION ALL
              	                SELECT DISTINCT
               	                0,
               	                0,
               	                P.ID,
               	                Accounts.id,
               	                Accounts.isnsp,
               	                (SELECT Arrival FROM admin.GroupInfo WHERE ID = P.GroupMasterID),
               	                (SELECT Departure FROM admin.GroupInfo WHERE ID = P.GroupMasterID) AS Departure,
               	                (SELECT stateid FROM admin.GroupInfo WHERE ID = P.GroupMasterID)
             	                FROM
               	                admin.Person AS P, 
				                admin.Accounts
               	                KEY JOIN admin.Sparte
            	                WHERE
               	                    P.ID = OwnerID
                	                AND (P.ID > 0,10)
                	                AND AccountTypeID = 8
                	                AND GroupMasterID > 0
        		                ) AS periods
        	                ON
           	                periods.accountid = content.debitbillid
		        			LEFT JOIN
		        				(SELECT
		        					debitbillid AS db,
		        					creditbillid AS cb,
		           				invoicenumber AS inv
		        				FROM 
		        					Admin.Accountcontent
		        				) AS Payments
		        			ON
		        				Content.debitbillid = Payments.cb 
		        				AND Content.invoicenumber = Payments.inv
        	                WHERE departure BETWEEN '{0}' AND '{1}'
           	                AND stateid = 4
           	                AND isgroup in (0, 1)
            	                AND operationtypeid in (10, 11, 12)
            	                AND MoneyBack = 0
        	                ) AS revenue
	            	    LEFT JOIN
    	            		    (SELECT
    	               		        price * quant * percent/100 AS discount,
	        				    discounton,
	        				    quant as dquant
    	            		    FROM 
	        				    Admin.ACCOUNTCONTENT
	            		    WHERE 
	        				    discounton > 0
                                    AND operationtypeid IN (10, 11, 12)
	            		    ) AS d
	        		    ON
	            		    revenue.AccountContentid = d.discounton 
	        			    AND revenue.quant = d.dquant	
			                WHERE 
				                TotalWithDiscount >= 0
		                ) AS revenueWithDiscount
	                LEFT JOIN
		                (SELECT
    		                p.id PayerPersonID,
    		                p.surname+' '+p.firstname+' '+p.reference1 AS PayerFullName,
    		                company.inn AS inn,
    		                company.TaxCode AS kpp,
    		                ISNULL(company.fullname, '') AS CompanyName,
    		                p.PAYINGCOMPANYID AS CompanyID
 		                FROM
    		                Admin.PERSON AS p
 		                LEFT JOIN
    		                Admin.PERMANENTCOMPANY AS company
		                ON
    		                p.PAYINGCOMPANYID = company.id) AS payers
	                ON
		                revenueWithDiscount.payerid = payers.payerpersonid
	                UNION ALL
	                SELECT
		                accountcontentid,
                        accountid,
		                bn,
		        		PayerID AS personid,
		        		REPLACE(PayerFullName, ',', '.') AS personfullname,
		                (SELECT REPLACE(passtext,' ','') + REPLACE(passnumber,' ','') FROM admin.person WHERE id = PayerID) AS documentnumber,
                        (IF bcompanyid > 0 THEN bcompanyid ELSE companyid ENDIF) AS companyid,
		                inn,
		                kpp,
                        REPLACE((IF bcompanyid > 0 THEN bcompanyname ELSE companyname ENDIF), ',', '.') AS companyname,
		                ResNumGuest AS reservnumber,
		                operationgroupid,
		                operationid,
		                operationname,
		                Quant AS quantity,
		                TotalWithDiscount AS sum,
		                dateofusing,
		                arrival,
		                departure,
		                roomnumber,
		                fromaccountroom,
		                (SELECT juridicalpersid FROM accounts WHERE id = DebitBillID) AS hotelid, 
		                (SELECT title FROM juridical_persons WHERE id = hotelid) AS hotelname,
                		(SELECT accounttypeid FROM sparte WHERE id IN (SELECT sparteid FROM accounts WHERE id = debitbillid)) AS accounttypeid,
                        ISNULL((SELECT groupnum FROM groupinfo WHERE id in (SELECT groupmasterid FROM admin.person WHERE id = payerid)), 0) as groupnumber,
                        0,
                        isgroup,
                        groupid,
                        ISNULL((SELECT confirmationnumber FROM reserve WHERE id IN (SELECT reservid FROM admin.person WHERE id = personid)), '') as confirmnumber,
		                0 AS registerspartetypeid,
		                '' AS registerspartetypename
	                FROM
		                (SELECT
    		                ISNULL(d.discount, 0) AS disc,
    		                total + disc AS TotalWithDiscount,
    		                *
		                FROM
    		                (SELECT
        		                id AS AccountContentid,
                                debitbillid as accountid,
        		                debitbillid AS DebitBillID,
        		                (SELECT ownerid FROM accounts WHERE id = debitbillid) AS PayerID,
        		                periods.isnsp AS bn,
        		                (SELECT surname + ' ' + firstname + ' ' + reference1 FROM admin.person WHERE id = PayerID) AS PayerFullName,
		        		        0 AS personid,
		        		        '' AS personfullname,
        		                0 AS ResNumGuest,
        		                (select groupid from admin.artikel where ID = operationid) AS operationgroupid,
        		                operationid,
        		                REPLACE(operationname, ',', '.') AS operationname,
        		                price,
        		                quant,
        		                price * quant * percent/100 AS Total,
        		                dateofusing,
        		                date('1900-01-01') AS Arrival,
        		                date('1900-01-01') AS Departure,
        		                '' AS RoomNumber,
        		                (SELECT fromaccountroom FROM admin.artikel WHERE ID = operationid) AS fromaccountroom,
                                ISNULL(bcompanyid, 0) as bcompanyid,
                                ISNULL(bcompanyname, '') as bcompanyname,
                                isgroup,
                                groupid
    		                FROM
        		                Admin.accountcontent AS content
		                LEFT JOIN
			                (SELECT
				                Accounts.id AS accountid,
				                Accounts.isnsp AS isnsp
			                FROM
				                admin.Accounts
			                ) AS periods
		                ON
			                periods.accountid = content.debitbillid
		                LEFT JOIN
			                (SELECT
				                a.id as bcompanyid, 
                                a.name as bcompanyname,
                                d.ownerid as payerid,
                                d.id as accountid
			                FROM
				                admin.permanentcompany as a,
                                admin.banquetperson as b,
                                admin.banquetreserv as c,
                                admin.accounts as d
                            WHERE
                                a.id = b.permcompanyid
                                AND b.id = c.orgpersid
                                AND c.payingpersonid = d.ownerid
			                ) AS br
		    ON
			    br.accountid = content.debitbillid
    	                WHERE
        	                dateofusing BETWEEN '{0}' AND '{1}'
        	                AND isgroup IN (0, 1)
        	                AND operationtypeid in (10, 11, 12)
        	                AND MoneyBack = 0
        	                AND debitbillid IN 
				                (SELECT distinct
					                Accounts.id AS accountid
				                FROM
					                admin.Person AS P, 
					                admin.Accounts
					                KEY JOIN admin.Sparte
				                WHERE
					                P.ID = OwnerID
					                AND (P.ID > 0,10)
					                AND AccountTypeID IN ({2})
				                )
        	                AND invoicenumber > 0
    	                ) AS revenue
	            	LEFT JOIN
    	            		(SELECT
    	               		    price * quant * percent/100 AS discount,
				discounton,
				quant as dquant
    	            		FROM 
					Admin.ACCOUNTCONTENT
	            		WHERE 
					discounton > 0
                                AND operationtypeid IN (10, 11, 12)
	            		) AS d
	        		ON
	            		revenue.AccountContentid = d.discounton 
				AND revenue.quant = d.dquant	
	                ) AS revenueWithDiscount
	                LEFT JOIN
		                (SELECT
			                p.id PayerPersonID,
			                company.inn AS INN,
			                company.TaxCode AS KPP,
			                ISNULL(company.fullname, '') AS CompanyName,
			                p.PAYINGCOMPANYID AS CompanyID
		                FROM
			                Admin.PERSON AS p
		                LEFT JOIN
			                Admin.PERMANENTCOMPANY AS company
		                ON
			                p.PAYINGCOMPANYID = company.id
		                ) AS payers
	                ON
		                revenueWithDiscount.payerid = payers.payerpersonid
                ) AS all_revenue_with_sale_points
                ", FirstDate.ToString("yyyy-MM-dd"), LastDate.ToString("yyyy-MM-dd"), "9,22");
            }

            return query;
        }

        #endregion
    }
}
