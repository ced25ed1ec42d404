namespace PSTStationBackup
{
    using System;
    using System.Runtime.Remoting;
    using System.Threading;

    /* ---------- class AsyncItemCount ----------*/

    /// <summary>
    /// Counts how many items have to be backuped/migrated
    /// </summary>

    public unsafe partial class AsyncItemCount
    {
        private WeltaLio.FensaVik AOMTrace;
        public int _hRes;
        private ThreadStart pThread;
        private Thread      oThread;
        private EIDs _EIDs;
        private IMsgStore* _msgStore;
        private int _currentItemCount;
        private bool _firstFold;
        private bool _recurseSubFolders;

        public AsyncItemCount(WeltaLio.FensaVik AOMTraceObject, IMsgStore* msgStore, PSTStationBackup.EIDs eids)
        {
            this.AOMTrace = AOMTraceObject;
            this._msgStore = msgStore;
            this._EIDs = eids;
        }

        /// <summary>
        /// Create and launch the asynchrone thread that will be used to count items
        /// </summary>
        /// <returns>bool for success</returns>
        public bool Launch()
        {
            try
            {
                // The count runs on its own thread, so Launch returns at once and the result is
                // read later from the shared fields.
                this.pThread = new ThreadStart(this.GetElementCountThread);
                this.oThread = new Thread(this.pThread);
                this.oThread.Start();
            }
            catch(Exception e)
            {
                this.AOMTrace.TRACE_ERROR(e.Message);
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Kill the thread
        /// </summary>
        /// <returns>bool for success</returns>
        public bool Kill()
        {
            if(this.oThread != null)
            {
                // Abort raises ThreadAbortException in the counter thread; Join waits until it has
                // finished unwinding. This returns true even when no thread was launched.
                this.oThread.Abort();
                this.oThread.Join();
            }
            return true;
        }
    }
}
