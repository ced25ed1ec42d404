/*
 * Keeps one LogPSTTreated row in memory and persists it through OleDbMgr.OleDBMgr, with counts,
 * results and paths for each PST handled within a log. Every database method opens its own
 * connection on DBMgr.DatabasePath, runs one SQL statement built by string concatenation, closes
 * the connection and reports success as a bool. Dates are stored as DateTime.Ticks and rebuilt
 * with new DateTime(ticks) on read. A new entry carries PSTID -1 until AddLogPSTTreatedToDB
 * assigns max+1 and writes the queued detail rows first. After that, the Add* methods and the Set*
 * methods write straight to that row.
 */
using System;
using System.Collections;
using System.Data;

namespace PSTStationCore
{
	/// <summary>
	/// Classe LogPSTTreated.
	/// </summary>
	public class LogPSTTreated
	{
		#region Private variables
		/// <summary>
		/// Holds only LogPSTDetails objects, added through AddLogPSTDetails; they are written under
		/// _pstID either on add or by AddLogPSTTreatedToDB.
		/// </summary>
		private ArrayList _pstDetailsList;
		/// <summary>
		/// Holds only LogPSTFolderDetail objects, added through AddLogPSTFolderDetail, under the
		/// same write rule as _pstDetailsList.
		/// </summary>
		private ArrayList _pstFolderDetailsList;
		/// <summary>
		/// Read-only from outside: set only by Initialize, and used as the Logs key by
		/// SetEstimatedLogStopRunDate.
		/// </summary>
		private int _logID;
		private int _pstID;
		private string _pstName;
		private JobAction _pstAction;
		private JobResult _pstResult;
		private string _pstComment;
		private DateTime _pstStartRun;
		private DateTime _pstStopRun;
		private long _pstSize;
		private string _pstSavePath;
		private long _pstBackupFileSize;
		private bool _pstAddToProfile;
		private bool _pstAllItemsMigrated;
		private string _pstMigrateFilename;
		/// <summary>
		/// Tracing object passed to every OleDBMgr this class creates; a null value makes
		/// GetPSTDetailsFromPST and GetFolderDetailsFromPST return null.
		/// </summary>
		private WeltaLio.FensaVik AOMTrace;

		#endregion

		#region Getters and Setters

		public int PSTID
		{
			get
			{
				return _pstID;
			}
			set
			{
				_pstID = value;
			}
		}

		public int LogID
		{
			get
			{
				return _logID;
			}
		}

		public string PSTName
		{
			get
			{
				return _pstName;
			}
			set
			{
				_pstName = value;
			}
		}

		public JobAction Action
		{
			get
			{
				return _pstAction;
			}
			set
			{
				_pstAction = value;
			}
		}

		public JobResult Result
		{
			get
			{
				return _pstResult;
			}
			set
			{
				_pstResult = value;
			}
		}

		public string Comment
		{
			set
			{
				// Setting the comment also writes it to the database at once through SetComment,
				// whose bool result is dropped. Before AddLogPSTTreatedToDB has run, _pstID is
				// still -1, so the UPDATE targets PSTID=-1.
				AOMTrace.TRACE("LOG PSTTreated Comment : " + value);
				_pstComment = value;
				SetComment();
			}
			get
			{
				return _pstComment;
			}
		}
			
		public DateTime StartRun
		{
			get
			{
				return _pstStartRun;
			}
			set
			{
				_pstStartRun = value;
			}
		}

		public DateTime StopRun
		{
			get
			{
				return _pstStopRun;
			}
			set
			{
				_pstStopRun = value;
			}
		}

		public long Size
		{
			get
			{
				return _pstSize;
			}
			set
			{
				_pstSize = value;
			}
		}

		public string SavePath
		{
			get
			{
				return _pstSavePath;
			}
			set
			{
				_pstSavePath = value;
			}
		}

