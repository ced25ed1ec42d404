/*
 * Represents one run record of a job, kept both in memory and as a row of the Logs table, together
 * with the configured sources and treated PST entries that belong to it. Static methods read rows
 * into Log objects through the private constructors, all of which funnel into Initialize, while
 * CreateLogFromJob builds a fresh Log from a Job and inserts it. Property setters change fields
 * only, except Comment, whereas the Set and Update methods change a field and then issue an UPDATE
 * for the row with this LogID. Each database method creates its own OleDBMgr on
 * DBMgr.DatabasePath, runs one or two statements and closes it on every path after a successful
 * Open, reporting failure as false, null or -1. Tick values coming from the database are clamped
 * into the DateTime range before use.
 */
using System;
using System.Collections;

namespace PSTStationCore
{
	/// <summary>
	/// Instances come only from the static methods below, since every constructor is private.
	/// </summary>
	public class Log
	{
		// members
		private ArrayList _sourceList;
		/// <summary>
		/// Holds LogPSTTreated entries in insertion order, as the list above holds
		/// LogPSTSourceConfigured entries; both start with capacity 10 and are created in
		/// Initialize.
		/// </summary>
		private	ArrayList _pstList;
		/// <summary>
		/// Tracer given at construction and used by the instance methods; the static methods take
		/// their own tracer parameter instead.
		/// </summary>
		private WeltaLio.FensaVik	 AOMTrace;

		// attributes
		private int _logID ;					//int The unique job identifier.
		private string _logName;				//string The job name given by the user
		private JobAction _logAction;			// JobAction The job action. Import or Export Date or Keep
		private JobStatus _logStatus;			// JobStatus The job running status. Scheduled, Running, Halted.
		private JobResult _logResult;			// JobResult The job result. OK, KO, Inconsistent
		private DateTime _logStartRun;			//DateTime The date and time when the last run occured.
		private DateTime _logStopRun;			//DateTime
		/// <summary>
		/// Must not be null when AddLogToDB or UpdateLogToDB run, since both call Replace on it to
		/// double single quotes.
		/// </summary>
		private string _logWorkingDir;			// string
		private bool _logRepairBackupFile;
		private bool _logBackupOverwrite;
		/// <summary>
		/// Not part of the INSERT or the general UPDATE; only UpdateCommentToDB, called by the
		/// Comment setter, writes it.
		/// </summary>
		private string _logComment;
		/// <summary>
		/// May be null: the SQL builders then concatenate nothing between the quotes, so the column
		/// receives an empty string.
		/// </summary>
		private string _logSchedule;
		#region private methods

		
		/// <summary>
		/// For a Log with a known ID but no comment; comment and schedule both default to
		/// string.Empty.
		/// </summary>
		private Log(WeltaLio.FensaVik traces, int logID, string jobName, JobAction jobAction, JobStatus jobStatus, JobResult jobResult
			  ,long jobStartRun, long jobStopRun, string workingDir,bool repairBackupFile, bool backupOverwrite )
		{
			Initialize(traces, logID, jobName, jobAction, jobStatus, jobResult, jobStartRun, jobStopRun,string.Empty, workingDir,repairBackupFile,backupOverwrite,string.Empty);
		}

		/// <summary>
		/// Builds a Log not yet stored, with ID -1; CreateLogFromJob uses this form and AddLogToDB
		/// later assigns the real ID.
		/// </summary>
		private Log(WeltaLio.FensaVik traces,string jobName, JobAction jobAction, JobStatus jobStatus, JobResult jobResult
			  ,long jobStartRun, long jobStopRun, string workingDir,bool repairBackupFile, bool backupOverwrite )
		{
			Initialize(traces, -1, jobName, jobAction, jobStatus, jobResult, jobStartRun, jobStopRun,string.Empty, workingDir,repairBackupFile,backupOverwrite,string.Empty);
		}

		/// <summary>
		/// Same as the full form below with an empty schedule.
		/// </summary>
		private Log(WeltaLio.FensaVik traces, int logID, string jobName, JobAction jobAction, JobStatus jobStatus, JobResult jobResult
			,long jobStartRun, long jobStopRun, string comment, string workingDir,bool repairBackupFile, bool backupOverwrite )
		{
			Initialize(traces, logID, jobName, jobAction, jobStatus, jobResult, jobStartRun, jobStopRun, comment,workingDir,repairBackupFile,backupOverwrite,string.Empty);
		}
		
