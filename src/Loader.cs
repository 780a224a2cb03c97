/*
 * Imports an exchange file into the database over ODBC. Run first validates the path and
 * connection string, then opens the connection. It reads the file, decrypting it when EncryptData
 * is set, and runs the text of each child of the root element as one command, in document order. A
 * failure to open the connection is shown and stops the import. Parse and command errors are not
 * caught here.
 */
using System;
using System.Windows.Forms;
using System.Data.Odbc;
using System.IO;
using System.Xml;

namespace EdelUploader
{
    class Loader
    {
        private readonly string Filename;
        private readonly string ConnectionString;
        private readonly string Version;
        private readonly bool EncryptData;

        public Loader(string filename, string connectionString, string version, bool encryptData)
        {
            Filename = filename;
            ConnectionString = connectionString;
            Version = version;
            EncryptData = encryptData;
        }

        public void Run()
        {
            if (!Check())
                return;

            using (OdbcConnection odbcConnection = new OdbcConnection(ConnectionString))
            {
                try
                {
                    odbcConnection.Open();
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message, "", MessageBoxButtons.OK);
                    return;
                }

                XmlDocument xmlDocument = new XmlDocument();
                if (EncryptData)
                {
                    // The encrypted file is read as text and restored, then the XML is parsed from
                    // that string rather than from the file.
                    string decryptedText = Common.Decrypt(File.ReadAllText(Filename));
                    xmlDocument.LoadXml(decryptedText);
                }
                else
                    xmlDocument.Load(Filename);

                XmlNodeList xmlNodes = xmlDocument.DocumentElement.ChildNodes;
                foreach (XmlNode node in xmlNodes)
                {
                    // Each node's InnerText is sent as the command text, and at most one row of
                    // any result is read.
                    using (OdbcCommand command = new OdbcCommand(node.InnerText, odbcConnection))
                    using (OdbcDataReader reader = command.ExecuteReader())
                        reader.Read();
                }

                odbcConnection.Close();
            }

            MessageBox.Show("Выгрузка завершена успешно.", "", MessageBoxButtons.OK);
        }

        /// <summary>
        /// Shows a message for the first missing input and returns false, so Run stops before
        /// connecting.
        /// </summary>
        private bool Check()
        {
            if (string.IsNullOrEmpty(Filename))
            {
                MessageBox.Show("Не указан файл загрузки.", "", MessageBoxButtons.OK);
                return false;
            }

            if (string.IsNullOrEmpty(ConnectionString))
            {
                MessageBox.Show("Не указаны параметры подключения к АСУ Эдельвейс.", "", MessageBoxButtons.OK);
                return false;
            }

            return true;
        }
    }
}
