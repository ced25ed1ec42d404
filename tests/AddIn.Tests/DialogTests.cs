/*
 * Drives the add-in's dialogs the way a user would, with each scenario a static method run by
 * AddInHost.Run in its own data folder. A Driver registers a handler per form name that fills that
 * dialog's controls and clicks its buttons when it opens. Execute runs one of the add-in's menu
 * entries on a folder selected in the Outlook explorer. Once it returns, the test checks what was
 * saved by reopening the store file, or by reading the job and its sources, the configuration or
 * the report. Later and the polling timers cover whatever has to wait for a dialog's message loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MapiStore;
using Microsoft.Office.Core;
using PSTStationCore;
using WeltaLio;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

// Each start of the add-in makes its profile the default one (a setting of the whole machine), so
// the tests of this assembly run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The add-in's dialogs opened from its menu in the Outlook stand-in and worked through their own
/// controls and handlers: BMFOptions (O2), the report (O3), FrmConfig (O4), FrmFolderView (O5).
/// </summary>
public class DialogTests
{
    /// <summary>
    /// Property tags read back straight from a.pst, with the same numbers ModuleTests uses.
    /// </summary>
    const uint PR_BACKUPMYFOLDER = 0x70020003, PR_EXCLUDEATT = 0x70030003, PR_INCLUDESUB = 0x7008000B, PR_PSTFILE = 0x700C001E, PR_FOLDERSEID = 0x700B0102;

    static void Run(CrossAppDomainDelegate test)
    {
        string dir = AddInHost.NewDir(), oldDefault = MapiProfiles.DefaultProfile;
        // Clean also restores the default profile read before the run, since each start of the
        // add-in replaces it.
        try { AddInHost.Run(dir, test); }
        finally { AddInHost.Clean(dir, oldDefault); }
    }

    /// <summary>Runs the action half a second later, if the dialog's message loop still runs.</summary>
    static void Later(Action action)
    {
        // The timer is disposed before the action runs, so the action runs only once, even if it
        // opens another dialog.
        Timer timer = new Timer { Interval = 500 };
        timer.Tick += delegate { timer.Dispose(); action(); };
        timer.Start();
    }

    /// <summary>
    /// Searches the form's whole control tree; a missing name throws on the [0] index instead of
    /// returning null.
    /// </summary>
    static T C<T>(Form form, string name) where T : Control { return (T)form.Controls.Find(name, true)[0]; }

    /// <summary>A user's click on a check box: it toggles and raises Click.</summary>
    static void Click(Control control)
    {
        // CheckBox has no PerformClick, so its protected OnClick is called through reflection;
        // with AutoCheck on, that flips Checked, which is why callers test Checked before
        // clicking.
        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
    }

    static CommandBarButton Menu(AddInHost host, int index)
    {
        CommandBarPopup menu = (CommandBarPopup)host.Outlook.ActiveExplorer().CommandBars["Menu Bar"].FindControl(MsoControlType.msoControlPopup, null, "MNU_Edit_BackupMyFolderTool", null, null);
        // index counts from 1, in the order the add-in added its entries; the cast fails if that
        // entry is not a button.
        return (CommandBarButton)menu.Controls.Cast<CommandBarControl>().ElementAt(index - 1);
    }

    /// <summary>Runs a menu entry (1 Backup, 2 Stat, 3 Conf, 4 List) with the folder selected.</summary>
    static void Execute(AddInHost host, int index, string folder)
    {
        // SelectFolder makes the folder the explorer's CurrentFolder before the entry runs; with
        // null, the selection stays as it was.
        if (folder != null)
            host.Outlook.ActiveExplorer().SelectFolder(Folder(host, folder));
        Menu(host, index).Execute();
    }

    /// <summary>
    /// Opens a.pst from disk on every call, so reads see the file's current contents, not an
    /// earlier copy.
    /// </summary>
    static PstStore Store(AddInHost host) { return PstStore.Open(Path.Combine(host.Dir, "a.pst")); }

    static PstFolder Find(PstStore store, string name)
    {
        // Walks the whole store; the first folder with that display name wins, and null means
        // none, which Folder and Prop turn into a NullReferenceException.
        foreach (PstFolder folder in store.Root.Tree())
            if (folder.DisplayName == name)
                return folder;
        return null;
    }

    static Outlook.MAPIFolder Folder(AddInHost host, string name)
    {
        return host.Outlook.GetNamespace("MAPI").GetFolderFromID(Find(Store(host), name).EntryIdHex, null);
    }

    /// <summary>
    /// A null folder reads the root; the asserts expect null for a tag that is not set.
    /// </summary>
    static object Prop(AddInHost host, string folder, uint tag) { return (folder == null ? Store(host).Root : Find(Store(host), folder)).Get(tag); }

    /// <summary>Store a.pst (Inbox/Projects/2024) in the profile, the add-in started and set to folder-level backup.</summary>
    static void FolderLevel(AddInHost host)
    {
        string a = host.NewPst("a");
        PstStore store = PstStore.Open(a);
        // NewPst's store already holds Projects, since Find must return it here, so only 2024 is
        // added under it.
        Find(store, "Projects").CreateFolder("2024");
        store.Save();
        host.SetProfile(a);
        host.Start(false);
        // Folder-level mode is set only in memory here, which lasts for this start; MarkTwo also
        // calls SaveConfig because its later runs start afresh.
        PSTStationConfiguration.currentConfig.bFullPstBackup = false;
        BackupMyFolder.Connect.ClearPstDB(host.Trace);
    }

    /// <summary>BMFOptions on the folder: back it up into target (subfolders included, attachments excluded).</summary>
    static void Mark(AddInHost host, string folder, string target)
    {
        using (Driver driver = new Driver())
        {
            driver.On["BMFOptions"] = f =>
            {
                C<RadioButton>(f, "rdoBackup").PerformClick();
                C<TextBox>(f, "txtPstFile").Text = target;
                // Each box is clicked only while unchecked, because Click toggles it, so both end
                // up checked whatever the dialog showed.
                if (!C<CheckBox>(f, "chkIncludeSubfolders").Checked) Click(C<CheckBox>(f, "chkIncludeSubfolders"));
                if (!C<CheckBox>(f, "chkExcludeAttach").Checked) Click(C<CheckBox>(f, "chkExcludeAttach"));
                C<Button>(f, "cmdOK").PerformClick();
            };
            // The Driver stays registered until Execute returns, so its handler covers the dialog
            // this entry opens.
            Execute(host, 1, folder);
        }
    }

    [Fact]
    public void BackupOptionsMarkInheritAndClearFolders()
    {
        Run(MarkInheritAndClear);
    }

    static void MarkInheritAndClear()
    {
        AddInHost.Within(host =>
        {
            FolderLevel(host);
            string inboxPst = Path.Combine(host.Dir, "inbox.pst");

            // a wrong target keeps the dialog open and writes nothing
            bool stayedOpen = false;
            using (Driver driver = new Driver())
            {
                driver.On["BMFOptions"] = f =>
                {
                    C<RadioButton>(f, "rdoBackup").PerformClick();
                    // A .txt file in a folder that does not exist, which OK refuses.
                    C<TextBox>(f, "txtPstFile").Text = Path.Combine(host.Dir, "none", "x.txt");
                    C<Button>(f, "cmdOK").PerformClick();
                    // Visibility is checked half a second later on the dialog's own message loop,
                    // and Cancel then closes the dialog so Execute can return.
                    Later(() => { stayedOpen = f.Visible; C<Button>(f, "cmdCancel").PerformClick(); });
                };
                Execute(host, 1, "Inbox");
            }
            Assert.True(stayedOpen);
            Assert.Null(Prop(host, "Inbox", PR_BACKUPMYFOLDER));

            Mark(host, "Inbox", inboxPst);
            Assert.Equal(1, Prop(host, "Inbox", PR_BACKUPMYFOLDER));
            Assert.Equal(1, Prop(host, "Inbox", PR_EXCLUDEATT));
            Assert.Equal(true, Prop(host, "Inbox", PR_INCLUDESUB));
            Assert.Equal(inboxPst, Prop(host, "Inbox", PR_PSTFILE));
            // 24 bytes is one entry ID (48 hex characters), so exactly one folder is listed on the
            // root.
            Assert.Equal(24, ((byte[])Prop(host, null, PR_FOLDERSEID)).Length);
            // The marked folder's store becomes the job's only source, in lower case.
            Assert.Equal(new[] { Path.Combine(host.Dir, "a.pst").ToLowerInvariant() }, AddInHost.Sources(host.Trace));

            // 2024 inherits from Inbox through Projects; given settings of its own, it still finds
            // that parent, and inheriting again shows the parent's settings
            bool inherited = false, parentFound = false, parentFoundOnLoad = false;
            string shownPst = null, size = null;
            using (Driver driver = new Driver())
            {
                driver.On["BMFOptions"] = f =>
                {
                    // Inheriting shows as the box checked with the backup choice disabled.
                    inherited = C<CheckBox>(f, "chkAlowBackupPST").Checked && !C<RadioButton>(f, "rdoBackup").Enabled;
                    Click(C<CheckBox>(f, "chkAlowBackupPST"));
                    // After unchecking, the box stays enabled only if a marked parent was found.
                    parentFound = C<CheckBox>(f, "chkAlowBackupPST").Enabled;
                    C<RadioButton>(f, "rdoBackup").PerformClick();
                    C<TextBox>(f, "txtPstFile").Text = Path.Combine(host.Dir, "2024.pst");
                    C<Button>(f, "cmdOK").PerformClick();
                };
                Execute(host, 1, "2024");
            }
            Assert.True(inherited);
            Assert.True(parentFound);
            Assert.Equal(1, Prop(host, "2024", PR_BACKUPMYFOLDER));
            // 48 bytes: 2024's own entry now sits next to Inbox's.
            Assert.Equal(48, ((byte[])Prop(host, null, PR_FOLDERSEID)).Length);
            using (Driver driver = new Driver())
            {
                driver.On["BMFOptions"] = f =>
                {
                    parentFoundOnLoad = C<CheckBox>(f, "chkAlowBackupPST").Enabled;
                    Click(C<CheckBox>(f, "chkAlowBackupPST"));
                    shownPst = C<TextBox>(f, "txtPstFile").Text;
                    size = C<Label>(f, "lblBackupFileSize").Text;
                    C<Button>(f, "cmdOK").PerformClick();
                };
                Execute(host, 1, "2024");
                Assert.Contains(driver.Said, s => s.Contains("managed as its parent"));
            }
            Assert.True(parentFoundOnLoad);
            // TrimEnd drops zero characters the text box can hold after the path.
            Assert.Equal(inboxPst, shownPst.TrimEnd('\0'));
            // inbox.pst was never created, so its size shows as Unknown.
            Assert.Equal("Unknown", size);
            // Inheriting again removed 2024's own settings from the file.
            Assert.Null(Prop(host, "2024", PR_BACKUPMYFOLDER));

            // "do not back up" on the only marked folder clears it, its list entry and the job's sources
            using (Driver driver = new Driver())
            {
                driver.On["BMFOptions"] = f =>
                {
                    C<RadioButton>(f, "rdoNotBackup").PerformClick();
                    C<Button>(f, "cmdOK").PerformClick();
                };
                Execute(host, 1, "Inbox");
            }
            Assert.Null(Prop(host, "Inbox", PR_BACKUPMYFOLDER));
            // With no marked folder left, a.pst is no longer a source of the job.
            Assert.Empty(AddInHost.Sources(host.Trace));
            host.Stop();
        });
    }

    [Fact]
    public void ApplyToSubfoldersRemovesTheirOwnSettings()
    {
        Run(ApplyToSubfolders);
    }

    static void ApplyToSubfolders()
    {
        AddInHost.Within(host =>
        {
            FolderLevel(host);
            // Projects lies under Inbox, so Inbox now has a marked subfolder with settings of its
            // own.
            Mark(host, "Inbox", Path.Combine(host.Dir, "inbox.pst"));
            Mark(host, "Projects", Path.Combine(host.Dir, "projects.pst"));
            using (Driver driver = new Driver())
            {
                driver.On["BMFOptions"] = f =>
                {
                    // Checked on Inbox, chkResetBackupPST drops Projects' own settings and its
                    // list entry, which leaves 24 bytes, one entry ID, on the root.
                    Click(C<CheckBox>(f, "chkResetBackupPST"));
                    C<Button>(f, "cmdOK").PerformClick();
                };
                Execute(host, 1, "Inbox");
            }
            Assert.Equal(1, Prop(host, "Inbox", PR_BACKUPMYFOLDER));
            Assert.Null(Prop(host, "Projects", PR_BACKUPMYFOLDER));
            Assert.Equal(24, ((byte[])Prop(host, null, PR_FOLDERSEID)).Length);
            host.Stop();
        });
    }

    /// <summary>
    /// A store whose path has capitals, with two folders marked, leaves the profile and comes back:
    /// it is one source of the job, also after one more folder is marked. A job that holds its path
    /// twice (in two cases) still loads, and drops a PST left out of the profile.
    /// </summary>
    [Fact]
    public void AStoreBackInTheProfileIsOneSourceOfTheJob()
    {
        // The folder name has capitals so that a.pst's path has them; the four runs share the
        // folder, and each sees what the one before left.
        string dir = Path.Combine(Path.GetTempPath(), "AddIn-" + Guid.NewGuid().ToString("N")), oldDefault = MapiProfiles.DefaultProfile;
        Directory.CreateDirectory(dir);
        try
        {
            AddInHost.Run(dir, MarkTwo);
            AddInHost.Run(dir, WithoutA);
            AddInHost.Run(dir, BackInTheProfile);
            AddInHost.Run(dir, TwiceInTheJob);
        }
        finally { AddInHost.Clean(dir, oldDefault); }
    }

    static string A(AddInHost host) { return Path.Combine(host.Dir, "a.pst"); }

    static void MarkTwo()
    {
        AddInHost.Within(host =>
        {
            string a = host.NewPst("a"), b = host.NewPst("b");
            PstStore store = PstStore.Open(a);
            foreach (string name in new[] { "Notes", "Later" })
                store.Root.CreateFolder(name);
            store.Save();
            host.SetProfile(a, b);
            host.Start(false);
            PSTStationConfiguration.currentConfig.bFullPstBackup = false;
            // Saved to disk because the later runs load the configuration afresh.
            PSTStationConfiguration.SaveConfig(host.Trace);
            BackupMyFolder.Connect.ClearPstDB(host.Trace);
            foreach (string name in new[] { "Inbox", "Notes" })
                Mark(host, name, Path.Combine(host.Dir, name + ".pst"));
            // Two marked folders of a.pst still give one source, and b.pst, with none marked,
            // gives none.
            Assert.Equal(new[] { a.ToLowerInvariant() }, AddInHost.Sources(host.Trace));
            host.Stop();
        });
    }

    static void WithoutA()
    {
        AddInHost.Within(host =>
        {
            host.SetProfile(Path.Combine(host.Dir, "b.pst"));
            host.Start(false);
            // With a.pst out of the profile the job has no source, even though its folders stay
            // marked in the file.
            Assert.Empty(AddInHost.Sources(host.Trace));
            host.Stop();
        });
    }

    static void BackInTheProfile()
    {
        AddInHost.Within(host =>
        {
            host.SetProfile(A(host), Path.Combine(host.Dir, "b.pst"));
            host.Start(false);
            // Back in the profile, a.pst is a source again, and only once.
            Assert.Equal(new[] { A(host).ToLowerInvariant() }, AddInHost.Sources(host.Trace));

            Mark(host, "Later", Path.Combine(host.Dir, "later.pst"));
            Assert.Equal(new[] { A(host).ToLowerInvariant() }, AddInHost.Sources(host.Trace));

            // what an earlier version left: the path in its own case too, and a PST since removed
            Job job = Job.GetJobFromID(host.Trace, 1, true);
            // Adds the path in its own case next to the lower-case one already there, plus a file
            // that never existed, and saves both with UpdateToDB for TwiceInTheJob.
            job.AddPSTSource(new JobPSTSource(host.Trace, SourceType.File, A(host), "Outlook"));
            job.AddPSTSource(new JobPSTSource(host.Trace, SourceType.File, Path.Combine(host.Dir, "gone.pst"), "Outlook"));
            Assert.True(BackupMyFolder.Connect.UpdateToDB(host.Trace, job));
            host.Stop();
        });
    }

    static void TwiceInTheJob()
    {
        AddInHost.Within(host =>
        {
            host.SetProfile(A(host), Path.Combine(host.Dir, "b.pst"));
            host.Start(false);
            // Loading drops gone.pst, which is not in the profile, and keeps a.pst.
            Assert.DoesNotContain(Path.Combine(host.Dir, "gone.pst").ToLowerInvariant(), AddInHost.Sources(host.Trace));
            Assert.Contains(A(host).ToLowerInvariant(), AddInHost.Sources(host.Trace));
            host.Stop();
        });
    }

    /// <summary>A finished job run as the service logs it: one PST, its folders (name, result, not backed up).</summary>
    static void AddLog(AddInHost host, DateTime start, JobResult result, params object[] folders)
    {
        // folders comes in threes (name, result, not-backed-up flag), as in "Inbox", JobResult.OK,
        // true, and each name is looked up in a.pst.
        FensaVik t = host.Trace;
        Log log = Log.CreateLogFromJob(t, Job.GetJobFromID(t, 1, true));
        log.SetStartRunDate(start);
        string pst = Path.Combine(host.Dir, "a.pst");
        LogPSTTreated treated = new LogPSTTreated(t, log.LogID, pst, JobAction.Backup, result, "", start, start.AddMinutes(1), 1000, Path.Combine(host.Dir, "b.pst"), 500);
        log.AddLogPSTTreated(treated);
        Assert.True(treated.AddLogPSTTreatedToDB());
        for (int i = 0; i < folders.Length; i += 3)
        {
            PstFolder folder = Find(Store(host), (string)folders[i]);
            JobResult folderResult = (JobResult)folders[i + 1];
            // The size of 4096 bytes appears as 4 KB in Stat's report, and only a failed folder
            // gets the disk full text.
            new LogPSTFolderDetail(t, 0, folder.EntryIdHex, treated.PSTID, Path.Combine(host.Dir, "b.pst"), 100, (bool)folders[i + 2], true, false,
                (int)folderResult, folder.DisplayName, 4096, folderResult == JobResult.KO ? "disk full" : "").AddLogPSTFolderDetailToDB(treated.PSTID);
        }
        if (result == JobResult.OK) log.SetJobResultOK(); else log.SetJobResultKO();
        log.SetStopRunDate(start.AddMinutes(1));
    }

    [Fact]
    public void StatReportsTheLastBackupsFromTheLogs()
    {
        Run(Stat);
    }

    static void Stat()
    {
        AddInHost.Within(host =>
        {
            FolderLevel(host);
            // Two runs a day apart; the second fails on Projects while Inbox is flagged as not
            // backed up.
            DateTime first = new DateTime(2024, 3, 1, 10, 15, 0), second = new DateTime(2024, 3, 2, 11, 45, 0);
            AddLog(host, first, JobResult.OK, "Projects", JobResult.OK, false);
            AddLog(host, second, JobResult.KO, "Projects", JobResult.KO, false, "Inbox", JobResult.OK, true);
            // The report is deleted first so that only a file written by this entry can pass.
            string report = Path.Combine(Path.GetTempPath(), "ExportLast10.Generated.htm");
            File.Delete(report);
            using (Driver driver = new Driver())
                Execute(host, 2, null);
            string html = File.ReadAllText(report);
            // The later run is listed before the earlier one.
            Assert.True(html.IndexOf(second.ToShortDateString() + " " + second.ToShortTimeString()) < html.IndexOf(first.ToShortDateString() + " " + first.ToShortTimeString()));
            // Splitting on a.pst's heading gives one more piece than there are headings: 2, one
            // per log.
            Assert.Equal(2, html.Split(new[] { "<p><b>PST:</b> " + Path.Combine(host.Dir, "a.pst") }, StringSplitOptions.None).Length - 1);
            Assert.Contains("<td>Projects</td><td>" + Path.Combine(host.Dir, "b.pst") + "</td><td>4 KB</td><td>True</td><td><font color=\"#FF0000\">Failed</font><br>disk full</td>", html);
            Assert.Contains("<td>Projects</td><td>" + Path.Combine(host.Dir, "b.pst") + "</td><td>4 KB</td><td>True</td><td><font color=\"#008800\">OK</font></td>", html);
            // The not-backed-up Inbox gets one cell spanning the file, size and flag columns that
            // Projects' rows fill.
            Assert.Contains("<td>Inbox</td><td colspan=\"3\">Not backed up</td>", html);
            Assert.DoesNotContain("[", html);
            host.Stop();
        });
    }

    [Fact]
    public void ConfigSavesEachModeAndRefusesAMissingFolder()
    {
        Run(Config);
    }

    static void Config()
    {
        AddInHost.Within(host =>
        {
            host.SetProfile(host.NewPst("a"));
            host.Start(false);
            string work = Path.Combine(host.Dir, "work");
            Directory.CreateDirectory(work);
            bool refused = false, readOnly = false;

            // an empty folder keeps the dialog open; folder-level, daily at 21:30
            using (Driver driver = new Driver())
            {
                driver.On["FrmConfig"] = f =>
                {
                    // An empty working folder must be refused; Later then checks that the dialog
                    // is still visible.
                    C<TextBox>(f, "txtBackupWorkingPath").Text = "";
                    C<Button>(f, "settingsSave_btn").PerformClick();
                    Later(() =>
                    {
                        refused = f.Visible;
                        C<TextBox>(f, "txtBackupWorkingPath").Text = work;
                        C<RadioButton>(f, "radFolderlevelBackup").PerformClick();
                        C<RadioButton>(f, "radScheduleBackup").PerformClick();
                        // The picker's 21:30 shows up in the job's ScheduleString after its
                        // leading fields.
                        C<DateTimePicker>(f, "dtHourStartAt").Value = DateTime.Today.AddHours(21).AddMinutes(30);
                        C<Button>(f, "settingsSave_btn").PerformClick();
                    });
                };
                Execute(host, 3, null);
                // The message shown after saving folder-level mode is captured in driver.Said.
                Assert.Contains(driver.Said, s => s.Contains("right clic on folder"));
            }
            Assert.True(refused);
            PSTStationConfiguration.LoadConfig(host.Trace);
            Assert.False(PSTStationConfiguration.currentConfig.bFullPstBackup);
            Assert.Equal(work, PSTStationConfiguration.currentConfig.backupWorkingPath);
            Job job = Job.GetJobFromID(host.Trace, 1, true);
            Assert.StartsWith("2-1-21:30-", job.Schedule.ScheduleString);
            Assert.Equal(work, job.WorkingDir);
            // Folder-level mode with nothing marked leaves the job without sources.
            Assert.Empty(AddInHost.Sources(host.Trace));

            // with a folder marked, full-PST asks first; unscheduled
            Mark(host, "Inbox", Path.Combine(work, "inbox.pst"));
            using (Driver driver = new Driver())
            {
                driver.On["BMFOptions"] = f =>
                {
                    // cmdGlobalSettings opens FrmConfig from BMFOptions; with a folder marked, its
                    // groupBox1 comes up disabled, and both dialogs are cancelled.
                    C<Button>(f, "cmdGlobalSettings").PerformClick();
                    C<Button>(f, "cmdCancel").PerformClick();
                };
                driver.On["FrmConfig"] = f =>
                {
                    readOnly = !C<GroupBox>(f, "groupBox1").Enabled;
                    C<Button>(f, "settingsCancel_btn").PerformClick();
                };
                Execute(host, 1, "Inbox");
            }
            Assert.True(readOnly);
            using (Driver driver = new Driver())
            {
                driver.On["FrmConfig"] = f =>
                {
                    C<RadioButton>(f, "radFullPstBackup").PerformClick();
                    C<RadioButton>(f, "radDoNotSchedule").PerformClick();
                    C<Button>(f, "settingsSave_btn").PerformClick();
                };
                Execute(host, 3, null);
                // Switching to full-PST backup while a folder is marked brings up the warning that
                // these settings will be lost.
                Assert.Contains(driver.Said, s => s.Contains("will be lost"));
            }
            PSTStationConfiguration.LoadConfig(host.Trace);
            Assert.True(PSTStationConfiguration.currentConfig.bFullPstBackup);
            job = Job.GetJobFromID(host.Trace, 1, true);
            Assert.Equal(JobStatus.NonScheduled, job.Status);
            // The switch cleared Inbox's own settings and made the whole of a.pst the source.
            Assert.Null(Prop(host, "Inbox", PR_BACKUPMYFOLDER));
            Assert.Equal(new[] { Path.Combine(host.Dir, "a.pst").ToLowerInvariant() }, AddInHost.Sources(host.Trace));
            host.Stop();
        });
    }

    [Fact]
    public void FolderViewShowsTheStatesOfTheLastLog()
    {
        Run(FolderView);
    }

    static void FolderView()
    {
        AddInHost.Within(host =>
        {
            FolderLevel(host);
            Mark(host, "Inbox", Path.Combine(host.Dir, "inbox.pst"));
            Mark(host, "Projects", Path.Combine(host.Dir, "projects.pst"));
            AddLog(host, DateTime.Now.AddHours(-1), JobResult.KO, "Inbox", JobResult.OK, false, "Projects", JobResult.KO, false);
            List<Dictionary<string, System.Drawing.Color>> colors = new List<Dictionary<string, System.Drawing.Color>>();
            List<int> roots = new List<int>();
            // Run 0 reads the view as first drawn; run 1 also adds a newer log and asks for a
            // refresh before reading it.
            for (int run = 0; run < 2; run++)
            {
                bool askRefresh = run == 1;
                using (Driver driver = new Driver())
                {
                    driver.On["FrmFolderView"] = f =>
                    {
                        TreeView tree = C<TreeView>(f, "trFolderView");
                        Timer wait = new Timer { Interval = 200 };
                        System.Threading.Thread refresh = null;
                        int ticks = 0;
                        wait.Tick += delegate
                        {
                            // Waits while the view says it is updating or the refresh call is
                            // still running, giving up after 100 ticks of 200 ms, about 20
                            // seconds.
                            if ((C<Label>(f, "txt_Updating_FolderView").Visible || (refresh != null && refresh.IsAlive)) && ++ticks < 100)
                                return;
                            if (askRefresh && refresh == null)
                            {
                                // a later run backs Projects up, and the service asks the open view to refresh (O7)
                                AddLog(host, DateTime.Now, JobResult.OK, "Inbox", JobResult.OK, false, "Projects", JobResult.OK, false);
                                // The remoting call runs on its own thread so this tick handler
                                // returns and the dialog's message loop keeps running while the
                                // view refreshes.
                                refresh = new System.Threading.Thread(() => ((InterCommunicationPSTStation)Activator.GetObject(typeof(InterCommunicationPSTStation),
                                    "tcp://localhost:" + host.Port + "/BackupMyFolder")).InterCommRefreshEvent());
                                refresh.Start();
                                return;
                            }
                            wait.Dispose();
                            colors.Add(new Dictionary<string, System.Drawing.Color>());
                            roots.Add(tree.Nodes.Count);
                            // Colors are keyed by node text, so a later node with the same text
                            // overwrites an earlier one.
                            foreach (TreeNode node in Nodes(tree.Nodes))
                                colors[colors.Count - 1][node.Text] = node.ForeColor;
                            f.Close();
                        };
                        wait.Start();
                    };
                    Execute(host, 4, null);
                }
            }
            // One root both times, since only a.pst is in the profile.
            Assert.Equal(new[] { 1, 1 }, roots);
            Assert.Equal(System.Drawing.Color.DarkGreen, colors[0]["Inbox"]);
            // Projects failed in the older log and shows red while Inbox shows dark green; after
            // the refresh with the newer log, Projects is dark green too.
            Assert.Equal(System.Drawing.Color.Red, colors[0]["Projects"]);
            Assert.Equal(System.Drawing.Color.DarkGreen, colors[1]["Projects"]);
            host.Stop();
        });
    }

    [Fact]
    public void FolderViewShowsTwoStoresOfTheSameName()
    {
        Run(SameNames);
    }

    static void SameNames()
    {
        AddInHost.Within(host =>
        {
            string a = host.NewPst("a"), b = Path.Combine(host.Dir, "b.pst");
            // b.pst's store is also named a, and gets an Inbox of its own.
            PstStore other = PstStore.Create(b, "a");
            other.Root.CreateFolder("Inbox");
            other.Save();
            host.SetProfile(a, b);
            host.Start(false);
            PSTStationConfiguration.currentConfig.bFullPstBackup = false;
            BackupMyFolder.Connect.ClearPstDB(host.Trace);
            // Mark looks folders up in a.pst only, so b's Inbox is selected below through its own
            // entry ID.
            Mark(host, "Inbox", Path.Combine(host.Dir, "inbox.pst"));
            using (Driver driver = new Driver())
            {
                driver.On["BMFOptions"] = f =>
                {
                    C<RadioButton>(f, "rdoBackup").PerformClick();
                    C<TextBox>(f, "txtPstFile").Text = Path.Combine(host.Dir, "inbox-b.pst");
                    C<Button>(f, "cmdOK").PerformClick();
                };
                host.Outlook.ActiveExplorer().SelectFolder(host.Outlook.GetNamespace("MAPI").GetFolderFromID(Find(PstStore.Open(b), "Inbox").EntryIdHex, null));
                Menu(host, 1).Execute();
            }
            int roots = -1;
            using (Driver driver = new Driver())
            {
                driver.On["FrmFolderView"] = f =>
                {
                    Timer wait = new Timer { Interval = 200 };
                    int ticks = 0;
                    wait.Tick += delegate
                    {
                        if (C<Label>(f, "txt_Updating_FolderView").Visible && ++ticks < 100)
                            return;
                        wait.Dispose();
                        roots = C<TreeView>(f, "trFolderView").Nodes.Count;
                        f.Close();
                    };
                    wait.Start();
                };
                Execute(host, 4, null);
            }
            // Both stores show up as roots despite their shared name.
            Assert.Equal(2, roots);
            host.Stop();
        });
    }

    /// <summary>
    /// Yields every node depth-first, each one before its children.
    /// </summary>
    static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes)
    {
        foreach (TreeNode node in nodes)
        {
            yield return node;
            foreach (TreeNode child in Nodes(node.Nodes))
                yield return child;
        }
    }
}
