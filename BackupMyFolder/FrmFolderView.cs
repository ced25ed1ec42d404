/*
 * Shows a tree of the Outlook folders flagged for backup, each folder's backup options, and the
 * state of the last or running backup job. On Load the form binds the MAPI namespace, fills the
 * general option labels from the job schedule and configuration, and starts a worker thread. That
 * thread walks the configured folder list, and in full-PST mode the store list, building each
 * folder's chain up to its store root under an off-screen TopNode. It then hands the finished
 * branches to the tree control on the control's own thread. Each node's Tag holds settings read
 * from folder properties through native calls, taken from the nearest flagged ancestor when the
 * folder inherits, and its icon, font and color come from the matching folder-detail log row.
 * RefreshTreeViewForDelegate re-reads that log to update the progress box and restyle nodes, while
 * the trace object, application object and namespace live in static fields shared by every
 * instance.
 */
using System;
using System.Collections;
using System.Text;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Outlook = Microsoft.Office.Interop.Outlook;
using WeltaLio;
using PSTStationCore;


namespace BackupMyFolder
{
	/// <summary>
	/// Each instance keeps its own tree and node table, but its trace object, application object
	/// and namespace are static fields, so all instances share them. RefreshTreeViewSuppThread2
	/// rebuilds the node table and TopNode on every Load.
	/// </summary>
	public class FrmFolderView : System.Windows.Forms.Form
	{
		//AOMTrace
		public static WeltaLio.FensaVik AOMTrace = null;

		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox chkOutLookClose;
		private System.Windows.Forms.Label txt_Updating_FolderView;

		//BackupMyFolder
		public static object  applicationObject = null;
		/// <summary>
		/// Outlook namespace obtained lazily by calling GetNamespace("MAPI") through reflection on
		/// applicationObject. Several methods build it when it is still null, so whichever runs
		/// first creates it and later calls reuse it.
		/// </summary>
		public static Microsoft.Office.Interop.Outlook.NameSpace NS = null;
		private System.Windows.Forms.GroupBox gpBMF;
		private System.Windows.Forms.TextBox txtPstFile;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.CheckBox chkIncludeSubfolders;
		private System.Windows.Forms.CheckBox chkExcludeAttach;
		private System.Windows.Forms.CheckBox chkWriteStatusInPSTs;
		private System.Windows.Forms.Label isBackuped;
		private System.Windows.Forms.Button Close_btn;
		private System.Windows.Forms.GroupBox gpBMFStatus;
		
		//BackupMyFolder
		//Label
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label lblLastBackupDate;
		private System.Windows.Forms.Label lblBackupFileSize;
		private System.Windows.Forms.Label IsNotBackuped;
		private System.Windows.Forms.Label labnoFolder;


		/// <summary>
		/// Maps store ID followed by entry ID to the TreeNode already built for that folder, so
		/// addFolderListView can attach a new chain to an existing branch instead of creating the
		/// folder twice. RefreshTreeViewSuppThread2 replaces it with a new Hashtable, so
		/// addFolderListView must not run before that.
		/// </summary>
		public System.Collections.Hashtable _ListNodesFoldersBackupEIDs = null;
		private System.Windows.Forms.Label IsSetDoNotBackup;
		/// <summary>
		/// Row count of the folder-detail log seen at the last check; CheckForRefreshTreeView
		/// repaints every node whenever the count differs. It starts at 0, so the first check that
		/// finds any rows repaints everything.
		/// </summary>
		public int iFolderDetailCount = 0;

		private System.Windows.Forms.ImageList ilFolder;
		/// <summary>
		/// Sorted tree whose ImageList order must match the image indices ChangeNodeState assigns,
		/// because CheckForRefreshTreeView compares a node's ImageIndex against its own state
		/// numbering.
		/// </summary>
		public System.Windows.Forms.TreeView trFolderView;
		/// <summary>
		/// This is the node whose last known result was Processing.
		/// </summary>
		public System.Windows.Forms.TreeNode lastBKNode = null;
		/// <summary>
		/// FillBackupingInformation shows, hides and fills this box. It stays hidden while no job
		/// is running or while the reported percentage is negative or 100.
		/// </summary>
		public System.Windows.Forms.GroupBox gpProgression;
		private System.Windows.Forms.Label label2;
		public System.Windows.Forms.Label lblFolderName;
		public System.Windows.Forms.ProgressBar pbBackuping;
		private System.Windows.Forms.Label lblFolderOptions;
		private System.Windows.Forms.Label labelHourStartAt;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button btnHelp;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label5;

		// PR_BACKUPMYFOLDER MAPI property tag
		private const uint PR_BACKUPMYFOLDER = 0x70020003;

		//Constructor
		#region Contructor And Destructor
		public FrmFolderView(WeltaLio.FensaVik pAOMTrace, object ApplicationObject)
		{
			// The Load handler and the background tree build touch these controls, so
			// InitializeComponent must run first.
			InitializeComponent();

			// Both targets are static fields, so creating another form replaces the trace object
			// and application object for every existing instance as well.
			AOMTrace = pAOMTrace;
			applicationObject = ApplicationObject;
		}

