/*
 * Carries out a backup job through a MAPI profile created for the run and deleted afterwards.
 * Backup builds the profile with every source PST, logs on and calls BackupPST for each source.
 * BackupPST opens the source, reads what to copy and starts the item count on another thread. For
 * each marked folder it then picks or creates a target PST in GetTarget, rebuilds the folder path
 * there and copies messages with CopyFolder. The session, the stores, the display-name buffer and
 * the refresh event live in instance fields shared by these steps. ReleaseAll undoes all of them
 * and always runs from Backup's finally.
 */
using WeltaLio;
using System.Runtime.InteropServices;
using PSTStationCore;
namespace PSTStationBackup
{
    using System;
    using System.IO;

    /// <summary>
    /// The backup itself: a temporary MAPI profile holds the source PSTs and the backup PSTs; what
    /// the add-in marked in each source (the whole PST, or the folders listed on its root with
    /// their settings) is copied into the backup PSTs, with the logs kept current.
    /// </summary>
    unsafe public partial class PSTBackup
    {
        // MAPI property tags
        private const uint PR_ENTRYID = 0x0FFF0102, PR_DISPLAY_NAME = 0x3001001E, PR_PARENT_ENTRYID = 0x0E090102, PR_MESSAGE_SIZE = 0x0E080003;
        private const uint PR_IPM_SUBTREE_ENTRYID = 0x35E00102, PR_PST_PATH = 0x6700001E, PR_SERVICE_UID = 0x3D0C0102, PR_MESSAGE_ATTACHMENTS = 0x0E13000D;
        // Folder properties written by the add-in (BackupMyFolder Connect.cs)
        private const uint PR_PSTPLUGIN = 0x70010003, PR_BACKUPMYFOLDER = 0x70020003, PR_BACKUPMYFOLDER_EXCLUDEATT = 0x70030003;
        private const uint PR_BACKUPMYFOLDER_ADDINFO = 0x70040003, PR_BACKUPMYFOLDER_LASTDATE = 0x7005001E, PR_BACKUPMYFOLDER_FOLDERSIZE = 0x7006001E;
        private const uint PR_BACKUPMYFOLDER_INCLUDESUB = 0x7008000B, PR_BACKUPMYFOLDER_NOBACKUP = 0x7009000B, PR_BACKUPMYFOLDER_ITEMCOUNT = 0x700A0003;
        private const uint PR_BACKUPMYFOLDER_FOLDERSEID = 0x700B0102, PR_BACKUPMYFOLDER_PSTFILE = 0x700C001E;
        // MAPI flags
        private const uint MAPI_EXTENDED = 0x20, MAPI_NEW_SESSION = 0x2, MAPI_NO_MAIL = 0x8000, MAPI_BEST_ACCESS = 0x10, MDB_WRITE = 0x4;
        /// <summary>
        /// EVENT_MODIFY_STATE is the only right asked for on the refresh event, and it is all that
        /// SetEvent needs.
        /// </summary>
        private const uint OPEN_IF_EXISTS = 0x1, FOLDER_GENERIC = 1, EVENT_MODIFY_STATE = 0x2;
        /// <summary>
        /// This is the service name passed to CreateMsgService for every PST added to the profile.
        /// </summary>
        private const string PST_SERVICE = "MSPST MS";

        public PSTBackup(WeltaLio.FensaVik AOMTraceObject, int typeBackup, [MarshalAs(UnmanagedType.U1)] bool CorporateMode, [MarshalAs(UnmanagedType.U1)] bool DemoMode)
        {
            // The refresh event name is null here, so a PSTBackup built this way never signals
            // one.
            this.Initialize(AOMTraceObject, typeBackup, CorporateMode, DemoMode, null);
        }

        private void Initialize(WeltaLio.FensaVik AOMTraceObject, int typeBackup, bool CorporateMode, bool DemoMode, string refreshEventString)
        {
            this.AOMTrace = AOMTraceObject;
            this._typeBackup = typeBackup;
            this._bCorporate = CorporateMode;
            this._bDemo = DemoMode;
            this._refreshEventString = refreshEventString;
            this._toolbox = new ToolBox(AOMTraceObject);
            this._pstSources = new PSTArray(AOMTraceObject);
            this._pstTargetArray = new PSTArray(AOMTraceObject);
            // These are the demo limits: past 5 folders or 50 messages in one run, CopyFolder
            // throws DemoLimitExceededException.
            this._iMaxDemoFolder = 5;
            this._iMaxDemoItems = 50;
            this._stop = false;
            this._isBackupRunning = false;
        }

        /// <summary>
        /// Asks the running backup to stop: the copy ends with a HaltJobException
        /// </summary>
        public void StopRunningJob(WeltaLio.FensaVik AOMTraceObject)
        {
            AOMTraceObject.TRACE("Stop asked, backup running: " + this._isBackupRunning);
            // This only raises the flag; nothing is interrupted here. The copy loop polls Stop()
            // before each message, so a message in progress is finished first.
            this._stop = true;
        }

        /// <summary>
        /// Copies a folder's PR_ENTRYID into a MAPI buffer (freed with MAPIFreeBuffer)
        /// </summary>
        unsafe private int GetEntryID(IMAPIFolder* folder, _SBinary* entryID)
        {
            _SPropValue* prop = null;
            int hr = Module.HrGetOneProp((IMAPIProp*)folder, PR_ENTRYID, &prop);
            if (hr == 0)
            {
                entryID->cb = prop->Value.bin.cb;
                // The copy is needed because the property buffer is freed just below, and the
                // caller owns entryID->lpb afterwards. On failure entryID is not written.
                Module.MAPIAllocateBuffer(entryID->cb, (void**)&entryID->lpb);
                Buffer.MemoryCopy(prop->Value.bin.lpb, entryID->lpb, entryID->cb, entryID->cb);
                Module.MAPIFreeBuffer(prop);
            }
            return hr;
        }

