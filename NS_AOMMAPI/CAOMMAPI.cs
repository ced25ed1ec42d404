/*
 * Every public call works through three instance fields: Open fills _session, _store and _folder,
 * GetProp or the folder's own property calls do the work, and Close empties the fields again.
 * Because of this, one object must finish a call before it starts the next. Text goes back in
 * buffers that the caller owns. The caller sizes them first with the matching length or size call
 * and then passes them to the call that fills them. Hex entry IDs are turned into binary buffers
 * allocated with MAPIAllocateBuffer, which are freed as soon as the open call has used them.
 */
namespace NS_AOMMAPI
{
    /// <summary>
    /// The MAPI work behind each Module entry point. Each call logs on to the default profile,
    /// opens the store from its hex entry ID (and the folder from its 48-hex entry ID), does its
    /// work, then releases everything and logs off.
    /// </summary>
    public unsafe partial class CAOMMAPI
    {
        // MAPI property tags
        private const uint PT_LONG = 0x0003, PT_BOOLEAN = 0x000B, PT_STRING8 = 0x001E, PT_BINARY = 0x0102;
        /// <summary>
        /// A tag holds the property ID in its high 16 bits and the type in its low 16. The methods
        /// below test Property &amp; 0xFFFF against the PT_ values to pick the union member. For
        /// example, PR_PST_PATH 0x6700001E &amp; 0xFFFF gives 0x001E, which is PT_STRING8.
        /// </summary>
        private const uint PR_ENTRYID = 0x0FFF0102, PR_DISPLAY_NAME = 0x3001001E, PR_MDB_PROVIDER = 0x34140102;
        private const uint PR_IPM_SUBTREE_ENTRYID = 0x35E00102, PR_PST_PATH = 0x6700001E, PR_DEFAULT_PROFILE = 0x3D04000B;
        // The add-in's folder properties (BackupMyFolder Connect.cs)
        private const uint PR_BACKUPMYFOLDER = 0x70020003, PR_BACKUPMYFOLDER_EXCLUDEATT = 0x70030003, PR_BACKUPMYFOLDER_ADDINFO = 0x70040003;
        /// <summary>
        /// Both of these are string tags (type 0x001E), so they are read back as text, not as
        /// numbers.
        /// </summary>
        private const uint PR_BACKUPMYFOLDER_LASTDATE = 0x7005001E, PR_BACKUPMYFOLDER_FOLDERSIZE = 0x7006001E, PR_BACKUPMYFOLDER_INCLUDESUB = 0x7008000B;
        /// <summary>
        /// NOBACKUP is a boolean tag and PSTFILE a string tag, so WritePropertiesToFolder_Class
        /// sets them through Value.b and Value.lpszA.
        /// </summary>
        private const uint PR_BACKUPMYFOLDER_NOBACKUP = 0x7009000B, PR_BACKUPMYFOLDER_PSTFILE = 0x700C001E;
        // MAPI flags
        private const uint MAPI_EXTENDED = 0x20, MAPI_USE_DEFAULT = 0x40, MAPI_NEW_SESSION = 0x2, MAPI_NO_MAIL = 0x8000;
        /// <summary>
        /// MAPI_FOLDER is the object type that Open expects OpenEntry to report for the folder ID.
        /// </summary>
        private const uint MAPI_BEST_ACCESS = 0x10, MDB_WRITE = 0x4, MAPI_FOLDER = 3;

        /// <summary>
        /// These fields are filled by Open and set back to null by Close. GetProp reads from
        /// _folder when it is set, else from _store.
        /// </summary>
        private IMAPISession* _session;
        private IMsgStore* _store;
        private IMAPIFolder* _folder;

