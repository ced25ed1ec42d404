/*
 * Runs PSTBackup.Backup end to end. Each test builds a source store in a fresh temp folder, adds a
 * log row for it, runs a backup, and then checks three things: the copied store, the properties
 * written back to the source, and the rows written to the database. The constructor creates the
 * folder, points the shared configuration at a database inside it and creates that database, so it
 * must run before any test body. Dispose deletes everything afterwards. Run is the common path: it
 * creates a Log from a Job, adds one LogPSTTreated row and hands the log's rows to Backup.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapiStore;
using PSTStationBackup;
using PSTStationCore;
using WeltaLio;
using Xunit;
using IOPath = System.IO.Path;

/// <summary>PSTBackup.Backup on store files and a database made in a temp folder.</summary>
public class BackupTests : IDisposable
{
    /// <summary>
    /// These are folder and store property tags used by the folder-level backup. The tests set the
    /// marking ones on folders and read the count and date ones back from the source.
    /// </summary>
    const uint PR_BACKUPMYFOLDER = 0x70020003, PR_EXCLUDEATT = 0x70030003, PR_ADDINFO = 0x70040003, PR_INCLUDESUB = 0x7008000B;
    const uint PR_NOBACKUP = 0x7009000B, PR_ITEMCOUNT = 0x700A0003, PR_LASTDATE = 0x7005001E, PR_FOLDERSEID = 0x700B0102, PR_PSTFILE = 0x700C001E;
    /// <summary>
    /// A random name under the temp path gives every test instance its own database, trace file and
    /// backup files.
    /// </summary>
    readonly string dir = IOPath.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    readonly string work;
    readonly FensaVik trace;

    public BackupTests()
    {
        Directory.CreateDirectory(dir);
        work = IOPath.Combine(dir, "work");
        trace = FensaVik.InitTraces(IOPath.Combine(dir, "trace.txt"), "test", TRACELVL.ERROR, false);
        // The static currentConfig is pointed at a database inside dir before CreateDB runs. The
        // Log and LogPSTTreated calls below take no path of their own, so they depend on this
        // shared setting.
        PSTStationConfiguration.currentConfig = new PSTStationConfiguration { dbPath = dir + @"\PSTStation.mdb" };
        Assert.True(new DBMgr(trace, PSTStationConfiguration.currentConfig.dbPath).CreateDB(trace));
    }

    /// <summary>
    /// The recursive delete removes the backups, the trace file and the database together. xUnit
    /// makes a new instance per test, so this runs after each test.
    /// </summary>
    public void Dispose() { Directory.Delete(dir, true); }

    /// <summary>Inbox (3 messages, one with an attachment) with Inbox/Sub (2), Archive with Archive/2023 (1) and Archive/Skip (1).</summary>
    PstStore MakeSource(string name, int inboxCount = 3)
    {
        PstStore store = PstStore.Create(IOPath.Combine(dir, name + ".pst"), "Mail " + name);
        PstFolder inbox = store.Root.CreateFolder("Inbox");
        for (int i = 0; i < inboxCount; i++) inbox.CreateMessage("inbox " + i);
        // The attachment always goes on the first Inbox message, so inboxCount must be at least 1.
        inbox.Messages[0].AddAttachment("a.txt", new byte[] { 1, 2, 3 });
        PstFolder sub = inbox.CreateFolder("Sub");
        sub.CreateMessage("sub 0"); sub.CreateMessage("sub 1");
        PstFolder archive = store.Root.CreateFolder("Archive");
        archive.CreateFolder("2023").CreateMessage("old");
        archive.CreateFolder("Skip").CreateMessage("skipped");
        // Save writes the tree to disk before the store's path is handed to Backup.
        store.Save();
        return store;
    }

    /// <summary>
    /// overwrite goes both to the Job and to Backup, while constructPath and workingDir go only to
    /// Backup. refreshEvent names a system event that the backup is given. started receives the
    /// PSTBackup before Backup blocks, which lets another thread stop it.
    /// </summary>
    LogPSTTreated Run(string source, bool overwrite, bool constructPath, string workingDir, string refreshEvent = null, Action<PSTBackup> started = null)
    {
        Log log = Log.CreateLogFromJob(trace, new Job(trace, "job", JobAction.Backup, workingDir, false, overwrite));
        // The row starts as NonScheduled and holds the source file's size. The tests later read
        // Result, SavePath and BackupFileSize for this PSTID to see what Backup wrote.
        LogPSTTreated treated = new LogPSTTreated(trace, log.LogID, source, JobAction.Backup, JobResult.NonScheduled, "", DateTime.MinValue, DateTime.MinValue, new FileInfo(source).Length, "", 0);
        Assert.True(log.AddLogPSTTreated(treated) && treated.AddLogPSTTreatedToDB());
        PSTBackup backup = new PSTBackup(trace, false, false, refreshEvent);
        started?.Invoke(backup);
        // Backup must return true here, so a test that uses Run can only observe a failure through
        // an exception.
        Assert.True(backup.Backup(new[] { source }, log.GetLogPSTTreatedFromLog(), overwrite, constructPath, workingDir));
        return treated;
    }

    // LogPSTFolderDetail reads rows back without their percentage: read it from the table
    int[] Percents(int pstID)
    {
        // Opens the database at DBMgr.DatabasePath and returns one percentage per folder row of
        // the PST, in query order.
        OleDbMgr.OleDBMgr db = new OleDbMgr.OleDBMgr(trace);
        Assert.True(db.Open(DBMgr.DatabasePath, trace) && db.ExecuteQuery("SELECT FolderPercentComp FROM LogPSTFolderDetail WHERE PSTID=" + pstID));
        var percents = new System.Collections.Generic.List<int>();
        while (db.Read()) percents.Add(db.GetInt32("FolderPercentComp"));
        db.Close(trace);
        return percents.ToArray();
    }

    static string[] Tree(PstFolder folder)
    {
        // Skips the first folder that Tree() yields. Each remaining folder becomes its path, a
        // colon and its message subjects, with attachments marked "+att". For example, the Inbox
        // from MakeSource ends in ":inbox 0+att,inbox 1,inbox 2".
        return folder.Tree().Skip(1).Select(f => FolderPath(f) + ":" + string.Join(",", f.Messages.Select(m => m.Subject + (m.Attachments.Count > 0 ? "+att" : "")))).ToArray();
    }

    /// <summary>
    /// Builds the path recursively through the parents. The parentless folder contributes an empty
    /// string, so every path begins with "/".
    /// </summary>
    static string FolderPath(PstFolder f) { return f.Parent == null ? "" : FolderPath(f.Parent) + "/" + f.DisplayName; }

    [Fact]
    public void WholePstBackupHoldsTheSameFoldersAndMessagesAndIsLogged()
    {
        PstStore source = MakeSource("whole");
        LogPSTTreated treated = Run(source.Path, true, false, work);

        // With constructPath false, the whole-store copy lands directly in work under the source's
        // file name.
        string backupPath = IOPath.Combine(work, "whole.pst");
        PstStore backup = PstStore.Open(backupPath);
        Assert.Equal(Tree(source.Root), Tree(backup.Root));
        LogPSTTreated row = LogPSTTreated.GetLogPSTTreatedFromID(trace, treated.PSTID);
        Assert.Equal(JobResult.OK, row.Result);
        Assert.Equal(backupPath, row.SavePath);
        Assert.Equal(new FileInfo(backupPath).Length, row.BackupFileSize);
        // A whole-store backup logs exactly one folder row, and that row carries the source root's
        // entry ID.
        LogPSTFolderDetail folder = LogPSTFolderDetail.GetLogPSTFolderDetailListFromID(trace, treated.PSTID).Single();
        Assert.Equal(JobResult.OK, folder.FolderResult);
        Assert.Equal(new[] { 100 }, Percents(treated.PSTID));
        Assert.Equal(source.Root.EntryIdHex, folder.FolderEID);
        // the temporary profile is gone
        Assert.DoesNotContain(MapiProfiles.GetProfileNames(), n => n.StartsWith("pststationbackup", StringComparison.OrdinalIgnoreCase));
    }

    [Fact]
    public void ASecondRunKeepsTheEarlierBackupUnlessOverwriteIsSet()
    {
        PstStore source = MakeSource("again");
        // With constructPath true, the copy goes under work plus the source's directory. The
        // leading '/' is trimmed so that Combine does not discard work.
        string backupDir = IOPath.Combine(work, IOPath.GetDirectoryName(source.Path).TrimStart('/'));
        Run(source.Path, false, true, work);
        Assert.Single(Directory.GetFiles(backupDir, "*.pst"));
        source.Root.FindFolder("Inbox").CreateMessage("new one");
        source.Save();
        // Without overwrite, the second run leaves again.pst untouched (3 Inbox messages) and
        // writes a second .pst beside it.
        Run(source.Path, false, true, work);
        Assert.Equal(2, Directory.GetFiles(backupDir, "*.pst").Length);
        Assert.Equal(3, PstStore.Open(IOPath.Combine(backupDir, "again.pst")).Root.FindFolder("Inbox").Messages.Count);
        // With overwrite, no third file appears and again.pst now holds 4 Inbox messages,
        // including "new one".
        Run(source.Path, true, true, work);
        Assert.Equal(2, Directory.GetFiles(backupDir, "*.pst").Length);
        Assert.Equal(4, PstStore.Open(IOPath.Combine(backupDir, "again.pst")).Root.FindFolder("Inbox").Messages.Count);
    }

    [Fact]
    public void FolderLevelBackupCopiesOnlyTheMarkedFoldersIntoTheirTarget()
    {
        PstStore source = MakeSource("marked");
        string target = IOPath.Combine(dir, "targets", "Backup.pst");
        PstFolder inbox = source.Root.FindFolder("Inbox"), archive = source.Root.FindFolder("Archive");
        // Inbox alone, without attachments, status written back; Archive with its subfolders but Skip
        foreach (PstFolder f in new[] { inbox, archive })
        {
            // Both folders are marked for backup with the same target file. Only Inbox excludes
            // attachments and asks for info to be written back, and only Archive includes its
            // subfolders.
            f.Set(PR_BACKUPMYFOLDER, 1);
            f.Set(PR_EXCLUDEATT, f == inbox ? 1 : 0);
            f.Set(PR_ADDINFO, f == inbox ? 1 : 0);
            f.Set(PR_INCLUDESUB, f == archive);
            f.Set(PR_PSTFILE, target);
        }
        archive.FindFolder("Skip").Set(PR_NOBACKUP, true);
        // The root lists the marked folders as the concatenation of their entry IDs.
        source.Root.Set(PR_FOLDERSEID, inbox.EntryId.Concat(archive.EntryId).ToArray());
        source.Save();

        LogPSTTreated treated = Run(source.Path, true, false, work);

        // The target holds Inbox without its attachment and without Sub, and Archive with 2023 but
        // not Skip. No whole-store copy is made in work.
        Assert.Equal(new[] { "/Mail marked:", "/Mail marked/Inbox:inbox 0,inbox 1,inbox 2", "/Mail marked/Archive:", "/Mail marked/Archive/2023:old" }, Tree(PstStore.Open(target).Root));
        Assert.False(File.Exists(IOPath.Combine(work, "marked.pst")));
        PstFolder reread = PstStore.Open(source.Path).FindFolder(inbox.EntryIdHex);
        // Only Inbox had add-info set, so only Inbox gets the item count and last date written
        // back. Archive has no count.
        Assert.Equal(3, reread.Get(PR_ITEMCOUNT));
        Assert.NotNull(reread.Get(PR_LASTDATE));
        Assert.Null(PstStore.Open(source.Path).FindFolder(archive.EntryIdHex).Get(PR_ITEMCOUNT));
        LogPSTFolderDetail[] folders = LogPSTFolderDetail.GetLogPSTFolderDetailListFromID(trace, treated.PSTID);
        // Ordering by the boolean puts Inbox (false) before Archive (true), so the check does not
        // depend on row order.
        Assert.Equal(new[] { inbox.EntryIdHex, archive.EntryIdHex }, folders.Select(f => f.FolderEID).OrderBy(e => e == archive.EntryIdHex).ToArray());
        Assert.All(folders, f => { Assert.Equal(JobResult.OK, f.FolderResult); Assert.Equal(target, f.FolderTargetPSTName); });
        Assert.Equal(new[] { 100, 100 }, Percents(treated.PSTID));
    }

    [Fact]
    public void ATargetFolderThatCannotBeCreatedFailsAndIsLogged()
    {
        PstStore source = MakeSource("nodir");
        string file = IOPath.Combine(dir, "afile");
        // A plain file sits where a folder is needed, so the directory file/sub cannot be created.
        File.WriteAllText(file, "");
        LogPSTTreated treated = null;
        // Setup is done inside the lambda rather than through Run, because Run asserts success.
        // treated is captured so that its row can be checked after the throw.
        Assert.Throws<CanNotCreateBackupDirectoryException>(() =>
        {
            Log log = Log.CreateLogFromJob(trace, new Job(trace, "job", JobAction.Backup, file, false, true));
            treated = new LogPSTTreated(trace, log.LogID, source.Path, JobAction.Backup, JobResult.NonScheduled, "", DateTime.MinValue, DateTime.MinValue, 0, "", 0);
            log.AddLogPSTTreated(treated); treated.AddLogPSTTreatedToDB();
            new PSTBackup(trace, false, false, null).Backup(new[] { source.Path }, log.GetLogPSTTreatedFromLog(), true, false, IOPath.Combine(file, "sub"));
        });
        // The row is still marked KO even though Backup threw.
        Assert.Equal(JobResult.KO, LogPSTTreated.GetLogPSTTreatedFromID(trace, treated.PSTID).Result);
    }

    [Fact]
    public void StopRunningJobDuringACopyEndsItWithHaltJobException()
    {
        // 400 Inbox messages give the copy enough work to still be running when it is stopped. The
        // final check expects fewer than 400 messages copied.
        PstStore source = MakeSource("stop", 400);
        string eventName = "BackupTestRefresh" + Guid.NewGuid().ToString("N");
        AutoResetEvent refreshed = new AutoResetEvent(false);
#pragma warning disable 618
        // The wait handle is replaced by a named event, so the backup, given eventName as
        // refreshEvent, signals this same event.
        refreshed.Handle = Kernel32.CreateEvent(0, false, false, eventName);
#pragma warning restore 618
        PSTBackup running = null;
        // Run executes on a pool thread. started stores the PSTBackup before Backup begins, so
        // running is set by the time the event fires.
        Task<LogPSTTreated> backup = Task.Run(() => Run(source.Path, true, false, work, eventName, b => running = b));
        // Waits up to 30 seconds for the first refresh signal, which shows the copy has begun.
        Assert.True(refreshed.WaitOne(30000));
        running.StopRunningJob(trace);
        // Task.Wait wraps the HaltJobException in an AggregateException.
        AggregateException e = Assert.Throws<AggregateException>(() => backup.Wait(30000));
        Assert.IsType<HaltJobException>(e.InnerException);
        Assert.True(PstStore.Open(IOPath.Combine(work, "stop.pst")).Root.FindFolder("Inbox").Messages.Count < 400);
    }

    [Fact]
    public void ToolBoxConvertsBigEndianBytesAndAnEmptyArrayToZero()
    {
        ToolBox box = new ToolBox(trace);
        // The bytes 0x02, 0x01 read big-endian as 2*256+1 = 513.
        Assert.Equal(513, box.ToInt32(new byte[] { 0x02, 0x01 }));
        Assert.Equal(0, box.ToInt32(new byte[0]));
        Assert.Equal(0L, box.ToInt64(new byte[0]));
        Assert.Equal(0UL, box.ToUInt64(new byte[0]));
    }
}
