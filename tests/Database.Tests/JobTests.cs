/*
 * Checks the job table as the service thread and the add-in use it. The tests add jobs with their
 * sources, read them back, edit them, delete them, and use the running state that stops a job from
 * starting twice. Each test passes its own name to Db.Fresh and then works through the static Job
 * and JobPSTSource methods. The last test drops tables on purpose, to show that a failed query
 * still lets another thread in and leaves the SQL trace level as the caller had it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using OleDbMgr;
using PSTStationCore;
using WeltaLio;
using Xunit;

public class JobTests
{
    [Fact]
    public void JobsWithSourcesAreAddedLoadedUpdatedAndDeleted()
    {
        Db.Fresh("jobs");
        Job first = Db.AddJob("first", @"C:\pst\a.pst", @"C:\pst\b.pst");
        // Job IDs start at 1, so the second job added gets ID 2.
        Assert.Equal(2, Db.AddJob("second", @"C:\pst\c.pst").JobID);
        // The last run is stored as a tick count and must read back as the same long.
        DateTime lastRun = new DateTime(638412345678901234);
        Assert.True(first.SetJobLastRun(lastRun));

        Job loaded = Job.GetJobFromID(Db.Trace, first.JobID);
        Assert.Equal("first", loaded.Name);
        Assert.Equal(lastRun.Ticks, loaded.LastRun);
        Assert.True(loaded.BackupOverwrite);
        Assert.False(loaded.RepairBackupFile);
        Assert.Equal(Db.Daily, loaded.Schedule.ScheduleString);
        Assert.Equal(new[] { @"C:\pst\a.pst", @"C:\pst\b.pst" },
            loaded.GetSourceFromJob().Select(s => s.SourceValue).OrderBy(s => s));
        // The service's job thread loads the sources of the loaded job again: each is held once.
        Assert.True(loaded.LoadJobSourcesFromDB());
        // Reloading replaces the held sources rather than appending, so the count stays at 2, not
        // 4.
        Assert.Equal(2, loaded.GetSourceFromJob().Length);

        // The add-in's edit: the sources are deleted, then the job is saved with its new ones.
        loaded.Name = "renamed";
        loaded.ClearPSTSource();
        loaded.AddPSTSource(new JobPSTSource(Db.Trace, SourceType.Folder, @"C:\pst", "Outlook"));
        // The stored sources are deleted before UpdateJobToDB(true) writes the single Folder
        // source.
        Assert.True(JobPSTSource.DeletePSTSourcesWithJobIDFromDB(Db.Trace, loaded.JobID));
        Assert.True(loaded.UpdateJobToDB(true));
        Job updated = Job.GetJobFromID(Db.Trace, first.JobID);
        Assert.Equal("renamed", updated.Name);
        // A job saved through UpdateJobToDB reads back as NonScheduled.
        Assert.Equal(JobStatus.NonScheduled, updated.Status);
        Assert.Equal(@"C:\pst", Assert.Single(updated.GetSourceFromJob()).SourceValue);

        // Deleting a job also removes its sources, and the other job is kept.
        Assert.True(Job.DeleteJobFromDB(Db.Trace, first.JobID));
        Assert.Null(Job.GetJobFromID(Db.Trace, first.JobID));
        Assert.Null(JobPSTSource.GetJobPSTFromID(Db.Trace, first.JobID));
        Assert.Equal("second", Assert.Single(Job.GetAllJobsFromDB(Db.Trace)).Name);
    }

    [Fact]
    public void ASecondRunOfARunningJobIsRefused()
    {
        Db.Fresh("running");
        Job job = Db.AddJob("job", @"C:\pst\a.pst");
        // A newly added job is the one GetNextScheduledJob returns.
        Assert.Equal(job.JobID, Job.GetNextScheduledJob(Db.Trace, TRACELVL.NONE).JobID);

        Assert.True(job.SetJobResultRunning(Db.Trace));
        Assert.True(Job.HasRunningJob(Db.Trace));
        // A separate Job object loaded from the table is also refused, so the refusal rests on the
        // stored result, not on the first instance.
        Assert.False(Job.GetJobFromID(Db.Trace, job.JobID).SetJobResultRunning(Db.Trace));

        Assert.True(job.SetJobResultOK(Db.Trace));
        Assert.False(Job.HasRunningJob(Db.Trace));
        // SetJobResultOK clears the running state, and the stored result becomes OK.
        Assert.Equal(JobResult.OK, Job.GetJobFromID(Db.Trace, job.JobID).Result);
    }

    [Fact]
    public void ARunOfADeletedJobIsRefused()
    {
        Db.Fresh("deleted");
        Job job = Db.AddJob("job", @"C:\pst\a.pst");
        Assert.True(Job.DeleteJobFromDB(Db.Trace, job.JobID));

        // The in-memory job still exists but its row is gone, so it cannot be marked running and
        // no row is created.
        Assert.False(job.SetJobResultRunning(Db.Trace));
        Assert.Equal(0, Job.GetNbJobs(Db.Trace, TRACELVL.NONE));
    }

    [Fact]
    public async Task FailedJobQueriesLeaveTheDatabaseAndItsTracesToOthers()
    {
        Db.Fresh("failedjob");
        OleDBMgr db = new OleDBMgr(Db.Trace);
        Assert.True(db.Open(DBMgr.DatabasePath, Db.Trace));
        // Dropping JobPSTSources makes adding a job with a source fail partway through.
        Assert.True(db.ExecuteSQL("DROP TABLE JobPSTSources"));
        db.Close(Db.Trace);
        Job job = new Job(Db.Trace, "job", JobAction.Backup, @"C:\work", false, true, Db.Daily);
        job.AddPSTSource(new JobPSTSource(Db.Trace, SourceType.File, @"C:\pst\a.pst", "Outlook"));
        Assert.False(job.AddJobToDB());

        // Another task must get the database within 10 seconds and find no job, so the failed add
        // left neither a lock nor a job row.
        Task<int> other = Task.Run(() => Job.GetNbJobs(Db.Trace, TRACELVL.NONE));
        Assert.Same(other, await Task.WhenAny(other, Task.Delay(10000)));
        Assert.Equal(0, await other);

        // A failed poll at TEXT level puts the SQL traces back to the caller's level.
        Assert.True(db.Open(DBMgr.DatabasePath, Db.Trace));
        Assert.True(db.ExecuteSQL("DROP TABLE Jobs"));
        db.Close(Db.Trace);
        // With Jobs dropped, the poll fails and returns null. The level passed here differs from
        // the level of Db.Trace.
        Assert.Null(Job.GetNextScheduledJob(Db.Trace, TRACELVL.COMMENT));
        Assert.Equal(Db.Trace.CurrentTracelvl, SQLTrace.currentTracelvl);
    }
}
