/*
 * Checks the log side of the database: logs created from jobs, their results and run dates, the
 * PSTs treated under a log with their details and folder details, and the halting of runs left
 * over at start. AddPST puts a LogPSTTreated both into the log's list and into the table, so later
 * reads find it either way. Dates go in as DateTime values and come back as tick counts. The last
 * test makes a write throw and then checks that another thread can still open the database.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using OleDbMgr;
using PSTStationCore;
using WeltaLio;
using Xunit;

public class LogTests
{
    /// <summary>
    /// Adds a Backup PST with the given result and stores it. The size is above the int range, so
    /// reading it back shows the column keeps a long. Both calls must succeed for the test to go
    /// on.
    /// </summary>
    static LogPSTTreated AddPST(Log log, string pstName, JobResult result)
    {
        LogPSTTreated pst = new LogPSTTreated(Db.Trace, log.LogID, pstName, JobAction.Backup, result, "",
            DateTime.MinValue, DateTime.MinValue, 123456789012L, @"C:\backup", 0);
        Assert.True(log.AddLogPSTTreated(pst));
        Assert.True(pst.AddLogPSTTreatedToDB());
        return pst;
    }

    [Fact]
    public void LogsAreCreatedFromJobsWithResultsAndDates()
    {
        Db.Fresh("logs");
        Job job = Db.AddJob("job", @"C:\pst\a.pst", @"C:\pst\b.pst");
        Log older = Log.CreateLogFromJob(Db.Trace, job);
        Log newer = Log.CreateLogFromJob(Db.Trace, job);
        // Log IDs start at 1 and follow creation order.
        Assert.Equal(new[] { 1, 2 }, new[] { older.LogID, newer.LogID });

        DateTime start = new DateTime(638412345678901234);
        // The older log starts a day earlier than the newer one, so by ID or by start the single
        // last log is the newer one.
        Assert.True(older.SetStartRunDate(start.AddDays(-1)));
        Assert.True(newer.SetStartRunDate(start));
        Assert.True(newer.SetStopRunDate(start.AddHours(1)));
        // The newer log goes to Running and then OK, and the older goes straight to KO; each
        // result must land in its own row.
        Assert.True(newer.SetJobRunning());
        Assert.True(newer.SetJobResultOK());
        Assert.True(older.SetJobResultKO());
        // Only the property is set and nothing saves the log afterwards, so setting Comment must
        // store it, apostrophe included.
        newer.Comment = "it's done";

        Log last = Assert.Single(Log.GetLastLogs(Db.Trace, 1));
        Assert.Equal(newer.LogID, last.LogID);
        Assert.Equal(JobResult.OK, last.Result);
        Assert.Equal(start.Ticks, last.StartRun);
        Assert.Equal(start.AddHours(1).Ticks, last.StopRun);
        Assert.Equal("it's done", last.Comment);
        Assert.Equal(JobResult.KO, Log.GetLogFromID(Db.Trace, older.LogID).Result);
        // The log carries the sources of the job it was created from.
        Assert.True(last.LoadLogPSTSourceConfiguredFromDB(Db.Trace));
        Assert.Equal(new[] { @"C:\pst\a.pst", @"C:\pst\b.pst" },
            last.GetPSTSourceConfiguredFromLog().Select(s => s.SourceValue).OrderBy(s => s));
    }

    [Fact]
    public void PSTAndFolderDetailsOfTheLastLogAreReadBack()
    {
        Db.Fresh("details");
        Log log = Log.CreateLogFromJob(Db.Trace, Db.AddJob("job", @"C:\pst\a.pst"));
        // Both PSTs start Running; a is set to OK below and b stays Running.
        LogPSTTreated a = AddPST(log, @"C:\pst\a.pst", JobResult.Running);
        LogPSTTreated b = AddPST(log, @"C:\pst\b.pst", JobResult.Running);
        Assert.True(a.AddLogPSTDetails(new LogPSTDetails(Db.Trace, a.PSTID, "info", 3, 42)));
        // 00AB is the only folder left in Processing, and it is the EID that GetBackupingFolderEID
        // must return.
        Assert.True(a.AddLogPSTFolderDetail(new LogPSTFolderDetail(Db.Trace, -1, "00AB", a.PSTID, "", 0, false, true, false, (int)JobResult.Processing, "Inbox", 100, "")));
        LogPSTFolderDetail sent = new LogPSTFolderDetail(Db.Trace, -1, "00CD", b.PSTID, "", 0, false, true, false, (int)JobResult.Running, "Sent", 200, "");
        Assert.True(b.AddLogPSTFolderDetail(sent));
        // SetFolderLogResult moves 00CD from Running to KO with a comment.
        Assert.True(sent.SetFolderLogResult(JobResult.KO, "can't read"));
        Assert.True(a.SetPSTResultOK());

        Assert.Equal(42, LogPSTDetails.GetLogPSTDetailsFromID(Db.Trace, a.PSTID).EltCount);
        Assert.Equal("00AB", LogPSTFolderDetail.GetBackupingFolderEID(Db.Trace));
        // A result is found by EID and PST path together: 00CD under a's path matches no row and
        // yields NonScheduled.
        Assert.Equal(JobResult.KO, LogPSTFolderDetail.GetResultFromEIDPSTPath(Db.Trace, "00CD", @"C:\pst\b.pst"));
        Assert.Equal(JobResult.NonScheduled, LogPSTFolderDetail.GetResultFromEIDPSTPath(Db.Trace, "00CD", @"C:\pst\a.pst"));

        // Both folder rows come back, each carrying the name of its PST.
        DataTable rows = LogPSTFolderDetail.GetFolderDetailList(Db.Trace).Tables[0];
        Assert.Equal(2, rows.Rows.Count);
        DataRow row = rows.Select("FolderEID = '00CD'").Single();
        // The add-in unboxes the column straight to the enum.
        Assert.Equal(JobResult.KO, (JobResult)row["FolderResult"]);
        Assert.Equal(@"C:\pst\b.pst", row["PSTName"]);

        Log reloaded = Log.GetLogFromID(Db.Trace, log.LogID);
        Assert.True(reloaded.LoadLogPSTTreatedFromDB(Db.Trace));
        LogPSTTreated[] psts = reloaded.GetLogPSTTreatedFromLog();
        // PSTs come back in insertion order: a was set to OK and b stayed Running, and a's size
        // keeps its full long value.
        Assert.Equal(new[] { JobResult.OK, JobResult.Running }, psts.Select(p => p.Result).ToArray());
        Assert.Equal(123456789012L, psts[0].Size);
    }

    [Fact]
    public void DetailsOfANewPSTAreWrittenOnceUnderItsIDAndReadBackAsStored()
    {
        Db.Fresh("newdetails");
        Log log = Log.CreateLogFromJob(Db.Trace, Db.AddJob("job", @"C:\pst\a.pst"));
        // The PST is not stored yet, so its details and folder detail are attached with -1 as the
        // owner ID before it gets a PSTID.
        LogPSTTreated pst = new LogPSTTreated(Db.Trace, log.LogID, @"C:\pst\a.pst", JobAction.Backup, JobResult.Running, "",
            DateTime.MinValue, DateTime.MinValue, 0, @"C:\backup", 0);
        Assert.True(pst.AddLogPSTDetails(new LogPSTDetails(Db.Trace, -1, "info", 3, 42)));
        Assert.True(pst.AddLogPSTFolderDetail(new LogPSTFolderDetail(Db.Trace, -1, "00AB", -1, "", 40, false, true, false, (int)JobResult.Processing, "Inbox", 100, "")));
        // Storing the PST writes the pending details under its new PSTID.
        Assert.True(pst.AddLogPSTTreatedToDB());

        // Nothing may be written under -1, and the folder detail appears once under the PSTID with
        // 40 percent complete.
        Assert.Empty(LogPSTDetails.GetLogPSTDetailsListFromID(Db.Trace, -1));
        Assert.Empty(LogPSTFolderDetail.GetLogPSTFolderDetailListFromID(Db.Trace, -1));
        Assert.Equal(40, Assert.Single(LogPSTFolderDetail.GetLogPSTFolderDetailListFromID(Db.Trace, pst.PSTID)).FolderPercentComp);

        // Counters of loaded details are saved back to their own row.
        LogPSTDetails details = LogPSTDetails.GetLogPSTDetailsFromID(Db.Trace, pst.PSTID);
        // A detail loaded by ID saves AfterEltCount, and one read from the list saves
        // AfterFolderCount; both changes must reach the same row.
        details.AfterEltCount = 41;
        Assert.True(details.UpdateLogPSTDetailsToDB());
        LogPSTDetails listed = Assert.Single(LogPSTDetails.GetLogPSTDetailsListFromID(Db.Trace, pst.PSTID));
        Assert.Equal(41, listed.AfterEltCount);
        listed.AfterFolderCount = 2;
        Assert.True(listed.UpdateLogPSTDetailsToDB());
        Assert.Equal(2, LogPSTDetails.GetLogPSTDetailsFromID(Db.Trace, pst.PSTID).AfterFolderCount);

        DateTime estimate = new DateTime(638412345678901234);
        // The estimate passed to the PST must become the log's StopRun, in ticks.
        Assert.True(pst.SetEstimatedLogStopRunDate(estimate));
        Assert.Equal(estimate.Ticks, Log.GetLogFromID(Db.Trace, log.LogID).StopRun);

        // A folder that cannot be written is reported so.
        Assert.False(new LogPSTFolderDetail(Db.Trace, -1, "00CD", pst.PSTID, null, 0, false, true, false, (int)JobResult.Processing, "Sent", 200, "").AddLogPSTFolderDetailToDB(pst.PSTID));
    }

    [Fact]
    public void AtStartRunningJobsLogsAndPSTsAreHaltedAndFinishedOnesKept()
    {
        Db.Fresh("halt");
        Job running = Db.AddJob("running", @"C:\pst\a.pst");
        Job idle = Db.AddJob("idle", @"C:\pst\b.pst");
        // Only one job is marked Running; the idle one keeps its Scheduled result.
        Assert.True(running.SetJobResultRunning(Db.Trace));
        Log runningLog = Log.CreateLogFromJob(Db.Trace, running);
        Log finishedLog = Log.CreateLogFromJob(Db.Trace, idle);
        Assert.True(runningLog.SetJobRunning());
        Assert.True(finishedLog.SetJobResultOK());
        // The running log owns one Running PST, which must be halted along with it.
        LogPSTTreated pst = AddPST(runningLog, @"C:\pst\a.pst", JobResult.Running);

        // Halting turns the running job to Halted and NonScheduled and the running log and its PST
        // to Halted. Finished OK and Scheduled rows are left as they are.
        Assert.True(Job.HaltRunningJobs(Db.Trace));
        Assert.True(Log.HaltRunningLogs(Db.Trace));

        Job halted = Job.GetJobFromID(Db.Trace, running.JobID);
        Assert.Equal(JobResult.Halted, halted.Result);
        Assert.Equal(JobStatus.NonScheduled, halted.Status);
        Assert.Equal(JobResult.Scheduled, Job.GetJobFromID(Db.Trace, idle.JobID).Result);
        Assert.Equal(JobResult.Halted, Log.GetLogFromID(Db.Trace, runningLog.LogID).Result);
        Assert.Equal(JobResult.OK, Log.GetLogFromID(Db.Trace, finishedLog.LogID).Result);
        Assert.Equal(JobResult.Halted, LogPSTTreated.GetLogPSTTreatedFromID(Db.Trace, pst.PSTID).Result);
        // A second HaltRunningLogs finds nothing running and returns false.
        Assert.False(Log.HaltRunningLogs(Db.Trace));
    }

    [Fact]
    public async Task AFailedWriteLeavesTheDatabaseToOtherThreads()
    {
        Db.Fresh("unlock");
        Job job = Db.AddJob("job", @"C:\pst\a.pst");
        Log log = Log.CreateLogFromJob(Db.Trace, job);
        LogPSTTreated pst = AddPST(log, @"C:\pst\a.pst", JobResult.Running);
        // A null MigrateFilename makes the update throw while it is working on the database.
        pst.MigrateFilename = null;
        Assert.Throws<NullReferenceException>(() => pst.UpdateLogPSTTreatedToDB());
        // The tables are dropped so that the three adds below fail by returning false instead of
        // throwing.
        OleDBMgr db = new OleDBMgr(Db.Trace);
        Assert.True(db.Open(DBMgr.DatabasePath, Db.Trace));
        Assert.True(db.ExecuteSQL("DROP TABLE Jobs"));
        Assert.True(db.ExecuteSQL("DROP TABLE Logs"));
        Assert.True(db.ExecuteSQL("DROP TABLE LogPSTTreated"));
        db.Close(Db.Trace);

        Assert.False(new Job(Db.Trace, "other", JobAction.Backup, @"C:\work", false, true, Db.Daily).AddJobToDB());
        // CreateLogFromJob reports a failed write by returning null.
        Assert.False(Log.CreateLogFromJob(Db.Trace, job) != null);
        Assert.False(new LogPSTTreated(Db.Trace, log.LogID, "x.pst", JobAction.Backup, JobResult.Running, "",
            DateTime.MinValue, DateTime.MinValue, 0, "", 0).AddLogPSTTreatedToDB());

        // Another task must get the database within 10 seconds; the last source ID is 1, from the
        // only job's single source.
        Task<int> other = Task.Run(() => JobPSTSource.GetLastPSTSourceID(Db.Trace));
        Assert.Same(other, await Task.WhenAny(other, Task.Delay(10000)));
        Assert.Equal(1, await other);
    }
}