        /// <summary>
        /// Copies a folder's PR_DISPLAY_NAME into displayName (256 bytes at most)
        /// </summary>
        unsafe private int GetDisplayName(IMAPIFolder* folder, sbyte* displayName)
        {
            _SPropValue* prop = null;
            int hr = Module.HrGetOneProp((IMAPIProp*)folder, PR_DISPLAY_NAME, &prop);
            // The name is left empty when the property cannot be read.
            displayName[0] = 0;
            if (hr == 0)
            {
                // Truncation to 255 bytes lets the terminator fit in 256, so a 300-character name
                // keeps its first 255.
                uint length = Math.Min(Module.strlen(prop->Value.lpszA), 255);
                Buffer.MemoryCopy(prop->Value.lpszA, displayName, 256, length);
                displayName[length] = 0;
                Module.MAPIFreeBuffer(prop);
            }
            return hr;
        }

        /// <summary>
        /// Backs up each PST of pstPaths, but for those logged Halted, into workingDir (below the source's own path when
        /// constructPath is set; an earlier backup is replaced when overwrite is set, else kept
        /// beside the new one). Returns false when a marked folder could not be backed up; each
        /// other failure throws the exception named for it.
        /// </summary>
        public bool Backup(string[] pstPaths, PSTStationCore.LogPSTTreated[] logs, bool overwrite, bool constructPath, string workingDir)
        {
            this.AOMTrace.TRACE_ENTER();
            bool result = true;
            // Logs are stored before the filter below because GetLog reads _pstLogs.
            this._pstLogs = logs;
            // a source the caller already logged Halted (missing or not accessible), or removed (""), is left out
            pstPaths = Array.FindAll(pstPaths, path => { LogPSTTreated log = this.GetLog(path); return path != "" && (log == null || log.Result != JobResult.Halted); });
            // Run state is reset here, so one object can run several backups. A stop asked before
            // this point is dropped.
            this._stop = false;
            this._isBackupRunning = true;
            this._iDemoFolderCount = 0;
            this._iDemoItemsCount = 0;
            this._pstSources = new PSTArray(this.AOMTrace);
            this._pstTargetArray = new PSTArray(this.AOMTrace);
            // A new random name for every run keeps one run's temporary profile apart from
            // another's.
            this._profileName = "PSTStationBackup" + Guid.NewGuid().ToString("N");
            this._iStartTimeSpan = new TimeSpan(DateTime.Now.Ticks);
            try
            {
                // The refresh event is opened by name only when one was given. If it does not
                // exist, the handle stays null and no progress is signaled.
                if (this._refreshEventString != null)
                {
                    IntPtr name = Marshal.StringToHGlobalAnsi(this._refreshEventString);
                    this._hRefreshEvent = Module.OpenEventA(EVENT_MODIFY_STATE, 0, (sbyte*)name);
                    Marshal.FreeHGlobal(name);
                }
                if (Module.MAPIInitialize(null) != 0)
                    throw new CannotInitializeMAPIException("MAPIInitialize failed");
                // This is set right after MAPIInitialize succeeds, so ReleaseAll deletes the
                // profile and uninitializes even when CreateProfile throws.
                this._bMAPIInitialized = true;
                this.CreateProfile(pstPaths);
                IntPtr profile = Marshal.StringToHGlobalAnsi(this._profileName);
                IMAPISession* session = null;
                // Logs on to the temporary profile by name rather than to the default profile.
                int hr = Module.MAPILogonEx(0, (sbyte*)profile, null, MAPI_EXTENDED | MAPI_NEW_SESSION | MAPI_NO_MAIL, &session);
                Marshal.FreeHGlobal(profile);
                if (hr != 0)
                    throw new CannotGetMAPISessionException(this._profileName);
                this._lpMAPISession = session;
                foreach (string path in pstPaths)
                    result &= this.BackupPST(this._pstSources.GetPSTFromName(path), overwrite, constructPath, workingDir);
            }
            finally
            {
                // ReleaseAll runs on success and on every exception, which still reaches the
                // caller.
                this.ReleaseAll();
            }
            this.AOMTrace.TRACE_EXIT();
            return result;
        }

        private LogPSTTreated GetLog(string path)
        {
            // Paths are matched without regard to case, and the first match wins. The result is
            // null when there are no logs or none matches.
            if (this._pstLogs != null)
                foreach (LogPSTTreated log in this._pstLogs)
                    if (log != null && string.Equals(log.PSTName, path, StringComparison.OrdinalIgnoreCase))
                        return log;
            return null;
        }

        /// <summary>
        /// Creates the temporary profile and adds each source PST to it
        /// </summary>
        private void CreateProfile(string[] pstPaths)
        {
            IProfAdmin* profAdmin = null;
            IntPtr name = Marshal.StringToHGlobalAnsi(this._profileName);
            int hr = Module.MAPIAdminProfiles(0, &profAdmin);
            if (hr == 0)
            {
                // The profile is created empty, with no password and no flags.
                hr = profAdmin->CreateProfile((sbyte*)name, null, 0, 0);
                profAdmin->Release();
            }
            Marshal.FreeHGlobal(name);
            if (hr != 0)
                throw new CreateProfileException(this._profileName);
            foreach (string path in pstPaths)
            {
                OPST source = new OPST(this.AOMTrace);
                source._PSTName = path;
                source._pstLog = this.GetLog(path);
                // The source is added to _pstSources before the checks, so ReleaseAll also covers
                // a source whose check throws.
                this._pstSources.AddPST(path, source);
                // A missing source is logged KO and ends the whole run by exception, not just this
                // PST.
                if (!File.Exists(path))
                {
                    this.SetLogResult(source._pstLog, JobResult.KO, "PST file does not exist");
                    throw new PSTDoesNotExistException(path);
                }
                source._MAPI_SERVICE_UID = this.AddPSTToProfile(path, null);
                if (source._MAPI_SERVICE_UID == null)
                {
                    this.SetLogResult(source._pstLog, JobResult.KO, "PST file cannot be added to the profile");
                    throw new AddSourcePSTException(path);
                }
            }
        }

