/*
 * Main window of the tool. On construction it restores the export path, the period and the
 * connection string from saved settings, and on closing it writes them back. The unload and test
 * buttons pass the period, export path, connection string, version and encryption flag to an
 * Unloader. The load button passes the import path, connection string, version and flag to a
 * Loader. EncryptData sets both the extension the file dialogs offer and the flag the workers get,
 * so the two stay consistent.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace EdelUploader
{
	public partial class AppForm : Form
	{
        public AppForm()
        {
            // Any exception while restoring settings is swallowed, and the controls keep the
            // values InitializeComponent gave them.
            try
            {
                InitializeComponent();
                textBoxUnloadFile.Text = Properties.Settings.Default.FileXML;
                dateTimePickerPeriod.Value = Properties.Settings.Default.DateTime;
                textBoxConnectionString.Text = Properties.Settings.Default.ConnectionString;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Appears in the title bar and is passed to every Loader and Unloader this form creates.
        /// </summary>
        private string Version = "3.15.12";
        private bool EncryptData = true;

        /// <summary>
        /// With EncryptData true this returns ".ede", so the dialog filter becomes "(*.ede)| *.ede"
        /// and the suggested file name is EdelAccUnload.ede.
        /// </summary>
        private string DataFileExtension()
        {
            if (EncryptData)
                return ".ede";
            return ".xml";
        }

        private void AppForm_Load(object sender, EventArgs e)
        {           
            // Reads the .NET 4 Full setup key through the 32-bit registry view. A Release value
            // below 394283 shows the installed version with the 4.6 requirement and closes the
            // form.
            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).
                OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
            {
                int releaseKey = Convert.ToInt32(ndpKey.GetValue("Release"));
                string versionKey = ndpKey.GetValue("Version").ToString();
                if (releaseKey < 394283)
                {
                    MessageBox.Show(string.Format("Version of installed .NET Framework is: {0}\nVersion 4.6 or later is required.",
                        versionKey));
                    Close();
                }
                Text = string.Format("Edel data loader, version {0}", Version);
            }            
        }

        /// <summary>
        /// Only the export path, period and connection string are saved, so the import path starts
        /// empty on every launch.
        /// </summary>
        private void AppForm_FormClosing(object sender, FormClosingEventArgs e)
		{
            Properties.Settings.Default.FileXML = textBoxUnloadFile.Text;            
            Properties.Settings.Default.DateTime = dateTimePickerPeriod.Value;
            Properties.Settings.Default.ConnectionString = textBoxConnectionString.Text;
            Properties.Settings.Default.Save();
        }

        void buttonChooseUnloadFile_Click(object sender, System.EventArgs e)
		{
            string DataFileExt = DataFileExtension();
			SaveFileDialog fileDialog = new SaveFileDialog();
			fileDialog.Title = "Выбор файла для выгрузки данных";
            fileDialog.Filter = string.Format("Файлы обмена данными (*{0})| *{0}", DataFileExt);
            fileDialog.FileName = string.Format("EdelAccUnload{0}", DataFileExt);
			fileDialog.RestoreDirectory = true;
			if(fileDialog.ShowDialog() == DialogResult.OK)
			textBoxUnloadFile.Text = fileDialog.FileName;
			fileDialog.Dispose();
		}

        void buttonUnloadData_Click(object sender, System.EventArgs e)
		{
            // Run is called synchronously, so the button stays disabled until it returns.
            buttonUnloadData.Enabled = false;
            Unloader unloader = new Unloader(dateTimePickerPeriod.Value, textBoxUnloadFile.Text, textBoxConnectionString.Text, Version, EncryptData);
            unloader.Run();
            buttonUnloadData.Enabled = true;
		}

        void buttonChooseLoadFile_Click(object sender, System.EventArgs e)
		{
            string DataFileExt = DataFileExtension();
            OpenFileDialog fileDialog = new OpenFileDialog();
		    fileDialog.Title = "Выбор файла для загрузки данных";
            fileDialog.Filter = string.Format("Файлы обмена данными (*{0})| *{0}", DataFileExt);
            fileDialog.FileName = string.Format("EdelAccUnload{0}", DataFileExt);
			fileDialog.RestoreDirectory = true;
			if(fileDialog.ShowDialog() == DialogResult.OK)
			    textBoxLoadFile.Text = fileDialog.FileName;
			fileDialog.Dispose();
		}


		
        void buttonLoadData_Click(object sender, System.EventArgs e)
		{
            buttonLoadData.Enabled = false;
            Loader loader = new Loader(textBoxLoadFile.Text, textBoxConnectionString.Text, Version, EncryptData);
            loader.Run();
            buttonLoadData.Enabled = true;
		}

        void buttonSetConnectionParams_Click(object sender, EventArgs e)
        {
            // Replaces whatever was typed with a connection string made only of a DSN.
            textBoxConnectionString.Text = "dsn=Edel32";
        }

        void buttonTestConnection_Click(object sender, EventArgs e)
        {
            // The Unloader is built exactly as for an export, but Test is called instead of Run.
            buttonTestConnection.Enabled = false;
            Unloader unloader = new Unloader(dateTimePickerPeriod.Value, textBoxUnloadFile.Text, textBoxConnectionString.Text, Version, EncryptData);
            unloader.Test();
            buttonTestConnection.Enabled = true;
        }
    }
}
