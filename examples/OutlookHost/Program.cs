// Does Outlook's part for the BackupMyFolder add-in, and no more: makes the MAPI profile "Outlook" of
// the PST files given on the command line (a missing file is created, as Outlook does, with its
// default folders, named after the file), starts the Outlook stand-in on it, loads the add-in (OnConnection,
// OnStartupComplete), runs the explorer window until it is closed, then unloads the add-in
// (OnBeginShutdown, OnDisconnection).
using System;
using System.IO;
using Extensibility;
using MapiStore;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: OutlookHost.exe file.pst [file.pst ...]");
            return 1;
        }
        for (int i = 0; i < args.Length; i++)
        {
            if (File.Exists(args[i]))
                continue;
            PstStore store = PstStore.Create(args[i], Path.GetFileNameWithoutExtension(args[i]));
            string[] folders = i == 0 ? new[] { "Inbox", "Outbox", "Sent Items", "Deleted Items", "Calendar", "Contacts" } : new[] { "Deleted Items" };
            foreach (string name in folders)
                store.Root.CreateFolder(name);
            store.Save();
        }
        MapiProfiles.CreateProfile("Outlook", true, args);

        Microsoft.Office.Interop.Outlook.Application outlook = new Microsoft.Office.Interop.Outlook.Application();
        IDTExtensibility2 addIn = new BackupMyFolder.Connect();
        Array custom = new object[0];
        addIn.OnConnection(outlook, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
        addIn.OnStartupComplete(ref custom);
        outlook.ActiveExplorer().Display();
        addIn.OnBeginShutdown(ref custom);
        addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
        return 0;
    }
}
