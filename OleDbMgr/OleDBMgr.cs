using System;

namespace OleDbMgr
{
	using System.Data;
	using System.Data.OleDb;
	using System.Data.SqlClient;
	using System.IO;
	using WeltaLio;
	using System.Threading;
    using System.Reflection;
    using PSTStationCore;

	/// <summary>
	/// Summary description for OleDBMgr.
	/// </summary>
	public class OleDBMgr : IDisposable
	{
        private const string LOCKFILENAME = "lock.lck";
        /// <summary>
        /// The count is static and shared by all instances; it only goes up and is only written to
        /// the trace.
        /// </summary>
        private static int lockCount = 0;

		private OleDbConnection _oleConn = null;
		private OleDbCommand		_oleCmd = null;
		private OleDbDataReader _oleReader = null;
		private bool			_hasError = false;
		private int				_iRecordCount = 0;
        private string LastErrorDescription;
        private SQLTrace _sqlTrace;
        private FileStream _lockFileStream = null;
        private FensaVik _traces;
        /// <summary>
        /// The mutex is unnamed and static, so it only serializes threads within this process; the
        /// lock file guards across processes. It is made once, before any thread can lock.
        /// </summary>
        private static Mutex databaseMutex = new Mutex();
        /// <summary>
        /// LockDatabase calls not yet unlocked, changed only by the thread that holds the mutex.
        /// </summary>
        private static int lockDepth = 0;
	    
        /// <summary>
        /// Initialize component
        /// </summary>
        /// <param name="traces">the tracer</param>
		public OleDBMgr(FensaVik traces)
		{
			traces.TRACE_ENTER(TRACELVL.POLL, "OleDBMgr");
			traces.TRACE_EXIT(TRACELVL.POLL, "OleDBMgr");
		}

        /// <summary>
        /// Pass connection to this object
        /// </summary>
        /// <param name="traces">the tracer</param>
        /// <param name="oleConn">the connection to use</param>
        public OleDBMgr(FensaVik traces, OleDbConnection oleConn)
        {
            _oleConn = oleConn;
            // A local instance is needed to log the Query
            _sqlTrace = new SQLTrace(traces);
            
        }

        public OleDbConnection Connection
        {
            get { return this._oleConn; }
        }
        /// <summary>
        /// Dispose all
        /// </summary>
		public void Dispose() 
		{
			// An instance still open is closed first, which also releases the mutex and the lock file.
			if (_oleConn != null && _oleConn.State == ConnectionState.Open) Close(_traces);
			if (_oleConn != null) _oleConn.Dispose();
			if (_oleCmd != null) _oleCmd.Dispose();
			_oleReader = null;
			GC.SuppressFinalize(this);
		}

