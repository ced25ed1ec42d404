// OPST.cs: implementation for the PSTStationBackup.OPST class and related classes/interfaces

namespace PSTStationBackup
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;

    /* ---------- class OPST ----------*/
    
    public unsafe class OPST
    {
        // Tracer
        public WeltaLio.FensaVik AOMTrace;

        // Log Tracer
        public PSTStationCore.LogPSTTreated _pstLog;
        public string _PSTName;

        // target
        public string _backupPath;
        public string _targetDirectory;
        public string _backupName;

        // mail store/session
        public IMsgStore       * _msgStore;
        /// <summary>
        /// This entry-ID buffer is owned by this object: ReleaseMsgStore frees lpb with
        /// MAPIFreeBuffer, so the buffer must come from a MAPI allocation.
        /// </summary>
        public _SBinary          _msgStoreEID;

        // directory/folders
        public IMAPIFolder     * _rootMAPIFolder;
        /// <summary>
        /// Freed and nulled by ReleaseMsgStore, not by ReleaseMAPIFolder, even though it goes with
        /// the root folder.
        /// </summary>
        public _SBinary          _rootMAPIFolderEID;

        /// <summary>
        /// Also freed through MAPIFreeBuffer in ReleaseMsgStore and reset to null afterwards.
        /// </summary>
        public _MAPIUID*         _MAPI_SERVICE_UID;

        public uint              _accessFlags;
        public PSTStationBackup.EIDs _EIDsToBackup;

        public PSTStationBackup.AsyncItemCount _aSyncCountItem;
        public bool _backupAllPST;
        public bool _onlyKnownEIDs;
        public bool _OverwriteBackup;
        public string _defaultTargetPST;
        public bool _ConstructPath;

        public OPST(WeltaLio.FensaVik AOMTrace)
        {
            this.AOMTrace = AOMTrace;
            // Created here so that ReleaseMsgStore can walk and clear the list without a null
            // check.
            this._EIDsToBackup = new EIDs(AOMTrace);
        }

        /// <summary>
        /// Releases the root folder of the PST
        /// </summary>
        public int ReleaseMAPIFolder()
        {
            // Releases this object's COM reference and nulls the pointer, so a second call does
            // nothing; the method always returns 0.
            if (this._rootMAPIFolder != null)
                this._rootMAPIFolder->Release();
            this._rootMAPIFolder = null;
            return 0;
        }

        /// <summary>
        /// Releases the message store and the MAPI buffers kept with it
        /// </summary>
        public int ReleaseMsgStore()
        {
            // Leaves _rootMAPIFolder alone; PSTArray.ReleaseAllMAPIObjects calls ReleaseMAPIFolder
            // first, so the folder is released before the store.
            if (this._msgStore != null)
                this._msgStore->Release();
            this._msgStore = null;
            Module.MAPIFreeBuffer(this._msgStoreEID.lpb);
            Module.MAPIFreeBuffer(this._rootMAPIFolderEID.lpb);
            Module.MAPIFreeBuffer(this._MAPI_SERVICE_UID);
            // Nulling each pointer after freeing it keeps a later free or use from reaching memory
            // already returned to MAPI.
            this._msgStoreEID.lpb = null;
            this._rootMAPIFolderEID.lpb = null;
            this._MAPI_SERVICE_UID = null;
            // Each EID's lpb is freed before Clear drops the entries, so every EID in the list
            // must own a MAPI-allocated buffer.
            for (int i = 0; i < this._EIDsToBackup.Count; i++)
                Module.MAPIFreeBuffer(this._EIDsToBackup.GetAt(i)._EID.lpb);
            this._EIDsToBackup.Clear();
            return 0;
        }
    }

    /* ---------- class PSTArray ----------*/

    public class PSTArray : System.Collections.Hashtable
    {
        /// <summary>
        /// This cursor is shared by GetFirst and GetNext, so only one walk over the values can run
        /// at a time.
        /// </summary>
        private System.Collections.IEnumerator valuesEnumerator;
        private WeltaLio.FensaVik AOMTrace;
        public PSTArray(WeltaLio.FensaVik AOMTrace)
        {
            this.AOMTrace = AOMTrace;
        }

        public void AddPST(string pstName, PSTStationBackup.OPST target)
        {
            // Hashtable.Add throws on a duplicate or null name; the exception is not caught here,
            // so TRACE_EXIT is skipped.
            this.AOMTrace.TRACE_ENTER();
            this.Add(pstName, target);
            this.AOMTrace.TRACE_EXIT();
        }

        public PSTStationBackup.OPST GetFirst()
        {
            this.AOMTrace.TRACE_ENTER();
            // Each GetFirst restarts the walk, and GetNext needs a prior GetFirst to have an
            // enumerator to advance. Adding or removing entries between calls makes the next
            // MoveNext throw.
            this.valuesEnumerator = this.Values.GetEnumerator();
            object current;
            OPST pst = null;
            if(this.valuesEnumerator.MoveNext())
            {
                current = this.valuesEnumerator.Current;
                if(current != null)
                {
                    pst = current as OPST;
                }
            }
            this.AOMTrace.TRACE_EXIT();
            return pst;
        }

        public PSTStationBackup.OPST GetNext()
        {
            this.AOMTrace.TRACE_ENTER();
            object current;
            OPST pst = null;
            // Returns null once the values run out, which ends a GetFirst/GetNext loop; values
            // come in hash order, not insertion order.
            if(this.valuesEnumerator.MoveNext())
            {
                current = this.valuesEnumerator.Current;
                if(current != null)
                {
                    pst = current as OPST;
                }
            }
            this.AOMTrace.TRACE_EXIT();
            return pst;
        }

        public PSTStationBackup.OPST GetPST(int index)
        {
            this.AOMTrace.TRACE_ENTER();
            uint steps;
            System.Collections.IEnumerator enumerator = this.Values.GetEnumerator();
            if(0 <= index)
            {
                // Takes index + 1 MoveNext calls because an enumerator starts before the first
                // value: index 2 gives three steps and lands on the third value.
                steps = (uint) (index + 1);
                do
                {
                    enumerator.MoveNext();
                    steps--;
                }
                while(steps > 0);
            }
            PSTStationBackup.OPST pst = null;
            object current = enumerator.Current;
            if(current != null)
            {
                pst = current as OPST;
            }
            this.AOMTrace.TRACE_EXIT();
            return pst;
        }

        public PSTStationBackup.OPST GetPSTFromName(string pstName)
        {
            this.AOMTrace.TRACE_ENTER();
            object value;
            OPST pst = null;
            try
            {
                // The indexer gives null for a missing name; a null name throws and is caught
                // below, which also gives null.
                value = this[pstName];
                if(value != null)
                {
                    pst = value as OPST;
                }
            }
            catch(Exception e)
            {
                this.AOMTrace.TRACE_EXIT(e.Message);
                return null;
            }
            this.AOMTrace.TRACE_EXIT();
            return pst;
        }

        public int ReleaseFolders()
        {
            this.AOMTrace.TRACE_ENTER();
            System.Collections.IEnumerator enumerator = this.Values.GetEnumerator();
            int ret = 0;
            if(enumerator.MoveNext())
            {
                do
                {
                    object current = enumerator.Current;
                    if(current != null)
                    {
                        PSTStationBackup.OPST pst = (OPST)current;
                        // ret holds only the last folder's result, and it stays 0 for an empty
                        // table.
                        ret = pst.ReleaseMAPIFolder();
                    }
                }
                while(enumerator.MoveNext());
            }
            this.AOMTrace.TRACE_EXIT();
            return ret;
        }

        public int ReleaseAllMAPIObjects()
        {
            this.AOMTrace.TRACE_ENTER();
            System.Collections.IEnumerator enumerator = this.Values.GetEnumerator();
            int ret = 0;
            if(enumerator.MoveNext())
            {
                do
                {
                    object current = enumerator.Current;
                    if(current != null)
                    {
                        PSTStationBackup.OPST pst = (OPST)current;
                        // Releases the folder before the store for each entry; the OPST objects
                        // stay in the table, now holding null pointers.
                        pst.ReleaseMAPIFolder();
                        ret = pst.ReleaseMsgStore();
                    }
                }
                while(enumerator.MoveNext());
            }
            this.AOMTrace.TRACE_EXIT();
            return ret;
        }
    }
}
