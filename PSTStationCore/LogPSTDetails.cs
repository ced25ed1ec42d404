/*
 * Stores per-PST log rows in the LogPSTDetail table and reads them back. Each row holds an info
 * string plus folder and element counts, taken before and after processing. Static methods read
 * the latest Jobs ID, a single detail row, every detail row, or every LogPSTFolderDetail row for a
 * PST ID. Instance methods insert the object as a new row or write its fields back. Every database
 * method opens its own OleDbMgr connection on DBMgr.DatabasePath. Once Open succeeds, each return
 * path closes that connection, and success and failure are reported through the AOMTrace
 * enter/exit calls.
 */
using System;
using System.Data;

namespace PSTStationCore
{
    public class LogPSTDetails
    {
        /// <summary>
        /// Primary key of this object's row. It is set by AddLogPSTDetailsToDB or by the internal
        /// setter, and is 0 until then. UpdateLogPSTDetailsToDB uses it in its WHERE clause.
        /// </summary>
        private int _logPSTDetailsID;
        private int _pstID;
        private string _pstInfo;
        private int _pstFolderCount;
        private int _pstEltCount;
        private int _pstAfterFolderCount;
        private int _pstAfterEltCount;

        /// <summary>
        /// Trace sink used by every instance method. It is not null-checked there, so instances
        /// need a non-null value passed at construction.
        /// </summary>
        private WeltaLio.FensaVik AOMTrace;

        /// <summary>
        /// Used when the after counts are not known yet; both are stored as -1.
        /// </summary>
        public LogPSTDetails(WeltaLio.FensaVik traces, int pstID, string info, int folderCount, int elementCount)
        {
            Initialize(traces, pstID, info, folderCount, elementCount, -1, -1);
        }
        public LogPSTDetails(WeltaLio.FensaVik traces, int pstID, string info, int folderCount, int elementCount, int afterFolderCount, int afterElementCount)
        {
            Initialize(traces, pstID, info, folderCount, elementCount, afterFolderCount, afterElementCount);
        }
        /// <summary>
        /// Shared by both constructors so that field assignment lives in one place. It does not
        /// touch _logPSTDetailsID.
        /// </summary>
        private void Initialize(WeltaLio.FensaVik traces, int pstID, string info, int folderCount, int elementCount,
            int afterFolderCount, int afterElementCount)
        {
            AOMTrace = traces;
            _pstID = pstID;
            _pstInfo = info;
            _pstFolderCount = folderCount;
            _pstEltCount = elementCount;
            _pstAfterFolderCount = afterFolderCount;
            _pstAfterEltCount = afterElementCount;
        }

        public string Info
        {
            get { return (_pstInfo); }
            // The trace is written first. The new value is then stored before UpdateInfo runs,
            // because UpdateInfo reads _pstInfo and _pstID from the fields rather than taking
            // parameters.
            set
            {
                AOMTrace.TRACE("LOG PSTDetails Info : " + value);
                _pstInfo = value;
                // update record immediately
                UpdateInfo();
            }
        }

        /// <summary>
        /// The four count setters change only memory. They reach the database only through
        /// UpdateLogPSTDetailsToDB or AddLogPSTDetailsToDB.
        /// </summary>
        public int FolderCount
        {
            get { return (_pstFolderCount); }
            set { _pstFolderCount = value; }
        }
        public int EltCount
        {
            get { return (_pstEltCount); }
            set { _pstEltCount = value; }
        }

        public int AfterFolderCount
        {
            get { return (_pstAfterFolderCount); }
            set { _pstAfterFolderCount = value; }
        }
        public int AfterEltCount
        {
            get { return (_pstAfterEltCount); }
            set { _pstAfterEltCount = value; }
        }
        /// <summary>
        /// The row ID of a record read back from the database, so its updates reach that row.
        /// </summary>
        internal int LogPSTDetailsID
        {
            set { _logPSTDetailsID = value; }
        }
        /// <summary>
        /// Returns the highest JobID in Jobs. It returns -1 on a null trace, an open failure or a
        /// query failure. It returns 1 when the reader yields no row, and 0 when the column reads
        /// back as -1.
        /// </summary>
        static public int GetLastJobID(WeltaLio.FensaVik AOMTrace)
        {
            // With no trace object there is nowhere to log, so the method returns the error value
            // at once without touching the database.
            if (AOMTrace == null)
            {
                return -1;
            }
        	AOMTrace.TRACE_ENTER();
            OleDbMgr.OleDBMgr oleDBmgr = new OleDbMgr.OleDBMgr(AOMTrace);
            if (!oleDBmgr.Open(DBMgr.DatabasePath, AOMTrace))
            {
        		AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned : " + oleDBmgr.GetLastError());
                return -1;
            }
            AOMTrace.TRACE(("Database " + DBMgr.DatabasePath + " opened"));

            string sql = "SELECT MAX(JobID) AS JobID FROM Jobs";
            if (!oleDBmgr.ExecuteQuery(sql))
            {
                oleDBmgr.Close(AOMTrace);
        		AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sql + " -- " + oleDBmgr.GetLastError());
                return -1;
            }

