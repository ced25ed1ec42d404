/*
 * Writes SQL query and error text to a FensaVik trace and skips both when no trace was given;
 * queries are traced at one level held in a static field that every instance shares.
 */
using System.Data.OleDb;

// Traces
using WeltaLio;

namespace OleDbMgr
{
	/// <summary>
	/// Summary description for SQLTrace.
	/// </summary>
	public class SQLTrace
	{
		private FensaVik _AOMTrace = null;
		public static TRACELVL currentTracelvl = TRACELVL.POLL;

		public SQLTrace(FensaVik traces)
		{
			_AOMTrace = traces;
			// Each construction resets the shared level to COMMENT, undoing any earlier
			// SetPolling.
			currentTracelvl = TRACELVL.COMMENT;
		}

		#region public methods
		public void LogSQLQuery(string SQLQuery)
		{
			if (_AOMTrace != null)
			{
				_AOMTrace.TRACE(currentTracelvl, "SQL QUERY : " + SQLQuery);
			}
		}
		public void LogSQLError(string ErrorString)
		{
			if (_AOMTrace != null)
			{
				_AOMTrace.TRACE_ERROR("*** SQL ERROR *** : " + ErrorString);
			}
		}
		public static void SetPolling()
		{
			currentTracelvl = TRACELVL.POLL;
		}

		public static void UnSetPolling(TRACELVL CurrentTracelvl)
		{
			currentTracelvl = CurrentTracelvl;
		}
		#endregion
	}
}
