using System;
using System.Data.OleDb;
using System.IO;
using System.Data; 
using System.Text;
using WeltaLio;
using OleDbMgr;

namespace PSTStationCore
{
	/// <summary>
	/// Creates, upgrades and opens the PSTStation database.
	/// </summary>
	public class DBMgr
	{
		/// <summary>
		/// Created on demand by GetDB and reused on later calls while open; ResetTables and
		/// CreateDB close it and replace it with a new instance.
		/// </summary>
		private OleDBMgr _myManager;
		/// <summary>
		/// True while _myManager holds an open connection (and so the database lock).
		/// </summary>
		private bool ManagerIsOpen
		{
			get { return _myManager != null && _myManager.Connection != null && _myManager.Connection.State == ConnectionState.Open; }
		}
		/// <summary>
		/// Static, so the path given to any DBMgr constructor applies to every instance and to the
		/// static DatabasePath and CheckVersion members.
		/// </summary>
		private static string _databasePath;
		/// <summary>
		/// Must match the value CreateDB writes into the Version table and the target of the last
		/// upgrade step. CheckVersion accepts only an exact string match.
		/// </summary>
		private const string CurrentVersion = "5";

		#region Construct
		public DBMgr(FensaVik traces, string databasePath)
		{
			traces.TRACE_ENTER("PSTStation_DBMgr");
			// Overwrites the shared static path, so the most recently constructed DBMgr decides
			// which file every caller uses.
			_databasePath = databasePath;
			traces.TRACE("Database path = " + _databasePath);
			traces.TRACE_EXIT("PSTStation_DBMgr");
		}

		#endregion

		/// <summary>
		/// Get the Path of the DB
		/// </summary>
		public static string DatabasePath
		{
			// Falls back to configuration only while no path is set. Once a path is stored, by
			// this getter or by the constructor, configuration is not read again.
			get 
			{  
				// A non-empty freeware path in configuration takes priority over dbPath, but only
				// for the first lookup.
				if (string.IsNullOrEmpty(PSTStationConfiguration.currentConfig._ConfigPathToDBFreeWare)) 
				{ 
					if (_databasePath == null) 
					{
						_databasePath = PSTStationConfiguration.currentConfig.dbPath; 
					}
					return _databasePath; 
				}
				else 
				{
					if (_databasePath == null) 
					{
						_databasePath = PSTStationConfiguration.currentConfig._ConfigPathToDBFreeWare; 
					}
					return _databasePath; 
				}


			}
		}

		/// <summary>
		/// Get a OleDBMgr
		/// </summary>
		/// <param name="traces"></param>
		/// <returns></returns>
		public OleDBMgr GetDB (FensaVik traces)
		{
			// Create the Database manager
			if (!ManagerIsOpen)
			{
				// Opened once and cached. Later calls return the same manager while it is open;
				// one that failed to open, or that CreateDB or ResetTables closed, is replaced.
				_myManager = new OleDBMgr(traces);
				// Open the Database
				if (!_myManager.Open (_databasePath, traces))
				{
					traces.TRACE_EXIT_ERROR(
						"Database cannot be openned : " + _myManager.GetLastError());
					// Returns null when the file cannot be opened, so callers must check the
					// result before using it.
					return null;
				}

				traces.TRACE ("Database " + _databasePath + " opened");
			}
			return _myManager;
		}

		/// <summary>
		/// The goal of this method is to reset a table
		/// </summary>
		/// <param name="traces">The trace object</param>
		/// <param name="TableNameList">The tables to reset</param>
		/// <returns></returns>
		public bool ResetTables(FensaVik traces,
							 string[] TableNameList)
		{
			// Stays false when the database cannot be opened.
			bool ret = false;

			traces.TRACE_ENTER();

			// Create the Database manager, after closing the one GetDB may have left open
			if (ManagerIsOpen)
				_myManager.Close(traces);
			this._myManager = new OleDBMgr(traces);

			// Open the Database
			if (!this._myManager.Open (_databasePath, traces))
			{
				traces.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}

			// The list is passed through unchanged, and the result of OleDBMgr.ResetTables is what
			// this method returns.
			ret = this._myManager.ResetTables (TableNameList);
			traces.TRACE ("ResetTables return " + ret);

			// Close the Database
			this._myManager.Close(traces);

			traces.TRACE_EXIT();
			return ret;
		
		}//ResetTables


