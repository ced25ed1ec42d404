/*
 * Holds one row of the LogPSTFolderDetail table and reads and writes such rows in the database at
 * DBMgr.DatabasePath. Each database method opens its own OleDBMgr connection, runs its queries and
 * closes it on its exit paths, so no connection is kept between calls. Instance setters change the
 * in-memory field first and then update the row keyed by _logFolderDetailID.
 * AddLogPSTFolderDetailToDB sets that key to the highest stored ID plus one. Static methods look
 * rows up by PST, by folder EID or by the most recent log, and report failure through -1, null or
 * JobResult.NonScheduled.
 */
using System;

// New : OleDB management
using OleDbMgr;

// OleDB
using System.Data;

// Traces
using WeltaLio;

namespace PSTStationCore
{
	/// <summary>
	/// Summary description for LogPSTFolderDetail.
	/// </summary>
	public class LogPSTFolderDetail
	{
		// Log
		private int _logFolderDetailID;

		// PSTFolder
		private int _pstID;
		private string _folderEID;
		private JobResult _folderResult;
		private string _folderTargetPSTName;
		/// <summary>
		/// The constructor that takes no percentage stores -1 here, and UpdatePercentComp caps any
		/// value above 100.
		/// </summary>
		public int _folderPercentComp;
		private bool _folderNoBackup;
		private bool _folderIncludeSub;
		private string _folderName;
		private int _folderSize;
		private string _folderComment;

		#region Properties

		public int LogFolderDetailID
		{
			get
			{
				return _logFolderDetailID;
			}
		}

		public int PSTID
		{
			get
			{
				return _pstID;
			}
		}

		public string FolderEID
		{
			get
			{
				return _folderEID;
			}
		}

		public JobResult FolderResult
		{
			get
			{
				return _folderResult;
			}
		}

		public string FolderTargetPSTName
		{
			get
			{
				return _folderTargetPSTName;
			}
		}

		public int FolderPercentComp
		{
			get
			{
				return _folderPercentComp;
			}
		}

		public bool FolderNoBackup
		{
			get
			{
				return _folderNoBackup;
			}
		}

		public bool FolderIncludeSub
		{
			get
			{
				return _folderIncludeSub;
			}
		}

		public string FolderName
		{
			get
			{
				return _folderName;
			}
		}

		public int FolderSize
		{
			get
			{
				return _folderSize;
			}
		}

		public string FolderComment
		{
			get
			{
				return _folderComment;
			}
		}
		#endregion
		// SQL traces
		private FensaVik AOMTrace = null;

		#region Constructors and initializer
		/// <summary>
		/// Builds a record with an empty target PST name, noBackup false and includeSub true;
		/// folderStatus is cast to JobResult without a range check.
		/// </summary>
		public LogPSTFolderDetail(FensaVik traces,int pstfolderID, string folderEID , int pstID, int folderStatus , int percentComp, string folderName, int folderSize, string folderComment)
		{
			Initialize(traces, pstfolderID, folderEID , pstID, "", percentComp,false,true, false, folderStatus, folderName, folderSize, folderComment);
		}
		/// <summary>
		/// Same as the full constructor, with percentComp set to -1.
		/// </summary>
		public LogPSTFolderDetail(FensaVik traces,int pstfolderID, string folderEID , int pstID, string targetPSTName, bool noBackup, bool includeSub, bool deleteAttachment, int folderStatus, string folderName, int folderSize, string folderComment)
		{
			Initialize(traces, pstfolderID, folderEID , pstID, targetPSTName, -1, noBackup, includeSub, deleteAttachment, folderStatus, folderName, folderSize, folderComment);
		}

		public LogPSTFolderDetail(FensaVik traces, int pstfolderID, string folderEID , int pstID, string targetPSTName, int percentComp, bool noBackup, bool includeSub, bool deleteAttachment, int folderStatus, string folderName, int folderSize, string folderComment)
		{
			Initialize(traces, pstfolderID, folderEID , pstID, targetPSTName, percentComp, noBackup, includeSub, deleteAttachment, folderStatus, folderName, folderSize, folderComment);
		}