        /// <summary>MAPIInitialize and a logon to the default profile; null when either fails.</summary>
        public IMAPISession* GetMAPISession()
        {
            IMAPISession* session = null;
            // MAPIInitialize is undone here only when the logon fails. On success, the matching
            // MAPIUninitialize is left to CloseMAPISession, so every non-null session returned
            // must be passed to it.
            if (Module.MAPIInitialize(null) != 0)
                return null;
            // Extended MAPI logon to the default profile, in a session of its own.
            if (Module.MAPILogonEx(0, null, null, MAPI_EXTENDED | MAPI_USE_DEFAULT | MAPI_NEW_SESSION | MAPI_NO_MAIL, &session) != 0)
            {
                Module.MAPIUninitialize();
                return null;
            }
            return session;
        }

        public void CloseMAPISession(IMAPISession* session)
        {
            // Null is ignored, so Close can call this after a failed logon. Otherwise it logs off,
            // releases the session and balances the MAPIInitialize done in GetMAPISession.
            if (session == null)
                return;
            session->Logoff(0, 0, 0);
            session->Release();
            Module.MAPIUninitialize();
        }

        /// <summary>Logs on, opens the store and, when entryID is given, the folder.</summary>
        private bool Open(sbyte* storeID, sbyte* entryID)
        {
            // The session goes into _session before the store is opened, so Close can still log
            // off when a later step fails. A null store ID stops the call before any logon.
            if (storeID == null || (this._session = this.GetMAPISession()) == null)
                return false;
            // Two hex characters make one byte: a 48-character ID gives cb = 24. The buffer gets
            // one spare byte.
            uint cb = Module.strlen(storeID) / 2;
            byte* bin = null;
            Module.MAPIAllocateBuffer(cb + 1, (void**)&bin);
            IMsgStore* store = null;
            // When FBinFromHex rejects the text, hr becomes -1, so both failures share the check
            // below. The store is asked for best access plus write access.
            int hr = Module.FBinFromHex(storeID, bin) != 0 ? this._session->OpenMsgStore(0, cb, (_ENTRYID*)bin, null, MAPI_BEST_ACCESS | MDB_WRITE, &store) : -1;
            // The binary ID is only needed during the open call, so it is freed before the result
            // is checked.
            Module.MAPIFreeBuffer(bin);
            if (hr != 0)
                return false;
            this._store = store;
            // A store-only call stops here with _folder null, so GetProp falls back to the store.
            if (entryID == null)
                return true;
            cb = Module.strlen(entryID) / 2;
            Module.MAPIAllocateBuffer(cb + 1, (void**)&bin);
            IMAPIFolder* folder = null;
            uint objType = 0;
            // The folder's hex ID is converted the same way as the store's, and OpenEntry reports
            // the kind of object it opened in objType.
            hr = Module.FBinFromHex(entryID, bin) != 0 ? store->OpenEntry(cb, (_ENTRYID*)bin, null, MAPI_BEST_ACCESS, &objType, (IUnknown**)&folder) : -1;
            Module.MAPIFreeBuffer(bin);
            if (hr != 0)
                return false;
            // This is stored before the type check, so Close releases whatever OpenEntry returned,
            // even when it is not a folder.
            this._folder = folder;
            if (objType != MAPI_FOLDER)
                return false;
            return true;
        }

        private void Close()
        {
            // Release runs folder, then store, then session. Every field is nulled, so the next
            // Open starts from nothing.
            if (this._folder != null)
                this._folder->Release();
            if (this._store != null)
                this._store->Release();
            this._folder = null;
            this._store = null;
            this.CloseMAPISession(this._session);
            this._session = null;
        }

        /// <summary>One property of the open folder (or store when no folder was opened); null when absent.</summary>
        private _SPropValue* GetProp(uint property)
        {
            _SPropValue* prop = null;
            // HrGetOneProp allocates the value, and the caller frees it with MAPIFreeBuffer. An
            // absent property and any other failure both give null.
            IMAPIProp* obj = this._folder != null ? (IMAPIProp*)this._folder : (IMAPIProp*)this._store;
            if (Module.HrGetOneProp(obj, property, &prop) != 0)
                return null;
            return prop;
        }

