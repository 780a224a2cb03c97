/*
 * Drives AppForm the way a user would, by finding its controls by name, setting their values and
 * pressing its buttons with PerformClick. Click starts a timer before each press, so the message
 * box that the press opens is read and closed on a later tick, and the blocked press can return.
 * Results in the database are checked directly over ODBC on the StandIn source. Rows 9001 to 9003
 * are deleted before each load so that counts reflect only the current run. xUnit builds a new
 * instance for each test, so each test gets its own shown form and its own temp file, and Dispose
 * removes both.
 */
using System;
using System.Data.Odbc;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace EdelUploader.Tests
{
    // The jobs as a user runs them: through AppForm's controls, against the database stand-in.
    public class AppFormTests : IDisposable
    {
        /// <summary>
        /// buttonSetConnectionParams is expected to fill in this connection string, and Execute
        /// opens the same source to inspect rows.
        /// </summary>
        private const string StandIn = "dsn=Edel32";
        /// <summary>
        /// The ODBC driver manager cannot resolve this name, so connecting fails with a "Data
        /// source name not found" error.
        /// </summary>
        private const string Missing = "dsn=NoSuchSource";
        private readonly AppForm form = new AppForm();
        /// <summary>
        /// A new Guid gives each test its own path. The file is not created here, and File.Delete
        /// does not throw when it is absent.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ede");

        public AppFormTests()
        {
            // Button.PerformClick does nothing unless the button can be selected, and that
            // requires the form to be visible.
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
            File.Delete(file);
        }

        private T Find<T>(string name) where T : Control
        {
            // The true argument searches nested containers too. Indexing [0] throws if no control
            // has that name, which fails the test.
            return (T)form.Controls.Find(name, true)[0];
        }

        // Clicks the button and returns the text of the message box that the click shows, closing it
        // (under Mono the box is the form MessageBoxForm, its text in the field msgbox_text).
        private string Click(string buttonName)
        {
            string message = null;
            // A Windows Forms timer ticks through the message loop that the modal box runs, so the
            // handler fires while PerformClick is still blocked.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // If no box is open yet, the tick does nothing and the next one retries. If the
                // click never shows a box, message stays null.
                foreach (Form open in Application.OpenForms)
                    if (open.GetType().Name == "MessageBoxForm")
                    {
                        message = (string)open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(open);
                        // Closing the box ends its modal loop, and that lets PerformClick return.
                        open.Close();
                        return;
                    }
            };
            timer.Start();
            try
            {
                Find<Button>(buttonName).PerformClick();
            }
            finally
            {
                // Disposing in finally stops the timer even if the click throws, so it cannot
                // close message boxes during later tests.
                timer.Dispose();
            }
            return message;
        }

        // Runs SQL on the stand-in with two row ids as its parameters.
        private static object Execute(string sql, int firstId, int secondId)
        {
            using (OdbcConnection connection = new OdbcConnection(StandIn))
            using (OdbcCommand command = new OdbcCommand(sql, connection))
            {
                connection.Open();
                // ODBC binds ? markers by position, so the order of these Add calls decides which
                // id fills which marker.
                command.Parameters.AddWithValue("first", firstId);
                command.Parameters.AddWithValue("second", secondId);
                return command.ExecuteScalar();
            }
        }

        private static int CountRows(int firstId, int secondId)
        {
            // Convert is used because the driver decides the type of count(*). Passing one id
            // twice counts a single row.
            return Convert.ToInt32(Execute("SELECT count(*) FROM accountcontent WHERE id IN (?, ?)", firstId, secondId));
        }

        private static void DeleteRows(int firstId, int secondId)
        {
            Execute("DELETE FROM accountcontent WHERE id IN (?, ?)", firstId, secondId);
        }

        [Fact]
        public void StartShowsTitleWithVersion()
        {
            Assert.Equal("Edel data loader, version 3.15.12", form.Text);
        }

        [Fact]
        public void SettingsSavedOnClosingComeBackInNewForm()
        {
            // Values of this run only, so that none of them can come from an earlier run's settings.
            DateTime period = new DateTime(2000, 1, 1).AddDays(new Random().Next(10000));
            string connectionString = "dsn=" + Path.GetFileNameWithoutExtension(file);
            Find<TextBox>("textBoxUnloadFile").Text = file;
            Find<DateTimePicker>("dateTimePickerPeriod").Value = period;
            Find<TextBox>("textBoxConnectionString").Text = connectionString;
            // The test depends on closing the form to persist the values. Reload drops the
            // in-memory copy, so the next form reads what was stored.
            form.Close();
            Properties.Settings.Default.Reload();

            using (AppForm next = new AppForm())
            {
                Assert.Equal(file, next.Controls.Find("textBoxUnloadFile", true)[0].Text);
                Assert.Equal(period, ((DateTimePicker)next.Controls.Find("dateTimePickerPeriod", true)[0]).Value.Date);
                Assert.Equal(connectionString, next.Controls.Find("textBoxConnectionString", true)[0].Text);
            }
        }

        [Fact]
        public void DefaultConnectionTestsSuccessfullyAndMissingSourceGivesDriverError()
        {
            Click("buttonSetConnectionParams");
            Assert.Equal(StandIn, Find<TextBox>("textBoxConnectionString").Text);
            Assert.Equal("Подключение прошло успешно.", Click("buttonTestConnection"));

            Find<TextBox>("textBoxConnectionString").Text = Missing;
            Assert.Contains("Data source name not found", Click("buttonTestConnection"));
        }

        [Fact]
        public void LoadRunsEveryStatementOfTheFile()
        {
            // Leftover rows from an earlier run would break the insert or the count, so only this
            // run can produce 2.
            DeleteRows(9001, 9002);
            // The load file holds encrypted XML in which each Payment element carries one SQL
            // statement.
            File.WriteAllText(file, Common.Encrypt("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Root>"
                + "<Payment>INSERT INTO accountcontent (id, operationtypeid, price, dateofusing) VALUES (9001, 13, -1500.50, '2026-12-01')</Payment>"
                + "<Payment>INSERT INTO accountcontent (id, operationtypeid, price, dateofusing) VALUES (9002, 18, -200, '2026-12-02')</Payment>"
                + "</Root>"));
            Find<TextBox>("textBoxLoadFile").Text = file;
            Find<TextBox>("textBoxConnectionString").Text = StandIn;

            Click("buttonLoadData");

            Assert.Equal(2, CountRows(9001, 9002));
        }

        [Fact]
        public void LoadWithoutFileOrConnectionRunsNothing()
        {
            DeleteRows(9003, 9003);
            File.WriteAllText(file, Common.Encrypt("<Root><Payment>INSERT INTO accountcontent (id) VALUES (9003)</Payment></Root>"));
            Find<TextBox>("textBoxConnectionString").Text = StandIn;
            Assert.Equal("Не указан файл загрузки.", Click("buttonLoadData"));

            Find<TextBox>("textBoxLoadFile").Text = file;
            Find<TextBox>("textBoxConnectionString").Text = "";
            Assert.Equal("Не указаны параметры подключения к АСУ Эдельвейс.", Click("buttonLoadData"));

            // Neither refused load inserted row 9003.
            Assert.Equal(0, CountRows(9003, 9003));
        }

        [Fact]
        public void UnloadWithoutFileConnectionOrSourceWritesNoFile()
        {
            // The field is cleared explicitly because a new form may restore an unload path saved
            // by the settings test.
            Find<TextBox>("textBoxUnloadFile").Text = "";
            Find<TextBox>("textBoxConnectionString").Text = StandIn;
            Assert.Equal("Не указан файл выгрузки.", Click("buttonUnloadData"));

            Find<TextBox>("textBoxUnloadFile").Text = file;
            Find<TextBox>("textBoxConnectionString").Text = "";
            Assert.Equal("Не указаны параметры подключения к АСУ Эдельвейс.", Click("buttonUnloadData"));
            Assert.False(File.Exists(file));

            Find<TextBox>("textBoxConnectionString").Text = Missing;
            Assert.Contains("Data source name not found", Click("buttonUnloadData"));
            // A failed connection must not leave a partly written file behind.
            Assert.False(File.Exists(file));
        }
    }
}