        /// <summary>
        /// Create database if necessary
        /// </summary>
        /// <param name="traces">the tracer</param>
        /// <param name="databasePath">the database file path</param>
        /// <param name="delete">delete the existing database before creation</param>
        /// <returns>true if the database was created</returns>
        public bool CreateDatabase(FensaVik traces, string databasePath, bool delete)
        {
            traces.TRACE_ENTER();

            // The lock is held during deletion and creation, so no other user opens the file while
            // it is being replaced.
            this.LockDatabase(traces);

            try
            {
                traces.TRACE("Deletion asked before creation : " + delete.ToString());
                if (delete && File.Exists(databasePath)) 
                {
                    traces.TRACE("Deletion of database");
                    File.Delete(databasePath);
                }
                // Retrieving directory
                int lastBackSlashIndex = databasePath.LastIndexOf(@"\");
                string databaseDirectory = databasePath.Substring(0, lastBackSlashIndex);
                if (!Directory.Exists(databaseDirectory))
                {
                    traces.TRACE("Directory does not exist : " + databaseDirectory);
                    // If directory does not exists, create it
                    Directory.CreateDirectory(databaseDirectory);
                    traces.TRACE("Directory created");
                }
                // CREATE THE DATABASE ! 
                Type catalogType = typeof(ADOX.Catalog);
                if (catalogType != null)
                {
                    object catalog = Activator.CreateInstance(catalogType);
                    // Create returns the catalog's open connection: it is closed, and the catalog
                    // released, so the new file is not held open.
                    object connection = catalog.GetType().InvokeMember("Create", BindingFlags.InvokeMethod, null, catalog, new object[] { @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + databasePath + @";" });
                    if (connection != null) connection.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, connection, null);
                    if (System.Runtime.InteropServices.Marshal.IsComObject(catalog)) System.Runtime.InteropServices.Marshal.ReleaseComObject(catalog);
                }

                // Every exit path must unlock, because LockDatabase has taken the mutex, and a
                // mutex left held blocks later callers in this process.
                this.UnlockDatabase(traces);
                _hasError = false;
                traces.TRACE_EXIT();
                return true;
            }
            catch (System.Exception ex)
            {
                LastErrorDescription = ex.Message;
                _hasError = true;
                this.UnlockDatabase(traces);
                traces.TRACE_EXIT_ERROR("Exception : " + ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Lock the database with the mutex and the lock file
        /// </summary>
        /// <param name="traces">the tracer</param>
        public void LockDatabase(FensaVik traces)
        {
            traces.TRACE_ENTER(TRACELVL.POLL);
            if (databaseMutex == null)
            {
                traces.TRACE(TRACELVL.POLL, "Mutex is null ==> New");
                databaseMutex = new Mutex();
            }
            traces.TRACE(TRACELVL.POLL, "Wait the Mutex ...");
            // WaitOne blocks with no timeout. Mutex is re-entrant, so the same thread may lock
            // again, but each lock needs its own release.
            databaseMutex.WaitOne();
            traces.TRACE(TRACELVL.POLL, "The Mutex is kept");
            // Only the outermost lock of the thread that holds the mutex takes the lock file; the
            // nested ones, such as an ID lookup inside an open connection, are covered by it.
            bool waitLock = lockDepth++ == 0;

            // Création du fichier lock
            try
            {
                // Failures to create the lock file are ignored; the open below will then fail and
                // be handled there.
                if (!File.Exists(PSTStationConfiguration.ConfigurationPath + @"\" + LOCKFILENAME))
                {
                    FileStream tmpFile = File.Create(PSTStationConfiguration.ConfigurationPath + @"\" + LOCKFILENAME);
                    tmpFile.Close();
                }
            }
            catch (Exception)
            {
            }
            while (waitLock)
            {
                try
                {
                    // FileShare.None makes the open fail while another process holds the file:
                    // it is tried again until that process lets it go.
                    _lockFileStream = File.Open(PSTStationConfiguration.ConfigurationPath + @"\" + LOCKFILENAME, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                    lockCount++;
                    traces.TRACE(TRACELVL.POLL, "LOCK COUNT : " + lockCount.ToString());
                    waitLock = false;
                    traces.TRACE(TRACELVL.POLL, "TAKE THE LOCK !");
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e.Message);
                    traces.TRACE(TRACELVL.POLL, "ALREADY LOCKED !");
                    // Only a sharing violation (another holder of the file) is waited out; any
                    // other failure, such as a lock file that cannot be made, goes on without it.
                    waitLock = e.HResult == unchecked((int)0x80070020);
                    System.Threading.Thread.Sleep(100);
                }
            }
            traces.TRACE_EXIT(TRACELVL.POLL);
        }

        public void UnlockDatabase(FensaVik traces)
        {
            traces.TRACE_ENTER(TRACELVL.POLL);
            traces.TRACE(TRACELVL.POLL, "Release the mutex");
            // ReleaseMutex throws if the calling thread does not own the mutex, so lock and unlock
            // must run on the same thread, with one unlock per lock.
            lockDepth--;
            databaseMutex.ReleaseMutex();
            try
            {
                // _lockFileStream is the handle from the latest lock, and closing it frees the file for
                // other processes. Errors, such as a null handle after a failed open, are ignored.
                _lockFileStream.Close();
                traces.TRACE(TRACELVL.POLL, "LOCK COUNT : " + lockCount.ToString());
                traces.TRACE(TRACELVL.POLL, "UNLOCK !");
            }
            catch
            {

            }
            traces.TRACE_EXIT(TRACELVL.POLL);
        }
		/// <summary>
		/// Open Database
		/// </summary>
		/// <param name="DatabasePath">the database file path</param>
		/// <param name="traces">the tracer</param>
		/// <returns>true if the database is open</returns>
		public bool Open(string DatabasePath, FensaVik traces)
		{
            traces.TRACE_ENTER(TRACELVL.POLL);

			// Create OleDB Connection
            _traces = traces;
            this.LockDatabase(traces);
			_oleConn = new OleDbConnection();
			_oleConn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + DatabasePath;
            // A local instance is needed to log the Query
            _sqlTrace = new SQLTrace(traces);
            try
            {
                _oleConn.Open();
                _hasError = false;
                traces.TRACE_EXIT(TRACELVL.POLL);
                return true;
            }
            catch (System.Exception ex)
            {
                bool hasError = true;
                // if the database file does not exist
                if (!File.Exists(DatabasePath))
                {
                    // Reload the configuration and reset the connexion string
                    PSTStationConfiguration.LoadConfig(traces);
                    _oleConn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + DatabasePath;
                    try
                    {
                        // Try to open it !
                        _oleConn.Open();
                        hasError = false;
                        _hasError = false;
                        traces.TRACE_EXIT(TRACELVL.POLL);
                        return true;
                    }
                    catch { hasError = true; }
                }
                //hasError is true if the database file exists or if the database file can not be opened
                if (hasError)
                {
                    LastErrorDescription = ex.Message;
                    _hasError = true;
                    UnlockDatabase(traces);
                    traces.TRACE_EXIT(TRACELVL.POLL);
                    return false;
                }
            }
            return true;
		}

		/// <summary>
		/// Close Database
		/// </summary>		
		public void Close(FensaVik traces)
		{
			// The lock is released even when the connection is not open, so Close must follow a
			// successful Open exactly once.
			if(_oleConn.State == ConnectionState.Open)
			{
				if(_oleReader != null)_oleReader.Close();
				_oleConn.Close();
			}
			UnlockDatabase(traces);
		}

		/// <summary>
		/// Return last error
		/// </summary>
		/// <returns>the last error description</returns>
		public string GetLastError()
		{
            _sqlTrace.LogSQLError(LastErrorDescription);
			return LastErrorDescription;
		}

		/// <summary>
		/// Has Error ?
		/// </summary>
		/// <returns>true if the last operation failed</returns>
		public bool HasError()
		{			
			return _hasError;
		}

		/// <summary>
		/// Empty tables in the TableNameList
		/// </summary>
		/// <param name="TableNameList">the names of the tables to empty</param>
		/// <returns>true if all tables were emptied</returns>
		public bool ResetTables(string[] TableNameList)
		{
			bool ret = true;
			if (_oleConn.State != ConnectionState.Open) return false;

			OleDbTransaction oleTrans = _oleConn.BeginTransaction();

			_oleCmd = _oleConn.CreateCommand(); 
			_oleCmd.CommandType = CommandType.Text;
			_oleCmd.Connection = _oleConn;
			// The command runs in oleTrans, which is committed or rolled back below.
			_oleCmd.Transaction = oleTrans;
			
			foreach(string TableName in TableNameList)
			{
				// Table names are concatenated into the SQL text, so they must be plain table
				// names.
				_oleCmd.CommandText = "DELETE * FROM " + TableName;
				try
				{
					_oleCmd.ExecuteNonQuery();
					_hasError = false;
					ret = true;
				}
				catch (OleDbException e)
				{
					LastErrorDescription = e.Message;
					_hasError = true;
					ret = false;
					// The first failing table rolls back all deletions done so far, so it is all
					// tables or none.
					oleTrans.Rollback();
					return ret;
				}
			}	

			oleTrans.Commit();		
			return ret;
		}

		public bool ExecuteQuery(string	SQLString)
		{
			bool ret = true;
			if (_oleConn.State != ConnectionState.Open) return false;

			_oleCmd = new OleDbCommand(SQLString);
			_oleCmd.Connection = _oleConn;
            _sqlTrace.LogSQLQuery(SQLString);
            try
            {
                // The reader stays open after this method and must be closed with EndRead or Close
                // before another reader is used on the same connection.
                _oleReader = _oleCmd.ExecuteReader();
                // This is not a row count: 1 means at least one row and 0 means none.
                _iRecordCount = (_oleReader.HasRows)?1:0;
                _hasError = false;
                ret = true;
            }
            catch (OleDbException e)
            {
                LastErrorDescription = e.Message;
                _iRecordCount = 0;
                _hasError = true;
                ret = false;
            }
			return ret;
		}

	    public DataSet GetDataSetFromQuery(string SQLString)
		{
            DataSet dataSet = null;
            if (_oleConn.State != ConnectionState.Open) return dataSet;
			_oleCmd = new OleDbCommand(SQLString);
			_oleCmd.Connection = _oleConn;
            _sqlTrace.LogSQLQuery(SQLString);
			try
			{							
                OleDbDataAdapter oleDba = new OleDbDataAdapter(SQLString, _oleConn);
                oleDba.SelectCommand = _oleCmd;
                dataSet = new DataSet();
                oleDba.Fill(dataSet); 
				// The rows of the query's result table.
				_iRecordCount = dataSet.Tables.Count > 0 ? dataSet.Tables[0].Rows.Count : 0;
				_hasError = false;
			}
			catch (OleDbException e)
			{
				LastErrorDescription = e.Message;
				_iRecordCount = 0;
				_hasError = true;
				dataSet = null;
			}
			return dataSet;
		}

		public bool ExecuteSQL(string SQLInsertString)
		{
			bool ret = true;
			if (_oleConn.State != ConnectionState.Open) return false;

			_oleCmd = new OleDbCommand(SQLInsertString, _oleConn);;
			_oleCmd.CommandType = CommandType.Text;
            _sqlTrace.LogSQLQuery(SQLInsertString);
			try
			{
				// Here the count is the number of rows affected by the command.
				_iRecordCount = _oleCmd.ExecuteNonQuery();
				_hasError = false;
				ret = true;
			}
			catch (OleDbException e)
			{
				LastErrorDescription = e.Message;
				_hasError = true;
				ret = false;
			}
			return ret;
		}
		
		public bool Read()
		{
			// This needs a reader from ExecuteQuery; without one, _oleReader is null and the call
			// throws.
			if (!_oleReader.Read()) return false;
			else return true;
		}

		public void EndRead()
		{
			if(_oleReader != null)_oleReader.Close();
		}

		public int  GetCount()
		{
			return _iRecordCount;
		}

		public string GetString(string ColumnName)
		{
			try
			{
				// NULL, a missing column and a type mismatch all give "", so an empty value cannot
				// be told apart from an error.
				if (!_oleReader.IsDBNull(_oleReader.GetOrdinal(ColumnName)))
				{
					return _oleReader.GetString(_oleReader.GetOrdinal(ColumnName));
				}
			}
			catch {return "";}
			return "";
		}

		public string GetString(int ColumnNumber)
		{
			try
			{
				if (!_oleReader.IsDBNull(ColumnNumber))
				{
					return _oleReader.GetString(ColumnNumber);
				}
			}
			catch {return "";}
			return "";
		}

		public bool GetBoolean(string ColumnName)
		{
			try
			{
				// NULL and errors give false, the same as a stored false.
				if (!_oleReader.IsDBNull(_oleReader.GetOrdinal(ColumnName)))
				{
					return _oleReader.GetBoolean(_oleReader.GetOrdinal(ColumnName));
				}
			}
			catch {return false;} 
			return false;
		}

		public bool GetBoolean(int ColumnNumber)
		{
			try
			{
				if (!_oleReader.IsDBNull(ColumnNumber))
				{
					return _oleReader.GetBoolean(ColumnNumber);
				}
			}
			catch {return false;}
			return false;
		}

		public decimal GetDecimal(string ColumnName)
		{
			try
			{
				if (!_oleReader.IsDBNull(_oleReader.GetOrdinal(ColumnName)))
				{
					// -1 stands for NULL or error, so a real stored -1 looks the same.
					return _oleReader.GetDecimal(_oleReader.GetOrdinal(ColumnName));
				}
			}
			catch {return -1;} 
			return -1;
		}

		public int GetInt32(string ColumnName)
		{
			try
			{
				if (!_oleReader.IsDBNull(_oleReader.GetOrdinal(ColumnName)))
				{
					// -1 stands for NULL or error, so a real stored -1 looks the same.
					return _oleReader.GetInt32(_oleReader.GetOrdinal(ColumnName));
				}
			}
			catch {return -1;}
			return -1;
		}

		public int GetInt32(int ColumnNumber)
		{
			try
			{
				if (!_oleReader.IsDBNull(ColumnNumber))
				{
					return _oleReader.GetInt32(ColumnNumber);
				}
			}
			catch {return -1;} 
			return -1;
		}
		
		public string GetDateTimeAsString(string ColumnName)
		{
			try
			{
				if (!_oleReader.IsDBNull(_oleReader.GetOrdinal(ColumnName)))
				{
					// ToShortDateString follows the current culture's short date format.
					return _oleReader.GetDateTime(_oleReader.GetOrdinal(ColumnName)).ToShortDateString();
				}
			}
			catch {return "";}
			return "";
		}

		public string GetDateTimeAsStringNoFRFormat(string ColumnName)
		{
			try
			{
				if (!_oleReader.IsDBNull(_oleReader.GetOrdinal(ColumnName)))
				{
					DateTime dt = _oleReader.GetDateTime(_oleReader.GetOrdinal(ColumnName));
					// The parts are not zero-padded and always follow month/day/year order,
					// whatever the culture, e.g. 3/5/2024 for 5 March 2024.
					return dt.Month + "/" + dt.Day + "/" + dt.Year;
				}
			}
			catch {return "";}
			return "";
		}
	}
}