        /// <summary>
        /// Writes "root folder hex + store entry ID hex + ';'" for each store of the session into
        /// output (when not null) and returns the length; -1 when no session.
        /// </summary>
        private int MsgStoresTable(sbyte* output)
        {
            // This method uses a session of its own, not _session, so it does not depend on Open
            // or Close.
            IMAPISession* session = this.GetMAPISession();
            if (session == null)
                return -1;
            IMAPITable* table = null;
            _SRowSet* rows = null;
            _SPropTagArray columns;
            columns.cValues = 1;
            columns.aulPropTag[0] = PR_ENTRYID;
            int length = 0;
            sbyte* separator = stackalloc sbyte[2];
            separator[0] = (sbyte)';';
            separator[1] = 0;
            // The output starts empty because each store's text is appended at the current strlen
            // end.
            if (output != null)
                output[0] = 0;
            if (session->GetMsgStoresTable(0, &table) == 0 && Module.HrQueryAllRows(table, &columns, null, null, 0, &rows) == 0)
            {
                for (uint i = 0; i < rows->cRows; i++)
                {
                    // Each row carries the one requested column, PR_ENTRYID, in lpProps[0].
                    _SBinary eid = (&rows->aRow)[i].lpProps[0].Value.bin;
                    IMsgStore* store = null;
                    // A store that fails to open is skipped and adds nothing to the length.
                    if (session->OpenMsgStore(0, eid.cb, (_ENTRYID*)eid.lpb, null, MAPI_BEST_ACCESS, &store) != 0)
                        continue;
                    _SPropValue* root = null;
                    if (Module.HrGetOneProp((IMAPIProp*)store, PR_IPM_SUBTREE_ENTRYID, &root) == 0)
                    {
                        // Each store costs two characters per byte of both IDs plus one for ';'. A
                        // 24-byte root ID and a 100-byte store ID give 48 + 200 + 1 = 249. The
                        // total leaves out the terminator, so the buffer needs one byte more.
                        length += (int)(2 * root->Value.bin.cb + 2 * eid.cb + 1);
                        if (output != null)
                        {
                            sbyte* end = output + Module.strlen(output);
                            Module.HexFromBin(root->Value.bin.lpb, (int)root->Value.bin.cb, end);
                            // The store ID's hex is written right after the root's 2*cb
                            // characters, over the root's terminator, so the two form one run.
                            // strcat then finds the new end and adds ';'.
                            Module.HexFromBin(eid.lpb, (int)eid.cb, end + 2 * root->Value.bin.cb);
                            Module.strcat(output, separator);
                        }
                        Module.MAPIFreeBuffer(root);
                    }
                    store->Release();
                }
                Module.FreeProws(rows);
            }
            if (table != null)
                table->Release();
            // When the table cannot be read, the result is 0, not -1. Only a failed logon gives
            // -1.
            this.CloseMAPISession(session);
            return length;
        }

        public int GetLengthEntryPropertiesID_Class()
        {
            // A failed logon (-1) is reported as 0, so a caller allocates nothing.
            int length = this.MsgStoresTable(null);
            return length < 0 ? 0 : length;
        }

        public bool GetMsgStoresTable_Class(sbyte* entryPropertiesIDs)
        {
            // This is true whenever a logon succeeded, even when no store was listed. The buffer
            // must be sized from GetLengthEntryPropertiesID_Class plus one.
            return this.MsgStoresTable(entryPropertiesIDs) >= 0;
        }

        public int GetLengthPSTpath_Class(sbyte* StoreEntryID)
        {
            int length = 0;
            _SPropValue* prop;
            // Store-only open, so GetProp reads PR_PST_PATH from the store itself. A store without
            // that property gives 0.
            if (this.Open(StoreEntryID, null) && (prop = this.GetProp(PR_PST_PATH)) != null)
            {
                // The length excludes the terminator. GetPSTpath_Class copies with lstrcpyA, so
                // its buffer needs one byte more.
                length = (int)Module.strlen(prop->Value.lpszA);
                Module.MAPIFreeBuffer(prop);
            }
            // Close runs on every path, including a failed Open, because it skips fields that are
            // null.
            this.Close();
            return length;
        }

