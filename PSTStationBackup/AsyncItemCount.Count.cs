/*
 * Counts, on a thread of its own, the messages each marked folder will copy, so progress can be
 * shown as a percentage. GetElementCountThread walks the EIDs with the shared _msgStore. For each
 * folder it decides whether to recurse, sets _recurseSubFolders and resets _currentItemCount.
 * CountFolder then adds contents-table row counts into that counter, recursing through the
 * hierarchy, before the total is stored on the EID.
 */
namespace PSTStationBackup
{
    using System.Threading;

    public unsafe partial class AsyncItemCount
    {
        private const uint PR_ENTRYID = 0x0FFF0102, PR_IPM_SUBTREE_ENTRYID = 0x35E00102;
        private const uint PR_BACKUPMYFOLDER_INCLUDESUB = 0x7008000B, PR_BACKUPMYFOLDER_NOBACKUP = 0x7009000B;
        private const uint MAPI_BEST_ACCESS = 0x10;

        /// <summary>
        /// Counts the items of each EID's folder into EID._nbMaxItems: the whole tree for the
        /// store's root folder, the subfolders too when the folder includes them
        /// </summary>
        public void GetElementCountThread()
        {
            _SPropValue* root = null;
            try
            {
                // The root ID is read once. If it cannot be read, root stays null and only
                // INCLUDESUB decides recursion.
                this._hRes = Module.HrGetOneProp((IMAPIProp*)this._msgStore, PR_IPM_SUBTREE_ENTRYID, &root);
                for (int i = 0; i < this._EIDs.Count; i++)
                {
                    EID eid = this._EIDs.GetAt(i);
                    IMAPIFolder* folder = null;
                    uint objType = 0;
                    // A folder that cannot be opened gets 0, which keeps its progress at 0% until
                    // it is done.
                    if (this._msgStore->OpenEntry(eid._EID.cb, (_ENTRYID*)eid._EID.lpb, null, MAPI_BEST_ACCESS, &objType, (IUnknown**)&folder) != 0)
                    {
                        eid._nbMaxItems = 0;
                        continue;
                    }
                    _SPropValue* includeSub = null;
                    // The store's top folder always recurses; other folders follow their
                    // INCLUDESUB flag. Because of the short-circuit, INCLUDESUB is only fetched
                    // when the IDs differ.
                    this._recurseSubFolders = (root != null && root->Value.bin.cb == eid._EID.cb && Module.memcmp(root->Value.bin.lpb, eid._EID.lpb, eid._EID.cb) == 0)
                        || (Module.HrGetOneProp((IMAPIProp*)folder, PR_BACKUPMYFOLDER_INCLUDESUB, &includeSub) == 0 && includeSub->Value.b != 0);
                    Module.MAPIFreeBuffer(includeSub);
                    this._currentItemCount = 0;
                    this._hRes = this.CountFolder(folder);
                    // The total is published only after the whole count, so a reader sees either
                    // the old value or the final one.
                    eid._nbMaxItems = this._currentItemCount;
                    folder->Release();
                }
            }
            catch (ThreadAbortException)
            {
            }
            finally
            {
                // The root value is freed in finally, so it is also freed when the thread is
                // aborted mid-count.
                Module.MAPIFreeBuffer(root);
            }
        }

        /// <summary>
        /// Adds the folder's items, then its subfolders' (those not marked "do not back up")
        /// </summary>
        private int CountFolder(IMAPIFolder* folder)
        {
            IMAPITable* table = null;
            uint count = 0;
            int hr = folder->GetContentsTable(0, &table);
            if (hr == 0)
            {
                table->GetRowCount(0, &count);
                table->Release();
            }
            // A contents table that fails to open adds 0, and its error is returned without
            // recursing.
            this._currentItemCount += (int)count;
            bool recurse = this._recurseSubFolders;
            if (!recurse || hr != 0 || folder->GetHierarchyTable(0, &table) != 0)
                return hr;
            _SRowSet* rows = null;
            _SPropTagArray columns;
            columns.cValues = 1;
            columns.aulPropTag[0] = PR_ENTRYID;
            if (Module.HrQueryAllRows(table, &columns, null, null, 0, &rows) == 0)
            {
                for (uint i = 0; i < rows->cRows; i++)
                {
                    _SBinary eid = (&rows->aRow)[i].lpProps[0].Value.bin;
                    IMAPIFolder* sub = null;
                    uint objType = 0;
                    _SPropValue* noBackup = null;
                    if (this._msgStore->OpenEntry(eid.cb, (_ENTRYID*)eid.lpb, null, MAPI_BEST_ACCESS, &objType, (IUnknown**)&sub) != 0)
                        continue;
                    // Subfolders without NOBACKUP, or with it false, are counted into the same
                    // counter. The results of these nested calls are not used.
                    if (Module.HrGetOneProp((IMAPIProp*)sub, PR_BACKUPMYFOLDER_NOBACKUP, &noBackup) != 0 || noBackup->Value.b == 0)
                        this.CountFolder(sub);
                    Module.MAPIFreeBuffer(noBackup);
                    sub->Release();
                }
                Module.FreeProws(rows);
            }
            table->Release();
            return hr;
        }
    }
}
