/*
 * Exercises the database layer through DBMgr, the OleDb manager and the shared
 * PSTStationConfiguration. It covers the first-run path, recovery from an unreadable settings
 * file, creating a database, upgrading a version 1 database, emptying tables, and the lock that
 * lets one holder at a time use the database. Most tests pass their own name to Db.Fresh and then
 * rely on static state that every test shares, such as currentConfig and the database DBMgr points
 * to. Tests that replace the static configuration restore it in a finally block. The lock tests
 * start a second reader on another task and judge blocking by whether its wait times out.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using OleDbMgr;
using PSTStationCore;
using Xunit;

public class DatabaseTests
{
    [Fact]
    public void FirstRunReadsTheDatabasePathFromTheSettings()
    {
        // The path must be set, and it must be the same one the loaded configuration holds.
        Assert.NotEqual("", Db.FirstRunPath);
        Assert.Equal(PSTStationConfiguration.currentConfig.dbPath, Db.FirstRunPath);
    }

    [Fact]
    public void AnUnreadableSettingsFileIsReplacedByTheDefaults()
    {
        // Keeps the configuration in force so the finally block can put it back, because the loop
        // clears currentConfig and other tests read it.
        PSTStationConfiguration loaded = PSTStationConfiguration.LoadConfig(Db.Trace);
        string file = PSTStationConfiguration.ConfigurationPath + @"\Settings.xml";
        try
        {
            // Both LoadConfig overloads are tried: one without the extra argument and one with the
            // empty-string argument.
            foreach (bool freeware in new[] { false, true })
            {
                // The element is cut off before its closing bracket, so the file cannot be parsed
                // as XML.
                File.WriteAllText(file, "<PSTStationConfiguration");
                // Clears the shared configuration so each pass starts with nothing loaded.
                PSTStationConfiguration.currentConfig = null;
                PSTStationConfiguration config = freeware
                    ? PSTStationConfiguration.LoadConfig(Db.Trace, "")
                    : PSTStationConfiguration.LoadConfig(Db.Trace);
                // The port value shows the returned configuration holds usable settings. The
                // closing tag shows the file on disk was rewritten as a complete document.
                Assert.Equal(3831, config.pststationRemotePort);
                Assert.Contains("</PSTStationConfiguration>", File.ReadAllText(file));
            }
        }
        finally
        {
            // Restores the configuration captured before the loop, even when an assertion failed.
            PSTStationConfiguration.currentConfig = loaded;
        }
    }

    [Fact]
    public void CreateDBMakesADatabaseAtTheCurrentVersion()
    {
        Db.Fresh("create");
        // CheckVersion is given no path, so it checks the database that DBMgr's static state
        // points to, which here is the one just made.
        Assert.True(File.Exists(Db.PathOf("create")));
        Assert.True(DBMgr.CheckVersion(Db.Trace));
    }

    [Fact]
    public void CreateDBUpgradesAVersion1Database()
    {
        string path = Db.PathOf("upgrade");
        // A DBMgr is built on the path, but CreateDB is not called yet, so the tables below are
        // made by hand in the version 1 layout.
        new DBMgr(Db.Trace, path);
        OleDBMgr db = new OleDBMgr(Db.Trace);
        // Makes an empty database file directly through the OleDb manager, without DBMgr's own
        // schema.
        Assert.True(db.CreateDatabase(Db.Trace, path, true));
        Assert.True(db.Open(path, Db.Trace));
        // Builds the version 1 layout: Jobs has no ConstructPath or SplitRepairSize column,
        // Version holds '1', and one job has ID 1. A failing statement reports its SQL and the
        // last error.
        foreach (string sql in new[] {
            "CREATE TABLE Jobs (JobID INT PRIMARY KEY NOT NULL, JobName VARCHAR(255) NOT NULL, JobAction INT NOT NULL, JobStatus INT NOT NULL, JobResult INT NOT NULL, JobLastRun DECIMAL NOT NULL, JobWorkingDir VARCHAR(255) NOT NULL, JobRepairBackupFile YESNO NOT NULL, JobBackupOverwrite YESNO NOT NULL);",
            "CREATE TABLE JobPSTSources (JobPSTSourceID INT PRIMARY KEY NOT NULL, JobID INT NOT NULL, SourceType INT NOT NULL, JobPSTSourcesValue MEMO NOT NULL);",
            "CREATE TABLE Logs (LogID INT PRIMARY KEY NOT NULL, LogName VARCHAR(255) NOT NULL, LogComment MEMO, LogAction INT NOT NULL, LogStatus INT NOT NULL, LogResult INT NOT NULL, LogStartRun DECIMAL NOT NULL, LogStopRun DECIMAL NOT NULL, LogWorkingDir VARCHAR(255), LogRepairBackupFile YESNO NOT NULL, LogBackupOverwrite YESNO NOT NULL);",
            "CREATE TABLE LogPSTSourceConfigured (LogPSTSourceConfiguredID INT PRIMARY KEY NOT NULL, LogID INT, LogSourceType INT NOT NULL, LogSourceValue MEMO NOT NULL);",
            "CREATE TABLE LogPSTTreated (PSTID INT PRIMARY KEY NOT NULL, LogID INT NOT NULL, PSTName VARCHAR(255) NOT NULL, PSTAction INT NOT NULL, PSTResult INT NOT NULL, PSTComment MEMO, PSTStartRun DECIMAL NOT NULL, PSTStopRun DECIMAL NOT NULL, PSTSize DECIMAL, PSTSavePath VARCHAR(255) NOT NULL);",
            "CREATE TABLE LogPSTDetail (LogPSTDetailID INT PRIMARY KEY NOT NULL, PSTID INT, PSTInfo MEMO, PSTFolderCount INT NOT NULL, PSTEltCount INT NOT NULL);",
            "CREATE TABLE Version (Version VARCHAR(255) NOT NULL);",
            "INSERT INTO Version VALUES ('1');",
            "INSERT INTO Jobs VALUES (1, 'old job', 2, 0, 0, 638412345678901234, 'C:\\work', False, True);" })
            Assert.True(db.ExecuteSQL(sql), sql + " " + db.GetLastError());
        // The raw connection is closed before CheckVersion and CreateDB open the file; the old
        // version must make CheckVersion fail.
        db.Close(Db.Trace);
        Assert.False(DBMgr.CheckVersion(Db.Trace));

        // CreateDB on an existing version 1 file must upgrade it in place rather than fail.
        Assert.True(new DBMgr(Db.Trace, path).CreateDB(Db.Trace));

        Assert.True(DBMgr.CheckVersion(Db.Trace));
        // No .backup copy may be left beside the database after a successful upgrade.
        Assert.False(File.Exists(path + ".backup"));
        // The migrated job keeps its name, tick value and flag. The columns absent in version 1
        // read back as false and 0.
        Job old = Job.GetJobFromID(Db.Trace, 1);
        Assert.Equal("old job", old.Name);
        Assert.Equal(638412345678901234, old.LastRun);
        Assert.True(old.BackupOverwrite);
        Assert.False(old.ConstructPath);
        Assert.Equal(0, old.SplitRepairSize);
        // The next job gets ID 2, so new IDs follow the migrated row. The folder-detail query also
        // runs on the upgraded schema.
        Assert.Equal(2, Db.AddJob("new job", @"C:\pst\a.pst").JobID);
        Assert.NotNull(LogPSTFolderDetail.GetFolderDetailList(Db.Trace));
    }

    [Fact]
    public void ResetTablesEmptiesAllTablesOrNone()
    {
        DBMgr mgr = Db.Fresh("reset");
        Db.AddJob("one", @"C:\pst\a.pst");
        Db.AddJob("two", @"C:\pst\b.pst");
        // One log from job 1 sits in Logs, which neither ResetTables call names, so its count must
        // stay 1.
        Log.CreateLogFromJob(Db.Trace, Job.GetJobFromID(Db.Trace, 1));

        // A missing table rolls back the tables emptied before it.
        Assert.False(mgr.ResetTables(Db.Trace, new[] { "JobPSTSources", "Jobs", "NoSuchTable" }));
        // Both jobs and source 2 are still there after the failed call, so nothing stays emptied.
        Assert.Equal(2, Job.GetNbJobs(Db.Trace, WeltaLio.TRACELVL.NONE));
        Assert.NotNull(JobPSTSource.GetJobPSTFromID(Db.Trace, 2));

        // With only existing tables named, the call succeeds, and both tables are empty while Logs
        // is left alone.
        Assert.True(mgr.ResetTables(Db.Trace, new[] { "JobPSTSources", "Jobs" }));
        Assert.Equal(0, Job.GetNbJobs(Db.Trace, WeltaLio.TRACELVL.NONE));
        Assert.Null(JobPSTSource.GetJobPSTFromID(Db.Trace, 2));
        Assert.Equal(1, Log.GetNbLogs(Db.Trace));
        // ResetLogs empties the log tables that ResetTables was never asked to touch.
        Assert.True(Log.ResetLogs(Db.Trace));
        Assert.Equal(0, Log.GetNbLogs(Db.Trace));
    }

    [Fact]
    public void GetDBOpensAfterCreateAndResetAndNoManagerKeepsTheLock()
    {
        DBMgr mgr = Db.Fresh("getdb");
        Db.AddJob("one", @"C:\pst\a.pst");
        Db.AddJob("two", @"C:\pst\b.pst");
        // GetDB returns a manager whose connection is already open; the caller holds it from here
        // on.
        OleDBMgr db = mgr.GetDB(Db.Trace);
        Assert.Equal(ConnectionState.Open, db.Connection.State);
        Assert.NotNull(db.GetDataSetFromQuery("SELECT * FROM Jobs"));
        // GetCount matches the two jobs the query just returned.
        Assert.Equal(2, db.GetCount());
        // ResetTables closes the manager GetDB left open; GetDB then opens a new one.
        Assert.True(mgr.ResetTables(Db.Trace, new[] { "JobPSTSources" }));
        // A second GetDB after ResetTables must again return an open connection.
        db = mgr.GetDB(Db.Trace);
        Assert.Equal(ConnectionState.Open, db.Connection.State);
        // Disposing this manager releases the database; without it the task below would wait for
        // the lock and miss its 10 second limit.
        db.Dispose();
        // Nothing holds the database now: another thread gets it.
        Assert.True(Task.Run(() => Job.GetNbJobs(Db.Trace, WeltaLio.TRACELVL.NONE)).Wait(10000));
    }

    [Fact]
    public void OpeningWaitsWhileAnotherProcessHoldsTheLockFile()
    {
        Db.Fresh("lockfile");
        Task<int> count;
        // Opening the lock file in the configuration folder with FileShare.None holds it
        // exclusively, as another process would.
        using (File.Open(Path.Combine(PSTStationConfiguration.ConfigurationPath, "lock.lck"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
        {
            count = Task.Run(() => Job.GetNbJobs(Db.Trace, WeltaLio.TRACELVL.NONE));
            // The count must still be waiting after one second while the file is held.
            Assert.False(count.Wait(1000));
        }
        // Once the using block releases the file, the reader must finish within 10 seconds and
        // find no jobs.
        Assert.True(count.Wait(10000));
        Assert.Equal(0, count.Result);
    }
}