        public bool GetPSTpath_Class(sbyte* StoreEntryID, sbyte* PSTPath)
        {
            bool ok = false;
            _SPropValue* prop;
            if (this.Open(StoreEntryID, null) && (prop = this.GetProp(PR_PST_PATH)) != null)
            {
                Module.lstrcpyA(PSTPath, prop->Value.lpszA);
                Module.MAPIFreeBuffer(prop);
                ok = true;
            }
            this.Close();
            return ok;
        }

        public bool IsMSPST_Class(sbyte* lpStoreEID)
        {
            bool ok = false;
            _SPropValue* prop;
            if (this.Open(lpStoreEID, null) && (prop = this.GetProp(PR_MDB_PROVIDER)) != null)
            {
                // fixed pins the managed UID array so memcmp can read it. The provider value must
                // be exactly 16 bytes and equal to it byte for byte.
                fixed (byte* uid = Mapi32.MSPST_UID_PROVIDER)
                    ok = prop->Value.bin.cb == 16 && Module.memcmp(prop->Value.bin.lpb, uid, 16) == 0;
                Module.MAPIFreeBuffer(prop);
            }
            this.Close();
            return ok;
        }

        /// <summary>Characters needed for the property: 2 per byte of a binary one (it is read back as hex), the length of a string.</summary>
        public int GetLengthFolderEID_Class(uint Property, sbyte* StoreID, sbyte* EntryID)
        {
            int length = 0;
            _SPropValue* prop;
            if (this.Open(StoreID, EntryID) && (prop = this.GetProp(Property)) != null)
            {
                // A 24-byte binary ID gives 48, and a string gives its strlen. Any other type
                // gives 0 even though the property exists.
                length = (Property & 0xFFFF) == PT_BINARY ? (int)(2 * prop->Value.bin.cb) : (Property & 0xFFFF) == PT_STRING8 ? (int)Module.strlen(prop->Value.lpszA) : 0;
                Module.MAPIFreeBuffer(prop);
            }
            this.Close();
            return length;
        }

        /// <summary>A binary property comes back in hex, a string one as it is.</summary>
        public bool ReadMapiPropertyFromFolder_Class(uint Property, sbyte* StoreID, sbyte* EntryID, sbyte* entryFolderIDs)
        {
            bool ok = false;
            _SPropValue* prop;
            if (this.Open(StoreID, EntryID) && (prop = this.GetProp(Property)) != null)
            {
                // For a binary property, the buffer needs 2*cb + 1 characters, because HexFromBin
                // adds a terminator. For a string it needs strlen + 1.
                if ((Property & 0xFFFF) == PT_BINARY)
                    Module.HexFromBin(prop->Value.bin.lpb, (int)prop->Value.bin.cb, entryFolderIDs);
                else if ((Property & 0xFFFF) == PT_STRING8)
                    Module.lstrcpyA(entryFolderIDs, prop->Value.lpszA);
                // Other types return false although the property was found, and the buffer is left
                // untouched.
                ok = (Property & 0xFFFF) == PT_BINARY || (Property & 0xFFFF) == PT_STRING8;
                Module.MAPIFreeBuffer(prop);
            }
            this.Close();
            return ok;
        }