        /// <summary>
        /// Adds a personal folders service for path to the temporary profile (creating an empty
        /// PST when the file is missing); returns the service UID, null when it fails
        /// </summary>
        private _MAPIUID* AddPSTToProfile(string path, string displayName)
        {
            IProfAdmin* profAdmin = null;
            IMsgServiceAdmin* admin = null;
            IMAPITable* table = null;
            _SRowSet* rows = null;
            _MAPIUID* uid = null;
            IntPtr name = Marshal.StringToHGlobalAnsi(this._profileName), service = Marshal.StringToHGlobalAnsi(PST_SERVICE);
            // When no display name is given it defaults to the file name without extension, so
            // "mail.pst" shows as "mail".
            IntPtr file = Marshal.StringToHGlobalAnsi(path), display = Marshal.StringToHGlobalAnsi(displayName ?? Path.GetFileNameWithoutExtension(path));
            _SPropTagArray columns;
            columns.cValues = 1;
            columns.aulPropTag[0] = PR_SERVICE_UID;
            // Each step runs only when the previous one returned 0. Any failure leaves uid null,
            // and the cleanup below runs on every path.
            if (Module.MAPIAdminProfiles(0, &profAdmin) == 0 && profAdmin->AdminServices((sbyte*)name, null, 0, 0, &admin) == 0
                && admin->CreateMsgService((sbyte*)service, (sbyte*)service, 0, 0) == 0 && admin->GetMsgServiceTable(0, &table) == 0
                && Module.HrQueryAllRows(table, &columns, null, null, 0, &rows) == 0 && rows->cRows > 0)
            {
                // the service just created is the last one of the table
                _SBinary serviceUID = (&rows->aRow)[rows->cRows - 1].lpProps[0].Value.bin;
                // The UID is copied into a MAPI buffer that the caller owns, with at most
                // sizeof(_MAPIUID) bytes copied.
                Module.MAPIAllocateBuffer((uint)sizeof(_MAPIUID), (void**)&uid);
                Buffer.MemoryCopy(serviceUID.lpb, uid, sizeof(_MAPIUID), Math.Min(serviceUID.cb, (uint)sizeof(_MAPIUID)));
                _SPropValue* props = stackalloc _SPropValue[2];
                props[0].ulPropTag = PR_PST_PATH;
                props[0].Value.lpszA = (sbyte*)file;
                props[1].ulPropTag = PR_DISPLAY_NAME;
                props[1].Value.lpszA = (sbyte*)display;
                // The service is configured with the file path and display name. If that fails,
                // the UID buffer is freed and null is returned, so callers treat the PST as not
                // added.
                if (admin->ConfigureMsgService(uid, 0, 0, 2, props) != 0)
                {
                    Module.MAPIFreeBuffer(uid);
                    uid = null;
                }
            }
            Module.FreeProws(rows);
            if (table != null)
                table->Release();
            if (admin != null)
                admin->Release();
            if (profAdmin != null)
                profAdmin->Release();
            Marshal.FreeHGlobal(name);
            Marshal.FreeHGlobal(service);
            Marshal.FreeHGlobal(file);
            Marshal.FreeHGlobal(display);
            return uid;
        }

        /// <summary>
        /// Opens the store of the session whose PST file is pst._PSTName, and its root folder
        /// </summary>
        private bool OpenMsgStore(OPST pst, uint accessFlags)
        {
            IMAPITable* table = null;
            _SRowSet* rows = null;
            uint* buffer = stackalloc uint[3];
            _SPropTagArray* columns = (_SPropTagArray*)buffer;
            columns->cValues = 2;
            columns->aulPropTag[0] = PR_ENTRYID;
            columns->aulPropTag[1] = PR_PST_PATH;
            // Stores are matched on PR_PST_PATH against the full path, without regard to case, so
            // a relative pst._PSTName still matches.
            string fullPath = Path.GetFullPath(pst._PSTName);
            pst._accessFlags = accessFlags;
            if (this._lpMAPISession->GetMsgStoresTable(0, &table) == 0 && Module.HrQueryAllRows(table, columns, null, null, 0, &rows) == 0)
            {
                // The loop stops at the first matching store that opens. Rows whose path came back
                // as an error fail the tag check.
                for (uint i = 0; i < rows->cRows && pst._msgStore == null; i++)
                {
                    _SPropValue* props = (&rows->aRow)[i].lpProps;
                    if (props[1].ulPropTag != PR_PST_PATH || !string.Equals(new string(props[1].Value.lpszA), fullPath, StringComparison.OrdinalIgnoreCase))
                        continue;
                    IMsgStore* store = null;
                    if (this._lpMAPISession->OpenMsgStore(0, props[0].Value.bin.cb, (_ENTRYID*)props[0].Value.bin.lpb, null, accessFlags, &store) == 0)
                        pst._msgStore = store;
                }
                Module.FreeProws(rows);
            }
            if (table != null)
                table->Release();
            if (pst._msgStore == null)
                return false;
            IMAPIFolder* root = null;
            uint objType = 0;
            _SBinary entryID;
            // The store and root folder IDs are kept on the OPST. GetTargetFolder compares against
            // the root ID to know where to stop climbing.
            this.GetEntryID(pst._msgStore, &entryID);
            pst._msgStoreEID = entryID;
            // An entry ID of length 0 and null opens the store's root folder.
            if (pst._msgStore->OpenEntry(0, null, null, accessFlags, &objType, (IUnknown**)&root) != 0)
                return false;
            pst._rootMAPIFolder = root;
            this.GetEntryID(root, &entryID);
            pst._rootMAPIFolderEID = entryID;
            return true;
        }

