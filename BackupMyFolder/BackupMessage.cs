/*
 * A modal message box that shows a caller's text with OK/Help or Yes/No/Help buttons, and can also
 * close itself when a given thread finishes. The static Show builds the form, writes the message
 * into the body label, picks which button panel is visible, blocks in ShowDialog and then turns
 * the outcome into a DialogResult. The button handlers record the answer in answeredYes before
 * closing. When a thread is passed in, a 200 ms timer polls it and closes the dialog once it has
 * ended, so the box can serve as a wait message.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;


namespace BackupMyFolder
{
    /// <summary>
    /// Dialogue box of BackupMyFolder!
    /// </summary>
    internal class BackupMessage : System.Windows.Forms.Form
    {

        #region FORM_VARIABLES

        private Label label1;
        /// <summary>
        /// Starts false and only the Yes handler sets it to true, so any other way of closing
        /// counts as No.
        /// </summary>
        private bool answeredYes;
        private Label label2;
        private Button help_yes_no_Bttn;
        private Button noBttn;
        private Button yesBttn;
        private Button help_ok_bttn;
        private Button ok_bttn;
        private Panel yes_no_panel;
        private Panel ok_panel;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timerThreadCheck;

        #endregion

        #region INTERNAL_VARIABLES

        /// <summary>
        /// Thread whose end closes the dialog; when it is null the polling timer stays off.
        /// </summary>
        private Thread localThread = null;

        #endregion

        #region FORM_FUNCTIONS

        /// <summary>
        /// Default constructor
        /// </summary>
        public BackupMessage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds a dialog that also closes on its own when waitFor finishes.
        /// </summary>
        public BackupMessage(Thread waitFor)
        {
            InitializeComponent();

            this.localThread = waitFor;

            if (localThread != null)
            {
                // The tick handler uses localThread without a null check, so the timer may only
                // run when a thread was given. Ticks fire on the UI thread once ShowDialog's
                // message loop runs.
                this.timerThreadCheck.Enabled = true;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BackupMessage));
            this.label1 = new System.Windows.Forms.Label();
            this.help_yes_no_Bttn = new System.Windows.Forms.Button();
            this.noBttn = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.yesBttn = new System.Windows.Forms.Button();
            this.yes_no_panel = new System.Windows.Forms.Panel();
            this.ok_panel = new System.Windows.Forms.Panel();
            this.help_ok_bttn = new System.Windows.Forms.Button();
            this.ok_bttn = new System.Windows.Forms.Button();
            this.timerThreadCheck = new System.Windows.Forms.Timer(this.components);
            this.yes_no_panel.SuspendLayout();
            this.ok_panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Font = new System.Drawing.Font("Verdana", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(0, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(346, 24);
            this.label1.TabIndex = 49;
            this.label1.Text = "BackupMyFolder!";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // help_yes_no_Bttn
            // 
            this.help_yes_no_Bttn.BackColor = System.Drawing.SystemColors.Control;
            this.help_yes_no_Bttn.Location = new System.Drawing.Point(184, 0);
            this.help_yes_no_Bttn.Name = "help_yes_no_Bttn";
            this.help_yes_no_Bttn.TabIndex = 1;
            this.help_yes_no_Bttn.Text = "Help";
            this.help_yes_no_Bttn.Click += new System.EventHandler(this.helpBttn_Click);
            // 
            // noBttn
            // 
            this.noBttn.BackColor = System.Drawing.SystemColors.Control;
            this.noBttn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.noBttn.Location = new System.Drawing.Point(96, 0);
            this.noBttn.Name = "noBttn";
            this.noBttn.TabIndex = 56;
            this.noBttn.Text = "No";
            this.noBttn.Click += new System.EventHandler(this.noBttn_Click);
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Cursor = System.Windows.Forms.Cursors.Default;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(8, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(336, 136);
            this.label2.TabIndex = 57;
            this.label2.Text = "ligne1\r\nligne2\r\nligne3\r\nligne4";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // yesBttn
            // 
            this.yesBttn.BackColor = System.Drawing.SystemColors.Control;
            this.yesBttn.Location = new System.Drawing.Point(8, 0);
            this.yesBttn.Name = "yesBttn";
            this.yesBttn.TabIndex = 0;
            this.yesBttn.Text = "Yes";
            this.yesBttn.Click += new System.EventHandler(this.yesBttn_Click);
            // 
            // yes_no_panel
            // 
            this.yes_no_panel.BackColor = System.Drawing.Color.Transparent;
            this.yes_no_panel.Controls.Add(this.help_yes_no_Bttn);
            this.yes_no_panel.Controls.Add(this.noBttn);
            this.yes_no_panel.Controls.Add(this.yesBttn);
            this.yes_no_panel.Location = new System.Drawing.Point(48, 104);
            this.yes_no_panel.Name = "yes_no_panel";
            this.yes_no_panel.Size = new System.Drawing.Size(264, 24);
            this.yes_no_panel.TabIndex = 0;
            // 
            // ok_panel
            // 
            this.ok_panel.BackColor = System.Drawing.Color.Transparent;
            this.ok_panel.Controls.Add(this.help_ok_bttn);
            this.ok_panel.Controls.Add(this.ok_bttn);
            this.ok_panel.Location = new System.Drawing.Point(80, 104);
            this.ok_panel.Name = "ok_panel";
            this.ok_panel.Size = new System.Drawing.Size(192, 24);
            this.ok_panel.TabIndex = 59;
            // 
            // help_ok_bttn
            // 
            this.help_ok_bttn.BackColor = System.Drawing.SystemColors.Control;
            this.help_ok_bttn.Location = new System.Drawing.Point(104, 0);
            this.help_ok_bttn.Name = "help_ok_bttn";
            this.help_ok_bttn.TabIndex = 1;
            this.help_ok_bttn.Text = "Help";
            this.help_ok_bttn.Click += new System.EventHandler(this.helpBttn_Click);
            // 
            // ok_bttn
            // 
            this.ok_bttn.BackColor = System.Drawing.SystemColors.Control;
            this.ok_bttn.Location = new System.Drawing.Point(16, 0);
            this.ok_bttn.Name = "ok_bttn";
            this.ok_bttn.TabIndex = 0;
            this.ok_bttn.Text = "OK";
            this.ok_bttn.Click += new System.EventHandler(this.ok_bttn_Click);
            // 
            // timerThreadCheck
            // 
            this.timerThreadCheck.Interval = 200;
            this.timerThreadCheck.Tick += new System.EventHandler(this.timerThreadCheck_Tick);
            // 
            // BackupMessage
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = new System.Drawing.Size(346, 135);
            this.Controls.Add(this.ok_panel);
            this.Controls.Add(this.yes_no_panel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BackupMessage";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BackupMyFolder!";
            this.yes_no_panel.ResumeLayout(false);
            this.ok_panel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Without a thread, only the user's button click or the close box ends the dialog.
        /// </summary>
        public static System.Windows.Forms.DialogResult Show(String message, System.Windows.Forms.MessageBoxButtons buttonsType)
        {
            return Show(message, buttonsType, null);
        }

        public static System.Windows.Forms.DialogResult Show(String message, System.Windows.Forms.MessageBoxButtons buttonsType, Thread waitFor)
        {

            // Declare all variables.
            BackupMessage statusMsg = new BackupMessage(waitFor);

            // Replaces the designer's placeholder lines in the body label.
            statusMsg.label2.Text = message;

            switch (buttonsType)
            {
                // OK button
                case MessageBoxButtons.OK:
                    // We need to display the OK button
                    statusMsg.ok_panel.Visible = true;
                    statusMsg.yes_no_panel.Visible = false;

                    break;
                // YES / NO buttons
                case MessageBoxButtons.YesNo:
                    // We need to display the Yes / No button
                    statusMsg.ok_panel.Visible = false;
                    statusMsg.yes_no_panel.Visible = true;

                    break;

                // Other button types, such as YesNoCancel, show no buttons, so only the close box
                // or the thread ending can close the box, and the result is Cancel.
                default: // Kick all panels
                    statusMsg.ok_panel.Visible = false;
                    statusMsg.yes_no_panel.Visible = false;
                    break;

            }

            // Display dialogue box (Modal form - thread stop)
            statusMsg.ShowDialog();
            // answeredYes is a plain bool field, so it can still be read after Dispose.
            statusMsg.Dispose();



            // Return DialogResult
            switch (buttonsType)
            {
                // OK button
                case MessageBoxButtons.OK:
                    // OK comes back however the dialog was closed, even by the thread ending.
                    return System.Windows.Forms.DialogResult.OK;
                // YES / NO buttons
                case MessageBoxButtons.YesNo:
                    // answeredYes is set to true only by the Yes button, so a No click, closing by
                    // the window's close box or closing because the watched thread ended all give
                    // No.
                    if (statusMsg.answeredYes)
                        return System.Windows.Forms.DialogResult.Yes;
                    else
                        return System.Windows.Forms.DialogResult.No;

                default:
                    return DialogResult.Cancel;
            }
        }


        #endregion

        #region BUTTONS_FUNCTIONS

        private void yesBttn_Click(object sender, System.EventArgs e)
        {
            this.answeredYes = true;

            // Close form
            this.Close();
        }

        private void noBttn_Click(object sender, System.EventArgs e)
        {
            this.answeredYes = false;

            // Close form
            this.Close();
        }


        private void helpBttn_Click(object sender, System.EventArgs e)
        {
            // When the configured help file is missing, a plain message box names the path instead
            // of opening help.
            if (System.IO.File.Exists(PSTStationCore.PSTStationConfiguration.BMFHelpFile))
            {
                Help.ShowHelp(this, PSTStationCore.PSTStationConfiguration.BMFHelpFile);
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("The help file \"" + PSTStationCore.PSTStationConfiguration.BMFHelpFile + "\" cannot be found.");
            }
        }

        #endregion

        private void ok_bttn_Click(object sender, System.EventArgs e)
        {
            // Close form
            this.Close();
        }



        private void timerThreadCheck_Tick(object sender, System.EventArgs e)
        {
            // Once IsAlive is false the thread has finished, so Join returns at once before the
            // form closes and ShowDialog returns to Show.
            if (!this.localThread.IsAlive)
            {
                this.localThread.Join();

                // Close form
                this.Close();
            }

        }
    }
}