        /// <summary>A binary property is given in hex, a string one as it is.</summary>
        public bool WriteMapiPropertyFromFolder_Class(uint Property, sbyte* Value, sbyte* StoreID, sbyte* EntryID)
        {
            bool ok = false;
            // A null Value skips the write, and Close still runs below.
            if (Value != null && this.Open(StoreID, EntryID))
            {
                _SPropValue prop;
                prop.ulPropTag = Property;
                prop.dwAlignPad = 0;
                // The union is cleared through li before the member that fits the type is set.
                prop.Value.li = 0;
                byte* bin = null;
                if ((Property & 0xFFFF) == PT_BINARY)
                {
                    // Hex turns into binary here: "0A1B" gives cb = 2 with bytes 0x0A and 0x1B.
                    prop.Value.bin.cb = Module.strlen(Value) / 2;
                    Module.MAPIAllocateBuffer(prop.Value.bin.cb + 1, (void**)&bin);
                    prop.Value.bin.lpb = bin;
                    ok = Module.FBinFromHex(Value, bin) != 0;
                }
                else
                {
                    // A string value is passed through as it is, without copying.
                    prop.Value.lpszA = Value;
                    // Types other than binary or string are refused here, so SetProps is never
                    // reached for them.
                    ok = (Property & 0xFFFF) == PT_STRING8;
                }
                // Because of the short-circuit, SetProps runs only after a successful hex
                // conversion or for a string tag.
                ok = ok && this._folder->SetProps(1, &prop, null) == 0;
                Module.MAPIFreeBuffer(bin);
            }
            this.Close();
            return ok;
        }

        public bool IsPropertyInFolder_Class(uint Property, sbyte* StoreID, sbyte* EntryID)
        {
            bool ok = false;
            _SPropValue* prop;
            if (this.Open(StoreID, EntryID) && (prop = this.GetProp(Property)) != null)
            {
                // Only presence counts; the value is freed unread.
                Module.MAPIFreeBuffer(prop);
                ok = true;
            }
            this.Close();
            return ok;
        }

        public bool DeletePropertyInFolder_Class(uint Property, sbyte* StoreID, sbyte* EntryID)
        {
            bool ok = false;
            if (this.Open(StoreID, EntryID))
            {
                _SPropTagArray tags;
                tags.cValues = 1;
                tags.aulPropTag[0] = Property;
                // No problem array is requested, so the result reflects only whether the
                // DeleteProps call itself succeeded.
                ok = this._folder->DeleteProps(&tags, null) == 0;
            }
            this.Close();
            return ok;
        }

        /// <summary>A PT_BOOLEAN property gets Value != 0.</summary>
        public bool WriteIntPropertyToFolder_Class(uint Property, int Value, sbyte* StoreID, sbyte* EntryID)
        {
            bool ok = false;
            if (this.Open(StoreID, EntryID))
            {
                _SPropValue prop;
                prop.ulPropTag = Property;
                prop.dwAlignPad = 0;
                prop.Value.li = 0;
                // Booleans are stored as 0 or 1, so a Value of 5 becomes 1. Otherwise the int goes
                // into Value.l unchanged.
                if ((Property & 0xFFFF) == PT_BOOLEAN)
                    prop.Value.b = (ushort)(Value != 0 ? 1 : 0);
                else
                    prop.Value.l = Value;
                ok = this._folder->SetProps(1, &prop, null) == 0;
            }
            this.Close();
            return ok;
        }

        public bool WriteStringPropertyToFolder_Class(uint Property, sbyte* Value, sbyte* StoreID, sbyte* EntryID)
        {
            // The type check comes first, so a non-string tag returns false before any logon.
            return (Property & 0xFFFF) == PT_STRING8 && this.WriteMapiPropertyFromFolder_Class(Property, Value, StoreID, EntryID);
        }

        /// <summary>The value of a PT_LONG or PT_BOOLEAN property; 0 when absent.</summary>
        public int ReadPropertyFromFolderAsInt_Class(uint Property, sbyte* StoreID, sbyte* EntryID)
        {
            int value = 0;
            _SPropValue* prop;
            if (this.Open(StoreID, EntryID) && (prop = this.GetProp(Property)) != null)
            {
                // A boolean reads as its stored value and a long as it is; other types give 0. A
                // missing property also gives 0, so 0 cannot tell a cleared flag from an absent
                // one.
                value = (Property & 0xFFFF) == PT_BOOLEAN ? prop->Value.b : (Property & 0xFFFF) == PT_LONG ? prop->Value.l : 0;
                Module.MAPIFreeBuffer(prop);
            }
            this.Close();
            return value;
        }