		/// <summary>
		/// Full form used when rebuilding a Log from a Logs row, so every column read is passed
		/// through.
		/// </summary>
		private Log(WeltaLio.FensaVik traces, int logID, string jobName, JobAction jobAction, JobStatus jobStatus, JobResult jobResult
			,long jobStartRun, long jobStopRun, string comment, string workingDir,bool repairBackupFile, bool backupOverwrite,string logSchedule )
		{
			Initialize(traces, logID, jobName, jobAction, jobStatus, jobResult, jobStartRun, jobStopRun, comment, workingDir,repairBackupFile,backupOverwrite,logSchedule);
		}
		
		
		private void Initialize(WeltaLio.FensaVik traces, int logID, string jobName, JobAction jobAction, JobStatus jobStatus, JobResult jobResult
			,long jobStartRun, long jobStopRun, string comment, string workingDir,bool repairBackupFile, bool backupOverwrite, string logSchedule)
		{
			// The lists are created first so the Add and Get methods never meet null, even on a
			// Log rebuilt from the database with no children loaded.
			_sourceList = new ArrayList(10);
			_pstList = new ArrayList(10);
			AOMTrace = traces;
			AOMTrace.TRACE_ENTER("Initialize Log");
			_logID = logID;
			_logName = jobName;
			_logAction = jobAction;
			_logStatus = jobStatus;
			_logResult = jobResult;
            // Clamps the tick count into DateTime's range so the DateTime constructor cannot
            // throw: -5 becomes MinValue, 0 gives new DateTime(0), which equals MinValue, and any
            // value at or above MaxValue.Ticks becomes MaxValue.
            _logStartRun = (jobStartRun < DateTime.MinValue.Ticks ? DateTime.MinValue : (jobStartRun < DateTime.MaxValue.Ticks ? new DateTime(jobStartRun) : DateTime.MaxValue));
            _logStopRun = (jobStopRun < DateTime.MinValue.Ticks ? DateTime.MinValue : (jobStopRun < DateTime.MaxValue.Ticks ? new DateTime(jobStopRun) : DateTime.MaxValue));
			_logComment = comment;
			_logRepairBackupFile = repairBackupFile;
			_logWorkingDir = workingDir;
			_logBackupOverwrite = backupOverwrite;
			_logSchedule = logSchedule;
			// Traces the final field values, so it has to stay after all assignments.
			Trace_Log();
			AOMTrace.TRACE_EXIT("Initialize Log");

		}

		/// <summary>
		/// Writes ID, name, action, status, run times, repair flag, working directory and overwrite
		/// flag, one TRACE call each.
		/// </summary>
		public void Trace_Log(WeltaLio.TRACELVL tracelvl)
		{
			AOMTrace.TRACE("_logID = " + _logID);
			AOMTrace.TRACE("_logName = " + _logName);
			AOMTrace.TRACE("_logAction = " + _logAction);
			AOMTrace.TRACE("_logStatus = " + _logStatus);
			AOMTrace.TRACE("_logStartRun =  " + _logStartRun);
			AOMTrace.TRACE("_logStopRun =  " + _logStopRun);
			AOMTrace.TRACE("_logRepairBackupFile = " + _logRepairBackupFile);
			AOMTrace.TRACE("_logWorkingDir = " + _logWorkingDir);
			AOMTrace.TRACE("_logBackupOverwrite = " + _logBackupOverwrite);
		}

		/// <summary>
		/// Passes the tracer's current level to the overload above.
		/// </summary>
		public void Trace_Log()
		{
			Trace_Log(AOMTrace.CurrentTracelvl);
		}

		#endregion


		#region public properties

		/// <summary>
		/// Unlike the other setters, assigning Comment writes to the database at once; the bool
		/// returned by UpdateCommentToDB is discarded, so the caller cannot tell whether the row
		/// was updated.
		/// </summary>
		public string Comment
		{
			get
			{
				return _logComment;
			}
			set
			{
				_logComment = value;
				AOMTrace.TRACE("LOG COMMENT : " + _logComment);
				UpdateCommentToDB();
			}
		}

		// start date
		public long StartRun
		{
			// get start time
			get
			{
                return _logStartRun.Ticks;
			}
			// set start time
			set
			{
                // Changes memory only; SetStartRunDate or UpdateLogToDB persist it. Same clamping
                // as Initialize, so long.MaxValue becomes DateTime.MaxValue.
                _logStartRun = (value < DateTime.MinValue.Ticks ? DateTime.MinValue : (value < DateTime.MaxValue.Ticks ? new DateTime(value) : DateTime.MaxValue));
			}
		}

		// stop date
		public long StopRun
		{
			// get stop date
			get
			{
                return _logStopRun.Ticks;
			}
			// set stop date
			set
			{
                // Changes memory only; SetStopRunDate or UpdateLogToDB persist it, with the same
                // clamping as StartRun.
                _logStopRun = (value < DateTime.MinValue.Ticks ? DateTime.MinValue : (value < DateTime.MaxValue.Ticks ? new DateTime(value) : DateTime.MaxValue));
			}
		}

		// last result
		public JobResult Result
		{
			// get last result
			get
			{
				return _logResult;
			}
			// set last result
			set
			{
				// Memory only; the SetJob methods below change the result and write it to the row
				// in one step.
				_logResult = value;
			}
		}

		// current status
		public JobStatus Status
		{
			// get current status
			get
			{
				return _logStatus;
			}
			// set current status
			set
			{
				// Memory only; UpdateLogToDB is what writes the status to the row.
				_logStatus = value;
			}
		}

		// id
        public int LogID
		{
			// Stays -1 until AddLogToDB assigns one; the Load methods use it in their WHERE
			// clause, so they have to run on a Log that has an ID.
			get
			{
				return _logID;
			}
		}

		// action
		public JobAction Action
		{
			get
			{
				return _logAction;
			}
		}

		// name
		public string Name
		{
			get
			{
				return _logName;
			}
		}
		#endregion

		#region private methods

		#region save resolution

