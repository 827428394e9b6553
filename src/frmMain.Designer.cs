using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace mbReader
{
	partial class frmMain
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
			this.mnuMain = new System.Windows.Forms.MenuStrip();
			this.mnuProgram = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuSaveAs = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.mnuExit = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuDevice = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuRun = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuStop = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuContinue = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuService = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuSettings = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuLicens = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuN1 = new System.Windows.Forms.ToolStripSeparator();
			this.mnuClearField = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuClearCounters = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuHelp = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuUserManual = new System.Windows.Forms.ToolStripMenuItem();
			this.tmrMain = new System.Windows.Forms.Timer(this.components);
			this.tmrWork = new System.Windows.Forms.Timer(this.components);
			this.stsMain = new System.Windows.Forms.StatusStrip();
			this.sslVersion = new System.Windows.Forms.ToolStripStatusLabel();
			this.sslError = new System.Windows.Forms.ToolStripStatusLabel();
			this.spbCountTime = new System.Windows.Forms.ToolStripProgressBar();
			this.sslTime = new System.Windows.Forms.ToolStripStatusLabel();
			this.tbcMain = new System.Windows.Forms.TabControl();
			this.nicMain = new System.Windows.Forms.NotifyIcon(this.components);
			this.tmrLog = new System.Windows.Forms.Timer(this.components);
			this.mnuMain.SuspendLayout();
			this.stsMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// mnuMain
			// 
			this.mnuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuProgram,
            this.mnuDevice,
            this.mnuService,
            this.mnuHelp});
			this.mnuMain.Location = new System.Drawing.Point(0, 0);
			this.mnuMain.Name = "mnuMain";
			this.mnuMain.Size = new System.Drawing.Size(784, 24);
			this.mnuMain.TabIndex = 1;
			this.mnuMain.Text = "menuStrip1";
			// 
			// mnuProgram
			// 
			this.mnuProgram.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuSaveAs,
            this.toolStripSeparator1,
            this.mnuExit});
			this.mnuProgram.Name = "mnuProgram";
			this.mnuProgram.Size = new System.Drawing.Size(84, 20);
			this.mnuProgram.Text = "Программа";
			// 
			// mnuSaveAs
			// 
			this.mnuSaveAs.Name = "mnuSaveAs";
			this.mnuSaveAs.Size = new System.Drawing.Size(162, 22);
			this.mnuSaveAs.Text = "Сохранить как...";
			this.mnuSaveAs.Click += new System.EventHandler(this.mnuSaveAs_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(159, 6);
			// 
			// mnuExit
			// 
			this.mnuExit.Name = "mnuExit";
			this.mnuExit.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X)));
			this.mnuExit.ShowShortcutKeys = false;
			this.mnuExit.Size = new System.Drawing.Size(162, 22);
			this.mnuExit.Text = "Завершить";
			this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
			// 
			// mnuDevice
			// 
			this.mnuDevice.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuRun,
            this.mnuStop,
            this.mnuContinue});
			this.mnuDevice.Name = "mnuDevice";
			this.mnuDevice.Size = new System.Drawing.Size(82, 20);
			this.mnuDevice.Text = "Устройство";
			// 
			// mnuRun
			// 
			this.mnuRun.Name = "mnuRun";
			this.mnuRun.Size = new System.Drawing.Size(144, 22);
			this.mnuRun.Text = "Опрос";
			this.mnuRun.Click += new System.EventHandler(this.mnuRun_Click);
			// 
			// mnuStop
			// 
			this.mnuStop.Name = "mnuStop";
			this.mnuStop.Size = new System.Drawing.Size(144, 22);
			this.mnuStop.Text = "Остановить";
			this.mnuStop.Click += new System.EventHandler(this.mnuStop_Click);
			// 
			// mnuContinue
			// 
			this.mnuContinue.Name = "mnuContinue";
			this.mnuContinue.Size = new System.Drawing.Size(144, 22);
			this.mnuContinue.Text = "Продолжить";
			this.mnuContinue.Click += new System.EventHandler(this.mnuContinue_Click);
			// 
			// mnuService
			// 
			this.mnuService.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuSettings,
            this.mnuLicens,
            this.mnuN1,
            this.mnuClearField,
            this.mnuClearCounters});
			this.mnuService.Name = "mnuService";
			this.mnuService.Size = new System.Drawing.Size(59, 20);
			this.mnuService.Text = "Сервис";
			// 
			// mnuSettings
			// 
			this.mnuSettings.Image = ((System.Drawing.Image)(resources.GetObject("mnuSettings.Image")));
			this.mnuSettings.Name = "mnuSettings";
			this.mnuSettings.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.F4)));
			this.mnuSettings.ShowShortcutKeys = false;
			this.mnuSettings.Size = new System.Drawing.Size(228, 22);
			this.mnuSettings.Text = "Настройки";
			this.mnuSettings.Click += new System.EventHandler(this.mnuSettings_Click);
			// 
			// mnuLicens
			// 
			this.mnuLicens.Name = "mnuLicens";
			this.mnuLicens.Size = new System.Drawing.Size(228, 22);
			this.mnuLicens.Text = "Лицензионное соглашение";
			this.mnuLicens.Click += new System.EventHandler(this.mnuLicens_Click);
			// 
			// mnuN1
			// 
			this.mnuN1.Name = "mnuN1";
			this.mnuN1.Size = new System.Drawing.Size(225, 6);
			// 
			// mnuClearField
			// 
			this.mnuClearField.Name = "mnuClearField";
			this.mnuClearField.Size = new System.Drawing.Size(228, 22);
			this.mnuClearField.Text = "Очистить поле";
			this.mnuClearField.Click += new System.EventHandler(this.mnuClearField_Click);
			// 
			// mnuClearCounters
			// 
			this.mnuClearCounters.Name = "mnuClearCounters";
			this.mnuClearCounters.Size = new System.Drawing.Size(228, 22);
			this.mnuClearCounters.Text = "Очистить счётчики ошибок";
			this.mnuClearCounters.Click += new System.EventHandler(this.mnuClearCounters_Click);
			// 
			// mnuHelp
			// 
			this.mnuHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuUserManual});
			this.mnuHelp.Name = "mnuHelp";
			this.mnuHelp.Size = new System.Drawing.Size(65, 20);
			this.mnuHelp.Text = "Справка";
			// 
			// mnuUserManual
			// 
			this.mnuUserManual.Image = ((System.Drawing.Image)(resources.GetObject("mnuUserManual.Image")));
			this.mnuUserManual.Name = "mnuUserManual";
			this.mnuUserManual.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.H)));
			this.mnuUserManual.ShowShortcutKeys = false;
			this.mnuUserManual.Size = new System.Drawing.Size(214, 22);
			this.mnuUserManual.Text = "Руководство пользователя";
			this.mnuUserManual.Click += new System.EventHandler(this.mnuUserManual_Click);
			// 
			// tmrMain
			// 
			this.tmrMain.Tick += new System.EventHandler(this.tmrMain_Tick);
			// 
			// tmrWork
			// 
			this.tmrWork.Tick += new System.EventHandler(this.tmrWork_Tick);
			// 
			// stsMain
			// 
			this.stsMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sslVersion,
            this.sslError,
            this.spbCountTime,
            this.sslTime});
			this.stsMain.Location = new System.Drawing.Point(0, 540);
			this.stsMain.Name = "stsMain";
			this.stsMain.ShowItemToolTips = true;
			this.stsMain.Size = new System.Drawing.Size(784, 22);
			this.stsMain.SizingGrip = false;
			this.stsMain.TabIndex = 2;
			// 
			// sslVersion
			// 
			this.sslVersion.AutoSize = false;
			this.sslVersion.Name = "sslVersion";
			this.sslVersion.Size = new System.Drawing.Size(100, 17);
			this.sslVersion.Text = "Версия 1.0";
			this.sslVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// sslError
			// 
			this.sslError.AutoSize = false;
			this.sslError.Name = "sslError";
			this.sslError.Size = new System.Drawing.Size(100, 17);
			this.sslError.Text = "Ошибок: 0";
			this.sslError.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// spbCountTime
			// 
			this.spbCountTime.AutoSize = false;
			this.spbCountTime.Maximum = 400;
			this.spbCountTime.Name = "spbCountTime";
			this.spbCountTime.Size = new System.Drawing.Size(400, 16);
			this.spbCountTime.Step = 1;
			// 
			// sslTime
			// 
			this.sslTime.AutoSize = false;
			this.sslTime.Name = "sslTime";
			this.sslTime.Size = new System.Drawing.Size(160, 17);
			this.sslTime.Text = "Времени осталось: 00:00:00";
			this.sslTime.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tbcMain
			// 
			this.tbcMain.Location = new System.Drawing.Point(0, 27);
			this.tbcMain.Name = "tbcMain";
			this.tbcMain.SelectedIndex = 0;
			this.tbcMain.Size = new System.Drawing.Size(784, 510);
			this.tbcMain.TabIndex = 3;
			// 
			// nicMain
			// 
			this.nicMain.BalloonTipText = "Программа запущена и сконфигурирована. Версия_0.10.10";
			this.nicMain.BalloonTipTitle = "mbReader";
			this.nicMain.Icon = ((System.Drawing.Icon)(resources.GetObject("nicMain.Icon")));
			this.nicMain.Text = "mbReader";
			this.nicMain.Visible = true;
			// 
			// tmrLog
			// 
			this.tmrLog.Tick += new System.EventHandler(this.tmrLog_Tick);
			// 
			// frmMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(784, 562);
			this.Controls.Add(this.tbcMain);
			this.Controls.Add(this.stsMain);
			this.Controls.Add(this.mnuMain);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.mnuMain;
			this.MaximizeBox = false;
			this.Name = "frmMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Считыватель регистров";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
			this.Load += new System.EventHandler(this.frmMain_Load);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmMain_KeyDown);
			this.mnuMain.ResumeLayout(false);
			this.mnuMain.PerformLayout();
			this.stsMain.ResumeLayout(false);
			this.stsMain.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.MenuStrip mnuMain;
		private ToolStripMenuItem mnuProgram;
		private ToolStripMenuItem mnuExit;
		private ToolStripMenuItem mnuDevice;
		private ToolStripMenuItem mnuRun;
		private ToolStripMenuItem mnuStop;
		private ToolStripMenuItem mnuService;
		private ToolStripMenuItem mnuSettings;
		private ToolStripSeparator mnuN1;
		private ToolStripMenuItem mnuClearField;
		private ToolStripMenuItem mnuClearCounters;
		private System.Windows.Forms.Timer tmrMain;
		private System.Windows.Forms.Timer tmrWork;
		private ToolStripMenuItem mnuHelp;
		private ToolStripMenuItem mnuUserManual;
		private StatusStrip stsMain;
		private ToolStripStatusLabel sslError;
		private ToolStripProgressBar spbCountTime;
		private ToolStripMenuItem mnuContinue;
		private ToolStripStatusLabel sslVersion;
		private ToolStripStatusLabel sslTime;
		private TabControl tbcMain;
		private ToolStripMenuItem mnuSaveAs;
		private ToolStripSeparator toolStripSeparator1;
		private NotifyIcon nicMain;
		private System.Windows.Forms.Timer tmrLog;
		private ToolStripMenuItem mnuLicens;
	}
}