        /// <summary>Copies a string property (a PT_LONG one in decimal) into Result; returns its length, 0 when absent.</summary>
        public int ReadPropertyFromFolderAsString_Class(uint Property, sbyte* StoreID, sbyte* EntryID, sbyte* Result)
        {
            int length = 0;
            _SPropValue* prop;
            if (this.Open(StoreID, EntryID) && (prop = this.GetProp(Property)) != null)
            {
                // Result needs room for the string plus its terminator. For a long it needs up to
                // 12 characters, as with "-2147483648".
                if ((Property & 0xFFFF) == PT_STRING8)
                    Module.lstrcpyA(Result, prop->Value.lpszA);
                else if ((Property & 0xFFFF) == PT_LONG)
                    Module._itoa(prop->Value.l, Result, 10);
                else
                    Result[0] = 0;
                // The length is measured from what was written, so an unsupported type returns 0,
                // the same as an absent property.
                length = (int)Module.strlen(Result);
                Module.MAPIFreeBuffer(prop);
            }
            this.Close();
            return length;
        }

        /// <summary>
        /// Writes the folder's backup settings; all false with no PST file removes them, so the
        /// folder falls back to its parent's.
        /// </summary>
        public bool WritePropertiesToFolder_Class(sbyte* StoreID, sbyte* EntryID, sbyte* RootStoreID, sbyte* RootEntryID, bool BackupMyFolder, bool ExcludeAttachments, bool AddInfo, bool IncludeSubfolders, sbyte* PstFile, bool DoNotBackup)
        {
            bool ok = false;
            if (this.Open(StoreID, EntryID))
            {
                // All flags cleared with no PST file counts as removal rather than storing zeros.
                if (!BackupMyFolder && !ExcludeAttachments && !AddInfo && !IncludeSubfolders && PstFile == null && !DoNotBackup)
                {
                    // Seven uints hold the count plus six tags. The standard struct declares room
                    // for one tag, so a larger stack buffer is used through a cast.
                    uint* buffer = stackalloc uint[7];
                    _SPropTagArray* tags = (_SPropTagArray*)buffer;
                    tags->cValues = 6;
                    tags->aulPropTag[0] = PR_BACKUPMYFOLDER;
                    tags->aulPropTag[1] = PR_BACKUPMYFOLDER_EXCLUDEATT;
                    tags->aulPropTag[2] = PR_BACKUPMYFOLDER_ADDINFO;
                    tags->aulPropTag[3] = PR_BACKUPMYFOLDER_INCLUDESUB;
                    tags->aulPropTag[4] = PR_BACKUPMYFOLDER_PSTFILE;
                    tags->aulPropTag[5] = PR_BACKUPMYFOLDER_NOBACKUP;
                    ok = this._folder->DeleteProps(tags, null) == 0;
                }
                else
                {
                    // PSTFILE is placed last so that SetProps can be given 5 and leave it out when
                    // PstFile is null.
                    _SPropValue* props = stackalloc _SPropValue[6];
                    props[0].ulPropTag = PR_BACKUPMYFOLDER;
                    // The first three flags are long properties holding 1 or 0 in Value.l.
                    // INCLUDESUB and NOBACKUP are booleans in Value.b.
                    props[0].Value.l = BackupMyFolder ? 1 : 0;
                    props[1].ulPropTag = PR_BACKUPMYFOLDER_EXCLUDEATT;
                    props[1].Value.l = ExcludeAttachments ? 1 : 0;
                    props[2].ulPropTag = PR_BACKUPMYFOLDER_ADDINFO;
                    props[2].Value.l = AddInfo ? 1 : 0;
                    props[3].ulPropTag = PR_BACKUPMYFOLDER_INCLUDESUB;
                    props[3].Value.b = (ushort)(IncludeSubfolders ? 1 : 0);
                    props[4].ulPropTag = PR_BACKUPMYFOLDER_NOBACKUP;
                    props[4].Value.b = (ushort)(DoNotBackup ? 1 : 0);
                    props[5].ulPropTag = PR_BACKUPMYFOLDER_PSTFILE;
                    props[5].Value.lpszA = PstFile;
                    // With PstFile null, a PSTFILE value the folder already has is left as it was.
                    ok = this._folder->SetProps(PstFile != null ? 6u : 5u, props, null) == 0;
                }
            }
            this.Close();
            return ok;
        }