		// save the comment
		public bool UpdateCommentToDB()
		{
			AOMTrace.TRACE_ENTER();
			// Opens a separate connection used only for this single UPDATE.
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(AOMTrace);

			// open the database
			if (db.Open(DBMgr.DatabasePath, AOMTrace) == false)
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");

			// execute the sql request
			string sqlRequest="UPDATE Logs SET LogComment='" + _logComment.Replace("'","''" ) + "' WHERE LogID=" + _logID + ";";
			// Single quotes in the comment are doubled before being embedded, so a comment it's is
			// sent as 'it''s'.
			if(db.ExecuteSQL(sqlRequest) == false)
			{
				// close the database
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sqlRequest + " -- " + db.GetLastError());
				return false;
			}

			// close the database
			db.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return true;
		}
		#endregion
		#endregion

		#region public methods
		
		// Add an PST source
		public bool AddLogPSTSourceConfigured(LogPSTSourceConfigured src)
		{
			AOMTrace.TRACE_ENTER();
			// A null entry is refused with false and the list is left unchanged.
			if (src == null)
			{
				AOMTrace.TRACE_EXIT_ERROR("No log source ...");
				return false;
			}

			src.Trace_LogPSTSourceConfigured();
			// No duplicate check: adding the same source twice stores it twice, and AddLogToDB
			// would then save it twice.
			_sourceList.Add(src);
			AOMTrace.TRACE_EXIT();
			return true;
		}

		// Add an PST treated
		public bool AddLogPSTTreated(LogPSTTreated src)
		{
			AOMTrace.TRACE_ENTER();
			if (src == null)
			{
				AOMTrace.TRACE_EXIT_ERROR("No pst source ...");
				return false;
			}
			src.Trace_LogPSTTreated();
			// Same rules as for sources: null refused, duplicates kept, order of addition
			// preserved.
			_pstList.Add(src);
			AOMTrace.TRACE_EXIT();
			return true;
		}

		// get log source
		public LogPSTSourceConfigured[] GetPSTSourceConfiguredFromLog()
		{
			// Returns null when no tracer is set and also when the list is empty, so callers get
			// null rather than a zero-length array.
			if ( AOMTrace == null)
				return null;

			AOMTrace.TRACE_ENTER();
			LogPSTSourceConfigured[] tmpSource = null;
			if (_sourceList.Count > 0)
			{
				tmpSource = new LogPSTSourceConfigured[_sourceList.Count];
				// Copies the references into a new array, so changing the array does not affect
				// the list, but the entries themselves are shared.
				_sourceList.CopyTo(tmpSource);
			}
			AOMTrace.TRACE_EXIT();
			return tmpSource;
		}

		// get treated PSTs
		public LogPSTTreated[] GetLogPSTTreatedFromLog()
		{
			if ( AOMTrace == null)
				return null;

			AOMTrace.TRACE_ENTER();
			LogPSTTreated[] tmpPst = null;
			if (_pstList.Count > 0)
			{
				tmpPst = new LogPSTTreated[_pstList.Count];
				// Same snapshot behaviour as the source getter: a new array, shared entries, null
				// when empty.
				_pstList.CopyTo(tmpPst);
			}
			AOMTrace.TRACE_EXIT();
			return tmpPst;
		}

		public LogPSTTreated GetLogPSTTreated(int index)
		{

			// Index has to be within 0..Count-1; ArrayList throws ArgumentOutOfRangeException
			// otherwise.
			return (LogPSTTreated)_pstList[index];
		}

		/// <summary>
		/// Values above Halted in the JobResult order are rejected, so this guard depends on how
		/// that enum is ordered. The field is changed only after the database has opened. If the
		/// UPDATE then fails, memory and database disagree.
		/// </summary>
		private bool SetLogResult(JobResult jobResult)
		{
			AOMTrace.TRACE_ENTER();
			if (jobResult > JobResult.Halted)
			{
				AOMTrace.TRACE_EXIT_ERROR("jobResult parameter is wrong.");
				return false;
			}

			// open the database
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(AOMTrace);
			if (db.Open(DBMgr.DatabasePath, AOMTrace) == false)
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");

			_logResult = jobResult;

			// execute the sql request
			string sqlRequest = "UPDATE Logs SET LogResult=" + (int)_logResult + " WHERE LogID=" + _logID + ";";
			if(db.ExecuteSQL(sqlRequest) == false)
			{
				// close the database
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sqlRequest + " -- " + db.GetLastError());
				return false;
			}
			
			// close the database
			db.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// Each of these four wrappers records one result value on the row through SetLogResult and
		/// returns its success flag.
		/// </summary>
		public bool SetJobRunning()
		{
			return SetLogResult(JobResult.Running);
		}

		public bool SetJobResultHalted()
		{
			return SetLogResult(JobResult.Halted);
		}

		public bool SetJobResultOK()
		{
			return SetLogResult(JobResult.OK);
		}

		public bool SetJobResultKO()
		{
			return SetLogResult(JobResult.KO);
		}

		/// <summary>
		/// The field changes only after Open succeeds, so a failed Open leaves memory as it was;
		/// the date goes to the column as its Ticks count.
		/// </summary>
		public bool SetStopRunDate(DateTime date)
		{
			AOMTrace.TRACE_ENTER();
			// open the database
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(AOMTrace);
			if (db.Open(DBMgr.DatabasePath, AOMTrace) == false)
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");

			_logStopRun = date; // store date

			// execute the sql request
			string sqlRequest ="UPDATE Logs SET LogStopRun="+ _logStopRun.Ticks +" WHERE LogID=" + _logID + ";";
			if(db.ExecuteSQL(sqlRequest) == false)
			{
				// close the database
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sqlRequest + " -- " + db.GetLastError());
				return false;
			}