		/// <summary>
		/// The goal of this method is to create the PSTStation Database 
		/// according to the description
		/// The Database is already created, now create the tables
		/// It create the Jobs, Logs, LogPSTTreated, LogPSTDetail, JobPSTSources 
		/// tables
		/// </summary>
		/// <returns></returns>
		public bool CreateDB (FensaVik traces)
		{
			// var
			string myQuery;
			traces.TRACE_ENTER();

			// Create the Database manager, after closing the one GetDB may have left open
			if (ManagerIsOpen)
				_myManager.Close(traces);
			this._myManager = new OleDBMgr(traces);

			// Tables are created only for a brand-new file. An existing file is never recreated;
			// it goes through CheckIntegrity, which upgrades it in place.
			if (!System.IO.File.Exists (DatabasePath))
			{
				traces.TRACE ("Database does not exist.");
				// Create the Database
				if (!this._myManager.CreateDatabase (traces , DatabasePath , false))
				{
					traces.TRACE_EXIT_ERROR("Database cannot be created.");
					return false;
				}

				// Open the Database
				if (!this._myManager.Open (DatabasePath, traces))
				{
					traces.TRACE_EXIT_ERROR("Database cannot be openned.");
					return false;
				}

				traces.TRACE ("Database " + DatabasePath + " opened");

				// Columns that later versions added are created directly here, so a new database
				// starts at CurrentVersion and every upgrade step skips it.
				myQuery = "CREATE TABLE Jobs (" +
					"JobID INT PRIMARY KEY NOT NULL, " +
					"JobName VARCHAR(255) NOT NULL, " +
					"JobAction INT NOT NULL, " +
					"JobStatus INT NOT NULL, " +
					"JobResult INT NOT NULL, " +
					"JobLastRun DECIMAL NOT NULL," +
					"JobWorkingDir VARCHAR(255) NOT NULL," +
					"JobRepairBackupFile YESNO NOT NULL," + 
					"JobBackupOverwrite YESNO NOT NULL," +
					"JobConstructPath YESNO NOT NULL," +
					"JobRepairSplitSize INT NOT NULL," +
					"JobNextRun DECIMAL," +
					"JobMigrateTargetDir MEMO," +
					"JobMigrateAutoReplacePST YESNO," +
					"JobMigrateBackupOriginalPST YESNO," +
					"JobMigrateAddNewPST YESNO," +
					"JobSchedule VARCHAR(255) NOT NULL," +
					"JobRunWithoutOutlook YESNO);";

				// On any failure the half-built file is deleted, so the next CreateDB call creates
				// the database again instead of taking the integrity branch.
				if (!this._myManager.ExecuteSQL(myQuery))
				{
					this._myManager.Close(traces);
					System.IO.File.Delete(DatabasePath);
					traces.TRACE_EXIT_ERROR("Table cannot be created : Jobs. " + _myManager.GetLastError());
					return false;
				}
				else
				{
					traces.TRACE("Jobs table created");
				}

				myQuery = "CREATE TABLE JobPSTSources (" +
					"JobPSTSourceID INT PRIMARY KEY NOT NULL, " +
					"JobID INT NOT NULL, " +
					"SourceType INT NOT NULL, " +
					"JobPSTSourcesValue MEMO NOT NULL," +
					"JobPSTSourceProfile VARCHAR(255));";

				if (!this._myManager.ExecuteSQL(myQuery))
				{
					this._myManager.Close(traces);
					System.IO.File.Delete(DatabasePath);
					traces.TRACE_EXIT_ERROR("Table cannot be created : JobPSTSources." + _myManager.GetLastError());
					return false;
				}
				else
				{
					traces.TRACE("JobPSTSources table created");
				}

				myQuery = "CREATE TABLE Logs (" +
					"LogID INT PRIMARY KEY NOT NULL, " +
					"LogName VARCHAR(255) NOT NULL, " +
					"LogComment MEMO," +
					"LogAction INT NOT NULL, " +
					"LogStatus INT NOT NULL, " +
					"LogResult INT NOT NULL, " +
					"LogStartRun DECIMAL NOT NULL, " +
					"LogStopRun DECIMAL NOT NULL," +
					"LogWorkingDir VARCHAR(255)," +
					"LogRepairBackupFile YESNO NOT NULL," +
					"LogBackupOverwrite YESNO NOT NULL," +
					"LogSchedule VARCHAR(255) NOT NULL);";

				if (!this._myManager.ExecuteSQL(myQuery))
				{
					this._myManager.Close(traces);
					System.IO.File.Delete(DatabasePath);
					traces.TRACE_EXIT_ERROR("Table cannot be created : Logs." + _myManager.GetLastError());
					return false;
				}
				else
				{
					traces.TRACE("Logs table created");
				}

				myQuery = "CREATE TABLE LogPSTSourceConfigured (" +
					"LogPSTSourceConfiguredID INT PRIMARY KEY NOT NULL, " +
					"LogID INT, " +
					"LogSourceType INT NOT NULL, " +
					"LogSourceValue MEMO NOT NULL, " +
					"LogSourceProfile MEMO);";

				if (!this._myManager.ExecuteSQL(myQuery))
				{
					this._myManager.Close(traces);
					System.IO.File.Delete(DatabasePath);
					traces.TRACE_EXIT_ERROR("Table cannot be created : LogPSTSourceConfigured." + _myManager.GetLastError());
					return false;
				}
				else
				{
					traces.TRACE("LogPSTSourceConfigured table created");
				}


				myQuery = "CREATE TABLE LogPSTTreated (" +
					"PSTID INT PRIMARY KEY NOT NULL, " +
					"LogID INT NOT NULL, " +
					"PSTName VARCHAR(255) NOT NULL, " +
					"PSTAction INT NOT NULL, " +
					"PSTResult INT NOT NULL, " +
					"PSTComment MEMO, " +
					"PSTStartRun DECIMAL NOT NULL, " +
					"PSTStopRun DECIMAL NOT NULL, " +
					"PSTSize DECIMAL, " +
					"PSTSavePath VARCHAR(255) NOT NULL, " +
					"PSTBackupFileSize DECIMAL, " +
					"PSTAddToProfile YESNO, " +
					"PSTAllItemsMigrated YESNO, " +
					"PSTMigrateFilename VARCHAR(255));";

				if (!this._myManager.ExecuteSQL(myQuery))
				{
					this._myManager.Close(traces);
					System.IO.File.Delete(DatabasePath);
					traces.TRACE_EXIT_ERROR("Table cannot be created : LogPSTTreated." + _myManager.GetLastError());
					return false;
				}
				else
				{
					traces.TRACE("LogPSTTreated table created");
				}

				myQuery = "CREATE TABLE LogPSTDetail (" +
					"LogPSTDetailID INT PRIMARY KEY NOT NULL, " +
					"PSTID INT, " +
					"PSTInfo MEMO, " +
					"PSTFolderCount INT NOT NULL,"+
					"PSTEltCount INT NOT NULL, " +
					"PSTAfterFolderCount INT, " + 
					"PSTAfterEltCount INT);";

				if (!this._myManager.ExecuteSQL(myQuery))
				{
					this._myManager.Close(traces);
					System.IO.File.Delete(DatabasePath);
					traces.TRACE_EXIT_ERROR("Table cannot be created : LogPSTDetail." + _myManager.GetLastError());
					return false;
				}
				else
				{
					traces.TRACE("LogPSTDetail table created");
				}


				// The upgrade steps and CheckVersion read only the first row of this table, so it
				// must hold exactly one row.
				myQuery = "CREATE TABLE Version (" +
					"Version VARCHAR(255) NOT NULL);";

				if (!this._myManager.ExecuteSQL(myQuery))
				{
					this._myManager.Close(traces);
					System.IO.File.Delete(DatabasePath);
					traces.TRACE_EXIT_ERROR("Table cannot be created : Version." + _myManager.GetLastError());
					return false;
				}
				else
				{
					traces.TRACE("Version table created");
				}

				// Put version
				myQuery = "INSERT INTO Version VALUES ('" + CurrentVersion + "');";

				if (!this._myManager.ExecuteSQL(myQuery))
				{
					this._myManager.Close(traces);
					System.IO.File.Delete(DatabasePath);
					traces.TRACE_EXIT_ERROR("Can not insert Version. ERROR: " + 
						_myManager.GetLastError());
					return false;
				}
				else
				{
					traces.TRACE("Version set to : " + CurrentVersion);
				}


				myQuery = "CREATE TABLE LogPSTFolderDetail (" +
					"LogFolderDetailID INT PRIMARY KEY NOT NULL, " +
					"FolderEID VARCHAR(48) NOT NULL , " +
					"PSTID INT NOT NULL, " +
					"FolderTargetPSTName VARCHAR(255) NOT NULL, " +
					"FolderPercentComp INT NOT NULL, " +
					"FolderNoBackup YESNO NOT NULL, " +
					"FolderIncludeSub YESNO NOT NULL," +
					"FolderDeleteAttachment YESNO NOT NULL," +
					"FolderResult INT NOT NULL," +
					"FolderName VARCHAR(255)," +
					"FolderSize INT," +
					"FolderComment MEMO);";

				if (!this._myManager.ExecuteSQL(myQuery))
				{
					this._myManager.Close(traces);
					System.IO.File.Delete(DatabasePath);
					traces.TRACE_EXIT_ERROR("Table cannot be created : LogPSTTreated." + _myManager.GetLastError());
					return false;
				}
				else
				{
					traces.TRACE("LogPSTFolderDetail table created");
				}

				// The tables are created before the version row is read by anyone else, and the
				// connection is closed so later openers get the file.
				this._myManager.Close(traces);


			}//if (!System.IO.File.Exists (DatabasePath))
			else
			{
				// CreateDB returns true on this path even if the integrity check or an upgrade
				// fails, because CheckIntegrity reports nothing back.
				traces.TRACE("Database already exists.");
				traces.TRACE("Validate the integrity of the database");
				// Opens its own connection and does not use _myManager.
				this.CheckIntegrity(traces);
			}

			traces.TRACE_EXIT();

			return true;
		}//CreateDB