		/// <summary>
		/// pstfolderID becomes _logFolderDetailID, which is the key every update method uses in its
		/// WHERE clause; AddLogPSTFolderDetailToDB replaces it with a newly computed ID.
		/// </summary>
		private void Initialize(FensaVik traces, int pstfolderID, string folderEID , int pstID, string targetPSTName , int percentComp , bool noBackup, bool includeSub, bool deleteAttachment, int folderStatus, string folderName, int folderSize, string folderComment)
		{
			AOMTrace = traces;
			_logFolderDetailID = pstfolderID;
			_folderEID = folderEID;
			_pstID = pstID;
			_folderTargetPSTName = targetPSTName;
			_folderPercentComp = percentComp;
			_folderNoBackup = noBackup;
			_folderIncludeSub = includeSub;
			_folderResult = (JobResult) folderStatus;
			_folderName = folderName;
			_folderSize = folderSize;
			_folderComment = folderComment;
		}
		#endregion

		/// <summary>
		/// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. it's
		/// becomes it''s; null comes back as null, and string concatenation then writes it as an
		/// empty literal.
		/// </summary>
		private static string EscapeQuotes(string value)
		{
			return (value == null) ? value : value.Replace("'", "''");
		}

		#region static methods
		/// <summary>
		/// Returns the highest JobID in Jobs. It returns 1 when the query yields no row and 0 when
		/// the column reads back as -1. It returns -1 when the trace is null or when opening the
		/// database or running the query fails.
		/// </summary>
		public static int GetLastJobID(FensaVik AOMTrace)
		{
			if (AOMTrace == null)
			{
				return -1;
			}

			AOMTrace.TRACE_ENTER();

			OleDBMgr AccessDB = new OleDBMgr(AOMTrace);
			if (!AccessDB.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned : " + AccessDB.GetLastError());
				return -1;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");
			
			string szQuery = "SELECT MAX(JobID) AS JobID FROM Jobs";
			if (!AccessDB.ExecuteQuery(szQuery))
			{
				AccessDB.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + szQuery + " -- " + AccessDB.GetLastError());
				return -1;
			}
			if (AccessDB.Read() == false)
			{
				AccessDB.Close(AOMTrace);
				AOMTrace.TRACE_EXIT("No value returned : first job, JobID = 1");
				return 1;
			}
			// A -1 from GetInt32 is turned into 0, so a caller adding 1 still gets 1.
			int jobID = AccessDB.GetInt32("JobID");
			if (jobID == -1) 
			{
				AccessDB.Close(AOMTrace);
				AOMTrace.TRACE_EXIT();
				return 0;
			}

			AccessDB.Close(AOMTrace);
			AOMTrace.TRACE_EXIT("Value returned : JobID = "+jobID);
			return jobID;
		}

		/// <summary>
		/// Loads the first LogPSTDetail row whose PSTID matches into a LogPSTDetails object and
		/// copies the row's own ID onto it; returns null when there is no trace, the database
		/// fails, or nothing matches.
		/// </summary>
		public static LogPSTDetails GetLogPSTDetailsFromID(FensaVik AOMTrace, int PSTID)
		{
			if (AOMTrace == null)
			{
				return null;
			}
			AOMTrace.TRACE_ENTER();

			OleDBMgr AccessDB = new OleDBMgr(AOMTrace);
			if (!AccessDB.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return null;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");
			
			// PSTID is an int, so only a number is concatenated into this query.
			string szQuery = "SELECT * FROM LogPSTDetail WHERE PSTID=" + PSTID;
			if (!AccessDB.ExecuteQuery(szQuery))
			{
				AccessDB.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + szQuery + " -- " + AccessDB.GetLastError());
				return null;
			}
			if (AccessDB.Read() == false)
			{
				AccessDB.Close(AOMTrace);
				AOMTrace.TRACE_EXIT("No value returned : first job, JobID = 1");
				return null;
			}

			int id = AccessDB.GetInt32("LogPSTDetailID");
			string pst = AccessDB.GetString("PSTInfo");
			int pstFolder = AccessDB.GetInt32("PSTFolderCount");
			int pstElt = AccessDB.GetInt32("PSTEltCount");
			int pstAfterFolder = AccessDB.GetInt32("PSTAfterFolderCount");
			int pstAfterElt = AccessDB.GetInt32("PSTAfterEltCount");

			LogPSTDetails details = new LogPSTDetails(AOMTrace, PSTID, pst, pstFolder, pstElt, pstAfterFolder, pstAfterElt);
			details.LogPSTDetailsID = id;
			AccessDB.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return details;
		}