		public long BackupFileSize
		{
			get
			{
				return _pstBackupFileSize;
			}
			set
			{
				_pstBackupFileSize = value;
			}
		}

		public bool AddToProfile
		{
			get
			{
				return _pstAddToProfile;
			}
			set
			{
				_pstAddToProfile = value;
			}
		}

		public bool AllItemsMigrated
		{
			get
			{
				return _pstAllItemsMigrated;
			}
			set
			{
				_pstAllItemsMigrated = value;
			}
		}

		public string MigrateFilename
		{
			get
			{
				return _pstMigrateFilename;
			}
			set
			{
				_pstMigrateFilename = value;
			}
		}
		#endregion

		#region Constructeurs
		/// <summary>
		/// Overloads without an ID pass -1, which marks the entry as not yet in the database.
		/// Overloads without the last three values pass false, false and string.Empty.
		/// </summary>
		public LogPSTTreated(WeltaLio.FensaVik traces, int PSTID, int logID, string pstName, JobAction pstAction, JobResult pstResult, string pstComment, DateTime startRun, DateTime endRun, long size, string savePath, long BackupFileSize)
		{
			Initialize(traces, PSTID, logID, pstName, pstAction, pstResult, pstComment, startRun, endRun, size, savePath, BackupFileSize, false, false, string.Empty);
		}
		public LogPSTTreated(WeltaLio.FensaVik traces, int logID, string pstName, JobAction pstAction, JobResult pstResult, string pstComment, DateTime startRun, DateTime endRun, long size, string savePath, long BackupFileSize)
		{
			Initialize(traces, -1, logID, pstName, pstAction, pstResult, pstComment, startRun, endRun, size, savePath, BackupFileSize, false, false, string.Empty);
		}
		public LogPSTTreated(WeltaLio.FensaVik traces, int PSTID, int logID, string pstName, JobAction pstAction, JobResult pstResult, string pstComment, DateTime startRun, DateTime endRun, long size, string savePath, long BackupFileSize, bool AddToProfile, bool AllItemsMigrated, string MigrateFilename)
		{
			Initialize(traces, PSTID, logID, pstName, pstAction, pstResult, pstComment, startRun, endRun, size, savePath, BackupFileSize, AddToProfile, AllItemsMigrated, MigrateFilename);
		}

		public LogPSTTreated(WeltaLio.FensaVik traces, int logID, string pstName, JobAction pstAction, JobResult pstResult, string pstComment, DateTime startRun, DateTime endRun, long size, string savePath, long BackupFileSize, bool AddToProfile, bool AllItemsMigrated, string MigrateFilename)
		{
			Initialize(traces, -1, logID, pstName, pstAction, pstResult, pstComment, startRun, endRun, size, savePath, BackupFileSize, AddToProfile, AllItemsMigrated, MigrateFilename);
		}

		/// <summary>
		/// Shared by all four constructors; both detail lists start empty with an initial capacity
		/// of 10 and grow as needed.
		/// </summary>
		private void Initialize(WeltaLio.FensaVik traces, int PSTID, int logID, string pstName, JobAction pstAction, JobResult pstResult, string pstComment, DateTime startRun, DateTime endRun, long size, string savePath, long BackupFileSize, bool AddToProfile, bool AllItemsMigrated, string MigrateFilename)
		{
			AOMTrace = traces;

			// Création de la liste des détails PST vide
			_pstDetailsList = new ArrayList(10);
			_pstFolderDetailsList = new ArrayList(10);


			_pstID = PSTID;
			_logID = logID;
			_pstName = pstName;
			_pstAction = pstAction;
			_pstResult = pstResult;
			_pstComment = pstComment;
			_pstStartRun = startRun;
			_pstStopRun = endRun;
			_pstSize = size;
			_pstSavePath = savePath;
			_pstBackupFileSize = BackupFileSize;
			_pstAddToProfile = AddToProfile;
			_pstAllItemsMigrated = AllItemsMigrated;
			_pstMigrateFilename = MigrateFilename;

		}
		#endregion

