using System;
using System.IO;
using PSTStationCore;
using WeltaLio;
using Xunit;

// The classes keep the database path and the settings in statics, shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Db
{
    public static readonly FensaVik Trace = FensaVik.InitTraces("", "dbtests", TRACELVL.NONE, false);
    public const string Daily = "2-1-10:00-20240101";
    // DBMgr.DatabasePath as the add-in reads it on a first run, before any DBMgr is made.
    public static readonly string FirstRunPath;

    static Db()
    {
        // The settings folder (ApplicationData under Mono) goes to a new temporary folder.
        string root = Path.Combine(Path.GetTempPath(), "dbtests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
        PSTStationConfiguration.LoadConfig(Trace);
        FirstRunPath = DBMgr.DatabasePath;
    }

    public static string PathOf(string name)
    {
        return PSTStationConfiguration.ConfigurationPath + @"\" + name + @"\BackupMyFolder.mdb";
    }

    // Creates the database of this name and makes it the one every class uses.
    public static DBMgr Fresh(string name)
    {
        DBMgr mgr = new DBMgr(Trace, PathOf(name));
        Assert.True(mgr.CreateDB(Trace));
        return mgr;
    }

    public static Job AddJob(string name, params string[] pstFiles)
    {
        Job job = new Job(Trace, name, JobAction.Backup, @"C:\work", false, true, Daily);
        foreach (string file in pstFiles)
            job.AddPSTSource(new JobPSTSource(Trace, SourceType.File, file, "Outlook"));
        Assert.True(job.AddJobToDB());
        return job;
    }
}