			// close the database
			db.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// Mirrors SetStopRunDate for the start time, tracing the date first.
		/// </summary>
		public bool SetStartRunDate(DateTime date)
		{
			AOMTrace.TRACE_ENTER();
			AOMTrace.TRACE("Date : " + date);
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(AOMTrace);
			if (db.Open(DBMgr.DatabasePath, AOMTrace) == false)
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");

			_logStartRun = date; // store date

			// execute the sql request
			string sqlRequest = "UPDATE Logs SET LogStartRun=" + _logStartRun.Ticks + " WHERE LogID=" + _logID + ";";
			if(db.ExecuteSQL(sqlRequest) == false)
			{
				// close the database
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sqlRequest + " -- " + db.GetLastError());
				return false;
			}
			
			// close the database
			db.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// Marks every scheduled run whose result is Running as Halted, stamping the current
		/// time as its stop time. It returns true only when GetCount reports affected rows, and
		/// only then are the processed file records halted too.
		/// </summary>
		static public bool HaltRunningLogs(WeltaLio.FensaVik traces)
		{
			traces.TRACE_ENTER();
			bool bLogsTreated = false;
			// open the database
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(traces);
			if (db.Open(DBMgr.DatabasePath, traces) == false)
			{
				traces.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			traces.TRACE("Database " + DBMgr.DatabasePath + " opened");

			// execute the sql request
			string sqlRequest = "UPDATE Logs SET LogStatus=" + (int) JobStatus.Halted + ", LogResult=" 
				+(int) JobResult.Halted + " , LogStopRun=" + DateTime.Now.Ticks + " WHERE LogStatus=" 
				+ (int) JobStatus.Scheduled + " AND LogResult=" + (int) JobResult.Running 
				+ " ;";

			// DateTime.Now is read once while the statement is built, so every row halted by it
			// gets the same stop tick value; only rows both Scheduled and Running match.
			if(db.ExecuteSQL(sqlRequest) == false)
			{
				// close the database
				db.Close(traces);
				traces.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sqlRequest + " -- " + db.GetLastError());
				return false;
			}

			// GetCount is read from the OleDBMgr object after Close has been called on it.
			db.Close(traces);

			// update the jobs associated to running logs
			if (db.GetCount() > 0)
			{
				bLogsTreated = true;
				LogPSTTreated.HaltRunningPSTs(traces);
				traces.TRACE(WeltaLio.TRACELVL.POLL, "Log is now non-scheduled");
			}
			else
			{
				bLogsTreated = false;
			}

			traces.TRACE_EXIT();
			return bLogsTreated;
		}

		/// <summary>
		/// Builds an unstored Log from the job's fields with stop time 0, which becomes MinValue,
		/// copies each of the job's sources into it, then AddLogToDB assigns the ID and writes
		/// sources and row.
		/// </summary>
		static public Log CreateLogFromJob(WeltaLio.FensaVik AOMTrace, Job job )
		{
			
			AOMTrace.TRACE_ENTER();
			if ( AOMTrace == null)
				return null;
			
			// - Create a log
			Log jobLog = new Log(AOMTrace, job.Name, job.Action, job.Status, job.Result, job.LastRun, 0, job.WorkingDir,job.RepairBackupFile,job.BackupOverwrite);
			
			// - get the source configured
			JobPSTSource[] tmpSource = job.GetSourceFromJob();

			// GetSourceFromJob has to return an array; an empty one yields a Log with no sources.
			for (int i = 0; i < tmpSource.Length; i++)
			{
				// Each source is built with job.JobID as its second argument; the log ID is handed
				// over later, when AddLogToDB calls AddLogPSTSourceConfiguredToDB.
				LogPSTSourceConfigured tmpLogSource = new LogPSTSourceConfigured(AOMTrace, job.JobID, tmpSource[i].SourceType, tmpSource[i].SourceValue, tmpSource[i].SourceProfile);
				jobLog.AddLogPSTSourceConfigured(tmpLogSource);
			}

			// save the log to the database
			
			if (jobLog.AddLogToDB() == false)
			{
				// On failure the Log built above is dropped and the caller gets null.
				AOMTrace.TRACE_EXIT_ERROR("Problem while saving log to DB");
				return null;
			}

			AOMTrace.TRACE_EXIT();
			return jobLog;
		}