		#region methodes
		/// <summary>
		/// Writes every field to the trace, one TRACE call per field, in the same order as the
		/// database columns.
		/// </summary>
		public void Trace_LogPSTTreated(WeltaLio.TRACELVL tracelvl)
		{
			AOMTrace.TRACE("_logID = " + _logID);
			AOMTrace.TRACE("_pstID = " + _pstID);
			AOMTrace.TRACE("_pstName = " + _pstName);
			AOMTrace.TRACE("_pstAction = " + _pstAction);
			AOMTrace.TRACE("_pstResult = " + _pstResult);
			AOMTrace.TRACE("_pstComment = " + _pstComment);
			AOMTrace.TRACE("_pstStartRun = " + _pstStartRun);
			AOMTrace.TRACE("_pstStopRun = " + _pstStopRun);
			AOMTrace.TRACE("_pstSize = " + _pstSize);
			AOMTrace.TRACE("_pstSavePath = " + _pstSavePath);
			AOMTrace.TRACE("_pstBackupFileSize = " + _pstBackupFileSize);
			AOMTrace.TRACE("_pstAddToProfile = " + _pstAddToProfile);
			AOMTrace.TRACE("_pstAllItemsMigrated = " + _pstAllItemsMigrated);
			AOMTrace.TRACE("_pstMigrateFilename = " + _pstMigrateFilename);
		}
		/// <summary>
		/// Uses the tracer's current level; UpdateLogPSTTreatedToDB calls the same overload with
		/// that level.
		/// </summary>
		public void Trace_LogPSTTreated()
		{
			Trace_LogPSTTreated(this.AOMTrace.CurrentTracelvl);
		}

		/// <summary>
		/// Méthode GetPSTDetailsFromPST de la classe LogPSTTreated.
		/// </summary>
		public LogPSTDetails[] GetPSTDetailsFromPST()
		{
			LogPSTDetails [] ret;

			// Returns null rather than an empty array when there is no tracer. Otherwise it
			// returns a new array, so changes to it do not alter the internal list.
			if (AOMTrace == null) 
				return null;

			ret = new LogPSTDetails[_pstDetailsList.Count];
			_pstDetailsList.CopyTo(ret);
			return ret;
		}

		/// <summary>
		/// Méthode GetFolderDetailsFromPST de la classe LogPSTTreated.
		/// </summary>
		public LogPSTFolderDetail[] GetFolderDetailsFromPST()
		{
			LogPSTFolderDetail [] ret;

			if (AOMTrace == null) 
				return null;

			// The list holds only LogPSTFolderDetail, so the cast done by CopyTo into the typed array
			// succeeds. An empty list gives an empty array, not null.
			ret = new LogPSTFolderDetail[_pstFolderDetailsList.Count];
			_pstFolderDetailsList.CopyTo(ret);
			return ret;
		}

