/*
 * Drives the add-in's Connect class inside AddInHost, with each scenario a static method run by
 * AddInHost.Run in a data folder that WithData creates and then cleans up together with the
 * earlier default profile. Scenarios that share one folder run one after another, so a later start
 * sees the job and settings an earlier one left behind. They check the job made on first start and
 * how its PST sources follow the profile, the menu the add-in adds and removes, running a job
 * through its remoting port, and that the port closes when the add-in is unloaded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using MapiStore;
using Microsoft.Office.Core;
using PSTStationCore;
using Xunit;

public class ConnectTests
{
    /// <summary>
    /// Full paths, lower-cased and sorted, in the form the asserts compare against
    /// AddInHost.Sources.
    /// </summary>
    static string[] Lower(params string[] paths)
    {
        string[] lower = Array.ConvertAll(paths, p => Path.GetFullPath(p).ToLowerInvariant());
        Array.Sort(lower);
        return lower;
    }

    static void WithData(Action<string> test)
    {
        // The default profile is read before the test because each start of the add-in replaces
        // it; Clean restores it along with the folder.
        string dir = AddInHost.NewDir(), oldDefault = MapiProfiles.DefaultProfile;
        try { test(dir); }
        finally { AddInHost.Clean(dir, oldDefault); }
    }

    [Fact]
    public void FirstStartCreatesJob1AndTheNextStartFollowsTheProfile()
    {
        WithData(dir =>
        {
            // Both starts use the same folder, so the second one sees job 1 and the sources the
            // first saved.
            AddInHost.Run(dir, FirstStart);
            AddInHost.Run(dir, NextStart);
        });
    }

    static void FirstStart()
    {
        AddInHost.Within(host =>
        {
            string a = host.NewPst("a"), b = host.NewPst("b");
            // c exists but stays out of the profile, so it is no source of job 1 until NextStart
            // brings it in.
            host.NewPst("c");
            host.SetProfile(a, b);

            host.Start(false);
            Assert.Contains(host.Dialogs, d => d.Contains("There are no backup configured"));
            Job job = Job.GetJobFromID(host.Trace, 1, true);
            Assert.Equal("BackupMyFolder", job.Name);
            Assert.Equal(ScheduleType.EveryDay, job.Schedule.Type);
            Assert.Equal(Lower(a, b), AddInHost.Sources(host.Trace));

            CommandBars bars = host.Outlook.ActiveExplorer().CommandBars;
            // The add-in's popup is found by its tag in the explorer's Menu Bar.
            CommandBarPopup menu = (CommandBarPopup)bars["Menu Bar"].FindControl(MsoControlType.msoControlPopup, null, "MNU_Edit_BackupMyFolderTool", null, null);
            List<string> captions = new List<string>();
            foreach (CommandBarControl control in menu.Controls)
                captions.Add(control.Caption);
            Assert.Equal(new[] { "Backup", "Stat", "Conf", "List", "Help" }, captions);
            host.Stop();
            // After Stop the popup is gone from the bar.
            Assert.Null(bars["Menu Bar"].FindControl(null, null, "MNU_Edit_BackupMyFolderTool", null, null));
        });
    }

    /// <summary>b left the profile and c joined it: c is offered (Yes) and b's source is dropped.</summary>
    static void NextStart()
    {
        AddInHost.Within(host =>
        {
            string a = Path.Combine(host.Dir, "a.pst"), c = Path.Combine(host.Dir, "c.pst");
            host.SetProfile(a, c);
            host.Start(true);
            Assert.Contains("WelcomeScreen", host.Dialogs);
            Assert.Contains(host.Dialogs, d => d.Contains("have been added in your profile"));
            Assert.Equal(Lower(a, c), AddInHost.Sources(host.Trace));
            host.Stop();
        });
    }

    [Fact]
    public void TheServiceRunsAJobThroughTheAddInUntilItCloses()
    {
        WithData(dir => AddInHost.Run(dir, RunJobThroughRemoting));
    }

    static void RunJobThroughRemoting()
    {
        AddInHost.Within(host =>
        {
            host.SetProfile(host.NewPst("a"));
            // A shell script is written under the service's file name next to the add-in's
            // assembly; it writes its arguments into marker, so the test sees how the add-in
            // launched it.
            string service = Path.Combine(Path.GetDirectoryName(typeof(BackupMyFolder.Connect).Assembly.Location), "BackupMyFolderService.exe");
            string marker = Path.Combine(host.Dir, "started.txt");
            File.WriteAllText(service, "#!/bin/sh\necho \"$@\" > " + marker + "\n");
            try
            {
                host.Start(false);
                InterCommunicationPSTStation addIn = (InterCommunicationPSTStation)Activator.GetObject(typeof(InterCommunicationPSTStation), "tcp://localhost:" + host.Port + "/BackupMyFolder");
                // a service file that cannot run: the caller is told
                Assert.ThrowsAny<Exception>(() => addIn.InterCommRunJobFromID(7));
                // Once the script is executable, the same call starts it.
                Process.Start("chmod", "+x " + service).WaitForExit();
                addIn.InterCommRunJobFromID(7);
                // Waits up to 100 times 100 ms, about ten seconds, for the script to write
                // something.
                for (int i = 0; i < 100 && (!File.Exists(marker) || File.ReadAllText(marker).Length == 0); i++)
                    Thread.Sleep(100);
                Assert.Equal("-job 7", File.ReadAllText(marker).Trim());

                host.Stop();
                // After Stop the remoting call fails, since the add-in no longer serves it.
                Assert.ThrowsAny<Exception>(() => addIn.InterCommRemotingValidated());
            }
            finally
            {
                // The script is removed even when an assert fails, because it sits beside the
                // assembly where later tests would find it.
                File.Delete(service);
            }
        });
    }

    [Fact]
    public void UnloadingTheAddInClosesItsRemotingPort()
    {
        WithData(dir => AddInHost.Run(dir, UnloadByTheUser));
    }

    /// <summary>The user unloads the add-in while Outlook runs: OnDisconnection without OnBeginShutdown.</summary>
    static void UnloadByTheUser()
    {
        AddInHost.Within(host =>
        {
            host.SetProfile(host.NewPst("a"));
            host.Start(false);
            // OnDisconnection takes its custom array by ref, so an empty one has to be passed
            // through a variable.
            Array custom = new object[0];
            host.AddIn.OnDisconnection(Extensibility.ext_DisconnectMode.ext_dm_UserClosed, ref custom);
            // A refused connection on the add-in's port shows that its remoting channel closed,
            // even without OnBeginShutdown.
            Assert.Throws<System.Net.Sockets.SocketException>(() => new System.Net.Sockets.TcpClient().Connect(System.Net.IPAddress.Loopback, host.Port));
        });
    }

    [Fact]
    public void UnloadingAfterAWakeUpOverRemotingClosesTheRemotingPort()
    {
        WithData(dir => AddInHost.Run(dir, UnloadAfterAWakeUp));
    }

    /// <summary>A wake-up of the service over remoting left a client channel named "tcp" before the add-in opened its own.</summary>
    static void UnloadAfterAWakeUp()
    {
        AddInHost.Within(host =>
        {
            // Registered before Start, so a client channel with the default name tcp already
            // exists when the add-in opens its own.
            ChannelServices.RegisterChannel(new TcpClientChannel(), false);
            host.SetProfile(host.NewPst("a"));
            host.Start(false);
            host.Stop();
            Assert.Throws<System.Net.Sockets.SocketException>(() => new System.Net.Sockets.TcpClient().Connect(System.Net.IPAddress.Loopback, host.Port));
        });
    }
}