        /// <summary>
        /// What the add-in marked: the folders listed on the root (PR_BACKUPMYFOLDER_FOLDERSEID),
        /// else the whole PST
        /// </summary>
        private void ReadBackupStatus(OPST source)
        {
            _SPropValue* prop = null;
            int hr = Module.HrGetOneProp((IMAPIProp*)source._rootMAPIFolder, PR_BACKUPMYFOLDER_FOLDERSEID, &prop);
            // Exactly one mode is set. When the list is present only the listed folders are
            // copied; when it is absent the whole PST is copied from the root.
            source._backupAllPST = hr != 0;
            source._onlyKnownEIDs = hr == 0;
            if (hr == 0)
            {
                // The list is a run of 24-byte entry IDs placed back to back, so 72 bytes give
                // three folders. A tail shorter than 24 bytes is ignored.
                for (uint offset = 0; offset + 24 <= prop->Value.bin.cb; offset += 24)
                {
                    EID eid = new EID();
                    byte* lpb = null;
                    // Each ID gets its own MAPI buffer because the property holding the list is
                    // freed below.
                    Module.MAPIAllocateBuffer(24, (void**)&lpb);
                    Buffer.MemoryCopy(prop->Value.bin.lpb + offset, lpb, 24, 24);
                    eid._EID.cb = 24;
                    eid._EID.lpb = lpb;
                    source._EIDsToBackup.Add(eid);
                }
                Module.MAPIFreeBuffer(prop);
            }
            else
            {
                EID eid = new EID();
                _SBinary entryID;
                // In whole-PST mode the root's own ID becomes the single entry to back up.
                if (this.GetEntryID(source._rootMAPIFolder, &entryID) != 0)
                    throw new ErrorWhileGettingFolderBackupStatusPSTException(source._PSTName);
                eid._EID = entryID;
                source._EIDsToBackup.Add(eid);
            }
        }

        private int GetIntProp(IMAPIFolder* folder, uint tag)
        {
            _SPropValue* prop = null;
            if (Module.HrGetOneProp((IMAPIProp*)folder, tag, &prop) != 0)
                return 0;
            // 0x000B is the boolean type, read from Value.b; other tags are read from Value.l. An
            // absent property reads 0.
            int value = (tag & 0xFFFF) == 0x000B ? prop->Value.b : prop->Value.l;
            Module.MAPIFreeBuffer(prop);
            return value;
        }

        private string GetStringProp(IMAPIFolder* folder, uint tag)
        {
            _SPropValue* prop = null;
            // An absent property gives null, not an empty string.
            if (Module.HrGetOneProp((IMAPIProp*)folder, tag, &prop) != 0)
                return null;
            string value = new string(prop->Value.lpszA);
            Module.MAPIFreeBuffer(prop);
            return value;
        }

        private FolderParams GetFolderParams(IMAPIFolder* folder, bool wholePST)
        {
            FolderParams folderParams = new FolderParams();
            folderParams._backupMyFolder = this.GetIntProp(folder, PR_BACKUPMYFOLDER) != 0;
            folderParams._deleteAttachments = this.GetIntProp(folder, PR_BACKUPMYFOLDER_EXCLUDEATT) != 0;
            folderParams._addInfos = this.GetIntProp(folder, PR_BACKUPMYFOLDER_ADDINFO) != 0;
            // A whole-PST backup always recurses, whatever the root's INCLUDESUB says.
            folderParams._recurseSubFolders = wholePST || this.GetIntProp(folder, PR_BACKUPMYFOLDER_INCLUDESUB) != 0;
            folderParams._noBackup = this.GetIntProp(folder, PR_BACKUPMYFOLDER_NOBACKUP) != 0;
            // This is null when no target file is set, and BackupPST then uses the default target.
            folderParams._PSTTarget = this.GetStringProp(folder, PR_BACKUPMYFOLDER_PSTFILE);
            return folderParams;
        }

        /// <summary>
        /// workingDir, then the source's own folder path when constructPath is set
        /// </summary>
        private string TargetDirectory(string sourcePath, bool constructPath, string workingDir)
        {
            if (!constructPath)
                return workingDir;
            // Take source D:\Mail\Old\a.pst with workingDir E:\Backup. dir becomes "Mail\Old" once
            // the root "D:\" is cut, drive becomes "D", and the result is E:\Backup\D\Mail\Old.
            string dir = Path.GetDirectoryName(Path.GetFullPath(sourcePath));
            dir = dir.Substring(Path.GetPathRoot(dir).Length);
            string drive = Path.GetPathRoot(Path.GetFullPath(sourcePath)).Replace(":", "").Trim('\\', '/');
            return Path.Combine(Path.Combine(workingDir, drive), dir);
        }