        /// <summary>
        /// Each flag as '0' or '1' in its buffer, the strings copied; a property the folder lacks
        /// leaves its buffer as it is. 0 when the folder was read, else the failure.
        /// </summary>
        public int ReadPropertiesFromFolder_Class(sbyte* StoreID, sbyte* EntryID, sbyte* BackupMyFolder, sbyte* ExcludeAttachments, sbyte* AddInfo, sbyte* LastDate, sbyte* FolderSize, sbyte* IncludeSubfolders, sbyte* PstFile, sbyte* DoNotBackup)
        {
            // -1 means that the store or folder could not be opened.
            int result = -1;
            if (this.Open(StoreID, EntryID))
            {
                // Nine uints hold the count plus eight tags.
                uint* buffer = stackalloc uint[9];
                _SPropTagArray* tags = (_SPropTagArray*)buffer;
                tags->cValues = 8;
                tags->aulPropTag[0] = PR_BACKUPMYFOLDER;
                tags->aulPropTag[1] = PR_BACKUPMYFOLDER_EXCLUDEATT;
                tags->aulPropTag[2] = PR_BACKUPMYFOLDER_ADDINFO;
                tags->aulPropTag[3] = PR_BACKUPMYFOLDER_LASTDATE;
                tags->aulPropTag[4] = PR_BACKUPMYFOLDER_FOLDERSIZE;
                tags->aulPropTag[5] = PR_BACKUPMYFOLDER_INCLUDESUB;
                tags->aulPropTag[6] = PR_BACKUPMYFOLDER_PSTFILE;
                tags->aulPropTag[7] = PR_BACKUPMYFOLDER_NOBACKUP;
                // outputs[i] is the buffer for tags->aulPropTag[i]; both lists share one order.
                sbyte** outputs = stackalloc sbyte*[8];
                outputs[0] = BackupMyFolder;
                outputs[1] = ExcludeAttachments;
                outputs[2] = AddInfo;
                outputs[3] = LastDate;
                outputs[4] = FolderSize;
                outputs[5] = IncludeSubfolders;
                outputs[6] = PstFile;
                outputs[7] = DoNotBackup;
                uint count = 0;
                _SPropValue* props = null;
                int hr = this._folder->GetProps(tags, 0, &count, &props);
                // MAPI_W_ERRORS_RETURNED means some properties are missing. Those come back with
                // an error type in their tag, so the tag check below skips them.
                if (hr == 0 || hr == Mapi32.MAPI_W_ERRORS_RETURNED)
                {
                    for (uint i = 0; i < count; i++)
                    {
                        // A null buffer also skips its property, so a caller may ask for only some
                        // values.
                        if (props[i].ulPropTag != tags->aulPropTag[i] || outputs[i] == null)
                            continue;
                        // The strings (LASTDATE, FOLDERSIZE, PSTFILE) are copied as they are. The
                        // flags become "0" or "1", so a stored long of 5 gives "1".
                        if ((props[i].ulPropTag & 0xFFFF) == PT_STRING8)
                            Module.lstrcpyA(outputs[i], props[i].Value.lpszA);
                        else if ((props[i].ulPropTag & 0xFFFF) == PT_BOOLEAN)
                            Module._itoa(props[i].Value.b != 0 ? 1 : 0, outputs[i], 10);
                        else
                            Module._itoa(props[i].Value.l != 0 ? 1 : 0, outputs[i], 10);
                    }
                    result = 0;
                }
                else
                    result = hr;
                Module.MAPIFreeBuffer(props);
            }
            this.Close();
            return result;
        }

