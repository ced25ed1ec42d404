/*
 * Runs the backup service end to end. Each test starts the service through a ServiceRun, adds PST
 * files and jobs to its database, and then drives it by a start option, a control command or
 * remoting. It then checks the job logs, the per-PST results, the backup files under Work and the
 * trace files. Ran and ServiceRun.WaitFor poll with a timeout instead of sleeping for a fixed
 * time, and every run is disposed by its using block.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using PSTStationCore;
using Xunit;

// Each run starts its own service process on the same services database: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ServiceTests
{
    /// <summary>
    /// Expected Item3 of a job's log row when every PST of the job succeeded; it is compared
    /// exactly.
    /// </summary>
    const string AllBackedUp = "All PST files were backed up.";

    /// <summary>
    /// Polls the logs until some row has this job name as Item1 and this result as Item2; returns
    /// false on timeout so the caller can print the logs.
    /// </summary>
    static bool Ran(ServiceRun run, string job, JobResult result, int seconds)
    {
        return ServiceRun.WaitFor(() => run.Logs().Any(l => l.Item1 == job && l.Item2 == result), seconds);
    }

    [Fact]
    public void AsAServiceADailyJobDueInTheComingMinuteBacksUpTheTwoPstsOfTheProfile()
    {
        using (ServiceRun run = new ServiceRun())
        {
            // The number becomes the Inbox message count of the PST, as the missing-PST test shows
            // with its 3 and 2.
            string mail = run.AddPst("Mail", 3), archive = run.AddPst("Archive", 2);
            run.AddJob("Daily", ServiceRun.DailyInComingMinute(), mail, archive);
            run.StartAsService();

            // 150 seconds leaves room for the coming minute to arrive and for the backup to run;
            // on failure the joined logs show what the service did.
            Assert.True(Ran(run, "Daily", JobResult.OK, 150), string.Join("\n", run.Logs()));
            // Single also proves the job was logged exactly once.
            Assert.Equal(AllBackedUp, run.Logs().Single().Item3);
            Assert.Equal(new[] { JobResult.OK, JobResult.OK }, run.TreatedPsts().Select(p => p.Item2).ToArray());
            // Backups may sit in subfolders of Work, so the search is recursive; two files means
            // one copy per PST.
            Assert.Equal(2, Directory.GetFiles(run.Work, "*.pst", SearchOption.AllDirectories).Length);
        }
    }

    [Fact]
    public void JobOptionRunsThatOneJobNowAndExits()
    {
        using (ServiceRun run = new ServiceRun())
        {
            string mail = run.AddPst("Mail", 3);
            run.AddJob("Other", "0", mail);  // an immediate job in the database: -job runs only its own
            Job job = run.AddJob("Now", "2-1-00:00-20200101", mail);

            // Start returns the service process; WaitForExit proves that -job ends it within 60000
            // ms.
            Assert.True(run.Start("-job " + job.JobID).WaitForExit(60000));
            // Only the "Now" row is logged, so the immediate "Other" job never ran.
            Assert.Equal(new[] { Tuple.Create("Now", JobResult.OK, AllBackedUp) }, run.Logs());
            Assert.Single(Directory.GetFiles(run.Work, "*.pst", SearchOption.AllDirectories));
        }
    }

    [Fact]
    public void AMissingPstIsLoggedHaltedWithItsCommentAndTheOthersAreBackedUp()
    {
        using (ServiceRun run = new ServiceRun())
        {
            // Gone.pst is only a path under Root and is never created, so it lies between two
            // existing PSTs.
            string mail = run.AddPst("Mail", 3), missing = Path.Combine(run.Root, "Gone.pst"), archive = run.AddPst("Archive", 2);
            Job job = run.AddJob("Missing", "2-1-00:00-20200101", mail, missing, archive);

            Assert.True(run.Start("-job " + job.JobID).WaitForExit(60000));
            // The results follow the job's PST order: only the middle one is Halted.
            Assert.Equal(new[] { JobResult.OK, JobResult.Halted, JobResult.OK }, run.TreatedPsts().Select(p => p.Item2).ToArray());
            Assert.Equal("The PST file does not exist.", run.TreatedPsts()[1].Item3);
            // One halted PST makes the whole job KO.
            Assert.Equal(JobResult.KO, run.Logs().Single().Item2);
            string[] backups = Directory.GetFiles(run.Work, "*.pst", SearchOption.AllDirectories);
            // Opens each backup and counts its Inbox messages; sorting makes the check independent
            // of file order, so {2, 3} means both real PSTs were copied whole.
            Assert.Equal(new[] { 2, 3 }, backups.Select(b => MapiStore.PstStore.Open(b).Root.Tree().Single(f => f.DisplayName == "Inbox").Messages.Count).OrderBy(n => n).ToArray());
        }
    }

    [Fact]
    public void TheAddInsWakeUpAfterAJobChangeRunsTheNewJobEachTime()
    {
        using (ServiceRun run = new ServiceRun())
        {
            string mail = run.AddPst("Mail", 2), archive = run.AddPst("Archive", 1);
            run.StartAsService();
            // The job is added after the service started, so only the wake-up below can make the
            // service see it.
            run.AddJob("Added", "0", mail, archive);

            BackupMyFolder.Connect.WakeUpBMFService(ServiceRun.Trace);  // as the add-in does after a job change: 128
            Assert.True(Ran(run, "Added", JobResult.OK, 60), string.Join("\n", run.Logs()));
            // the next run, in a new job thread, finds the PST list free again
            Assert.Equal("OK", ServiceRun.Control("128"));
            // A second row appears while it is still Running, so the wait also needs it to leave
            // that state.
            Assert.True(ServiceRun.WaitFor(() => run.Logs().Count == 2 && run.Logs()[1].Item2 != JobResult.Running, 60));
            Assert.Equal(new[] { JobResult.OK, JobResult.OK }, run.Logs().Select(l => l.Item2).ToArray());
        }
    }

    [Fact]
    public void Command131CallsTheAddInWhileItServesItsPort()
    {
        int port = ServiceRun.FreePort();
        using (ServiceRun run = new ServiceRun(addInPort: port))
        {
            run.StartAsService();
            // the add-in's remote object, served as Connect serves it while Outlook runs
            TcpChannel addIn = new TcpChannel(new Hashtable { { "name", "addin" }, { "port", port } }, null, null);
            // false turns channel security off, which the service side must match.
            ChannelServices.RegisterChannel(addIn, false);
            // The add-in's type is loaded by name from its assembly; SingleCall serves each call
            // with a new object.
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(BackupMyFolder.Connect).Assembly.GetType("BackupMyFolder.RemoteFunctions"), "BackupMyFolder", WellKnownObjectMode.SingleCall);
            Assert.Equal("OK", ServiceRun.Control("131"));
            // Gives the first call time to reach the served object before the channel closes.
            Thread.Sleep(2000);
            ChannelServices.UnregisterChannel(addIn);  // Outlook closed
            // Control still answers OK with nothing on the port; the failure shows only in the
            // events trace.
            Assert.Equal("OK", ServiceRun.Control("131"));

            // Counts occurrences of the message by splitting the trace on it: the number of pieces
            // minus one.
            Func<int> failures = () => run.TraceText("backupMyFolderServiceEventsTraces.txt").Split(new[] { "InterCommRemotingValidated failed" }, StringSplitOptions.None).Length - 1;
            Assert.True(ServiceRun.WaitFor(() => failures() > 0, 30));
            // The extra second lets a late second failure show up, so a count of 1 means the first
            // call succeeded.
            Thread.Sleep(1000);
            Assert.Equal(1, failures());
        }
    }

    [Fact]
    public void Command129StopsTheRunningJobAsHalted()
    {
        using (ServiceRun run = new ServiceRun())
        {
            // 3000 messages keep the backup running long enough to be halted midway.
            string big = run.AddPst("Big", 3000);
            run.StartAsService();
            Job job = run.AddJob("Long", "0", big);
            ServiceRun.Control("128");
            // the backup has started once it writes its first folder row
            Assert.True(ServiceRun.WaitFor(() => run.Rows("SELECT FolderResult FROM LogPSTFolderDetail;", db => 0).Count > 0, 60));

            // The job is marked halting in the database before command 129 is sent.
            Assert.True(Job.GetJobFromID(ServiceRun.Trace, job.JobID).SetJobResultHalting(ServiceRun.Trace));
            Assert.Equal("OK", ServiceRun.Control("129"));
            Assert.True(Ran(run, "Long", JobResult.Halted, 60), string.Join("\n", run.Logs()));
            Assert.Equal("The job was halted.", run.Logs().Single().Item3);
        }
    }

    [Fact]
    public void Command130EndsTheServiceThreads()
    {
        using (ServiceRun run = new ServiceRun())
        {
            run.StartAsService();

            Assert.Equal("OK", ServiceRun.Control("130"));
            // Only the jobs trace is polled; the other two traces are read once afterwards.
            Assert.True(ServiceRun.WaitFor(() => run.TraceText("backupMyFolderServiceJobsTraces.txt").Contains("Exit event received"), 30));
            Assert.Contains("Exit event received", run.TraceText("backupMyFolderServiceEventsTraces.txt"));
            Assert.Contains("Received the exit event", run.TraceText("backupMyFolderServiceStackTraces.txt"));
        }
    }

    [Fact]
    public void TimeTracesInTheIniWriteMethodTimingsAtStop()
    {
        string ini = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backupmyfolderservice.ini");
        // The ini sits beside the test binaries; finally deletes it even on failure, so later runs
        // have no time traces.
        File.WriteAllText(ini, "[ALL]\nTIMETRACES=1\n");
        try
        {
            using (ServiceRun run = new ServiceRun())
            {
                run.StartAsService();
                Assert.Equal("OK", ServiceRun.Control("stop"));
                Assert.True(run.Service.WaitForExit(30000));
                // Single requires exactly one timing file in the traces folder.
                string timings = Directory.GetFiles(run.Traces, "*timeEval.txt").Single();
                Assert.Contains("OnStart", File.ReadAllText(timings));
            }
        }
        finally { File.Delete(ini); }
    }

    [Fact]
    public void WithItsPortSetInterCommNewJobRunsTheNewJobAndInterCommExitEndsTheDebugRun()
    {
        int port = ServiceRun.FreePort();
        using (ServiceRun run = new ServiceRun(port))
        {
            string mail = run.AddPst("Mail", 2);
            run.Start("-debug");
            // A channel name may be registered only once per process, so the client channel is
            // added only if none exists.
            if (ChannelServices.GetChannel("tcp") == null)
                ChannelServices.RegisterChannel(new TcpClientChannel(), false);
            InterCommunicationPSTStationService service = (InterCommunicationPSTStationService)Activator.GetObject(
                typeof(InterCommunicationPSTStationService), "tcp://localhost:" + port + "/PSTStationService");
            // Each call throws until the service listens on the port, so success means it is up.
            Assert.True(ServiceRun.WaitFor(() => { try { service.InterCommValidateRemoting(); return true; } catch (Exception) { return false; } }, 30));
            run.AddJob("Remote", "0", mail);

            service.InterCommNewJob();
            Assert.True(Ran(run, "Remote", JobResult.OK, 60), string.Join("\n", run.Logs()));
            service.InterCommExit();
            // InterCommExit must end the -debug process within 60 seconds.
            Assert.True(run.Service.WaitForExit(60000));
        }
    }
}