            if (!oleDBmgr.Read())
            {
                oleDBmgr.Close(AOMTrace);
        		AOMTrace.TRACE_EXIT("No value returned : first job, JobID = 1");
                return 1;
            }
            int JobID = oleDBmgr.GetInt32("JobID");
            // A -1 read from the MAX column is passed back to the caller as 0, not as -1. That
            // keeps it apart from the -1 error value above.
            if (JobID == -1)
            {
                oleDBmgr.Close(AOMTrace);
        		AOMTrace.TRACE_EXIT();
                return 0;
            }

            oleDBmgr.Close(AOMTrace);
    		AOMTrace.TRACE_EXIT("Value returned : JobID = " + JobID);
            return JobID;
        }


        /// <summary>
        /// Returns only the first LogPSTDetail row with the given PSTID, as a new object that
        /// carries that row's ID. Further matching rows are ignored. It returns null on a null
        /// trace, any database failure, or no matching row.
        /// </summary>
        static public LogPSTDetails GetLogPSTDetailsFromID(WeltaLio.FensaVik AOMTrace, int PSTID)
        {
            if(AOMTrace == null)
			{
				return null;
			}
			AOMTrace.TRACE_ENTER();
		
			OleDbMgr.OleDBMgr oleDBmgr = new OleDbMgr.OleDBMgr(AOMTrace);
			if(!oleDBmgr.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return null;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");

			string sql = "SELECT * FROM LogPSTDetail WHERE PSTID=" + PSTID;
			if(!oleDBmgr.ExecuteQuery(sql))
			{
        		oleDBmgr.Close(AOMTrace);
        		AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sql + " -- " + oleDBmgr.GetLastError());
				return null;
			}

			// An empty result gives null. The exit trace text is a message only and does not
			// change the return value.
			if(!oleDBmgr.Read())
			{
        		oleDBmgr.Close(AOMTrace);
        		AOMTrace.TRACE_EXIT("No value returned : first job, JobID = 1");
				return null;
			}

			int LogPSTDetailID = oleDBmgr.GetInt32("LogPSTDetailID");
			string PSTInfo = oleDBmgr.GetString("PSTInfo");
			int PSTFolderCount = oleDBmgr.GetInt32("PSTFolderCount");
			int PSTEltCount = oleDBmgr.GetInt32("PSTEltCount");
			int PSTAfterFolderCount = oleDBmgr.GetInt32("PSTAfterFolderCount");
			int PSTAfterEltCount = oleDBmgr.GetInt32("PSTAfterEltCount");

			LogPSTDetails LogPSTDetailsFromDB = new LogPSTDetails(AOMTrace, PSTID, PSTInfo, PSTFolderCount, PSTEltCount, 
				PSTAfterFolderCount, PSTAfterEltCount);
			// Copying the row ID in lets later calls to UpdateLogPSTDetailsToDB on this object
			// target the same row.
			LogPSTDetailsFromDB.LogPSTDetailsID = LogPSTDetailID;

			oleDBmgr.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return LogPSTDetailsFromDB;
        }

