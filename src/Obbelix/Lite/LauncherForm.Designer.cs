namespace Obbelix.Lite
{
    partial class LauncherForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LauncherForm));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.productNameLabel = new System.Windows.Forms.Label();
            this.useLoacalRadio = new System.Windows.Forms.RadioButton();
            this.useExtarnalRadio = new System.Windows.Forms.RadioButton();
            this.externalBaseNotice = new System.Windows.Forms.TextBox();
            this.selectExternal = new System.Windows.Forms.Button();
            this.launchButton = new System.Windows.Forms.Button();
            this.exitButton = new System.Windows.Forms.Button();
            this.externalDialogCarrier = new System.Windows.Forms.Panel();
            this.externalDatabasePanel = new PlatformTools.SelectDatabasePanel();
            this.enableLogging = new System.Windows.Forms.CheckBox();
            this.enableUAC = new System.Windows.Forms.CheckBox();
            this.uacIconButton = new System.Windows.Forms.Button();
            this.saveButton = new System.Windows.Forms.Button();
            this.clearLog = new System.Windows.Forms.Button();
            this.executeScripts = new System.Windows.Forms.CheckBox();
            this.mainStatusBar = new System.Windows.Forms.StatusStrip();
            this.tsLicenseStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.tsHaspStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.checkHaspTimer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.externalDialogCarrier.SuspendLayout();
            this.mainStatusBar.SuspendLayout();
            this.SuspendLayout();

            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(350, 75);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;

            this.productNameLabel.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.productNameLabel.Location = new System.Drawing.Point(0, 66);
            this.productNameLabel.Name = "productNameLabel";
            this.productNameLabel.Size = new System.Drawing.Size(350, 18);
            this.productNameLabel.TabIndex = 1;
            this.productNameLabel.Text = "<product name>";
            this.productNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            this.useLoacalRadio.AutoSize = true;
            this.useLoacalRadio.Location = new System.Drawing.Point(12, 96);
            this.useLoacalRadio.Name = "useLoacalRadio";
            this.useLoacalRadio.Size = new System.Drawing.Size(276, 17);
            this.useLoacalRadio.TabIndex = 2;
            this.useLoacalRadio.Text = "Использовать встроенный сервер и базу данных";
            this.useLoacalRadio.UseVisualStyleBackColor = true;

            this.useExtarnalRadio.AutoSize = true;
            this.useExtarnalRadio.Checked = true;
            this.useExtarnalRadio.Location = new System.Drawing.Point(12, 123);
            this.useExtarnalRadio.Name = "useExtarnalRadio";
            this.useExtarnalRadio.Size = new System.Drawing.Size(259, 17);
            this.useExtarnalRadio.TabIndex = 3;
            this.useExtarnalRadio.TabStop = true;
            this.useExtarnalRadio.Text = "Использовать внешний сервер и базу данных";
            this.useExtarnalRadio.UseVisualStyleBackColor = true;
            this.useExtarnalRadio.CheckedChanged += new System.EventHandler(this.Buttons_Click);

            this.externalBaseNotice.Location = new System.Drawing.Point(34, 146);
            this.externalBaseNotice.Name = "externalBaseNotice";
            this.externalBaseNotice.ReadOnly = true;
            this.externalBaseNotice.Size = new System.Drawing.Size(224, 20);
            this.externalBaseNotice.TabIndex = 4;
            this.externalBaseNotice.Text = "нет данных";

            this.selectExternal.Location = new System.Drawing.Point(264, 145);
            this.selectExternal.Name = "selectExternal";
            this.selectExternal.Size = new System.Drawing.Size(75, 22);
            this.selectExternal.TabIndex = 5;
            this.selectExternal.Text = "выбрать";
            this.selectExternal.UseVisualStyleBackColor = true;
            this.selectExternal.Click += new System.EventHandler(this.Buttons_Click);

            this.launchButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.launchButton.ForeColor = System.Drawing.Color.Green;
            this.launchButton.Location = new System.Drawing.Point(6, 262);
            this.launchButton.Name = "launchButton";
            this.launchButton.Size = new System.Drawing.Size(80, 23);
            this.launchButton.TabIndex = 6;
            this.launchButton.Text = "Запуск";
            this.launchButton.UseVisualStyleBackColor = true;
            this.launchButton.Click += new System.EventHandler(this.Buttons_Click);

            this.exitButton.ForeColor = System.Drawing.Color.Crimson;
            this.exitButton.Location = new System.Drawing.Point(267, 262);
            this.exitButton.Name = "exitButton";
            this.exitButton.Size = new System.Drawing.Size(80, 23);
            this.exitButton.TabIndex = 7;
            this.exitButton.Text = "Выход";
            this.exitButton.UseVisualStyleBackColor = true;
            this.exitButton.Click += new System.EventHandler(this.Buttons_Click);

            this.externalDialogCarrier.BackColor = System.Drawing.SystemColors.Control;
            this.externalDialogCarrier.Controls.Add(this.externalDatabasePanel);
            this.externalDialogCarrier.Dock = System.Windows.Forms.DockStyle.Fill;
            this.externalDialogCarrier.Location = new System.Drawing.Point(0, 0);
            this.externalDialogCarrier.Name = "externalDialogCarrier";
            this.externalDialogCarrier.Size = new System.Drawing.Size(352, 293);
            this.externalDialogCarrier.TabIndex = 9;
            this.externalDialogCarrier.Visible = false;

            this.externalDatabasePanel.BackColor = System.Drawing.SystemColors.Control;
            this.externalDatabasePanel.CancelVisible = true;
            this.externalDatabasePanel.Database = null;
            this.externalDatabasePanel.Host = "";
            this.externalDatabasePanel.Location = new System.Drawing.Point(57, 50);
            this.externalDatabasePanel.Login = "";
            this.externalDatabasePanel.Name = "externalDatabasePanel";
            this.externalDatabasePanel.Password = "";
            this.externalDatabasePanel.Port = 500;
            this.externalDatabasePanel.Size = new System.Drawing.Size(240, 180);
            this.externalDatabasePanel.TabIndex = 8;
            this.externalDatabasePanel.RequestReady += new System.EventHandler(this.externalDatabasePanel_RequestReady);
            this.externalDatabasePanel.RequestCanceled += new System.EventHandler(this.externalDatabasePanel_RequestCanceled);

            this.enableLogging.AutoSize = true;
            this.enableLogging.Location = new System.Drawing.Point(34, 201);
            this.enableLogging.Name = "enableLogging";
            this.enableLogging.Size = new System.Drawing.Size(201, 17);
            this.enableLogging.TabIndex = 10;
            this.enableLogging.Text = "Включить системное логирование";
            this.enableLogging.UseVisualStyleBackColor = true;

            this.enableUAC.AutoSize = true;
            this.enableUAC.Location = new System.Drawing.Point(34, 230);
            this.enableUAC.Name = "enableUAC";
            this.enableUAC.Size = new System.Drawing.Size(234, 17);
            this.enableUAC.TabIndex = 11;
            this.enableUAC.Text = "Запускать под правами администратора";
            this.enableUAC.UseVisualStyleBackColor = true;

            this.uacIconButton.FlatAppearance.BorderSize = 0;
            this.uacIconButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.uacIconButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 1.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.uacIconButton.Location = new System.Drawing.Point(4, 225);
            this.uacIconButton.Name = "uacIconButton";
            this.uacIconButton.Size = new System.Drawing.Size(25, 25);
            this.uacIconButton.TabIndex = 12;
            this.uacIconButton.Text = " ";
            this.uacIconButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.uacIconButton.UseVisualStyleBackColor = true;
            this.uacIconButton.Click += new System.EventHandler(this.Buttons_Click);

            this.saveButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.saveButton.ForeColor = System.Drawing.Color.Blue;
            this.saveButton.Location = new System.Drawing.Point(92, 262);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(80, 23);
            this.saveButton.TabIndex = 13;
            this.saveButton.Text = "Сохранить";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.Buttons_Click);

            this.clearLog.Location = new System.Drawing.Point(264, 197);
            this.clearLog.Name = "clearLog";
            this.clearLog.Size = new System.Drawing.Size(75, 22);
            this.clearLog.TabIndex = 14;
            this.clearLog.Text = "отчистить";
            this.clearLog.UseVisualStyleBackColor = true;
            this.clearLog.Click += new System.EventHandler(this.Buttons_Click);

            this.executeScripts.AutoSize = true;
            this.executeScripts.Location = new System.Drawing.Point(34, 172);
            this.executeScripts.Name = "executeScripts";
            this.executeScripts.Size = new System.Drawing.Size(200, 17);
            this.executeScripts.TabIndex = 15;
            this.executeScripts.Text = "Разрешить обновление структуры";
            this.executeScripts.UseVisualStyleBackColor = true;

            this.mainStatusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.tsLicenseStatus,
                this.tsHaspStatus});
            this.mainStatusBar.Location = new System.Drawing.Point(0, 293);
            this.mainStatusBar.Name = "mainStatusBar";
            this.mainStatusBar.Size = new System.Drawing.Size(352, 22);
            this.mainStatusBar.TabIndex = 16;
            this.mainStatusBar.Text = "statusStrip1";

            this.tsLicenseStatus.ForeColor = System.Drawing.Color.Crimson;
            this.tsLicenseStatus.Name = "tsLicenseStatus";
            this.tsLicenseStatus.Size = new System.Drawing.Size(174, 17);
            this.tsLicenseStatus.Spring = true;
            this.tsLicenseStatus.Text = "Файл лицензии: не нейден";
            this.tsLicenseStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            this.tsHaspStatus.ForeColor = System.Drawing.Color.Crimson;
            this.tsHaspStatus.Name = "tsHaspStatus";
            this.tsHaspStatus.Size = new System.Drawing.Size(132, 17);
            this.tsHaspStatus.Text = "Ключ HASP не найден!";
            this.tsHaspStatus.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            this.checkHaspTimer.Enabled = true;
            this.checkHaspTimer.Interval = 500;
            this.checkHaspTimer.Tick += new System.EventHandler(this.checkHaspTimer_Tick);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(352, 315);
            this.Controls.Add(this.externalDialogCarrier);
            this.Controls.Add(this.executeScripts);
            this.Controls.Add(this.clearLog);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.uacIconButton);
            this.Controls.Add(this.enableUAC);
            this.Controls.Add(this.enableLogging);
            this.Controls.Add(this.exitButton);
            this.Controls.Add(this.launchButton);
            this.Controls.Add(this.selectExternal);
            this.Controls.Add(this.externalBaseNotice);
            this.Controls.Add(this.useExtarnalRadio);
            this.Controls.Add(this.useLoacalRadio);
            this.Controls.Add(this.productNameLabel);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.mainStatusBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "LauncherForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Настройка параметров запуска";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.externalDialogCarrier.ResumeLayout(false);
            this.mainStatusBar.ResumeLayout(false);
            this.mainStatusBar.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label productNameLabel;
        private System.Windows.Forms.RadioButton useLoacalRadio;
        private System.Windows.Forms.RadioButton useExtarnalRadio;
        private System.Windows.Forms.TextBox externalBaseNotice;
        private System.Windows.Forms.Button selectExternal;
        private System.Windows.Forms.Button launchButton;
        private System.Windows.Forms.Button exitButton;
        private PlatformTools.SelectDatabasePanel externalDatabasePanel;
        private System.Windows.Forms.Panel externalDialogCarrier;
        private System.Windows.Forms.CheckBox enableLogging;
        private System.Windows.Forms.CheckBox enableUAC;
        private System.Windows.Forms.Button uacIconButton;
        private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.Button clearLog;
        private System.Windows.Forms.CheckBox executeScripts;
        private System.Windows.Forms.StatusStrip mainStatusBar;
        private System.Windows.Forms.ToolStripStatusLabel tsLicenseStatus;
        private System.Windows.Forms.ToolStripStatusLabel tsHaspStatus;
        private System.Windows.Forms.Timer checkHaspTimer;
    }
}
