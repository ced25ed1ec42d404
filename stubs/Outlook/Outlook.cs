// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), the members the add-in
// calls, over the same store files and MAPI profiles as stubs/Mapi32 (MapiStore.PstStore and
// MapiProfiles): the Application logs on to the default MAPI profile, as AOMMAPI does, so a folder
// the add-in marks here is the folder the service backs up. EntryID and StoreID are the hex entry
// IDs that the AOMMAPI calls use. A store's top folder has the NameSpace as its Parent.
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using MapiStore;

    public class Application
    {
        private readonly NameSpace session;
        private Explorer explorer;

        /// <summary>The running Outlook, whose session CDO shares (null when none).</summary>
        internal static Application Current;

        /// <summary>Starts Outlook on the default MAPI profile.</summary>
        public Application()
        {
            string profile = MapiProfiles.DefaultProfile;
            if (profile == null || !MapiProfiles.Exists(profile))
                throw new COMException("No default MAPI profile: create one first.");
            session = new NameSpace(profile);
            Current = this;
        }

        /// <summary>The object model version this stand-in offers (command bars, CDO 1.21).</summary>
        public string Version { get { return "11.0.0.0"; } }

        public NameSpace GetNamespace(string Type)
        {
            if (!string.Equals(Type, "MAPI", StringComparison.OrdinalIgnoreCase))
                throw new COMException("Unknown namespace type: " + Type);
            return session;
        }

        /// <summary>The main window, created with its command bars on first use.</summary>
        public Explorer ActiveExplorer()
        {
            if (explorer == null)
                explorer = new Explorer(session);
            return explorer;
        }
    }

    public class NameSpace
    {
        internal NameSpace(string profile) { Profile = profile; }

        /// <summary>The MAPI profile this session is logged on to.</summary>
        internal string Profile { get; private set; }

        /// <summary>The top folder of each store of the profile whose file opens, in profile order.</summary>
        internal List<MAPIFolder> Stores()
        {
            List<MAPIFolder> tops = new List<MAPIFolder>();
            foreach (string path in MapiProfiles.GetPstPaths(Profile))
            {
                PstStore store = PstStore.Open(path);
                if (store != null)
                    tops.Add(new MAPIFolder(this, store.Path, store.Root.EntryIdHex));
            }
            return tops;
        }

        /// <summary>The folder with this entry ID, in the given store or (EntryIDStore null) in any store of the profile.</summary>
        public MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore)
        {
            string storeId = EntryIDStore as string;
            foreach (MAPIFolder top in Stores())
            {
                if (!string.IsNullOrEmpty(storeId) && !string.Equals(top.StoreID, storeId, StringComparison.OrdinalIgnoreCase))
                    continue;
                PstStore store = PstStore.Open(top.StorePath);
                PstFolder folder = store == null || EntryIDFolder == null ? null : store.FindFolder(EntryIDFolder.ToUpperInvariant());
                if (folder != null)
                    return new MAPIFolder(this, store.Path, folder.EntryIdHex);
            }
            throw new COMException("The operation failed. An object could not be found.");
        }
    }

    public class MAPIFolder
    {
        internal MAPIFolder(NameSpace session, string storePath, string entryId)
        {
            Session = session;
            StorePath = storePath;
            EntryID = entryId;
        }

        internal NameSpace Session { get; private set; }

        internal string StorePath { get; private set; }

        public string EntryID { get; private set; }

        /// <summary>The folder as it stands in its store file now (the file may have changed since).</summary>
        internal PstFolder Folder
        {
            get
            {
                PstStore store = PstStore.Open(StorePath);
                PstFolder folder = store == null ? null : store.FindFolder(EntryID);
                if (folder == null)
                    throw new COMException("The folder no longer exists.");
                return folder;
            }
        }

        public string Name { get { return Folder.DisplayName ?? ""; } }

        public string StoreID { get { return PstStore.ToHex(Folder.Store.StoreEntryId); } }

        /// <summary>The parent folder; the NameSpace for a store's top folder.</summary>
        public object Parent
        {
            get
            {
                PstFolder parent = Folder.Parent;
                if (parent == null)
                    return Session;
                return new MAPIFolder(Session, StorePath, parent.EntryIdHex);
            }
        }

        public Folders Folders { get { return new Folders(this); } }

        public override string ToString() { return Name; }
    }

    public class Folders : IEnumerable
    {
        private readonly MAPIFolder parent;

        internal Folders(MAPIFolder parent) { this.parent = parent; }

        public IEnumerator GetEnumerator()
        {
            List<MAPIFolder> children = new List<MAPIFolder>();
            foreach (PstFolder child in parent.Folder.Folders)
                children.Add(new MAPIFolder(parent.Session, parent.StorePath, child.EntryIdHex));
            return children.GetEnumerator();
        }
    }
}
