// Stand-in for MAPI personal folder (PST) message stores and MAPI profiles.
// A "PST file" here is this stand-in's own simple binary format holding one store: a display
// name, folders with 24-byte entry IDs (4 flag bytes, the 16-byte store UID, a 4-byte node id),
// typed properties, messages with their properties and attachments. Profiles live in the
// registry where PSTStationCore's PSTList/MAPIProfileList read them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace MapiStore
{
    /// <summary>Property tags and types the stand-in knows.</summary>
    public static class Tags
    {
        /// <summary>
        /// Stores typed properties in a tag-sorted map on each object, and builds a store as a tree
        /// of folders holding messages and attachments, where every folder and message takes a node
        /// id from the store's counter and its 24-byte entry ID is the store UID plus that id.
        /// Create writes a new file, and Open reads one and caches the instance by full path,
        /// giving back the cached one only while the file's last write time still equals the time
        /// recorded at load or save. Save rewrites the whole tree, parents before children, into a
        /// temporary file and then moves it over the store file, so Load can always find a folder's
        /// parent already read. Find checks the store UID in bytes 4 to 19, ignores the flag bytes,
        /// and walks the tree for the node id. MapiProfiles keeps profiles under the current user's
        /// registry, appending each new service's 16-byte UID to the list value and writing that
        /// service's values under a key named by the UID in lower-case hex.
        /// </summary>
        public const uint PT_LONG = 0x3, PT_BOOLEAN = 0xB, PT_STRING8 = 0x1E, PT_BINARY = 0x102, PT_I8 = 0x14, PT_SYSTIME = 0x40, PT_ERROR = 0xA;
        public const uint PR_ENTRYID = 0x0FFF0102, PR_OBJECT_TYPE = 0x0FFE0003, PR_RECORD_KEY = 0x0FF90102, PR_STORE_ENTRYID = 0x0FFB0102;
        public const uint PR_DISPLAY_NAME = 0x3001001E, PR_PARENT_ENTRYID = 0x0E090102;
        public const uint PR_CONTENT_COUNT = 0x36020003, PR_SUBFOLDERS = 0x360A000B;
        public const uint PR_SUBJECT = 0x0037001E, PR_MESSAGE_SIZE = 0x0E080003, PR_HASATTACH = 0x0E1B000B, PR_MESSAGE_ATTACHMENTS = 0x0E13000D;
        public const uint PR_ATTACH_FILENAME = 0x3704001E, PR_ATTACH_DATA_BIN = 0x37010102;
        public const uint PR_MDB_PROVIDER = 0x34140102, PR_IPM_SUBTREE_ENTRYID = 0x35E00102, PR_PST_PATH = 0x6700001E;
        public const uint PR_SERVICE_NAME = 0x3D09001E, PR_SERVICE_UID = 0x3D0C0102, PR_DEFAULT_PROFILE = 0x3D04000B;
        public static uint Type(uint tag) { return tag & 0xFFFF; }
    }

    /// <summary>An object with typed properties: int (PT_LONG), bool, string, byte[], long (PT_I8/PT_SYSTIME).</summary>
    public class PstObject
    {
        public readonly SortedDictionary<uint, object> Props = new SortedDictionary<uint, object>();
        public object Get(uint tag) { object v; return Props.TryGetValue(tag, out v) ? v : null; }
        public void Set(uint tag, object value) { Props[tag] = value; }
        public bool Delete(uint tag) { return Props.Remove(tag); }
        public string DisplayName { get { return Get(Tags.PR_DISPLAY_NAME) as string; } set { Set(Tags.PR_DISPLAY_NAME, value); } }

        internal void CopyPropsTo(PstObject target)
        {
            foreach (KeyValuePair<uint, object> p in Props)
                target.Props[p.Key] = p.Value is byte[] ? ((byte[])p.Value).Clone() : p.Value;
        }

        internal void WriteProps(BinaryWriter w)
        {
            w.Write(Props.Count);
            foreach (KeyValuePair<uint, object> p in Props)
            {
                w.Write(p.Key);
                switch (Tags.Type(p.Key))
                {
                    case Tags.PT_LONG: w.Write((int)p.Value); break;
                    case Tags.PT_BOOLEAN: w.Write((bool)p.Value); break;
                    case Tags.PT_STRING8: w.Write((string)p.Value); break;
                    case Tags.PT_I8: case Tags.PT_SYSTIME: w.Write((long)p.Value); break;
                    default: byte[] b = (byte[])p.Value; w.Write(b.Length); w.Write(b); break;
                }
            }
        }

        internal void ReadProps(BinaryReader r)
        {
            for (int n = r.ReadInt32(); n > 0; n--)
            {
                uint tag = r.ReadUInt32();
                switch (Tags.Type(tag))
                {
                    case Tags.PT_LONG: Props[tag] = r.ReadInt32(); break;
                    case Tags.PT_BOOLEAN: Props[tag] = r.ReadBoolean(); break;
                    case Tags.PT_STRING8: Props[tag] = r.ReadString(); break;
                    case Tags.PT_I8: case Tags.PT_SYSTIME: Props[tag] = r.ReadInt64(); break;
                    default: Props[tag] = r.ReadBytes(r.ReadInt32()); break;
                }
            }
        }

        internal int Size()
        {
            int size = 0;
            foreach (object v in Props.Values)
                size += 8 + (v is string ? ((string)v).Length : v is byte[] ? ((byte[])v).Length : 8);
            return size;
        }
    }

    public class PstMessage : PstObject
    {
        public PstStore Store { get; internal set; }
        public PstFolder Folder { get; internal set; }
        public uint Nid { get; internal set; }
        public readonly List<PstObject> Attachments = new List<PstObject>();
        public byte[] EntryId { get { return Store.MakeEntryId(Nid); } }
        public string Subject { get { return Get(Tags.PR_SUBJECT) as string; } set { Set(Tags.PR_SUBJECT, value); } }

        public PstObject AddAttachment(string fileName, byte[] data)
        {
            PstObject a = new PstObject();
            a.Set(Tags.PR_ATTACH_FILENAME, fileName);
            a.Set(Tags.PR_ATTACH_DATA_BIN, data);
            Attachments.Add(a);
            return a;
        }

        /// <summary>PR_MESSAGE_SIZE: the bytes its properties and attachments take.</summary>
        public int Size()
        {
            int size = base.Size();
            foreach (PstObject a in Attachments) size += a.Size();
            return size;
        }
    }

    public class PstFolder : PstObject
    {
        public PstStore Store { get; internal set; }
        public PstFolder Parent { get; internal set; }
        public uint Nid { get; internal set; }
        public readonly List<PstFolder> Folders = new List<PstFolder>();
        public readonly List<PstMessage> Messages = new List<PstMessage>();
        public byte[] EntryId { get { return Store.MakeEntryId(Nid); } }
        /// <summary>The entry ID as the add-in writes it: 48 upper-case hex characters.</summary>
        public string EntryIdHex { get { return PstStore.ToHex(EntryId); } }

        public PstFolder CreateFolder(string name)
        {
            PstFolder f = new PstFolder { Store = Store, Parent = this, Nid = Store.NewNid() };
            f.DisplayName = name;
            Folders.Add(f);
            return f;
        }

        public PstFolder FindFolder(string name)
        {
            foreach (PstFolder f in Folders)
                if (string.Equals(f.DisplayName, name, StringComparison.OrdinalIgnoreCase)) return f;
            return null;
        }

        public PstMessage CreateMessage(string subject)
        {
            PstMessage m = new PstMessage { Store = Store, Folder = this, Nid = Store.NewNid() };
            if (subject != null) m.Subject = subject;
            Messages.Add(m);
            return m;
        }

        internal void AddMessage(PstMessage m)
        {
            m.Store = Store; m.Folder = this; m.Nid = Store.NewNid();
            Messages.Add(m);
        }

        /// <summary>This folder and all below it, parents first.</summary>
        public IEnumerable<PstFolder> Tree()
        {
            yield return this;
            foreach (PstFolder f in Folders)
                foreach (PstFolder g in f.Tree()) yield return g;
        }
    }

    /// <summary>One store file. Open returns the instance shared in this process while the file is unchanged on disk.</summary>
    public class PstStore : PstObject
    {
        const string Magic = "MAPISTUB-PST1";
        static readonly Dictionary<string, PstStore> opened = new Dictionary<string, PstStore>();
        /// <summary>PR_MDB_PROVIDER of the personal folders provider ("MSPST MS") in this stand-in.</summary>
        public static readonly byte[] PstProviderUid = Encoding.ASCII.GetBytes("MapiStubMSPSTMS0");
        public static readonly object Sync = new object();

        public string Path { get; private set; }
        public byte[] Uid { get; private set; }
        public PstFolder Root { get; private set; }
        uint nextNid;
        DateTime stamp;

        /// <summary>The store entry ID: 4 flag bytes, the provider UID, the store UID (36 bytes).</summary>
        public byte[] StoreEntryId
        {
            get { byte[] e = new byte[36]; Buffer.BlockCopy(PstProviderUid, 0, e, 4, 16); Buffer.BlockCopy(Uid, 0, e, 20, 16); return e; }
        }

        internal uint NewNid() { return nextNid++; }

        internal byte[] MakeEntryId(uint nid)
        {
            byte[] e = new byte[24];
            Buffer.BlockCopy(Uid, 0, e, 4, 16);
            BitConverter.GetBytes(nid).CopyTo(e, 20);
            return e;
        }

        /// <summary>Creates (or replaces) a store file with an empty root folder named as the store.</summary>
        public static PstStore Create(string path, string displayName)
        {
            lock (Sync)
            {
                PstStore s = new PstStore { Path = System.IO.Path.GetFullPath(path), Uid = Guid.NewGuid().ToByteArray(), nextNid = 1 };
                s.DisplayName = displayName;
                s.Root = new PstFolder { Store = s, Nid = s.NewNid() };
                s.Root.DisplayName = displayName;
                s.Save();
                opened[s.Path] = s;
                return s;
            }
        }

        /// <summary>Opens a store file; null when it is missing or not a store file.</summary>
        public static PstStore Open(string path)
        {
            lock (Sync)
            {
                string full = System.IO.Path.GetFullPath(path);
                if (!File.Exists(full)) return null;
                PstStore s;
                if (opened.TryGetValue(full, out s) && s.stamp == File.GetLastWriteTimeUtc(full)) return s;
                try { s = Load(full); }
                catch (Exception) { return null; }
                opened[full] = s;
                return s;
            }
        }

        static PstStore Load(string full)
        {
            using (BinaryReader r = new BinaryReader(File.OpenRead(full), Encoding.UTF8))
            {
                if (r.ReadString() != Magic) throw new InvalidDataException(full);
                PstStore s = new PstStore { Path = full, Uid = r.ReadBytes(16), nextNid = r.ReadUInt32() };
                s.ReadProps(r);
                Dictionary<uint, PstFolder> byNid = new Dictionary<uint, PstFolder>();
                for (int n = r.ReadInt32(); n > 0; n--)
                {
                    PstFolder f = new PstFolder { Store = s, Nid = r.ReadUInt32() };
                    uint parent = r.ReadUInt32();
                    f.ReadProps(r);
                    if (parent == 0) s.Root = f;
                    else { f.Parent = byNid[parent]; f.Parent.Folders.Add(f); }
                    byNid[f.Nid] = f;
                    for (int m = r.ReadInt32(); m > 0; m--)
                    {
                        PstMessage msg = new PstMessage { Store = s, Folder = f, Nid = r.ReadUInt32() };
                        msg.ReadProps(r);
                        for (int a = r.ReadInt32(); a > 0; a--) { PstObject att = new PstObject(); att.ReadProps(r); msg.Attachments.Add(att); }
                        f.Messages.Add(msg);
                    }
                }
                s.stamp = File.GetLastWriteTimeUtc(full);
                return s;
            }
        }

        /// <summary>Writes the whole store back to its file.</summary>
        public void Save()
        {
            lock (Sync)
            {
                string tmp = Path + ".tmp";
                using (BinaryWriter w = new BinaryWriter(File.Create(tmp), Encoding.UTF8))
                {
                    w.Write(Magic); w.Write(Uid); w.Write(nextNid);
                    WriteProps(w);
                    List<PstFolder> all = new List<PstFolder>(Root.Tree());
                    w.Write(all.Count);
                    foreach (PstFolder f in all)
                    {
                        w.Write(f.Nid); w.Write(f.Parent == null ? 0u : f.Parent.Nid);
                        f.WriteProps(w);
                        w.Write(f.Messages.Count);
                        foreach (PstMessage m in f.Messages)
                        {
                            w.Write(m.Nid); m.WriteProps(w);
                            w.Write(m.Attachments.Count);
                            foreach (PstObject a in m.Attachments) a.WriteProps(w);
                        }
                    }
                }
                if (File.Exists(Path)) File.Delete(Path);
                File.Move(tmp, Path);
                stamp = File.GetLastWriteTimeUtc(Path);
            }
        }

        /// <summary>Every folder of the store, the root first.</summary>
        public IEnumerable<PstFolder> Folders { get { return Root.Tree(); } }

        /// <summary>The folder or message with this 24-byte entry ID (binary or hex), or null.</summary>
        public object Find(byte[] entryId)
        {
            if (entryId == null || entryId.Length != 24) return null;
            for (int i = 0; i < 16; i++) if (entryId[4 + i] != Uid[i]) return null;
            uint nid = BitConverter.ToUInt32(entryId, 20);
            foreach (PstFolder f in Folders)
            {
                if (f.Nid == nid) return f;
                foreach (PstMessage m in f.Messages) if (m.Nid == nid) return m;
            }
            return null;
        }

        public PstFolder FindFolder(string entryIdHex) { return Find(FromHex(entryIdHex)) as PstFolder; }

        public static string ToHex(byte[] b)
        {
            StringBuilder sb = new StringBuilder(b.Length * 2);
            foreach (byte x in b) sb.Append(x.ToString("X2"));
            return sb.ToString();
        }

        public static byte[] FromHex(string hex)
        {
            if (hex == null || hex.Length % 2 != 0) return null;
            byte[] b = new byte[hex.Length / 2];
            for (int i = 0; i < b.Length; i++)
                if (!byte.TryParse(hex.Substring(2 * i, 2), System.Globalization.NumberStyles.HexNumber, null, out b[i])) return null;
            return b;
        }
    }

    /// <summary>
    /// MAPI profiles in the registry (Mono's registry gives key names back in lower case), as PSTStationCore reads them: HKCU\...\Windows Messaging
    /// Subsystem\Profiles\&lt;name&gt;\9207f3e0a3b11019908b08002b2a56c2 value 01023d00 lists the
    /// 16-byte service UIDs; each service key &lt;uid hex&gt; holds 001e3d09 (service name) and
    /// 001e6700 (PST path). The Profiles key's DefaultProfile value names the default profile.
    /// </summary>
    public static class MapiProfiles
    {
        public const string ProfilesKey = @"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles";
        const string ServicesKey = "9207f3e0a3b11019908b08002b2a56c2", ServiceList = "01023d00";
        public const string PstService = "MSPST MS";

        public static string ValueName(uint tag) { return (tag & 0xFFFF).ToString("x4") + (tag >> 16).ToString("x4"); }

        public static string[] GetProfileNames()
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(ProfilesKey))
                return k == null ? new string[0] : k.GetSubKeyNames();
        }

        public static bool Exists(string name)
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(ProfilesKey + "\\" + name)) return k != null;
        }

        public static string DefaultProfile
        {
            get { using (RegistryKey k = Registry.CurrentUser.OpenSubKey(ProfilesKey)) return k == null ? null : k.GetValue("DefaultProfile") as string; }
            set { using (RegistryKey k = Registry.CurrentUser.CreateSubKey(ProfilesKey)) k.SetValue("DefaultProfile", value); }
        }

        /// <summary>Creates an empty profile; false when it exists already.</summary>
        public static bool CreateEmpty(string name)
        {
            if (Exists(name)) return false;
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(ProfilesKey + "\\" + name + "\\" + ServicesKey))
                k.SetValue(ServiceList, new byte[0], RegistryValueKind.Binary);
            return true;
        }

        /// <summary>Creates (or replaces) a profile holding these PST files, marked default when asked.</summary>
        public static void CreateProfile(string name, bool makeDefault, params string[] pstPaths)
        {
            Delete(name);
            CreateEmpty(name);
            foreach (string path in pstPaths)
                SetServiceValue(name, AddService(name, PstService), Tags.PR_PST_PATH, System.IO.Path.GetFullPath(path));
            if (makeDefault) DefaultProfile = name;
        }

        public static bool Delete(string name)
        {
            if (!Exists(name)) return false;
            Registry.CurrentUser.DeleteSubKeyTree(ProfilesKey + "\\" + name);
            if (string.Equals(DefaultProfile, name, StringComparison.OrdinalIgnoreCase))
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(ProfilesKey, true)) k.DeleteValue("DefaultProfile", false);
            return true;
        }

        /// <summary>Adds a message service to the profile's list and returns its new 16-byte UID.</summary>
        public static byte[] AddService(string profile, string serviceName)
        {
            byte[] uid = Guid.NewGuid().ToByteArray();
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(ProfilesKey + "\\" + profile + "\\" + ServicesKey))
            {
                byte[] list = (k.GetValue(ServiceList) as byte[]) ?? new byte[0];
                byte[] grown = new byte[list.Length + 16];
                list.CopyTo(grown, 0); uid.CopyTo(grown, list.Length);
                k.SetValue(ServiceList, grown, RegistryValueKind.Binary);
            }
            SetServiceValue(profile, uid, Tags.PR_SERVICE_NAME, serviceName);
            return uid;
        }

        public static void SetServiceValue(string profile, byte[] serviceUid, uint tag, string value)
        {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(ProfilesKey + "\\" + profile + "\\" + PstStore.ToHex(serviceUid).ToLowerInvariant()))
                k.SetValue(ValueName(tag), value);
        }

        /// <summary>The profile's services in order: UID, service name, PST path (null when none).</summary>
        public static List<KeyValuePair<byte[], string[]>> GetServices(string profile)
        {
            List<KeyValuePair<byte[], string[]>> services = new List<KeyValuePair<byte[], string[]>>();
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(ProfilesKey + "\\" + profile + "\\" + ServicesKey))
            {
                byte[] list = k == null ? null : k.GetValue(ServiceList) as byte[];
                for (int i = 0; list != null && i + 16 <= list.Length; i += 16)
                {
                    byte[] uid = new byte[16];
                    Buffer.BlockCopy(list, i, uid, 0, 16);
                    using (RegistryKey s = Registry.CurrentUser.OpenSubKey(ProfilesKey + "\\" + profile + "\\" + PstStore.ToHex(uid).ToLowerInvariant()))
                        if (s != null)
                            services.Add(new KeyValuePair<byte[], string[]>(uid, new[] { s.GetValue(ValueName(Tags.PR_SERVICE_NAME)) as string, s.GetValue(ValueName(Tags.PR_PST_PATH)) as string }));
                }
            }
            return services;
        }

        /// <summary>The PST files of the profile's personal folders services.</summary>
        public static List<string> GetPstPaths(string profile)
        {
            List<string> paths = new List<string>();
            foreach (KeyValuePair<byte[], string[]> s in GetServices(profile))
                if (s.Value[0] == PstService && s.Value[1] != null) paths.Add(s.Value[1]);
            return paths;
        }
    }
}