		#region Upgrade DB
		/// <summary>
		/// Check the integrity and version of the DB
		/// </summary>
		/// <param name="traces"></param>
		/// <returns></returns>
		private void CheckIntegrity(FensaVik traces)
		{
			traces.TRACE_ENTER();

			// Opens a separate connection that all upgrade steps share.
			OleDBMgr DBManager = new OleDBMgr(traces);
			// Open the Database
			if (!DBManager.Open (DatabasePath, traces))
			{
				traces.TRACE_EXIT_ERROR("Database cannot be openned.");
				return;
			}

			traces.TRACE ("Database " + DatabasePath + " opened");

			// The upgrades run only after a copy has been taken. If the backup fails, no upgrade
			// is attempted and the database keeps its current version.
			if(MakeBackup(DatabasePath, traces))
			{
				// 2.2 Version
				if(!Upgrd_1_To_2(DBManager, traces))
				{
					// Closes the connection, then copies the pre-upgrade file back over the
					// database, undoing every step already applied in this pass, not just the one
					// that failed.
					DBManager.Close(traces);
					RestoreBackup(DatabasePath, traces);
					traces.TRACE_EXIT_ERROR("While updating DB");
					return;
				}
				
			
				// 2.2.0.1 Version
				if(!Upgrd_2_To_3(DBManager, traces))
				{
					DBManager.Close(traces);
					RestoreBackup(DatabasePath, traces);
					traces.TRACE_EXIT_ERROR("While updating DB");
					return;
				}

				// 2.4.0.b3 Version
				if(!Upgrd_3_To_4(DBManager, traces))
				{
					DBManager.Close(traces);
					RestoreBackup(DatabasePath, traces);
					traces.TRACE_EXIT_ERROR("While updating DB");
					return;
				}

				// 2.5.0.b0 Version
				if(!Upgrd_4_To_5(DBManager, traces))
				{
					DBManager.Close(traces);
					RestoreBackup(DatabasePath, traces);
					traces.TRACE_EXIT_ERROR("While updating DB");
					return;
				}

				traces.TRACE("Delete backup files");
				// Reached only after all four steps return true, including steps that found
				// nothing to do.
				System.IO.File.Delete(DatabasePath + ".backup");

			}//MakeBackup
			DBManager.Close(traces);
			traces.TRACE_EXIT();
		}//CheckIntegrity