		/// <summary>
		/// Méthode SetRunningPSTToHalted de la classe LogPSTTreated.
		/// </summary>
		public static bool SetRunningPSTToHalted(WeltaLio.FensaVik AOMTrace, int logID)
		{
			// Static: does not touch any instance. It switches the rows of one log whose result is
			// Running to Halted and leaves Waiting rows as they are, unlike HaltRunningPSTs.
			if (AOMTrace == null)
			{
				return false;
			}
			AOMTrace.TRACE_ENTER();
			//ouverture de la base de données
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(AOMTrace);
			if (!db.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned : " + db.GetLastError());
				return false;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");
			// Acces au PST treated
			string request = "UPDATE LogPSTTreated SET PSTResult=" + (int) JobResult.Halted + " WHERE PSTResult=" + (int) JobResult.Running + " AND LogID=" + logID + ";";
			if (!db.ExecuteQuery(request))
			{
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + request + " -- " + db.GetLastError());
				return false;
			}
			db.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// Méthode GetLastPSTID de la classe LogPSTTreated.
		/// </summary>
		public static int GetLastPSTID(WeltaLio.FensaVik AOMTrace)
		{
			// Returns -1 on any failure. AddLogPSTTreatedToDB treats -1 as an error and otherwise
			// uses the returned value + 1 as the new PSTID.
			if (AOMTrace == null)
			{
				return -1;
			}
			AOMTrace.TRACE_ENTER();
			//ouverture de la base de données
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(AOMTrace);
			if (!db.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned : " + db.GetLastError());
				return -1;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");
			// Acces au module
			string request = "SELECT MAX(PSTID) AS PSTID FROM LogPSTTreated";
			if (!db.ExecuteQuery(request))
			{
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + request + " -- " + db.GetLastError());
				return -1;
			}
			// When the MAX query gives no row at all, 1 is returned, so the next ID will be 2.
			if (!db.Read())
			{
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT("No value returned : first log, PSTID = 1");
				return 1;
			}
			int lastID =  db.GetInt32("PSTID");
			// A -1 from GetInt32 on the MAX column maps to 0, so the first inserted entry gets
			// PSTID 1. Example: existing IDs 1..41 return 41, and the next entry gets 42.
			if (lastID==-1)
			{
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT();
				return 0;
			}
			db.Close(AOMTrace);
			AOMTrace.TRACE_EXIT("Value returned : PSTID = " + lastID);
			return lastID;
		}

		/// <summary>
		/// Méthode GetLogPSTTreatedFromID de la classe LogPSTTreated.
		/// </summary>
		public static LogPSTTreated GetLogPSTTreatedFromID(WeltaLio.FensaVik AOMTrace, int PSTID)
		{
			// Static loader. Returns null on a null tracer, an open failure, a query failure or an
			// unknown PSTID. Otherwise it builds the object from the first matching row.
			if (AOMTrace == null)
				return null;

			AOMTrace.TRACE_ENTER();
			//ouverture de la base de données
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(AOMTrace);
			if (!db.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return null;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");
			// Acces au module
			string request = "SELECT * FROM LogPSTTreated WHERE PSTID=" + PSTID;
			if (!db.ExecuteQuery(request))
			{
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + request + " -- " + db.GetLastError());
				return null;
			}
			// This message is also logged when the PSTID simply does not exist; the method returns
			// null either way.
			if (!db.Read())
			{
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT("No value returned : first job, JobID = 1");
				return null;
			}
			int pstID = db.GetInt32("PSTID");
			int logID =  db.GetInt32("LogID");
			string pstName = db.GetString("PSTName");
			JobAction pstAction = (JobAction) db.GetInt32("PSTAction");
			JobResult pstResult = (JobResult) db.GetInt32("PSTResult");
			string pstComment = db.GetString("PSTComment");
			// Dates and sizes come back as decimals and are cast to long. A stored value of 0
			// becomes DateTime.MinValue.
			DateTime startRun = new DateTime((long) db.GetDecimal("PSTStartRun"));
			DateTime endRun = new DateTime((long) db.GetDecimal("PSTStopRun"));
			long size = (long) db.GetDecimal("PSTSize");
			string savePath = db.GetString("PSTSavePath");
			long backupFileSize = (long) db.GetDecimal("PSTBackupFileSize");
			bool addtoprofile = db.GetBoolean("PSTAddToProfile");
			bool allitemsmigrated = db.GetBoolean("PSTAllItemsMigrated");
			string migratefilename = db.GetString("PSTMigrateFilename");

			//création du job
			LogPSTTreated LogPST = new LogPSTTreated(AOMTrace, pstID, logID, pstName, pstAction, pstResult, 
				pstComment, startRun, endRun, size, savePath, backupFileSize, addtoprofile, allitemsmigrated, migratefilename);
			// The returned object has empty detail lists; only the LogPSTTreated columns are
			// loaded here.
			db.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return LogPST;
		}

		/// <summary>
		/// Méthode SetStartRunDate de la classe LogPSTTreated.
		/// </summary>
		public bool SetStartRunDate(DateTime date)
		{
			// Needs a non-null AOMTrace, as does every instance method that follows, since it
			// calls the tracer before any check.
			AOMTrace.TRACE_ENTER();
			//ouverture de la base de données
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(AOMTrace);
			if (!db.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");
			// The field is updated before the UPDATE runs, so on an SQL failure the object keeps
			// the new date while the row keeps the old one.
			_pstStartRun = date;
			// Acces au job
			string request = "UPDATE LogPSTTreated SET PSTStartRun=" + _pstStartRun.Ticks + " WHERE PSTID=" + _pstID + ";";
			if (!db.ExecuteSQL(request))
			{
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + request + " -- " + db.GetLastError());
				return false;
			}
			db.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// Méthode SetComment de la classe LogPSTTreated.
		/// </summary>
		public bool SetComment()
		{
			// Writes only the current _pstComment, with quotes doubled. Called by the Comment
			// setter, and can also be called directly after the field has been set.
			AOMTrace.TRACE_ENTER();
			//ouverture de la base de données
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(AOMTrace);
			if (!db.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");
			// Acces au module
			string request = "UPDATE LogPSTTreated SET PSTComment='" + _pstComment.Replace("'", "''") + "' WHERE PSTID=" + _pstID + ";";
			if (!db.ExecuteSQL(request))
			{
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + request + " -- " + db.GetLastError());
				return false;
			}
			db.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// Méthode SetPSTSavePath de la classe LogPSTTreated.
		/// </summary>
		public bool SetPSTSavePath()
		{
			// A null _pstSavePath skips the UPDATE but still returns true, so the stored path
			// stays as it was.
			AOMTrace.TRACE_ENTER();
			//ouverture de la base de données
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(AOMTrace);
			if (!db.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");
			// Acces au job
			if (_pstSavePath != null)
			{
				string request = "UPDATE LogPSTTreated SET PSTSavePath='" + _pstSavePath.Replace("'", "''") + "' WHERE PSTID=" + _pstID + ";";
				if (!db.ExecuteSQL(request))
				{
					db.Close(AOMTrace);
					AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + request + " -- " + db.GetLastError());
					return false;
				}
			}
			db.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// Méthode SetPSTBackupFileSize de la classe LogPSTTreated.
		/// </summary>
		public bool SetPSTBackupFileSize()
		{
			// Persists the value already held in _pstBackupFileSize; set BackupFileSize first,
			// since this method takes no argument.
			AOMTrace.TRACE_ENTER();
			//ouverture de la base de données
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(AOMTrace);
			if (!db.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");
			// Acces au job
			string request = "UPDATE LogPSTTreated SET PSTBackupFileSize=" + _pstBackupFileSize + " WHERE PSTID=" + _pstID + ";";
			if (!db.ExecuteSQL(request))
			{
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + request + " -- " + db.GetLastError());
				return false;
			}
			db.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// Méthode SetStopRunDate de la classe LogPSTTreated.
		/// </summary>
		public bool SetStopRunDate(DateTime date)
		{
			// Same order as SetStartRunDate: the field changes first, and the row only if the
			// UPDATE succeeds.
			AOMTrace.TRACE_ENTER();
			//ouverture de la base de données
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(AOMTrace);
			if (!db.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");
			// Stored as Ticks, the count of 100-nanosecond intervals since 0001-01-01, matching
			// how GetLogPSTTreatedFromID reads it back.
			_pstStopRun = date;
			// Acces au job
			string request = "UPDATE LogPSTTreated SET PSTStopRun=" + _pstStopRun.Ticks + " WHERE PSTID=" + _pstID + ";";
			if (!db.ExecuteSQL(request))
			{
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + request + " -- " + db.GetLastError());
				return false;
			}
			db.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// Méthode SetEstimatedLogStopRunDate de la classe
		/// estime et positionne la date de fin du log
		/// </summary>
		public bool SetEstimatedLogStopRunDate(DateTime date)
		{
			// Updates the parent Logs row keyed by _logID, not this PST row; no field of this
			// object changes.
			AOMTrace.TRACE_ENTER();
			//ouverture de la base de données
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(AOMTrace);
			if (!db.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");
			// Acces au job
			string request = "UPDATE Logs SET LogStopRun=" + date.Ticks + " WHERE LogID=" + _logID + ";";
			if (!db.ExecuteSQL(request))
			{
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + request + " -- " + db.GetLastError());
				return false;
			}
			db.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// Méthode HaltRunningPSTs de la classe LogPSTTreated.
		/// </summary>
		public static bool HaltRunningPSTs(WeltaLio.FensaVik AOMTrace)
		{
			// Static and global: every Running or Waiting row, across all logs, becomes Halted.
			// There is no null check on AOMTrace here.
			AOMTrace.TRACE_ENTER();
			//ouverture de la base de données
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(AOMTrace);
			if (!db.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");
			// Acces au job
			string request = "UPDATE LogPSTTreated SET PSTResult=" + (int) JobResult.Halted + " " +
				"WHERE PSTResult=" + (int) JobResult.Running + " OR PSTResult=" + (int) JobResult.Waiting + ";";
			if (!db.ExecuteSQL(request))
			{
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + request + " -- " + db.GetLastError());
				return false;
			}
			db.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return true;

		}

		/// <summary>
		/// Méthode AddLogPSTTreatedToDB de la classe LogPSTTreated.
		/// </summary>
		public bool AddLogPSTTreatedToDB()
		{
			// Inserts this entry as a new row. The connection opened here is used only for the
			// final INSERT; GetLastPSTID opens its own connection. _pstName, _pstComment,
			// _pstSavePath and _pstMigrateFilename must be non-null, since Replace is called on
			// each of them.
			AOMTrace.TRACE_ENTER();
			//ouverture de la base de données
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(AOMTrace);
			if (!db.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			// Obtenir une ID valide pour le log
			int lastID = GetLastPSTID(AOMTrace);
			if (lastID == -1)
			{
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("Problem occured while retrieving next ID.");
				return false;
			}
			// Any earlier _pstID, including the -1 placeholder, is replaced by max+1 here. Once
			// _pstID is not -1, AddLogPSTDetails and AddLogPSTFolderDetail write new details at
			// once.
			_pstID = lastID + 1;
			AOMTrace.TRACE("Last ID = " + lastID + "; new ID = " + _pstID);

			// Ajout des détails de chaque fichier dans la DB
			int i;
			// Detail rows are written before the LogPSTTreated row itself, and their results are
			// not checked. A failing INSERT below returns false after these rows have already been
			// written.
			for (i = 0; i < _pstDetailsList.Count; i++)
			{
				LogPSTDetails details;
				details = (LogPSTDetails) _pstDetailsList[i];
				if (details != null)
					details.AddLogPSTDetailsToDB(_pstID);
			}

			// Ajout des détails de chaque répertoire dans la DB
			int j;
			for (j = 0; j < _pstFolderDetailsList.Count; j++)
			{				
				LogPSTFolderDetail folderDetail;
				folderDetail = (LogPSTFolderDetail) _pstFolderDetailsList[j];
				if (folderDetail != null)
					folderDetail.AddLogPSTFolderDetailToDB(_pstID);
			}

			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");
			// Acces au job
			string request = "INSERT INTO LogPSTTreated (PSTID, LogID, PSTName, PSTAction, PSTResult, PSTComment, PSTStartRun, " +
				"PSTStopRun, PSTSize, PSTSavePath, PSTBackupFileSize , PSTAddToProfile, PSTAllItemsMigrated, PSTMigrateFilename ) VALUES (" + _pstID + ", " + _logID + ", '" + _pstName.Replace("'", "''") + "', "+ 
				(int) _pstAction + ", " + (int) _pstResult + ", '" + _pstComment.Replace("'","''") + "', " + _pstStartRun.Ticks + ", " + 
				_pstStopRun.Ticks + ", " + _pstSize + ", '" + _pstSavePath.Replace("'", "''") + "', " + _pstBackupFileSize +
				", " + _pstAddToProfile + ", " + _pstAllItemsMigrated +  ", '" + _pstMigrateFilename.Replace("'", "''") + "');";
			// The booleans go into the SQL as the C# text True or False, and dates go in as tick
			// counts.
			if (!db.ExecuteSQL(request))
			{
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + request + " -- " + db.GetLastError());
				return false;
			}
			db.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// Méthode privée SetPSTResult de la classe LogPSTTreated.
		/// </summary>
		private bool SetPSTResult(JobResult PSTResult, WeltaLio.FensaVik traces)
		{
			// Shared by the four public result setters below, which always pass this instance's
			// AOMTrace as traces.
			traces.TRACE_ENTER();
			// Any result value above Last is rejected before the database is touched. Negative casts
			// are not checked.
			if ((int) PSTResult > (int) JobResult.Last)
			{
				traces.TRACE_EXIT_ERROR("jobResult parameter is wrong.");
				return false;
			}
			//ouverture de la base de données
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(traces);
			if (!db.Open(DBMgr.DatabasePath, traces))
			{
				traces.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			traces.TRACE("Database " + DBMgr.DatabasePath + " opened");
			// As in SetStartRunDate, the in-memory result changes before the UPDATE, so it stays
			// changed even when the UPDATE fails.
			_pstResult = PSTResult;

			// Acces au PSTTreated
			string request = "UPDATE LogPSTTreated SET PSTResult="  + (int) _pstResult + " WHERE PSTID=" + _pstID + ";";
			if (!db.ExecuteSQL(request))
			{
				db.Close(traces);
				traces.TRACE_EXIT_ERROR("SQL Query did not succeed : " + request + " -- " + db.GetLastError());
				return false;
			}
			db.Close(traces);
			traces.TRACE_EXIT();
			return true;
		}
		
		/// <summary>
		/// Méthode SetPSTRunning de la classe LogPSTTreated.
		/// </summary>
		public bool SetPSTRunning()
		{
			// Each of the result wrappers returns SetPSTResult's bool unchanged; this one records
			// Running.
			return SetPSTResult(JobResult.Running, AOMTrace);
		}

		/// <summary>
		/// Méthode SetPSTResultHalted de la classe LogPSTTreated.
		/// </summary>
		public bool SetPSTResultHalted()
		{
			// Records Halted for this PST alone, unlike the static HaltRunningPSTs.
			return SetPSTResult(JobResult.Halted, AOMTrace);
		}

		/// <summary>
		/// Méthode SetPSTResultOK de la classe LogPSTTreated.
		/// </summary>
		public bool SetPSTResultOK()
		{
			return SetPSTResult(JobResult.OK, AOMTrace);
		}

		/// <summary>
		/// Méthode SetPSTResultKO de la classe LogPSTTreated.
		/// </summary>
		public bool SetPSTResultKO()
		{
			return SetPSTResult(JobResult.KO, AOMTrace);
		}

		/// <summary>
		/// Méthode UpdateLogPSTTreatedToDB de la classe LogPSTTreated.
		/// </summary>
		public bool UpdateLogPSTTreatedToDB()
		{
			// Rewrites every column except PSTID from the current fields, so it needs a prior
			// AddLogPSTTreatedToDB (or a loaded object) for the WHERE clause to match a row.
			// Declared outside the try so the catch can close the connection.
			OleDbMgr.OleDBMgr db = null;
			try
			{
				AOMTrace.TRACE_ENTER();
				//ouverture de la base de données
				db = new OleDbMgr.OleDBMgr(AOMTrace);
				if (!db.Open(DBMgr.DatabasePath, AOMTrace))
				{
					AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
					return false;
				}
				AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");
				Trace_LogPSTTreated(this.AOMTrace.CurrentTracelvl);

				// A null save path is stored as an empty string and also left as "" in the field.
				// The name, comment and migrate filename get no such guard and must be non-null.
				if (_pstSavePath == null)
					_pstSavePath = "";
				// Acces au PSTTreated
				string request = "UPDATE LogPSTTreated SET LogID=" +  _logID  + ", PSTName='" + _pstName.Replace("'", "''") + "', " +
					"PSTAction=" + (int) _pstAction + ", PSTResult=" + (int) _pstResult + ", PSTComment='" + _pstComment.Replace("'","''") + "', " +
					"PSTStartRun=" + _pstStartRun.Ticks + ", PSTStopRun=" + _pstStopRun.Ticks + ", PSTSize=" + _pstSize + ", " +
					"PSTSavePath='" + _pstSavePath.Replace("'", "''")  + "', PSTBackupFileSize=" + _pstBackupFileSize +
					", PSTAddToProfile=" + _pstAddToProfile + ", PSTAllItemsMigrated=" + _pstAllItemsMigrated + ", PSTMigrateFilename='" + _pstMigrateFilename.Replace("'", "''") +
					"' WHERE PSTID=" + _pstID + ";";
				AOMTrace.TRACE(request);
				if (!db.ExecuteSQL(request))
				{
					db.Close(AOMTrace);
					AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + request + " -- " + db.GetLastError());
					return false;
				}
				db.Close(AOMTrace);
				
			}
			catch (Exception e)
			{
				// Exceptions are logged, the connection is closed if it was created, and the
				// exception propagates to the caller instead of returning false.
				AOMTrace.TRACE_EXIT_ERROR(e.Message);
				// Rethrowing with "throw e" resets the stack trace to this line.
				if (db != null)
					db.Close(AOMTrace);
				throw e;
			}
			AOMTrace.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// Méthode AddLogPSTDetails de la classe LogPSTTreated.
		/// </summary>
		public bool AddLogPSTDetails(LogPSTDetails src)
		{
			// A null argument returns false and adds nothing.
			AOMTrace.TRACE_ENTER();
			if (src == null)
			{
				AOMTrace.TRACE_EXIT_ERROR("No LogPSTDetails source ...");
				return false;
			}
			// The row is written right away only once this PST has its ID; before that, with the
			// constructor's placeholder -1, AddLogPSTTreatedToDB writes it under the new ID.
			if (_pstID != -1)
				src.AddLogPSTDetailsToDB(_pstID);
			// The object is kept in the list even when it was already written, so
			// GetPSTDetailsFromPST returns all details added since construction.
			_pstDetailsList.Add(src);
			AOMTrace.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// Méthode AddLogPSTFolderDetail de la classe LogPSTTreated.
		/// </summary>
		public bool AddLogPSTFolderDetail(LogPSTFolderDetail src)
		{
			// A null argument returns false, as in AddLogPSTDetails.
			AOMTrace.TRACE_ENTER();
			if (src == null)
			{
				AOMTrace.TRACE_EXIT_ERROR("No LogPSTFolderDetail source ...");
				return false;
			}
			// Same ordering rule as AddLogPSTDetails: written now under an assigned ID, else by
			// AddLogPSTTreatedToDB.
			if (_pstID != -1)
				src.AddLogPSTFolderDetailToDB(_pstID);
			// Kept for GetFolderDetailsFromPST and for the write loop in AddLogPSTTreatedToDB.
			_pstFolderDetailsList.Add(src);
			AOMTrace.TRACE_EXIT();
			return true;
		}

		#endregion
	}
}