		/// <summary>
		/// Counts the matching rows first so the array can be sized, then fills it from a second
		/// query on the same connection.
		/// </summary>
		public static LogPSTFolderDetail[] GetLogPSTFolderDetailListFromID(FensaVik AOMTrace, int PSTID)
		{
			if (AOMTrace == null)
			{
				return null;
			}
			AOMTrace.TRACE_ENTER();

			OleDBMgr AccessDB = new OleDBMgr(AOMTrace);
			if (!AccessDB.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return null;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");
			
			string szQuery = "SELECT COUNT(PSTID) AS NB FROM LogPSTFolderDetail WHERE PSTID=" + PSTID;
			if (!AccessDB.ExecuteQuery(szQuery))
			{
				AccessDB.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + szQuery + " -- " + AccessDB.GetLastError());
				return null;
			}
			if (AccessDB.Read() == false)
			{
				AccessDB.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("No record to read");
				return null;
			}
			int nb = AccessDB.GetInt32("NB");
			// EndRead finishes the count's read so that the second query can run on the connection
			// that is still open.
			AccessDB.EndRead();

			szQuery = "SELECT * FROM LogPSTFolderDetail WHERE PSTID=" + PSTID;
			if (!AccessDB.ExecuteQuery(szQuery))
			{
				AccessDB.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + szQuery + " -- " + AccessDB.GetLastError());
				return null;
			}

			// The loop stops after nb rows or at the end of the results, whichever comes first; if
			// fewer rows come back than were counted, the trailing slots stay null. When no row
			// matches, nb is 0 and an empty array is returned rather than null.
			LogPSTFolderDetail[] f = new LogPSTFolderDetail[nb];
			for (int i=0; (AccessDB.Read() == true) && (i< nb); i++)
			{
				int id = AccessDB.GetInt32("LogFolderDetailID");
				string eid = AccessDB.GetString("FolderEID");
				int pstID = AccessDB.GetInt32("PSTID");
				int result = AccessDB.GetInt32("FolderResult");
				string target = AccessDB.GetString("FolderTargetPSTName");
				int percentComp = AccessDB.GetInt32("FolderPercentComp");
				bool noBackup = AccessDB.GetBoolean("FolderNoBackup");
				bool includeSub = AccessDB.GetBoolean("FolderIncludeSub");
				bool deleteAttachment = AccessDB.GetBoolean("FolderDeleteAttachment");
				string name = AccessDB.GetString("FolderName");
				int folderSize = AccessDB.GetInt32("FolderSize");
				string comment = AccessDB.GetString("FolderComment");

				// FolderResult is passed on as an int and cast back to JobResult in Initialize.
				f[i] = new LogPSTFolderDetail(AOMTrace, id, eid, pstID, target, percentComp, noBackup, includeSub, deleteAttachment, result, name, folderSize, comment);
			}
			AccessDB.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return f;
		}
		#endregion

		#region DB interface methods