		/// <summary>
		/// Upgrade the database from the version that the user have 
		/// to the version 2
		/// </summary>
		/// <param name="traces"></param>
		/// <returns></returns>
		private bool Upgrd_1_To_2(OleDBMgr DBManager, FensaVik traces)
		{
			traces.TRACE_ENTER();

			// Query
			string myQuery;
			// Version
			string version = "0";

			traces.TRACE ("==============");
			// Get the Version of the database
			traces.TRACE ("Get DB Version");
			// If this query fails or returns no row, version stays "0", no branch matches, and the
			// step returns true without changing anything.
			myQuery = "SELECT * FROM Version";
			if (DBManager.ExecuteQuery(myQuery))
			{
				if (DBManager.Read())
				{
					version = DBManager.GetString("Version");
					traces.TRACE("Database version: " + version);
				}
			}
			else
				traces.TRACE("ERROR query: " + DBManager.GetLastError());
			// Ends the read before any ALTER statement runs on the same manager.
			DBManager.EndRead();

			// Only the exact string "1" is upgraded. Any other value, including a later version,
			// counts as already done.
			if (version.Equals("1"))
			{
				// Update the table
				traces.TRACE ("Alter table LogPSTTreated, add column 'PSTBackupFileSize' type decimal");
				// Add the columns
				if (DBManager.ExecuteSQL("ALTER TABLE LogPSTTreated ADD COLUMN PSTBackupFileSize DECIMAL"))
				{
					traces.TRACE("Column added");
				}
				else
				{
					traces.TRACE("Column not added");
					traces.TRACE("Error: " + DBManager.GetLastError());
					traces.TRACE_EXIT();
					return false;
				}

				// Update the version
				// @version = '2' where @version = '1'
				if(!DBManager.ExecuteSQL("UPDATE Version " +
					"SET Version='2' " +
					"WHERE Version='1'"))
				{
					traces.TRACE_ERROR ("Can not update the Version. ERROR: " + 
						DBManager.GetLastError());
					traces.TRACE_EXIT();
					return false;
				}
				traces.TRACE ("Version set to: 2");
			}
			else
				traces.TRACE ("Version already to 2 or later");


			traces.TRACE_EXIT();
			return true;
		}//Upgrd_1_To_2

