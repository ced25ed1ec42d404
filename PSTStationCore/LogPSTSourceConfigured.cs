/*
 * Holds one configured source record (ID, log ID, source type, value, profile) and stores it
 * through OleDBMgr against the database at DBMgr.DatabasePath. Every constructor funnels into
 * Initialize, which sets the fields and the class-wide trace object that every other member uses.
 * AddLogPSTSourceConfiguredToDB picks the next ID from GetLastLogPSTSourceConfiguredID before
 * inserting, while UpdateLogPSTSourceConfiguredToDB rewrites the row matching the ID already held.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using OleDbMgr;
using WeltaLio;

namespace PSTStationCore
{
  public class LogPSTSourceConfigured
  {
    private int _logPSTSourceConfiguredID;
    private int _logID;
    private SourceType _logSourceType;
    private string _logSourceValue;
    private string _logSourceProfile;
    /// <summary>
    /// Static, so it is shared by all instances and replaced by whichever instance was initialized
    /// last; the instance methods need at least one constructor to have run first.
    /// </summary>
    private static FensaVik AOMTrace;


    public LogPSTSourceConfigured(FensaVik traces, int logPSTSourceConfiguredID, int logID, SourceType sourceType, string sourceValue)
    {
      this.Initialize(traces, logPSTSourceConfiguredID, logID, sourceType, sourceValue, string.Empty);
    }
    
    /// <summary>
    /// Overloads without a log ID store -1 in it, and those without a profile store string.Empty,
    /// which is later written as an empty text value.
    /// </summary>
    public LogPSTSourceConfigured(FensaVik traces, int logPSTSourceConfiguredID, SourceType sourceType, string sourceValue)
    {
      this.Initialize(traces, logPSTSourceConfiguredID, -1, sourceType, sourceValue, string.Empty);
    }
    
    public LogPSTSourceConfigured(FensaVik traces, int logPSTSourceConfiguredID, int logID
      , SourceType sourceType, string sourceValue, string sourceProfile)
    {
      this.Initialize(traces, logPSTSourceConfiguredID, logID, sourceType, sourceValue, sourceProfile);
    }

    public LogPSTSourceConfigured(FensaVik traces, int logPSTSourceConfiguredID
      , SourceType sourceType, string sourceValue, string sourceProfile)
    {
      this.Initialize(traces, logPSTSourceConfiguredID, -1, sourceType, sourceValue, sourceProfile);
    }

    private void Initialize(FensaVik traces, int logPSTSourceConfiguredID, int logID
      , SourceType sourceType, string sourceValue, string sourceProfile)
    {
      // Set before the first trace call below, since that call goes through this static field.
      LogPSTSourceConfigured.AOMTrace = traces;
      AOMTrace.TRACE_ENTER(TRACELVL.TRACELEVEL_100, "Initialize LogPSTSource");

      this._logPSTSourceConfiguredID = logPSTSourceConfiguredID;
      this._logID = logID;
      this._logSourceType = sourceType;
      this._logSourceValue = sourceValue;
      this._logSourceProfile = sourceProfile;
      this.Trace_LogPSTSourceConfigured(TRACELVL.TRACELEVEL_100);
      AOMTrace.TRACE_EXIT(TRACELVL.TRACELEVEL_100, "Initialize LogPSTSource");
    }

    public void Trace_LogPSTSourceConfigured(TRACELVL tracelvl)
    {
      AOMTrace.TRACE(tracelvl, "_logPSTSourceConfiguredID = " + _logPSTSourceConfiguredID);
      AOMTrace.TRACE(tracelvl, "_logID = " + _logID);
      AOMTrace.TRACE(tracelvl, "_logSourceType : " + _logSourceType);
      AOMTrace.TRACE(tracelvl, "_logSourceValue : " + _logSourceValue);
      AOMTrace.TRACE(tracelvl, "_logSourceProfile : " + _logSourceProfile);
    }

    /// <summary>
    /// Traces the fields at level 30 instead of the level 100 used during initialization.
    /// </summary>
    public void Trace_LogPSTSourceConfigured()
    {
      this.Trace_LogPSTSourceConfigured(TRACELVL.TRACELEVEL_30);
    }
    
    public string SourceValue
    {
      get
      {
        return _logSourceValue;
      }
    }
    
    public SourceType SourceType
    {
      get
      {
        return _logSourceType;
      }
    }

    public int PSTSourceID
    {
      get
      {
        return _logPSTSourceConfiguredID;
      }
    }

    public string LogPSTSourceProfile
    {
      get
      {
        return _logSourceProfile;
      }
    }
    /// <summary>
    /// The record's own ID is replaced by the next free one and its log ID by the argument, so
    /// values passed to the constructor for these two are overwritten.
    /// </summary>
    public bool AddLogPSTSourceConfiguredToDB(int logID)
    {
      AOMTrace.TRACE_ENTER("logID = " + logID.ToString());
      OleDBMgr DB = new OleDBMgr(AOMTrace);
  
      if(!DB.Open(DBMgr.DatabasePath, AOMTrace))
      {
        AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
        return false;
      }
      AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");

      //Last log PST SouceID
      int lastID = GetLastLogPSTSourceConfiguredID(AOMTrace);
      // The lookup opens its own connection, so the one opened above must be closed here when it
      // fails.
      if(lastID == -1)
      {
        DB.Close(AOMTrace);
        AOMTrace.TRACE_EXIT_ERROR("Problem occured while retrieving next ID.");
        return false;
      }
      // For example, a stored maximum of 7 gives 8; a lookup result of 0 gives 1, and a result of
      // 1 gives 2.
      _logPSTSourceConfiguredID = lastID + 1;
      _logID = logID;

      AOMTrace.TRACE("Last ID = " + lastID + "; new ID = " + _logPSTSourceConfiguredID);
      // The source type goes in as its integer value, and single quotes in text are doubled so a
      // value like O'Brien is stored as O''Brien and still forms a valid string literal.
      string sqlQuery
        = @"INSERT INTO LogPSTSourceConfigured (LogPSTSourceConfiguredId, LogID, LogSourceType, LogSourceValue ,LogSourceProfile) VALUES ("
        + _logPSTSourceConfiguredID +
        ", " + _logID 
        + ", " + ((int)_logSourceType)
        + ", '" + _logSourceValue.Replace("'", "''") 
        + "','" + _logSourceProfile.Replace("'", "''") 
        + "') ;";
        if(!DB.ExecuteSQL(sqlQuery))
        {
          DB.Close(AOMTrace);
          AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sqlQuery + " -- " + DB.GetLastError());
          return false;
        }

      DB.Close(AOMTrace);

      AOMTrace.TRACE_EXIT();
      return true;
    }

    /// <summary>
    /// Matches the row by the ID currently held, so it only changes a row whose ID was set through
    /// a constructor or an earlier insert.
    /// </summary>
    public bool UpdateLogPSTSourceConfiguredToDB()
    {
      AOMTrace.TRACE_ENTER();
      OleDBMgr DB = new OleDBMgr(AOMTrace);
  
      if(!DB.Open(DBMgr.DatabasePath, AOMTrace))
      {
        AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
        return false;
      }
      AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");

      string sqlQuery
        ="UPDATE LogPSTSourceConfigured "
        + "SET LogID=" + this._logID 
        + ", LogSourceType=" + ((int)this._logSourceType)
        + ", LogSourceValue='" + this._logSourceValue.Replace("'", "''") + "'"
        + ", LogSourceProfile='" + this._logSourceProfile.Replace("'", "''") + "'"
        + " WHERE LogPSTSourceConfiguredID=" + this._logPSTSourceConfiguredID
        + ";";
      if(!DB.ExecuteSQL(sqlQuery))
      {
        DB.Close(AOMTrace);
        AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sqlQuery + " -- " + DB.GetLastError());
        return false;
      }

      DB.Close(AOMTrace);

      AOMTrace.TRACE_EXIT();
      return true;
    }

    /// <summary>
    /// Returns -1 when tracing is null or opening or querying fails, 1 when no row can be read, 0
    /// when the maximum reads as -1, otherwise the largest stored ID; callers add one to get the
    /// next ID.
    /// </summary>
    public static int GetLastLogPSTSourceConfiguredID(FensaVik AOMTrace)
    {
      // Checked first because every later step, including opening the database, uses this trace
      // object.
      if(AOMTrace == null)
        return -1;
      AOMTrace.TRACE_ENTER();
      OleDBMgr DB = new OleDBMgr(AOMTrace);

      if(!DB.Open(DBMgr.DatabasePath, AOMTrace))
      {
        AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned : " + DB.GetLastError());
        return -1;
      }
      AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");

      string sqlQuery = "SELECT MAX(LogPSTSourceConfiguredID) AS IDMaximum FROM LogPSTSourceConfigured";
      if(!DB.ExecuteQuery(sqlQuery))
      {
        DB.Close(AOMTrace);
        AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : " + sqlQuery + " -- " + DB.GetLastError());
        return -1;
      }
      // A MAX query normally yields one row even for an empty table, so this branch covers the
      // case where no row is read at all.
      if(!DB.Read())
      {
        DB.Close(AOMTrace);
        AOMTrace.TRACE_EXIT("No value returned : first log, LogPSTSourceConfiguredID = 1");
        return 1;
      }

     int lastID = DB.GetInt32("IDMaximum");
     // An empty table makes MAX return no value; when that reads as -1, 0 is returned so the
     // caller's next ID becomes 1.
     if(lastID == -1)
     {
        DB.Close(AOMTrace);
        AOMTrace.TRACE_EXIT();
        return 0;
     }

      DB.Close(AOMTrace);

      AOMTrace.TRACE_EXIT("Value returned : LogPSTSourceConfiguredID = " + lastID);
      return lastID;
    }
  }
}