		/// <summary>
		/// Deletes every row of the Logs table only; the LogPSTSourceConfigured and LogPSTTreated
		/// tables are not named in this statement, and Log objects already in memory keep their
		/// fields.
		/// </summary>
		static public bool ResetLogs(WeltaLio.FensaVik traces)
		{
			traces.TRACE_ENTER();
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(traces);
			if (db.Open(DBMgr.DatabasePath, traces) == false)
			{
				traces.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			traces.TRACE("Database " + DBMgr.DatabasePath + " opened");

			// execute the sql request
			string sqlRequest = "DELETE * FROM Logs;";
			if(db.ExecuteSQL(sqlRequest) == false)
			{
				// close the database
				db.Close(traces);
				traces.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sqlRequest + " -- " + db.GetLastError());
				return false;
			}
			
			// close the database
			db.Close(traces);
			traces.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// Appends rather than replaces: rows are added to whatever the source list already holds,
		/// so calling it twice duplicates entries. LogID has to be set first.
		/// </summary>
		public bool LoadLogPSTSourceConfiguredFromDB(WeltaLio.FensaVik traces)
		{
			traces.TRACE_ENTER();
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(traces);
			if (db.Open(DBMgr.DatabasePath, traces) == false)
			{
				traces.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			traces.TRACE("Database " + DBMgr.DatabasePath + " opened");

			// execute the sql request
			string sqlRequest = "SELECT * FROM LogPSTSourceConfigured WHERE LogID=" + LogID.ToString() + ";";
			if(db.ExecuteQuery(sqlRequest) == false)
			{
				// close the database
				db.Close(traces);
				traces.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sqlRequest + " -- " + db.GetLastError());
				return false;
			}

			while(db.Read())
			{
				int logSourceID = db.GetInt32("LogPSTSourceConfiguredID");
				int logID = db.GetInt32("LogID");
				string LogSourceValue = db.GetString("LogSourceValue");
				// The stored integer is cast to SourceType as it is, with no range check.
				SourceType LogSourceType = (SourceType)db.GetInt32("LogSourceType");
				string LogSourceProfile = db.GetString("LogSourceProfile");
				
				// create the log PST source configured
				LogPSTSourceConfigured tmpSrc = new LogPSTSourceConfigured(AOMTrace, logSourceID, logID, LogSourceType, LogSourceValue, LogSourceProfile);
				if (AddLogPSTSourceConfigured(tmpSrc) == false)
				{
					db.Close(traces);
					traces.TRACE_EXIT_ERROR("Error while doing request " + sqlRequest + db.GetLastError());
					return false;
				}
			}
			
			// close the database
			db.Close(traces);
			traces.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// Same append behaviour as the source loader; each row becomes a LogPSTTreated whose ticks
		/// are clamped the same way as the Log's own.
		/// </summary>
		public bool LoadLogPSTTreatedFromDB(WeltaLio.FensaVik traces)
		{
			traces.TRACE_ENTER();
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(AOMTrace);
			if (db.Open(DBMgr.DatabasePath, traces) == false)
			{
				traces.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			traces.TRACE("Database " + DBMgr.DatabasePath + " opened");

			// execute the sql request
			string sqlRequest = "SELECT * FROM LogPSTTreated WHERE LogID=" + LogID.ToString() + ";";
			if(db.ExecuteQuery(sqlRequest) == false)
			{
				// close the database
				db.Close(traces);
				traces.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sqlRequest + " -- " + db.GetLastError());
				return false;
			}

			while(db.Read())
			{
				int pstID = db.GetInt32("PSTID");
				int logID = db.GetInt32("LogID");
				string pstName = db.GetString("PSTName");
				JobAction pstAction = (JobAction)db.GetInt32("PSTAction");
				JobResult pstResult = (JobResult)db.GetInt32("PSTResult");
				string pstComment = db.GetString("PSTComment");
				// Tick and size columns are read as decimal and cast to long; an explicit
				// decimal-to-long cast throws OverflowException when the value is outside the long
				// range.
				long pstStartTicks = (long)db.GetDecimal("PSTStartRun");
				long pstStopTicks = (long)db.GetDecimal("PSTStopRun");
				long pstSize = (long)db.GetDecimal("PSTSize");
				string pstSavePath = db.GetString("PSTSavePath");
				long pstBackupFileSize = (long)db.GetDecimal("PSTBackupFileSize");
				bool pstAddToProfile = db.GetBoolean("PSTAddToProfile");
				bool pstAllItemsMigrated = db.GetBoolean("PSTAllItemsMigrated");
				string pstMigrateFilename=db.GetString("PSTMigrateFilename");
				DateTime pstStartRun = (pstStartTicks < DateTime.MinValue.Ticks ? DateTime.MinValue : (pstStartTicks < DateTime.MaxValue.Ticks ? new DateTime(pstStartTicks) : DateTime.MaxValue));
				DateTime pstStopRun = (pstStopTicks < DateTime.MinValue.Ticks ? DateTime.MinValue : (pstStopTicks < DateTime.MaxValue.Ticks ? new DateTime(pstStopTicks) : DateTime.MaxValue));
				
				// create the log PST treated
				LogPSTTreated tmpSrc = new LogPSTTreated(AOMTrace, pstID, logID, pstName, pstAction, pstResult, pstComment, pstStartRun, pstStopRun, pstSize, pstSavePath, pstBackupFileSize, pstAddToProfile, pstAllItemsMigrated,pstMigrateFilename);
				if (AddLogPSTTreated(tmpSrc) == false)
				{
					db.Close(traces);
					traces.TRACE_EXIT_ERROR("Error while doing request " + sqlRequest + db.GetLastError());
					return false;
				}
			}
			
			// close the database
			db.Close(traces);
			traces.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// The ID is taken from MAX(LogID)+1 before anything is written, because the source rows
		/// are saved with that ID before the Logs row is inserted.
		/// </summary>
		public bool AddLogToDB()
		{
			// open the database
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(AOMTrace);
			if (db.Open(DBMgr.DatabasePath, AOMTrace) == false)
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}

			// GetLastLogID opens its own connection while this one is open. -1 means it failed;
			// otherwise a maximum of 41, for example, gives a new ID of 42.
			int lastLogID = GetLastLogID(AOMTrace);
			if (lastLogID == -1)
			{
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("Problem occured while retrieving next ID.");
				return false;
			}

			// store new id
			_logID = lastLogID + 1;
			AOMTrace.TRACE("Last ID = " + lastLogID + "; new ID = " + _logID);
							
			// Null entries are skipped; each remaining source is saved under the new ID, and the
			// results of these saves are not checked.
			for (int i = 0; i < _sourceList.Count; i++)
			{
				LogPSTSourceConfigured tmpSrc = (LogPSTSourceConfigured)_sourceList[i];
				if (tmpSrc != null)
				tmpSrc.AddLogPSTSourceConfiguredToDB(_logID);
			}
	
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");

			// execute the sql request
			string sqlRequest = "INSERT INTO Logs (LogID, " 
				+ "LogName, LogAction, LogStatus, " 
				+ "LogResult, LogStartRun, LogStopRun, "
				+ "LogWorkingDir, LogRepairBackupFile, LogBackupOverwrite,LogSchedule) VALUES (" 
				+ _logID + ", " 
				+ "'" + _logName.Replace("'","''" )  + "', " 
				+ (int)_logAction + ", " 
				+ (int)_logStatus + ", " 
				+ (int)_logResult  + ", " 
				+ (int)DateTime.MinValue.Ticks + ", " 
				+ (int)DateTime.MinValue.Ticks + ", " 
				+ "'" + _logWorkingDir.Replace("'","''")  + "', "
				+ _logRepairBackupFile +  ", " 
				+ _logBackupOverwrite + ",'" 
				+ (_logSchedule == null ? null : _logSchedule.Replace("'","''")) + "');";
			// Both run times are inserted as 0, the MinValue tick count, whatever the fields hold,
			// and LogComment is left out; bools are concatenated as True or False, and a null
			// schedule ends up as ''.
			if(db.ExecuteSQL(sqlRequest) == false)
			{
				// close the database
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sqlRequest + " -- " + db.GetLastError());
				return false;
			}
			
			// close the database
			db.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// Rewrites every column but LogComment for this LogID from the current fields, run times
		/// as ticks; comment changes go through UpdateCommentToDB instead.
		/// </summary>
		public bool UpdateLogToDB()
		{
			// open the database
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(AOMTrace);
			if (db.Open(DBMgr.DatabasePath, AOMTrace) == false)
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");


			// execute the sql request
			string sqlRequest = "UPDATE Logs SET LogName='" + _logName.Replace("'","''")   + "', "
				+ "LogAction=" + (int)_logAction + ", LogStatus=" + (int)_logStatus + ", "  
				+ "LogResult=" + (int)_logResult + ", LogStartRun=" + _logStartRun.Ticks + ", " 
				+ "LogStopRun=" + _logStopRun.Ticks + ", "
				+ "LogWorkingDir='" + _logWorkingDir.Replace("'","''")	+ "', "
				+ "LogRepairBackupFile=" + _logRepairBackupFile + ", LogBackupOverwrite=" + _logBackupOverwrite
				+ ", LogSchedule='" + (_logSchedule == null ? null : _logSchedule.Replace("'","''"))
				+ "' WHERE LogID=" + _logID + ";";
			if(db.ExecuteSQL(sqlRequest) == false)
			{
				// close the database
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sqlRequest + " -- " + db.GetLastError());
				return false;
			}
			
			// close the database
			db.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return true;
		}
		#endregion // public methods

		#region static methods
		// get last log ID
		static public int GetLastLogID(WeltaLio.FensaVik AOMTrace)
		{
			// Returns -1 for a missing tracer or any database failure, which AddLogToDB treats as
			// an error.
			if ( AOMTrace == null)
				return -1;
			AOMTrace.TRACE_ENTER();
			// open the database
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(AOMTrace);
			if (db.Open(DBMgr.DatabasePath, AOMTrace) == false)
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned : " + db.GetLastError());
				return -1;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");
			
			// execute the sql request
			string sqlRequest = "SELECT MAX(LogID) AS LogID FROM Logs";
			if(db.ExecuteQuery(sqlRequest) == false)
			{
				// close the database
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sqlRequest + " -- " + db.GetLastError());
				return -1;
			}

			// get first record if any
			if(db.Read() == false)
			{
				// close the database
				db.Close(AOMTrace);
				// An empty result set is reported as 1, so AddLogToDB would then pick 2 as the new
				// ID.
				AOMTrace.TRACE_EXIT("No value returned : first log, LogID = 1");
				return 1;
			}

			// get the first column value and return it
			// close the database
			int value = db.GetInt32("LogID");
			// A value of -1 from GetInt32 is mapped to 0, so AddLogToDB would give the new Log ID
			// 1.
			if (value == -1)
			{
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT();
				return 0;
			}
			db.Close(AOMTrace);
			AOMTrace.TRACE_EXIT("Value returned : LogID = " + value);
			return value;
		}

