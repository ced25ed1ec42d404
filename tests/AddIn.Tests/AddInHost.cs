using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using BackupMyFolder;
using Extensibility;
using MapiStore;
using PSTStationCore;
using WeltaLio;

/// <summary>
/// Outlook's part for one test: settings, database and traces in a temporary folder, a MAPI
/// profile of PST files made for the test (the default profile while the test runs), and the
/// add-in loaded on the Outlook stand-in, its dialogs answered as they open. As in Outlook, each
/// start of the add-in runs in a process of its own: here an application domain (Run), since the
/// add-in's remoting service can be published once per domain.
/// </summary>
sealed class AddInHost : IDisposable
{
    public readonly string Dir;
    public readonly FensaVik Trace;
    public readonly int Port;
    private readonly string profile;

    public Microsoft.Office.Interop.Outlook.Application Outlook;
    public Connect AddIn;
    /// <summary>What each dialog said (a message's text, or the form's type name).</summary>
    public readonly List<string> Dialogs = new List<string>();

    /// <summary>Runs one start of Outlook in a fresh application domain over the folder's data.</summary>
    public static void Run(string dir, CrossAppDomainDelegate start)
    {
        AppDomainSetup setup = new AppDomainSetup();
        setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
        setup.ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
        AppDomain domain = AppDomain.CreateDomain("Outlook", null, setup);
        try
        {
            domain.SetData("dir", dir);
            domain.DoCallBack(start);
            string failure = (string)domain.GetData("failure");
            if (failure != null)
                throw new Exception(failure);
        }
        finally
        {
            AppDomain.Unload(domain);
        }
    }

    /// <summary>The data of the start running in this domain; a failure is handed back to Run.</summary>
    public static void Within(Action<AddInHost> start)
    {
        try
        {
            using (AddInHost host = new AddInHost((string)AppDomain.CurrentDomain.GetData("dir")))
                start(host);
        }
        catch (Exception e)
        {
            AppDomain.CurrentDomain.SetData("failure", e.ToString());
        }
    }

    public static string NewDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "addin-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>Removes the folder's data and its profile, and gives the default profile back.</summary>
    public static void Clean(string dir, string oldDefault)
    {
        MapiProfiles.Delete(ProfileOf(dir));
        if (oldDefault != null)
            MapiProfiles.DefaultProfile = oldDefault;
        try { Directory.Delete(dir, true); }
        catch (IOException) { }
    }

    private static string ProfileOf(string dir) { return "AddInTests-" + Path.GetFileName(dir); }

    private AddInHost(string dir)
    {
        Dir = dir;
        profile = ProfileOf(dir);
        bool first = !File.Exists(Path.Combine(dir, "Settings.xml"));
        typeof(PSTStationConfiguration).GetField("_ConfigPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Dir);
        PSTStationConfiguration.currentConfig = null;
        PSTStationConfiguration.LoadConfig(null);
        Trace = FensaVik.InitTraces(Path.Combine(Dir, "tests.txt"), "AddInTests", TRACELVL.ERROR, true);
        if (!first)
        {
            Port = PSTStationConfiguration.currentConfig.pststationRemotePort;
            return;
        }
        // first start over this folder: its own settings, remoting port and database
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        Port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        PSTStationConfiguration.currentConfig.pststationRemotePort = Port;
        PSTStationConfiguration.currentConfig.pststationServiceRemotePort = -1;
        PSTStationConfiguration.SaveConfig(null);
        PSTStationConfiguration.LoadConfig(null);
        Directory.CreateDirectory(Path.GetDirectoryName(PSTStationConfiguration.currentConfig.dbPath.Replace('\\', '/')));
        new DBMgr(Trace, PSTStationConfiguration.currentConfig.dbPath).CreateDB(Trace);
    }

    public string NewPst(string name)
    {
        string path = Path.Combine(Dir, name + ".pst");
        PstStore store = PstStore.Create(path, name);
        store.Root.CreateFolder("Inbox").CreateFolder("Projects");
        store.Save();
        return path;
    }

    public void SetProfile(params string[] pstPaths)
    {
        MapiProfiles.CreateProfile(profile, true, pstPaths);
    }

    /// <summary>Loads the add-in as Outlook does at its start; dialogs get Yes (or No) and OK, other forms are closed.</summary>
    public void Start(bool answerYes)
    {
        using (Driver driver = new Driver { Yes = answerYes, CloseOthers = true })
        {
            Outlook = new Microsoft.Office.Interop.Outlook.Application();
            AddIn = new Connect();
            Array custom = new object[0];
            AddIn.OnConnection(Outlook, ext_ConnectMode.ext_cm_Startup, AddIn, ref custom);
            AddIn.OnStartupComplete(ref custom);
            Dialogs.AddRange(driver.Said);
        }
    }

    public void Stop()
    {
        Array custom = new object[0];
        AddIn.OnBeginShutdown(ref custom);
        AddIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
    }

    public static string[] Sources(FensaVik trace)
    {
        List<string> paths = new List<string>();
        foreach (JobPSTSource source in Job.GetJobFromID(trace, 1, true).GetSourceFromJob())
            paths.Add(Path.GetFullPath(source.SourceValue).ToLowerInvariant());
        paths.Sort();
        return paths.ToArray();
    }

    public void Dispose()
    {
        Trace.CloseTraces();
    }
}

/// <summary>Answers the dialogs that open while an action runs: a form named in On gets its
/// action, BackupMessage questions get Yes (or No), messages get OK, any other form is closed when
/// CloseOthers is set; what they said (or the form's type name) is kept.</summary>
sealed class Driver : IDisposable
{
    readonly Timer timer = new Timer { Interval = 100 };
    readonly HashSet<Form> seen = new HashSet<Form>(), shown = new HashSet<Form>();
    public readonly Dictionary<string, Action<Form>> On = new Dictionary<string, Action<Form>>();
    public readonly List<string> Said = new List<string>();
    public bool Yes = true, CloseOthers;

    public Driver() { timer.Tick += Tick; timer.Start(); }

    void Tick(object sender, EventArgs e)
    {
        List<Form> open = new List<Form>();
        foreach (Form form in Application.OpenForms)
            open.Add(form);
        foreach (Form form in open)
        {
            // a form is answered on the tick after the one that first sees it, once its Load is over
            if (!form.Visible || seen.Contains(form) || shown.Add(form))
                continue;
            string name = form.GetType().Name;
            Action<Form> act;
            if (name == "BackupMessage")
            {
                string text = form.Controls.Find("label2", true)[0].Text;
                if (text.Contains("Please wait"))
                    continue;
                seen.Add(form);
                Said.Add(text);
                string button = form.Controls.Find("ok_panel", true)[0].Visible ? "ok_bttn" : Yes ? "yesBttn" : "noBttn";
                form.BeginInvoke(new MethodInvoker(((Button)form.Controls.Find(button, true)[0]).PerformClick));
            }
            else if (On.TryGetValue(name, out act))
            {
                seen.Add(form);
                form.BeginInvoke(new MethodInvoker(() => act(form)));
            }
            else if (name == "MessageBoxForm")
            {
                seen.Add(form);
                Said.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                form.BeginInvoke(new MethodInvoker(form.Close));
            }
            else if (CloseOthers)
            {
                seen.Add(form);
                Said.Add(name);
                form.BeginInvoke(new MethodInvoker(form.Close));
            }
        }
    }

    public void Dispose() { timer.Dispose(); }
}
