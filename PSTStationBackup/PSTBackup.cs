using WeltaLio;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PSTStationCore;
namespace PSTStationBackup
{
    using System;

    /*------------------ class PSTBackup ----------------------*/

    /// <summary>
    /// This class realizes the backup in either corporate/consumer or demo
    /// </summary>

    unsafe public partial class PSTBackup
    {
        private string _refreshEventString;
        private WeltaLio.FensaVik AOMTrace;
        private PSTStationCore.LogPSTTreated[] _pstLogs;
        private PSTStationBackup.ToolBox    _toolbox;
        private bool           _isBackupRunning;
        private bool           _stop;
        private string         _pstFile;
        private sbyte*         _pstDisplayName;
        private string         _chaine1;
        private string         _chaine2;
        private string         _backupFolder;
        private string         _pstFilepath;
        private string         _backupPstFileName;
        private PSTStationBackup.OPST _currentPSTSource;
        private PSTStationBackup.PSTArray _pstSources;
        private PSTStationBackup.PSTArray _pstTargetArray;
        private IMAPISession * _lpMAPISession;
        private bool           _readOnly;
        private bool           _bMAPIInitialized;
        private int            _typeBackup;

        private bool _bCorporate;
        private bool _bDemo;
        private int _iMaxDemoFolder;
        private int _iDemoFolderCount;
        private int _iMaxDemoItems;
        private int _iDemoItemsCount;
        private int _iCurrentSize;
        private int _iIntervalCount;
        private TimeSpan _iStartTimeSpan;
        private int _iCurrentTotalPSTsSize;
        private int _iTotalPSTsSize;
        private TimeSpan _iLogStartedTimeSpan;
        private void* _hRefreshEvent;
        private string _profileName;
        private string _sourcePSTDisplayName;

        public PSTBackup(WeltaLio.FensaVik AOMTraceObject, [MarshalAs(UnmanagedType.U1)] bool CorporateMode, [MarshalAs(UnmanagedType.U1)] bool DemoMode, string refreshEventString)
        {
            // Backup type 0 is passed here; PSTMigrate passes 1.
            this.Initialize(AOMTraceObject, 0, CorporateMode, DemoMode, refreshEventString);
        }

        /// <summary>
        /// Checks whether the calling application has set the variable _stop to true
        /// </summary>
        /// <returns></returns>
        private bool Stop()
        {
            return this._stop;
        }

        /// <summary>
        /// If avaliable, returns the PSDK IMAPIFolder EntryID
        /// </summary>
        /// <param name="mapiDB">mail store</param>
        /// <param name="entryID">returned entry ID</param>
        /// <returns>return the HRESULT of the IMAPIFolder::QueryInterface routine</returns>
        unsafe private int GetEntryID(IMsgStore* mapiDB, _SBinary* entryID)
        {
            // The message store pointer is reinterpreted as a folder pointer, so the folder
            // overload reads the store's own entry ID.
            return this.GetEntryID((IMAPIFolder*) mapiDB, entryID);
        }

        /// <summary>
        /// Gets the display name
        /// </summary>
        /// <param name="mapiStore">mail store</param>
        /// <param name="displayName">pointer to the returned display name</param>
        /// <returns>The HRESULT value returned by IMAPIFolder::GetProps</returns>
        unsafe private int GetDisplayName(IMsgStore* mapiStore, sbyte* displayName)
        {
            // Same pointer reinterpretation as GetEntryID.
            return this.GetDisplayName((IMAPIFolder*)mapiStore, displayName);
        }
    }
}