        /// <summary>
        /// Builds an array of every LogPSTDetail row for the PST ID in two queries on one
        /// connection. A COUNT query sizes the array, then a SELECT fills it.
        /// </summary>
        static public LogPSTDetails[] GetLogPSTDetailsListFromID(WeltaLio.FensaVik AOMTrace, int PSTID)
        {
            if(AOMTrace == null)
			{
				return null;
			}
			AOMTrace.TRACE_ENTER();
		
			OleDbMgr.OleDBMgr oleDBmgr = new OleDbMgr.OleDBMgr(AOMTrace);
			if(!oleDBmgr.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return null;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");

			string sql = "SELECT COUNT(PSTID) AS NB FROM LogPSTDetail WHERE PSTID=" + PSTID;
			if(!oleDBmgr.ExecuteQuery(sql))
			{
        		oleDBmgr.Close(AOMTrace);
        		AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sql + " -- " + oleDBmgr.GetLastError());
				return null;
			}

			// COUNT always yields one row when the query succeeds, so this branch covers only a
			// reader that returns nothing.
			if(!oleDBmgr.Read())
			{
        		oleDBmgr.Close(AOMTrace);
        		AOMTrace.TRACE_EXIT_ERROR("No record to read");
				return null;
			}
			int cmpt = oleDBmgr.GetInt32("NB");
			// The count reader is ended before the second query is run on the same connection.
			oleDBmgr.EndRead();

			sql = "SELECT * FROM LogPSTDetail WHERE PSTID=" + PSTID;
			if(!oleDBmgr.ExecuteQuery(sql))
			{
        		oleDBmgr.Close(AOMTrace);
        		AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sql + " -- " + oleDBmgr.GetLastError());
				return null;
			}
			// With cmpt equal to 0, an empty array is returned rather than null.
			LogPSTDetails[] LogPSTDetailsFromDB = new LogPSTDetails[cmpt];

			// The loop stops at whichever comes first, the end of the reader or cmpt entries. For
			// example, a count of 3 with only 2 rows read leaves index 2 as null, while extra rows
			// beyond 3 are not read.
			for(int i=0; oleDBmgr.Read() && i<cmpt; i++)
			{
				int LogPSTDetailID = oleDBmgr.GetInt32("LogPSTDetailID");
				string PSTInfo = oleDBmgr.GetString("PSTInfo");
				int PSTFolderCount = oleDBmgr.GetInt32("PSTFolderCount");
				int PSTEltCount = oleDBmgr.GetInt32("PSTEltCount");
				int PSTAfterFolderCount = oleDBmgr.GetInt32("PSTAfterFolderCount");
				int PSTAfterEltCount = oleDBmgr.GetInt32("PSTAfterEltCount");

				LogPSTDetails LogPSTDetailsElt = new LogPSTDetails(AOMTrace, PSTID, PSTInfo, PSTFolderCount, PSTEltCount, 
					PSTAfterFolderCount, PSTAfterEltCount);
				LogPSTDetailsElt.LogPSTDetailsID = LogPSTDetailID;
				LogPSTDetailsFromDB[i] = LogPSTDetailsElt;
			}