        /// <summary>
        /// The backup PST for targetPath, opened in the session: the first time in this run the
        /// folder is created, the free space checked and an earlier backup replaced (overwrite)
        /// or kept (the new one gets a dated name)
        /// </summary>
        private OPST GetTarget(OPST source, string targetPath, bool overwrite, string displayName)
        {
            // Targets are cached by the requested path. Folders sharing a target reuse one opened
            // store, and the checks below run once per target per run.
            OPST target = this._pstTargetArray.GetPSTFromName(targetPath);
            if (target != null)
                return target;
            string directory = Path.GetDirectoryName(Path.GetFullPath(targetPath));
            // The source itself is refused as a target.
            if (string.Equals(Path.GetFullPath(targetPath), Path.GetFullPath(source._PSTName), StringComparison.OrdinalIgnoreCase))
                throw new SourceAndTargetAreSameFile(targetPath);
            try
            {
                Directory.CreateDirectory(directory);
            }
            catch (Exception e)
            {
                throw new CanNotCreateBackupDirectoryException(directory + " : " + e.Message);
            }
            _ULARGE_INTEGER freeBytes;
            IntPtr dirA = Marshal.StringToHGlobalAnsi(directory);
            // Free space is checked against the whole source file size. If GetDiskFreeSpaceExA
            // fails (ok == 0), the check is skipped.
            int ok = Module.GetDiskFreeSpaceExA((sbyte*)dirA, &freeBytes, null, null);
            Marshal.FreeHGlobal(dirA);
            long needed = new FileInfo(source._PSTName).Length;
            if (ok != 0 && freeBytes.QuadPart < (ulong)needed)
                throw new NotEnoughFreeSpaceException(directory + " : " + freeBytes.QuadPart + " < " + needed);
            string backupPath = Path.GetFullPath(targetPath);
            if (File.Exists(backupPath))
            {
                if (overwrite)
                {
                    try
                    {
                        File.Delete(backupPath);
                    }
                    catch (Exception e)
                    {
                        throw new CanNotDeleteBackupFileException(backupPath + " : " + e.Message);
                    }
                }
                else
                    backupPath = Path.Combine(directory, Path.GetFileNameWithoutExtension(backupPath) + DateTime.Now.ToString("_yyyyMMddHHmmssfff") + Path.GetExtension(backupPath));
            }
            target = new OPST(this.AOMTrace);
            target._PSTName = backupPath;
            target._backupPath = backupPath;
            target._targetDirectory = directory;
            target._backupName = Path.GetFileName(backupPath);
            target._OverwriteBackup = overwrite;
            // The target is registered under targetPath, not backupPath, so later lookups with the
            // same requested path find it. It is added before the profile steps so that ReleaseAll
            // covers it if they throw.
            this._pstTargetArray.AddPST(targetPath, target);
            // displayName names the new store; null falls back to the file name in
            // AddPSTToProfile.
            target._MAPI_SERVICE_UID = this.AddPSTToProfile(backupPath, displayName);
            if (target._MAPI_SERVICE_UID == null)
                throw new ErrorWhileInsertingTargetPSTToProfileException(backupPath);
            // The target is opened writable, so folders and messages can be created in it.
            if (!this.OpenMsgStore(target, MAPI_BEST_ACCESS | MDB_WRITE))
                throw new CannotAddPSTToProfile(backupPath);
            return target;
        }

        private IMAPIFolder* CreateFolder(IMAPIFolder* parent, string name)
        {
            IMAPIFolder* folder = null;
            IntPtr nameA = Marshal.StringToHGlobalAnsi(name);
            // With OPEN_IF_EXISTS, an existing folder of that name is returned instead of an
            // error. Repeated runs and shared parents therefore merge into the same folders.
            int hr = parent->CreateFolder(FOLDER_GENERIC, (sbyte*)nameA, null, null, OPEN_IF_EXISTS, &folder);
            Marshal.FreeHGlobal(nameA);
            if (hr != 0)
                throw new CanNotCopyFolderException(name);
            return folder;
        }

        /// <summary>
        /// In the target, the folder that receives a marked folder: below a folder named as the
        /// source PST, the same path as in the source
        /// </summary>
        private IMAPIFolder* GetTargetFolder(OPST source, IMAPIFolder* folder, OPST target)
        {
            System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
            _SBinary current;
            this.GetEntryID(folder, &current);
            // climb to the root, keeping the names
            while (current.cb != source._rootMAPIFolderEID.cb || Module.memcmp(current.lpb, source._rootMAPIFolderEID.lpb, current.cb) != 0)
            {
                IMAPIFolder* f = null;
                uint objType = 0;
                _SPropValue* parent = null;
                int hr = source._msgStore->OpenEntry(current.cb, (_ENTRYID*)current.lpb, null, MAPI_BEST_ACCESS, &objType, (IUnknown**)&f);
                // The previous ID buffer is freed on each step, once OpenEntry has used it.
                Module.MAPIFreeBuffer(current.lpb);
                if (hr != 0 || Module.HrGetOneProp((IMAPIProp*)f, PR_PARENT_ENTRYID, &parent) != 0)
                    throw new CanNotCopyFolderException("parent folder not found");
                names.Insert(0, this.GetStringProp(f, PR_DISPLAY_NAME));
                f->Release();
                current.cb = parent->Value.bin.cb;
                Module.MAPIAllocateBuffer(current.cb, (void**)&current.lpb);
                Buffer.MemoryCopy(parent->Value.bin.lpb, current.lpb, current.cb, current.cb);
                Module.MAPIFreeBuffer(parent);
            }
            Module.MAPIFreeBuffer(current.lpb);
            // A folder Inbox\Clients in a PST shown as "Mail" gives the names [Mail, Inbox,
            // Clients]. That chain is created or opened under the target root, and the last folder
            // is returned for the caller to release.
            names.Insert(0, this._sourcePSTDisplayName);
            IMAPIFolder* to = this.CreateFolder(target._rootMAPIFolder, names[0]);
            for (int i = 1; i < names.Count; i++)
            {
                IMAPIFolder* sub = this.CreateFolder(to, names[i]);
                // Each parent is released once its child is open, so only the deepest folder stays
                // referenced.
                to->Release();
                to = sub;
            }
            return to;
        }