		/// <summary>
		/// Follows the same pattern as GetLastJobID, on LogPSTFolderDetail: -1 means failure, 1
		/// means no row, 0 means the column read -1, otherwise the highest ID.
		/// </summary>
		public static int GetLastLogFolderDetailsID(FensaVik AOMTrace)
		{
			AOMTrace.TRACE_ENTER();
			if (AOMTrace == null)
			{
				return -1;
			}

			OleDBMgr AccessDB = new OleDBMgr(AOMTrace);
			if (!AccessDB.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned : " + AccessDB.GetLastError());
				return -1;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");

			string szQuery = "SELECT MAX(LogFolderDetailID) AS LogFolderDetailID FROM LogPSTFolderDetail ;";
			if (!AccessDB.ExecuteQuery(szQuery))
			{
				AccessDB.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + szQuery + " -- " + AccessDB.GetLastError());
				return -1;
			}
			if (AccessDB.Read() == false)
			{
				AccessDB.Close(AOMTrace);
				AOMTrace.TRACE_EXIT("No value returned : first log, _logPSTDetailsID = 1");
				return 1;
			}
			int lastID = AccessDB.GetInt32("LogFolderDetailID");
			if (lastID == -1) 
			{
				AccessDB.Close(AOMTrace);
				AOMTrace.TRACE_EXIT();
				return 0;
			}

			AccessDB.Close(AOMTrace);
			AOMTrace.TRACE_EXIT("Value returned : LogFolderDetailID = "+lastID);
			return lastID;
		}