		/// <summary>
		/// Fetches the row with the highest LogID, the latest one under AddLogToDB's MAX+1
		/// numbering; returns null on failure or when the table is empty.
		/// </summary>
		static public Log GetLastLog(WeltaLio.FensaVik AOMTrace)
		{
			Log tmpLog = null;

			if ( AOMTrace == null)
				return null;

			AOMTrace.TRACE_ENTER();
			// open the database
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(AOMTrace);
			if (db.Open(DBMgr.DatabasePath, AOMTrace) == false)
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned : " + db.GetLastError());
				return null;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");

			// execute the sql request
			string sqlRequest = "SELECT * FROM Logs WHERE LogID IN (SELECT MAX(LogID) as MaxLogID FROM Logs)";
			if(db.ExecuteQuery(sqlRequest) == false)
			{
				// close the database
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sqlRequest + " -- " + db.GetLastError());
				return null;
			}

			// get first record if any
			if(db.Read())
			{
				// get the first column value and return it
				int logID = db.GetInt32("LogID");
				string logName = db.GetString("LogName");
				JobAction logAction = (JobAction)db.GetInt32("LogAction");
				JobStatus logStatus = (JobStatus)db.GetInt32("LogStatus");
				JobResult logResult = (JobResult)db.GetInt32("LogResult");
				// Run times are stored as decimal ticks, cast to long here and clamped to the
				// DateTime range in Initialize.
				long logStartRun = (long)db.GetDecimal("LogStartRun");
				long logStopRun = (long)db.GetDecimal("LogStopRun");
				string logComment = db.GetString("LogComment");
				bool logRepairBackupFile = db.GetBoolean("LogRepairBackupFile");
				bool logBackupOverwrite = db.GetBoolean("LogBackupOverwrite");
				string logWorkingDir = db.GetString("LogWorkingDir");
				string logSchedule = db.GetString("LogSchedule");

				// create the log object.
				tmpLog = new Log(AOMTrace, logID, logName, logAction, logStatus, logResult, logStartRun, logStopRun, logComment, logWorkingDir,logRepairBackupFile, logBackupOverwrite,logSchedule );
			}

