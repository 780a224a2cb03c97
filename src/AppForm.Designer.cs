namespace EdelUploader
{
    partial class AppForm
    {
        /// <summary>
        /// Designer variable used to keep track of non-visual components.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DateTimePicker dateTimePickerPeriod;
        private System.Windows.Forms.Button buttonUnloadData;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxUnloadFile;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button buttonChooseUnloadFile;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox textBoxConnectionString;
        private System.Windows.Forms.Button buttonSetConnectionParams;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button buttonLoadData;
        private System.Windows.Forms.Button buttonChooseLoadFile;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBoxLoadFile;
        private System.Windows.Forms.Button buttonTestConnection;

        /// <summary>
        /// Disposes resources used by the form.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.dateTimePickerPeriod = new System.Windows.Forms.DateTimePicker();
            this.buttonUnloadData = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxUnloadFile = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.buttonChooseUnloadFile = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.buttonTestConnection = new System.Windows.Forms.Button();
            this.buttonSetConnectionParams = new System.Windows.Forms.Button();
            this.textBoxConnectionString = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.buttonLoadData = new System.Windows.Forms.Button();
            this.buttonChooseLoadFile = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxLoadFile = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // dateTimePickerPeriod
            // 
            this.dateTimePickerPeriod.Location = new System.Drawing.Point(6, 43);
            this.dateTimePickerPeriod.Name = "dateTimePickerPeriod";
            this.dateTimePickerPeriod.Size = new System.Drawing.Size(156, 20);
            this.dateTimePickerPeriod.TabIndex = 0;
            // 
            // buttonUnloadData
            // 
            this.buttonUnloadData.Location = new System.Drawing.Point(378, 91);
            this.buttonUnloadData.Name = "buttonUnloadData";
            this.buttonUnloadData.Size = new System.Drawing.Size(94, 20);
            this.buttonUnloadData.TabIndex = 1;
            this.buttonUnloadData.Text = "Выгрузить";
            this.buttonUnloadData.UseVisualStyleBackColor = true;
            this.buttonUnloadData.Click += new System.EventHandler(this.buttonUnloadData_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 27);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(48, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Период:";
            // 
            // textBoxUnloadFile
            // 
            this.textBoxUnloadFile.Location = new System.Drawing.Point(6, 91);
            this.textBoxUnloadFile.Name = "textBoxUnloadFile";
            this.textBoxUnloadFile.ReadOnly = true;
            this.textBoxUnloadFile.Size = new System.Drawing.Size(330, 20);
            this.textBoxUnloadFile.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(3, 75);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(90, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Файл выгрузки:";
            // 
            // buttonChooseUnloadFile
            // 
            this.buttonChooseUnloadFile.Location = new System.Drawing.Point(342, 90);
            this.buttonChooseUnloadFile.Name = "buttonChooseUnloadFile";
            this.buttonChooseUnloadFile.Size = new System.Drawing.Size(29, 21);
            this.buttonChooseUnloadFile.TabIndex = 7;
            this.buttonChooseUnloadFile.Text = "...";
            this.buttonChooseUnloadFile.UseVisualStyleBackColor = true;
            this.buttonChooseUnloadFile.Click += new System.EventHandler(this.buttonChooseUnloadFile_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.buttonTestConnection);
            this.groupBox1.Controls.Add(this.buttonSetConnectionParams);
            this.groupBox1.Controls.Add(this.textBoxConnectionString);
            this.groupBox1.Location = new System.Drawing.Point(13, 290);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(483, 143);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Параметры подключения";
            // 
            // buttonTestConnection
            // 
            this.buttonTestConnection.Location = new System.Drawing.Point(168, 99);
            this.buttonTestConnection.Name = "buttonTestConnection";
            this.buttonTestConnection.Size = new System.Drawing.Size(69, 23);
            this.buttonTestConnection.TabIndex = 3;
            this.buttonTestConnection.Text = "Тест";
            this.buttonTestConnection.UseVisualStyleBackColor = true;
            this.buttonTestConnection.Click += new System.EventHandler(this.buttonTestConnection_Click);
            // 
            // buttonSetConnectionParams
            // 
            this.buttonSetConnectionParams.Location = new System.Drawing.Point(6, 99);
            this.buttonSetConnectionParams.Name = "buttonSetConnectionParams";
            this.buttonSetConnectionParams.Size = new System.Drawing.Size(156, 23);
            this.buttonSetConnectionParams.TabIndex = 1;
            this.buttonSetConnectionParams.Text = "Заполнить по умолчанию";
            this.buttonSetConnectionParams.UseVisualStyleBackColor = true;
            this.buttonSetConnectionParams.Click += new System.EventHandler(this.buttonSetConnectionParams_Click);
            // 
            // textBoxConnectionString
            // 
            this.textBoxConnectionString.Location = new System.Drawing.Point(6, 19);
            this.textBoxConnectionString.Multiline = true;
            this.textBoxConnectionString.Name = "textBoxConnectionString";
            this.textBoxConnectionString.Size = new System.Drawing.Size(466, 74);
            this.textBoxConnectionString.TabIndex = 0;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.dateTimePickerPeriod);
            this.groupBox2.Controls.Add(this.buttonUnloadData);
            this.groupBox2.Controls.Add(this.buttonChooseUnloadFile);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.textBoxUnloadFile);
            this.groupBox2.Location = new System.Drawing.Point(13, 13);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(483, 131);
            this.groupBox2.TabIndex = 9;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Выгрузка (реализация, платежи, счета на оплату)";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.buttonLoadData);
            this.groupBox3.Controls.Add(this.buttonChooseLoadFile);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this.textBoxLoadFile);
            this.groupBox3.Location = new System.Drawing.Point(13, 168);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(483, 99);
            this.groupBox3.TabIndex = 10;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Загрузка (безналичные платежи)";
            // 
            // buttonLoadData
            // 
            this.buttonLoadData.Location = new System.Drawing.Point(379, 42);
            this.buttonLoadData.Name = "buttonLoadData";
            this.buttonLoadData.Size = new System.Drawing.Size(93, 20);
            this.buttonLoadData.TabIndex = 3;
            this.buttonLoadData.Text = "Загрузить";
            this.buttonLoadData.UseVisualStyleBackColor = true;
            this.buttonLoadData.Click += new System.EventHandler(this.buttonLoadData_Click);
            // 
            // buttonChooseLoadFile
            // 
            this.buttonChooseLoadFile.Location = new System.Drawing.Point(342, 42);
            this.buttonChooseLoadFile.Name = "buttonChooseLoadFile";
            this.buttonChooseLoadFile.Size = new System.Drawing.Size(29, 20);
            this.buttonChooseLoadFile.TabIndex = 2;
            this.buttonChooseLoadFile.Text = "...";
            this.buttonChooseLoadFile.UseVisualStyleBackColor = true;
            this.buttonChooseLoadFile.Click += new System.EventHandler(this.buttonChooseLoadFile_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 26);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Файл загрузки:";
            // 
            // textBoxLoadFile
            // 
            this.textBoxLoadFile.Location = new System.Drawing.Point(9, 42);
            this.textBoxLoadFile.Name = "textBoxLoadFile";
            this.textBoxLoadFile.ReadOnly = true;
            this.textBoxLoadFile.Size = new System.Drawing.Size(327, 20);
            this.textBoxLoadFile.TabIndex = 0;
            // 
            // AppForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(510, 443);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "AppForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AppForm_FormClosing);
            this.Load += new System.EventHandler(this.AppForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