        /// <summary>
        /// Sets the folder's percentage in its log and the refresh event, at most once a second
        /// </summary>
        private void UpdateProgress(EID eid, bool done)
        {
            // Updates are throttled to one a second while copying. The final call (done) always
            // goes through.
            if (!done && (DateTime.Now - eid._lastPercentUpdate).TotalSeconds < 1)
                return;
            eid._lastPercentUpdate = DateTime.Now;
            // For example, 30 of 120 items gives 25. While copying the value is capped at 99, so
            // only the final call shows 100. With no known total it stays at 0.
            int percent = done ? 100 : eid._nbMaxItems > 0 ? Math.Min(99, eid._nbItemsBackuped * 100 / eid._nbMaxItems) : 0;
            if (eid._folderLog != null)
            {
                eid._folderLog._folderPercentComp = percent;
                eid._folderLog.UpdatePercentComp();
            }
            // The refresh event tells whoever waits on it to re-read the logs.
            if (this._hRefreshEvent != null)
                Module.SetEvent(this._hRefreshEvent);
        }

        private string ToHex(_SBinary bin)
        {
            sbyte* hex = null;
            // The buffer holds 2 characters per byte plus the terminator.
            Module.MAPIAllocateBuffer(2 * bin.cb + 1, (void**)&hex);
            Module.HexFromBin(bin.lpb, (int)bin.cb, hex);
            string text = new string(hex);
            Module.MAPIFreeBuffer(hex);
            return text;
        }

