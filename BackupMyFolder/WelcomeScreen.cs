/*
 * Shows a fixed dialog that summarises the most recent backup: when it finished, its result and
 * the next scheduled run. The constructor builds the controls, then DisplaySummary fills the date
 * and status labels from the last log and the scheduled job. Labels it does not overwrite keep
 * their designer sample text. The check box writes the show-at-startup choice to the shared
 * configuration and saves it, Help opens the help file, and OK closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using System.IO;
using WeltaLio;
using PSTStationCore;
using System.ComponentModel;

namespace BackupMyFolder
{
    /// <summary>
    /// Summary description for WelcomeScreen.
    /// </summary>
    public class WelcomeScreen : System.Windows.Forms.Form
    {

        /// <summary>
        /// Starts checked from the designer, not from the saved setting. Its handler is attached
        /// after Checked is set, so building the form does not save the configuration.
        /// </summary>
        private System.Windows.Forms.CheckBox chkResetBackupPST;
        private System.Windows.Forms.Label label1;
        private Button hlpBttn;
        private Button okBttn;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label backupDate;
        private Label nextDate;
        private Label status;
        private FensaVik AOMTrace = null;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// InitializeComponent must run first so the labels exist. AOMTrace must be assigned before
        /// DisplaySummary, which calls TRACE_ENTER on it at once.
        /// </summary>
        public WelcomeScreen(FensaVik pAOMTrace)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            AOMTrace = pAOMTrace;

            DisplaySummary();
        }

        private void DisplaySummary()
        {
            AOMTrace.TRACE_ENTER();

            // Loaded by the last log ID; the "None" layout is used when no log is found.
            Log lastLog = Log.GetLogFromID(AOMTrace, Log.GetLastLogID(AOMTrace));

            if (lastLog != null)
            {
                // StopRun is taken as a tick count, so a stored zero becomes DateTime.MinValue and
                // is shown as an empty date below.
                DateTime dtLastBackup = new DateTime(lastLog.StopRun);
                // Read from a static job on Connect, which must already be set up before this form
                // opens.
                DateTime dtNextBackup = Connect.newJob.Schedule.NextDate;

                if (dtLastBackup != DateTime.MinValue)
                    backupDate.Text = dtLastBackup.ToShortDateString() + " " + dtLastBackup.ToShortTimeString();
                else
                    backupDate.Text = "";

                // A result not listed here leaves status showing the designer text.
                switch (lastLog.Result)
                {
                    case JobResult.OK:
                        // The status text is written only from the last log's result and does not
                        // depend on the dates checked around it.
                        status.Text = "OK" + "\r\n" + "\r\n";
                        break;
                    case JobResult.KO:
                        status.Text = "Failed" + "\r\n" + "\r\n";
                        break;
                    case JobResult.Scheduled:
                        status.Text = "Scheduled" + "\r\n" + "\r\n";
                        break;
                    case JobResult.Running:
                        status.Text = "Running" + "\r\n" + "\r\n";
                        break;
                    case JobResult.Halted:
                        status.Text = "Halted" + "\r\n" + "\r\n";
                        break;
                }


                // A next date equal to DateTime.MinValue leaves the label blank instead of showing
                // a year-one date.
                if (dtNextBackup != DateTime.MinValue)
                    nextDate.Text = dtNextBackup.ToShortDateString() + " " + dtNextBackup.ToShortTimeString();
                else
                    nextDate.Text = "";
            }
            else
            {
                // With no backup history, only the "Previous backup:    None" line stays visible.
                label2.Text += "    None";
                backupDate.Visible = false;
                status.Visible = false;
                nextDate.Visible = false;
                label3.Visible = false;
                label4.Visible = false;
                label5.Visible = false;
            }
            AOMTrace.TRACE_EXIT();
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer container is released only on an explicit Dispose, not from the
            // finalizer. base.Dispose runs in both cases so the form itself is always released.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(WelcomeScreen));
            this.chkResetBackupPST = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.hlpBttn = new System.Windows.Forms.Button();
            this.okBttn = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.backupDate = new System.Windows.Forms.Label();
            this.nextDate = new System.Windows.Forms.Label();
            this.status = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // chkResetBackupPST
            // 
            this.chkResetBackupPST.BackColor = System.Drawing.Color.Transparent;
            this.chkResetBackupPST.Checked = true;
            this.chkResetBackupPST.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkResetBackupPST.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.chkResetBackupPST.ForeColor = System.Drawing.Color.Black;
            this.chkResetBackupPST.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.chkResetBackupPST.Location = new System.Drawing.Point(8, 144);
            this.chkResetBackupPST.Name = "chkResetBackupPST";
            this.chkResetBackupPST.Size = new System.Drawing.Size(192, 16);
            this.chkResetBackupPST.TabIndex = 2;
            this.chkResetBackupPST.Text = "Always show when Outlook starts";
            this.chkResetBackupPST.CheckedChanged += new System.EventHandler(this.chkResetBackupPST_CheckedChanged);
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Font = new System.Drawing.Font("Verdana", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(346, 48);
            this.label1.TabIndex = 49;
            this.label1.Text = "BackupMyFolder!";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // hlpBttn
            // 
            this.hlpBttn.Location = new System.Drawing.Point(264, 104);
            this.hlpBttn.Name = "hlpBttn";
            this.hlpBttn.TabIndex = 1;
            this.hlpBttn.Text = "Help";
            this.hlpBttn.Click += new System.EventHandler(this.hlpBttn_Click);
            // 
            // okBttn
            // 
            this.okBttn.Location = new System.Drawing.Point(264, 136);
            this.okBttn.Name = "okBttn";
            this.okBttn.TabIndex = 0;
            this.okBttn.Text = "OK";
            this.okBttn.Click += new System.EventHandler(this.okBttn_Click);
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Location = new System.Drawing.Point(16, 56);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(312, 16);
            this.label2.TabIndex = 56;
            this.label2.Text = "Previous backup:";
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Location = new System.Drawing.Point(32, 72);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(72, 16);
            this.label3.TabIndex = 57;
            this.label3.Text = "Backup date:";
            // 
            // label4
            // 
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.Location = new System.Drawing.Point(32, 88);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(48, 16);
            this.label4.TabIndex = 58;
            this.label4.Text = "Status:";
            // 
            // label5
            // 
            this.label5.BackColor = System.Drawing.Color.Transparent;
            this.label5.Location = new System.Drawing.Point(16, 112);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(96, 16);
            this.label5.TabIndex = 59;
            this.label5.Text = "Next backup date:";
            // 
            // backupDate
            // 
            this.backupDate.BackColor = System.Drawing.Color.Transparent;
            this.backupDate.Location = new System.Drawing.Point(120, 72);
            this.backupDate.Name = "backupDate";
            this.backupDate.Size = new System.Drawing.Size(120, 16);
            this.backupDate.TabIndex = 60;
            this.backupDate.Text = "10/01/2006 15:32";
            // 
            // nextDate
            // 
            this.nextDate.BackColor = System.Drawing.Color.Transparent;
            this.nextDate.Location = new System.Drawing.Point(120, 112);
            this.nextDate.Name = "nextDate";
            this.nextDate.Size = new System.Drawing.Size(120, 16);
            this.nextDate.TabIndex = 61;
            this.nextDate.Text = "10/01/2006 15:32";
            // 
            // status
            // 
            this.status.BackColor = System.Drawing.Color.Transparent;
            this.status.Location = new System.Drawing.Point(120, 88);
            this.status.Name = "status";
            this.status.Size = new System.Drawing.Size(120, 16);
            this.status.TabIndex = 62;
            this.status.Text = "Failed";
            // 
            // WelcomeScreen
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = new System.Drawing.Size(346, 167);
            this.Controls.Add(this.status);
            this.Controls.Add(this.nextDate);
            this.Controls.Add(this.backupDate);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.okBttn);
            this.Controls.Add(this.hlpBttn);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.chkResetBackupPST);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WelcomeScreen";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BackupMyFolder!";
            this.ResumeLayout(false);

        }
#endregion


        private void hlpBttn_Click(object sender, System.EventArgs e)
        {
            // ShowHelp is only called when the file exists, so a missing file gives a message
            // instead of a failed help call.
            if (File.Exists(PSTStationConfiguration.BMFHelpFile))
                Help.ShowHelp(this, PSTStationConfiguration.BMFHelpFile);
            else
                MessageBox.Show("The help file \"" + PSTStationConfiguration.BMFHelpFile + "\" cannot be found.");
        }

        private void chkResetBackupPST_CheckedChanged(object sender, System.EventArgs e)
        {
            // Saved on every toggle, so the choice sticks even if the form is closed another way.
            PSTStationConfiguration.currentConfig.showSummary = chkResetBackupPST.Checked;
            // currentConfig is a shared static object, so other code reading showSummary sees the
            // new value straight away, whether or not the save succeeds.
            PSTStationConfiguration.SaveConfig(AOMTrace);
        }

        private void okBttn_Click(object sender, System.EventArgs e)
        {
            // Closing needs no save of its own because each toggle of the check box has already
            // been saved.
            Close();

        }

    }
}
