// EID.cs: implementation for the PSTStationBackup.EID class and related classes/interfaces

namespace PSTStationBackup
{
    using System;

    /* ---------- class EID ----------*/

    /// <summary>
    /// Represent an Exchange Object Identificator (EID)
    /// </summary>

    public class EID
    {
        public _SBinary _EID;
        public bool _treated;
        public int _nbMaxItems;
        public int _nbItemsBackuped;
        public DateTime _lastPercentUpdate;
        public PSTStationCore.LogPSTFolderDetail _folderLog;
        public EID()
        {
            // -1 marks a folder whose item count is not known yet; a counted folder holds zero or
            // more.
            this._nbMaxItems = -1;
            this._nbItemsBackuped = 0;
        }

    }

    /* ---------- class EIDs ----------*/

    public class EIDs : System.Collections.ArrayList
    {
        private WeltaLio.FensaVik AOMTrace;

        public EIDs(WeltaLio.FensaVik AOMTrace)
        {
            this.AOMTrace = AOMTrace;
        }
        /// <summary>
        /// Returns the PSTStationBackup.EID located at index position
        /// </summary>
        /// <param name="index"></param>
        /// <returns>PSTStationBackup.EID</returns>
        public PSTStationBackup.EID GetAt(int index)
        {
            EID eid = null;
            // Any failure, such as an index out of range, yields null instead of an exception, as
            // does an element that is not an EID.
            try
            {
                object value = this[index];
                if(value != null)
                {
                    eid = value as EID;
                }
            }
            catch(Exception)
            {
            }

            return eid;
        }
    }
}