		/// <summary>
		/// Upgrade the database to the version 2.2.0.1
		/// </summary>
		/// <param name="traces"></param>
		/// <returns></returns>
		private bool Upgrd_2_To_3(OleDBMgr DBManager, FensaVik traces)
		{
			traces.TRACE_ENTER();

			// Query
			string myQuery;
			// Version
			string version = "0";

			traces.TRACE ("==============");
			// Get the Version of the database
			traces.TRACE ("Get DB Version");
			myQuery = "SELECT * FROM Version";
			if (DBManager.ExecuteQuery(myQuery))
			{
				if (DBManager.Read())
				{
					version = DBManager.GetString("Version");
					traces.TRACE("Database version: " + version);
				}
			}
			else
				traces.TRACE("ERROR query: " + DBManager.GetLastError());
			DBManager.EndRead();

			// Adds in one step every column that version 3 expects in Jobs, JobPSTSources, Logs,
			// LogPSTSourceConfigured, LogPSTTreated and LogPSTDetail. A failure partway leaves
			// earlier ALTERs applied until CheckIntegrity restores the backup.
			if (version.Equals("2"))
			{
				// Update the table Jobs
				traces.TRACE ("Alter table Jobs, add columns 'JobNextRun (decimal)', 'JobMigrateTargetDir (memo)', 'JobMigrateAutoReplacePST (yesno)', 'JobMigrateBackupOriginalPST (yesno)', 'JobMigrateAddNewPST (yesno)', 'JobSchedule (varchar)'");
				// Add the columns
				myQuery =  "ALTER TABLE Jobs ADD COLUMN JobNextRun DECIMAL, " +
					"JobMigrateTargetDir MEMO, " + 
					"JobMigrateAutoReplacePST YESNO, " + 
					"JobMigrateBackupOriginalPST YESNO, " + 
					"JobMigrateAddNewPST YESNO, " + 
					"JobSchedule VARCHAR(255) NOT NULL";
				if (DBManager.ExecuteSQL(myQuery))
				{
					traces.TRACE("Columns added");
				}
				else
				{
					traces.TRACE("Columns not added");
					traces.TRACE("Error: " + DBManager.GetLastError());
					traces.TRACE_EXIT();
					return false;
				}

				// Update the table JobPSTSources
				traces.TRACE ("Alter table JobPSTSources, add columns 'JobPSTSourceProfile (varchar)'");
				// Add the columns
				if (DBManager.ExecuteSQL("ALTER TABLE JobPSTSources ADD COLUMN JobPSTSourceProfile VARCHAR(255)"))
				{
					traces.TRACE("Column added");
				}
				else
				{
					traces.TRACE("Column not added");
					traces.TRACE("Error: " + DBManager.GetLastError());
					traces.TRACE_EXIT();
					return false;
				}

				// Update the table Logs
				traces.TRACE ("Alter table Logs, add columns 'LogSchedule (varchar)'");
				// Add the columns
				if (DBManager.ExecuteSQL("ALTER TABLE Logs ADD COLUMN LogSchedule VARCHAR(255)"))
				{
					traces.TRACE("Column added");
				}
				else
				{
					traces.TRACE("Column not added");
					traces.TRACE("Error: " + DBManager.GetLastError());
					traces.TRACE_EXIT();
					return false;
				}

				// Update the table LogPSTSourceConfigured
				traces.TRACE ("Alter table LogPSTSourceConfigured, add columns 'LogSourceProfile (memo)'");
				// Add the columns
				if (DBManager.ExecuteSQL("ALTER TABLE LogPSTSourceConfigured ADD COLUMN LogSourceProfile MEMO"))
				{
					traces.TRACE("Column added");
				}
				else
				{
					traces.TRACE("Column not added");
					traces.TRACE("Error: " + DBManager.GetLastError());
					traces.TRACE_EXIT();
					return false;
				}

				// Update the table LogPSTTreated
				traces.TRACE ("Alter table LogPSTTreated, add columns 'PSTAddToProfile (bool)' and 'PSTAllItemsMigrated (bool)' and 'PSTMigrateFilename (varchar)'");
				// Add the columns
				if (DBManager.ExecuteSQL("ALTER TABLE LogPSTTreated ADD COLUMN PSTAddToProfile YESNO, PSTAllItemsMigrated YESNO, PSTMigrateFilename VARCHAR(255)"))
				{
					traces.TRACE("Columns added");
				}
				else
				{
					traces.TRACE("Columns not added");
					traces.TRACE("Error: " + DBManager.GetLastError());
					traces.TRACE_EXIT();
					return false;
				}

				// Update the table LogPSTDetail
				traces.TRACE ("Alter table LogPSTDetail, add columns 'PSTAfterFolderCount (int)' and 'PSTAfterEltCount (int)'");
				// Add the columns
				if (DBManager.ExecuteSQL("ALTER TABLE LogPSTDetail ADD COLUMN PSTAfterFolderCount INT, PSTAfterEltCount INT"))
				{
					traces.TRACE("Columns added");
				}
				else
				{
					traces.TRACE("Columns not added");
					traces.TRACE("Error: " + DBManager.GetLastError());
					traces.TRACE_EXIT();
					return false;
				}

				// Update the version
				// @version = '3' where @version = '2'
				if(!DBManager.ExecuteSQL("UPDATE Version " +
					"SET Version='3'" +
					"WHERE Version='2'"))
				{
					traces.TRACE_ERROR ("Can not update the Version. ERROR: " + 
						DBManager.GetLastError());
					DBManager.Close(traces);
					traces.TRACE_EXIT();
					return false;
				}
				traces.TRACE ("Version set to: 3");
			}//Version == 2
			else
				traces.TRACE ("Version already to 3 or later");


			traces.TRACE_EXIT();
			return true;
		}//Upgrd_2_To_3