		/// <summary>
		/// Takes the next ID as the last ID plus one, e.g. last 41 gives 42 and 0 gives 1, then
		/// inserts every field under the given pstID. The ID lookup opens and closes its own
		/// connection before this method opens a second one.
		/// </summary>
		public bool AddLogPSTFolderDetailToDB(int pstID)
		{
			AOMTrace.TRACE_ENTER();
			_pstID = pstID;

			int lastIDused = GetLastLogFolderDetailsID(AOMTrace);
			if (lastIDused == -1)
			{
				AOMTrace.TRACE_EXIT_ERROR("Problem occured while retrieving next ID.");
				return false;
			}
			_logFolderDetailID = lastIDused + 1;
			AOMTrace.TRACE("Last ID = "+lastIDused + "; new ID = " + _logFolderDetailID);

			OleDBMgr AccessDB = new OleDBMgr(AOMTrace);
			if (!AccessDB.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");

			try
			{
				// Text fields are written inside quoted literals. Bools are concatenated as the
				// words True or False, and the result enum is written as its int value.
				string szQuery =
					"INSERT INTO LogPSTFolderDetail (LogFolderDetailID, " + 
					"FolderEID, PSTID, FolderResult, FolderTargetPSTName, FolderPercentComp, FolderNoBackup, FolderIncludeSub,FolderName,FolderSize,FolderComment) VALUES (" +
					_logFolderDetailID + ", '" + 
					EscapeQuotes(_folderEID) + "', " + 
					_pstID + ", " + 
					(int)_folderResult + ", '" +
					_folderTargetPSTName.Replace("'", "''") + "', " +
					_folderPercentComp + ", " +
					_folderNoBackup + ", " +
					_folderIncludeSub + ", '" +
					EscapeQuotes(_folderName) + "', " +
					_folderSize + ", '" +
					EscapeQuotes(_folderComment) +
					"');";

				// A failed insert closes the connection and returns false; exceptions thrown while
				// building or running the statement go to the catch below.
				if (!AccessDB.ExecuteSQL(szQuery))
				{
					AccessDB.Close(AOMTrace);
					AOMTrace.TRACE("SQL Query did not succeed : " + szQuery + " -- " + AccessDB.GetLastError());
					return false;
				}
			}
			catch(Exception exc)
			{
				// No row is inserted: the method closes and returns false.
				AOMTrace.TRACE("Erreur :" + exc.ToString());
				AccessDB.Close(AOMTrace);
				return false;
			}

			AccessDB.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// Writes the current in-memory percentage to this record's row.
		/// </summary>
		public bool UpdatePercentComp()
		{
			AOMTrace.TRACE_ENTER();
			OleDBMgr AccessDB = new OleDBMgr(AOMTrace);
			if (!AccessDB.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");

			// Values above 100 are capped in both the field and the row, e.g. 130 is kept and
			// stored as 100; values of 100 or less, including -1, pass unchanged.
			if (_folderPercentComp > 100)
			{
				_folderPercentComp = 100;
			}

			// SQL Statement (No double quote copy this query in access and profit)
			string szQuery = 
				"UPDATE LogPSTFolderDetail SET FolderPercentComp=" +
				_folderPercentComp.ToString() + 
				" WHERE LogFolderDetailID=" +
				_logFolderDetailID + ";";
			if (!AccessDB.ExecuteSQL(szQuery))
			{
				AccessDB.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + szQuery + " -- " + AccessDB.GetLastError());
				return false;
			}
			AccessDB.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// The name is set in memory before the database is opened, so the object keeps the new
		/// name even when the update fails; a null name is rejected before anything changes.
		/// </summary>
		public bool SetFolderLogPSTTargetFile(string pstTarget)
		{
			AOMTrace.TRACE_ENTER();
			if (pstTarget == null)
			{
				AOMTrace.TRACE_EXIT_ERROR("jobResult parameter is wrong.");
				return false;
			}
			_folderTargetPSTName = pstTarget;

			OleDBMgr AccessDB = new OleDBMgr(AOMTrace);
			if (!AccessDB.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			JobStatus jobStatus = (JobStatus) AccessDB.GetInt32("JobStatus");
			AOMTrace.TRACE("jobStatus " + jobStatus);

			// SQL Statement (No double quote copy this query in access and profit)
			string szQuery = 
				"UPDATE LogPSTFolderDetail SET FolderTargetPSTName='" +
				EscapeQuotes(_folderTargetPSTName) +
				"' WHERE LogFolderDetailID=" +
				_logFolderDetailID + ";";
			if (!AccessDB.ExecuteSQL(szQuery))
			{
				AccessDB.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + szQuery + " -- " + AccessDB.GetLastError());
				return false;
			}
			
			AccessDB.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return true;
		}
		
		/// <summary>
		/// Passing an empty comment means this overload blanks FolderComment in the row.
		/// </summary>
		public bool SetFolderLogResult(JobResult jobResult)
		{
			return SetFolderLogResult(jobResult, "");
		}		

		/// <summary>
		/// Stores the result in memory, then writes the result and the quote-doubled comment to
		/// this record's row in a single UPDATE.
		/// </summary>
		public bool SetFolderLogResult(JobResult jobResult, string szComment)
		{
			AOMTrace.TRACE_ENTER();
			// Rejects results above Last; negative values are not rejected.
			if ((int) jobResult > (int) JobResult.Last)
			{
				AOMTrace.TRACE_EXIT_ERROR("jobResult parameter is wrong.");
				return false;
			}
			// The range check runs before this assignment, so a rejected value leaves the record
			// unchanged.
			_folderResult = jobResult;

			OleDBMgr AccessDB = new OleDBMgr(AOMTrace);
			if (!AccessDB.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			JobStatus jobStatus = (JobStatus) AccessDB.GetInt32("JobStatus");
			AOMTrace.TRACE("jobStatus " + jobStatus);

			// SQL Statement (No double quote copy this query in access and profit)
			string szQuery = 
				"UPDATE LogPSTFolderDetail SET FolderResult=" +
				(int) _folderResult +
				", FolderComment='"+
				szComment.Replace("'", "''")+
				"' WHERE LogFolderDetailID=" +
				_logFolderDetailID + ";";
			if (!AccessDB.ExecuteSQL(szQuery))
			{
				AccessDB.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + szQuery + " -- " + AccessDB.GetLastError());
				return false;
			}
			
			AccessDB.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// Returns FolderPercentComp from the first row whose result is Processing, or -1 when
		/// there is no such row or the database fails; the query has no ORDER BY, so when several
		/// rows match, the SQL does not fix which one comes first.
		/// </summary>
		public static int GetPercentComp(FensaVik AOMTrace)
		{
			int percentComp = -1;

			AOMTrace.TRACE_ENTER();
			OleDBMgr AccessDB = new OleDBMgr(AOMTrace);
			if (!AccessDB.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return -1;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");

			// SQL Statement (No double quote copy this query in access and profit)
			string szQuery = 
				"SELECT FolderPercentComp FROM LogPSTFolderDetail WHERE FolderResult=" +
				(int) JobResult.Processing;
			if (!AccessDB.ExecuteQuery(szQuery))
			{
				AccessDB.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + szQuery + " -- " + AccessDB.GetLastError());
				return -1;
			}

			if (AccessDB.Read() == true)
			{
				percentComp = AccessDB.GetInt32("FolderPercentComp");
			}

			AccessDB.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return percentComp;
		}

		/// <summary>
		/// Returns the EID of the first folder whose result is Processing. It returns an empty
		/// string when no folder is Processing and null when the database or query fails, so
		/// callers can tell the two cases apart.
		/// </summary>
		public static string GetBackupingFolderEID(FensaVik AOMTrace)
		{
			string folderEID = "";

			AOMTrace.TRACE_ENTER();
			OleDBMgr AccessDB = new OleDBMgr(AOMTrace);
			if (!AccessDB.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return null;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");

			// SQL Statement (No double quote copy this query in access and profit)
			string szQuery = 
				"SELECT FolderEID FROM LogPSTFolderDetail WHERE FolderResult=" +
				(int) JobResult.Processing;
			if (!AccessDB.ExecuteQuery(szQuery))
			{
				AccessDB.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + szQuery + " -- " + AccessDB.GetLastError());
				return null;
			}

			if (AccessDB.Read() == true)
			{
				folderEID = AccessDB.GetString("FolderEID");
			}

			AccessDB.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return folderEID;
		}

		/*
		 * GetResultFromEIDPSTPath
		 * 
		 * Parameter: EID - folder eid of a folder
		 *				PSTPath - PST path of the folder
		 * Return: The folder result in the last log
		 * 
		 */
		public static JobResult GetResultFromEIDPSTPath(FensaVik AOMTrace, string EID, string PSTPath)
		{
			// jobResult starts as NonScheduled and is returned unchanged on any failure or missing
			// row.
			string szQuery = "";
			JobResult jobResult = JobResult.NonScheduled;

			AOMTrace.TRACE_ENTER();
			AOMTrace.TRACE("EID: " + EID);
			AOMTrace.TRACE("PST path: " + PSTPath);
			OleDBMgr AccessDB = new OleDBMgr(AOMTrace);
			if (!AccessDB.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return jobResult;
			}

			// Retrieve PSTID from LogPSTTreated
			AOMTrace.TRACE("Get the last LogID");
			// The lookup has three steps: the latest log ID, then the PSTID in LogPSTTreated for
			// that log and path, then the FolderResult for that PSTID and EID; only a logID above
			// 0 goes on.
			int logID = Log.GetLastLogID(AOMTrace);
			if (logID > 0)
			{
				AOMTrace.TRACE("Last LogID: " + logID);
				// Get the PSTID
				szQuery = "SELECT PSTID FROM LogPSTTreated WHERE LogID=" + logID + " AND PSTName='"+ EscapeQuotes(PSTPath) +"'";
				if (!AccessDB.ExecuteQuery(szQuery))
				{
					AccessDB.Close(AOMTrace);
					AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed: " + szQuery + " -- " + AccessDB.GetLastError());
					return jobResult;
				}

				if (AccessDB.Read() == true)
				{
					// Got the PSTID
					int PSTID = AccessDB.GetInt32("PSTID");
					if (PSTID != -1)
					{
						// Ends the PSTID read before the next query runs on the same connection.
						AccessDB.EndRead();
						AOMTrace.TRACE("PSTID: " + PSTID);
						// Get the JobResult
						szQuery = "SELECT FolderResult FROM LogPSTFolderDetail WHERE PSTID=" + PSTID + " AND FolderEID='" + EscapeQuotes(EID) + "'";
						if (!AccessDB.ExecuteQuery(szQuery))
						{
							AccessDB.Close(AOMTrace);
							AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed: " + szQuery + " -- " + AccessDB.GetLastError());
							return jobResult;
						}
						if (AccessDB.Read() == true)
						{
							// Got the jobResult
							jobResult = (JobResult) AccessDB.GetInt32("FolderResult");
							AOMTrace.TRACE("FolderResult: " + jobResult.ToString());
						}
						else
						{
							AOMTrace.TRACE("No FolderResult");
						}
					}
					else
					{
						AOMTrace.TRACE("No PSTID");
					}
				}
				else
				{
					AOMTrace.TRACE("No PSTID");
				}
			}
			else
			{
				AOMTrace.TRACE("No log");
			}
			AccessDB.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return jobResult;
		}

		/// <summary>
		/// Returns, as a DataSet, the folder rows of every PST treated in the most recent log,
		/// joined with LogPSTTreated to add PSTName; returns null when the database or query fails.
		/// </summary>
		public static DataSet GetFolderDetailList(FensaVik AOMTrace)
		{
			AOMTrace.TRACE_ENTER();

			DataSet dataset = null;
			// The innermost subquery picks MAX(LogID) from Logs, so only PSTs of the newest log
			// are listed.
			string szQuery = 
				"SELECT " + 
				"FolderEID, " + 
				"FolderResult, " + 
				"PSTName, " + 
				"FolderSize, " + 
				"FolderTargetPSTName, " + 
				"FolderName " + 
				"FROM LogPSTFolderDetail, LogPSTTreated " + 
				"WHERE " +
				"LogPSTFolderDetail.PSTID = LogPSTTreated.PSTID AND " +
				"LogPSTFolderDetail.PSTID IN " + 
				"(SELECT PSTID FROM LogPSTTreated WHERE LogID IN (SELECT MAX(LogID) FROM Logs));";
		
			OleDBMgr AccessDB = new OleDBMgr(AOMTrace);
			if (!AccessDB.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return null;
			}

			// Get the log 
			if ((dataset = AccessDB.GetDataSetFromQuery(szQuery)) == null)
			{
				AccessDB.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed: " + szQuery + " -- " + AccessDB.GetLastError());
				return null;
			}
			AccessDB.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();

			return dataset;
		}

		/*
		 * SetFolderSize(...)
		 * 
		 * Description: update the folder size in the database
		 *		This method is used mostly to set the folder size to its real size before partitionning ends
		 * Parameters: 
		 *		iNewsize - new folder size in byte
		 * Returns: true if successfull, false if not.
		 */
		public bool SetFolderSize(int iNewsize)
		{
			AOMTrace.TRACE_ENTER();

			// The in-memory size changes before the database is opened and stays changed even if
			// the update fails; as an int, the size cannot exceed int.MaxValue bytes.
			_folderSize = iNewsize;

			OleDBMgr AccessDB = new OleDBMgr(AOMTrace);
			if (!AccessDB.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("New folder size: " + _folderSize + " bytes");

			// SQL Statement (No double quote copy this query in access and profit)
			string szQuery =
				"UPDATE LogPSTFolderDetail SET FolderSize=" +
				_folderSize +
				" WHERE LogFolderDetailID=" +
				_logFolderDetailID + ";";
			if (!AccessDB.ExecuteSQL(szQuery))
			{
				AccessDB.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + szQuery + " -- " + AccessDB.GetLastError());
				return false;
			}
			
			AccessDB.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return true;
		}
		#endregion
	}
	
}
