/*
 * Shows the settings dialog for backups and moves options between it and
 * PSTStationConfiguration.currentConfig. FrmConfig_Load fills the controls from that configuration
 * and from the schedule of Connect.newJob. The OK button runs cmdOK_Click, which checks the backup
 * directory and then calls SaveSettings. SaveSettings writes the options back, applies the working
 * directory, Outlook-close and schedule to the job, and switches between full and folder-level
 * backup. It then saves the configuration and wakes the service. The instance flag _OKContinue
 * links the OK handler to FrmConfig_Closing, which cancels the pending close while that flag is
 * false.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using WeltaLio;

using PSTStationCore;
using Microsoft.Office.Interop.Outlook;

namespace BackupMyFolder
{
	/// <summary>
	/// The caller passes a trace object that every handler using AOMTrace relies on.
	/// FrmConfig_Closing and help_ok_bttn_Click do not trace.
	/// </summary>
	internal class FrmConfig : System.Windows.Forms.Form
	{
        /// <summary>
        /// Static, so each new FrmConfig replaces the trace object for the whole class. It stays
        /// null until the first constructor runs.
        /// </summary>
        public static FensaVik AOMTrace = null;

        #region Resources C functions
        [DllImport("user32.dll")]
        static extern int LoadString(System.IntPtr hInstance, uint uID, StringBuilder lpBuffer, int nBufferMax);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetModuleHandle(string lpModuleName);        

        #endregion

        #region User code

        /// <summary>
        /// SaveSettings sets this to true or false to match the chosen schedule radio. This form
        /// never reads it.
        /// </summary>
        public static bool bschedule = false;

        /// <summary>
        /// When true, FrmConfig_Load disables the options group and cmdOK_Click skips SaveSettings.
        /// OK then only validates the path.
        /// </summary>
        public static bool bfrmGlobalSettings = false;

        /// <summary>
        /// SaveSettings assigns it from dtHourStartAt.Value, a full DateTime whose date part is
        /// whatever the picker holds, not only the hour and minute.
        /// </summary>
        public static DateTime _startTime;

        /// <summary>
        /// cmdOK_Click resets this to true on each click. A failed check or a declined prompt sets
        /// it false, and FrmConfig_Closing then keeps the dialog open.
        /// </summary>
        bool _OKContinue = true;

        #endregion
        
		/// <summary>
		/// Handlers call AOMTrace without null checks, so pAOMTrace must not be null.
		/// </summary>
		public FrmConfig(FensaVik pAOMTrace)
		{
			InitializeComponent();
            AOMTrace = pAOMTrace;
            // The designer format "h:mm tt" is replaced with the current culture's short time
            // pattern. The stored dtHourStartAt text therefore follows that culture.
            string format = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern;
            dtHourStartAt.CustomFormat = format;
		}
		
		/// <summary>
		/// The designer container, which holds the tooltips, is disposed only on an explicit
		/// Dispose, not from a finalizer.
		/// </summary>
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
		// NOTE: The following procedure is required by the Windows Form Designer
		// It can be modified using the Windows Form Designer.  
		// Do not modify it using the code editor.
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.FontDialog fontDialog1;
		private System.Windows.Forms.GroupBox groupBox1;
        private Label label16;
        private CheckBox chkOutLookClose;
		private CheckBox chkIncludeSubfolders;
		private CheckBox chkExcludeAttach;
		private CheckBox chkWriteStatusInPSTs;
		private GroupBox groupBox2;
		private RadioButton radFullPstBackup;
		private RadioButton radFolderlevelBackup;
		private Button settingsSave_btn;
        private Button settingsCancel_btn;
        private Button btnBrowsePstFile1;
		private GroupBox groupBox3;
        private Label dtStartAt;
		private System.Windows.Forms.ToolTip toolTips;
		private System.ComponentModel.IContainer components;
        private FolderBrowserDialog folderBrowserDialog1;
        private Button help_ok_bttn;
		private RadioButton radDoNotSchedule;
		private RadioButton radScheduleBackup;
		private DateTimePicker dtHourStartAt;
        private ErrorProvider errorProvider;
        private Label label1;
        private TextBox txtBackupWorkingPath;
		
		/// <summary>
		/// Besides layout, radDoNotSchedule starts checked and both backup-mode radios start
		/// unchecked. The first Checked assignment in FrmConfig_Load therefore fires one of the two
		/// CheckedChanged handlers.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmConfig));
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.fontDialog1 = new System.Windows.Forms.FontDialog();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.radDoNotSchedule = new System.Windows.Forms.RadioButton();
			this.radScheduleBackup = new System.Windows.Forms.RadioButton();
			this.dtHourStartAt = new System.Windows.Forms.DateTimePicker();
			this.dtStartAt = new System.Windows.Forms.Label();
			this.btnBrowsePstFile1 = new System.Windows.Forms.Button();
			this.txtBackupWorkingPath = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.chkOutLookClose = new System.Windows.Forms.CheckBox();
			this.chkIncludeSubfolders = new System.Windows.Forms.CheckBox();
			this.chkExcludeAttach = new System.Windows.Forms.CheckBox();
			this.chkWriteStatusInPSTs = new System.Windows.Forms.CheckBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.radFullPstBackup = new System.Windows.Forms.RadioButton();
			this.radFolderlevelBackup = new System.Windows.Forms.RadioButton();
			this.settingsSave_btn = new System.Windows.Forms.Button();
            this.settingsCancel_btn = new System.Windows.Forms.Button();
            this.toolTips = new System.Windows.Forms.ToolTip(this.components);
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.help_ok_bttn = new System.Windows.Forms.Button();
			this.errorProvider = new System.Windows.Forms.ErrorProvider();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.BackColor = System.Drawing.Color.Transparent;
			this.groupBox1.Controls.Add(this.groupBox3);
			this.groupBox1.Controls.Add(this.btnBrowsePstFile1);
			this.groupBox1.Controls.Add(this.txtBackupWorkingPath);
			this.groupBox1.Controls.Add(this.label16);
			this.groupBox1.Controls.Add(this.chkOutLookClose);
			this.groupBox1.Controls.Add(this.chkIncludeSubfolders);
			this.groupBox1.Controls.Add(this.chkExcludeAttach);
			this.groupBox1.Controls.Add(this.chkWriteStatusInPSTs);
			this.groupBox1.Controls.Add(this.groupBox2);
			this.groupBox1.Location = new System.Drawing.Point(9, 5);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(416, 288);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Options";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.radDoNotSchedule);
			this.groupBox3.Controls.Add(this.radScheduleBackup);
			this.groupBox3.Controls.Add(this.dtHourStartAt);
			this.groupBox3.Controls.Add(this.dtStartAt);
			this.groupBox3.Location = new System.Drawing.Point(16, 180);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(168, 98);
			this.groupBox3.TabIndex = 6;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Schedule option";
			// 
			// radDoNotSchedule
			// 
			this.radDoNotSchedule.Checked = true;
			this.radDoNotSchedule.Location = new System.Drawing.Point(8, 64);
			this.radDoNotSchedule.Name = "radDoNotSchedule";
			this.radDoNotSchedule.Size = new System.Drawing.Size(112, 16);
			this.radDoNotSchedule.TabIndex = 2;
			this.radDoNotSchedule.TabStop = true;
			this.radDoNotSchedule.Text = "Do not schedule";
			this.toolTips.SetToolTip(this.radDoNotSchedule, "Deactivate the backup.");
			// 
			// radScheduleBackup
			// 
			this.radScheduleBackup.Location = new System.Drawing.Point(8, 20);
			this.radScheduleBackup.Name = "radScheduleBackup";
			this.radScheduleBackup.Size = new System.Drawing.Size(120, 16);
			this.radScheduleBackup.TabIndex = 0;
			this.radScheduleBackup.Text = "Schedule backup";
			this.toolTips.SetToolTip(this.radScheduleBackup, "Activate the backup.");
			// 
			// dtHourStartAt
			// 
			this.dtHourStartAt.CustomFormat = "h:mm tt";
			this.dtHourStartAt.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtHourStartAt.Location = new System.Drawing.Point(72, 40);
			this.dtHourStartAt.Name = "dtHourStartAt";
			this.dtHourStartAt.ShowUpDown = true;
			this.dtHourStartAt.Size = new System.Drawing.Size(64, 20);
			this.dtHourStartAt.TabIndex = 1;
			this.toolTips.SetToolTip(this.dtHourStartAt, "Select the hour when BackupMyFolder! will process the backup on your PST files.");
			// 
			// dtStartAt
			// 
			this.dtStartAt.Location = new System.Drawing.Point(24, 42);
			this.dtStartAt.Name = "dtStartAt";
			this.dtStartAt.Size = new System.Drawing.Size(48, 16);
			this.dtStartAt.TabIndex = 22;
			this.dtStartAt.Text = "Start at :";
			this.toolTips.SetToolTip(this.dtStartAt, "The hour when BackupMyFolder! will process the backup on your PST files.");
			// 
			// btnBrowsePstFile1
			// 
			this.btnBrowsePstFile1.BackColor = System.Drawing.SystemColors.Control;
			this.btnBrowsePstFile1.Location = new System.Drawing.Point(376, 38);
			this.btnBrowsePstFile1.Name = "btnBrowsePstFile1";
			this.btnBrowsePstFile1.Size = new System.Drawing.Size(32, 25);
			this.btnBrowsePstFile1.TabIndex = 1;
			this.btnBrowsePstFile1.Tag = "BROWSE_PSTFILE";
			this.btnBrowsePstFile1.Text = "...";
			this.toolTips.SetToolTip(this.btnBrowsePstFile1, "Allow you to select the default folder.");
			this.btnBrowsePstFile1.Click += new System.EventHandler(this.BrowseDirectory1_Click);
			// 
			// txtBackupWorkingPath
			// 
			this.txtBackupWorkingPath.Location = new System.Drawing.Point(8, 40);
			this.txtBackupWorkingPath.Name = "txtBackupWorkingPath";
			this.txtBackupWorkingPath.Size = new System.Drawing.Size(360, 20);
			this.txtBackupWorkingPath.TabIndex = 0;
			this.txtBackupWorkingPath.Tag = "Default folder where the backup PST files will be stored";
			this.txtBackupWorkingPath.Text = "";
			// 
			// label16
			// 
			this.label16.Location = new System.Drawing.Point(8, 24);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(96, 16);
			this.label16.TabIndex = 19;
			this.label16.Text = "Backup directory :";
			this.toolTips.SetToolTip(this.label16, "Default folder where the backup PST files will be stored");
			// 
			// chkOutLookClose
			// 
			this.chkOutLookClose.BackColor = System.Drawing.Color.Transparent;
			this.chkOutLookClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.chkOutLookClose.ForeColor = System.Drawing.Color.Black;
			this.chkOutLookClose.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.chkOutLookClose.Location = new System.Drawing.Point(16, 145);
			this.chkOutLookClose.Name = "chkOutLookClose";
			this.chkOutLookClose.Size = new System.Drawing.Size(184, 16);
			this.chkOutLookClose.TabIndex = 5;
			this.chkOutLookClose.Text = "Backup only if outlook is closed";
			this.toolTips.SetToolTip(this.chkOutLookClose, "Check if Outlook is running or not when backuping.");
			// 
			// chkIncludeSubfolders
			// 
			this.chkIncludeSubfolders.BackColor = System.Drawing.Color.Transparent;
			this.chkIncludeSubfolders.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.chkIncludeSubfolders.ForeColor = System.Drawing.Color.Black;
			this.chkIncludeSubfolders.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.chkIncludeSubfolders.Location = new System.Drawing.Point(16, 73);
			this.chkIncludeSubfolders.Name = "chkIncludeSubfolders";
			this.chkIncludeSubfolders.Size = new System.Drawing.Size(120, 16);
			this.chkIncludeSubfolders.TabIndex = 2;
			this.chkIncludeSubfolders.Text = "Include subfolders";
			this.toolTips.SetToolTip(this.chkIncludeSubfolders, "Process or not the subfolders by default.");
			// 
			// chkExcludeAttach
			// 
			this.chkExcludeAttach.BackColor = System.Drawing.Color.Transparent;
			this.chkExcludeAttach.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.chkExcludeAttach.ForeColor = System.Drawing.Color.Black;
			this.chkExcludeAttach.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.chkExcludeAttach.Location = new System.Drawing.Point(16, 97);
			this.chkExcludeAttach.Name = "chkExcludeAttach";
			this.chkExcludeAttach.Size = new System.Drawing.Size(128, 16);
			this.chkExcludeAttach.TabIndex = 3;
			this.chkExcludeAttach.Text = "Exclude attachments";
			this.toolTips.SetToolTip(this.chkExcludeAttach, "Exclude or not the attachments when backuping messages by default.");
			// 
			// chkWriteStatusInPSTs
			// 
			this.chkWriteStatusInPSTs.BackColor = System.Drawing.Color.Transparent;
			this.chkWriteStatusInPSTs.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.chkWriteStatusInPSTs.ForeColor = System.Drawing.Color.Black;
			this.chkWriteStatusInPSTs.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.chkWriteStatusInPSTs.Location = new System.Drawing.Point(16, 121);
			this.chkWriteStatusInPSTs.Name = "chkWriteStatusInPSTs";
			this.chkWriteStatusInPSTs.Size = new System.Drawing.Size(128, 16);
			this.chkWriteStatusInPSTs.TabIndex = 4;
			this.chkWriteStatusInPSTs.Text = "Write status in PST";
			this.toolTips.SetToolTip(this.chkWriteStatusInPSTs, "Write or not the status when backuping.");
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.radFullPstBackup);
			this.groupBox2.Controls.Add(this.radFolderlevelBackup);
			this.groupBox2.Location = new System.Drawing.Point(232, 180);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(136, 72);
			this.groupBox2.TabIndex = 7;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Backup option";
			// 
			// radFullPstBackup
			// 
			this.radFullPstBackup.Location = new System.Drawing.Point(8, 44);
			this.radFullPstBackup.Name = "radFullPstBackup";
			this.radFullPstBackup.Size = new System.Drawing.Size(112, 16);
			this.radFullPstBackup.TabIndex = 1;
			this.radFullPstBackup.Text = "Full PST backup ";
			this.toolTips.SetToolTip(this.radFullPstBackup, "All the PST files in your profile will be backuped.");
			this.radFullPstBackup.CheckedChanged += new System.EventHandler(this.radFullPstBackup_CheckedChanged);
			// 
			// radFolderlevelBackup
			// 
			this.radFolderlevelBackup.Location = new System.Drawing.Point(8, 20);
			this.radFolderlevelBackup.Name = "radFolderlevelBackup";
			this.radFolderlevelBackup.Size = new System.Drawing.Size(120, 16);
			this.radFolderlevelBackup.TabIndex = 0;
			this.radFolderlevelBackup.Text = "Folder level backup ";
			this.toolTips.SetToolTip(this.radFolderlevelBackup, "Allow you to choose the folders you want to backup.");
			this.radFolderlevelBackup.CheckedChanged += new System.EventHandler(this.radFolderlevelBackup_CheckedChanged);
			// 
			// settingsSave_btn
			// 
			this.settingsSave_btn.BackColor = System.Drawing.SystemColors.Control;
			this.settingsSave_btn.ForeColor = System.Drawing.SystemColors.ControlText;
			this.settingsSave_btn.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.settingsSave_btn.Location = new System.Drawing.Point(248, 304);
			this.settingsSave_btn.Name = "settingsSave_btn";
			this.settingsSave_btn.Size = new System.Drawing.Size(80, 24);
			this.settingsSave_btn.TabIndex = 2;
			this.settingsSave_btn.Text = "OK";
			this.settingsSave_btn.Click += new System.EventHandler(this.cmdOK_Click);
			// DialogResult OK is set after cmdOK_Click, as Mono closes a dialog before a DialogResult button's Click
			this.settingsSave_btn.Click += delegate { this.DialogResult = System.Windows.Forms.DialogResult.OK; };
			// 
			// settingsCancel_btn
			// 
			this.settingsCancel_btn.BackColor = System.Drawing.SystemColors.Control;
			this.settingsCancel_btn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.settingsCancel_btn.ForeColor = System.Drawing.SystemColors.ControlText;
			this.settingsCancel_btn.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.settingsCancel_btn.Location = new System.Drawing.Point(344, 304);
			this.settingsCancel_btn.Name = "settingsCancel_btn";
			this.settingsCancel_btn.Size = new System.Drawing.Size(80, 24);
			this.settingsCancel_btn.TabIndex = 3;
			this.settingsCancel_btn.Text = "Cancel";
			// 
			// help_ok_bttn
			// 
			this.help_ok_bttn.BackColor = System.Drawing.SystemColors.Control;
			this.help_ok_bttn.Location = new System.Drawing.Point(152, 304);
			this.help_ok_bttn.Name = "help_ok_bttn";
			this.help_ok_bttn.Size = new System.Drawing.Size(80, 24);
			this.help_ok_bttn.TabIndex = 1;
			this.help_ok_bttn.Text = "Help";
			this.help_ok_bttn.Click += new System.EventHandler(this.help_ok_bttn_Click);
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Location = new System.Drawing.Point(8, 312);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(60, 16);
			this.label1.TabIndex = 4;
			this.label1.Text = "version 1.0";
			// 
			// FrmConfig
			// 
			this.AcceptButton = this.settingsSave_btn;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.CancelButton = this.settingsCancel_btn;
			this.ClientSize = new System.Drawing.Size(434, 338);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.help_ok_bttn);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.settingsSave_btn);
			this.Controls.Add(this.settingsCancel_btn);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "FrmConfig";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "BackupMyFolder! Settings";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmConfig_Closing);
			this.Load += new System.EventHandler(this.FrmConfig_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}

        /// <summary>
        /// Runs only from cmdOK_Click after the directory check. The order matters. The prompt may
        /// return before anything is assigned. Options then go into currentConfig, then into the
        /// live job, then the schedule is applied. The mode switch compares against the old
        /// bFullPstBackup. SaveConfig persists everything before the service is woken.
        /// </summary>
        private void SaveSettings()
        {
			AOMTrace.TRACE_ENTER();
			
			// Need warning user if clear BackupMyFolder 
			if(radFullPstBackup.Checked)
			{
				AOMTrace.TRACE("FullPSTBackup checked");
				// The prompt below must appear only when switching from folder-level to full
				// backup, because that switch is what clears the per-folder parameters.
				if(!PSTStationConfiguration.currentConfig.bFullPstBackup)
				{
					AOMTrace.TRACE("FullPSTBackup checked and before configuration was FolderLevelBackup");
					// When the reported length is zero, the prompt is skipped and the switch to
					// full backup goes ahead.
					int nbEntryPropertiesID = Connect.GetLengthEntryPropertiesID();
					AOMTrace.TRACE("Length of 'EntryPropertiesID' : " + nbEntryPropertiesID);
					if (nbEntryPropertiesID != 0)
					{						
						// The prompt appears only when Connect also reports specific parameters as
						// set. Otherwise the switch proceeds without asking.
						if(Connect.specParametersSet(AOMTrace))
						{
                            DialogResult result = BackupMessage.Show("The specific parameter setting of each folder will be lost!\n\nDo you want to continue?", MessageBoxButtons.YesNo);
							if (result == DialogResult.No)
							{
								AOMTrace.TRACE("User doesn't want to remove props");
								// Setting this to false makes FrmConfig_Closing cancel the close.
								// The dialog then stays open with the folder-level option
								// restored, and nothing has been saved yet.
								_OKContinue = false;
								// Checking folder level fires radFolderlevelBackup_CheckedChanged.
								// That handler re-enables the subfolders box and restores its
								// value from the configuration.
								radFolderlevelBackup.Checked = true;
								AOMTrace.TRACE_EXIT();
								return;
							}
						}
					}
				}
			}

            // These values change only the in-memory configuration here. They reach disk only
            // through SaveConfig at the end of this method.
            PSTStationConfiguration.currentConfig.chkExcludeAttach = chkExcludeAttach.Checked;
            PSTStationConfiguration.currentConfig.chkWriteStatusInPSTs = chkWriteStatusInPSTs.Checked;
            PSTStationConfiguration.currentConfig.chkIncludeSubfolders = chkIncludeSubfolders.Checked;
            PSTStationConfiguration.currentConfig.chkOutLookClose = chkOutLookClose.Checked;
            PSTStationConfiguration.currentConfig.backupWorkingPath = txtBackupWorkingPath.Text;

            // Dynamic changes of settings
			if (Connect.newJob != null)
			{
				// The working directory and the Outlook-close option reach the job only when a job
				// object exists. Otherwise only the configuration carries them.
				Connect.newJob.SetWorkingDir(txtBackupWorkingPath.Text, AOMTrace);
                Connect.newJob.SetOutLookClose(chkOutLookClose.Checked, AOMTrace);
			}
			else
			{
				AOMTrace.TRACE("The Job doesn't exists");
			}

            #region Schedule settings
            // Build time start		
			_startTime = dtHourStartAt.Value;						
			// The start time is stored as the picker's display text, which depends on the
			// culture's short time pattern. FrmConfig_Load reads that same text back into the
			// picker.
			PSTStationConfiguration.currentConfig.dtHourStartAt = dtHourStartAt.Text;

			// Schedule backup
			if(radScheduleBackup.Checked)
			{
				// The two schedule radios share groupBox3, so this one is already unchecked.
				// Keeping it false makes the do-not-schedule block below skip.
				radDoNotSchedule.Checked = false;
				bschedule = true;
                AOMTrace.TRACE("Job is Schedule");
				if (Connect.newJob != null)
				{
                    // The schedule string is built by Connect from _startTime, so
                    // _startTime is assigned before this point.
                    string scheduleString = Connect.BuildScheduleString(AOMTrace);
					// The schedule string is set before SetJobScheduled, so the job is scheduled
					// with the new start time.
					Connect.newJob.SetJobScheduleString(scheduleString, AOMTrace);
                    // Schedule the job
                    Connect.newJob.SetJobScheduled(AOMTrace);
				}
				else
				{
					AOMTrace.TRACE("The Job doesn't exists");
				}
            }

            // don't schedule backup
            if (radDoNotSchedule.Checked)
            {
                // Unchecking this radio here does not change what has already been applied. The
                // job is already unscheduled, and bschedule has been cleared.
                radDoNotSchedule.Checked = false;
                // bschedule is cleared even when there is no job to unschedule.
                bschedule = false;
                AOMTrace.TRACE("Job is not Schedule");
                if (Connect.newJob != null)
                {
                    Connect.newJob.SetJobNotScheduled(AOMTrace);
                }
                else
                {
                    AOMTrace.TRACE("The Job doesn't exists");
                }
            }
            #endregion

			PSTStationConfiguration.currentConfig.backupWorkingPath = txtBackupWorkingPath.Text;
			// The backup archive path is derived from the working directory. For example, "D:\Bak"
			// gives "D:\Bak\Backup.pst". A path that already ends in a backslash gets a doubled
			// separator.
			PSTStationConfiguration.currentConfig.txtBackupPstFile = PSTStationConfiguration.currentConfig.backupWorkingPath + @"\" + "Backup.pst";
            
            // Use to active/disapactive all the PST
			if(radFullPstBackup.Checked)
			{
				// bFullPstBackup still holds the previous mode at this point, so this branch tells
				// a first switch to full backup apart from a re-save in full mode. It must be read
				// before it is assigned below.
				if(!PSTStationConfiguration.currentConfig.bFullPstBackup)
				{
                    AOMTrace.TRACE("FullPSTBackup checked and before configuration was FolderLevelBackup");
					PSTStationConfiguration.currentConfig.bFullPstBackup = true;
                    // A first switch to full backup calls FullPstBackupOption. A re-save in full
                    // mode calls SetFullPSTBackupOption instead.
                    Connect.FullPstBackupOption(AOMTrace);
				}
				else
				{
                    AOMTrace.TRACE("FullPSTBackup checked and before configuration was also FullPSTBackup");
                    Connect.SetFullPSTBackupOption(AOMTrace);
				}
			}

			if(radFolderlevelBackup.Checked)
			{
                AOMTrace.TRACE("FolderLevelBackup checked");
				// Switching from full to folder-level clears the archive database. The user is
				// then told to set each folder's backup parameters from the folder context menu.
				if(PSTStationConfiguration.currentConfig.bFullPstBackup)
                {
                    Connect.ClearPstDB(AOMTrace); 
                    AOMTrace.TRACE("FolderLevelBackup checked and before configuration was FullPSTBackup");
                    BackupMessage.Show("In order to backup folder, you must set backup information by using right clic on folder and selecting 'BackupMyFolder!'.", MessageBoxButtons.OK);
				}
				// This is assigned after the check above. ClearPstDB and the message therefore
				// happen only on a switch from full mode, and re-saving in folder-level mode does
				// neither.
				PSTStationConfiguration.currentConfig.bFullPstBackup = false;
			}

            // Persists everything assigned above, including bFullPstBackup, txtBackupPstFile and
            // the start-time text.
            PSTStationConfiguration.SaveConfig(AOMTrace);

			// Both buttons are disabled once saving finishes, so the same dialog instance cannot
			// save twice. The service is woken only after the configuration has been written.
			settingsCancel_btn.Enabled = false;
			settingsSave_btn.Enabled = false;
			Connect.WakeUpBMFService(AOMTrace);
			AOMTrace.TRACE_EXIT();
        }

		/// <summary>
		/// Validates the backup directory, then saves unless bfrmGlobalSettings is set. It never
		/// closes the form itself. The second Click handler sets DialogResult.OK afterwards, and
		/// FrmConfig_Closing cancels that close when _OKContinue is false.
		/// </summary>
		private void cmdOK_Click(object sender, System.EventArgs e)
		{
			AOMTrace.TRACE_ENTER();
			// init error message
			this.errorProvider.SetError(this.txtBackupWorkingPath, "");

			// For example, a path that Directory.Exists reports as missing gives strError "The
			// directory does not exist. " and the icon on label16. An existing path leaves
			// strError empty, which clears that icon.
			string BadDir1 = "The directory does not exist. ";
			string strError = "";
			_OKContinue = true;
			
			try 
			{
				// An empty path fails without any error text, so the dialog stays open with no
				// ErrorProvider message.
				if (txtBackupWorkingPath.Text != "")
				{
					if (!Directory.Exists(txtBackupWorkingPath.Text))
					{
						_OKContinue = false;
						strError += BadDir1;
					}
				}
				else
				{
					_OKContinue = false;
				}
			}
			catch(System.Exception ex) 
			{
				// Any exception during the directory check is reported to the user as an invalid
				// destination, and the dialog stays open.
				strError = "The directory does not exist or the destination file is not a PST.";
				_OKContinue = false;
				AOMTrace.TRACE(ex.Message);
			}

			// if error, show a message
			errorProvider.SetError(this.label16, strError);
			
			// Returning here skips SaveSettings, so neither the configuration nor the job changes.
			if (_OKContinue == false)
			{
				AOMTrace.TRACE_EXIT();
				return;
			}
				
			// When bfrmGlobalSettings is set, the options group is disabled on load and nothing is
			// saved, so OK only validates the path and closes.
			if (bfrmGlobalSettings == false) 
			{
				// SaveSettings can itself set _OKContinue false when the user declines the prompt,
				// which also blocks the close.
				SaveSettings();
			}

			AOMTrace.TRACE_EXIT();
		}

		/// <summary>
		/// Fills the controls from currentConfig, then the schedule from Connect.newJob when a job
		/// exists. The mode radio is set after chkIncludeSubfolders, so its CheckedChanged handler
		/// decides that box. In full mode it ends up checked and disabled.
		/// </summary>
		private void FrmConfig_Load(object sender, System.EventArgs e)
		{
            AOMTrace.TRACE_ENTER();
            if (bfrmGlobalSettings) 
			{
				// The options become read-only, but the values below are still loaded for display.
				groupBox1.Enabled = false;
            }
            #region Set All Option Parameters
            chkExcludeAttach.Checked = PSTStationConfiguration.currentConfig.chkExcludeAttach;
            AOMTrace.TRACE("ExcludeAttach: " + PSTStationConfiguration.currentConfig.chkExcludeAttach);
            chkWriteStatusInPSTs.Checked = PSTStationConfiguration.currentConfig.chkWriteStatusInPSTs;
            AOMTrace.TRACE("WriteStatusInPSTs: " + PSTStationConfiguration.currentConfig.chkWriteStatusInPSTs);
            chkIncludeSubfolders.Checked = PSTStationConfiguration.currentConfig.chkIncludeSubfolders;
            AOMTrace.TRACE("IncludeSubfolders: " + PSTStationConfiguration.currentConfig.chkIncludeSubfolders);
            chkOutLookClose.Checked = PSTStationConfiguration.currentConfig.chkOutLookClose;
            AOMTrace.TRACE("OutLookClose: " + PSTStationConfiguration.currentConfig.chkOutLookClose);
			txtBackupWorkingPath.Text = PSTStationConfiguration.currentConfig.backupWorkingPath;
            AOMTrace.TRACE("backupWorkingPath: " + PSTStationConfiguration.currentConfig.backupWorkingPath);
            AOMTrace.TRACE("FullPstBackup: " + PSTStationConfiguration.currentConfig.bFullPstBackup);
			if(PSTStationConfiguration.currentConfig.bFullPstBackup)
            {
				radFullPstBackup.Checked = true;
            }
			else
            {
                radFolderlevelBackup.Checked = true;
            }
            #endregion

            #region Set Schedule Option
            // Schedule

            if (Connect.newJob != null)
            {
                if (Connect.newJob.Schedule.ScheduleString != null)
                {
                    AOMTrace.TRACE("ScheduleString: " + Connect.newJob.Schedule.ScheduleString);
                    // It means daily
					if (Connect.newJob.Schedule.ScheduleString[0] == '2')
					{
                        AOMTrace.TRACE("StartTime: " + Connect.newJob.Schedule.StartTime.ToString());
                        dtHourStartAt.Value = Connect.newJob.Schedule.StartTime;
					}
					else
                    {
                        AOMTrace.TRACE("The Schedule format is not good. Set default format");
						AOMTrace.TRACE("HourStartAt: " + PSTStationConfiguration.currentConfig.dtHourStartAt);
						dtHourStartAt.Text = PSTStationConfiguration.currentConfig.dtHourStartAt;
					}
				}

                AOMTrace.TRACE("Status: " + Connect.newJob.Status);
                // The dialog shows "scheduled" only when a job exists and is not NonScheduled.
                // Otherwise radDoNotSchedule keeps its designer default of checked.
                if (Connect.newJob.Status != JobStatus.NonScheduled)
                {
                    radScheduleBackup.Checked = true;
                }
            }
            else
            {
                AOMTrace.TRACE("No job");
				// With no job, the dialog shows do-not-schedule, whatever was saved before.
				radDoNotSchedule.Checked = true;
				AOMTrace.TRACE("HourStartAt: " + PSTStationConfiguration.currentConfig.dtHourStartAt);
				dtHourStartAt.Text = PSTStationConfiguration.currentConfig.dtHourStartAt;
            }
            #endregion

			AOMTrace.TRACE_EXIT();
        }
        private void BrowseDirectory1_Click(object sender, System.EventArgs e)
        {
            AOMTrace.TRACE_ENTER();
            folderBrowserDialog1.Description = "Choose Directory:";
            // The picker opens at the current path text. Cancelling leaves the text unchanged.
            folderBrowserDialog1.RootFolder = Environment.SpecialFolder.Desktop;
            folderBrowserDialog1.SelectedPath = txtBackupWorkingPath.Text;
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                // Clearing the text first makes TextChanged fire even when the same folder is
                // chosen again.
                txtBackupWorkingPath.Text = "";
                txtBackupWorkingPath.Text = folderBrowserDialog1.SelectedPath;
            }
            AOMTrace.TRACE_EXIT();
        }

        /// <summary>
        /// Opens the help file only if it exists on disk. Otherwise a message box names the path
        /// that was looked for.
        /// </summary>
        private void help_ok_bttn_Click(object sender, EventArgs e)
        {
            if (System.IO.File.Exists(PSTStationConfiguration.BMFHelpFile))
            {
                Help.ShowHelp(this, PSTStationConfiguration.BMFHelpFile);
            }
            else
            {
                MessageBox.Show("The help file \"" + PSTStationConfiguration.BMFHelpFile + "\" cannot be found.");
            }
        }

        /// <summary>
        /// A cancelled close resets the flag to true. A following Cancel or title-bar close
        /// therefore goes through.
        /// </summary>
        private void FrmConfig_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A failed validation or a declined prompt leaves _OKContinue false, so the close
            // triggered by the OK button's DialogResult is cancelled here. The flag is reset
            // either way so the next close attempt starts clean.
            if (_OKContinue == false)
            {
                _OKContinue = true;
                e.Cancel = true;
                return;
            }
            else
            {
                _OKContinue = true;
            }
        }

		#region Handle PST backup and folder level backup

        /// <summary>
        /// Full backup forces subfolders on and locks the checkbox. The box is re-enabled and
        /// restored from the saved configuration when folder-level is chosen again.
        /// </summary>
        private void radFullPstBackup_CheckedChanged(object sender, EventArgs e)
		{
            // Include subfolders must be checked
            chkIncludeSubfolders.Checked = true;
            chkIncludeSubfolders.Enabled = false;
            AOMTrace.TRACE("IncludeSubfolders: " + PSTStationConfiguration.currentConfig.chkIncludeSubfolders);
		}
	
		/// <summary>
		/// Runs on any change of this radio, including being unchecked. It restores the box from
		/// the saved configuration, not from its last on-screen value.
		/// </summary>
		private void radFolderlevelBackup_CheckedChanged(object sender, EventArgs e)
		{
            chkIncludeSubfolders.Enabled = true;
            chkIncludeSubfolders.Checked = PSTStationConfiguration.currentConfig.chkIncludeSubfolders;
            AOMTrace.TRACE("IncludeSubfolders: " + PSTStationConfiguration.currentConfig.chkIncludeSubfolders);
		}
		#endregion
    }
}