		/// <summary>
		/// Upgrade the database to the version 2.4.0.b3
		/// </summary>
		/// <param name="traces"></param>
		/// <returns></returns>
		private bool Upgrd_3_To_4(OleDBMgr DBManager, FensaVik traces)
		{
			traces.TRACE_ENTER();

			// Query
			string myQuery;
			// Version
			string version = "0";

			traces.TRACE ("==============");
			// Get the Version of the database
			traces.TRACE ("Get DB Version");
			myQuery = "SELECT * FROM Version";
			if (DBManager.ExecuteQuery(myQuery))
			{
				if (DBManager.Read())
				{
					version = DBManager.GetString("Version");
					traces.TRACE("Database version: " + version);
				}
			}
			else
				traces.TRACE("ERROR query: " + DBManager.GetLastError());
			DBManager.EndRead();

			// Also adds JobRepairSplitSize in the same statement, although the trace names only
			// JobConstructPath.
			if (version.Equals("3"))
			{
				// Update the table Jobs
				traces.TRACE ("Alter table Jobs, add columns 'JobConstructPath (yesno)'");
				// Add the columns
				myQuery =  "ALTER TABLE Jobs ADD COLUMN JobConstructPath YESNO, JobRepairSplitSize INT ";
				if (DBManager.ExecuteSQL(myQuery))
				{
					traces.TRACE("Column added");
				}
				else
				{
					traces.TRACE("Column not added");
					traces.TRACE("Error: " + DBManager.GetLastError());
					traces.TRACE_EXIT();
					return false;
				}

				// Update the version
				// @version = '4' where @version = '3'
				if(!DBManager.ExecuteSQL("UPDATE Version " +
					"SET Version='4'" +
					"WHERE Version='3'"))
				{
					traces.TRACE_ERROR ("Can not update the Version. ERROR: " + 
						DBManager.GetLastError());
					DBManager.Close(traces);
					traces.TRACE_EXIT();
					return false;
				}
				traces.TRACE ("Version set to: 4");
			}//Version == 3
			else
				traces.TRACE ("Version already to 4 or later");


			traces.TRACE_EXIT();
			return true;
		}//Upgrd_3_To_4

