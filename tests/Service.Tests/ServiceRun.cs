using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using MapiStore;
using Microsoft.Win32;
using PSTStationCore;
using WeltaLio;

// One run of BackupMyFolderService.exe in a folder of its own: settings (database, traces, working folder),
// the database with its jobs, store files in a profile, and the service process started as its users start it.
public sealed class ServiceRun : IDisposable
{
    public static readonly FensaVik Trace = FensaVik.InitTraces("", "test", TRACELVL.NONE, false);
    static readonly string binDir = AppDomain.CurrentDomain.BaseDirectory;
    static readonly string registry = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "machine-registry");

    public readonly string Root, Work, Db, Traces, Profile;
    public Process Service;

    static ServiceRun()
    {
        // the services database (HKLM) of these runs, shared by this process and the service hosts it starts
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
    }

    public ServiceRun(int servicePort = -1, int addInPort = 3831)
    {
        Root = Path.Combine(Path.GetTempPath(), "ServiceTests-" + Guid.NewGuid().ToString("N"));
        Work = Path.Combine(Root, "work");
        Traces = Path.Combine(Root, "traces");
        Db = Root + @"\PSTStation.mdb";  // the database code splits its folder off at the last backslash
        Profile = "ServiceTests-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        string config = Path.Combine(Root, "config", "AddOnMail", "BackupMyFolder", "2.0");
        Directory.CreateDirectory(config);
        Directory.CreateDirectory(Traces);
        File.WriteAllText(Path.Combine(config, "Settings.xml"),
            "<?xml version=\"1.0\"?>\n<PSTStationConfiguration xmlns=\"http://www.melsaren.com\">\n" +
            "  <backupmyfolder.traceLevel>10</backupmyfolder.traceLevel>\n" +
            "  <backupmyfolder.dbPath>" + Db + "</backupmyfolder.dbPath>\n" +
            "  <backupmyfolder.tracePath>" + Path.Combine(Traces, "BackupMyFolder.txt") + "</backupmyfolder.tracePath>\n" +
            "  <backupWorkingPath>" + Work + "</backupWorkingPath>\n" +
            "  <pststationservice.port>" + servicePort + "</pststationservice.port>\n" +
            "  <pststation.port>" + addInPort + "</pststation.port>\n" +
            "</PSTStationConfiguration>\n");
        PSTStationConfiguration.currentConfig = new PSTStationConfiguration { dbPath = Db, backupWorkingPath = Work, pststationServiceRemotePort = servicePort };
        if (!new DBMgr(Trace, Db).CreateDB(Trace))
            throw new InvalidOperationException("database not created");
    }

    public static int FreePort()
    {
        System.Net.Sockets.TcpListener free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        free.Start();
        int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        return port;
    }

    /// <summary>A store file of the run's profile holding one folder of messages.</summary>
    public string AddPst(string name, int messages)
    {
        string path = Path.Combine(Root, name + ".pst");
        PstStore store = PstStore.Create(path, name);
        PstFolder inbox = store.Root.CreateFolder("Inbox");
        for (int i = 0; i < messages; i++)
            inbox.CreateMessage("message " + i).AddAttachment("a" + i + ".txt", new byte[2048]);
        store.Save();
        MapiProfiles.CreateProfile(Profile, false, MapiProfiles.GetPstPaths(Profile).Concat(new[] { path }).ToArray());
        return path;
    }

    /// <summary>A backup job of these store files, as the add-in writes it.</summary>
    public Job AddJob(string name, string schedule, params string[] psts)
    {
        Job job = new Job(Trace, 0, name, JobAction.Backup, JobStatus.Scheduled, JobResult.Scheduled,
            0, 0, Work, false, true, "", false, false, false, schedule, false, 0, false);
        foreach (string pst in psts)
            job.AddPSTSource(new JobPSTSource(Trace, SourceType.File, pst, Profile));
        if (!job.AddJobToDB())
            throw new InvalidOperationException("job not added");
        return job;
    }

    /// <summary>"2-1-HH:mm-yyyyMMdd": daily, at the first whole minute that leaves the service time to start.</summary>
    public static string DailyInComingMinute()
    {
        DateTime at = DateTime.Now.AddMinutes(DateTime.Now.Second < 45 ? 1 : 2);
        return "2-1-" + at.ToString("HH:mm") + "-" + at.ToString("yyyyMMdd");
    }

    ProcessStartInfo Mono(string exe, string args)
    {
        ProcessStartInfo info = new ProcessStartInfo("/bin/sh", "-c 'exec mono \"" + Path.Combine(binDir, exe) + "\" " + args + " >>\"" + Path.Combine(Root, "console.txt") + "\" 2>&1'");
        info.UseShellExecute = false;
        info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Root, "config");
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        info.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
        return info;
    }

    /// <summary>While a process named OUTLOOK runs (examples/OutlookHost), the service hands due jobs to the add-in.</summary>
    static void NoOutlook()
    {
        if (Process.GetProcessesByName("OUTLOOK").Length == 1)
            throw new InvalidOperationException("an OUTLOOK process runs on this machine: the service would hand its jobs to that add-in");
    }

    /// <summary>BackupMyFolderService.exe with arguments (-debug, -job ID).</summary>
    public Process Start(string args)
    {
        if (args == "-debug") NoOutlook();
        return Service = Process.Start(Mono("BackupMyFolderService.exe", args));
    }

    /// <summary>As a service: recorded in the services database, run by the SCM stand-in's host.</summary>
    public Process StartAsService()
    {
        NoOutlook();
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"System\CurrentControlSet\Services\BackupMyFolder"))
        {
            key.SetValue("ImagePath", "\"" + Path.Combine(binDir, "BackupMyFolderService.exe") + "\"");
            key.SetValue("DisplayName", "BackupMyFolder");
            key.SetValue("Start", 2);
            key.DeleteValue("HostPort", false);
        }
        Service = Process.Start(Mono("ServiceHost.exe", "BackupMyFolder"));
        // the service reports running once OnStart returns; its threads then make the events the commands set
        WaitFor(() => Control("status") == "Running" && TraceText("backupMyFolderServiceEventsTraces.txt").Contains("Waiting for an event")
            && TraceText("backupMyFolderServiceJobsTraces.txt").Contains("Waiting for a new job"), 30);
        return Service;
    }

    /// <summary>A request to the host of the service (status, stop, N), sent as the README does; null when it does not answer.</summary>
    public static string Control(string request)
    {
        ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(binDir, "ServiceHost.exe") + "\" BackupMyFolder " + request);
        info.UseShellExecute = false;
        info.RedirectStandardOutput = true;
        using (Process host = Process.Start(info))
        {
            string answer = host.StandardOutput.ReadLine();
            host.WaitForExit();
            return host.ExitCode == 0 ? answer : null;
        }
    }

    /// <summary>Rows of a query on the run's database.</summary>
    public List<T> Rows<T>(string sql, Func<OleDbMgr.OleDBMgr, T> row)
    {
        OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(Trace);
        if (!db.Open(Db, Trace)) throw new InvalidOperationException("database not opened");
        try
        {
            if (!db.ExecuteQuery(sql)) throw new InvalidOperationException(db.GetLastError());
            List<T> rows = new List<T>();
            while (db.Read())
                rows.Add(row(db));
            return rows;
        }
        finally { db.Close(Trace); }
    }

    /// <summary>Job name, result and comment of each job run (Logs), in order.</summary>
    public List<Tuple<string, JobResult, string>> Logs()
    {
        return Rows("SELECT LogName, LogResult, LogComment FROM Logs ORDER BY LogID;",
            db => Tuple.Create(db.GetString("LogName"), (JobResult)db.GetInt32("LogResult"), db.GetString("LogComment")));
    }

    /// <summary>File, result and comment of each PST a job run treated (LogPSTTreated).</summary>
    public List<Tuple<string, JobResult, string>> TreatedPsts()
    {
        return Rows("SELECT PSTName, PSTResult, PSTComment FROM LogPSTTreated ORDER BY PSTID;",
            db => Tuple.Create(db.GetString("PSTName"), (JobResult)db.GetInt32("PSTResult"), db.GetString("PSTComment")));
    }

    public string TraceText(string file)
    {
        string path = Path.Combine(Traces, file);
        if (!File.Exists(path)) return "";
        using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            return new StreamReader(fs).ReadToEnd();
    }

    public static bool WaitFor(Func<bool> done, int seconds)
    {
        for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(250))
            if (done()) return true;
        return done();
    }

    public void Dispose()
    {
        if (Service != null && !Service.HasExited)
        {
            Control("stop");
            if (!Service.WaitForExit(30000)) Service.Kill();
        }
        MapiProfiles.Delete(Profile);
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}
