/*
 * Represents one row of the JobPSTSources table (a job ID, its own source ID, a source type, a
 * value and a profile) and reads and writes such rows. Every constructor funnels into Initialize,
 * which stores the trace object that Clone later passes on. Each database method opens its own
 * OleDB connection to DBMgr.DatabasePath, runs one SQL statement built by string concatenation,
 * closes the connection and reports failure as false or null. AddPSTSourceToDB asks
 * GetLastPSTSourceID for the current maximum before inserting, so a new object's source ID is only
 * settled at insert time.
 */
using System;

namespace PSTStationCore
{
	public class JobPSTSource : ICloneable
	{
		#region Variables
		private int _jobPSTSourceID;
		/// <summary>
		/// Has no property; it is set only by a constructor or by AddPSTSourceToDB, and
		/// UpdatePSTSourceToDB writes it back.
		/// </summary>
		private int _jobID;
		private SourceType _sourceType;
		private string _sourceValue;
		private string _sourceProfile;

		/// <summary>
		/// Kept so that Clone can hand the same trace object to the copy; the database methods use
		/// the trace passed to them instead.
		/// </summary>
		private WeltaLio.FensaVik AOMTrace = null;
		#endregion

		#region Constructor
		public JobPSTSource(WeltaLio.FensaVik traces, int jobID, SourceType sourceType, string sourceValue)
		{
			// The -1 passed for the source ID marks it as not yet assigned; AddPSTSourceToDB
			// replaces it. Overloads without a profile store string.Empty.
			Initialize(traces, jobID, -1, sourceType, sourceValue, string.Empty);
		}

		public JobPSTSource(WeltaLio.FensaVik traces, SourceType sourceType, string sourceValue)
		{
			Initialize(traces, -1, -1, sourceType, sourceValue, string.Empty);
		}

		public JobPSTSource(WeltaLio.FensaVik traces, int jobID, SourceType sourceType, string sourceValue, string sourceProfile)
		{
			Initialize(traces, jobID, -1, sourceType, sourceValue, sourceProfile);
		}

		public JobPSTSource(WeltaLio.FensaVik traces, SourceType sourceType, string sourceValue, string sourceProfile)
		{
			Initialize(traces, -1, -1, sourceType, sourceValue, sourceProfile);
		}

		public JobPSTSource(WeltaLio.FensaVik traces, int jobID, int PstID, SourceType sourceType, string sourceValue, string sourceProfile)
		{
			Initialize(traces, jobID, PstID, sourceType, sourceValue, sourceProfile);
		}

		private void Initialize(WeltaLio.FensaVik traces, int jobID, int PstID, SourceType sourceType, string sourceValue, string sourceProfile)
		{
			// The trace is stored and used before any field is set, so callers must pass a trace
			// object.
			AOMTrace = traces;
			AOMTrace.TRACE_ENTER(WeltaLio.TRACELVL.NONE, "Initialize JobPSTSource");

			_jobID = jobID;
			_jobPSTSourceID = PstID;
			_sourceType = sourceType;
			_sourceValue = sourceValue;
			_sourceProfile = sourceProfile;

			AOMTrace.TRACE_EXIT(WeltaLio.TRACELVL.NONE, "Initialize JobPSTSource");
		}

		#endregion
		#region GetterSetter

		public string SourceValue
		{
			get { return _sourceValue; }
			set { _sourceValue = value; }
		}

		public SourceType SourceType
		{
			get { return _sourceType; }
			set { _sourceType = value; }
		}

		public int PSTSourceID
		{
			get { return _jobPSTSourceID; }
			set { _jobPSTSourceID = value; }
		}

		public string SourceProfile
		{
			get { return _sourceProfile; }
			set { _sourceProfile = value; }
		}

		#endregion
		#region DB Interaction

		public bool AddPSTSourceToDB(int jobID, WeltaLio.FensaVik traces)
		{
			traces.TRACE_ENTER();
			OleDbMgr.OleDBMgr dbMgr = new OleDbMgr.OleDBMgr(traces);

			if (!dbMgr.Open(DBMgr.DatabasePath , traces))
			{
				traces.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}

			// The job ID is taken from the argument, not from the constructor, so the stored row
			// always carries this value.
			_jobID = jobID;

			// Runs on its own second connection while dbMgr is still open.
			int maxID = GetLastPSTSourceID(traces);
			if (maxID == -1)
			{
				dbMgr.Close(traces);
				traces.TRACE_EXIT_ERROR("Problem occured while retrieving next ID.");
				return false;
			}
			traces.TRACE("Database " + DBMgr.DatabasePath + " opened");

			// GetLastPSTSourceID returns 0 for an empty table, so the first entry gets 1; if it
			// returns the max, say 7, the new entry gets 8.
			_jobPSTSourceID = maxID + 1;
			// Single quotes are doubled so the value and the profile stay inside their SQL string
			// literals, e.g. O'Neil becomes 'O''Neil'; the source type is stored as its integer
			// value.
			string sql = "INSERT INTO JobPSTSources (JobPSTSourceID, JobID, SourceType, JobPSTSourcesValue , JobPSTSourceProfile ) VALUES (" + _jobPSTSourceID + ", " + _jobID + ", " + (int)_sourceType + ", '" + _sourceValue.Replace("'", "''") + "', '" + _sourceProfile.Replace("'", "''") + "') ;";


			if (!dbMgr.ExecuteSQL(sql))
			{
				dbMgr.Close(traces);
				traces.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sql + " -- " + dbMgr.GetLastError());
				return false;
			}

			dbMgr.Close(traces);
			traces.TRACE_EXIT();
			return true;
		}