		/// <summary>
		/// Upgrade the database to the version 2.5.0.0
		/// </summary>
		/// <param name="traces"></param>
		/// <returns></returns>
		private bool Upgrd_4_To_5(OleDBMgr DBManager, FensaVik traces)
		{
			traces.TRACE_ENTER();

			// Query
			string myQuery;
			// Version
			string version = "0";

			traces.TRACE ("==============");
			// Get the Version of the database
			traces.TRACE ("Get DB Version");
			myQuery = "SELECT * FROM Version";
			if (DBManager.ExecuteQuery(myQuery))
			{
				if (DBManager.Read())
				{
					version = DBManager.GetString("Version");
					traces.TRACE("Database version: " + version);
				}
			}
			else
				traces.TRACE("ERROR query: " + DBManager.GetLastError());
			DBManager.EndRead();

			

			// Creates the folder-detail table before extending Jobs. If the Jobs ALTER fails, the
			// new table remains until CheckIntegrity restores the backup.
			if (version.Equals("4"))
			{
				traces.TRACE ("Add table 'LogPSTFolderDetail '");
				// Add the table

				myQuery = "CREATE TABLE LogPSTFolderDetail (" +
					"LogFolderDetailID INT PRIMARY KEY NOT NULL, " +
					"FolderEID VARCHAR(255) NOT NULL , " +
					"PSTID INT NOT NULL, " +
					"FolderTargetPSTName VARCHAR(255) NOT NULL, " +
					"FolderPercentComp INT NOT NULL, " +
					"FolderNoBackup YESNO NOT NULL, " +
					"FolderIncludeSub YESNO NOT NULL," +
					"FolderDeleteAttachment YESNO NOT NULL," +
					"FolderResult INT NOT NULL," +
					"FolderName VARCHAR(255)," +
					"FolderSize INT," +
					"FolderComment MEMO);";

				if (!DBManager.ExecuteSQL(myQuery))
				{
					traces.TRACE("Column not added");
					traces.TRACE("Error: " + DBManager.GetLastError());
					return false;
				}

				traces.TRACE("LogPSTFolderDetail table created");
				// Update the table Jobs
				traces.TRACE ("Alter table Jobs, add columns 'JobConstructPath (yesno)'");
				// Add the columns
				string alterTableQuery =  "ALTER TABLE Jobs ADD COLUMN JobRunWithoutOutlook YESNO ";

				if (DBManager.ExecuteSQL(alterTableQuery))
				{
					traces.TRACE("Column added");
				}
				else
				{
					traces.TRACE("Column not added");
					traces.TRACE("Error: " + DBManager.GetLastError());
					traces.TRACE_EXIT();
					return false;
				}

				// Update the version
				// @version = '5' where @version = '4'
				if(!DBManager.ExecuteSQL("UPDATE Version " +
					"SET Version='5' " +
					"WHERE Version='4'"))
				{
					traces.TRACE_ERROR ("Can not update the Version. ERROR: " + 
						DBManager.GetLastError());
					DBManager.Close(traces);
					traces.TRACE_EXIT();
					return false;
				}
				traces.TRACE ("Version set to: 5");
			}//Version == 4
			else
				traces.TRACE ("Version already to 5 or later");


			traces.TRACE_EXIT();
			return true;
		}//Upgrd_4_To_5