        private bool IsMarkedEID(OPST source, _SBinary eid)
        {
            // The loop does not run in whole-PST mode, where _onlyKnownEIDs is false, so every
            // subfolder is copied there.
            for (int i = 0; source._onlyKnownEIDs && i < source._EIDsToBackup.Count; i++)
            {
                _SBinary known = source._EIDsToBackup.GetAt(i)._EID;
                if (known.cb == eid.cb && Module.memcmp(known.lpb, eid.lpb, eid.cb) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the folder's messages (without attachments when asked) into to, then its
        /// subfolders when they are included, leaving out those marked "do not back up" and
        /// those marked on their own
        /// </summary>
        private void CopyFolder(OPST source, EID eid, IMAPIFolder* from, IMAPIFolder* to, FolderParams folderParams)
        {
            // The demo folder count rises for every folder copied, subfolders included.
            if (this._bDemo && ++this._iDemoFolderCount > this._iMaxDemoFolder)
                throw new DemoLimitExceededException();
            IMAPITable* table = null;
            _SRowSet* rows = null;
            _SPropTagArray columns;
            columns.cValues = 1;
            columns.aulPropTag[0] = PR_ENTRYID;
            _SPropTagArray exclude;
            // A count of 0 gives CopyTo an empty exclude list. A count of 1 leaves out
            // PR_MESSAGE_ATTACHMENTS, so the copies carry no attachments.
            exclude.cValues = folderParams._deleteAttachments ? 1u : 0u;
            exclude.aulPropTag[0] = PR_MESSAGE_ATTACHMENTS;
            try
            {
                if (from->GetContentsTable(0, &table) != 0 || Module.HrQueryAllRows(table, &columns, null, null, 0, &rows) != 0)
                    throw new CanNotCopyFolderException(this.GetStringProp(from, PR_DISPLAY_NAME));
                for (uint i = 0; i < rows->cRows; i++)
                {
                    if (this.Stop())
                        throw new HaltJobException("Backup stopped");
                    if (this._bDemo && ++this._iDemoItemsCount > this._iMaxDemoItems)
                        throw new DemoLimitExceededException();
                    _SBinary entry = (&rows->aRow)[i].lpProps[0].Value.bin;
                    IMessage* message = null;
                    IMessage* copy = null;
                    uint objType = 0;
                    _SPropValue* size = null;
                    // Open, create, copy and save run in order, each only when the step before
                    // returned 0. Both messages are released whatever happened.
                    int hr = source._msgStore->OpenEntry(entry.cb, (_ENTRYID*)entry.lpb, null, MAPI_BEST_ACCESS, &objType, (IUnknown**)&message);
                    if (hr == 0)
                        hr = to->CreateMessage(null, 0, &copy);
                    if (hr == 0)
                        hr = message->CopyTo(0, null, &exclude, 0, null, null, copy, 0, null);
                    if (hr == 0)
                        hr = copy->SaveChanges(0);
                    if (hr == 0 && Module.HrGetOneProp((IMAPIProp*)copy, PR_MESSAGE_SIZE, &size) == 0)
                        this._iCurrentSize += size->Value.l;
                    Module.MAPIFreeBuffer(size);
                    if (copy != null)
                        copy->Release();
                    if (message != null)
                        message->Release();
                    // One failed message ends the whole folder with an exception.
                    if (hr != 0)
                        throw new CanNotCopyFolderException(this.GetStringProp(from, PR_DISPLAY_NAME));
                    eid._nbItemsBackuped++;
                    this.UpdateProgress(eid, false);
                }
                // The rows and table are freed and nulled here, so the finally does not free them
                // twice once the same variables hold the hierarchy.
                Module.FreeProws(rows);
                rows = null;
                table->Release();
                table = null;
                if (!folderParams._recurseSubFolders)
                    return;
                columns.cValues = 1;
                if (from->GetHierarchyTable(0, &table) != 0 || Module.HrQueryAllRows(table, &columns, null, null, 0, &rows) != 0)
                    throw new CanNotCopyFolderException(this.GetStringProp(from, PR_DISPLAY_NAME));
                for (uint i = 0; i < rows->cRows; i++)
                {
                    _SBinary entry = (&rows->aRow)[i].lpProps[0].Value.bin;
                    IMAPIFolder* sub = null;
                    uint objType = 0;
                    // A subfolder marked on its own is skipped here because it is copied as its
                    // own entry. One that cannot be opened is skipped silently.
                    if (this.IsMarkedEID(source, entry) || source._msgStore->OpenEntry(entry.cb, (_ENTRYID*)entry.lpb, null, MAPI_BEST_ACCESS, &objType, (IUnknown**)&sub) != 0)
                        continue;
                    try
                    {
                        if (this.GetIntProp(sub, PR_BACKUPMYFOLDER_NOBACKUP) != 0)
                            continue;
                        IMAPIFolder* subTo = this.CreateFolder(to, this.GetStringProp(sub, PR_DISPLAY_NAME));
                        try
                        {
                            // The same EID and parameters are passed down. Subfolder messages
                            // therefore count toward the marked folder's progress and follow its
                            // attachment and recursion settings.
                            this.CopyFolder(source, eid, sub, subTo, folderParams);
                        }
                        finally
                        {
                            subTo->Release();
                        }
                    }
                    finally
                    {
                        sub->Release();
                    }
                }
            }
            finally
            {
                // Whatever is still held after an exception is freed here.
                Module.FreeProws(rows);
                if (table != null)
                    table->Release();
            }
        }

        /// <summary>
        /// Writes the date, size and item count of this backup into the source folder
        /// </summary>
        private void WriteAddInfo(IMAPIFolder* folder, EID eid)
        {
            // The invariant culture keeps '/' as the separator whatever the machine's date
            // settings are.
            IntPtr date = Marshal.StringToHGlobalAnsi(DateTime.Now.ToString("yyyy/MM/dd/HH/mm", System.Globalization.CultureInfo.InvariantCulture));
            IntPtr size = Marshal.StringToHGlobalAnsi(this._iCurrentSize.ToString());
            _SPropValue prop;
            prop.dwAlignPad = 0;
            prop.Value.li = 0;
            // One struct is reused for all three writes; only the tag and the matching union
            // member change between them.
            prop.ulPropTag = PR_BACKUPMYFOLDER_LASTDATE;
            prop.Value.lpszA = (sbyte*)date;
            Module.HrSetOneProp((IMAPIProp*)folder, &prop);
            prop.ulPropTag = PR_BACKUPMYFOLDER_FOLDERSIZE;
            prop.Value.lpszA = (sbyte*)size;
            Module.HrSetOneProp((IMAPIProp*)folder, &prop);
            prop.ulPropTag = PR_BACKUPMYFOLDER_ITEMCOUNT;
            // ITEMCOUNT is a long property, so the count goes into Value.l.
            prop.Value.l = eid._nbItemsBackuped;
            Module.HrSetOneProp((IMAPIProp*)folder, &prop);
            Marshal.FreeHGlobal(date);
            Marshal.FreeHGlobal(size);
        }

        private void SetLogResult(LogPSTTreated log, JobResult result, string comment)
        {
            // A null log is allowed, so sources without a log entry are still backed up.
            if (log == null)
                return;
            log.Result = result;
            log.Comment = comment ?? "";
            log.StopRun = DateTime.Now;
            log.UpdateLogPSTTreatedToDB();
        }

        /// <summary>
        /// Backs up one source PST; false when a marked folder is missing
        /// </summary>
        private bool BackupPST(OPST source, bool overwrite, bool constructPath, string workingDir)
        {
            this.AOMTrace.TRACE_ENTER();
            bool result = true;
            LogPSTTreated log = source._pstLog;
            this._currentPSTSource = source;
            this._iLogStartedTimeSpan = new TimeSpan(DateTime.Now.Ticks);
            source._OverwriteBackup = overwrite;
            source._ConstructPath = constructPath;
            // The default target is the source's file name inside the target directory, for
            // example a.pst under E:\Backup\D\Mail\Old.
            source._defaultTargetPST = Path.Combine(this.TargetDirectory(source._PSTName, constructPath, workingDir), Path.GetFileName(source._PSTName));
            System.Collections.Generic.List<OPST> targets = new System.Collections.Generic.List<OPST>();
            EID current = null;
            if (log != null)
            {
                // The log shows Running before any MAPI work, so a failure right after it is still
                // recorded against this PST.
                log.StartRun = DateTime.Now;
                log.Result = JobResult.Running;
                log.UpdateLogPSTTreatedToDB();
            }
            try
            {
                if (!this.OpenMsgStore(source, MAPI_BEST_ACCESS | MDB_WRITE))
                    throw new CannotGetMAPIMsgStorePtrException(source._PSTName);
                // The 256-byte display-name buffer is allocated once per run and reused for every
                // source; ReleaseAll frees it.
                sbyte* displayName = this._pstDisplayName;
                if (displayName == null)
                    Module.MAPIAllocateBuffer(256, (void**)&displayName);
                this._pstDisplayName = displayName;
                this.GetDisplayName(source._msgStore, this._pstDisplayName);
                this._sourcePSTDisplayName = new string(this._pstDisplayName);
                this.ReadBackupStatus(source);
                // Counting runs alongside the copy, on the same store and EIDs, and fills the
                // _nbMaxItems that UpdateProgress divides by.
                source._aSyncCountItem = new AsyncItemCount(this.AOMTrace, source._msgStore, source._EIDsToBackup);
                source._aSyncCountItem.Launch();
                for (int i = 0; i < source._EIDsToBackup.Count; i++)
                {
                    current = source._EIDsToBackup.GetAt(i);
                    string hex = this.ToHex(current._EID);
                    IMAPIFolder* folder = null;
                    uint objType = 0;
                    if (source._msgStore->OpenEntry(current._EID.cb, (_ENTRYID*)current._EID.lpb, null, MAPI_BEST_ACCESS | MDB_WRITE, &objType, (IUnknown**)&folder) != 0)
                    {
                        // a marked folder that no longer exists
                        current._folderLog = new LogPSTFolderDetail(this.AOMTrace, 0, hex, log == null ? -1 : log.PSTID, "", 0, false, false, false, (int)JobResult.KO, "", 0, "Folder not found");
                        // The run goes on with the next folder; only the return value reports the
                        // loss.
                        if (log != null)
                            log.AddLogPSTFolderDetail(current._folderLog);
                        current._treated = true;
                        result = false;
                        continue;
                    }
                    try
                    {
                        FolderParams folderParams = this.GetFolderParams(folder, source._backupAllPST);
                        // A whole-PST backup always uses the default target. A marked folder uses
                        // its own PSTFILE when one is set.
                        string targetPath = source._backupAllPST || string.IsNullOrEmpty(folderParams._PSTTarget) ? source._defaultTargetPST : folderParams._PSTTarget;
                        // The store name is only passed for whole-PST targets. Targets for single
                        // folders are named after their file.
                        OPST target = this.GetTarget(source, targetPath, overwrite, source._backupAllPST ? this._sourcePSTDisplayName : null);
                        // Each target is listed once, for the size and path summary at the end.
                        if (!targets.Contains(target))
                            targets.Add(target);
                        current._folderLog = new LogPSTFolderDetail(this.AOMTrace, 0, hex, log == null ? -1 : log.PSTID, target._backupPath, 0,
                            folderParams._noBackup, folderParams._recurseSubFolders, folderParams._deleteAttachments, (int)JobResult.Processing, this.GetStringProp(folder, PR_DISPLAY_NAME), 0, "");
                        if (log != null)
                            log.AddLogPSTFolderDetail(current._folderLog);
                        this.UpdateProgress(current, false);
                        this._iCurrentSize = 0;
                        // A whole PST is copied straight into the target root. A marked folder
                        // goes under its rebuilt path, which must then be released.
                        IMAPIFolder* to = source._backupAllPST ? target._rootMAPIFolder : this.GetTargetFolder(source, folder, target);
                        try
                        {
                            this.CopyFolder(source, current, folder, to, folderParams);
                        }
                        finally
                        {
                            // Only the rebuilt folder is released here; the root belongs to the
                            // target OPST.
                            if (to != target._rootMAPIFolder)
                                to->Release();
                        }
                        this.UpdateProgress(current, true);
                        current._folderLog.SetFolderSize(this._iCurrentSize);
                        current._folderLog.SetFolderLogResult(JobResult.OK);
                        current._treated = true;
                        // The add-info values are written back to the source folder, which was
                        // opened with write access.
                        if (folderParams._addInfos)
                            this.WriteAddInfo(folder, current);
                    }
                    finally
                    {
                        folder->Release();
                    }
                }
                // current is cleared so that a failure while summarizing is not written to the
                // last folder's log.
                current = null;
                long backupSize = 0;
                string savePath = "";
                foreach (OPST target in targets)
                {
                    // The sizes of all target files used are summed, and their paths are joined
                    // with ';'.
                    backupSize += new FileInfo(target._backupPath).Length;
                    savePath += (savePath.Length > 0 ? ";" : "") + target._backupPath;
                }
                if (log != null)
                {
                    log.SavePath = savePath;
                    log.BackupFileSize = backupSize;
                }
                this.SetLogResult(log, result ? JobResult.OK : JobResult.KO, result ? "" : "Some folders could not be backed up");
            }
            catch (Exception e)
            {
                // A stop becomes Halted and any other error KO, on both the current folder's log
                // and the PST log. The exception is rethrown, which ends the run for the remaining
                // sources.
                JobResult failed = e is HaltJobException ? JobResult.Halted : JobResult.KO;
                if (current != null && current._folderLog != null)
                    current._folderLog.SetFolderLogResult(failed, e.Message);
                this.SetLogResult(log, failed, e.Message);
                throw;
            }
            finally
            {
                // The counting thread is stopped on every path, and the event is set once more so
                // that watchers see the final state.
                if (source._aSyncCountItem != null)
                    source._aSyncCountItem.Kill();
                if (this._hRefreshEvent != null)
                    Module.SetEvent(this._hRefreshEvent);
            }
            this.AOMTrace.TRACE_EXIT();
            return result;
        }

        /// <summary>
        /// Releases the stores, logs off, deletes the temporary profile
        /// </summary>
        private void ReleaseAll()
        {
            // Counting threads are stopped first because they use the stores that are released
            // next.
            for (OPST pst = this._pstSources.GetFirst(); pst != null; pst = this._pstSources.GetNext())
                if (pst._aSyncCountItem != null)
                    pst._aSyncCountItem.Kill();
            this._pstSources.ReleaseAllMAPIObjects();
            this._pstTargetArray.ReleaseAllMAPIObjects();
            if (this._lpMAPISession != null)
            {
                // The session is closed before the profile it was opened on is deleted below.
                this._lpMAPISession->Logoff(0, 0, 0);
                this._lpMAPISession->Release();
                this._lpMAPISession = null;
            }
            // Only a run that initialized MAPI owns a profile, a name buffer and the
            // MAPIUninitialize. A profile that cannot be deleted is only traced.
            if (this._bMAPIInitialized)
            {
                IProfAdmin* profAdmin = null;
                IntPtr name = Marshal.StringToHGlobalAnsi(this._profileName);
                if (Module.MAPIAdminProfiles(0, &profAdmin) == 0)
                {
                    if (profAdmin->DeleteProfile((sbyte*)name, 0) != 0)
                        this.AOMTrace.TRACE_ERROR("Cannot delete profile " + this._profileName);
                    profAdmin->Release();
                }
                Marshal.FreeHGlobal(name);
                Module.MAPIFreeBuffer(this._pstDisplayName);
                this._pstDisplayName = null;
                Module.MAPIUninitialize();
                this._bMAPIInitialized = false;
            }
            if (this._hRefreshEvent != null)
                Module.CloseHandle(this._hRefreshEvent);
            // The handle and the running flag are reset, so the object is ready for another
            // Backup.
            this._hRefreshEvent = null;
            this._isBackupRunning = false;
        }
    }
}