		public static bool DeletePSTSourcesWithJobIDFromDB(WeltaLio.FensaVik AOMTrace, int jobID)
		{
			AOMTrace.TRACE_ENTER();
			OleDbMgr.OleDBMgr dbMgr = new OleDbMgr.OleDBMgr(AOMTrace);

			if (!dbMgr.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}

			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");

			// Removes every source row of the given job in one statement.
			string sql = "DELETE * FROM JobPSTSources WHERE JobID=" + jobID + ";";
			if (!dbMgr.ExecuteSQL(sql))
			{
				dbMgr.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sql + " -- " + dbMgr.GetLastError());
				return false;
			}

			dbMgr.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return true;
		}
		public static bool DeletePSTSourcesWithPstIDFromDB(WeltaLio.FensaVik AOMTrace, int PstID)
		{
			AOMTrace.TRACE_ENTER();
			OleDbMgr.OleDBMgr dbMgr = new OleDbMgr.OleDBMgr(AOMTrace);

			if (!dbMgr.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}

			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");

			// Removes at most the one row whose source ID matches.
			string sql = "DELETE FROM JobPSTSources WHERE JobPSTSourceID=" + PstID + ";";
			if (!dbMgr.ExecuteSQL(sql))
			{
				dbMgr.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sql + " -- " + dbMgr.GetLastError());
				return false;
			}

			dbMgr.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// Rewrites JobID, SourceType and JobPSTSourcesValue of the row keyed by the current source
		/// ID; the profile column is not part of the statement.
		/// </summary>
		public bool UpdatePSTSourceToDB(WeltaLio.FensaVik AOMTrace)
		{
			AOMTrace.TRACE_ENTER();
			OleDbMgr.OleDBMgr dbMgr = new OleDbMgr.OleDBMgr(AOMTrace);

			if (!dbMgr.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}

			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");
			string sql = "UPDATE JobPSTSources SET JobID=" + _jobID + ", SourceType=" + (int)_sourceType + ", JobPSTSourcesValue='" + _sourceValue.Replace("'", "''") + "' WHERE JobPSTSourceID=" + _jobPSTSourceID + ";";

			if (!dbMgr.ExecuteSQL(sql))
			{
				dbMgr.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sql + " -- " + dbMgr.GetLastError());
				return false;
			}

			dbMgr.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// Looks up rows by the JobID column using the given number and returns the
		/// JobPSTSourcesValue of the first row read. It returns null when the trace is null, the
		/// database cannot be opened, the query fails or no row exists.
		/// </summary>
		public static string GetJobPSTFromID(WeltaLio.FensaVik AOMTrace , int PSTID)
		{
			if (AOMTrace == null) return null;

			AOMTrace.TRACE_ENTER();

			OleDbMgr.OleDBMgr OleDb = new OleDbMgr.OleDBMgr(AOMTrace);

			if (!OleDb.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return null;
			}

			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");
			string sql = "SELECT * FROM JobPSTSources WHERE JobID =" + PSTID;

			if (!OleDb.ExecuteQuery(sql))
			{
				OleDb.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sql + " -- " + OleDb.GetLastError());
				return null;
			}

			if (!OleDb.Read())
			{
				OleDb.Close(AOMTrace);

				AOMTrace.TRACE_EXIT("No value returned : first job, JobID = 1");
				return null;
			}

			string source = OleDb.GetString("JobPSTSourcesValue");
			OleDb.Close(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return source;
		}

		#endregion
		#region Generic Functions

		/// <summary>
		/// Returns the last ID available from PSTStation.mdb (JobPSTSources); returns -1 if unable to query the DB
		/// </summary>
		/// <param name="traces">traces passed into the function</param>
		/// <returns></returns>
		public static int GetLastPSTSourceID(WeltaLio.FensaVik traces)
		{
			// -1 is the failure value that AddPSTSourceToDB checks for.
			if (traces == null) return -1;

			traces.TRACE_ENTER();
			OleDbMgr.OleDBMgr PSTOleDB = new OleDbMgr.OleDBMgr(traces);

			if (!PSTOleDB.Open(DBMgr.DatabasePath, traces))
			{
				traces.TRACE_EXIT_ERROR("Database cannot be openned : " + PSTOleDB.GetLastError());
				return -1;
			}

			traces.TRACE("Database " + DBMgr.DatabasePath + " opened");
			string sql = "SELECT MAX(JobPSTSourceID) AS JobPSTSourceID FROM JobPSTSources";

			if (!PSTOleDB.ExecuteQuery(sql))
			{
				PSTOleDB.Close(traces);
				traces.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sql + " -- " + PSTOleDB.GetLastError());
				return -1;
			}

			// With no row to read, 1 is returned.
			if (!PSTOleDB.Read())
			{
				PSTOleDB.Close(traces);

				traces.TRACE_EXIT("No value returned : first job, JobPSTSourceID = 1");
				return 1;
			}

			// When GetInt32 yields -1, 0 is returned, so the caller's maxID + 1 gives 1; a stored
			// maximum of 7 is returned as 7.
			int lastID = PSTOleDB.GetInt32("JobPSTSourceID");
			if (lastID == -1)
			{
				PSTOleDB.Close(traces);
				traces.TRACE_EXIT();
				return 0;
			}
			PSTOleDB.Close(traces);
			traces.TRACE_EXIT("Value returned : JobPSTSourceID = " + lastID);
			return lastID;
		}

		#endregion
		#region ICloneable Members

		/// <summary>
		/// Does a deep copy of object
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// Unlike the short constructors, this passes the stored job ID and source ID, so the
			// copy points at the same database row; it shares the trace object, and the strings it
			// copies cannot change in place.
			return new JobPSTSource(AOMTrace, _jobID, _jobPSTSourceID, _sourceType, _sourceValue , _sourceProfile);
		}
		#endregion
	}
}