		/// <summary>
		/// The goal of this method is to make a backup inside the same directory as 
		/// the original file
		/// </summary>
		/// <param name="szPath">The path of the original file</param>
		/// <returns></returns>
		private bool MakeBackup (string szPath, FensaVik traces)
		{
			traces.TRACE_ENTER();

			traces.TRACE ("File to backup: " + szPath);
			// A missing source returns false, which makes CheckIntegrity skip all upgrades.
			if (System.IO.File.Exists(szPath))
			{
				// Copy the file
				System.IO.File.Copy(szPath, szPath + ".backup", true);
				if (System.IO.File.Exists(szPath + ".backup"))
					traces.TRACE ("File backuped");
				else
				{
					traces.TRACE ("File not backuped");
					traces.TRACE_EXIT();
					return false;
				}
			}
			else
			{
				traces.TRACE ("The file does not exists");
				traces.TRACE_EXIT();
				return false;
			}

			traces.TRACE_EXIT();
			return true;
		}//MakeBackup

		/// <summary>
		/// The goal of this method is to restore a backup
		/// </summary>
		/// <param name="szPath">The path of the original file
		/// the backup file must be the path plus ".backup"</param>
		/// <returns></returns>
		private bool RestoreBackup (string szPath, FensaVik traces)
		{
			traces.TRACE_ENTER();

			traces.TRACE ("File to restore: " + szPath);
			// Restores only from the path plus ".backup", the same name that MakeBackup writes.
			if (System.IO.File.Exists(szPath + ".backup"))
			{
				// Copy the file
				System.IO.File.Copy(szPath + ".backup", szPath, true);
				if (System.IO.File.Exists(szPath))
				{
					traces.TRACE ("File restored");
					traces.TRACE ("Delete backup file");
					// The backup is removed only after the copy back is confirmed, so the file
					// stays if the restore cannot be verified.
					System.IO.File.Delete(szPath + ".backup");
				}
				else
				{
					traces.TRACE ("File not restored");
					traces.TRACE_EXIT();
					return false;
				}
			}
			else
			{
				traces.TRACE ("The file does not exists");
				traces.TRACE_EXIT();
				return false;
			}

			traces.TRACE_EXIT();
			return true;
		}//RestoreBackup


		#endregion


		/// <summary>
		/// The goal of this method is to check the version of the database before openning it.
		/// </summary>
		/// <param name="AOMTrace">The trace object</param>
		/// <returns></returns>
		public static bool CheckVersion (FensaVik AOMTrace)
		{
			// var
			bool ret = false;
			// Used when the Version table cannot be queried, so a database without that table is
			// treated as version 1. An empty Version table also leaves it at "1".
			string version = "1"; // In this case we haven't already 'Version' table

			OleDBMgr DBManager = new OleDBMgr (AOMTrace);
			AOMTrace.TRACE_ENTER();

			// Open the Database
			if (!DBManager.Open (DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				// Throws instead of returning false, so callers can tell a file that cannot be
				// opened apart from a version mismatch.
				throw new IOException ("Database '" + DatabasePath + "' cannot be openned");
			}

			AOMTrace.TRACE ("Database " + DatabasePath + " opened");

			// Get the Version of the database
			AOMTrace.TRACE ("Get DB Version");
			string myQuery = "SELECT * FROM Version";
			if (DBManager.ExecuteQuery(myQuery))
			{
				if (DBManager.Read())
				{
					version = DBManager.GetString("Version");
					AOMTrace.TRACE("Database version: " + version);
				}
			}
			else
				AOMTrace.TRACE("ERROR query: " + DBManager.GetLastError());
			// Closed before the comparison, so this method leaves no connection open whichever way
			// the comparison goes.
			DBManager.Close(AOMTrace);

			AOMTrace.TRACE ("Version needed: " + CurrentVersion);
			// Ordinal string comparison, so "5" passes but "05" or "5 " does not, and an older
			// version fails until CheckIntegrity has upgraded the file.
			if (version.Equals(CurrentVersion))
			{
				ret = true;
				AOMTrace.TRACE ("Database has the good version");
			}
			else 
			{
				ret = false;
				AOMTrace.TRACE ("Database has not the good version");
			}
			
			AOMTrace.TRACE_EXIT();
			return (ret);
		}//CheckVersion


	}//Class
}//NameSpace