			oleDBmgr.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return LogPSTDetailsFromDB;
        }

        /// <summary>
        /// Does the same two-step count-then-read as GetLogPSTDetailsListFromID, but on
        /// LogPSTFolderDetail. Each row becomes a LogPSTFolderDetail built from its eleven columns,
        /// plus the PST ID passed in.
        /// </summary>
        static public LogPSTFolderDetail[] GetLogPSTFolderDetailListFromID(WeltaLio.FensaVik AOMTrace, int PSTID)
        {
            if(AOMTrace == null)
			{
				return null;
			}
			AOMTrace.TRACE_ENTER();
		
			OleDbMgr.OleDBMgr oleDBmgr = new OleDbMgr.OleDBMgr(AOMTrace);
			if(!oleDBmgr.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return null;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");

			string sql = "SELECT COUNT(PSTID) AS NB FROM LogPSTFolderDetail WHERE PSTID=" + PSTID;
			if(!oleDBmgr.ExecuteQuery(sql))
			{
        		oleDBmgr.Close(AOMTrace);
        		AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sql + " -- " + oleDBmgr.GetLastError());
				return null;
			}

			if(!oleDBmgr.Read())
			{
        		oleDBmgr.Close(AOMTrace);
        		AOMTrace.TRACE_EXIT_ERROR("No record to read");
				return null;
			}
			int cmpt = oleDBmgr.GetInt32("NB");
			// The count reader is closed before the row query reuses the connection.
			oleDBmgr.EndRead();

			sql = "SELECT * FROM LogPSTFolderDetail WHERE PSTID=" + PSTID;
			if(!oleDBmgr.ExecuteQuery(sql))
			{
        		oleDBmgr.Close(AOMTrace);
        		AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sql + " -- " + oleDBmgr.GetLastError());
				return null;
			}
			LogPSTFolderDetail[] LogPSTFolderDetailsFromDB = new LogPSTFolderDetail[cmpt];

			// The same bound applies as in the detail list: if fewer rows come back than counted,
			// the trailing entries stay null.
			for(int i=0; oleDBmgr.Read() && i<cmpt; i++)
			{
				int		nLogFolderDetailID = oleDBmgr.GetInt32("LogFolderDetailID");
				string	sFolderEID = oleDBmgr.GetString("FolderEID");
				string	sFolderTargetPSTName = oleDBmgr.GetString("FolderTargetPSTName");
				int		nFolderPercentComp = oleDBmgr.GetInt32("FolderPercentComp");
				bool	bFolderNoBackup = oleDBmgr.GetBoolean("FolderNoBackup");
				bool	bFolderIncludeSub = oleDBmgr.GetBoolean("FolderIncludeSub");
				bool	bFolderDeleteAttachment = oleDBmgr.GetBoolean("FolderDeleteAttachment");
				int		nFolderResult = oleDBmgr.GetInt32("FolderResult");
				string	sFolderName = oleDBmgr.GetString("FolderName");
				int		nFolderSize = oleDBmgr.GetInt32("FolderSize");
				string	sFolderComment = oleDBmgr.GetString("FolderComment");
	
				// The folder row's own ID goes to the constructor directly, unlike the detail
				// objects, which receive it through the LogPSTDetailsID setter.
				LogPSTFolderDetail LogPSTFolderDetailsElt = new LogPSTFolderDetail(AOMTrace, nLogFolderDetailID, sFolderEID, PSTID,
					sFolderTargetPSTName, nFolderPercentComp, bFolderNoBackup, bFolderIncludeSub, bFolderDeleteAttachment, nFolderResult,
					sFolderName, nFolderSize, sFolderComment);
				LogPSTFolderDetailsFromDB[i] = LogPSTFolderDetailsElt;
			}

			oleDBmgr.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return LogPSTFolderDetailsFromDB;
        }

        /// <summary>
        /// Returns the highest LogPSTDetailID, using the same rules as GetLastJobID. The results
        /// are -1 for errors, 1 when no row is read, and 0 when the column reads -1. The method
        /// takes its trace as a parameter even though it is an instance method.
        /// </summary>
        public int GetLastLogPSTDetailsID(WeltaLio.FensaVik AOMTrace)
        {
            if (AOMTrace == null)
            {
                return -1;
            }
        	AOMTrace.TRACE_ENTER();
            OleDbMgr.OleDBMgr oleDBmgr = new OleDbMgr.OleDBMgr(AOMTrace);
            if (!oleDBmgr.Open(DBMgr.DatabasePath, AOMTrace))
            {
        		AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned : " + oleDBmgr.GetLastError());
                return -1;
            }
            AOMTrace.TRACE(("Database " + DBMgr.DatabasePath + " opened"));

            string sql = "SELECT MAX(LogPSTDetailID) AS LogPSTDetailID FROM LogPSTDetail ;";
            if (!oleDBmgr.ExecuteQuery(sql))
            {
                oleDBmgr.Close(AOMTrace);
        		AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sql + " -- " + oleDBmgr.GetLastError());
                return -1;
            }

            if (!oleDBmgr.Read())
            {
                oleDBmgr.Close(AOMTrace);
        		AOMTrace.TRACE_EXIT("No value returned : first log, _logPSTDetailsID = 1");
                return 1;
            }
            int logPSTDetailsID = oleDBmgr.GetInt32("LogPSTDetailID");
            if (logPSTDetailsID == -1)
            {
                oleDBmgr.Close(AOMTrace);
        		AOMTrace.TRACE_EXIT();
                return 0;
            }

            oleDBmgr.Close(AOMTrace);
    		AOMTrace.TRACE_EXIT("Value returned : _logPSTDetailsID = " + logPSTDetailsID);
            return logPSTDetailsID;
        }
        /// <summary>
        /// Takes the next ID as the current maximum plus one, then inserts all fields under that
        /// ID. For example, a last ID of 41 gives 42. A 0 result gives 1, and a no-row result of 1
        /// gives 2. On success the new ID stays in _logPSTDetailsID for later updates.
        /// </summary>
        public bool AddLogPSTDetailsToDB(int pstID)
        {
            AOMTrace.TRACE_ENTER();
            // The PST ID passed in replaces the one given at construction before the INSERT is
            // built.
            _pstID = pstID;

            // The ID lookup opens and closes its own connection before this method opens a second
            // one for the insert.
            int logPSTDetailsID = GetLastLogPSTDetailsID(AOMTrace);
            // Only -1 counts as failure here. The 0 and 1 results are treated as valid maximums.
            if (logPSTDetailsID == -1)
            {
                AOMTrace.TRACE_EXIT_ERROR("Problem occured while retrieving next ID.");
                return false;
            }
            _logPSTDetailsID = logPSTDetailsID + 1;
            AOMTrace.TRACE("Last ID = " + logPSTDetailsID + "; new ID = " + _logPSTDetailsID);

            OleDbMgr.OleDBMgr oleDBmgr = new OleDbMgr.OleDBMgr(AOMTrace);
            if (!oleDBmgr.Open(DBMgr.DatabasePath, AOMTrace))
            {
        		AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
                return false;
            }
            AOMTrace.TRACE(("Database " + DBMgr.DatabasePath + " opened"));

            // Numbers are concatenated directly. In the info text each single quote is doubled so
            // it stays inside the SQL string literal; for example, it's becomes it''s. _pstInfo
            // must not be null or Replace throws.
            string sql = "INSERT INTO LogPSTDetail (LogPSTDetailID, PSTID, PSTInfo, PSTFolderCount, PSTEltCount " +
                                                    ", PSTAfterFolderCount, PSTAfterEltCount) VALUES ("
                        + _logPSTDetailsID + ", " + _pstID + ", '"
                        + _pstInfo.Replace("'","''") + "', "
                        + _pstFolderCount + ", "
                        + _pstEltCount + ", "
                        + _pstAfterFolderCount + ", "
                        + _pstAfterEltCount + ");";
            if (!oleDBmgr.ExecuteSQL(sql))
            {
                oleDBmgr.Close(AOMTrace);
        		AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sql + " -- " + oleDBmgr.GetLastError());
                return false;
            }

            oleDBmgr.Close(AOMTrace);
            AOMTrace.TRACE_EXIT();
            return true;
        }
        /// <summary>
        /// Rewrites every column of the row whose LogPSTDetailID equals _logPSTDetailsID. If that
        /// field was never set, it holds 0 and the WHERE clause matches ID 0.
        /// </summary>
        public bool UpdateLogPSTDetailsToDB()
        {
            AOMTrace.TRACE_ENTER();

            OleDbMgr.OleDBMgr oleDBmgr = new OleDbMgr.OleDBMgr(AOMTrace);
            if (!oleDBmgr.Open(DBMgr.DatabasePath, AOMTrace))
            {
        		AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
                return false;
            }
            AOMTrace.TRACE(("Database " + DBMgr.DatabasePath + " opened"));

            // Quotes in the info text are doubled as in the insert, and _pstInfo must again be
            // non-null.
            string sql = "UPDATE LogPSTDetail SET PSTID=" + _pstID
                        + ", PSTInfo='" + _pstInfo.Replace("'","''") + "'"
                        + ", PSTFolderCount=" + _pstFolderCount
                        + ", PSTEltCount=" + _pstEltCount
                        + ", PSTAfterFolderCount=" + _pstAfterFolderCount
                        + ", PSTAfterEltCount=" + _pstAfterEltCount
                        + " WHERE LogPSTDetailID=" + _logPSTDetailsID + ";";
            if (!oleDBmgr.ExecuteSQL(sql))
            {
                oleDBmgr.Close(AOMTrace);
        		AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sql + " -- " + oleDBmgr.GetLastError());
                return false;
            }

            oleDBmgr.Close(AOMTrace);
            AOMTrace.TRACE_EXIT();
            return true;
        }

        /// <summary>
        /// Writes only PSTInfo. The filter is PSTID, not the row ID, so every LogPSTDetail row for
        /// this PST gets the same info text. The Info setter calls this method, so each assignment
        /// to Info causes one UPDATE.
        /// </summary>
        public bool UpdateInfo()
        {
            AOMTrace.TRACE_ENTER();

            OleDbMgr.OleDBMgr oleDBmgr = new OleDbMgr.OleDBMgr(AOMTrace);
            if (!oleDBmgr.Open(DBMgr.DatabasePath, AOMTrace))
            {
        		AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
                return false;
            }
            AOMTrace.TRACE(("Database " + DBMgr.DatabasePath + " opened"));

            // The info is escaped by doubling quotes, the same as in the insert and full update.
            string sql = "UPDATE LogPSTDetail SET "
                        + "PSTInfo='" + _pstInfo.Replace("'","''") + "'"
                        + " WHERE PSTID=" + _pstID + ";";
            if (!oleDBmgr.ExecuteSQL(sql))
            {
                oleDBmgr.Close(AOMTrace);
        		AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sql + " -- " + oleDBmgr.GetLastError());
                return false;
            }

            oleDBmgr.Close(AOMTrace);
            AOMTrace.TRACE_EXIT();
            return true;
        }
    }
}
