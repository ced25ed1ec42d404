/*
 * Edits the backup settings that are stored as MAPI properties on one Outlook folder, and through
 * Connect updates a list of folders to back up for the folder's store. Load reads the current
 * folder's own properties through FolderProperties. When the folder's backup flag is not set, Load
 * walks up the folder tree to borrow the nearest flagged ancestor's settings, then picks one of
 * four control layouts. cmdOK_Click validates the PST path and then writes full settings, writes
 * an explicit exclusion, or removes settings; it leaves _OKContinue for BMFOptions_Closing, which
 * keeps the dialog open after a failed check. The inherit choice in NoInHerit_Click and the
 * subfolder reset in chkResetBackupPST_Click write at once, before OK, and Cancel does not undo
 * them. Folders are reached by late binding and by Outlook namespace lookups, and the native calls
 * take store and entry IDs as StringBuilders converted to ANSI buffers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using PSTStationCore;

using Outlook = Microsoft.Office.Interop.Outlook;


namespace BackupMyFolder
{
    /// <summary>
    /// Form for managing specific properties of a folder
    /// </summary>
    /// <remarks></remarks>
    internal class BMFOptions : System.Windows.Forms.Form
    {
        /// <summary>
        /// Set only when this folder has its own backup settings; holds the same text shown in
        /// lblLastBackupDate.
        /// </summary>
        private string G_LastBackupDate;
        /// <summary>
        /// Set only when this folder has its own backup settings; holds the same text shown in
        /// lblBackupFileSize.
        /// </summary>
        private string G_BackupFileSize;
        /// <summary>
        /// Holds the last-backup date and size labels. Load hides it in the two layouts where no
        /// settings are in force for the folder, and no handler here makes it visible again.
        /// </summary>
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label lblBackupFileSize;
        private System.Windows.Forms.Label lblLastBackupDate;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// Holds the two radios, the PST path with its browse button, the two option boxes, the
        /// inherit box and the global settings button. Each handler sets the Enabled state of these
        /// controls one by one, never through this box.
        /// </summary>
        private System.Windows.Forms.GroupBox groupBox1;
        /// <summary>
        /// Used as an action, not as a stored option: a confirmed click clears the settings of
        /// every subfolder at once. Several handlers tie its Enabled state to chkIncludeSubfolders,
        /// and its Checked state is never read when saving.
        /// </summary>
        private System.Windows.Forms.CheckBox chkResetBackupPST;
        /// <summary>
        /// Checked means the folder takes its settings from an ancestor. cmdOK_Click skips every
        /// write only when both radios are disabled while this box is enabled.
        /// </summary>
        private System.Windows.Forms.CheckBox chkAlowBackupPST;
        private System.Windows.Forms.Button btnBrowsePstFile1;
        /// <summary>
        /// Target PST path. cmdOK_Click checks it only when rdoBackup is checked, and writes it to
        /// the folder only in the backup branch.
        /// </summary>
        private System.Windows.Forms.TextBox txtPstFile;
        private System.Windows.Forms.Label label16;
        /// <summary>
        /// Saved only in the backup branch. Clicking it switches whether chkResetBackupPST is
        /// enabled.
        /// </summary>
        private System.Windows.Forms.CheckBox chkIncludeSubfolders;
        /// <summary>
        /// Checked means the folder gets full settings on OK. Load and the handlers set Checked
        /// from code, which raises no Click, so rdoBackup_Click runs only on user clicks.
        /// </summary>
        private System.Windows.Forms.RadioButton rdoBackup;
        /// <summary>
        /// Starts checked in InitializeComponent, so the dialog shows "do not back up" until Load
        /// picks a layout.
        /// </summary>
        private System.Windows.Forms.RadioButton rdoNotBackup;
        private System.Windows.Forms.Button cmdOK;
        private System.Windows.Forms.Button cmdCancel;
        /// <summary>
        /// Every browse replaces its Filter with a string resource of MAPIR.DLL. When that load
        /// fails, the filter set from this form's resources stays.
        /// </summary>
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.CheckBox chkExcludeAttach;
        private System.Windows.Forms.ToolTip toolTips;
        /// <summary>
        /// Container for the components that need disposing; of the components created here, only
        /// toolTips is created with it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.Button cmdGlobalSettings;
        /// <summary>
        /// Shows the PST validation text next to txtPstFile. cmdOK_Click clears it at the start of
        /// each backup check.
        /// </summary>
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.ContainerControl acomponents;

        /// <summary>
        /// Folder property read by GetLengthFolderEID on the root folder. A length below 1 is
        /// treated as "no folder under this root is marked for backup".
        /// </summary>
        private const uint PR_MYFOLDER_ENTRYIDS = 0x700B0102;

        [System.Runtime.InteropServices.DllImport("AOMMAPI.DLL")]
        public static extern bool WriteIntPropertyToFolder(uint Property, int Value, StringBuilder StoreID, StringBuilder EntryID);

        [System.Runtime.InteropServices.DllImport("AOMMAPI.DLL")]
        private static extern bool DeletePropertyInFolder(uint Property, StringBuilder StoreID, StringBuilder RootEntryID);

        /// <summary>
        /// Pins the eight caller-owned output buffers with fixed so the native call can write into
        /// them, and passes ANSI copies of both IDs, which are released when the call returns. The
        /// caller chooses the buffer sizes. IfParentExist uses 10 bytes for flags and 255 for text
        /// values, and treats a return of 0 as a successful read.
        /// </summary>
        public static unsafe int ReadPropertiesFromFolder(StringBuilder StoreID, StringBuilder EntryID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] pBackupMyFolder, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] pExcludeAttachments, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] pAddInfo, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] pLastDate, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] pFolderSize, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] pIncludeSubfolders, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] pPstFiles, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] pDoNotBackup)
        { using (AnsiBuffer storeIDAnsi = new AnsiBuffer(StoreID), entryIDAnsi = new AnsiBuffer(EntryID)) fixed (byte* backupMyFolderPtr = pBackupMyFolder, excludeAttachmentsPtr = pExcludeAttachments, addInfoPtr = pAddInfo, lastDatePtr = pLastDate, folderSizePtr = pFolderSize, includeSubfoldersPtr = pIncludeSubfolders, pstFilesPtr = pPstFiles, doNotBackupPtr = pDoNotBackup) return global::Module.ReadPropertiesFromFolder(storeIDAnsi, entryIDAnsi, (sbyte*)backupMyFolderPtr, (sbyte*)excludeAttachmentsPtr, (sbyte*)addInfoPtr, (sbyte*)lastDatePtr, (sbyte*)folderSizePtr, (sbyte*)includeSubfoldersPtr, (sbyte*)pstFilesPtr, (sbyte*)doNotBackupPtr); }

        /// <summary>
        /// The first bool marks the folder as handled by BackupMyFolder and the last bool marks it
        /// as "do not back up". Passing all false with a null PST path removes this folder's own
        /// settings, so it falls back to its parent.
        /// </summary>
        private static unsafe bool WritePropertiesToFolder(StringBuilder StoreID, StringBuilder EntryID, StringBuilder StoreEntryID, StringBuilder RootEntryID, bool BackupMyFolder, bool ExcludeAttachments, bool AddInfo, bool IncludeSubfolders, StringBuilder txtPstFile, bool DoNotBackup)
        { using (AnsiBuffer storeIDAnsi = new AnsiBuffer(StoreID), entryIDAnsi = new AnsiBuffer(EntryID), storeEntryIDAnsi = new AnsiBuffer(StoreEntryID), rootEntryIDAnsi = new AnsiBuffer(RootEntryID), txtPstFileAnsi = new AnsiBuffer(txtPstFile)) return global::Module.WritePropertiesToFolder(storeIDAnsi, entryIDAnsi, storeEntryIDAnsi, rootEntryIDAnsi, BackupMyFolder, ExcludeAttachments, AddInfo, IncludeSubfolders, txtPstFileAnsi, DoNotBackup); }

        /// <summary>
        /// Used to load the save dialog filter from a string resource of a loaded module, so the
        /// filter text matches that module's language.
        /// </summary>
        private static int LoadString(IntPtr hInstance, uint uID, StringBuilder lpBuffer, int nBufferMax) { return User32.LoadString(hInstance, uID, lpBuffer, nBufferMax); }

        /// <summary>
        /// Used with "MAPIR.DLL" to find the module whose string table supplies the save dialog
        /// filter. GetModuleHandle only returns a handle for a module already loaded in the
        /// process; it does not load the module.
        /// </summary>
        public static IntPtr GetModuleHandle(string lpModuleName) { return Kernel32.GetModuleHandle(lpModuleName); }
        /// <summary>
        /// Converts both IDs to ANSI buffers for the native call and frees them after it. It is
        /// called with PR_MYFOLDER_ENTRYIDS on the root folder after settings are removed, and a
        /// result below 1 starts the job cleanup.
        /// </summary>
        private static unsafe int GetLengthFolderEID(uint Property, StringBuilder StoreID, StringBuilder EntryIDS) { using (AnsiBuffer storeIDAnsi = new AnsiBuffer(StoreID), entryIDSAnsi = new AnsiBuffer(EntryIDS)) return global::Module.GetLengthFolderEID(Property, storeIDAnsi, entryIDSAnsi); }
        /*Retrieves proprties of type MV GUID wiith the given ID in folder
        * Ex.: ReadMapiPropertyFromFolder(18293250, StoreID, _currentFolderEID, result);*/
        public static unsafe bool ReadMapiPropertyFromFolder(uint Property, StringBuilder StoreID, StringBuilder EntryID, StringBuilder Result) { using (AnsiBuffer storeIDAnsi = new AnsiBuffer(StoreID), entryIDAnsi = new AnsiBuffer(EntryID), resultAnsi = new AnsiBuffer(Result)) return global::Module.ReadMapiPropertyFromFolder(Property, storeIDAnsi, entryIDAnsi, resultAnsi); }

        [System.Runtime.InteropServices.DllImport("AOMMAPI.DLL")]
        private static extern int GetLengthPSTpath(StringBuilder StoreEntryID);

        [System.Runtime.InteropServices.DllImport("AOMMAPI.DLL")]
        private static extern bool GetPSTpath(StringBuilder StoreEntryID, StringBuilder txtPstFile);

        [System.Runtime.InteropServices.DllImport("AOMMAPI.DLL")]
        private static extern int GetLengthEntryPropertiesID();

        [System.Runtime.InteropServices.DllImport("AOMMAPI.DLL")]
        private static extern bool GetMsgStoresTable(StringBuilder entryPropertiesID);


        /// <summary>
        /// Set by cmdOK_Click and read by BMFOptions_Closing. cmdOK sets DialogResult.OK after
        /// cmdOK_Click, so the form starts to close after every OK click. A false value here is
        /// what keeps the dialog open when validation fails.
        /// </summary>
        private bool _OKContinue = true;
        /// <summary>
        /// Set from the constructor. Every handler writes to it, so a null argument makes Load
        /// throw at its first call.
        /// </summary>
        private WeltaLio.FensaVik AOMTrace = null;
        #region Initialization

        /// <summary>
        /// Shown before chkResetBackupPST_Click removes the settings of every subfolder of the
        /// current folder.
        /// </summary>
        private static string message_confirm_apply = "You are going to apply backup settings on all subfolders, and remove subfolders settings, if any.\n\nDo you want to continue ?";
        /// <summary>
        /// Shown when the user checks chkAlowBackupPST: the folder's own properties are then
        /// deleted.
        /// </summary>
        private static string message_confirm_inherit = "This folder has its own settings.\r\nYou are going to remove these settings, and this folder will be managed as its parent.\n\nDo you want to continue ?";
        /// <summary>
        /// Shown when the user unchecks chkAlowBackupPST: the folder then gets settings of its own.
        /// </summary>
        private static string message_confirm_no_inherit = "This folder has no specific settings and is managed as its parent.\r\nYou are going to set its own settings for this folder.\n\nDo you want to continue ?";

        /// <summary>
        /// Folder object for the store's root, reached only by late binding. Load reads its StoreID
        /// and EntryID once.
        /// </summary>
        object _rootFolder = null;
        /// <summary>
        /// EntryID of the root, set in Load. The ancestor walks stop when they reach a folder with
        /// this EntryID, and the list and write calls pass it as the root key.
        /// </summary>
        StringBuilder _rootFolderEID = null;
        /// <summary>
        /// StoreID read from the root folder in Load. It is compared with each walked folder's
        /// StoreID and passed to the write and list calls.
        /// </summary>
        StringBuilder _storeEntryID = null;
        /// <summary>
        /// Folder the dialog edits. Load reads only its EntryID here, while the click handlers read
        /// its StoreID and EntryID again each time they run.
        /// </summary>
        object _currentFolder = null;
        /// <summary>
        /// Set only in Load and passed to the first FolderProperties read. Later handlers do not
        /// use it.
        /// </summary>
        StringBuilder _currentFolderEID = null;
        /// <summary>
        /// Properties of the opened folder (means the current folder, or a parent folder)
        /// </summary>
        /// <remarks></remarks>
        FolderProperties _folderProperties = null;
        /// <summary>
        /// Reached by reflection only. Each walk calls GetNamespace("MAPI") on it again instead of
        /// keeping the namespace.
        /// </summary>
        object application = null;
        /// <summary>
        /// RootFolder and CurrentFolder are folder COM objects that are reached only through late
        /// binding. Application must expose GetNamespace. Nothing is read from them until Load
        /// runs.
        /// </summary>
        public BMFOptions(WeltaLio.FensaVik pAOMTrace, object RootFolder, object CurrentFolder, object Application)
        {
            // The controls are built first. The folder objects are only stored and nothing is read
            // from them until Load, so a bad folder object cannot make the constructor fail.
            InitializeComponent();

            // Only references are kept; this class never releases these COM objects.
            application = Application;
            AOMTrace = pAOMTrace;
            _rootFolder = RootFolder;
            _currentFolder = CurrentFolder;
        }

        /// <summary>
        /// Designer dispose: the managed components are released only on an explicit dispose, not
        /// from the finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds each control from this type's resource file, so positions, sizes and texts come
        /// from localized resources, including the %s placeholders that Load fills in. Only a few
        /// colors, the tags, the default radio and the event wiring are fixed in code. The handlers
        /// attached here are the only link between the controls and the logic below, so a renamed
        /// handler must also be rewired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BMFOptions));
            this.acomponents = new System.Windows.Forms.ContainerControl();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lblBackupFileSize = new System.Windows.Forms.Label();
            this.lblLastBackupDate = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cmdGlobalSettings = new System.Windows.Forms.Button();
            this.chkAlowBackupPST = new System.Windows.Forms.CheckBox();
            this.btnBrowsePstFile1 = new System.Windows.Forms.Button();
            this.txtPstFile = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.chkIncludeSubfolders = new System.Windows.Forms.CheckBox();
            this.chkExcludeAttach = new System.Windows.Forms.CheckBox();
            this.rdoBackup = new System.Windows.Forms.RadioButton();
            this.rdoNotBackup = new System.Windows.Forms.RadioButton();
            this.chkResetBackupPST = new System.Windows.Forms.CheckBox();
            this.cmdOK = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.toolTips = new System.Windows.Forms.ToolTip(this.components);
            this.btnHelp = new System.Windows.Forms.Button();
            this.errorProvider = new System.Windows.Forms.ErrorProvider();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // acomponents
            // 
            this.acomponents.AccessibleDescription = resources.GetString("acomponents.AccessibleDescription");
            this.acomponents.AccessibleName = resources.GetString("acomponents.AccessibleName");
            this.acomponents.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("acomponents.Anchor")));
            this.acomponents.AutoScroll = ((bool)(resources.GetObject("acomponents.AutoScroll")));
            this.acomponents.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("acomponents.AutoScrollMargin")));
            this.acomponents.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("acomponents.AutoScrollMinSize")));
            this.acomponents.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("acomponents.BackgroundImage")));
            this.acomponents.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("acomponents.Dock")));
            this.acomponents.Enabled = ((bool)(resources.GetObject("acomponents.Enabled")));
            this.errorProvider.SetError(this.acomponents, resources.GetString("acomponents.Error"));
            this.acomponents.Font = ((System.Drawing.Font)(resources.GetObject("acomponents.Font")));
            this.errorProvider.SetIconAlignment(this.acomponents, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("acomponents.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.acomponents, ((int)(resources.GetObject("acomponents.IconPadding"))));
            this.acomponents.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("acomponents.ImeMode")));
            this.acomponents.Location = ((System.Drawing.Point)(resources.GetObject("acomponents.Location")));
            this.acomponents.Name = "acomponents";
            this.acomponents.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("acomponents.RightToLeft")));
            this.acomponents.Size = ((System.Drawing.Size)(resources.GetObject("acomponents.Size")));
            this.acomponents.TabIndex = ((int)(resources.GetObject("acomponents.TabIndex")));
            this.acomponents.Text = resources.GetString("acomponents.Text");
            this.toolTips.SetToolTip(this.acomponents, resources.GetString("acomponents.ToolTip"));
            this.acomponents.Visible = ((bool)(resources.GetObject("acomponents.Visible")));
            // 
            // groupBox2
            // 
            this.groupBox2.AccessibleDescription = resources.GetString("groupBox2.AccessibleDescription");
            this.groupBox2.AccessibleName = resources.GetString("groupBox2.AccessibleName");
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("groupBox2.Anchor")));
            this.groupBox2.BackColor = System.Drawing.Color.Transparent;
            this.groupBox2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("groupBox2.BackgroundImage")));
            this.groupBox2.Controls.Add(this.lblBackupFileSize);
            this.groupBox2.Controls.Add(this.lblLastBackupDate);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("groupBox2.Dock")));
            this.groupBox2.Enabled = ((bool)(resources.GetObject("groupBox2.Enabled")));
            this.errorProvider.SetError(this.groupBox2, resources.GetString("groupBox2.Error"));
            this.groupBox2.Font = ((System.Drawing.Font)(resources.GetObject("groupBox2.Font")));
            this.errorProvider.SetIconAlignment(this.groupBox2, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("groupBox2.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.groupBox2, ((int)(resources.GetObject("groupBox2.IconPadding"))));
            this.groupBox2.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("groupBox2.ImeMode")));
            this.groupBox2.Location = ((System.Drawing.Point)(resources.GetObject("groupBox2.Location")));
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("groupBox2.RightToLeft")));
            this.groupBox2.Size = ((System.Drawing.Size)(resources.GetObject("groupBox2.Size")));
            this.groupBox2.TabIndex = ((int)(resources.GetObject("groupBox2.TabIndex")));
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = resources.GetString("groupBox2.Text");
            this.toolTips.SetToolTip(this.groupBox2, resources.GetString("groupBox2.ToolTip"));
            this.groupBox2.Visible = ((bool)(resources.GetObject("groupBox2.Visible")));
            // 
            // lblBackupFileSize
            // 
            this.lblBackupFileSize.AccessibleDescription = resources.GetString("lblBackupFileSize.AccessibleDescription");
            this.lblBackupFileSize.AccessibleName = resources.GetString("lblBackupFileSize.AccessibleName");
            this.lblBackupFileSize.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("lblBackupFileSize.Anchor")));
            this.lblBackupFileSize.AutoSize = ((bool)(resources.GetObject("lblBackupFileSize.AutoSize")));
            this.lblBackupFileSize.BackColor = System.Drawing.Color.Transparent;
            this.lblBackupFileSize.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("lblBackupFileSize.Dock")));
            this.lblBackupFileSize.Enabled = ((bool)(resources.GetObject("lblBackupFileSize.Enabled")));
            this.errorProvider.SetError(this.lblBackupFileSize, resources.GetString("lblBackupFileSize.Error"));
            this.lblBackupFileSize.Font = ((System.Drawing.Font)(resources.GetObject("lblBackupFileSize.Font")));
            this.lblBackupFileSize.ForeColor = System.Drawing.Color.Black;
            this.errorProvider.SetIconAlignment(this.lblBackupFileSize, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("lblBackupFileSize.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.lblBackupFileSize, ((int)(resources.GetObject("lblBackupFileSize.IconPadding"))));
            this.lblBackupFileSize.Image = ((System.Drawing.Image)(resources.GetObject("lblBackupFileSize.Image")));
            this.lblBackupFileSize.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblBackupFileSize.ImageAlign")));
            this.lblBackupFileSize.ImageIndex = ((int)(resources.GetObject("lblBackupFileSize.ImageIndex")));
            this.lblBackupFileSize.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("lblBackupFileSize.ImeMode")));
            this.lblBackupFileSize.Location = ((System.Drawing.Point)(resources.GetObject("lblBackupFileSize.Location")));
            this.lblBackupFileSize.Name = "lblBackupFileSize";
            this.lblBackupFileSize.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("lblBackupFileSize.RightToLeft")));
            this.lblBackupFileSize.Size = ((System.Drawing.Size)(resources.GetObject("lblBackupFileSize.Size")));
            this.lblBackupFileSize.TabIndex = ((int)(resources.GetObject("lblBackupFileSize.TabIndex")));
            this.lblBackupFileSize.Text = resources.GetString("lblBackupFileSize.Text");
            this.lblBackupFileSize.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblBackupFileSize.TextAlign")));
            this.toolTips.SetToolTip(this.lblBackupFileSize, resources.GetString("lblBackupFileSize.ToolTip"));
            this.lblBackupFileSize.Visible = ((bool)(resources.GetObject("lblBackupFileSize.Visible")));
            // 
            // lblLastBackupDate
            // 
            this.lblLastBackupDate.AccessibleDescription = resources.GetString("lblLastBackupDate.AccessibleDescription");
            this.lblLastBackupDate.AccessibleName = resources.GetString("lblLastBackupDate.AccessibleName");
            this.lblLastBackupDate.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("lblLastBackupDate.Anchor")));
            this.lblLastBackupDate.AutoSize = ((bool)(resources.GetObject("lblLastBackupDate.AutoSize")));
            this.lblLastBackupDate.BackColor = System.Drawing.Color.Transparent;
            this.lblLastBackupDate.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("lblLastBackupDate.Dock")));
            this.lblLastBackupDate.Enabled = ((bool)(resources.GetObject("lblLastBackupDate.Enabled")));
            this.errorProvider.SetError(this.lblLastBackupDate, resources.GetString("lblLastBackupDate.Error"));
            this.lblLastBackupDate.Font = ((System.Drawing.Font)(resources.GetObject("lblLastBackupDate.Font")));
            this.lblLastBackupDate.ForeColor = System.Drawing.Color.Black;
            this.errorProvider.SetIconAlignment(this.lblLastBackupDate, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("lblLastBackupDate.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.lblLastBackupDate, ((int)(resources.GetObject("lblLastBackupDate.IconPadding"))));
            this.lblLastBackupDate.Image = ((System.Drawing.Image)(resources.GetObject("lblLastBackupDate.Image")));
            this.lblLastBackupDate.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblLastBackupDate.ImageAlign")));
            this.lblLastBackupDate.ImageIndex = ((int)(resources.GetObject("lblLastBackupDate.ImageIndex")));
            this.lblLastBackupDate.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("lblLastBackupDate.ImeMode")));
            this.lblLastBackupDate.Location = ((System.Drawing.Point)(resources.GetObject("lblLastBackupDate.Location")));
            this.lblLastBackupDate.Name = "lblLastBackupDate";
            this.lblLastBackupDate.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("lblLastBackupDate.RightToLeft")));
            this.lblLastBackupDate.Size = ((System.Drawing.Size)(resources.GetObject("lblLastBackupDate.Size")));
            this.lblLastBackupDate.TabIndex = ((int)(resources.GetObject("lblLastBackupDate.TabIndex")));
            this.lblLastBackupDate.Text = resources.GetString("lblLastBackupDate.Text");
            this.lblLastBackupDate.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblLastBackupDate.TextAlign")));
            this.toolTips.SetToolTip(this.lblLastBackupDate, resources.GetString("lblLastBackupDate.ToolTip"));
            this.lblLastBackupDate.Visible = ((bool)(resources.GetObject("lblLastBackupDate.Visible")));
            // 
            // label4
            // 
            this.label4.AccessibleDescription = resources.GetString("label4.AccessibleDescription");
            this.label4.AccessibleName = resources.GetString("label4.AccessibleName");
            this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label4.Anchor")));
            this.label4.AutoSize = ((bool)(resources.GetObject("label4.AutoSize")));
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label4.Dock")));
            this.label4.Enabled = ((bool)(resources.GetObject("label4.Enabled")));
            this.errorProvider.SetError(this.label4, resources.GetString("label4.Error"));
            this.label4.Font = ((System.Drawing.Font)(resources.GetObject("label4.Font")));
            this.label4.ForeColor = System.Drawing.Color.Black;
            this.errorProvider.SetIconAlignment(this.label4, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("label4.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.label4, ((int)(resources.GetObject("label4.IconPadding"))));
            this.label4.Image = ((System.Drawing.Image)(resources.GetObject("label4.Image")));
            this.label4.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label4.ImageAlign")));
            this.label4.ImageIndex = ((int)(resources.GetObject("label4.ImageIndex")));
            this.label4.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("label4.ImeMode")));
            this.label4.Location = ((System.Drawing.Point)(resources.GetObject("label4.Location")));
            this.label4.Name = "label4";
            this.label4.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("label4.RightToLeft")));
            this.label4.Size = ((System.Drawing.Size)(resources.GetObject("label4.Size")));
            this.label4.TabIndex = ((int)(resources.GetObject("label4.TabIndex")));
            this.label4.Text = resources.GetString("label4.Text");
            this.label4.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label4.TextAlign")));
            this.toolTips.SetToolTip(this.label4, resources.GetString("label4.ToolTip"));
            this.label4.Visible = ((bool)(resources.GetObject("label4.Visible")));
            // 
            // label3
            // 
            this.label3.AccessibleDescription = resources.GetString("label3.AccessibleDescription");
            this.label3.AccessibleName = resources.GetString("label3.AccessibleName");
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label3.Anchor")));
            this.label3.AutoSize = ((bool)(resources.GetObject("label3.AutoSize")));
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label3.Dock")));
            this.label3.Enabled = ((bool)(resources.GetObject("label3.Enabled")));
            this.errorProvider.SetError(this.label3, resources.GetString("label3.Error"));
            this.label3.Font = ((System.Drawing.Font)(resources.GetObject("label3.Font")));
            this.label3.ForeColor = System.Drawing.Color.Black;
            this.errorProvider.SetIconAlignment(this.label3, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("label3.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.label3, ((int)(resources.GetObject("label3.IconPadding"))));
            this.label3.Image = ((System.Drawing.Image)(resources.GetObject("label3.Image")));
            this.label3.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label3.ImageAlign")));
            this.label3.ImageIndex = ((int)(resources.GetObject("label3.ImageIndex")));
            this.label3.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("label3.ImeMode")));
            this.label3.Location = ((System.Drawing.Point)(resources.GetObject("label3.Location")));
            this.label3.Name = "label3";
            this.label3.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("label3.RightToLeft")));
            this.label3.Size = ((System.Drawing.Size)(resources.GetObject("label3.Size")));
            this.label3.TabIndex = ((int)(resources.GetObject("label3.TabIndex")));
            this.label3.Text = resources.GetString("label3.Text");
            this.label3.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label3.TextAlign")));
            this.toolTips.SetToolTip(this.label3, resources.GetString("label3.ToolTip"));
            this.label3.Visible = ((bool)(resources.GetObject("label3.Visible")));
            // 
            // groupBox1
            // 
            this.groupBox1.AccessibleDescription = resources.GetString("groupBox1.AccessibleDescription");
            this.groupBox1.AccessibleName = resources.GetString("groupBox1.AccessibleName");
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("groupBox1.Anchor")));
            this.groupBox1.BackColor = System.Drawing.Color.Transparent;
            this.groupBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("groupBox1.BackgroundImage")));
            this.groupBox1.Controls.Add(this.cmdGlobalSettings);
            this.groupBox1.Controls.Add(this.chkAlowBackupPST);
            this.groupBox1.Controls.Add(this.btnBrowsePstFile1);
            this.groupBox1.Controls.Add(this.txtPstFile);
            this.groupBox1.Controls.Add(this.label16);
            this.groupBox1.Controls.Add(this.chkIncludeSubfolders);
            this.groupBox1.Controls.Add(this.chkExcludeAttach);
            this.groupBox1.Controls.Add(this.rdoBackup);
            this.groupBox1.Controls.Add(this.rdoNotBackup);
            this.groupBox1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("groupBox1.Dock")));
            this.groupBox1.Enabled = ((bool)(resources.GetObject("groupBox1.Enabled")));
            this.errorProvider.SetError(this.groupBox1, resources.GetString("groupBox1.Error"));
            this.groupBox1.Font = ((System.Drawing.Font)(resources.GetObject("groupBox1.Font")));
            this.errorProvider.SetIconAlignment(this.groupBox1, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("groupBox1.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.groupBox1, ((int)(resources.GetObject("groupBox1.IconPadding"))));
            this.groupBox1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("groupBox1.ImeMode")));
            this.groupBox1.Location = ((System.Drawing.Point)(resources.GetObject("groupBox1.Location")));
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("groupBox1.RightToLeft")));
            this.groupBox1.Size = ((System.Drawing.Size)(resources.GetObject("groupBox1.Size")));
            this.groupBox1.TabIndex = ((int)(resources.GetObject("groupBox1.TabIndex")));
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = resources.GetString("groupBox1.Text");
            this.toolTips.SetToolTip(this.groupBox1, resources.GetString("groupBox1.ToolTip"));
            this.groupBox1.Visible = ((bool)(resources.GetObject("groupBox1.Visible")));
            // 
            // cmdGlobalSettings
            // 
            this.cmdGlobalSettings.AccessibleDescription = resources.GetString("cmdGlobalSettings.AccessibleDescription");
            this.cmdGlobalSettings.AccessibleName = resources.GetString("cmdGlobalSettings.AccessibleName");
            this.cmdGlobalSettings.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("cmdGlobalSettings.Anchor")));
            this.cmdGlobalSettings.BackColor = System.Drawing.SystemColors.Control;
            this.cmdGlobalSettings.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cmdGlobalSettings.BackgroundImage")));
            this.cmdGlobalSettings.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("cmdGlobalSettings.Dock")));
            this.cmdGlobalSettings.Enabled = ((bool)(resources.GetObject("cmdGlobalSettings.Enabled")));
            this.errorProvider.SetError(this.cmdGlobalSettings, resources.GetString("cmdGlobalSettings.Error"));
            this.cmdGlobalSettings.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("cmdGlobalSettings.FlatStyle")));
            this.cmdGlobalSettings.Font = ((System.Drawing.Font)(resources.GetObject("cmdGlobalSettings.Font")));
            this.errorProvider.SetIconAlignment(this.cmdGlobalSettings, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("cmdGlobalSettings.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.cmdGlobalSettings, ((int)(resources.GetObject("cmdGlobalSettings.IconPadding"))));
            this.cmdGlobalSettings.Image = ((System.Drawing.Image)(resources.GetObject("cmdGlobalSettings.Image")));
            this.cmdGlobalSettings.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdGlobalSettings.ImageAlign")));
            this.cmdGlobalSettings.ImageIndex = ((int)(resources.GetObject("cmdGlobalSettings.ImageIndex")));
            this.cmdGlobalSettings.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("cmdGlobalSettings.ImeMode")));
            this.cmdGlobalSettings.Location = ((System.Drawing.Point)(resources.GetObject("cmdGlobalSettings.Location")));
            this.cmdGlobalSettings.Name = "cmdGlobalSettings";
            this.cmdGlobalSettings.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("cmdGlobalSettings.RightToLeft")));
            this.cmdGlobalSettings.Size = ((System.Drawing.Size)(resources.GetObject("cmdGlobalSettings.Size")));
            this.cmdGlobalSettings.TabIndex = ((int)(resources.GetObject("cmdGlobalSettings.TabIndex")));
            this.cmdGlobalSettings.Text = resources.GetString("cmdGlobalSettings.Text");
            this.cmdGlobalSettings.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdGlobalSettings.TextAlign")));
            this.toolTips.SetToolTip(this.cmdGlobalSettings, resources.GetString("cmdGlobalSettings.ToolTip"));
            this.cmdGlobalSettings.Visible = ((bool)(resources.GetObject("cmdGlobalSettings.Visible")));
            this.cmdGlobalSettings.Click += new System.EventHandler(this.cmdGlobalSettings_Click);
            // 
            // chkAlowBackupPST
            // 
            this.chkAlowBackupPST.AccessibleDescription = resources.GetString("chkAlowBackupPST.AccessibleDescription");
            this.chkAlowBackupPST.AccessibleName = resources.GetString("chkAlowBackupPST.AccessibleName");
            this.chkAlowBackupPST.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("chkAlowBackupPST.Anchor")));
            this.chkAlowBackupPST.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("chkAlowBackupPST.Appearance")));
            this.chkAlowBackupPST.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("chkAlowBackupPST.BackgroundImage")));
            this.chkAlowBackupPST.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkAlowBackupPST.CheckAlign")));
            this.chkAlowBackupPST.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("chkAlowBackupPST.Dock")));
            this.chkAlowBackupPST.Enabled = ((bool)(resources.GetObject("chkAlowBackupPST.Enabled")));
            this.errorProvider.SetError(this.chkAlowBackupPST, resources.GetString("chkAlowBackupPST.Error"));
            this.chkAlowBackupPST.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("chkAlowBackupPST.FlatStyle")));
            this.chkAlowBackupPST.Font = ((System.Drawing.Font)(resources.GetObject("chkAlowBackupPST.Font")));
            this.errorProvider.SetIconAlignment(this.chkAlowBackupPST, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("chkAlowBackupPST.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.chkAlowBackupPST, ((int)(resources.GetObject("chkAlowBackupPST.IconPadding"))));
            this.chkAlowBackupPST.Image = ((System.Drawing.Image)(resources.GetObject("chkAlowBackupPST.Image")));
            this.chkAlowBackupPST.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkAlowBackupPST.ImageAlign")));
            this.chkAlowBackupPST.ImageIndex = ((int)(resources.GetObject("chkAlowBackupPST.ImageIndex")));
            this.chkAlowBackupPST.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("chkAlowBackupPST.ImeMode")));
            this.chkAlowBackupPST.Location = ((System.Drawing.Point)(resources.GetObject("chkAlowBackupPST.Location")));
            this.chkAlowBackupPST.Name = "chkAlowBackupPST";
            this.chkAlowBackupPST.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("chkAlowBackupPST.RightToLeft")));
            this.chkAlowBackupPST.Size = ((System.Drawing.Size)(resources.GetObject("chkAlowBackupPST.Size")));
            this.chkAlowBackupPST.TabIndex = ((int)(resources.GetObject("chkAlowBackupPST.TabIndex")));
            this.chkAlowBackupPST.Text = resources.GetString("chkAlowBackupPST.Text");
            this.chkAlowBackupPST.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkAlowBackupPST.TextAlign")));
            this.toolTips.SetToolTip(this.chkAlowBackupPST, resources.GetString("chkAlowBackupPST.ToolTip"));
            this.chkAlowBackupPST.Visible = ((bool)(resources.GetObject("chkAlowBackupPST.Visible")));
            this.chkAlowBackupPST.Click += new System.EventHandler(this.NoInHerit_Click);
            // 
            // btnBrowsePstFile1
            // 
            this.btnBrowsePstFile1.AccessibleDescription = resources.GetString("btnBrowsePstFile1.AccessibleDescription");
            this.btnBrowsePstFile1.AccessibleName = resources.GetString("btnBrowsePstFile1.AccessibleName");
            this.btnBrowsePstFile1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("btnBrowsePstFile1.Anchor")));
            this.btnBrowsePstFile1.BackColor = System.Drawing.SystemColors.Control;
            this.btnBrowsePstFile1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnBrowsePstFile1.BackgroundImage")));
            this.btnBrowsePstFile1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("btnBrowsePstFile1.Dock")));
            this.btnBrowsePstFile1.Enabled = ((bool)(resources.GetObject("btnBrowsePstFile1.Enabled")));
            this.errorProvider.SetError(this.btnBrowsePstFile1, resources.GetString("btnBrowsePstFile1.Error"));
            this.btnBrowsePstFile1.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("btnBrowsePstFile1.FlatStyle")));
            this.btnBrowsePstFile1.Font = ((System.Drawing.Font)(resources.GetObject("btnBrowsePstFile1.Font")));
            this.errorProvider.SetIconAlignment(this.btnBrowsePstFile1, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("btnBrowsePstFile1.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.btnBrowsePstFile1, ((int)(resources.GetObject("btnBrowsePstFile1.IconPadding"))));
            this.btnBrowsePstFile1.Image = ((System.Drawing.Image)(resources.GetObject("btnBrowsePstFile1.Image")));
            this.btnBrowsePstFile1.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("btnBrowsePstFile1.ImageAlign")));
            this.btnBrowsePstFile1.ImageIndex = ((int)(resources.GetObject("btnBrowsePstFile1.ImageIndex")));
            this.btnBrowsePstFile1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("btnBrowsePstFile1.ImeMode")));
            this.btnBrowsePstFile1.Location = ((System.Drawing.Point)(resources.GetObject("btnBrowsePstFile1.Location")));
            this.btnBrowsePstFile1.Name = "btnBrowsePstFile1";
            this.btnBrowsePstFile1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("btnBrowsePstFile1.RightToLeft")));
            this.btnBrowsePstFile1.Size = ((System.Drawing.Size)(resources.GetObject("btnBrowsePstFile1.Size")));
            this.btnBrowsePstFile1.TabIndex = ((int)(resources.GetObject("btnBrowsePstFile1.TabIndex")));
            this.btnBrowsePstFile1.Tag = "BROWSE_PSTFILE";
            this.btnBrowsePstFile1.Text = resources.GetString("btnBrowsePstFile1.Text");
            this.btnBrowsePstFile1.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("btnBrowsePstFile1.TextAlign")));
            this.toolTips.SetToolTip(this.btnBrowsePstFile1, resources.GetString("btnBrowsePstFile1.ToolTip"));
            this.btnBrowsePstFile1.Visible = ((bool)(resources.GetObject("btnBrowsePstFile1.Visible")));
            this.btnBrowsePstFile1.Click += new System.EventHandler(this.btnBrowsePstFile_Click);
            // 
            // txtPstFile
            // 
            this.txtPstFile.AccessibleDescription = resources.GetString("txtPstFile.AccessibleDescription");
            this.txtPstFile.AccessibleName = resources.GetString("txtPstFile.AccessibleName");
            this.txtPstFile.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("txtPstFile.Anchor")));
            this.txtPstFile.AutoSize = ((bool)(resources.GetObject("txtPstFile.AutoSize")));
            this.txtPstFile.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("txtPstFile.BackgroundImage")));
            this.txtPstFile.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("txtPstFile.Dock")));
            this.txtPstFile.Enabled = ((bool)(resources.GetObject("txtPstFile.Enabled")));
            this.errorProvider.SetError(this.txtPstFile, resources.GetString("txtPstFile.Error"));
            this.txtPstFile.Font = ((System.Drawing.Font)(resources.GetObject("txtPstFile.Font")));
            this.errorProvider.SetIconAlignment(this.txtPstFile, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("txtPstFile.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.txtPstFile, ((int)(resources.GetObject("txtPstFile.IconPadding"))));
            this.txtPstFile.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("txtPstFile.ImeMode")));
            this.txtPstFile.Location = ((System.Drawing.Point)(resources.GetObject("txtPstFile.Location")));
            this.txtPstFile.MaxLength = ((int)(resources.GetObject("txtPstFile.MaxLength")));
            this.txtPstFile.Multiline = ((bool)(resources.GetObject("txtPstFile.Multiline")));
            this.txtPstFile.Name = "txtPstFile";
            this.txtPstFile.PasswordChar = ((char)(resources.GetObject("txtPstFile.PasswordChar")));
            this.txtPstFile.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("txtPstFile.RightToLeft")));
            this.txtPstFile.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("txtPstFile.ScrollBars")));
            this.txtPstFile.Size = ((System.Drawing.Size)(resources.GetObject("txtPstFile.Size")));
            this.txtPstFile.TabIndex = ((int)(resources.GetObject("txtPstFile.TabIndex")));
            this.txtPstFile.Text = resources.GetString("txtPstFile.Text");
            this.txtPstFile.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("txtPstFile.TextAlign")));
            this.toolTips.SetToolTip(this.txtPstFile, resources.GetString("txtPstFile.ToolTip"));
            this.txtPstFile.Visible = ((bool)(resources.GetObject("txtPstFile.Visible")));
            this.txtPstFile.WordWrap = ((bool)(resources.GetObject("txtPstFile.WordWrap")));
            // 
            // label16
            // 
            this.label16.AccessibleDescription = resources.GetString("label16.AccessibleDescription");
            this.label16.AccessibleName = resources.GetString("label16.AccessibleName");
            this.label16.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label16.Anchor")));
            this.label16.AutoSize = ((bool)(resources.GetObject("label16.AutoSize")));
            this.label16.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label16.Dock")));
            this.label16.Enabled = ((bool)(resources.GetObject("label16.Enabled")));
            this.errorProvider.SetError(this.label16, resources.GetString("label16.Error"));
            this.label16.Font = ((System.Drawing.Font)(resources.GetObject("label16.Font")));
            this.errorProvider.SetIconAlignment(this.label16, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("label16.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.label16, ((int)(resources.GetObject("label16.IconPadding"))));
            this.label16.Image = ((System.Drawing.Image)(resources.GetObject("label16.Image")));
            this.label16.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label16.ImageAlign")));
            this.label16.ImageIndex = ((int)(resources.GetObject("label16.ImageIndex")));
            this.label16.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("label16.ImeMode")));
            this.label16.Location = ((System.Drawing.Point)(resources.GetObject("label16.Location")));
            this.label16.Name = "label16";
            this.label16.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("label16.RightToLeft")));
            this.label16.Size = ((System.Drawing.Size)(resources.GetObject("label16.Size")));
            this.label16.TabIndex = ((int)(resources.GetObject("label16.TabIndex")));
            this.label16.Text = resources.GetString("label16.Text");
            this.label16.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label16.TextAlign")));
            this.toolTips.SetToolTip(this.label16, resources.GetString("label16.ToolTip"));
            this.label16.Visible = ((bool)(resources.GetObject("label16.Visible")));
            // 
            // chkIncludeSubfolders
            // 
            this.chkIncludeSubfolders.AccessibleDescription = resources.GetString("chkIncludeSubfolders.AccessibleDescription");
            this.chkIncludeSubfolders.AccessibleName = resources.GetString("chkIncludeSubfolders.AccessibleName");
            this.chkIncludeSubfolders.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("chkIncludeSubfolders.Anchor")));
            this.chkIncludeSubfolders.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("chkIncludeSubfolders.Appearance")));
            this.chkIncludeSubfolders.BackColor = System.Drawing.Color.Transparent;
            this.chkIncludeSubfolders.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("chkIncludeSubfolders.BackgroundImage")));
            this.chkIncludeSubfolders.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkIncludeSubfolders.CheckAlign")));
            this.chkIncludeSubfolders.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("chkIncludeSubfolders.Dock")));
            this.chkIncludeSubfolders.Enabled = ((bool)(resources.GetObject("chkIncludeSubfolders.Enabled")));
            this.errorProvider.SetError(this.chkIncludeSubfolders, resources.GetString("chkIncludeSubfolders.Error"));
            this.chkIncludeSubfolders.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("chkIncludeSubfolders.FlatStyle")));
            this.chkIncludeSubfolders.Font = ((System.Drawing.Font)(resources.GetObject("chkIncludeSubfolders.Font")));
            this.chkIncludeSubfolders.ForeColor = System.Drawing.Color.Black;
            this.errorProvider.SetIconAlignment(this.chkIncludeSubfolders, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("chkIncludeSubfolders.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.chkIncludeSubfolders, ((int)(resources.GetObject("chkIncludeSubfolders.IconPadding"))));
            this.chkIncludeSubfolders.Image = ((System.Drawing.Image)(resources.GetObject("chkIncludeSubfolders.Image")));
            this.chkIncludeSubfolders.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkIncludeSubfolders.ImageAlign")));
            this.chkIncludeSubfolders.ImageIndex = ((int)(resources.GetObject("chkIncludeSubfolders.ImageIndex")));
            this.chkIncludeSubfolders.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("chkIncludeSubfolders.ImeMode")));
            this.chkIncludeSubfolders.Location = ((System.Drawing.Point)(resources.GetObject("chkIncludeSubfolders.Location")));
            this.chkIncludeSubfolders.Name = "chkIncludeSubfolders";
            this.chkIncludeSubfolders.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("chkIncludeSubfolders.RightToLeft")));
            this.chkIncludeSubfolders.Size = ((System.Drawing.Size)(resources.GetObject("chkIncludeSubfolders.Size")));
            this.chkIncludeSubfolders.TabIndex = ((int)(resources.GetObject("chkIncludeSubfolders.TabIndex")));
            this.chkIncludeSubfolders.Text = resources.GetString("chkIncludeSubfolders.Text");
            this.chkIncludeSubfolders.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkIncludeSubfolders.TextAlign")));
            this.toolTips.SetToolTip(this.chkIncludeSubfolders, resources.GetString("chkIncludeSubfolders.ToolTip"));
            this.chkIncludeSubfolders.Visible = ((bool)(resources.GetObject("chkIncludeSubfolders.Visible")));
            this.chkIncludeSubfolders.Click += new System.EventHandler(this.chkIncludeSubfolders_Click);
            // 
            // chkExcludeAttach
            // 
            this.chkExcludeAttach.AccessibleDescription = resources.GetString("chkExcludeAttach.AccessibleDescription");
            this.chkExcludeAttach.AccessibleName = resources.GetString("chkExcludeAttach.AccessibleName");
            this.chkExcludeAttach.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("chkExcludeAttach.Anchor")));
            this.chkExcludeAttach.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("chkExcludeAttach.Appearance")));
            this.chkExcludeAttach.BackColor = System.Drawing.Color.Transparent;
            this.chkExcludeAttach.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("chkExcludeAttach.BackgroundImage")));
            this.chkExcludeAttach.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkExcludeAttach.CheckAlign")));
            this.chkExcludeAttach.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("chkExcludeAttach.Dock")));
            this.chkExcludeAttach.Enabled = ((bool)(resources.GetObject("chkExcludeAttach.Enabled")));
            this.errorProvider.SetError(this.chkExcludeAttach, resources.GetString("chkExcludeAttach.Error"));
            this.chkExcludeAttach.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("chkExcludeAttach.FlatStyle")));
            this.chkExcludeAttach.Font = ((System.Drawing.Font)(resources.GetObject("chkExcludeAttach.Font")));
            this.chkExcludeAttach.ForeColor = System.Drawing.Color.Black;
            this.errorProvider.SetIconAlignment(this.chkExcludeAttach, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("chkExcludeAttach.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.chkExcludeAttach, ((int)(resources.GetObject("chkExcludeAttach.IconPadding"))));
            this.chkExcludeAttach.Image = ((System.Drawing.Image)(resources.GetObject("chkExcludeAttach.Image")));
            this.chkExcludeAttach.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkExcludeAttach.ImageAlign")));
            this.chkExcludeAttach.ImageIndex = ((int)(resources.GetObject("chkExcludeAttach.ImageIndex")));
            this.chkExcludeAttach.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("chkExcludeAttach.ImeMode")));
            this.chkExcludeAttach.Location = ((System.Drawing.Point)(resources.GetObject("chkExcludeAttach.Location")));
            this.chkExcludeAttach.Name = "chkExcludeAttach";
            this.chkExcludeAttach.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("chkExcludeAttach.RightToLeft")));
            this.chkExcludeAttach.Size = ((System.Drawing.Size)(resources.GetObject("chkExcludeAttach.Size")));
            this.chkExcludeAttach.TabIndex = ((int)(resources.GetObject("chkExcludeAttach.TabIndex")));
            this.chkExcludeAttach.Text = resources.GetString("chkExcludeAttach.Text");
            this.chkExcludeAttach.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkExcludeAttach.TextAlign")));
            this.toolTips.SetToolTip(this.chkExcludeAttach, resources.GetString("chkExcludeAttach.ToolTip"));
            this.chkExcludeAttach.Visible = ((bool)(resources.GetObject("chkExcludeAttach.Visible")));
            // 
            // rdoBackup
            // 
            this.rdoBackup.AccessibleDescription = resources.GetString("rdoBackup.AccessibleDescription");
            this.rdoBackup.AccessibleName = resources.GetString("rdoBackup.AccessibleName");
            this.rdoBackup.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("rdoBackup.Anchor")));
            this.rdoBackup.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("rdoBackup.Appearance")));
            this.rdoBackup.BackColor = System.Drawing.Color.Transparent;
            this.rdoBackup.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("rdoBackup.BackgroundImage")));
            this.rdoBackup.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("rdoBackup.CheckAlign")));
            this.rdoBackup.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("rdoBackup.Dock")));
            this.rdoBackup.Enabled = ((bool)(resources.GetObject("rdoBackup.Enabled")));
            this.errorProvider.SetError(this.rdoBackup, resources.GetString("rdoBackup.Error"));
            this.rdoBackup.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("rdoBackup.FlatStyle")));
            this.rdoBackup.Font = ((System.Drawing.Font)(resources.GetObject("rdoBackup.Font")));
            this.rdoBackup.ForeColor = System.Drawing.Color.Black;
            this.errorProvider.SetIconAlignment(this.rdoBackup, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("rdoBackup.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.rdoBackup, ((int)(resources.GetObject("rdoBackup.IconPadding"))));
            this.rdoBackup.Image = ((System.Drawing.Image)(resources.GetObject("rdoBackup.Image")));
            this.rdoBackup.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("rdoBackup.ImageAlign")));
            this.rdoBackup.ImageIndex = ((int)(resources.GetObject("rdoBackup.ImageIndex")));
            this.rdoBackup.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("rdoBackup.ImeMode")));
            this.rdoBackup.Location = ((System.Drawing.Point)(resources.GetObject("rdoBackup.Location")));
            this.rdoBackup.Name = "rdoBackup";
            this.rdoBackup.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("rdoBackup.RightToLeft")));
            this.rdoBackup.Size = ((System.Drawing.Size)(resources.GetObject("rdoBackup.Size")));
            this.rdoBackup.TabIndex = ((int)(resources.GetObject("rdoBackup.TabIndex")));
            this.rdoBackup.Tag = "Backup_TAG";
            this.rdoBackup.Text = resources.GetString("rdoBackup.Text");
            this.rdoBackup.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("rdoBackup.TextAlign")));
            this.toolTips.SetToolTip(this.rdoBackup, resources.GetString("rdoBackup.ToolTip"));
            this.rdoBackup.Visible = ((bool)(resources.GetObject("rdoBackup.Visible")));
            this.rdoBackup.Click += new System.EventHandler(this.rdoBackup_Click);
            // 
            // rdoNotBackup
            // 
            this.rdoNotBackup.AccessibleDescription = resources.GetString("rdoNotBackup.AccessibleDescription");
            this.rdoNotBackup.AccessibleName = resources.GetString("rdoNotBackup.AccessibleName");
            this.rdoNotBackup.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("rdoNotBackup.Anchor")));
            this.rdoNotBackup.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("rdoNotBackup.Appearance")));
            this.rdoNotBackup.BackColor = System.Drawing.Color.Transparent;
            this.rdoNotBackup.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("rdoNotBackup.BackgroundImage")));
            this.rdoNotBackup.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("rdoNotBackup.CheckAlign")));
            this.rdoNotBackup.Checked = true;
            this.rdoNotBackup.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("rdoNotBackup.Dock")));
            this.rdoNotBackup.Enabled = ((bool)(resources.GetObject("rdoNotBackup.Enabled")));
            this.errorProvider.SetError(this.rdoNotBackup, resources.GetString("rdoNotBackup.Error"));
            this.rdoNotBackup.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("rdoNotBackup.FlatStyle")));
            this.rdoNotBackup.Font = ((System.Drawing.Font)(resources.GetObject("rdoNotBackup.Font")));
            this.rdoNotBackup.ForeColor = System.Drawing.Color.Black;
            this.errorProvider.SetIconAlignment(this.rdoNotBackup, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("rdoNotBackup.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.rdoNotBackup, ((int)(resources.GetObject("rdoNotBackup.IconPadding"))));
            this.rdoNotBackup.Image = ((System.Drawing.Image)(resources.GetObject("rdoNotBackup.Image")));
            this.rdoNotBackup.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("rdoNotBackup.ImageAlign")));
            this.rdoNotBackup.ImageIndex = ((int)(resources.GetObject("rdoNotBackup.ImageIndex")));
            this.rdoNotBackup.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("rdoNotBackup.ImeMode")));
            this.rdoNotBackup.Location = ((System.Drawing.Point)(resources.GetObject("rdoNotBackup.Location")));
            this.rdoNotBackup.Name = "rdoNotBackup";
            this.rdoNotBackup.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("rdoNotBackup.RightToLeft")));
            this.rdoNotBackup.Size = ((System.Drawing.Size)(resources.GetObject("rdoNotBackup.Size")));
            this.rdoNotBackup.TabIndex = ((int)(resources.GetObject("rdoNotBackup.TabIndex")));
            this.rdoNotBackup.TabStop = true;
            this.rdoNotBackup.Tag = "NotBackup_TAG";
            this.rdoNotBackup.Text = resources.GetString("rdoNotBackup.Text");
            this.rdoNotBackup.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("rdoNotBackup.TextAlign")));
            this.toolTips.SetToolTip(this.rdoNotBackup, resources.GetString("rdoNotBackup.ToolTip"));
            this.rdoNotBackup.Visible = ((bool)(resources.GetObject("rdoNotBackup.Visible")));
            this.rdoNotBackup.Click += new System.EventHandler(this.rdoNotBackup_Click);
            // 
            // chkResetBackupPST
            // 
            this.chkResetBackupPST.AccessibleDescription = resources.GetString("chkResetBackupPST.AccessibleDescription");
            this.chkResetBackupPST.AccessibleName = resources.GetString("chkResetBackupPST.AccessibleName");
            this.chkResetBackupPST.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("chkResetBackupPST.Anchor")));
            this.chkResetBackupPST.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("chkResetBackupPST.Appearance")));
            this.chkResetBackupPST.BackColor = System.Drawing.Color.Transparent;
            this.chkResetBackupPST.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("chkResetBackupPST.BackgroundImage")));
            this.chkResetBackupPST.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkResetBackupPST.CheckAlign")));
            this.chkResetBackupPST.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("chkResetBackupPST.Dock")));
            this.chkResetBackupPST.Enabled = ((bool)(resources.GetObject("chkResetBackupPST.Enabled")));
            this.errorProvider.SetError(this.chkResetBackupPST, resources.GetString("chkResetBackupPST.Error"));
            this.chkResetBackupPST.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("chkResetBackupPST.FlatStyle")));
            this.chkResetBackupPST.Font = ((System.Drawing.Font)(resources.GetObject("chkResetBackupPST.Font")));
            this.chkResetBackupPST.ForeColor = System.Drawing.Color.Black;
            this.errorProvider.SetIconAlignment(this.chkResetBackupPST, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("chkResetBackupPST.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.chkResetBackupPST, ((int)(resources.GetObject("chkResetBackupPST.IconPadding"))));
            this.chkResetBackupPST.Image = ((System.Drawing.Image)(resources.GetObject("chkResetBackupPST.Image")));
            this.chkResetBackupPST.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkResetBackupPST.ImageAlign")));
            this.chkResetBackupPST.ImageIndex = ((int)(resources.GetObject("chkResetBackupPST.ImageIndex")));
            this.chkResetBackupPST.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("chkResetBackupPST.ImeMode")));
            this.chkResetBackupPST.Location = ((System.Drawing.Point)(resources.GetObject("chkResetBackupPST.Location")));
            this.chkResetBackupPST.Name = "chkResetBackupPST";
            this.chkResetBackupPST.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("chkResetBackupPST.RightToLeft")));
            this.chkResetBackupPST.Size = ((System.Drawing.Size)(resources.GetObject("chkResetBackupPST.Size")));
            this.chkResetBackupPST.TabIndex = ((int)(resources.GetObject("chkResetBackupPST.TabIndex")));
            this.chkResetBackupPST.Text = resources.GetString("chkResetBackupPST.Text");
            this.chkResetBackupPST.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkResetBackupPST.TextAlign")));
            this.toolTips.SetToolTip(this.chkResetBackupPST, resources.GetString("chkResetBackupPST.ToolTip"));
            this.chkResetBackupPST.Visible = ((bool)(resources.GetObject("chkResetBackupPST.Visible")));
            this.chkResetBackupPST.Click += new System.EventHandler(this.chkResetBackupPST_Click);
            // 
            // cmdOK
            // 
            this.cmdOK.AccessibleDescription = resources.GetString("cmdOK.AccessibleDescription");
            this.cmdOK.AccessibleName = resources.GetString("cmdOK.AccessibleName");
            this.cmdOK.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("cmdOK.Anchor")));
            this.cmdOK.BackColor = System.Drawing.SystemColors.Control;
            this.cmdOK.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cmdOK.BackgroundImage")));
            this.cmdOK.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("cmdOK.Dock")));
            this.cmdOK.Enabled = ((bool)(resources.GetObject("cmdOK.Enabled")));
            this.errorProvider.SetError(this.cmdOK, resources.GetString("cmdOK.Error"));
            this.cmdOK.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("cmdOK.FlatStyle")));
            this.cmdOK.Font = ((System.Drawing.Font)(resources.GetObject("cmdOK.Font")));
            this.cmdOK.ForeColor = System.Drawing.SystemColors.ControlText;
            this.errorProvider.SetIconAlignment(this.cmdOK, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("cmdOK.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.cmdOK, ((int)(resources.GetObject("cmdOK.IconPadding"))));
            this.cmdOK.Image = ((System.Drawing.Image)(resources.GetObject("cmdOK.Image")));
            this.cmdOK.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdOK.ImageAlign")));
            this.cmdOK.ImageIndex = ((int)(resources.GetObject("cmdOK.ImageIndex")));
            this.cmdOK.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("cmdOK.ImeMode")));
            this.cmdOK.Location = ((System.Drawing.Point)(resources.GetObject("cmdOK.Location")));
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("cmdOK.RightToLeft")));
            this.cmdOK.Size = ((System.Drawing.Size)(resources.GetObject("cmdOK.Size")));
            this.cmdOK.TabIndex = ((int)(resources.GetObject("cmdOK.TabIndex")));
            this.cmdOK.Text = resources.GetString("cmdOK.Text");
            this.cmdOK.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdOK.TextAlign")));
            this.toolTips.SetToolTip(this.cmdOK, resources.GetString("cmdOK.ToolTip"));
            this.cmdOK.Visible = ((bool)(resources.GetObject("cmdOK.Visible")));
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            // DialogResult OK is set after cmdOK_Click, as Mono closes a dialog before a DialogResult button's Click
            this.cmdOK.Click += delegate { this.DialogResult = System.Windows.Forms.DialogResult.OK; };
            // 
            // cmdCancel
            // 
            this.cmdCancel.AccessibleDescription = resources.GetString("cmdCancel.AccessibleDescription");
            this.cmdCancel.AccessibleName = resources.GetString("cmdCancel.AccessibleName");
            this.cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("cmdCancel.Anchor")));
            this.cmdCancel.BackColor = System.Drawing.SystemColors.Control;
            this.cmdCancel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cmdCancel.BackgroundImage")));
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("cmdCancel.Dock")));
            this.cmdCancel.Enabled = ((bool)(resources.GetObject("cmdCancel.Enabled")));
            this.errorProvider.SetError(this.cmdCancel, resources.GetString("cmdCancel.Error"));
            this.cmdCancel.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("cmdCancel.FlatStyle")));
            this.cmdCancel.Font = ((System.Drawing.Font)(resources.GetObject("cmdCancel.Font")));
            this.cmdCancel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.errorProvider.SetIconAlignment(this.cmdCancel, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("cmdCancel.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.cmdCancel, ((int)(resources.GetObject("cmdCancel.IconPadding"))));
            this.cmdCancel.Image = ((System.Drawing.Image)(resources.GetObject("cmdCancel.Image")));
            this.cmdCancel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdCancel.ImageAlign")));
            this.cmdCancel.ImageIndex = ((int)(resources.GetObject("cmdCancel.ImageIndex")));
            this.cmdCancel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("cmdCancel.ImeMode")));
            this.cmdCancel.Location = ((System.Drawing.Point)(resources.GetObject("cmdCancel.Location")));
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("cmdCancel.RightToLeft")));
            this.cmdCancel.Size = ((System.Drawing.Size)(resources.GetObject("cmdCancel.Size")));
            this.cmdCancel.TabIndex = ((int)(resources.GetObject("cmdCancel.TabIndex")));
            this.cmdCancel.Text = resources.GetString("cmdCancel.Text");
            this.cmdCancel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdCancel.TextAlign")));
            this.toolTips.SetToolTip(this.cmdCancel, resources.GetString("cmdCancel.ToolTip"));
            this.cmdCancel.Visible = ((bool)(resources.GetObject("cmdCancel.Visible")));
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.Filter = resources.GetString("saveFileDialog1.Filter");
            this.saveFileDialog1.Title = resources.GetString("saveFileDialog1.Title");
            // 
            // btnHelp
            // 
            this.btnHelp.AccessibleDescription = resources.GetString("btnHelp.AccessibleDescription");
            this.btnHelp.AccessibleName = resources.GetString("btnHelp.AccessibleName");
            this.btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("btnHelp.Anchor")));
            this.btnHelp.BackColor = System.Drawing.SystemColors.Control;
            this.btnHelp.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnHelp.BackgroundImage")));
            this.btnHelp.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("btnHelp.Dock")));
            this.btnHelp.Enabled = ((bool)(resources.GetObject("btnHelp.Enabled")));
            this.errorProvider.SetError(this.btnHelp, resources.GetString("btnHelp.Error"));
            this.btnHelp.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("btnHelp.FlatStyle")));
            this.btnHelp.Font = ((System.Drawing.Font)(resources.GetObject("btnHelp.Font")));
            this.errorProvider.SetIconAlignment(this.btnHelp, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("btnHelp.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.btnHelp, ((int)(resources.GetObject("btnHelp.IconPadding"))));
            this.btnHelp.Image = ((System.Drawing.Image)(resources.GetObject("btnHelp.Image")));
            this.btnHelp.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("btnHelp.ImageAlign")));
            this.btnHelp.ImageIndex = ((int)(resources.GetObject("btnHelp.ImageIndex")));
            this.btnHelp.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("btnHelp.ImeMode")));
            this.btnHelp.Location = ((System.Drawing.Point)(resources.GetObject("btnHelp.Location")));
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("btnHelp.RightToLeft")));
            this.btnHelp.Size = ((System.Drawing.Size)(resources.GetObject("btnHelp.Size")));
            this.btnHelp.TabIndex = ((int)(resources.GetObject("btnHelp.TabIndex")));
            this.btnHelp.Text = resources.GetString("btnHelp.Text");
            this.btnHelp.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("btnHelp.TextAlign")));
            this.toolTips.SetToolTip(this.btnHelp, resources.GetString("btnHelp.ToolTip"));
            this.btnHelp.Visible = ((bool)(resources.GetObject("btnHelp.Visible")));
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            this.errorProvider.Icon = ((System.Drawing.Icon)(resources.GetObject("errorProvider.Icon")));
            // 
            // BMFOptions
            // 
            this.AcceptButton = this.cmdOK;
            this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
            this.AccessibleName = resources.GetString("$this.AccessibleName");
            this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(224)), ((System.Byte)(224)), ((System.Byte)(224)));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.CancelButton = this.cmdCancel;
            this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.chkResetBackupPST);
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.ForeColor = System.Drawing.Color.Black;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.MaximizeBox = false;
            this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
            this.MinimizeBox = false;
            this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
            this.Name = "BMFOptions";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.ShowInTaskbar = false;
            this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
            this.Text = resources.GetString("$this.Text");
            this.toolTips.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.Closing += new System.ComponentModel.CancelEventHandler(this.BMFOptions_Closing);
            this.Load += new System.EventHandler(this.BMFOptions_Load);
            this.groupBox2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Initializes GUI fields
        /// </summary>
        /// <remarks></remarks>
        void BMFOptions_Load(object sender, System.EventArgs e)
        {


            // Fills the controls from the folder's properties. It has four layouts: inherited from
            // a parent, backed up with own settings, own "do not back up" setting, and no settings
            // at all, which uses the global configuration defaults.
            AOMTrace.TRACE_ENTER();

            // 1 - Retrieve current EntryID, StoreID and name
            if (_currentFolder != null)
                _currentFolderEID = new StringBuilder((string)(_currentFolder.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty, null, _currentFolder, null)));
            else
            {
                // Every property read needs this EntryID, so without a current folder the dialog
                // gives up.
                AOMTrace.TRACE("_currentFolder is not initialized. Close dialog");
                AOMTrace.TRACE_EXIT_ERROR();
                // Close during Load ends the dialog before it is shown. The return is needed so
                // that no member below touches null IDs.
                Close();
                return;
            }


            // The root supplies the store key used by all reads, writes and walks below.
            if (_rootFolder != null)
            {
                AOMTrace.TRACE("Retrieve StoreID and EntryID of root folder");
                // StoreID and EntryID of the root folder identify the store. Every write and list
                // call below uses them as the job's key.
                _storeEntryID = new StringBuilder((string)(_rootFolder.GetType().InvokeMember("StoreID", System.Reflection.BindingFlags.GetProperty, null, _rootFolder, null)));
                _rootFolderEID = new StringBuilder((string)(_rootFolder.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty, null, _rootFolder, null)));
                AOMTrace.TRACE("StoreEntryID: " + _storeEntryID);
                AOMTrace.TRACE("RootEntryID: " + _rootFolderEID);
            }
            else
            {
                // Same early exit as above, here when the root is missing.
                AOMTrace.TRACE("rootFolder is not initialized. Close dialog");
                AOMTrace.TRACE_EXIT_ERROR();
                Close();
                return;
            }

            AOMTrace.TRACE("Read all properties");
            // Reads the current folder's own properties only. Inheritance is resolved below, by
            // walking up the folder tree.
            FolderProperties props = FolderProperties.ReadPropertiesFromFolder(AOMTrace, _currentFolderEID, _storeEntryID);

            // =================== IF THE PROPERTY "BACKUPMYFOLDER" IS NOT PRESENT FIND THE PARENT ================ //

            if (!props.bBackupMyFolder)
            {
                // Filled during the upward walk: folder is the level being checked and
                // folderParent is the level above it.
                Outlook.MAPIFolder folder = null;
                Outlook.MAPIFolder folderParent = null;

                Outlook.NameSpace ns = null;

                AOMTrace.TRACE("Construct Namespace object");


                // Outlook's GetNamespace takes "MAPI" as its namespace type.
                object[] parameters = { "MAPI" };

                // application is typed object, so the method is found by reflection and the result
                // is cast to the interop NameSpace type. The cast throws if the object does not
                // support that interface.
                ns = (Outlook.NameSpace)application.GetType().InvokeMember("GetNamespace", System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, application, parameters);
                #region Trouve l'EntryID & StoreID du dossier actif
                // Trouve l'EntryID & StoreID du dossier actif
                try
                {
                    AOMTrace.TRACE("Get the folder from ID= " + props.folderEID.ToString());
                    // The walk starts at the current folder itself, looked up with a null store
                    // ID. The parent lookups below pass both IDs.
                    folder = ns.GetFolderFromID(props.folderEID.ToString(), null);
                    // The walk stops at a folder named "Mapi", at a null parent, or at the store's
                    // root folder when the root has no backup flag. Without these stops the loop
                    // would climb past the store's top.
                    while ((folder != null && folder.Name != "Mapi"))
                    {
                        // This test runs before the root test, so a folder with no parent ends the
                        // walk with no result.
                        if (folder.Parent == null)
                        {
                            AOMTrace.TRACE("Parent folder is null");
                            break;
                        }

                        // At the store root with no flag set, the root's (empty) properties become
                        // the result, so the dialog shows defaults.
                        if (folder.StoreID.ToString() == _storeEntryID.ToString() && folder.EntryID.ToString() == _rootFolderEID.ToString())
                        {
                            // The root's own properties are read here because the loop otherwise
                            // reads only parents.
                            StringBuilder rootStoreID = new StringBuilder(folder.StoreID);
                            StringBuilder rootEntryID = new StringBuilder(folder.EntryID);
                            FolderProperties rootProps = FolderProperties.ReadPropertiesFromFolder(AOMTrace, rootEntryID, rootStoreID);
                            if (!rootProps.bBackupMyFolder)
                            {
                                AOMTrace.TRACE("we are at the PST");
                                AOMTrace.TRACE("The folder don't have a parent ");
                                _folderProperties = rootProps;
                                break;
                            }
                        }

                        // From here the walk reads the parent level. A cast or COM failure jumps
                        // to the catch.
                        folderParent = (Outlook.MAPIFolder)folder.Parent;
                        StringBuilder parentStoreID = new StringBuilder(folderParent.StoreID);
                        StringBuilder parentEntryID = new StringBuilder(folderParent.EntryID);

                        // The parent is looked up again by ID only to log its name. If that lookup
                        // throws, the walk ends in the catch.
                        string currentFol = ns.GetFolderFromID(folderParent.EntryID.ToString(), folderParent.StoreID.ToString()).Name;
                        AOMTrace.TRACE("The parent folder is :" + currentFol.ToString());
                        AOMTrace.TRACE("Read all properties");
                        // The nearest ancestor whose backup flag is set wins, whether its settings
                        // back it up or exclude it. Ancestors farther up are never read.
                        FolderProperties parentProps = FolderProperties.ReadPropertiesFromFolder(AOMTrace, parentEntryID, parentStoreID);
                        if (parentProps.bBackupMyFolder)
                        {
                            _folderProperties = parentProps;
                            // Marks the result as borrowed from an ancestor. The layout below
                            // locks the controls when this flag is set.
                            _folderProperties.bInheritFromParent = true;
                            break;
                        }
                        else
                            AOMTrace.TRACE("The PR_BACKUPMYFOLDER property is not set");

                        AOMTrace.TRACE("Set currentFol to ParentcurrentFol");
                        // Moves up one level. The next pass first checks whether this parent is
                        // the root.
                        folder = folderParent;
                    }
                }
                catch (Exception e1)
                {
                    // A COM failure while walking ends the search; no ancestor was found, so the
                    // folder's own properties are shown.
                    AOMTrace.TRACE("Exception :" + e1.ToString());
                    _folderProperties = props;
                }
                #endregion
            }
            else
            {
                // The folder's own flag is set, so its own values are shown, whether they back it
                // up or exclude it.
                _folderProperties = props;
            }

            AOMTrace.TRACE("Get current folder name");
            // The name is read again from the live folder object and stored with the properties.
            // It feeds the title and both radio captions.
            _folderProperties.sFolderName = (string)_currentFolder.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, _currentFolder, null);
            AOMTrace.TRACE("Folder name: " + _folderProperties.sFolderName);

            Text = "BackupMyFolder! : '" + _folderProperties.sFolderName + "'";
            // The radio captions come from resources with a %s placeholder for the folder name.
            rdoBackup.Text = rdoBackup.Text.Replace("%s", _folderProperties.sFolderName);
            rdoNotBackup.Text = rdoNotBackup.Text.Replace("%s", _folderProperties.sFolderName);

            #region Update dialog box properties
            // Inherited layout. The ancestor's values are shown read-only, and the user can only
            // toggle chkAlowBackupPST to leave inheritance.
            if (_folderProperties.bInheritFromParent)
            {
                // Parent has properties
                if (_folderProperties.bDoNotBackup || _folderProperties.bIncludeSubfolders)  //If Contains the backup settings
                {
                    // Update dialog box options
                    chkAlowBackupPST.Checked = true;
                    // Setting Checked from code raises no Click event, so NoInHerit_Click, with
                    // its confirmation and deletes, does not run while Load fills the controls.
                    chkAlowBackupPST.Enabled = true;
                    // Both radios are locked, and cmdOK_Click reads that state as "inherited" and
                    // writes nothing.
                    rdoBackup.Enabled = false;
                    rdoNotBackup.Enabled = false;
                    // Only an ancestor with the backup flag set is ever borrowed, so an inherited
                    // result always has this flag. This line therefore selects rdoBackup, unless
                    // the check below turns it to rdoNotBackup.
                    if (_folderProperties.bBackupMyFolder)
                        rdoBackup.Checked = true;
                    else
                        rdoNotBackup.Checked = true;
                    // An ancestor marked "do not back up" has no PST settings to show, so the
                    // global defaults fill the disabled fields.
                    if (_folderProperties.bDoNotBackup)
                    {
                        rdoBackup.Checked = false;
                        rdoNotBackup.Checked = true;
                        // The global path, attachment and subfolder defaults are shown disabled,
                        // only for display; none of them is saved from this layout.
                        txtPstFile.Text = PSTStationConfiguration.currentConfig.txtBackupPstFile;
                        txtPstFile.Enabled = false;
                        btnBrowsePstFile1.Enabled = false;
                        chkExcludeAttach.Checked = PSTStationConfiguration.currentConfig.chkExcludeAttach;
                        chkExcludeAttach.Enabled = false;
                        chkIncludeSubfolders.Checked = PSTStationConfiguration.currentConfig.chkIncludeSubfolders;
                        chkIncludeSubfolders.Enabled = false;
                    }
                    else
                    {
                        // The ancestor's own PST path and options are shown locked, so the user
                        // sees where this folder's mail goes.
                        txtPstFile.Text = _folderProperties.sPstFile;
                        txtPstFile.Enabled = false;
                        btnBrowsePstFile1.Enabled = false;
                        chkIncludeSubfolders.Checked = _folderProperties.bIncludeSubfolders;
                        chkIncludeSubfolders.Enabled = false;
                        chkExcludeAttach.Checked = _folderProperties.bExcludeAttachments;
                        chkExcludeAttach.Enabled = false;
                    }

                    // Resetting subfolders is not offered while the folder follows an ancestor.
                    chkResetBackupPST.Enabled = false;

                    // The date text is shown as stored, while NoInHerit_Click reformats it. The
                    // size goes through FormatSize, so -1 shows "Unknown".
                    lblLastBackupDate.Text = _folderProperties.sLastDate;
                    lblBackupFileSize.Text = this.FormatSize(_folderProperties.lFolderSize);
                }
                else  //It does not contain backup settings
                {
                    // The ancestor is backed up, but it neither includes subfolders nor excludes
                    // them, so it does not cover this folder. The folder is shown as not backed
                    // up, with global defaults, and may get settings of its own.
                    rdoBackup.Enabled = true;
                    rdoNotBackup.Enabled = true;
                    rdoNotBackup.Checked = true;
                    txtPstFile.Enabled = false;
                    txtPstFile.Text = PSTStationConfiguration.currentConfig.txtBackupPstFile;
                    btnBrowsePstFile1.Enabled = false;
                    // Leaving inheritance is not offered, since in effect nothing is inherited.
                    chkAlowBackupPST.Enabled = false;
                    chkResetBackupPST.Enabled = true;
                    chkExcludeAttach.Checked = PSTStationConfiguration.currentConfig.chkExcludeAttach;
                    chkExcludeAttach.Enabled = false;
                    chkIncludeSubfolders.Checked = PSTStationConfiguration.currentConfig.chkIncludeSubfolders;
                    chkIncludeSubfolders.Enabled = false;

                    // Store last date
                    lblLastBackupDate.Text = "Unknown";

                    // Backup File Size
                    lblBackupFileSize.Text = "Unknown";

                    // Hide message "This folder will be backed-up within another PST"
                    groupBox2.Visible = false;

                }
            }
            else if (_folderProperties.bBackupMyFolder && !_folderProperties.bDoNotBackup)
            {
                #region if current folder has backupsettings
                // Check, if the folder is the first in the sous-arbo requesting the backup : in this case, the user cannot inherit its parent backup settings
                if (IfParentExist(_folderProperties.folderEID, _folderProperties.storeEID))
                {
                    // Another flagged folder lies above this one, so the user may give up these
                    // settings and inherit from it instead.
                    chkAlowBackupPST.Enabled = true;
                    chkResetBackupPST.Enabled = false;
                }
                else
                {
                    // No flagged ancestor exists, so inheriting would leave the folder without
                    // settings, and only the subfolder reset is offered.
                    chkAlowBackupPST.Enabled = false;
                    chkResetBackupPST.Enabled = true;
                }

                // Own settings are fully editable: the stored path and options are shown, and both
                // radios can be changed.
                rdoBackup.Enabled = true;
                rdoBackup.Checked = true;
                rdoNotBackup.Enabled = true;
                txtPstFile.Enabled = true;
                // Shows the folder's stored path, which cmdOK_Click validates again on OK.
                txtPstFile.Text = _folderProperties.sPstFile;
                btnBrowsePstFile1.Enabled = true;
                chkExcludeAttach.Checked = _folderProperties.bExcludeAttachments;
                chkExcludeAttach.Enabled = true;
                chkIncludeSubfolders.Checked = _folderProperties.bIncludeSubfolders;
                chkIncludeSubfolders.Enabled = true;


                // Resetting subfolder settings applies only when this folder's settings cover its
                // subfolders. This overrides the choice made just above.
                if (_folderProperties.bIncludeSubfolders) 
                    chkResetBackupPST.Enabled = true;
                else
                    chkResetBackupPST.Enabled = false;

                // Store last date
                if (_folderProperties.sLastDate.Length > 0)
                {
                    // G_LastBackupDate and G_BackupFileSize only mirror the labels. They are set
                    // only in the own-settings layouts and in NoInHerit_Click.
                    lblLastBackupDate.Text = _folderProperties.sLastDate;
                    G_LastBackupDate = lblLastBackupDate.Text;
                }
                else
                {
                    lblLastBackupDate.Text = "Unknown";
                    G_LastBackupDate = lblLastBackupDate.Text;
                }
                AOMTrace.TRACE("LastDate: " + lblLastBackupDate.Text);

                // Backup File Size
                try
                {
                    // A negative size means the size was not read. FormatSize also maps -1 to
                    // "Unknown".
                    if (_folderProperties.lFolderSize >= 0)
                    {
                        lblBackupFileSize.Text = this.FormatSize(_folderProperties.lFolderSize);
                        G_BackupFileSize = lblBackupFileSize.Text;
                    }
                    else
                    {
                        lblBackupFileSize.Text = "Unknown";
                        G_BackupFileSize = lblBackupFileSize.Text;
                    }
                }
                catch
                {
                    // Any failure while formatting falls back to the same "Unknown" text.
                    lblBackupFileSize.Text = "Unknown";
                    G_BackupFileSize = lblBackupFileSize.Text;
                }
                AOMTrace.TRACE("FolderSize: " + lblBackupFileSize.Text);
                #endregion
            }
            else if (_folderProperties.bBackupMyFolder && _folderProperties.bDoNotBackup)
            {
                #region if current folder have note to be backup properties
                // Check, if the folder is the first in the sous-arbo requesting the backup : in this case, the user cannot inherit its parent backup settings
                if (IfParentExist(_folderProperties.folderEID, _folderProperties.storeEID))
                    chkAlowBackupPST.Enabled = true;
                else
                    chkAlowBackupPST.Enabled = false;

                // Own "do not back up" settings: the radios stay changeable, and the PST fields
                // show the global defaults, disabled, because an exclusion is written with no PST
                // path.
                rdoBackup.Enabled = true;
                rdoNotBackup.Enabled = true;
                rdoNotBackup.Checked = true;
                txtPstFile.Enabled = false;
                txtPstFile.Text = PSTStationConfiguration.currentConfig.txtBackupPstFile;
                btnBrowsePstFile1.Enabled = false;
                chkExcludeAttach.Checked = PSTStationConfiguration.currentConfig.chkExcludeAttach;
                chkExcludeAttach.Enabled = false;
                chkIncludeSubfolders.Checked = PSTStationConfiguration.currentConfig.chkIncludeSubfolders;
                chkIncludeSubfolders.Enabled = false;
                // Unlike the backed-up layout, this layout always offers the subfolder reset.
                chkResetBackupPST.Enabled = true;

                // Store last date
                if (_folderProperties.sLastDate.Length > 0)
                {
                    // Same date and size handling as the backed-up layout above.
                    lblLastBackupDate.Text = _folderProperties.sLastDate;
                    G_LastBackupDate = lblLastBackupDate.Text;
                }
                else
                {
                    lblLastBackupDate.Text = "Unknown";
                    G_LastBackupDate = lblLastBackupDate.Text;
                }
                AOMTrace.TRACE("LastDate: " + lblLastBackupDate.Text);

                // Backup File Size
                try
                {
                    if (_folderProperties.lFolderSize >= 0)
                    {
                        lblBackupFileSize.Text = this.FormatSize(_folderProperties.lFolderSize);
                        G_BackupFileSize = lblBackupFileSize.Text;
                    }
                    else
                    {
                        lblBackupFileSize.Text = "Unknown";
                        G_BackupFileSize = lblBackupFileSize.Text;
                    }
                }
                catch
                {
                    lblBackupFileSize.Text = "Unknown";
                    G_BackupFileSize = lblBackupFileSize.Text;
                }
                AOMTrace.TRACE("FolderSize: " + lblBackupFileSize.Text);
                #endregion
            }
            else
            {
                // No own flag and no ancestor with a flag: the folder starts as "do not back up"
                // and shows the global configuration defaults.
                AOMTrace.TRACE("The PR_BACKUPMYFOLDER property is not set and no heritance... set default settings");
                // Only the radios and the subfolder reset can be used until the user picks
                // rdoBackup, whose click enables the PST fields.
                rdoBackup.Enabled = true;
                rdoNotBackup.Enabled = true;
                rdoNotBackup.Checked = true;
                txtPstFile.Enabled = false;
                txtPstFile.Text = PSTStationConfiguration.currentConfig.txtBackupPstFile;
                btnBrowsePstFile1.Enabled = false;
                chkExcludeAttach.Checked = PSTStationConfiguration.currentConfig.chkExcludeAttach;
                chkExcludeAttach.Enabled = false;
                chkIncludeSubfolders.Checked = PSTStationConfiguration.currentConfig.chkIncludeSubfolders;
                chkIncludeSubfolders.Enabled = false;
                // With no flagged ancestor, there is nothing to inherit.
                chkAlowBackupPST.Enabled = false;
                chkResetBackupPST.Enabled = true;

                // Store default last date
                lblLastBackupDate.Text = "Unknown";

                // Default BCB Size
                lblBackupFileSize.Text = "Unknown";

                // Hide message "This folder will be backed-up within another PST"
                groupBox2.Visible = false;
            }
            #endregion

            AOMTrace.TRACE_EXIT();
        }
        #endregion
        #region Analyze usability
        /// <summary>
        /// Validate datas
        /// </summary>
        /// <remarks></remarks>
        void cmdOK_Click(object sender, System.EventArgs e)
        {
            // Outcome of the ancestor walk: the nearest ancestor is backed up.
            bool bProp = false;
            // Outcome of the ancestor walk: the nearest flagged ancestor is marked "do not back
            // up".
            bool bParent = false;
            // Outcome of the ancestor walk: the walk reached the store root without finding a
            // flag.
            bool bParentProp = false;
            AOMTrace.TRACE_ENTER();

            // --------- IF BACKUP CHECKED -------- // 
            if (rdoBackup.Checked)
            {
                // Clears the previous error so that only the errors of this attempt are shown.
                errorProvider.SetError(txtPstFile, "");
                // The two messages can be combined. For example, when both checks fail the text is
                // "The file is not a PST. The folder does not exist. ".
                string err_ExtPst = "The file is not a PST. ";
                string err_DirPst = "The folder does not exist. ";
                string err = "";
                // Reset on every OK click. Otherwise a failure from an earlier click would block a
                // later valid one.
                _OKContinue = true;
                try
                {
                    // In the locked inherited layout rdoBackup is also checked, so the ancestor's
                    // path shown there is validated too, although nothing is written afterwards.
                    if (txtPstFile.Text != "")
                    {
                        // The extension check is exact: ".pst" and ".PST" pass, while a mixed case
                        // such as ".Pst" fails.
                        if (Path.GetExtension(txtPstFile.Text) != ".pst" && Path.GetExtension(txtPstFile.Text) != ".PST")
                        {
                            _OKContinue = false;
                            err += err_ExtPst;
                        }
                        // Only the directory must exist; the PST file itself may be new.
                        if (!Directory.Exists(Path.GetDirectoryName(txtPstFile.Text)))
                        {
                            _OKContinue = false;
                            err += err_DirPst;
                        }
                    }
                    else
                    {
                        // An empty path blocks closing without any error text.
                        _OKContinue = false;
                    }
                }
                catch (Exception ex)
                {
                    // Path.GetExtension and Path.GetDirectoryName throw on invalid path
                    // characters. That case ends here with a single combined message.
                    err = "The directory does not exist or the destination file is not a PST.";
                    _OKContinue = false;
                    AOMTrace.TRACE(ex.Message);
                }
                // An empty err clears the icon, so a valid path removes an earlier warning.
                errorProvider.SetError(txtPstFile, err);
                // Returning before any write leaves _OKContinue false, so BMFOptions_Closing
                // cancels the close that the OK button's DialogResult triggers.
                if (!_OKContinue)
                {
                    AOMTrace.TRACE_EXIT();
                    return;
                }
            }

            // --------- UPDATE PROPERTIES -------- // 
            if (_rootFolder != null && _currentFolder != null)
            {
                #region Store options
                AOMTrace.TRACE("Store options");
                // "Do not back up" has three outcomes, picked by the first flagged ancestor, if
                // any, that the walk below finds above the folder.
                if (rdoNotBackup.Checked)
                {
                    // False only in the locked inherited layout (both radios disabled, inherit box
                    // enabled). The folder then keeps no settings of its own and nothing is
                    // written.
                    if (rdoBackup.Enabled || rdoNotBackup.Enabled || !chkAlowBackupPST.Enabled)
                    {
                        Outlook.MAPIFolder folder = null;
                        Outlook.MAPIFolder folderParent = null;

                        Outlook.NameSpace ns = null;

                        AOMTrace.TRACE("Construct Namespace object");


                        object[] parameters = { "MAPI" };

                        // Same late-bound namespace lookup as in Load.
                        ns = (Outlook.NameSpace)application.GetType().InvokeMember("GetNamespace", System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, application, parameters);

                        #region Recuperer l'entryID et storeID du dossier actuel
                        AOMTrace.TRACE("Retrieve StoreID and EntryID of the current folder");
                        // The IDs are read fresh from the folder object, not from the fields set
                        // in Load.
                        StringBuilder storeID = new StringBuilder((string)(_currentFolder.GetType().InvokeMember("StoreID", System.Reflection.BindingFlags.GetProperty, null, _currentFolder, null)));

                        StringBuilder folderEID = new StringBuilder((string)(_currentFolder.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty, null, _currentFolder, null)));
                        AOMTrace.TRACE("StoreID: " + storeID);
                        AOMTrace.TRACE("EntryID: " + folderEID);

                        // The folder is added to the list before the walk. The branches below then
                        // either keep it as an explicit exclusion or delete it again.
                        if (Connect.AddFolderToBackupToList(folderEID, _rootFolderEID, _storeEntryID, AOMTrace))
                        {
                            AOMTrace.TRACE("Folder is added");
                        }
                        #endregion
                        #region Trouve l'EntryID & StoreID du dossier actif
                        try
                        {
                            AOMTrace.TRACE("Get the folder from ID= " + folderEID.ToString());
                            // Starts at the current folder. On the first pass only its root test
                            // runs, so choosing "do not back up" on the root itself takes the
                            // bParentProp path.
                            folder = ns.GetFolderFromID(folderEID.ToString(), null);
                            AOMTrace.TRACE("The current Folder is :" + folder.Name);
                            // Same upward walk as in Load, but it records which kind of ancestor
                            // is found first instead of copying its properties.
                            while ((folder != null && folder.Name != "Mapi"))
                            {
                                // A null parent ends the walk with all three flags false. Nothing
                                // below then runs, and the list entry added above stays.
                                if (folder.Parent == null)
                                {
                                    AOMTrace.TRACE("Parent folder is null");
                                    break;
                                }

                                if (folder.StoreID.ToString() == storeID.ToString() && folder.EntryID.ToString() == _rootFolderEID.ToString())
                                {
                                    AOMTrace.TRACE("we are at the PST");
                                    // The walk reached the root without meeting a flagged
                                    // ancestor, so no ancestor's backup can include this folder.
                                    bParentProp = true;
                                    break;

                                }
                                // From here the parent level is read. A cast or COM failure ends
                                // in the catch with no flag set.
                                folderParent = (Outlook.MAPIFolder)folder.Parent;
                                StringBuilder parentStoreID = new StringBuilder(folderParent.StoreID.ToString());
                                StringBuilder parentEntryID = new StringBuilder(folderParent.EntryID.ToString());

                                // This lookup only resolves the parent's name; if it fails, it
                                // throws into the catch.
                                string currentFol = ns.GetFolderFromID(folderParent.EntryID.ToString(), folderParent.StoreID.ToString()).Name;


                                AOMTrace.TRACE("Read all properties");
                                // Reads the parent through FolderProperties, the same reader Load
                                // uses.
                                FolderProperties parentProps = FolderProperties.ReadPropertiesFromFolder(AOMTrace, parentEntryID, parentStoreID);
                                // "Do not back up" is tested before the backup flag, because a
                                // folder marked "do not back up" also has PR_BACKUPMYFOLDER set.
                                if (parentProps.bDoNotBackup == true)
                                {
                                    AOMTrace.TRACE("The PR_BACKUPMYFOLDER_NOBACKUP  property is set");
                                    bParent = true;
                                    break;
                                }
                                else if (parentProps.bBackupMyFolder)
                                {
                                    AOMTrace.TRACE("The PR_BACKUPMYFOLDER property is set");
                                    bProp = true;
                                    break;
                                }
                                AOMTrace.TRACE("Set currentFol to ParentcurrentFol");
                                // Moves up one level. When no flagged ancestor was met, the root
                                // test on the next pass sets bParentProp.
                                folder = folderParent;
                            }
                            // These lookups also throw when an ID no longer resolves, which skips
                            // every write below and lands in the catch.
                            string rootFol = ns.GetFolderFromID(_rootFolderEID.ToString(), _storeEntryID.ToString()).Name;
                            string CF_CurrentFol = ns.GetFolderFromID(folderEID.ToString(), storeID.ToString()).Name;



                            // A backed-up ancestor would include this folder, so the folder is
                            // written as flagged and "do not back up" to exclude it explicitly.
                            if (bProp == true)
                            {
                                StringBuilder txtPst1 = new StringBuilder(txtPstFile.Text);
                                // Arguments in order: flagged, no attachment exclusion, no add
                                // info, no subfolders, no PST path, "do not back up" set.
                                if (WritePropertiesToFolder(storeID, folderEID, _storeEntryID, _rootFolderEID, true, false, false, false, null, true))
                                {
                                    AOMTrace.TRACE("All mapi properties have been added of this folder only 'backup' propertie");
                                }
                                // The flags are local, so these resets only keep the later ifs
                                // from running on the same click. Each flag is set just before a
                                // break, so the walk sets at most one of the three.
                                bProp = false;
                            }
                            // An ancestor already excludes this folder, so an entry of its own in
                            // the list is redundant and is removed.
                            if (bParent == true)
                            {
                                // Only the list entry is removed; this path does not touch the
                                // folder's properties.
                                if (Connect.DeleteFolderToBackupFromList(folderEID, _rootFolderEID, storeID, AOMTrace))
                                {
                                    AOMTrace.TRACE("Folder is deleted to the list of the folders's backuped");
                                }

                                bParent = false;
                            }

                            // Nothing above the folder is backed up, so "do not back up" just
                            // means having no settings: the list entry and the properties are both
                            // removed.
                            if (bParentProp == true)
                            {
                                if (Connect.DeleteFolderToBackupFromList(folderEID, _rootFolderEID, storeID, AOMTrace))
                                {
                                    AOMTrace.TRACE("Folder is deleted to the list of the folders's backuped");
                                }
                                // Uses the same all-false arguments and null path that
                                // NoInHerit_Click and ListFolders use to remove a folder's
                                // settings.
                                if (WritePropertiesToFolder(storeID, folderEID, _storeEntryID, _rootFolderEID, false, false, false, false, null, false))
                                {
                                    AOMTrace.TRACE("All mapi properties have been Removed of this folder");
                                }
                                else
                                {
                                    AOMTrace.TRACE("Error :The Properties of each backuped folder are not deleted");
                                }

                                // Runs after the removal, so it sees whether any folder under the
                                // root is still marked.
                                int EIDlen1 = GetLengthFolderEID(PR_MYFOLDER_ENTRYIDS, _storeEntryID, _rootFolderEID);
                                AOMTrace.TRACE("Get Length of the EntryPropertiesID : " + EIDlen1.ToString());


                                // If no properties of backup is set to the current folder or its subfolders --> remove the folder from job configuration
                                if (EIDlen1 < 1 && Connect.newJob != null)
                                {
                                    
                                    // Both the in-memory job and its stored PST sources are
                                    // cleared, keyed by the job's ID. Without a current job
                                    // nothing is cleared.
                                    Connect.newJob.ClearPSTSource();
                                    JobPSTSource.DeletePSTSourcesWithJobIDFromDB(AOMTrace, Connect.newJob.JobID);
                                }
                            }
                        }
                        catch (Exception e1)
                        {
                            // Any write done before the exception stays in place. The dialog still
                            // closes, because this path leaves _OKContinue unchanged.
                            AOMTrace.TRACE("Exception :" + e1.ToString());
                        }
                        #endregion
                    }
                }
                else if (rdoBackup.Checked)
                {
                    // Check if backup is enabled or has been set to disabled
                    if (rdoBackup.Enabled || rdoNotBackup.Enabled || !chkAlowBackupPST.Enabled)
                    {
                        // Reached unless the dialog is in the locked inherited layout, where the
                        // ancestor's values shown are not copied onto this folder.
                        AOMTrace.TRACE("Set to backup this folder");
                        #region Recuperer l'entryID et storeID du dossier actuel
                        AOMTrace.TRACE("Retrieve StoreID and EntryID of the current folder");
                        StringBuilder storeID = new StringBuilder((string)(_currentFolder.GetType().InvokeMember("StoreID", System.Reflection.BindingFlags.GetProperty, null, _currentFolder, null)));

                        StringBuilder folderEID = new StringBuilder((string)(_currentFolder.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty, null, _currentFolder, null)));
                        AOMTrace.TRACE("StoreID: " + storeID);
                        AOMTrace.TRACE("EntryID: " + folderEID);

                        // As in the other branch, the folder is added to the list before its
                        // properties are written.
                        if (Connect.AddFolderToBackupToList(folderEID, _rootFolderEID, _storeEntryID, AOMTrace))
                        {
                            AOMTrace.TRACE("Folder is added");
                        }
                        #endregion
                        #region Setting mapiproperties
                        // The traces below only log the values the write will carry; nothing is
                        // written until WritePropertiesToFolder runs.
                        AOMTrace.TRACE("Set PR_PSTPLUGIN property to root folder");

                        
                        AOMTrace.TRACE("Set PR_BACKUPMYFOLDER property");

                        if (chkExcludeAttach.Checked == true)
                            AOMTrace.TRACE("Set PR_BACKUPMYFOLDER_EXCLUDEATT property");
                        else
                            AOMTrace.TRACE("Not set PR_BACKUPMYFOLDER_EXCLUDEATT property");

                        // The add-info value traced here comes from the global configuration, as
                        // in the write below.
                        if (PSTStationConfiguration.currentConfig.chkWriteStatusInPSTs == true)
                            AOMTrace.TRACE("Set PR_BACKUPMYFOLDER_ADDINFO property");
                        else
                            AOMTrace.TRACE("Not set PR_BACKUPMYFOLDER_ADDINFO property");

                        if (chkIncludeSubfolders.Checked == true)
                            AOMTrace.TRACE("Set PR_BACKUPMYFOLDER_INCLUDESUB property");
                        else
                            AOMTrace.TRACE("Not set PR_BACKUPMYFOLDER_INCLUDESUB property");

                        if (rdoNotBackup.Checked == true)
                            AOMTrace.TRACE("Set PR_BACKUPMYFOLDER_NOBACKUP property");
                        else
                            AOMTrace.TRACE("Not set PR_BACKUPMYFOLDER_NOBACKUP property");

                        if (txtPstFile.Text != null)
                            AOMTrace.TRACE("Set PR_BACKUPMYFOLDER_PSTFILE property");
                        else
                            AOMTrace.TRACE("Not set PR_BACKUPMYFOLDER_PSTFILE property");

                        AOMTrace.TRACE("Write properties");

                        AOMTrace.TRACE("Construct Namespace object");


                        Outlook.NameSpace ns = null;

                        object[] parameters = { "MAPI" };

                        // Here the namespace serves only the name lookup that follows.
                        ns = (Outlook.NameSpace)application.GetType().InvokeMember("GetNamespace", System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, application, parameters);


                        // This lookup runs outside any try, so an ID that no longer resolves
                        // throws out of the handler before the write below.
                        string CF_CurrentFol =  ns.GetFolderFromID(folderEID.ToString(), storeID.ToString()).Name;

                        // The path text, validated above, is copied into a builder, and the
                        // wrapper converts it to an ANSI buffer.
                        StringBuilder txtPst = new StringBuilder(txtPstFile.Text);
                        // Writes the full settings. "Add info" comes from the global
                        // configuration, not from this dialog, and the last bool false clears any
                        // earlier "do not back up" mark.
                        WritePropertiesToFolder(storeID, folderEID, _storeEntryID, _rootFolderEID, true, chkExcludeAttach.Checked, PSTStationConfiguration.currentConfig.chkWriteStatusInPSTs, chkIncludeSubfolders.Checked, txtPst, false);

                        // Folder-level job options are set up only when the global configuration
                        // does not back up whole PST files.
                        if (!PSTStationConfiguration.currentConfig.bFullPstBackup)
                            Connect.FolderLevelBackupOption(AOMTrace, _storeEntryID, _rootFolderEID, folderEID);    
                        #endregion
                    }
                }
                // Runs after either branch, including when nothing was written, so the service
                // re-reads the settings.
                Connect.WakeUpBMFService(AOMTrace);
                #endregion
            }
            else
            {
                // With either folder missing nothing is written and the service is not woken, and
                // the dialog still closes.
                AOMTrace.TRACE("Root folder or Current folder is not initialized.");
            }

            AOMTrace.TRACE_EXIT();
        }

        /// <summary>
        /// Formats a byte count with 1024-based units and two decimals. For example, 1536 gives
        /// "1.5 KB", 5242880 gives "5 MB", and -1 gives "Unknown". Zero and other negatives give "0
        /// byte".
        /// </summary>
        private string FormatSize(double lSize)
        {
            string StrSize = "";
            // Sizes between 0 and 1 also land here, so 0.5 gives "0.5 bytes".
            if (lSize > 0)
            {
                // The boundaries are powers of 1024: 1048576 is 1024² and 1073741824 is 1024³, and
                // every size from there up stays in GB. For example, 1500 bytes gives 1500 / 1024
                // = 1.4648..., rounded to "1.46 KB".
                if (lSize < 1024)
                    StrSize = Math.Round(lSize, 2) + " bytes";
                else if (lSize >= 1024 && lSize < 1048576)
                    StrSize = Math.Round(lSize / 1024, 2) + " KB";
                else if (lSize >= 1048576 && lSize < 1073741824)
                    StrSize = Math.Round(lSize / 1048576, 2) + " MB";
                else
                    StrSize = Math.Round(lSize / 1073741824, 2) + " GB";
            }
            else if (lSize == -1)
                StrSize = "Unknown";
            else
                StrSize = "0 byte";
            
            // The number is joined to the unit in the current culture's format, so the decimal
            // separator may be a comma.
            return StrSize;
        }
        #endregion
        #region Analyze usability
        /// <summary>
        /// Show the dialog box for a destination file
        /// </summary>
        /// <remarks></remarks>
        void btnBrowsePstFile_Click(object sender, System.EventArgs e)
        {
            // Capacity 255. Every step below runs on whatever LoadString copies into this buffer.
            StringBuilder FilterTxt = new StringBuilder(255);
            // If no string is loaded, the buffer stays empty. The Length - 1 index below then
            // throws, and the catch keeps the filter set in InitializeComponent.
            LoadString(GetModuleHandle("MAPIR.DLL"), 3099, FilterTxt, FilterTxt.Capacity + 1);
            // 1.1 TRANSFORME LES SEPARATEURS '|'
            try
            {
                // The resource stores the filter with \x1 between parts. SaveFileDialog.Filter
                // needs '|' as the separator.
                FilterTxt = FilterTxt.Replace('\x1', '|');

                // 1.2 SUPPRIME L'EXTENTION EN TROP
                while (FilterTxt.ToString(FilterTxt.Length - 1, 1).Equals("|"))
                    FilterTxt = FilterTxt.Remove(FilterTxt.Length - 1, 1);
                // The loop strips every trailing bar first; for example, a buffer ending in
                // "|*.pst||" is cut to end in "|*.pst".
                saveFileDialog1.Filter = FilterTxt.ToString();
            }
            catch (Exception ex)
            {
                AOMTrace.TRACE("Error: " + ex);
            }

            // The Tag tells this handler which text box the browse button serves. Only
            // BROWSE_PSTFILE is handled.
            if ((string)((Button)sender).Tag == "BROWSE_PSTFILE")
                saveFileDialog1.FileName = txtPstFile.Text;

            // Passing this form as owner keeps the save dialog above it while the save dialog is
            // open.
            if (saveFileDialog1.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
            {
                // Only a confirmed choice changes txtPstFile; cancelling the save dialog keeps the
                // old path.
                if ((string)((Button)sender).Tag == "BROWSE_PSTFILE")
                {
                    txtPstFile.Text = "";
                    txtPstFile.Text = saveFileDialog1.FileName;
                    // Puts the caret at the end, so the file name stays visible in a narrow box.
                    txtPstFile.SelectionStart = txtPstFile.Text.Length;
                }
            }
        }

        /// <summary>
        /// Change InHerit property
        /// </summary>
        /// <remarks></remarks>
        void NoInHerit_Click(object sender, System.EventArgs e)
        {
            AOMTrace.TRACE_ENTER();

            // 1 - Retrieve current EntryID, StoreID
            AOMTrace.TRACE("Retrieve StoreID and EntryID of the current folder");
            // The IDs are read from the live folder object, as in cmdOK_Click.
            StringBuilder storeID = new StringBuilder((string)(_currentFolder.GetType().InvokeMember("StoreID", System.Reflection.BindingFlags.GetProperty, null, _currentFolder, null)));

            StringBuilder folderEID = new StringBuilder((string)(_currentFolder.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty, null, _currentFolder, null)));

            AOMTrace.TRACE("StoreID: " + storeID);
            AOMTrace.TRACE("EntryID: " + folderEID);

            // Unchecked now: the user asks for the folder's own settings, starting from "do not
            // back up" with global defaults.
            if (!chkAlowBackupPST.Checked)
            {
                // The click has already flipped Checked, so the message shown matches the new
                // state.
                DialogResult res = BackupMessage.Show(message_confirm_no_inherit, MessageBoxButtons.YesNo);


                if (res == System.Windows.Forms.DialogResult.Yes)
                {
                    AOMTrace.TRACE("The PR_BACKUPMYFOLDER property is not set and no heritance... set default settings");
                    // Choosing Yes here only changes the controls. Nothing is written until OK,
                    // and Cancel leaves the folder inheriting.
                    rdoBackup.Enabled = true;
                    rdoNotBackup.Enabled = true;
                    rdoNotBackup.Checked = true;
                    txtPstFile.Enabled = false;
                    txtPstFile.Text = PSTStationConfiguration.currentConfig.txtBackupPstFile;
                    btnBrowsePstFile1.Enabled = false;
                    chkExcludeAttach.Checked = PSTStationConfiguration.currentConfig.chkExcludeAttach;
                    chkExcludeAttach.Enabled = false;
                    chkIncludeSubfolders.Checked = PSTStationConfiguration.currentConfig.chkIncludeSubfolders;
                    chkIncludeSubfolders.Enabled = false;

                    // The inherit box stays available only when a flagged ancestor exists, so the
                    // user can switch back to it.
                    if (IfParentExist(folderEID, storeID))
                        chkAlowBackupPST.Enabled = true;
                    else
                        chkAlowBackupPST.Enabled = false;

                    // In this state the subfolder reset is always offered.
                    chkResetBackupPST.Enabled = true;

                    // Store default last date
                    lblLastBackupDate.Text = "Unknown";

                    // Default BCB Size
                    lblBackupFileSize.Text = "Unknown";

                }
                else
                {
                    // When the user declines, the box is checked again, so the dialog stays in
                    // inherited mode.
                    chkAlowBackupPST.Checked = true;
                }

            }
            else
            {
                DialogResult res = BackupMessage.Show(message_confirm_inherit, MessageBoxButtons.YesNo);

                if (res == System.Windows.Forms.DialogResult.Yes)
                {
                    // Checked now: the user asks to inherit. The folder's own properties and list
                    // entry are deleted right away, before OK is pressed.
                    chkAlowBackupPST.Checked = true;

                    // 2 - delete properties
                    if (Connect.DeleteFolderToBackupFromList(folderEID, _rootFolderEID, storeID, AOMTrace))
                    {
                        AOMTrace.TRACE("Folder is deleted to the list of the folders's backuped");
                    }
                    // The removal happens here, before OK, and Cancel does not restore the removed
                    // settings.
                    if (WritePropertiesToFolder(storeID, folderEID, _storeEntryID, _rootFolderEID, false, false, false, false, null, false))
                    {
                        AOMTrace.TRACE("All mapi properties have been Removed of this folder");
                    }
                    else
                    {
                        AOMTrace.TRACE("Error: The Properties of each backuped folder are not deleted");
                    }

                    // 3 - Reload AOM properties
                    #region Trouve les propriétés AOM du parent
                    // Trouve les propriétés AOM du parent

                    Outlook.MAPIFolder folder = null;
                    Outlook.MAPIFolder folderParent = null;

                    Outlook.NameSpace ns = null;

                    AOMTrace.TRACE("Construct Namespace object");


                    object[] parameters = { "MAPI" };

                    ns = (Outlook.NameSpace)application.GetType().InvokeMember("GetNamespace", System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, application, parameters);
                    #region Trouve l'EntryID & StoreID du dossier actif
                    // Trouve l'EntryID & StoreID du dossier actif
                    try
                    {
                        AOMTrace.TRACE("Get the folder from ID= " + folderEID.ToString());
                        // Same start as in Load: the current folder, looked up with a null store
                        // ID.
                        folder = ns.GetFolderFromID(folderEID.ToString(), null);
                        string currentFol = ns.GetFolderFromID(folderEID.ToString(), storeID.ToString()).Name;

                        AOMTrace.TRACE("The current Folder is :" + currentFol.ToString());
                        // Same ancestor search as in Load. It reloads _folderProperties from the
                        // nearest flagged ancestor after the folder's own properties have been
                        // removed.
                        while ((folder != null && folder.Name != "Mapi"))
                        {
                            // Same three stops as in Load's walk: a null parent, the unflagged
                            // root, or a folder named "Mapi".
                            if (folder.Parent == null)
                            {
                                AOMTrace.TRACE("Parent folder is null");
                                break;
                            }

                            if (folder.StoreID.ToString() == _storeEntryID.ToString() && folder.EntryID.ToString() == _rootFolderEID.ToString())
                            {
                                StringBuilder rootStoreID = new StringBuilder(folder.StoreID);
                                StringBuilder rootEntryID = new StringBuilder(folder.EntryID);
                                FolderProperties rootProps = FolderProperties.ReadPropertiesFromFolder(AOMTrace, rootEntryID, rootStoreID);
                                if (!rootProps.bBackupMyFolder)
                                {
                                    AOMTrace.TRACE("we are at the PST");
                                    AOMTrace.TRACE("The folder don't have a parent ");
                                    _folderProperties = rootProps;
                                    break;
                                }
                            }

                            folderParent = (Outlook.MAPIFolder)folder.Parent;
                            StringBuilder parentStoreID = new StringBuilder(folderParent.StoreID);
                            StringBuilder parentEntryID = new StringBuilder(folderParent.EntryID);

                            string currentFolder = ns.GetFolderFromID(folderParent.EntryID.ToString(), folderParent.StoreID.ToString()).Name;
                            AOMTrace.TRACE("The parent folder is :" + currentFolder.ToString());
                            AOMTrace.TRACE("Read all properties");
                            // The first ancestor with its flag set replaces _folderProperties. If
                            // the walk ends without assigning it, _folderProperties keeps the
                            // values loaded earlier, and the layout below is chosen from those.
                            FolderProperties parentProps = FolderProperties.ReadPropertiesFromFolder(AOMTrace, parentEntryID, parentStoreID);
                            if (parentProps.bBackupMyFolder)
                            {
                                _folderProperties = parentProps;
                                _folderProperties.bInheritFromParent = true;
                                break;
                            }
                            else
                                AOMTrace.TRACE("The PR_BACKUPMYFOLDER property is not set");

                            AOMTrace.TRACE("Set currentFol to ParentcurrentFol");
                            folder = folderParent;
                        }
                    }
                    catch (Exception e1)
                    {
                        // A failure leaves _folderProperties as it was before the walk.
                        AOMTrace.TRACE("Exception :" + e1.ToString());
                    }
                    #endregion
                    #endregion


                    // 4 - Fill dialog box
                    #region For folder not backup
                    if (_folderProperties.bBackupMyFolder == true && _folderProperties.bDoNotBackup == false)
                    {
                        // Backed-up settings: either borrowed from an ancestor or, if the walk
                        // assigned nothing, the values held before the walk.
                        AOMTrace.TRACE("Read all properties:");

                        #region Update dialog box properties

                        // In this branch the first line checks rdoBackup and the second leaves
                        // rdoNotBackup unchecked.
                        rdoBackup.Checked = _folderProperties.bBackupMyFolder;
                        rdoNotBackup.Checked = _folderProperties.bDoNotBackup;

                        if (rdoNotBackup.Checked)
                        {

                            chkIncludeSubfolders.Enabled = false;
                            chkExcludeAttach.Enabled = false;
                            txtPstFile.Enabled = false;
                            btnBrowsePstFile1.Enabled = false;
                        }

                        else
                        {

                            // The PST fields are enabled here; the include-subfolders block below
                            // can lock them again.
                            chkIncludeSubfolders.Enabled = true;
                            chkExcludeAttach.Enabled = true;
                            txtPstFile.Enabled = true;
                            btnBrowsePstFile1.Enabled = true;
                        }

                        // Store settings for exclude attachments and for the PST path
                        if (_folderProperties.sPstFile.Length > 0)
                        {
                            AOMTrace.TRACE("The PR_BACKUPMYFOLDER_PSTFILE property is set");
                            txtPstFile.Text = _folderProperties.sPstFile.ToString();

                            chkExcludeAttach.Checked = _folderProperties.bExcludeAttachments;
                            AOMTrace.TRACE("Exclude :" + _folderProperties.bExcludeAttachments);

                        }
                        else
                        {
                            AOMTrace.TRACE("The PR_BACKUPMYFOLDER_PSTFILE property is not set");
                            // Without a stored path, the global defaults fill the fields. The
                            // subfolder box set here may change again below.
                            txtPstFile.Text = PSTStationConfiguration.currentConfig.txtBackupPstFile;

                            chkIncludeSubfolders.Checked = PSTStationConfiguration.currentConfig.chkIncludeSubfolders;
                            chkExcludeAttach.Checked = PSTStationConfiguration.currentConfig.chkExcludeAttach;
                            AOMTrace.TRACE("Exclude :" + _folderProperties.bExcludeAttachments);
                        }

                        // Store settings for inherit parent and include subfolders
                        if (IfParentExist(_folderProperties.folderEID, _folderProperties.storeEID))
                        {
                            // Another flagged folder exists higher up, so inheriting stays
                            // possible and the reset is withdrawn.
                            chkAlowBackupPST.Enabled = true;
                            chkResetBackupPST.Enabled = false;
                        }
                        else
                        {
                            chkAlowBackupPST.Enabled = false;
                            chkResetBackupPST.Enabled = true;
                        }

                        // With subfolders included, a found ancestor actually covers this folder,
                        // so the controls lock into the inherited layout.
                        if (_folderProperties.bIncludeSubfolders)
                        {
                            // The stored include-subfolders value replaces any default set above.
                            chkIncludeSubfolders.Checked = _folderProperties.bIncludeSubfolders;
                            if (_folderProperties.bInheritFromParent)
                            {
                                // Same locked layout as Load's inherited branch: only the inherit
                                // box can be used.
                                chkIncludeSubfolders.Enabled = false;
                                chkAlowBackupPST.Checked = true;
                                chkAlowBackupPST.Enabled = true;
                                rdoBackup.Enabled = false;
                                rdoNotBackup.Enabled = false;
                                txtPstFile.Enabled = false;
                                btnBrowsePstFile1.Enabled = false;
                                chkExcludeAttach.Enabled = false;
                            }
                            else
                            {
                                chkResetBackupPST.Enabled = true;
                            }
                        }
                        else if (_folderProperties.bInheritFromParent)
                        {
                            // The ancestor backs up without subfolders, so it does not cover this
                            // folder. As in Load, the inherit box is cleared and the folder is
                            // shown as not backed up, with global defaults.
                            chkIncludeSubfolders.Checked = false;
                            chkIncludeSubfolders.Enabled = false;
                            chkAlowBackupPST.Checked = false;
                            chkAlowBackupPST.Enabled = true;

                            rdoBackup.Checked = false;
                            rdoNotBackup.Checked = true;
                            rdoBackup.Enabled = true;
                            rdoNotBackup.Enabled = true;
                            

                            chkExcludeAttach.Checked = PSTStationConfiguration.currentConfig.chkExcludeAttach;
                            chkExcludeAttach.Enabled = false;
                            chkIncludeSubfolders.Checked = PSTStationConfiguration.currentConfig.chkIncludeSubfolders;
                            chkIncludeSubfolders.Enabled = false;
                            txtPstFile.Text = PSTStationConfiguration.currentConfig.txtBackupPstFile;
                            txtPstFile.Enabled = false;
                            btnBrowsePstFile1.Enabled = false;
                        }

                        // Store last date
                        AOMTrace.TRACE("Read LastDate property");
                        if (_folderProperties.sLastDate.Length > 0)
                        {
                            AOMTrace.TRACE("The PR_BACKUPMYFOLDER_LASTDATE property is present");
                            try
                            {
                                AOMTrace.TRACE("Data: " + _folderProperties.sLastDate);
                                DateTime DT1;
                                // The stored date is the current culture's short date and short
                                // time (FolderProperties); text that does not parse, such as
                                // "Unknown", makes this throw and the label shows "Unknown".
                                DT1 = DateTime.Parse(_folderProperties.sLastDate);
                                // 'g' is the short date with short time of the current culture.
                                lblLastBackupDate.Text = DT1.GetDateTimeFormats('g')[0];
                                G_LastBackupDate = lblLastBackupDate.Text;
                                AOMTrace.TRACE("LastDate: " + lblLastBackupDate.Text);
                            }
                            catch (Exception)
                            {
                                lblLastBackupDate.Text = "Unknown";
                                G_LastBackupDate = lblLastBackupDate.Text;
                            }

                        }
                        else
                        {
                            AOMTrace.TRACE("The PR_BACKUPMYFOLDER_LASTDATE property is not present");
                            lblLastBackupDate.Text = "Unknown";
                            G_LastBackupDate = lblLastBackupDate.Text;
                        }

                        // Backup File Size
                        try
                        {
                            if (_folderProperties.lFolderSize >= 0)
                            {
                                AOMTrace.TRACE("Data: " + _folderProperties.lFolderSize);
                                lblBackupFileSize.Text = this.FormatSize(_folderProperties.lFolderSize);
                                G_BackupFileSize = lblBackupFileSize.Text;
                                AOMTrace.TRACE("FolderSize: " + lblBackupFileSize.Text);


                            }
                            else
                            {
                                AOMTrace.TRACE("The PR_BACKUPMYFOLDER_FOLDERSIZE property is not present");
                                lblBackupFileSize.Text = "Unknown";
                                G_BackupFileSize = lblBackupFileSize.Text;
                            }
                        }
                        catch
                        {
                            AOMTrace.TRACE("The PR_BACKUPMYFOLDER_FOLDERSIZE property is 0");
                            lblBackupFileSize.Text = "Unknown";
                            G_BackupFileSize = lblBackupFileSize.Text;
                        }
                        #endregion

                    }
                    #endregion
                    #region For folder backup
                    else if (_folderProperties.bBackupMyFolder == true && _folderProperties.bDoNotBackup == true)
                    {
                        AOMTrace.TRACE("Read all properties:");
                        #region Update dialog box properties
                        // Both values are true here. Setting rdoNotBackup last leaves it checked,
                        // since radios in the same group box uncheck each other.
                        rdoBackup.Checked = _folderProperties.bBackupMyFolder;
                        rdoNotBackup.Checked = _folderProperties.bDoNotBackup;
                        // Decides which of the two boxes is offered; the inherited case below may
                        // then lock both.
                        if (IfParentExist(_folderProperties.folderEID, _folderProperties.storeEID))
                        {
                            chkAlowBackupPST.Enabled = true;
                            chkResetBackupPST.Enabled = false;
                        }
                        else
                        {
                            chkAlowBackupPST.Enabled = false;
                            chkResetBackupPST.Enabled = true;
                        }


                        // An inherited "do not back up" locks every control except the inherit
                        // box.
                        if (_folderProperties.bInheritFromParent)
                        {
                            chkIncludeSubfolders.Enabled = false;
                            chkExcludeAttach.Enabled = false;
                            txtPstFile.Enabled = false;
                            btnBrowsePstFile1.Enabled = false;
                            chkAlowBackupPST.Checked = true;
                            chkAlowBackupPST.Enabled = true;
                            rdoBackup.Enabled = false;
                            rdoNotBackup.Enabled = false;
                            chkResetBackupPST.Enabled = false;
                        }


                        // A stored path is shown even though the fields are disabled just below.
                        if (_folderProperties.sPstFile.Length > 0)
                        {
                            AOMTrace.TRACE("The PR_BACKUPMYFOLDER_PSTFILE property is set");
                            txtPstFile.Text = _folderProperties.sPstFile.ToString();

                            chkExcludeAttach.Checked = _folderProperties.bExcludeAttachments;
                            chkIncludeSubfolders.Checked = _folderProperties.bIncludeSubfolders;


                        }
                        else
                        {
                            AOMTrace.TRACE("The PR_BACKUPMYFOLDER_PSTFILE property is not set");
                            txtPstFile.Text = PSTStationConfiguration.currentConfig.txtBackupPstFile;
                            chkExcludeAttach.Checked = PSTStationConfiguration.currentConfig.chkExcludeAttach;
                            chkIncludeSubfolders.Checked = PSTStationConfiguration.currentConfig.chkIncludeSubfolders;
                        }
                        // Always true here, since rdoNotBackup was checked above. The fields keep
                        // their values but are locked.
                        if (rdoNotBackup.Checked)
                        {

                            chkIncludeSubfolders.Enabled = false;
                            chkExcludeAttach.Enabled = false;
                            txtPstFile.Enabled = false;
                            btnBrowsePstFile1.Enabled = false;
                        }
                        #endregion
                        // Store last date
                        AOMTrace.TRACE("Read LastDate property");
                        // Same date parsing and size formatting as the backed-up branch.
                        if (_folderProperties.sLastDate.Length > 0)
                        {
                            AOMTrace.TRACE("The PR_BACKUPMYFOLDER_LASTDATE property is present");
                            try
                            {
                                AOMTrace.TRACE("Data: " + _folderProperties.sLastDate);
                                DateTime DT1;
                                DT1 = DateTime.Parse(_folderProperties.sLastDate);
                                lblLastBackupDate.Text = DT1.GetDateTimeFormats('g')[0];
                                G_LastBackupDate = lblLastBackupDate.Text;
                                AOMTrace.TRACE("LastDate: " + lblLastBackupDate.Text);
                            }
                            catch (Exception)
                            {
                                lblLastBackupDate.Text = "Unknown";
                                G_LastBackupDate = lblLastBackupDate.Text;
                            }

                        }
                        else
                        {
                            AOMTrace.TRACE("The PR_BACKUPMYFOLDER_LASTDATE property is not present");
                            lblLastBackupDate.Text = "Unknown";
                            G_LastBackupDate = lblLastBackupDate.Text;
                        }

                        // Backup File Size
                        try
                        {
                            if (_folderProperties.lFolderSize >= 0)
                            {
                                AOMTrace.TRACE("Data: " + _folderProperties.lFolderSize);
                                lblBackupFileSize.Text = this.FormatSize(_folderProperties.lFolderSize);
                                G_BackupFileSize = lblBackupFileSize.Text;
                                AOMTrace.TRACE("FolderSize: " + lblBackupFileSize.Text);


                            }
                            else
                            {
                                AOMTrace.TRACE("The PR_BACKUPMYFOLDER_FOLDERSIZE property is not present");
                                lblBackupFileSize.Text = "Unknown";
                                G_BackupFileSize = lblBackupFileSize.Text;
                            }
                        }
                        catch
                        {
                            AOMTrace.TRACE("The PR_BACKUPMYFOLDER_FOLDERSIZE property is 0");
                            lblBackupFileSize.Text = "Unknown";
                            G_BackupFileSize = lblBackupFileSize.Text;
                        }
                    }
                    #endregion
                    #region For parent folder with no backup properties
                    else
                    {
                        AOMTrace.TRACE("The PR_BACKUPMYFOLDER property is not set");

                        // The radios are locked while the PST fields are editable. The radios keep
                        // whatever state they had before this click.
                        rdoBackup.Enabled = false;
                        rdoNotBackup.Enabled = false;
                        chkIncludeSubfolders.Enabled = true;
                        chkExcludeAttach.Enabled = true;
                        txtPstFile.Enabled = true;
                        btnBrowsePstFile1.Enabled = true;

                        // Store settings for inherit parent and include subfolders
                        if (IfParentExist(folderEID, storeID))
                        {
                            chkAlowBackupPST.Enabled = true;
                            chkResetBackupPST.Enabled = false;
                        }
                        else
                        {
                            chkAlowBackupPST.Enabled = false;
                            chkResetBackupPST.Enabled = true;
                        }
                        // Store settings for exclude attachments and for the PST path
                        chkExcludeAttach.Checked = PSTStationConfiguration.currentConfig.chkExcludeAttach;

                        chkIncludeSubfolders.Checked = PSTStationConfiguration.currentConfig.chkIncludeSubfolders;
                        txtPstFile.Text = PSTStationConfiguration.currentConfig.txtBackupPstFile;





                        // Store default last date
                        lblLastBackupDate.Text = "Unknown";

                        // Default BCB Size
                        lblBackupFileSize.Text = "Unknown";
                        AOMTrace.TRACE_EXIT();
                        // Returns early, after the trace exit, and skips the final trace call.
                        return;

                    }
                    #endregion
                }
                else
                {
                    // The user declined to inherit, so the box is cleared again.
                    chkAlowBackupPST.Checked = false;
                }
            }
            AOMTrace.TRACE_EXIT();
        }

        /// <summary>
        /// Exit without save options
        /// </summary>
        /// <remarks></remarks>
        void cmdCancel_Click(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Permet de verifier s'il existe d'autre parents ayant la propriété backup regle a true
        /// </summary>
        /// <param name="parmentryID">parmentryID l'EntryID du parent</param>
        /// <param name="paramstoreID">l'entryID du dossier courant</param>
        /// <remarks></remarks>
        private bool IfParentExist(StringBuilder parmentryID, StringBuilder paramstoreID)
        {
            AOMTrace.TRACE_ENTER();
            // Stays false unless the walk reads a parent, successfully, whose backup digit is set.
            // An exception also leaves it false.
            bool bParentIsAlsoBackup = false;
            #region Code
            // Recherche si le parent ela aussi la propriété BackupMyFolder ayant comme value "true".
            Outlook.MAPIFolder folder = null;
            Outlook.MAPIFolder folderParent = null;

            string strBackup = "";
            string strNoBackup = "";
            string strExcludeAttachments = "";
            Outlook.NameSpace ns = null;

            AOMTrace.TRACE("Construct Namespace object");


            object[] parameters = { "MAPI" };

            ns = (Outlook.NameSpace)application.GetType().InvokeMember("GetNamespace", System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, application, parameters);
            #region Trouve l'EntryID & StoreID du dossier actif
            // Trouve l'EntryID & StoreID du dossier actif
            try
            {
                AOMTrace.TRACE("Get the folder from ID= " + parmentryID.ToString());
                folder = ns.GetFolderFromID(parmentryID.ToString(), null);

                AOMTrace.TRACE("The current Folder is :" + folder.Name);
                // The walk stops at a folder named "Mapi", at a null parent, or on reaching the
                // store root.
                while ((folder != null && folder.Name != "Mapi"))
                {
                    if (folder.Parent == null)
                    {
                        AOMTrace.TRACE("Parent folder is null");
                        break;

                    }

                    // Compared with the store ID passed in, not with _storeEntryID. When the given
                    // folder is the root itself, the walk ends at once and the result is false.
                    if (folder.StoreID.ToString() == paramstoreID.ToString() && folder.EntryID.ToString() == _rootFolderEID.ToString())
                    {
                        AOMTrace.TRACE("we are at the PST");
                        break;
                    }


                    // As in Load, the root is reached as a parent, and its flag is read before the
                    // next pass stops at it.
                    folderParent = (Outlook.MAPIFolder)folder.Parent;
                    // Output buffers for the native read. Flags use 10 bytes, and the text values
                    // (date, size, PST path) use 255.
                    byte[] bBackupMyFolder = new byte[10];
                    byte[] bExcludeAttachments = new byte[10];
                    byte[] bAddInfo = new byte[10];
                    byte[] bLastDate = new byte[255];
                    byte[] bFolderSize = new byte[255];
                    byte[] bIncludeSubFolders = new byte[10];
                    byte[] bPstFiles = new byte[255];
                    byte[] bBackupNoPST = new byte[10];
                    bool bBackup = false;


                    AOMTrace.TRACE("Read all properties");

                    StringBuilder parentStoreID = new StringBuilder(folderParent.StoreID.ToString());


                    StringBuilder parentEntryID = new StringBuilder(folderParent.EntryID.ToString());
                    // The name is resolved only for logging; if the lookup fails, it throws into
                    // the catch.
                    string currentFol = ns.GetFolderFromID(folderParent.EntryID.ToString(), folderParent.StoreID.ToString()).Name;

                    // Reads the parent's properties directly through the native call, not through
                    // FolderProperties. Only the backup flag buffer decides the result.
                    int readcount = ReadPropertiesFromFolder(parentStoreID, parentEntryID, bBackupMyFolder, bExcludeAttachments, bAddInfo, bLastDate, bFolderSize, bIncludeSubFolders, bPstFiles, bBackupNoPST);

                    // The first byte of each flag buffer is read as a character, and only the
                    // digit 1 counts as set.
                    strBackup = "" + (char)bBackupMyFolder[0];
                    strNoBackup = "" + (char)bBackupNoPST[0];
                    strExcludeAttachments = "" + (char)bIncludeSubFolders[0];
                    try
                    {
                        // A non-digit first byte, for example when the property is absent, throws
                        // FormatException and is treated as not set.
                        if (int.Parse(strBackup) == 1)
                        {
                            // For example, a first byte of 0x31 gives "1" and sets the flag, while
                            // 0x32 gives "2", which parses but counts as not set.
                            bBackup = true;
                        }
                        else
                            bBackup = false;
                    }
                    catch (FormatException e)
                    {
                        bBackup = false;
                        AOMTrace.TRACE("Exception " + e.ToString());
                    }

                    AOMTrace.TRACE("Read BackupMyFolder property: " + strBackup);
                    // A nonzero return means this ancestor's properties were not read, so the walk
                    // goes on upward.
                    if (readcount != 0)
                        AOMTrace.TRACE("The PR_BACKUPMYFOLDER property is not set");
                    else if (bBackup == true)
                    {
                        AOMTrace.TRACE("There is a parent !");
                        // The nearest flagged ancestor decides. Only the backup digit is tested,
                        // not the "do not back up" buffer.
                        bParentIsAlsoBackup = true;
                        break;
                    }

                    AOMTrace.TRACE("Set currentFol to ParentcurrentFol");
                    folder = folderParent;
                }
            }
            catch (Exception e)
            {
                // A COM or cast failure ends the walk with the result reached so far.
                AOMTrace.TRACE("Exception :" + e.ToString());
            }
            #endregion
            #endregion
            AOMTrace.TRACE_EXIT();
            return bParentIsAlsoBackup;
        }

        /// <summary>
        /// Switching to "do not back up" disables the PST fields but keeps their values. Reset
        /// stays available for subfolders.
        /// </summary>
        private void rdoNotBackup_Click(object sender, System.EventArgs e)
        {
            AOMTrace.TRACE_ENTER();
            AOMTrace.TRACE("Change to DoNotBackup...");
            rdoBackup.Enabled = true;
            rdoNotBackup.Enabled = true;
            rdoNotBackup.Checked = true;
            txtPstFile.Enabled = false;
            btnBrowsePstFile1.Enabled = false;
            chkExcludeAttach.Enabled = false;
            chkIncludeSubfolders.Enabled = false;
            // Unlike rdoBackup_Click, this enables the reset whatever chkIncludeSubfolders shows.
            chkResetBackupPST.Enabled = true;
            AOMTrace.TRACE_EXIT();
        }

        /// <summary>
        /// Switching to backup re-enables the PST fields. Reset is offered only while subfolders
        /// are included.
        /// </summary>
        private void rdoBackup_Click(object sender, System.EventArgs e)
        {
            AOMTrace.TRACE_ENTER();
            AOMTrace.TRACE("Change to Backup");
            rdoBackup.Enabled = true;
            rdoBackup.Checked = true;
            rdoNotBackup.Enabled = true;
            // The option boxes keep the values they had while locked, for example the global
            // defaults Load put there.
            chkIncludeSubfolders.Enabled = true;
            chkExcludeAttach.Enabled = true;
            txtPstFile.Enabled = true;
            btnBrowsePstFile1.Enabled = true;

            if (chkIncludeSubfolders.Checked)
                chkResetBackupPST.Enabled = true;
            else
                chkResetBackupPST.Enabled = false;

            AOMTrace.TRACE_EXIT();
        }

        /// <summary>
        /// Recursively removes the settings and list entry of every descendant of FolderSource, but
        /// not of FolderSource itself. Folders with an empty name are skipped, together with their
        /// subtrees.
        /// </summary>
        private void ListFolders(Outlook.MAPIFolder FolderSource)
        {

            // Walks depth first: each subfolder is cleared before its own subfolders, and the
            // recursion goes as deep as the tree below FolderSource.
            foreach (Outlook.MAPIFolder folder in FolderSource.Folders)
            {
                if (folder.Name.Length > 0)
                {
                    AOMTrace.TRACE("List folders of folder " + folder.Name);

                    // The first builder gets the subfolder's EntryID and the second its StoreID.
                    StringBuilder storeEIDs = new StringBuilder(folder.EntryID);
                    StringBuilder storeID = new StringBuilder(folder.StoreID);
                    // The list removal is keyed by the root's EntryID and the root folder's
                    // StoreID, the same pair cmdOK_Click passes when it adds a folder.
                    if (Connect.DeleteFolderToBackupFromList(storeEIDs, _rootFolderEID, _storeEntryID, AOMTrace))
                    {
                        AOMTrace.TRACE("Folder: " + folder.Name + "is deleted to the list of the folders's backuped");
                    }
                    // A failed clear is only traced, and the walk goes on into this folder's
                    // subfolders.
                    if (WritePropertiesToFolder(storeID, storeEIDs, _storeEntryID, _rootFolderEID, false, false, false, false, null, false))
                    {
                        AOMTrace.TRACE("All mapi properties have been Removed of the folder :" + folder.Name);
                    }
                    else
                    {
                        AOMTrace.TRACE("Error :The Properties of the folder" + folder.Name + "are not deleted");

                    }
                    ListFolders(folder);
                }
            }



            AOMTrace.TRACE_EXIT("Return parentNode");
            return;
        }

        /// <summary>
        /// Runs at once, before OK, and Cancel does not undo it. After Yes the box stays checked.
        /// </summary>
        private void chkResetBackupPST_Click(object sender, EventArgs e)
        {
            
                // Click arrives after the box has been checked, so a Yes leaves it checked and a
                // No clears it below.
                DialogResult res = BackupMessage.Show(message_confirm_apply, MessageBoxButtons.YesNo);

                if (res == System.Windows.Forms.DialogResult.Yes)
                {
                    AOMTrace.TRACE_ENTER();
                    

                    Outlook.NameSpace ns = null;

                    AOMTrace.TRACE("Construct Namespace object");


                    object[] parameters = { "MAPI" };

                    ns = (Outlook.NameSpace)application.GetType().InvokeMember("GetNamespace", System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, application, parameters);


                    AOMTrace.TRACE("Retrieve StoreID and EntryID of the current folder");
                    StringBuilder storeID = new StringBuilder((string)(_currentFolder.GetType().InvokeMember("StoreID", System.Reflection.BindingFlags.GetProperty, null, _currentFolder, null)));

                    StringBuilder folderEID = new StringBuilder((string)(_currentFolder.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty, null, _currentFolder, null)));

                    AOMTrace.TRACE("StoreID: " + storeID);
                    AOMTrace.TRACE("EntryID: " + folderEID);
                    // The reset starts at the current folder, so its own settings survive while
                    // those of all its subfolders are cleared.
                    Outlook.MAPIFolder root = ns.GetFolderFromID(folderEID.ToString(), storeID.ToString());
                    string currentFol = root.Name;
                    this.ListFolders(root);
                    
                    // Same job cleanup as in cmdOK_Click: with no backed-up folder left under the
                    // root, the job's PST sources are removed.
                    int EIDlen1 = GetLengthFolderEID(PR_MYFOLDER_ENTRYIDS, _storeEntryID, _rootFolderEID);
                    AOMTrace.TRACE("Get Length of the EntryPropertiesID : " + EIDlen1.ToString());


                    // If no properties of backup is set to the current folder or its subfolders --> remove the folder from job configuration
                    if (EIDlen1 < 1 && Connect.newJob != null)
                    {
                        Connect.newJob.ClearPSTSource();
                        JobPSTSource.DeletePSTSourcesWithJobIDFromDB(AOMTrace, Connect.newJob.JobID);
                    }
                }
                else
                {
                    // Declining undoes the check that the click has just set.
                    chkResetBackupPST.Checked = false;
                    
                }
            
        }
 
        #endregion
        #region Options Click Events

        // Show help file
        private void btnHelp_Click(object sender, EventArgs e)
        {
            // Help.ShowHelp is called only when the file exists. Otherwise the path is shown, so
            // the user can tell where the file was expected.
            if (File.Exists(PSTStationConfiguration.BMFHelpFile))
                Help.ShowHelp(this, PSTStationConfiguration.BMFHelpFile);
            else
                MessageBox.Show("The help file \"" + PSTStationConfiguration.BMFHelpFile +"\" cannot be found.");
        }

        // Show global settings dialog
        private void cmdGlobalSettings_Click(object sender, EventArgs e)
        {
            AOMTrace.TRACE_ENTER();
            // A static flag is raised only while the configuration dialog is modal, and lowered
            // after ShowDialog returns.
            FrmConfig.bfrmGlobalSettings = true;
            FrmConfig frmConfig = new FrmConfig(AOMTrace);
            // ShowDialog blocks until the configuration dialog closes. The controls here are not
            // refilled afterwards, so new global defaults appear only when a handler or the next
            // Load reads them.
            frmConfig.ShowDialog();
            frmConfig.Dispose();
            FrmConfig.bfrmGlobalSettings = false;
            AOMTrace.TRACE_EXIT();

        }


        /// <summary>
        /// Cancels a close that follows a failed OK validation. The flag is reset to true either
        /// way, so a later Cancel or close always succeeds.
        /// </summary>
        void BMFOptions_Closing(Object sender, System.ComponentModel.CancelEventArgs e)
        {
            
            // If all controls are respecting the Data Validation Rules then continue
            if (_OKContinue)
            {
                // Reset global variable
                _OKContinue = true;
            }
            else
            {
                _OKContinue = true;
                // Only this one close is cancelled; the dialog stays open, with any error text
                // still shown next to txtPstFile.
                e.Cancel = true;
            }
        }
        #endregion
        /// <summary>
        /// Resetting subfolder settings makes sense only while subfolders are included.
        /// </summary>
        private void chkIncludeSubfolders_Click(object sender, EventArgs e)
        {
            // Only the reset box's Enabled state changes; its Checked state and any stored setting
            // are left alone.
            if(chkIncludeSubfolders.Checked)
                chkResetBackupPST.Enabled = true;
            else
                chkResetBackupPST.Enabled = false;
        }
    }
}