		// Clean up any resources being used.
		protected override void Dispose( bool disposing )
		{
			// Only the designer components are released here; the tree nodes and the static
			// namespace keep their values.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion
		
		//InitializeComponent
		#region IHM
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmFolderView));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.lblFolderOptions = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.labelHourStartAt = new System.Windows.Forms.Label();
            this.chkOutLookClose = new System.Windows.Forms.CheckBox();
            this.chkWriteStatusInPSTs = new System.Windows.Forms.CheckBox();
            this.txt_Updating_FolderView = new System.Windows.Forms.Label();
            this.gpBMF = new System.Windows.Forms.GroupBox();
            this.txtPstFile = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.chkIncludeSubfolders = new System.Windows.Forms.CheckBox();
            this.chkExcludeAttach = new System.Windows.Forms.CheckBox();
            this.isBackuped = new System.Windows.Forms.Label();
            this.trFolderView = new System.Windows.Forms.TreeView();
            this.ilFolder = new System.Windows.Forms.ImageList(this.components);
            this.Close_btn = new System.Windows.Forms.Button();
            this.gpBMFStatus = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.lblLastBackupDate = new System.Windows.Forms.Label();
            this.lblBackupFileSize = new System.Windows.Forms.Label();
            this.IsNotBackuped = new System.Windows.Forms.Label();
            this.labnoFolder = new System.Windows.Forms.Label();
            this.IsSetDoNotBackup = new System.Windows.Forms.Label();
            this.gpProgression = new System.Windows.Forms.GroupBox();
            this.pbBackuping = new System.Windows.Forms.ProgressBar();
            this.lblFolderName = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.btnHelp = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.gpBMF.SuspendLayout();
            this.gpBMFStatus.SuspendLayout();
            this.gpProgression.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = System.Drawing.Color.Transparent;
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.lblFolderOptions);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.labelHourStartAt);
            this.groupBox1.Controls.Add(this.chkOutLookClose);
            this.groupBox1.Controls.Add(this.chkWriteStatusInPSTs);
            this.groupBox1.Location = new System.Drawing.Point(248, 240);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(344, 88);
            this.groupBox1.TabIndex = 50;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "General option:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.BackColor = System.Drawing.Color.Transparent;
            this.label5.Location = new System.Drawing.Point(216, 24);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(44, 16);
            this.label5.TabIndex = 63;
            this.label5.Text = "Start at:";
            // 
            // lblFolderOptions
            // 
            this.lblFolderOptions.BackColor = System.Drawing.Color.Transparent;
            this.lblFolderOptions.Location = new System.Drawing.Point(88, 24);
            this.lblFolderOptions.Name = "lblFolderOptions";
            this.lblFolderOptions.Size = new System.Drawing.Size(120, 16);
            this.lblFolderOptions.TabIndex = 61;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Location = new System.Drawing.Point(8, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(75, 16);
            this.label1.TabIndex = 62;
            this.label1.Text = "Backup types:";
            // 
            // labelHourStartAt
            // 
            this.labelHourStartAt.BackColor = System.Drawing.Color.Transparent;
            this.labelHourStartAt.Location = new System.Drawing.Point(264, 24);
            this.labelHourStartAt.Name = "labelHourStartAt";
            this.labelHourStartAt.Size = new System.Drawing.Size(72, 16);
            this.labelHourStartAt.TabIndex = 57;
            // 
            // chkOutLookClose
            // 
            this.chkOutLookClose.BackColor = System.Drawing.Color.Transparent;
            this.chkOutLookClose.Enabled = false;
            this.chkOutLookClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.chkOutLookClose.ForeColor = System.Drawing.Color.Black;
            this.chkOutLookClose.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.chkOutLookClose.Location = new System.Drawing.Point(8, 64);
            this.chkOutLookClose.Name = "chkOutLookClose";
            this.chkOutLookClose.Size = new System.Drawing.Size(184, 16);
            this.chkOutLookClose.TabIndex = 56;
            this.chkOutLookClose.Text = "Backup only if outlook is closed";
            // 
            // chkWriteStatusInPSTs
            // 
            this.chkWriteStatusInPSTs.BackColor = System.Drawing.Color.Transparent;
            this.chkWriteStatusInPSTs.Enabled = false;
            this.chkWriteStatusInPSTs.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.chkWriteStatusInPSTs.ForeColor = System.Drawing.Color.Black;
            this.chkWriteStatusInPSTs.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.chkWriteStatusInPSTs.Location = new System.Drawing.Point(8, 48);
            this.chkWriteStatusInPSTs.Name = "chkWriteStatusInPSTs";
            this.chkWriteStatusInPSTs.Size = new System.Drawing.Size(128, 16);
            this.chkWriteStatusInPSTs.TabIndex = 47;
            this.chkWriteStatusInPSTs.Text = "Write status in PST";
            // 
            // txt_Updating_FolderView
            // 
            this.txt_Updating_FolderView.BackColor = System.Drawing.Color.Transparent;
            this.txt_Updating_FolderView.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txt_Updating_FolderView.Location = new System.Drawing.Point(25, 2);
            this.txt_Updating_FolderView.Name = "txt_Updating_FolderView";
            this.txt_Updating_FolderView.Size = new System.Drawing.Size(192, 16);
            this.txt_Updating_FolderView.TabIndex = 48;
            this.txt_Updating_FolderView.Text = "Updating FolderView ...";
            this.txt_Updating_FolderView.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.txt_Updating_FolderView.Visible = false;
            // 
            // gpBMF
            // 
            this.gpBMF.BackColor = System.Drawing.Color.Transparent;
            this.gpBMF.Controls.Add(this.txtPstFile);
            this.gpBMF.Controls.Add(this.label16);
            this.gpBMF.Controls.Add(this.chkIncludeSubfolders);
            this.gpBMF.Controls.Add(this.chkExcludeAttach);
            this.gpBMF.Controls.Add(this.isBackuped);
            this.gpBMF.Location = new System.Drawing.Point(249, 16);
            this.gpBMF.Name = "gpBMF";
            this.gpBMF.Size = new System.Drawing.Size(344, 136);
            this.gpBMF.TabIndex = 47;
            this.gpBMF.TabStop = false;
            this.gpBMF.Text = "BackupMyFolder! Information";
            this.gpBMF.Visible = false;
            // 
            // txtPstFile
            // 
            this.txtPstFile.BackColor = System.Drawing.SystemColors.Window;
            this.txtPstFile.Location = new System.Drawing.Point(16, 61);
            this.txtPstFile.Name = "txtPstFile";
            this.txtPstFile.ReadOnly = true;
            this.txtPstFile.Size = new System.Drawing.Size(312, 20);
            this.txtPstFile.TabIndex = 52;
            this.txtPstFile.Text = "";
            // 
            // label16
            // 
            this.label16.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label16.Location = new System.Drawing.Point(16, 45);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(280, 16);
            this.label16.TabIndex = 53;
            this.label16.Text = "Backup PST file :";
            // 
            // chkIncludeSubfolders
            // 
            this.chkIncludeSubfolders.BackColor = System.Drawing.Color.Transparent;
            this.chkIncludeSubfolders.Enabled = false;
            this.chkIncludeSubfolders.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.chkIncludeSubfolders.ForeColor = System.Drawing.Color.Black;
            this.chkIncludeSubfolders.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.chkIncludeSubfolders.Location = new System.Drawing.Point(16, 93);
            this.chkIncludeSubfolders.Name = "chkIncludeSubfolders";
            this.chkIncludeSubfolders.Size = new System.Drawing.Size(120, 16);
            this.chkIncludeSubfolders.TabIndex = 48;
            this.chkIncludeSubfolders.Text = "Include subfolders";
            // 
            // chkExcludeAttach
            // 
            this.chkExcludeAttach.BackColor = System.Drawing.Color.Transparent;
            this.chkExcludeAttach.Enabled = false;
            this.chkExcludeAttach.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.chkExcludeAttach.ForeColor = System.Drawing.Color.Black;
            this.chkExcludeAttach.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.chkExcludeAttach.Location = new System.Drawing.Point(16, 112);
            this.chkExcludeAttach.Name = "chkExcludeAttach";
            this.chkExcludeAttach.Size = new System.Drawing.Size(128, 16);
            this.chkExcludeAttach.TabIndex = 46;
            this.chkExcludeAttach.Text = "Exclude attachments";
            // 
            // isBackuped
            // 
            this.isBackuped.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.isBackuped.Location = new System.Drawing.Point(16, 24);
            this.isBackuped.Name = "isBackuped";
            this.isBackuped.Size = new System.Drawing.Size(296, 16);
            this.isBackuped.TabIndex = 37;
            this.isBackuped.Text = "This folder is backuped by \'BackupMyFolder!\'";
            // 
            // trFolderView
            // 
            this.trFolderView.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.trFolderView.HideSelection = false;
            this.trFolderView.ImageList = this.ilFolder;
            this.trFolderView.Location = new System.Drawing.Point(9, 21);
            this.trFolderView.Name = "trFolderView";
            this.trFolderView.Size = new System.Drawing.Size(224, 211);
            this.trFolderView.Sorted = true;
            this.trFolderView.TabIndex = 0;
            this.trFolderView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.trFolderView_AfterSelect);
            // 
            // ilFolder
            // 
            this.ilFolder.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.ilFolder.ImageSize = new System.Drawing.Size(16, 16);
            this.ilFolder.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilFolder.ImageStream")));
            this.ilFolder.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // Close_btn
            // 
            this.Close_btn.BackColor = System.Drawing.SystemColors.Control;
            this.Close_btn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close_btn.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Close_btn.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.Close_btn.Location = new System.Drawing.Point(512, 336);
            this.Close_btn.Name = "Close_btn";
            this.Close_btn.Size = new System.Drawing.Size(80, 24);
            this.Close_btn.TabIndex = 2;
            this.Close_btn.Text = "&Close";
            this.Close_btn.Click += new System.EventHandler(this.Close_btn_Click);
            // 
            // gpBMFStatus
            // 
            this.gpBMFStatus.BackColor = System.Drawing.Color.Transparent;
            this.gpBMFStatus.Controls.Add(this.label4);
            this.gpBMFStatus.Controls.Add(this.label3);
            this.gpBMFStatus.Controls.Add(this.lblLastBackupDate);
            this.gpBMFStatus.Controls.Add(this.lblBackupFileSize);
            this.gpBMFStatus.Location = new System.Drawing.Point(249, 160);
            this.gpBMFStatus.Name = "gpBMFStatus";
            this.gpBMFStatus.Size = new System.Drawing.Size(344, 72);
            this.gpBMFStatus.TabIndex = 45;
            this.gpBMFStatus.TabStop = false;
            this.gpBMFStatus.Text = "Status";
            this.gpBMFStatus.Visible = false;
            // 
            // label4
            // 
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label4.ForeColor = System.Drawing.Color.Black;
            this.label4.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label4.Location = new System.Drawing.Point(8, 48);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(104, 16);
            this.label4.TabIndex = 25;
            this.label4.Text = "Folder size:";
            this.label4.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label3.ForeColor = System.Drawing.Color.Black;
            this.label3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label3.Location = new System.Drawing.Point(8, 24);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(104, 16);
            this.label3.TabIndex = 24;
            this.label3.Text = "Last backup date:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblLastBackupDate
            // 
            this.lblLastBackupDate.BackColor = System.Drawing.Color.Transparent;
            this.lblLastBackupDate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.lblLastBackupDate.ForeColor = System.Drawing.Color.Black;
            this.lblLastBackupDate.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblLastBackupDate.Location = new System.Drawing.Point(120, 24);
            this.lblLastBackupDate.Name = "lblLastBackupDate";
            this.lblLastBackupDate.Size = new System.Drawing.Size(144, 16);
            this.lblLastBackupDate.TabIndex = 22;
            // 
            // lblBackupFileSize
            // 
            this.lblBackupFileSize.BackColor = System.Drawing.Color.Transparent;
            this.lblBackupFileSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.lblBackupFileSize.ForeColor = System.Drawing.Color.Black;
            this.lblBackupFileSize.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblBackupFileSize.Location = new System.Drawing.Point(120, 48);
            this.lblBackupFileSize.Name = "lblBackupFileSize";
            this.lblBackupFileSize.Size = new System.Drawing.Size(144, 16);
            this.lblBackupFileSize.TabIndex = 23;
            // 
            // IsNotBackuped
            // 
            this.IsNotBackuped.BackColor = System.Drawing.Color.Transparent;
            this.IsNotBackuped.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IsNotBackuped.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
            this.IsNotBackuped.Location = new System.Drawing.Point(256, 400);
            this.IsNotBackuped.Name = "IsNotBackuped";
            this.IsNotBackuped.Size = new System.Drawing.Size(256, 20);
            this.IsNotBackuped.TabIndex = 46;
            this.IsNotBackuped.Text = "This folder is not backuped by \'BackupMyFolder!\'";
            this.IsNotBackuped.Visible = false;
            // 
            // labnoFolder
            // 
            this.labnoFolder.BackColor = System.Drawing.Color.Transparent;
            this.labnoFolder.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
            this.labnoFolder.Location = new System.Drawing.Point(256, 424);
            this.labnoFolder.Name = "labnoFolder";
            this.labnoFolder.Size = new System.Drawing.Size(344, 16);
            this.labnoFolder.TabIndex = 49;
            this.labnoFolder.Text = "There is no folder configured to be backuped by BackupMyFolder!";
            // 
            // IsSetDoNotBackup
            // 
            this.IsSetDoNotBackup.BackColor = System.Drawing.Color.Transparent;
            this.IsSetDoNotBackup.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IsSetDoNotBackup.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
            this.IsSetDoNotBackup.Location = new System.Drawing.Point(256, 376);
            this.IsSetDoNotBackup.Name = "IsSetDoNotBackup";
            this.IsSetDoNotBackup.Size = new System.Drawing.Size(328, 20);
            this.IsSetDoNotBackup.TabIndex = 51;
            this.IsSetDoNotBackup.Text = "This folder is set to \'Do not backup\' by \'BackupMyFolder!\'";
            this.IsSetDoNotBackup.Visible = false;
            // 
            // gpProgression
            // 
            this.gpProgression.BackColor = System.Drawing.Color.Transparent;
            this.gpProgression.Controls.Add(this.pbBackuping);
            this.gpProgression.Controls.Add(this.lblFolderName);
            this.gpProgression.Controls.Add(this.label2);
            this.gpProgression.Location = new System.Drawing.Point(8, 240);
            this.gpProgression.Name = "gpProgression";
            this.gpProgression.Size = new System.Drawing.Size(224, 88);
            this.gpProgression.TabIndex = 51;
            this.gpProgression.TabStop = false;
            this.gpProgression.Text = "Backuping...";
            this.gpProgression.Visible = false;
            // 
            // pbBackuping
            // 
            this.pbBackuping.Location = new System.Drawing.Point(8, 64);
            this.pbBackuping.Name = "pbBackuping";
            this.pbBackuping.Size = new System.Drawing.Size(208, 16);
            this.pbBackuping.TabIndex = 2;
            // 
            // lblFolderName
            // 
            this.lblFolderName.Location = new System.Drawing.Point(16, 40);
            this.lblFolderName.Name = "lblFolderName";
            this.lblFolderName.Size = new System.Drawing.Size(200, 16);
            this.lblFolderName.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 24);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(72, 16);
            this.label2.TabIndex = 0;
            this.label2.Text = "Folder name:";
            // 
            // btnHelp
            // 
            this.btnHelp.Location = new System.Drawing.Point(408, 336);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(80, 23);
            this.btnHelp.TabIndex = 1;
            this.btnHelp.Text = "Help";
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // FrmFolderView
            // 
            this.AcceptButton = this.Close_btn;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.CancelButton = this.Close_btn;
            this.ClientSize = new System.Drawing.Size(602, 370);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.gpProgression);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.txt_Updating_FolderView);
            this.Controls.Add(this.gpBMF);
            this.Controls.Add(this.trFolderView);
            this.Controls.Add(this.Close_btn);
            this.Controls.Add(this.gpBMFStatus);
            this.Controls.Add(this.IsNotBackuped);
            this.Controls.Add(this.labnoFolder);
            this.Controls.Add(this.IsSetDoNotBackup);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FrmFolderView";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BackupMyFolder! FolderView";
            this.Load += new System.EventHandler(this.FrmFolderView_Load);
            // Closing with the title-bar button clears the view too, so the next Load does not add the tree twice
            this.Closed += new System.EventHandler(this.Close_btn_Click);
            this.groupBox1.ResumeLayout(false);
            this.gpBMF.ResumeLayout(false);
            this.gpBMFStatus.ResumeLayout(false);
            this.gpProgression.ResumeLayout(false);
            this.ResumeLayout(false);

        }

		/// <summary>
		/// Updates the progress box. It finds the folder currently being backed up, shows its name,
		/// and sets the progress bar from the percentage reported by the log. Any exception is
		/// traced and the display is left as it was.
		/// </summary>
		void FillBackupingInformation()
		{
			AOMTrace.TRACE_ENTER();
			try
			{
				// Entry ID reported as backing up; it is empty when no job runs, which leads to
				// the branch that hides the progress box.
				string strBackupFolder = LogPSTFolderDetail.GetBackupingFolderEID(AOMTrace);
				string strBackupFolderName = "";
				
				DataSet ds = LogPSTFolderDetail.GetFolderDetailList(AOMTrace);
				if(ds != null && ds.Tables.Count > 0)
				{	
					// A log row whose result is Processing overrides the entry ID returned just
					// above. Only the first such row is used.
					DataRow[] rowBackup = ds.Tables[0].Select("FolderResult=" + (int)JobResult.Processing);
					if(rowBackup.Length > 0)
					{
						try
						{
							strBackupFolder = rowBackup[0]["FolderEID"].ToString();
							strBackupFolderName = rowBackup[0]["FolderName"].ToString();
						}
						catch{}
					}
				}

				AOMTrace.TRACE("Backuping FolderEID: " + strBackupFolder);
				//se positionner sur le running
				if(strBackupFolder != string.Empty)
				{
					AOMTrace.TRACE("Job is backuping...");

					if(NS == null)
					{
						AOMTrace.TRACE("Construct Namespace object");
						//Construct Namespace object
						object[] Parms3 = new object[1];
						Parms3[0] = "MAPI";
						// applicationObject is held as a plain object, so GetNamespace is reached
						// through reflection rather than a typed call.
						NS = (Microsoft.Office.Interop.Outlook.NameSpace) applicationObject.GetType().InvokeMember("GetNamespace",BindingFlags.InvokeMethod,null,applicationObject,Parms3);
					}
				
					// A null store ID makes the namespace look the folder up by entry ID alone. If
					// that yields null, the folder name from the log row is shown instead.
					Outlook.MAPIFolder backupFolder = NS.GetFolderFromID(strBackupFolder,null);
					if(backupFolder != null)
					{
						AOMTrace.TRACE("Backuping folder name: " + backupFolder.Name);
						// Names longer than 30 characters are cut to fit the label: a 42-character
						// name shows its first 30 characters followed by three dots.
						if(backupFolder.Name.Length > 30)		
							this.lblFolderName.Text =  backupFolder.Name.Substring(0,30) + "...";
						else
							this.lblFolderName.Text =  backupFolder.Name;
					}
					else
						if(strBackupFolderName.Length > 0)
					{
						AOMTrace.TRACE("Backuping folder name: " + strBackupFolderName);
						if(strBackupFolderName.Length > 30)		
							this.lblFolderName.Text =  strBackupFolderName.Substring(0,30) + "...";
						else
							this.lblFolderName.Text =  strBackupFolderName;
					}
					
					int perc = LogPSTFolderDetail.GetPercentComp(AOMTrace);
					// A negative value or 100 means nothing is in progress, so the bar is reset to
					// 0 and the box is hidden; a value of 45 shows the box and sets the bar to 45.
					// Values are used as given, so they must lie within the bar's default 0 to 100
					// range.
					if(perc < 0 || perc == 100)
					{
						pbBackuping.Value = 0;
						gpProgression.Hide();
					}
					else
					{
						// Refresh paints the box at once when it first appears, instead of waiting
						// for the next paint cycle.
						if(!gpProgression.Visible)
						{
							gpProgression.Show();
							gpProgression.Refresh();
						}
						pbBackuping.Value = perc;
					}
					AOMTrace.TRACE("Backuping percent: " + perc);
				}
				else
				{
					AOMTrace.TRACE("No job in backup");
					gpProgression.Hide();
				}
				
			}
			catch (System.Exception ex)
			{
				AOMTrace.TRACE_ERROR("ERROR: " + ex.Message + ": " + ex.StackTrace);
			}
			AOMTrace.TRACE_EXIT();
		}

		/// <summary>
		/// Target of the refresh delegate. It updates the progress box first and then decides
		/// whether the tree needs restyling; an exception from the tree check is traced here rather
		/// than thrown.
		/// </summary>
		public void RefreshTreeViewForDelegate()
		{
			AOMTrace.TRACE_ENTER();

			AOMTrace.TRACE("Refresh event raised");
			try
			{
				FillBackupingInformation();
				CheckForRefreshTreeView();
			}
			catch (System.Exception ex)
			{
				AOMTrace.TRACE_ERROR("ERROR: " + ex.Message + ": " + ex.StackTrace);
			}
			AOMTrace.TRACE_EXIT();
		}
	
	
		/// <summary>
		/// Avoids a full repaint when nothing changed. A changed row count, or no remembered
		/// running node, walks the whole tree with RefreshTreeView; otherwise only the running
		/// node's current state is re-read and compared with its icon.
		/// </summary>
		public void CheckForRefreshTreeView()
		{
			AOMTrace.TRACE_ENTER();

			DataSet ds = LogPSTFolderDetail.GetFolderDetailList(AOMTrace);
			if(ds != null && ds.Tables.Count > 0)
			{	
				AOMTrace.TRACE("FolderDetail count: " + ds.Tables[0].Rows.Count);
				// Example: 12 rows last time and 13 now stores 13 and repaints every node. The
				// next call that again sees 13 rows takes the cheaper check below.
				if(iFolderDetailCount != ds.Tables[0].Rows.Count)
				{
					AOMTrace.TRACE("Number of FolderDetail changed");
					iFolderDetailCount = ds.Tables[0].Rows.Count;
					AOMTrace.TRACE("New number: " + iFolderDetailCount );
					RefreshTreeView(ds, null);
				}
				else
				{
					AOMTrace.TRACE("Number of FolderDetail has not changed");
					if(lastBKNode != null)
					{
						// Same key layout as Connect._ListFoldersBackupEIDs: entry ID, then root
						// entry ID, then store ID, joined without separators.
						string szKey = ((BackupMyFolderDataClass)this.lastBKNode.Tag).entryID.ToString() + ((BackupMyFolderDataClass)this.lastBKNode.Tag).rootEntryID.ToString() + ((BackupMyFolderDataClass)this.lastBKNode.Tag).storeID.ToString();
						JobResult lastBKNodeResult = JobResult.NOTSTARTED;

						AOMTrace.TRACE("Search the result of last backup treenode");
						// A folder in the configured list carries its PST path in the list entry.
						// Otherwise, only in full-PST mode, the PST path is asked from the store
						// itself. When neither succeeds, the result stays NOTSTARTED.
						if(Connect._ListFoldersBackupEIDs.ContainsKey(szKey))
						{
							lastBKNodeResult = GetJobResult(((BackupMyFolderDataClass)this.lastBKNode.Tag).entryID.ToString() ,((EntryParamsFolders) Connect._ListFoldersBackupEIDs[szKey]).path, ds );
						}
						else
						{
							if(PSTStationConfiguration.currentConfig.bFullPstBackup)
							{
								int iLength = Connect.GetLengthPSTpath(((BackupMyFolderDataClass)lastBKNode.Tag).storeID);
								AOMTrace.TRACE("Length of PST file path :" + iLength.ToString());

								// A zero length means the store path could not be measured, so the
								// lookup is skipped. Otherwise the builder is sized to the
								// reported length before GetPSTpath fills it.
								if(iLength != 0)
								{
									System.Text.StringBuilder filename = new  System.Text.StringBuilder(iLength);
									if (Connect.GetPSTpath(((BackupMyFolderDataClass)lastBKNode.Tag).storeID,filename) ==true) 
									{
										AOMTrace.TRACE("Read PstFile property: " + filename.ToString()) ;
										// récupération d'état du dernier backup dans le Dataset résultat
										lastBKNodeResult = GetJobResult(((BackupMyFolderDataClass)this.lastBKNode.Tag).entryID.ToString() ,filename.ToString() , ds );
									}
									else
									{
										//Do nothing.
									}
								}
								else
								{
									//Do nothing
								}
							}
						}
						

						// These numbers follow the image order ChangeNodeState uses, so they can
						// be compared directly with the node's ImageIndex. For example, a running
						// node whose log row now says OK gives 2 against its icon 4, which forces
						// a repaint.
						int nNewState = 0;
						switch(lastBKNodeResult)
						{
							case JobResult.NOTSTARTED:
								nNewState = 0;
								break;
							case JobResult.UNKNOWN:
								nNewState = 1;
								break;
							case JobResult.OK:
								nNewState = 2;
								break;
							case JobResult.KO:
								nNewState = 3;
								break;
							case JobResult.Processing:
								nNewState = 4;
								break;
							default:
								nNewState = 0;
								break;		
						}
						
						if(nNewState != this.lastBKNode.ImageIndex)
						{
							//Update ...
							AOMTrace.TRACE("State has changed");
							RefreshTreeView(ds, null);
						}
					}
					else
					{
						// Without a remembered running node there is nothing cheap to compare, so
						// the whole tree is walked. That walk sets lastBKNode again if it meets a
						// Processing row.
						AOMTrace.TRACE("No last backup" );
						RefreshTreeView(ds, null);
					}
				}
			}
			else
			{
				AOMTrace.TRACE("No FolderDetail");
			}
			AOMTrace.TRACE_EXIT();
		}
	

		/// <summary>
		/// Looks up the first log row that matches both the PST path and the folder entry ID. It
		/// returns NOTSTARTED when there is no table, UNKNOWN when no row matches, and otherwise
		/// that row's FolderResult cast to JobResult.
		/// </summary>
		public JobResult GetJobResult(string szEntryID, string szPSTName, DataSet dsSource)
		{
			
			if(dsSource == null || dsSource.Tables.Count == 0)
				return JobResult.NOTSTARTED;


			System.Data.DataTable dt = dsSource.Tables[0];
			DataRow[] rows;
			// The PST path is quoted for the filter expression, so a file named it's.pst becomes
			// it''s.pst and still matches its row.
			rows = dt.Select("PSTName='" + EscapeFilterValue(szPSTName) + "' AND FolderEID='" + szEntryID + "'");

			if(rows.Length == 0)
				return JobResult.UNKNOWN;
			else
				return (JobResult) rows[0]["FolderResult"] ;
			
		}

		// Doubles the quotes of a value placed in a DataTable filter expression
		private static string EscapeFilterValue(string value)
		{
			return value == null ? "" : value.Replace("'", "''");
		}


		/// <summary>
		/// Walks the tree depth first, starting from trNode or from the top level when trNode is
		/// null. For every tagged node it looks up the log result, and unless that result is
		/// NOTSTARTED it rebuilds the Tag and restyles the node.
		/// </summary>
		public void RefreshTreeView(DataSet dsSource, TreeNode trNode)
		{
			TreeNodeCollection nodes = null;
			AOMTrace.TRACE_ENTER();


			if(trNode == null)
			{
				AOMTrace.TRACE("Start with tree control");
				//Update from first level
				nodes = this.trFolderView.Nodes;
			}	
			else
			{	
				AOMTrace.TRACE("Start with tree node");
				nodes = trNode.Nodes;
			}
		
			// Each node recurses into its own children after it is handled, so a parent is
			// restyled before its descendants, and children are visited even below untagged nodes.
			foreach (TreeNode currentNode in nodes)
			{
				AOMTrace.TRACE("Process node: " + currentNode.Text);

				// Travaille sur le node
				if(currentNode.Tag != null)
				{
					AOMTrace.TRACE("Node contains tag");
					string szEntryID = ((BackupMyFolderDataClass)currentNode.Tag).entryID.ToString();
					string szRootEntryID = ((BackupMyFolderDataClass)currentNode.Tag).rootEntryID.ToString();
					string szStoreID = ((BackupMyFolderDataClass)currentNode.Tag).storeID.ToString();
					string szKey = szEntryID+szRootEntryID+szStoreID;


					//  Contrôle de l'ID du node pour déclarer son état (appel à getjobresult)

					JobResult currentNodeResult =  JobResult.NOTSTARTED;
					// A key found in the configured list gives the PST path directly, even for a
					// folder inside a PST. Outside that list, only full-PST mode resolves the path
					// from the store; any other folder keeps NOTSTARTED.
					if(Connect._ListFoldersBackupEIDs.ContainsKey(szKey))
					{
						// on est dans le cadre d'access
						// on cherche dans le htable le récupérer le pst concerné puis l'état du folder du node associé
						// même s'il s'agit d'un dossier de PST on doit le faire
					
						AOMTrace.TRACE("Node is contained in the FolderBackupEIDs list");
						string szPSTName = ((EntryParamsFolders) Connect._ListFoldersBackupEIDs[szKey]).path;
						currentNodeResult = GetJobResult(szEntryID, szPSTName, dsSource);

					}
					else
					{
						// On est dans un backup de pst complet, on demande l'état du pst
						if(PSTStationConfiguration.currentConfig.bFullPstBackup)
						{
							// A fresh builder holding the store ID is passed to each native call,
							// so the builder kept in the node's Tag is not handed to the native
							// side.
							int iLength = Connect.GetLengthPSTpath(new System.Text.StringBuilder(szStoreID));
							AOMTrace.TRACE("Length of PST file path :" + iLength.ToString());

							if(iLength !=0)
							{
								System.Text.StringBuilder filename = new  System.Text.StringBuilder(iLength);
								if (Connect.GetPSTpath(new  System.Text.StringBuilder(szStoreID) ,filename) ==true) 
								{
									AOMTrace.TRACE("Read PstFile property: " + filename.ToString()) ;
									// récupération d'état du dernier backup dans le Dataset résultat
									currentNodeResult = GetJobResult(szEntryID,filename.ToString(), dsSource);
								}
							}
						}
					}
					// If several nodes report Processing, the last one visited stays in
					// lastBKNode.
					if(currentNodeResult == JobResult.Processing)
					{
						AOMTrace.TRACE("Current node is running");
						this.lastBKNode = currentNode;
					}
					else
					{
						AOMTrace.TRACE("Current state: " + currentNodeResult.ToString());
					}

					// A NOTSTARTED node keeps its old Tag and style. Any other result re-reads the
					// folder's properties into a new Tag, restyles the node, and repaints the
					// control after each such node.
					if(currentNodeResult != JobResult.NOTSTARTED)
					{
						// Reconstruction and update tag
						BackupMyFolderDataClass itemData = ConstructBackupMyFolderData(((BackupMyFolderDataClass)currentNode.Tag).storeID, ((BackupMyFolderDataClass)currentNode.Tag).entryID, ((BackupMyFolderDataClass)currentNode.Tag).rootEntryID);
						currentNode.Tag = itemData;

						// Change node state in treeview
						AOMTrace.TRACE("Update state");
						ChangeNodeState(currentNode, currentNodeResult);

						this.trFolderView.Refresh();
					}
				}
				else
				{
					AOMTrace.TRACE("No data for this node");
				}
				// Monte d'un cran et retraiter
				AOMTrace.TRACE("Process child node of " + currentNode.Text);
				RefreshTreeView(dsSource,currentNode);
			}
			AOMTrace.TRACE_EXIT();
		}

		/// <summary>
		/// Resets the status labels, then either binds the namespace on first use or collapses the
		/// existing tree. It fills the general option box and starts the background thread that
		/// builds the tree; the tree itself is not filled on this thread.
		/// </summary>
		private void FrmFolderView_Load(object sender, System.EventArgs e)
		{
			AOMTrace.TRACE_ENTER();
			
			// Initialisation de l'IHM
			txt_Updating_FolderView.Show();
			IsNotBackuped.Hide();
			IsSetDoNotBackup.Hide();
			labnoFolder.Hide();

			// The no-folder label is moved from its designer position to the top of the detail
			// area, where it shows when the tree is empty.
			labnoFolder.Location = new System.Drawing.Point(247,24);
			
			trFolderView.BackColor = System.Windows.Forms.Control.DefaultBackColor;			
			object[] Parms3;
			
			if(NS == null)
			{
				AOMTrace.TRACE("Construct Namespace object");
				//Construct Namespace object
				Parms3 = new object[1];
				Parms3[0] = "MAPI";
				NS = (Microsoft.Office.Interop.Outlook.NameSpace) applicationObject.GetType().InvokeMember("GetNamespace",BindingFlags.InvokeMethod,null,applicationObject,Parms3);
			}
			else
			{
				// The namespace already exists from an earlier Load. Nodes[0] is a top-level node,
				// so its Parent is always null and the no-folder label is shown whenever the tree
				// has nodes; the background thread hides it again when the rebuilt tree is not
				// empty.
				AOMTrace.TRACE("Collapse and selection first node");
				trFolderView.CollapseAll();
				if (trFolderView.Nodes.Count>0)
				{
					this.trFolderView.SelectedNode = trFolderView.Nodes[0];
					if (trFolderView.SelectedNode.Parent==null)
					{
						labnoFolder.Show();
						labnoFolder.BringToFront();
						this.Refresh();
					}
				}
				else
				{
					labnoFolder.Show();
					labnoFolder.BringToFront();
					this.Refresh();
				}
			}
			
			// The write-status checkbox mirrors the saved configuration and was disabled in the
			// designer, so it is display only.
			chkWriteStatusInPSTs.Checked = PSTStationConfiguration.currentConfig.chkWriteStatusInPSTs; 
			
			//4-----------Onglet General Option
			if(Connect.newJob != null)
			{
				// Only a schedule string starting with '2' supplies the start time and the
				// run-without-Outlook flag. Any other first character falls back to the configured
				// default hour and leaves the checkbox unchanged, and a null string changes
				// neither label nor checkbox.
				if(Connect.newJob.Schedule.ScheduleString != null)
				{
					if(Connect.newJob.Schedule.ScheduleString[0] == '2')
					{
						labelHourStartAt.Text = Connect.newJob.Schedule.StartTime.ToShortTimeString();
						chkOutLookClose.Checked =  Connect.newJob.RunWithoutOutlook;
					}
					else
					{
						//Si le format de startat n'est pas bon on set la valeur par defaut
						AOMTrace.TRACE("The Schedule format is not good. Set default format");
						labelHourStartAt.Text = PSTStationConfiguration.currentConfig.dtHourStartAt;
					}
				}
			}
			else
			{
				labelHourStartAt.Text = PSTStationConfiguration.currentConfig.dtHourStartAt;
				chkOutLookClose.Checked = PSTStationConfiguration.currentConfig.chkOutLookClose;
			}
			
			// Full-PST mode also changes how nodes get their state: the PST path is looked up from
			// the store for folders that are not in the configured list.
			if(PSTStationConfiguration.currentConfig.bFullPstBackup)
				lblFolderOptions.Text = "Full PST backup";
			else
				lblFolderOptions.Text = "Folder level backup";
			
			AOMTrace.TRACE("Start RefreshTreeViewSuppThread2 thread");
			// The tree build runs on its own thread and touches controls only through Invoke and
			// BeginInvoke. Load returns before the build finishes, with the updating label still
			// visible.
			ThreadStart start = new ThreadStart(RefreshTreeViewSuppThread2);
			Thread t = new Thread(start);
			t.Start();
			AOMTrace.TRACE_EXIT();

		}

		/// <summary>
		/// Recursive search for flagged folders. A flagged folder yields a leaf node, and its
		/// subfolders are not searched. An unflagged folder yields a node holding its flagged
		/// descendants' nodes, or null when none are flagged. The nodes it creates carry no Tag.
		/// </summary>
		private TreeNode ListFolders(Outlook.MAPIFolder FolderSource)
		{
			TreeNode trNode = null;
			TreeNode parentNode = null;
			AOMTrace.TRACE_ENTER();


			if(IsFolderToBackup(FolderSource))
			{
				AOMTrace.TRACE("Folder is to backup");
				StringBuilder storeID = new StringBuilder(FolderSource.StoreID);
				StringBuilder entryID = new StringBuilder(FolderSource.EntryID);


				//Add the node to the Tree
				AOMTrace.TRACE("Construct a new TreeNode. Name=" +FolderSource.Name);
				trNode = new TreeNode(FolderSource.Name);
				
				AOMTrace.TRACE("Return the new TreeNode");
				AOMTrace.TRACE_EXIT();
				return trNode;
			}


			AOMTrace.TRACE("Folder isn't to backup");
			foreach(Outlook.MAPIFolder folder in FolderSource.Folders)
			{
				// A subfolder with an empty name is skipped together with its whole subtree.
				if(folder.Name.Length > 0)
				{
					AOMTrace.TRACE("List folders of folder " + folder.Name);
					trNode = ListFolders(folder);

					if(trNode != null)
					{
						AOMTrace.TRACE("The folder contains child folder to backup");
					
						// The parent node is created only on the first flagged descendant, so a
						// branch without any flagged folder produces no node at all.
						if(parentNode == null)
						{
							AOMTrace.TRACE("Construct parent TreeNode. Name= " + FolderSource.Name);
							StringBuilder storeID = new StringBuilder(FolderSource.StoreID);
							StringBuilder entryID = new StringBuilder(FolderSource.EntryID);
							parentNode = new TreeNode(FolderSource.Name);
						}

						AOMTrace.TRACE("Add the child node to the new parent TreeNode");
						parentNode.Nodes.Add(trNode);
					}
				}
			}
			AOMTrace.TRACE_EXIT("Return parentNode");
			return parentNode;
		}

		/// <summary>
		/// Formats a byte count with 1024-based units, rounded to two decimals: 1536 gives 1.5 KB
		/// and 5242880 gives 5 MB. A value of -1 gives Unknown, and zero or any other negative
		/// value gives 0 byte.
		/// </summary>
		private string FormatSize(double lSize)
		{
			string strSize="";
			if (lSize > 0)
			{
				// Each unit starts at its boundary: exactly 1024 is 1 KB and exactly 1073741824 is
				// 1 GB. Anything larger stays in GB, so 2199023255552 gives 2048 GB.
				if (lSize < 1024)
					strSize = Math.Round(lSize,2).ToString()+ " bytes";
				else
					if(lSize >= 1024 && lSize < 1048576)
					strSize = Math.Round(lSize/1024,2).ToString() + " KB";
				else
					if(lSize >= 1048576 && lSize < 1073741824)
					strSize = Math.Round(lSize/1048576,2).ToString() + " MB";
				else
					strSize = Math.Round(lSize/1073741824,2).ToString() + " GB";
			}
			else
				if(lSize == -1)
				strSize = "Unknown";
			else
				strSize = "0 byte";

			return strSize;
		}

		/// <summary>
		/// Checks a folder known only by its store and entry ID builders.
		/// </summary>
		private bool IsFolderToBackup(StringBuilder storeID, StringBuilder entryID)
		{
			return(IsFolderToBackup(null, storeID, entryID));
		}

		/// <summary>
		/// Checks a folder object; its IDs are read from the folder itself.
		/// </summary>
		private bool IsFolderToBackup(Outlook.MAPIFolder _Fld)
		{
			return(IsFolderToBackup(_Fld,null,null));
		}

		/// <summary>
		/// Returns whether the backup flag property is present on the folder. It takes the IDs from
		/// _Fld when _Fld is given and from the two builders otherwise.
		/// </summary>
		private bool IsFolderToBackup(Outlook.MAPIFolder _Fld, StringBuilder pStoreID, StringBuilder pEntryID)
		{
			bool bSave = false;
			StringBuilder storeID, entryID;
			string szSave ="";


			AOMTrace.TRACE_ENTER();
			if(_Fld != null)
			{
				AOMTrace.TRACE("Get current folder name");
				szSave = _Fld.Name;
				AOMTrace.TRACE("Folder name: " + szSave);

				AOMTrace.TRACE("Retrieve StoreID and EntryID of the current folder");
				storeID = new StringBuilder(_Fld.StoreID);
				entryID = new StringBuilder(_Fld.EntryID);
				AOMTrace.TRACE("Is PR_BACKUPMYFOLDER property in folder");
				bSave = IsPropertyInFolder(PR_BACKUPMYFOLDER, storeID, entryID);
			}
			else
			{
				AOMTrace.TRACE("Is PR_BACKUPMYFOLDER property in folder");
				bSave = IsPropertyInFolder(PR_BACKUPMYFOLDER, pStoreID, pEntryID);
			}
			AOMTrace.TRACE("Result= " + bSave);
			AOMTrace.TRACE_EXIT();
			return(bSave);
		}


		/// <summary>
		/// Builds the Tag for a folder. It reads the folder's flag properties natively; when the
		/// folder is not flagged itself, it walks up re-reading each parent until a read returns
		/// nonzero, an unflagged store root is reached, or no parent remains. It then decides
		/// backed-up or do-not-backup, and for backed-up folders fills the target PST, the last
		/// size and the last run date.
		/// </summary>
		BackupMyFolderDataClass ConstructBackupMyFolderData(StringBuilder storeID, StringBuilder entryID, StringBuilder rootEntryID)
		{
			
			BackupMyFolderDataClass itemData = new BackupMyFolderDataClass();	
			bool excludeFolder = false;
			bool addFolder = false;
			bool includeSubfolders = false;
			string pstFile = null;
			bool isFolderBackuped = false;
			bool isFolderSetDoNotBackup = false;
			string lastDate = null;
			string strlSize;
			bool getFilter = false;
			Int32 retval = 0;
			bool bInherit = false;
            Outlook.MAPIFolder	folder = null;
            Outlook.MAPIFolder	parentFolder = null;
			// Fixed-size buffers for the native read to fill. Only the first byte of each flag
			// buffer is used, and the PST file buffer is read as 255 characters.
			byte[] isFilter=new byte[10];
			byte[] attachment=new byte[10];
			byte[] excludeAddInfo=new byte[10];
			byte[] includeSubFolder=new byte[10];
			byte[] pLastDate=new byte[255];
			byte[] pSize=new byte[255];
			byte[] pDnBackup=new byte[10];
			byte[] pFilter=new byte[10];
			byte[] pPstFile=new byte[255];
			byte[] suballow=new byte[10];
			string isfilter="";
			string exAtt ="";
			string exAddInfo="";
			string includesubfolder="";
			string pDoNotBK="";
			string subAllow="";
			string strPstFile = "";
			bool bAllow = false;
			bool bDnBackup = false;

			// PST path of the store, looked up at most once and then reused by the size lookup
			// further down.
			StringBuilder pvfilename = null;

			AOMTrace.TRACE_ENTER();

			AOMTrace.TRACE("StoreID: " + storeID);
			AOMTrace.TRACE("EntryID: " + entryID);

			isFolderSetDoNotBackup = false;

			//construct NameSpace object
			if(NS == null)
			{
				AOMTrace.TRACE("Construct Namespace object");
				object[] Parms3 = new object[1];
				Parms3[0] = "MAPI";
				NS = (Microsoft.Office.Interop.Outlook.NameSpace) applicationObject.GetType().InvokeMember("GetNamespace",BindingFlags.InvokeMethod,null,applicationObject,Parms3);
			}
		
		
			// ***Lire tous les parametres du folder***    
			try 
			{
				AOMTrace.TRACE("Get the folder from ID= " + entryID.ToString());
				// The folder is fetched for its name and as the start of the parent walk. An
				// exception anywhere in this block is traced, and the flags are still parsed from
				// whatever the buffers hold.
				folder = NS.GetFolderFromID(entryID.ToString(), storeID.ToString());
				string currentFol  = folder.Name;
				AOMTrace.TRACE("The current Folder is :"+ currentFol.ToString());
				
				// **Lire ce que contiennent les parametres pour  le folder en cours de traitement**
				AOMTrace.TRACE("Read all properties for folder '" + currentFol + "'");
				retval = ReadPropertiesFromFolder(storeID,entryID,isFilter,attachment,excludeAddInfo,pLastDate,pSize,includeSubFolder, pPstFile, pDnBackup);


				// Each flag is a single ASCII digit in the first byte. A buffer left at zero gives
				// a character that later fails to parse, which counts as false.
				isfilter = isfilter + (char) isFilter[0];
				pDoNotBK = pDoNotBK + (char) pDnBackup[0];
			
			
				AOMTrace.TRACE("Read BackupMyFolder property: " + isfilter) ;

                // A folder whose own flag byte is '1' is flagged directly, so allow becomes false.
                // Any other value marks the folder as inheriting and starts the walk up to its
                // parents.
                if (isfilter[0].Equals('1'))
                    getFilter = false;
                else
                    getFilter = true;

				AOMTrace.TRACE("Allow option: " + getFilter) ;
				if(getFilter == true)
				{
					// bInherit stays true even if no flagged ancestor is found, so
					// addFolderListView draws such a node plain.
					bInherit = true;
					//remonter vers les parents
					while(folder != null && folder.Name != "Mapi")
					{	
						if (folder.Parent==null)
						{
							AOMTrace.TRACE("Parent folder is null") ;
							break;
						}

						// At the store root named by rootEntryID, an unflagged root ends the
						// search there instead of reading further up.
						if(folder.StoreID.ToString() == storeID.ToString() && folder.EntryID.ToString() == rootEntryID.ToString())
						{
							StringBuilder storeid    = new StringBuilder(folder.StoreID);
							StringBuilder entryid     = new StringBuilder(folder.EntryID);
							
							// call GetFolderProperties , it reads all MAPI properties in the folder
							FolderProperties folderProperties = FolderProperties.ReadPropertiesFromFolder(AOMTrace, entryid, storeid);
					
							if(folderProperties.bBackupMyFolder == false )
							{
								AOMTrace.TRACE("we are at the PST") ;
								AOMTrace.TRACE("The folder don't have a parent ") ;
								break;
							}
						}
						
						// Each read overwrites the same buffers, so after the loop they hold the
						// properties of the last folder read. A nonzero return stops the walk on
						// that folder.
						parentFolder = ((Outlook.MAPIFolder)folder.Parent);

						StringBuilder storeId    = new StringBuilder(parentFolder.StoreID);
						StringBuilder entryId     = new StringBuilder(parentFolder.EntryID);
				
						string currentParFol  = NS.GetFolderFromID(entryId.ToString(),storeId.ToString()).Name;
						AOMTrace.TRACE("The current Folder is :"+ currentParFol.ToString());
				
						// **Lire ce que contiennent les parametres pour  le folder en cours de traitement**
						AOMTrace.TRACE("Read all properties for folder '" + currentParFol + "'");
						retval = ReadPropertiesFromFolder(storeId,entryId,isFilter,attachment,excludeAddInfo,pLastDate,pSize,includeSubFolder, pPstFile, pDnBackup);
			
						if(retval != 0)
							break;

						folder = parentFolder;
						AOMTrace.TRACE("Set currentFol to ParentcurrentFol");
					}
				}

				// The strings are cleared here and rebuilt from the buffers below, so the decision
				// uses the ancestor's flags whenever the walk read one.
				isfilter = "";
				pDoNotBK = "";
			}
			catch(System.Exception error)
			{
				AOMTrace.TRACE("Exception :" + error.ToString() );
			}
			
			isfilter = isfilter + (char) isFilter[0];
			pDoNotBK = pDoNotBK + (char) pDnBackup[0];
			
			try
			{
				// Only the digit 1 counts as set. A zero byte or any other character either throws
				// FormatException or parses to a different number, and both mean false.
				if(int.Parse(isfilter) == 1)
					bAllow =true;
				else
					bAllow =false;
			}
			catch(System.FormatException fe)
			{
				bAllow = false;
				AOMTrace.TRACE("Exception " + fe.ToString() );
			}

			AOMTrace.TRACE("BackupMyFolder: " + bAllow);


			try
			{
				if(int.Parse(pDoNotBK) == 1)
					bDnBackup =true;
				else
					bDnBackup =false;
			}
			catch(System.FormatException fe)
			{
				bDnBackup = false;
				AOMTrace.TRACE("Exception " + fe.ToString() );
			}

			AOMTrace.TRACE("DonotBackupMyFolder: " + bDnBackup);

			// Both flags set gives do-not-backup, and only the backup flag set gives backed-up.
			// Any other combination leaves both false, and the folder is shown as not backed up.
			if((bAllow == true) && (bDnBackup == true))
			{
				if(bDnBackup == true)
				{
					isFolderSetDoNotBackup = true;
				}
				else
				{
					isFolderSetDoNotBackup = false;
				}
			}


			if((bAllow == true) && (bDnBackup == false))
			{
				if(bAllow == true)
					isFolderBackuped = true;
				else
					isFolderBackuped = false;
			}

			itemData.storeID = storeID;
			itemData.entryID = entryID;
			itemData.rootEntryID = rootEntryID;
			itemData.isBackuped = isFolderBackuped;
			itemData.isSetDoNotBackuped = isFolderSetDoNotBackup;


			// A folder that is not backed up returns early with the default target PST and Unknown
			// date and size. bInherit is still passed on, so callers can tell inherited settings
			// apart.
			if (isFolderBackuped == false || isFolderSetDoNotBackup == true)
			{
				AOMTrace.TRACE("The folder is not to backup");

				itemData.exclude = false;
				itemData.allow = false;
				itemData.includeSubfolders = false;
				itemData.pstFile = PSTStationConfiguration.currentConfig.txtBackupPstFile;
				itemData.date = "Unknown";
				itemData.size = "Unknown";
				itemData.bInherit = bInherit;				
				AOMTrace.TRACE_EXIT();
				return(itemData);
			}

			AOMTrace.TRACE("The folder is to backup");
			// The option flags come from the buffers as last filled, which after a parent walk
			// hold the ancestor's values.
			subAllow = subAllow+(char) suballow[0];
			exAtt = exAtt + (char) attachment[0];
			exAddInfo = exAddInfo +(char) excludeAddInfo[0];
			includesubfolder = includesubfolder + (char) includeSubFolder[0];

			// All 255 bytes are copied, including trailing zero bytes, so a stored path keeps
			// trailing NUL characters in the string. A zero first byte means no target PST was
			// stored.
			for ( int index = 0 ; index < 255; index++)
				strPstFile = strPstFile + (char) pPstFile[index];

			try
			{
				if( exAtt.Length > 0 && int.Parse(exAtt) == 1)
				{
					AOMTrace.TRACE("The PR_BACKUPMYFOLDER_EXCLUDEATT property is set");
					excludeFolder = true;
				}
				else
				{
					AOMTrace.TRACE("The PR_BACKUPMYFOLDER_EXCLUDEATT property is not set");
					excludeFolder = false;
				}
			}
			catch
			{
				
				AOMTrace.TRACE("The PR_BACKUPMYFOLDER_EXCLUDEATT property is not set");
				excludeFolder = false;
			}
			AOMTrace.TRACE("Read ExcludeAttachments property: " + excludeFolder) ;
			

			try
			{
				if( exAddInfo.Length > 0 && int.Parse(exAddInfo) == 1)		
				{
					AOMTrace.TRACE("The PR_BACKUPMYFOLDER_ADDINFO property is set");
					addFolder = true;
				}
				else
				{
					AOMTrace.TRACE("The PR_BACKUPMYFOLDER_ADDINFO property is not set");	
					addFolder = false;
				}
			}
			catch
			{

				AOMTrace.TRACE("The PR_BACKUPMYFOLDER_ADDINFO property is not set");
				addFolder = false;
			}
			AOMTrace.TRACE("Read AddInfo property: " + addFolder) ;
	

			try
			{
				if( includesubfolder.Length > 0 && int.Parse(includesubfolder) == 1)		
				{
					AOMTrace.TRACE("The PR_BACKUPMYFOLDER_INCLUDESUB property is set");
					includeSubfolders = true;
				}
				else
				{
					AOMTrace.TRACE("The PR_BACKUPMYFOLDER_INCLUDESUB property is not set");	
					includeSubfolders = false;
				}
			}
			catch
			{
				AOMTrace.TRACE("The PR_BACKUPMYFOLDER_INCLUDESUB property is not set");
				includeSubfolders = false;
			}	
			AOMTrace.TRACE("Read IncludeSubfolders property: " + includeSubfolders) ;
			

			try
			{
				// A stored target path is used as is. Without one, full-PST mode builds the target
				// from the backup working path plus the source PST's file name. In every other
				// case, including a store path without a backslash, the configured default backup
				// PST is used.
				if( strPstFile[0] != 0)		
				{	
					AOMTrace.TRACE("The PR_BACKUPMYFOLDER_PSTFILE property is set");
					pstFile = strPstFile.ToString();
				}
				else
				{
					AOMTrace.TRACE("The PR_BACKUPMYFOLDER_PSTFILE property is not set");
					if(PSTStationConfiguration.currentConfig.bFullPstBackup)
					{



						if(pvfilename ==null) //search if not still collected...
						{
							AOMTrace.TRACE("Search PSTPath with AOMMAPI because of Full PST backup");
							int iLength = Connect.GetLengthPSTpath(storeID);
							AOMTrace.TRACE("Length of PST file path :" + iLength.ToString());
							
							if(iLength != 0)
							{
								pvfilename = new StringBuilder( iLength );
								if (Connect.GetPSTpath(storeID,pvfilename) ==false) 
								{
									AOMTrace.TRACE("Unable to get PST path");
									//Do nothing
								}
							}
						}

						if(pvfilename.Length > 0)
						{
							AOMTrace.TRACE("Construct PSTFile with backupWorkingpath and PST source filename");
							pstFile = PSTStationConfiguration.currentConfig.backupWorkingPath;
						
							// A backslash is added only when missing: a working path of D:\Backup
							// and a source of C:\Mail\home.pst give D:\Backup\home.pst.
							if(pstFile[pstFile.Length-1] != '\\')
									pstFile += "\\";

							if(pvfilename.ToString().LastIndexOf("\\") != -1)
								pstFile  += pvfilename.ToString().Substring(pvfilename.ToString().LastIndexOf("\\")+1);
							else
								pstFile = PSTStationConfiguration.currentConfig.txtBackupPstFile;
						}
						else
						{
							pstFile = PSTStationConfiguration.currentConfig.txtBackupPstFile;
						}
					}
					else
					{
						pstFile = PSTStationConfiguration.currentConfig.txtBackupPstFile;
					}
				}
			}
			catch
			{
				AOMTrace.TRACE("The PR_BACKUPMYFOLDER_PSTFILE property is not set");
				pstFile = PSTStationConfiguration.currentConfig.txtBackupPstFile;
			}	
			AOMTrace.TRACE("Read PSTFile property: " + strPstFile) ;

			AOMTrace.TRACE("Read FolderSize property from last FolderDetail");

			// Size and last date come from the folder-detail log, matched by the store's own PST
			// path and the folder's entry ID. The same row can also supply the target PST when the
			// folder stored none.
			DataSet dsLastFolderDetail = LogPSTFolderDetail.GetFolderDetailList(AOMTrace);
			if(dsLastFolderDetail != null && dsLastFolderDetail.Tables.Count >0)
			{

				if(pvfilename ==null) //search if not still collected...
				{
					AOMTrace.TRACE("Search PSTPath with AOMMAPI because it is not in the backup list");
					int iLength = Connect.GetLengthPSTpath(storeID);
					AOMTrace.TRACE("Length of PST file path :" + iLength.ToString());
							
					if(iLength != 0)
					{
						pvfilename = new StringBuilder( iLength );
						if (Connect.GetPSTpath(storeID,pvfilename) ==false) 
						{
							AOMTrace.TRACE("Unable to get PST path");
							//Do nothing
						}
					}
				}
			

				if(pvfilename != null && pvfilename.Length > 0)
				{
					DataTable dt = dsLastFolderDetail.Tables[0];
					DataRow[] rows;
					rows = dt.Select("PSTName='" + EscapeFilterValue(pvfilename.ToString()) + "' AND FolderEID='" + entryID.ToString() + "'");
					if (rows.Length > 0)
					{
						try
						{
							// FolderSize is parsed as an int and then formatted. A missing or
							// non-numeric value, or one beyond the int range, gives Unknown.
							strlSize = FormatSize(int.Parse(rows[0]["FolderSize"].ToString()));
						}
						catch
						{
							strlSize = "Unknown";
						}

						try
						{
							// When the folder stored no target, a non-empty FolderTargetPSTName in
							// the log row replaces the target chosen above.
							if( strPstFile[0] == 0 && rows[0]["FolderTargetPSTName"].ToString().Length > 0)
							{
								AOMTrace.TRACE("The PR_BACKUPMYFOLDER_PSTFILE property is set"); 
								pstFile = rows[0]["FolderTargetPSTName"].ToString();
							}
						}
						catch
						{
						}

					}
					else
					{
						strlSize = "Unknown";
					}
				}
				else
				{
					strlSize = "Unknown";
				}


			}
			else
			{
				strlSize = "Unknown";
			}

			// A last date is shown only when a size was found. It comes from the most recent run
			// of the whole job, not from this folder: the stop time if set, otherwise the start
			// time.
			if(strlSize.Equals("Unknown") == false)
			{
				AOMTrace.TRACE("Read LastDate property from last log");
				Log lastLog = Log.GetLastLog(AOMTrace);
				if(lastLog != null)
				{
					// StopRun and StartRun are tick counts. A zero tick count gives
					// DateTime.MinValue, which is treated as not set.
					DateTime dtStopRun  = new System.DateTime(lastLog.StopRun);
					DateTime dtStartRun = new System.DateTime(lastLog.StartRun);

					if(dtStopRun != System.DateTime.MinValue)	
						lastDate = dtStopRun.ToShortDateString() + " " + dtStopRun.ToShortTimeString();
					else if(dtStartRun != System.DateTime.MinValue)
						lastDate = dtStartRun.ToShortDateString() + " " + dtStartRun.ToShortTimeString();
					else
						lastDate = "Unknown";
				}
				else
				{
					lastDate = "Unknown";
				}
			}
			else
				lastDate = "Unknown";


			itemData.exclude = excludeFolder;
			// allow records whether the folder inherits: it is true when the folder's own flag
			// byte was not '1'.
			itemData.allow = getFilter;
			itemData.includeSubfolders = includeSubfolders;
			itemData.pstFile = pstFile;
			itemData.date = lastDate;
			itemData.size = strlSize;
			itemData.bInherit = bInherit;

			AOMTrace.TRACE_EXIT();
			return(itemData);

		}
	
		/// <summary>
		/// Fills the detail area for the selected node. A backed-up folder shows its options,
		/// target PST, last date and size; a do-not-backup folder or any other folder shows a
		/// one-line status label instead.
		/// </summary>
		private void trFolderView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			AOMTrace.TRACE_ENTER();


			// In folder-level mode, a node without a Tag is shown as not backed up.
			BackupMyFolderDataClass itemData = (BackupMyFolderDataClass)trFolderView.SelectedNode.Tag;
			
			// si on est en mode folderbackup et que la notion de pst n'exixter pas on cache.
			if(itemData == null && PSTStationConfiguration.currentConfig.bFullPstBackup == false)
			{
				AOMTrace.TRACE("The Folder is not to backup");
				//Initialiser l'IHM
				this.gpBMFStatus.Hide();
				this.gpBMF.Hide();
				this.IsNotBackuped.Location = new System.Drawing.Point(248,24);
				this.IsNotBackuped.Show();
			}
			else if(itemData.isBackuped)
			{
				AOMTrace.TRACE("Read ExcludeAttachments property: " + itemData.exclude) ;
				chkExcludeAttach.Checked = itemData.exclude;
				
				AOMTrace.TRACE("Read IncludeSubfolders property: " + itemData.includeSubfolders) ;
				chkIncludeSubfolders.Checked = itemData.includeSubfolders;

				StringBuilder PSTFullFilename = null ;

				AOMTrace.TRACE("Read PstFile property: " + itemData.pstFile) ;
				// A zero first character means no target was stored. The box then shows the
				// working path followed by the source PST file name taken from its last backslash
				// on, or just the working path when the store path cannot be measured.
				if(itemData.pstFile[0] != 0)	
				{
					txtPstFile.Text = itemData.pstFile;
				}
				else
				{
					AOMTrace.TRACE("No PST file configured (mayb Full PST)");
					int iLength = Connect.GetLengthPSTpath(itemData.storeID);
					AOMTrace.TRACE("Length of PST file path :" + iLength.ToString());

					if(iLength != 0)
					{
						PSTFullFilename=new System.Text.StringBuilder( iLength );
						if (Connect.GetPSTpath(itemData.storeID,PSTFullFilename) ==true) 
						{	
							AOMTrace.TRACE("Read PstFile property: " + PSTFullFilename.ToString()) ;
							txtPstFile.Text = PSTStationConfiguration.currentConfig.backupWorkingPath;
							txtPstFile.Text += PSTFullFilename.ToString().Substring(PSTFullFilename.ToString().LastIndexOf("\\"));
						}
					}
					else
					{
						txtPstFile.Text = PSTStationConfiguration.currentConfig.backupWorkingPath;
					}
				}

				AOMTrace.TRACE("Read LastDate property");
				AOMTrace.TRACE("Data: " + itemData.date);
				lblLastBackupDate.Text = itemData.date;

			
				//Recuperation de la derniere taille de backup
				{
					AOMTrace.TRACE("Read FolderSize property");
					lblBackupFileSize.Text = itemData.size.ToString();
					AOMTrace.TRACE("Data: " + lblBackupFileSize.Text );
				}


					// Size and date stay hidden for folders whose settings were inherited.
					this.gpBMFStatus.Visible = !itemData.bInherit;
					this.gpBMF.Show();	


				this.IsNotBackuped.Hide();
				this.IsSetDoNotBackup.Hide();
			}
			else if(itemData.isSetDoNotBackuped == true)
			{
				//Initialiser l'IHM
				this.gpBMFStatus.Hide();
				this.gpBMF.Hide();
				this.IsNotBackuped.Hide();
				IsSetDoNotBackup.Location = new System.Drawing.Point(248,24);
				this.IsSetDoNotBackup.Show();
			}
			else
			{
				AOMTrace.TRACE("The Folder is not to backup");
				
				//Initialiser l'IHM
				this.IsSetDoNotBackup.Hide();
				this.gpBMFStatus.Hide();
				this.gpBMF.Hide();
				this.IsNotBackuped.Location = new System.Drawing.Point(248,24);
				this.IsNotBackuped.Show();
			}
			AOMTrace.TRACE_EXIT();
		}


		/// <summary>
		/// Adds one configured folder and its ancestors up to the store root to the off-screen tree
		/// under TopNode. It creates each missing node with its Tag and state, and stops early once
		/// it can attach to an ancestor already built. It runs on the worker thread and always
		/// returns 1.
		/// </summary>
		public int addFolderListView(StringBuilder storeID, StringBuilder entryID, StringBuilder rootentryID)
		{
			AOMTrace.TRACE_ENTER();


			// The root folder's name is only traced, but this lookup throws when the root no
			// longer exists; the callers catch that exception and drop the entry.
			string pstname = NS.GetFolderFromID(rootentryID.ToString(),storeID.ToString()).Name;
			AOMTrace.TRACE("The PST is :"+ pstname.ToString());
			// The label belongs to the form's thread, so it is hidden through Invoke.
			labnoFolder.Invoke(new MethodInvoker(labnoFolder.Hide));


			//Add the folder to the ArrayList

			
			TreeNode childNode = null;
			TreeNode parentNode = null;
			string strEntryKey = "";
			

			//construct NameSpace object

			if(NS == null)
			{
				AOMTrace.TRACE("Construct Namespace object");
				//Construct Namespace object
				object[] Parms3 = new object[1];
				Parms3[0] = "MAPI";
				NS = (Microsoft.Office.Interop.Outlook.NameSpace) applicationObject.GetType().InvokeMember("GetNamespace",BindingFlags.InvokeMethod,null,applicationObject,Parms3);
			}
		
		
			// ***Lire tous les parametres du folder***    
			Outlook.MAPIFolder folder = null;
			Outlook.MAPIFolder parentFolder = null;

			
			try 
			{
                AOMTrace.TRACE("Add the folder to the ArrayList");
				AOMTrace.TRACE("Get the folder from ID= " + entryID.ToString());

				folder = NS.GetFolderFromID(entryID.ToString(),null);
				// Node keys put the store ID before the entry ID, unlike the entry, root, store
				// order used by Connect._ListFoldersBackupEIDs.
				strEntryKey = storeID.ToString()+entryID.ToString() ;

				// A folder that already has a node, for example as the ancestor of an earlier
				// entry, is left unchanged.
				if (_ListNodesFoldersBackupEIDs.ContainsKey(strEntryKey))
				{
					AOMTrace.TRACE("-----------> folder is already traited !") ;
				}
				else
				{

					DataSet dsLastFolderDetail = LogPSTFolderDetail.GetFolderDetailList(AOMTrace);



					// Example: with Inbox\Projects configured first, the loop builds Projects,
					// then Inbox holding it, then the store root holding Inbox, and adds the root
					// under TopNode. A later Inbox\Other builds Other, finds Inbox in the table,
					// attaches Other to it and stops.
					while(folder !=null && folder.Name.ToString() != "Mapi")
					{
						AOMTrace.TRACE("Current folder. Name= " + folder.Name + " Entry Id = " +folder.EntryID.ToString());
						
						if(childNode == null)
						{
							AOMTrace.TRACE("Construct child node. Name= " + folder.Name);

							childNode = new TreeNode(folder.Name);
							BackupMyFolderDataClass itemData = ConstructBackupMyFolderData(storeID, entryID, rootentryID);
							
							// A folder that is not backed up, or whose settings are inherited, is
							// drawn plain. Any other folder takes the state from the first
							// matching log row, or UNKNOWN when no row matches.
							if(itemData.isBackuped == false || itemData.bInherit == true)
							{
								ChangeNodeState(childNode, JobResult.NOTSTARTED);
							}
							else
							{
								//Change the state of the node
								JobResult nodeJobResult = JobResult.UNKNOWN;
								

								string szKey = entryID.ToString()+rootentryID.ToString()+storeID.ToString();
						

								if(Connect._ListFoldersBackupEIDs.ContainsKey(szKey))
								{
									if(dsLastFolderDetail != null && dsLastFolderDetail.Tables.Count >0)
									{

										DataTable dt = dsLastFolderDetail.Tables[0];
										DataRow[] rows;
									
										rows = dt.Select("PSTName='" + EscapeFilterValue(((EntryParamsFolders) Connect._ListFoldersBackupEIDs[szKey]).path) + "' AND FolderEID='" +entryID.ToString()+ "'");	
										if(rows.Length > 0)
										{
											nodeJobResult = (JobResult) rows[0]["FolderResult"];
										}
										else
										{
											nodeJobResult = JobResult.UNKNOWN;
										}
									}
									else
									{
										nodeJobResult = JobResult.UNKNOWN;
									}	

								}
								else
								{
									// Outside the configured list, the PST path is asked from the
									// store. If its length is zero or the lookup fails, the state
									// stays UNKNOWN.
									AOMTrace.TRACE("Search PSTPath with AOMMAPI because it is not in the backup list");
									int iLength = Connect.GetLengthPSTpath(storeID);
									AOMTrace.TRACE("Length of PST file path :" + iLength.ToString());

									if(iLength != 0)
									{
										StringBuilder  filename=new System.Text.StringBuilder( iLength );
										if (Connect.GetPSTpath(storeID,filename) ==true) 
										{
											if(dsLastFolderDetail != null && dsLastFolderDetail.Tables.Count >0)
											{

												DataTable dt = dsLastFolderDetail.Tables[0];
												DataRow[] rows;
									
												rows = dt.Select("PSTName='" + EscapeFilterValue(filename.ToString()) + "' AND FolderEID='" +entryID.ToString()+ "'");	
												if(rows.Length > 0)
												{
													nodeJobResult = (JobResult) rows[0]["FolderResult"];
												}
												else
												{
													nodeJobResult = JobResult.UNKNOWN;
												}
											}
											else
											{
												nodeJobResult = JobResult.UNKNOWN;
											}
										}
									}
								}

								ChangeNodeState(childNode, nodeJobResult);


							}
							childNode.Tag = itemData;
							_ListNodesFoldersBackupEIDs.Add(strEntryKey,childNode);

						}

						// The walk ends at a folder with no parent, and the chain built so far is
						// then not attached to TopNode.
						if (folder.Parent==null)
						{
							AOMTrace.TRACE("Parent folder is null") ;
							break;
						}
						
						// Reaching the root named by rootentryID in the same store hangs the whole
						// chain under TopNode.
						if(folder.StoreID.ToString() == storeID.ToString() && folder.EntryID.ToString() == rootentryID.ToString())
						{
							AOMTrace.TRACE("we are at the PST") ;
							TopNode.Nodes.Add(childNode);
							break;
						}


						parentFolder = ((Outlook.MAPIFolder)folder.Parent);
						
						strEntryKey = parentFolder.StoreID.ToString() + parentFolder.EntryID.ToString();

						// The parent was built earlier, so the current chain is attached below it
						// and the walk stops.
						if( _ListNodesFoldersBackupEIDs.ContainsKey(strEntryKey.ToString()))
						{
							foreach(DictionaryEntry dictrow in _ListNodesFoldersBackupEIDs)
							{
								if(dictrow.Key.ToString().Equals(strEntryKey.ToString()))
								{
									AOMTrace.TRACE("----------->The current parent folder is already in the HTable ") ;
									AOMTrace.TRACE( "Add the child node to parent");
									try
									{
										((TreeNode)dictrow.Value).Nodes.Add(childNode);
										childNode = (TreeNode) dictrow.Value;
										break;
									}
									catch(Exception e)
									{
										AOMTrace.TRACE("Exception" + e.ToString() );
									}
								}
							}
							break;
						}
						
						AOMTrace.TRACE("----------->The curent parent folder is not present in the Htable ") ;

						if (parentFolder != null)
						{
							AOMTrace.TRACE("Construct parent node");
							AOMTrace.TRACE("Construct Parent node. Name= " + parentFolder.Name);
						
							// A new parent node starts with image 0 and is restyled from its own
							// Tag and log row. A flagged parent that is not in the configured list
							// keeps image 0 when the log has rows.
							parentNode = new TreeNode(parentFolder.Name, 0,0);
							
							StringBuilder  parentStoreID   = new StringBuilder(parentFolder.StoreID);
							StringBuilder  parentEntryID   = new StringBuilder(parentFolder.EntryID);

							BackupMyFolderDataClass itemData = ConstructBackupMyFolderData(parentStoreID, parentEntryID, rootentryID);
							if(itemData.isBackuped == false || itemData.bInherit == true)
							{
								ChangeNodeState(parentNode, JobResult.NOTSTARTED);
							}
							else	//Change the state of the node
								if(dsLastFolderDetail != null && dsLastFolderDetail.Tables.Count >0)
								{
								string szKey = parentEntryID.ToString()+rootentryID.ToString()+parentStoreID.ToString();
								if(Connect._ListFoldersBackupEIDs.ContainsKey(szKey))
								{
									DataTable dt = dsLastFolderDetail.Tables[0];
									DataRow[] rows;
									
									rows = dt.Select("PSTName='" + EscapeFilterValue(((EntryParamsFolders) Connect._ListFoldersBackupEIDs[szKey]).path) + "' AND FolderEID='" +parentEntryID.ToString()+ "'");	
									if(rows.Length > 0)
									{
										JobResult parentNodeJobResult = (JobResult) rows[0]["FolderResult"];
										ChangeNodeState(parentNode, parentNodeJobResult);
									}
									else
									{
										ChangeNodeState(parentNode, JobResult.UNKNOWN);
									}
								}
							}
							else
							{
								ChangeNodeState(parentNode, JobResult.UNKNOWN);
							}
								
								parentNode.Tag = itemData;

							AOMTrace.TRACE( "Add the child node to parent");
							parentNode.Nodes.Add(childNode);
							
							strEntryKey = parentStoreID.ToString()+parentEntryID.ToString();
							// The new parent is registered, so later entries under the same parent
							// attach to it instead of rebuilding it.
							_ListNodesFoldersBackupEIDs.Add(strEntryKey,parentNode);
						}
						AOMTrace.TRACE("Set currentFol to ParentcurrentFol");
						folder = parentFolder;
						strEntryKey = folder.StoreID.ToString() + folder.EntryID.ToString();
						// The parent becomes the current node, so the next pass links it to its
						// own parent.
						childNode = parentNode;
					}
				}
			}
			catch(System.Exception ex)
			{
				AOMTrace.TRACE( "ex: " + ex.ToString()) ;
			}


			AOMTrace.TRACE_EXIT();
			return 1;
		}
		/// <summary>
		/// This maps a job result to icon, font and color. The image index order is NOTSTARTED 0,
		/// UNKNOWN 1, OK 2, KO 3, Processing 4.
		/// </summary>
		public void ChangeNodeState(System.Windows.Forms.TreeNode trNode, JobResult jResult)
		{
			switch(jResult)
			{
				case JobResult.NOTSTARTED:
					trNode.ImageIndex = 0;
					trNode.SelectedImageIndex = 0;
					trNode.NodeFont = new Font(trFolderView.Font, FontStyle.Regular);
					trNode.ForeColor = Color.Black;
					break;
				case JobResult.UNKNOWN:
					trNode.ImageIndex = 1;
					trNode.SelectedImageIndex = 1;
					trNode.NodeFont = new Font(trFolderView.Font, FontStyle.Bold);
					trNode.ForeColor = Color.Black;
					break;
				case JobResult.OK:
					trNode.ImageIndex = 2;
					trNode.SelectedImageIndex = 2;
					trNode.NodeFont = new Font(trFolderView.Font, FontStyle.Bold);
					trNode.ForeColor = Color.DarkGreen;
					break;
				case JobResult.KO:
					trNode.ImageIndex = 3;
					trNode.SelectedImageIndex = 3;
					trNode.NodeFont = new Font(trFolderView.Font, FontStyle.Bold);
					trNode.ForeColor = Color.Red;
					break;
				case JobResult.Processing:
					trNode.ImageIndex = 4;
					trNode.SelectedImageIndex = 4;
					trNode.NodeFont = new Font(trFolderView.Font, FontStyle.Bold | FontStyle.Italic);
					trNode.ForeColor = Color.Black;
					// Entering Processing queues RefreshTreeViewForDelegate on the form's thread
					// and waits for it, so the progress box updates as soon as a running node is
					// styled.
					IAsyncResult Result= this.BeginInvoke(new RefreshTreeViewDelegate(RefreshTreeViewForDelegate));
				this.EndInvoke(Result);
					break;
				default:
					trNode.ImageIndex = 0;
					trNode.SelectedImageIndex = 0;
					trNode.NodeFont = new Font(trFolderView.Font, FontStyle.Regular);
					trNode.ForeColor = Color.Black;
					break;		
			}
		}


		/// <summary>
		/// Writes the subtree to the trace, one line per node, with its depth and, for a tagged
		/// node, its entry ID.
		/// </summary>
		public void DumpTreeView(TreeNode currentNode, int nbNode)
		{
			AOMTrace.TRACE_ENTER();
			BackupMyFolderDataClass childData = (BackupMyFolderDataClass) currentNode.Tag;

			AOMTrace.TRACE("nb Node :" + nbNode.ToString() + " -> Folder :" + currentNode.Text + 
								((childData==null) ? "" : "----------> EntryID :" + childData.entryID.ToString())
			);

			foreach(TreeNode tn in currentNode.Nodes)
			{
				DumpTreeView(tn, nbNode+1);
			}

			AOMTrace.TRACE_EXIT();
		}

		/// <summary>
		/// Merges a freshly built branch into the tree. When tn and parent are the same folder by
		/// entry and store ID, it tries each child of tn against the branch's first child and stops
		/// at the first match; if none matches, that first child is added under tn. It returns 1
		/// when tn and parent matched and 0 otherwise.
		/// </summary>
		public int RefreshFolderView(TreeNode tn, TreeNode parent)
		{
			AOMTrace.TRACE_ENTER();
			BackupMyFolderDataClass tnData     = (BackupMyFolderDataClass) tn.Tag;
			BackupMyFolderDataClass parentData = (BackupMyFolderDataClass) parent.Tag;
			AOMTrace.TRACE("Folder's Name of The TreeView : " + tn.Text);
			AOMTrace.TRACE("Folder's Name of The NewBuildTreeview : " + parent.Text);


			if(tnData.entryID.ToString() == parentData.entryID.ToString() && tnData.storeID.ToString() == parentData.storeID.ToString() )
			{//Both Folders are identical
				AOMTrace.TRACE("Both Folders are identical");
				int resultChild = 0;
				foreach(TreeNode tn_child in tn.Nodes)
				{	
					AOMTrace.TRACE("Processing "+tn_child.Text +" node");
					if(parent.Nodes.Count !=0)
					{//if 'child' of NewBuildTreeview exist
						AOMTrace.TRACE( "Folder's Name of the NewBuildTreeview:  'Child'>0 ");
						// Only the branch's first child is compared, so the branch is expected to
						// be a single chain. resultChild adds up the matches, so the loop stops as
						// soon as one child of tn matched.
						resultChild += RefreshFolderView(tn_child, parent.Nodes[0]);
					}
					else
						AOMTrace.TRACE("Folder's Name of the NewBuildTreeview:  'Child'= 0");

					if(resultChild == 1)
					{//If a 'Child' of NewBuildTreeview was found in any Node of TreeView
						AOMTrace.TRACE( "Folder's Name of the NewBuildTreeview:  'Child'>0 ==> break");
						break;
					}
				}

				if(resultChild == 0 && parent.Nodes.Count > 0)
				{//If there is no child of NewBuildTreeview WAS found and child of NewBuildTreeview is not null, then add this child to TreeView 
					AOMTrace.TRACE("resultChild = 0 for the Treeview  and Child > 0 for the NewBuildTreeview ");
					tn.Nodes.Add(parent.Nodes[0]);
					AOMTrace.TRACE("The Node to Add to the Treeview : " + parent.Nodes[0].Text);
					AOMTrace.TRACE("break");
				}
				AOMTrace.TRACE_EXIT("Return 1");
				return (1);
			}
			else//Both Folders are different
			{
				AOMTrace.TRACE("Both Folders are different");
				AOMTrace.TRACE_EXIT("Return 0");
				return (0);
			}
		}
	
		/// <summary>
		/// AddPstNodesForDelegate runs on the tree's thread through BeginInvoke, because it adds nodes
		/// to the control.
		/// </summary>
		private delegate void AddPstNodesDelegate();
		/// <summary>
		/// Adds the built branches from TopNode to the visible tree and selects each one as it is
		/// added. In folder-level mode, a branch is added only when a configured entry names its
		/// store and root.
		/// </summary>
		public void AddPstNodesForDelegate()
		{
			AOMTrace.TRACE_ENTER();
			string strPst = "";		
			foreach(TreeNode tn in TopNode.Nodes)
			{
				if(PSTStationConfiguration.currentConfig.bFullPstBackup)
				{
					// dans tn on a le stock le treenode concernant le pst
					AOMTrace.TRACE("The PST Folder is :" + tn.ToString());
					trFolderView.Nodes.Add(tn);
					trFolderView.SelectedNode = tn;
					AOMTrace.TRACE("The PST: " +tn.ToString() + " is added to the FolderView ");
				}
				else
				{
					BackupMyFolderDataClass nodeConfig = (BackupMyFolderDataClass ) tn.Tag;

					
					foreach(DictionaryEntry dictrow in Connect._ListFoldersBackupEIDs)
					{
						AOMTrace.TRACE("****************** Retrieve StoreID EntryID and RootEntryID of the current folder **********************" );

						StringBuilder  storeID   = new StringBuilder(((EntryParamsFolders) dictrow.Value).StoreEntryID.ToString());
						StringBuilder  entryID   = new StringBuilder(((EntryParamsFolders) dictrow.Value).entryID.ToString());
						StringBuilder  rootentryID   = new StringBuilder(((EntryParamsFolders) dictrow.Value).rootEntryID.ToString());
						AOMTrace.TRACE("StoreID: " + storeID);
						AOMTrace.TRACE("EntryID: " + entryID);
						AOMTrace.TRACE("RootEntryID: " + rootentryID); 
						AOMTrace.TRACE("******************************************************************************************************" );
						if(nodeConfig.storeID.ToString() == storeID.ToString() && nodeConfig.entryID.ToString() == rootentryID.ToString()) 
						{
							string pstname = NS.GetFolderFromID(nodeConfig.entryID.ToString(),nodeConfig.storeID.ToString()).Name;
							
							// strPst holds the store ID of the last branch added, so a matching
							// entry with that same store ID adds nothing.
							if(storeID.ToString().Equals(strPst))
								AOMTrace.TRACE("The PST :------>"+ pstname + "is already added to the FolderView" );
							else
							{
								AOMTrace.TRACE("The PST Folder is :"+ pstname.ToString());

								//dans tn on a le stock le treenode concernant le pst
								trFolderView.Nodes.Add(tn);
								trFolderView.SelectedNode = tn;
								strPst = storeID.ToString();
								AOMTrace.TRACE("The PST :------>"+ pstname + "------>is added to the FolderView ");
							}
						}			
					}
					
				}
			}
			AOMTrace.TRACE_EXIT();
		}
	
		/// <summary>
		/// Off-screen root that collects one node per store root while the worker thread builds.
		/// Its children are later added to trFolderView on the tree's thread.
		/// </summary>
		private TreeNode TopNode = null;


		/// <summary>
		/// Worker-thread body started from Load. It resets the node table and TopNode and builds
		/// branches for the full-PST store list and for the configured folder list. After each list
		/// it hands the branches to the tree through BeginInvoke and waits with EndInvoke, then
		/// sets the final display on the form's thread.
		/// </summary>
		public void RefreshTreeViewSuppThread2()
		{
			AOMTrace.TRACE_ENTER();

			this._ListNodesFoldersBackupEIDs = new Hashtable();
			TopNode = new TreeNode("TopNode");

			// The store list is used only in full-PST mode and only when it is not empty.
			if((PSTStationConfiguration.currentConfig.bFullPstBackup) && (Connect._ListMapiFolders.Count!=0))
			{
				foreach(DictionaryEntry dictrow in Connect._ListMapiFolders)
				{
					try
					{ 
						Outlook.MAPIFolder tempfolder = null;
						tempfolder = (Outlook.MAPIFolder) dictrow.Value;
						AOMTrace.TRACE("Construct child node. Name= " + tempfolder.Name);
				
						AOMTrace.TRACE("Retrieve StoreID and EntryID of the current folder");
						StringBuilder  tempstoreID   = new StringBuilder(tempfolder.StoreID);
						StringBuilder  tempentryID   = new StringBuilder(tempfolder.EntryID);
						// The folder's own entry ID is passed as both entry ID and root ID, so
						// addFolderListView treats the folder as its own store root.
						StringBuilder  temprootentryID   = new StringBuilder(tempfolder.EntryID);

						try
						{
							AOMTrace.TRACE("StoreID: " + tempstoreID);
							AOMTrace.TRACE("EntryID: " + tempentryID);
							AOMTrace.TRACE("RootEntryID: " + temprootentryID);
							addFolderListView(tempstoreID,tempentryID,temprootentryID);
						}
						catch(Exception ex)
						{
							AOMTrace.TRACE("Exception raised. Folder doest not exists (Maybe PST deleted)"  );
							AOMTrace.TRACE("Reason: " + ex.Message);
							// A failure to add the folder is taken as a missing folder, and its
							// entry is removed from the backup list.
							Connect.DeleteFolderToBackupFromList(tempentryID,temprootentryID,tempstoreID,AOMTrace);
						}
					}
					catch(System.Exception ex)
					{
						AOMTrace.TRACE("Exception raised. Folder doest not exists (Maybe PST deleted)"  );
						AOMTrace.TRACE("Reason: " + ex.Message);
					}
				}
				// EndInvoke blocks this thread until AddPstNodesForDelegate has run on the tree's
				// thread.
				IAsyncResult Result= this.trFolderView.BeginInvoke(new AddPstNodesDelegate(AddPstNodesForDelegate));
				AOMTrace.TRACE("Invokation !" );
				this.trFolderView.EndInvoke(Result);
			}
			if(Connect._ListFoldersBackupEIDs.Count != 0)
			{
			foreach(DictionaryEntry dictrow in Connect._ListFoldersBackupEIDs)
			{
				AOMTrace.TRACE("Retrieve StoreID and EntryID of the current folder");
				StringBuilder  storeID   = new StringBuilder(((EntryParamsFolders) dictrow.Value).StoreEntryID.ToString());
				StringBuilder  entryID   = new StringBuilder(((EntryParamsFolders) dictrow.Value).entryID.ToString());
				StringBuilder  rootentryID   = new StringBuilder(((EntryParamsFolders) dictrow.Value).rootEntryID.ToString());	
				
				try
				{
					AOMTrace.TRACE("StoreID: " + storeID);
					AOMTrace.TRACE("EntryID: " + entryID);
					AOMTrace.TRACE("RootEntryID: " + rootentryID);
					// Resolving the folder first makes a deleted folder throw here, so its entry
					// is removed before any node is built for it.
					string currentFol  = NS.GetFolderFromID(entryID.ToString(),storeID.ToString()).Name;
					AOMTrace.TRACE("The current Folder is :"+ currentFol.ToString());
					addFolderListView(storeID,entryID,rootentryID);
				}
				catch(System.Exception ex)
				{
					AOMTrace.TRACE("Exception raised. Folder doest not exists (Maybe PST deleted)"  );
					AOMTrace.TRACE("Reason: " + ex.Message);
					Connect.DeleteFolderToBackupFromList(entryID,rootentryID,storeID,AOMTrace);
				}
				
			}
			// The whole off-screen tree is written to the trace before it is handed to the tree
			// control.
			DumpTreeView(TopNode,0);

			// This second hand-over runs AddPstNodesForDelegate over TopNode again, after the
			// configured folders were added to it.
			IAsyncResult Result= this.trFolderView.BeginInvoke(new AddPstNodesDelegate(AddPstNodesForDelegate));
			AOMTrace.TRACE("Invokation !" );
			this.trFolderView.EndInvoke(Result);
			}
			// An empty tree shows the "no folder" label and hides the detail boxes. Otherwise the
			// tree gets a white background. The controls are changed on the form's thread.
			this.Invoke(new MethodInvoker(delegate {
			// Runs after both lists are processed, including when either list or both were empty.
			if(trFolderView.Nodes.Count == 0)
			{
				this.txt_Updating_FolderView.Hide();
				this.IsNotBackuped.Hide();
				this.IsSetDoNotBackup.Hide();

				this.labnoFolder.Show();

				labnoFolder.Location = new System.Drawing.Point(247,24);
			
				trFolderView.BackColor = System.Windows.Forms.Control.DefaultBackColor;			
				this.gpBMFStatus.Hide();
				this.gpBMF.Hide();
			}
			else
			{
				trFolderView.Enabled = true;
				trFolderView.BackColor = System.Drawing.Color.White;
				this.txt_Updating_FolderView.Hide();
				this.labnoFolder.Hide();
			}
			}));
			AOMTrace.TRACE_EXIT();
		}
       
		/// <summary>
		/// Re-checks a node and its subtree against the store. Each existing folder gets a fresh
		/// Tag and its current name. A node whose folder is gone, or that is unflagged and
		/// childless, is removed, and an unflagged parent left without children is removed too,
		/// continuing upward.
		/// </summary>
		public void RefreshFolderViewSupp(TreeNode tn)
		{
			AOMTrace.TRACE_ENTER();

			Outlook.MAPIFolder folder = null;
			
			if(tn == null) 
			{
				AOMTrace.TRACE("tn = 0");
			}
			else
			{
				BackupMyFolderDataClass tnData = (BackupMyFolderDataClass) tn.Tag;
				AOMTrace.TRACE("Folder's Name of The TreeView : " + tn.Text);
				//construct NameSpace object
				try 
				{
					// With a null store ID, the folder is looked up by entry ID alone. A missing
					// folder throws, which leaves folder null for the removal test below.
					folder = NS.GetFolderFromID(tnData.entryID.ToString(), null);
					AOMTrace.TRACE("Folder's Name of The PST : " + folder.Name);
					tn.Tag = ConstructBackupMyFolderData(tnData.storeID, tnData.entryID, tnData.rootEntryID);
					tnData = (BackupMyFolderDataClass) tn.Tag;
					tn.Text = folder.Name;
                }
				catch
				{
					AOMTrace.TRACE("The Folder was removed : " + tn.Text);
				}

				// A missing folder is removed even if its node has children. An existing folder's
				// node is removed only when the flag is absent and the node has no child nodes.
				if(folder == null || (folder != null && IsPropertyInFolder(PR_BACKUPMYFOLDER, tnData.storeID, tnData.entryID) == false && tn.Nodes.Count == 0))
				{
					AOMTrace.TRACE("MAPIFolder does not exists or is no more backped-up");
					//Store the parent node
					AOMTrace.TRACE("Store parent node");
					// The parent is saved before removal, because a node's Parent is cleared once
					// the node leaves the tree.
					TreeNode treeNodeToVerify = tn.Parent;
					
					//Remove the child node of the treeview
					AOMTrace.TRACE("Remove current node");
					this.trFolderView.Nodes.Remove(tn);
					
					if(treeNodeToVerify == null)
					{
						AOMTrace.TRACE("No Folder's Father");
					}
					else if(treeNodeToVerify.Nodes.Count > 0)
					{
						AOMTrace.TRACE("Folder's Father Name of The TreeView : " + treeNodeToVerify.Text);
						AOMTrace.TRACE("Folder's Father 'Count' his childrens : " + treeNodeToVerify.Nodes.Count);
					}
					else
					{
						AOMTrace.TRACE("Folder's Father Name of The TreeView : " + treeNodeToVerify.Text);
						
						StringBuilder storeID	= ((BackupMyFolderDataClass)treeNodeToVerify.Tag).storeID;
						StringBuilder entryID	= ((BackupMyFolderDataClass)treeNodeToVerify.Tag).entryID;
						
						// A flagged parent stays even after losing its last child. An unflagged
						// one is removed, and the check repeats on its own parent; for a top-level
						// node that parent is null, which ends the climb.
						if(IsFolderToBackup(storeID, entryID) == true)
						{
							//in the treeview, childrens folder has been removed but his father continue to exists...
							AOMTrace.TRACE("Folder's Father Name of The PST is Backuped : " + treeNodeToVerify.Text);
						}
						else
						{
							AOMTrace.TRACE("Folder's Father Name of the PST is not backuped : " + treeNodeToVerify.Text); 
							this.txtPstFile.Visible = false;
							AOMTrace.TRACE("Store parent of parent node" );	
							TreeNode tnParentToRemove = treeNodeToVerify.Parent;
							AOMTrace.TRACE("Removing parent node: " + treeNodeToVerify.Text); 
							this.trFolderView.Nodes.Remove(treeNodeToVerify);
							RefreshFolderViewSupp(tnParentToRemove);
						}
					}
				}
				else
				{
					AOMTrace.TRACE("MAPIFolder exists or is backped-up");
					// A copy is walked, as a check may remove the child from tn.Nodes.
					foreach(TreeNode tnChild in new ArrayList(tn.Nodes))
					{
						RefreshFolderViewSupp(tnChild);				
					}
				}
			}
			AOMTrace.TRACE_EXIT();
		}

		/// <summary>
		/// Tells whether a store ID string contains a fixed hexadecimal marker. A null or empty ID
		/// returns false without searching.
		/// </summary>
		public bool IsPSTStoreID(string storeID)
		{
			AOMTrace.TRACE_ENTER();

			bool bIsPST = false;

			if(storeID == null || storeID.Length == 0)
			{
				AOMTrace.TRACE("The storeID is empty or null");
				AOMTrace.TRACE_EXIT();			
				return false;
			}

			if(storeID.IndexOf("6D737073742E646C6C") != -1)
			{
				bIsPST = true;
			}
			else
			{
				bIsPST = false;
			}

			AOMTrace.TRACE("IsPST? " + bIsPST);
			AOMTrace.TRACE_EXIT();
			return(bIsPST);
		}


		/// <summary>
		/// Resets only the display. The node table, TopNode and static namespace keep their values
		/// until the next build replaces the table and TopNode.
		/// </summary>
		private void Close_btn_Click(object sender, System.EventArgs e)
		{
			this.trFolderView.Nodes.Clear();
			this.gpBMF.Hide();
			this.gpProgression.Hide();
			this.gpBMFStatus.Hide();
			this.IsNotBackuped.Hide();
			this.IsSetDoNotBackup.Hide();
			this.labnoFolder.Hide();

		
		}

		/// <summary>
		/// Converts both IDs to ANSI buffers, pins the eight output arrays for the call, and passes
		/// raw pointers to the native reader. Each array must be large enough for what the native
		/// side writes; callers size them at 10 or 255 bytes. The ANSI buffers are released and the
		/// arrays unpinned when the call returns.
		/// </summary>
		private static unsafe int ReadPropertiesFromFolder(
			StringBuilder storeID,
			StringBuilder entryID, 
			[MarshalAs(UnmanagedType.LPArray)] byte [] pBackupMyFolder,
			[MarshalAs(UnmanagedType.LPArray)] byte [] pExcludeAttachments,
			[MarshalAs(UnmanagedType.LPArray)] byte [] pAddInfo,
			[MarshalAs(UnmanagedType.LPArray)] byte [] pLastDate,
			[MarshalAs(UnmanagedType.LPArray)] byte [] pFolderSize,
			[MarshalAs(UnmanagedType.LPArray)] byte [] pIncludeSubfolders,
			[MarshalAs(UnmanagedType.LPArray)] byte [] pPstFiles,
			[MarshalAs(UnmanagedType.LPArray)] byte [] pDoNotBackup)
		{ using (AnsiBuffer storeIDAnsi = new AnsiBuffer(storeID), entryIDAnsi = new AnsiBuffer(entryID)) fixed (byte* backupMyFolderPtr = pBackupMyFolder, excludeAttachmentsPtr = pExcludeAttachments, addInfoPtr = pAddInfo, lastDatePtr = pLastDate, folderSizePtr = pFolderSize, includeSubfoldersPtr = pIncludeSubfolders, pstFilesPtr = pPstFiles, doNotBackupPtr = pDoNotBackup) return global::Module.ReadPropertiesFromFolder(storeIDAnsi, entryIDAnsi, (sbyte*)backupMyFolderPtr, (sbyte*)excludeAttachmentsPtr, (sbyte*)addInfoPtr, (sbyte*)lastDatePtr, (sbyte*)folderSizePtr, (sbyte*)includeSubfoldersPtr, (sbyte*)pstFilesPtr, (sbyte*)doNotBackupPtr); }

		/// <summary>
		/// Converts the IDs to ANSI buffers in the same way and passes the property tag as is. It
		/// returns the native answer on whether that property is present on the folder.
		/// </summary>
		private static unsafe bool IsPropertyInFolder(
			uint Property,
			StringBuilder storeID,
			StringBuilder entryID)
		{ using (AnsiBuffer storeIDAnsi = new AnsiBuffer(storeID), entryIDAnsi = new AnsiBuffer(entryID)) return global::Module.IsPropertyInFolder(Property, storeIDAnsi, entryIDAnsi); }

		/// <summary>
		/// Opens the help file when it exists; otherwise it shows the missing file's path in a
		/// message box.
		/// </summary>
		private void btnHelp_Click(object sender, System.EventArgs e)
		{
			if(System.IO.File.Exists(PSTStationConfiguration.BMFHelpFile))
				System.Windows.Forms.Help.ShowHelp(this, PSTStationConfiguration.BMFHelpFile);
			else
				System.Windows.Forms.MessageBox.Show("The help file \""+ PSTStationConfiguration.BMFHelpFile +"\" cannot be found.");
		}

		#endregion

		/// <summary>
		/// Native property writer addressed, like the readers above, by a property tag plus store
		/// and entry ID builders.
		/// </summary>
		[ DllImport ("AOMMAPI.DLL") ]
		private static extern bool WriteIntPropertyToFolder(uint Property, int Value,StringBuilder StoreID,StringBuilder EntryID);

		[ DllImport ("AOMMAPI.DLL") ]
		private static extern bool DeletePropertyInFolder(uint Property,StringBuilder StoreID,StringBuilder EntryID);
 

		/// <summary>
		/// Creates a synchronization event
		/// </summary>
		[DllImport("Kernel32.dll", CharSet=CharSet.Auto)]
		private static extern IntPtr CreateEvent(uint dwDesiredAccess,bool bManualReset, bool bInitialState,string lpName);

		/// <summary>
		/// Set an event to the signaled state. (WaitHandle.Set())
		/// </summary>
		[DllImport("Kernel32.dll", CharSet=CharSet.Auto)]
		private static extern bool SetEvent(IntPtr hEvent);

		/// <summary>
		/// Close any kernel or user mode handle (WaitHandle.Close())
		/// </summary>
		[DllImport("Kernel32.dll", CharSet=CharSet.Auto)]
		private static extern bool CloseHandle(IntPtr hHandle);
	}
}