        /// <summary>
        /// Writes the profile names, each followed by ';', into list and the default profile's
        /// name into defaultName (either may be null); returns the length of the list.
        /// </summary>
        private int ProfileList(sbyte* list, sbyte* defaultName)
        {
            IProfAdmin* profAdmin = null;
            IMAPITable* table = null;
            _SRowSet* rows = null;
            int length = 0;
            sbyte* separator = stackalloc sbyte[2];
            separator[0] = (sbyte)';';
            separator[1] = 0;
            // Both outputs start empty, so strcat can append to the list and a missing default
            // leaves an empty name.
            if (list != null)
                list[0] = 0;
            if (defaultName != null)
                defaultName[0] = 0;
            // Only MAPIInitialize is needed, not a logon. The result is 0 when MAPI cannot start.
            if (Module.MAPIInitialize(null) != 0)
                return 0;
            if (Module.MAPIAdminProfiles(0, &profAdmin) == 0)
            {
                // Three uints hold the count plus two tags.
                uint* buffer = stackalloc uint[3];
                _SPropTagArray* columns = (_SPropTagArray*)buffer;
                columns->cValues = 2;
                columns->aulPropTag[0] = PR_DISPLAY_NAME;
                columns->aulPropTag[1] = PR_DEFAULT_PROFILE;
                if (profAdmin->GetProfileTable(0, &table) == 0 && Module.HrQueryAllRows(table, columns, null, null, 0, &rows) == 0)
                {
                    for (uint i = 0; i < rows->cRows; i++)
                    {
                        _SPropValue* props = (&rows->aRow)[i].lpProps;
                        // Each profile adds its name plus one for ';'. Profiles "A" and "Work"
                        // give 2 + 5 = 7, for the list "A;Work;".
                        length += (int)Module.strlen(props[0].Value.lpszA) + 1;
                        if (list != null)
                        {
                            Module.strcat(list, props[0].Value.lpszA);
                            Module.strcat(list, separator);
                        }
                        // The tag check skips rows where PR_DEFAULT_PROFILE came back as an error
                        // instead of a value.
                        if (defaultName != null && props[1].ulPropTag == PR_DEFAULT_PROFILE && props[1].Value.b != 0)
                            Module.lstrcpyA(defaultName, props[0].Value.lpszA);
                    }
                    Module.FreeProws(rows);
                }
                if (table != null)
                    table->Release();
                profAdmin->Release();
            }
            // This balances the MAPIInitialize above on every path after it succeeded.
            Module.MAPIUninitialize();
            return length;
        }

        /// <summary>Fills ProfileList with "name;" per profile; returns how many profiles.</summary>
        public int RetrieveMAPIProfiles_Class(sbyte* ProfileList)
        {
            // The count is taken from the text, not from the returned length: "A;Work;" holds two
            // ';', so there are two profiles.
            this.ProfileList(ProfileList, null);
            int count = 0;
            for (sbyte* c = ProfileList; *c != 0; c++)
                if (*c == ';')
                    count++;
            return count;
        }

        /// <summary>The buffer size RetrieveMAPIProfiles and GetDefaultMAPIProfile need, terminator included.</summary>
        public int GetMAPIProfilesSize_Class()
        {
            // The +1 is for the terminator. The default name is one entry of the list, so the same
            // size covers it.
            return this.ProfileList(null, null) + 1;
        }

        /// <summary>Copies the default profile's name (buffer sized by GetMAPIProfilesSize); returns its length, 0 when none.</summary>
        public int GetDefaultMAPIProfile_Class(sbyte* DefaultProfile)
        {
            // ProfileList empties DefaultProfile first, so a result of 0 means no profile was
            // flagged default.
            this.ProfileList(null, DefaultProfile);
            return (int)Module.strlen(DefaultProfile);
        }
    }
}