			// close the database
			db.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return tmpLog;
		}

		// get number of log in base
		static public int GetNbLogs(WeltaLio.FensaVik AOMTrace)
		{
			// -1 signals a missing tracer or a failure, keeping it distinct from a real count of
			// 0.
			if ( AOMTrace == null)
				return -1;
			AOMTrace.TRACE_ENTER();
			// open the database
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(AOMTrace);
			if (db.Open(DBMgr.DatabasePath, AOMTrace) == false)
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned : " + db.GetLastError());
				return -1;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");
			
			// execute the sql request
			string sqlRequest = "SELECT COUNT(*) AS NB FROM Logs;";
			if(db.ExecuteQuery(sqlRequest) == false)
			{
				// close the database
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sqlRequest + " -- " + db.GetLastError());
				return -1;
			}

			// get first record if any
			if(db.Read() == false)
			{
				// close the database
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("No record to read");
				return -1;
			}

			// get the first column value and return it
			int iReturn = db.GetInt32("NB");

			// close the database
			db.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return iReturn;
		}

		/// <summary>
		/// Runs two queries on one connection: a COUNT sizes the array, then, after EndRead, the
		/// full SELECT returns rows with the newest LogStartRun first.
		/// </summary>
		static public Log[] GetAllLogsFromDB(WeltaLio.FensaVik AOMTrace)
		{
			if ( AOMTrace == null)
				return null;
			AOMTrace.TRACE_ENTER();
			// open the database
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(AOMTrace);
			if (db.Open(DBMgr.DatabasePath, AOMTrace) == false)
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned : " + db.GetLastError());
				return null;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");

			
			// execute the sql request
			string sqlRequest = "SELECT COUNT(LogID) AS NB From Logs;";
			if(db.ExecuteQuery(sqlRequest) == false)
			{
				//error, close database
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sqlRequest + " -- " + db.GetLastError());
				return null;
			}

			// get first record if any
			if(db.Read() == false)
			{
				//error, close the database
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT("No record to read");
				return null;
			}

			// get number of value
			int nbLogs = db.GetInt32("NB");
			AOMTrace.TRACE("Number of Logs: " + nbLogs);

			// execute the sql request
			db.EndRead();
			sqlRequest = "SELECT * FROM Logs ORDER BY LogStartRun DESC;";
			if(db.ExecuteQuery(sqlRequest) == false)
			{
				// close the database
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sqlRequest + " -- " + db.GetLastError());
				return null;
			}

			// The array always has nbLogs slots; a count of 0 gives an empty array, not null. If
			// fewer rows come back than were counted, the trailing slots stay null, and rows
			// beyond nbLogs are not read.
			Log[] arResult = new Log[nbLogs];
			// get first record if any
			for (int i = 0; db.Read() == true && i < nbLogs; i++)
			{
				// get the first column value and return it
				int logID = db.GetInt32("LogID");
				string logName = db.GetString("LogName");
				JobAction logAction = (JobAction)db.GetInt32("LogAction");
				JobStatus logStatus = (JobStatus)db.GetInt32("LogStatus");
				JobResult logResult = (JobResult)db.GetInt32("LogResult");
				long logStartRun = (long)db.GetDecimal("LogStartRun");
				long logStopRun = (long)db.GetDecimal("LogStopRun");
				string logComment = db.GetString("LogComment");
				bool logRepairBackupFile = db.GetBoolean("LogRepairBackupFile");
				bool logBackupOverwrite = db.GetBoolean("LogBackupOverwrite");
				string logWorkingDir = db.GetString("LogWorkingDir");
				string logSchedule = db.GetString("LogSchedule");
				
				arResult[i] = new Log(AOMTrace, logID, logName, logAction, logStatus, logResult, logStartRun, logStopRun, logComment,logWorkingDir,logRepairBackupFile, logBackupOverwrite,logSchedule );
			}

			// close the database
			db.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return arResult;
		}

		/// <summary>
		/// Returns null both on failure and when no row has this LogID; only the first matching row
		/// is used.
		/// </summary>
		static public Log GetLogFromID(WeltaLio.FensaVik AOMTrace, int LogID)
		{
			if ( AOMTrace == null)
				return null;

			AOMTrace.TRACE_ENTER();
			// open the database
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(AOMTrace);
			if (db.Open(DBMgr.DatabasePath, AOMTrace) == false)
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return null;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");
			
			// execute the sql request
			string sqlRequest = "SELECT * FROM Logs WHERE LogID=" + LogID;
			if(db.ExecuteQuery(sqlRequest) == false)
			{
				// close the database
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sqlRequest + " -- " + db.GetLastError());
				return null;
			}

			// get first record if any
			if(db.Read() == false)
			{
				// close the database
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT("No value returned : first job, JobID = 1");
				return null;
			}

				// get the first column value and return it
				int logID = db.GetInt32("LogID");
				string logName = db.GetString("LogName");
				JobAction logAction = (JobAction)db.GetInt32("LogAction");
				JobStatus logStatus = (JobStatus)db.GetInt32("LogStatus");
				JobResult logResult = (JobResult)db.GetInt32("LogResult");
				long logStartRun = (long)db.GetDecimal("LogStartRun");
				long logStopRun = (long)db.GetDecimal("LogStopRun");
				string logComment = db.GetString("LogComment");
				bool logRepairBackupFile = db.GetBoolean("LogRepairBackupFile");
				bool logBackupOverwrite = db.GetBoolean("LogBackupOverwrite");
				string logWorkingDir = db.GetString("LogWorkingDir");
				string logSchedule = db.GetString("LogSchedule");

				// create the log object.
				Log tmpLog = new Log(AOMTrace, logID, logName, logAction, logStatus, logResult, logStartRun, logStopRun, logComment,logWorkingDir,logRepairBackupFile, logBackupOverwrite,logSchedule );

			// close the database
			db.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return tmpLog;
		}

			/// <summary>
			/// Works like GetAllLogsFromDB but keeps only the first iNumber rows in descending
			/// LogStartRun order.
			/// </summary>
			static public Log[] GetLastLogs(WeltaLio.FensaVik AOMTrace, int iNumber)
		{
			Log[] arResult = null;
			int index=0;
			if ( AOMTrace == null)
				return null;

			AOMTrace.TRACE_ENTER();
			AOMTrace.TRACE("Number of Logs to retrieve: " + iNumber);
			// open the database
			OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(AOMTrace);
			if (db.Open(DBMgr.DatabasePath, AOMTrace) == false)
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned : " + db.GetLastError());
				return null;
			}
			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");
			
			// execute the sql request
			string sqlRequest = "SELECT COUNT(LogID) AS NB From Logs;";
			if(db.ExecuteQuery(sqlRequest) == false)
			{
				// close the database
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sqlRequest + " -- " + db.GetLastError());
				return null;
			}

			// get first record if any
			if(db.Read() == false)
			{
				// close the database
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT("No record to read");
				return null;
			}

			// get number of value
			int nbLogs = db.GetInt32("NB");
			AOMTrace.TRACE("Number of Logs: " + nbLogs);

			// execute the sql request
			db.EndRead();
			sqlRequest = "SELECT * FROM Logs ORDER BY LogStartRun DESC;";
			if(db.ExecuteQuery(sqlRequest) == false)
			{
				// close the database
				db.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sqlRequest + " -- " + db.GetLastError());
				return null;
			}
			
			// Array length is the smaller of nbLogs and iNumber: with 25 logs and iNumber 10 it
			// holds the 10 newest; with 3 logs and iNumber 10 it holds 3.
			if (nbLogs < iNumber)
				arResult = new Log[nbLogs];
			else
				arResult = new Log[iNumber];
			
			// get first record if any
			while(db.Read() == true && index < iNumber)
			{
				
				// get the first column value and return it
				int logID = db.GetInt32("LogID");
				string logName = db.GetString("LogName");
				JobAction logAction = (JobAction)db.GetInt32("LogAction");
				JobStatus logStatus = (JobStatus)db.GetInt32("LogStatus");
				JobResult logResult = (JobResult)db.GetInt32("LogResult");
				long logStartRun = (long)db.GetDecimal("LogStartRun");
				long logStopRun = (long)db.GetDecimal("LogStopRun");
				string logComment = db.GetString("LogComment");
				bool logRepairBackupFile = db.GetBoolean("LogRepairBackupFile");
				bool logBackupOverwrite = db.GetBoolean("LogBackupOverwrite");
				string logWorkingDir = db.GetString("LogWorkingDir");
				string logSchedule = db.GetString("LogSchedule");

				// create the log object.
				AOMTrace.TRACE("Add log '" + logName + "' (" + logID.ToString() + ")");
				// index advances only after a row is stored, so it also counts how many slots have
				// been filled.
				arResult[index++] = new Log(AOMTrace, logID, logName, logAction, logStatus, logResult, logStartRun, logStopRun, logComment,logWorkingDir,logRepairBackupFile, logBackupOverwrite,logSchedule );
				
			}

			// close the database
			db.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return arResult;
		}
		#endregion
	}
}
