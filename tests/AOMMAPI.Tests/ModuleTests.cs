/*
 * Exercises Module's pointer-based API: each test passes zero-terminated ANSI strings and
 * zero-filled result buffers built by A, sizes them from the matching length or size call, and
 * reads the answers back with S. The constructor builds two store files in a random temp folder,
 * the first holding Inbox and Sent, and registers a fresh profile that names both. Dispose removes
 * the profile and the folder, so every test starts from that same state. Stores are named by the
 * hex form of their store entry ID and folders by their hex entry ID. Settings written through
 * Module are checked against the store file itself through PstStore.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using MapiStore;
using Xunit;

/// <summary>001's Module over store files in a temp folder and a default profile the test makes.</summary>
public unsafe class ModuleTests : IDisposable
{
    const uint PR_BACKUPMYFOLDER = 0x70020003, PR_PSTPLUGIN = 0x70010003, PR_FOLDERSEID = 0x700B0102, PR_LASTDATE = 0x7005001E;
    readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    /// <summary>
    /// A GUID in the profile name keeps each test's profile apart from any other profile on the
    /// machine, and Dispose deletes it under that name.
    /// </summary>
    readonly string profile = "AOMMAPITest-" + Guid.NewGuid().ToString("N");
    readonly PstStore first, second;
    readonly PstFolder inbox, sent;

    public ModuleTests()
    {
        Directory.CreateDirectory(dir);
        first = PstStore.Create(Path.Combine(dir, "first.pst"), "First");
        inbox = first.Root.CreateFolder("Inbox");
        sent = first.Root.CreateFolder("Sent");
        first.Save();
        second = PstStore.Create(Path.Combine(dir, "second.pst"), "Second");
        // The true argument goes in with both store paths; ProfilesAndTheDefaultOneAreListed
        // expects this profile back as the default one.
        MapiProfiles.CreateProfile(profile, true, first.Path, second.Path);
    }

    public void Dispose()
    {
        MapiProfiles.Delete(profile);
        Directory.Delete(dir, true);
    }

    // ANSI buffer of a string, or an empty buffer of `size` bytes
    static sbyte[] A(string s, int size = 0)
    {
        // A null string gives size + 1 zero bytes, room for size characters and the terminator; a
        // string gives its ASCII bytes plus a trailing zero, so "ab" becomes 3 bytes.
        byte[] b = s == null ? new byte[size + 1] : Encoding.ASCII.GetBytes(s + "\0");
        return b.Select(x => (sbyte)x).ToArray();
    }

    /// <summary>
    /// Reads up to the first zero byte, so a buffer the callee filled only partly still yields just
    /// its text.
    /// </summary>
    static string S(sbyte[] b) { fixed (sbyte* p = b) return new string(p); }

    static string StoreId(PstStore s) { return PstStore.ToHex(s.StoreEntryId); }

    [Fact]
    public void StoresTableListsEachPstWithItsRootFolderPathAndType()
    {
        // The store table is read inside an explicit session, which is closed again before the
        // entries are checked.
        Module.GetMAPISession();
        int length = Module.GetLengthEntryPropertiesID();
        sbyte[] table = A(null, length);
        fixed (sbyte* p = table) Assert.True(Module.GetMsgStoresTable(p));
        Module.CloseMAPISession();
        string[] entries = S(table).Split(';');
        // The length Module announced must be exactly the length of the string it then writes,
        // which leaves only the terminator in the spare byte.
        Assert.Equal(length, S(table).Length);
        // Three pieces from two stores means the table holds two semicolons.
        Assert.Equal(3, entries.Length);
        foreach (PstStore store in new[] { first, second })
        {
            // Each entry ends with its store's hex entry ID and begins with the 48 hex characters
            // of its root folder's entry ID.
            string entry = entries.Single(e => e.EndsWith(StoreId(store)));
            Assert.Equal(store.Root.EntryIdHex, entry.Substring(0, 48));
            fixed (sbyte* id = A(StoreId(store)))
            {
                int pathLength = Module.GetLengthPSTpath(id);
                sbyte[] path = A(null, pathLength);
                fixed (sbyte* p = path) Assert.True(Module.GetPSTpath(id, p));
                Assert.Equal(store.Path, S(path));
                Assert.True(Module.IsMSPST(id));
            }
        }
        // an entry ID no store of the profile has is refused
        string unknown = StoreId(first).Substring(0, 40) + new string('0', 32);
        fixed (sbyte* id = A(unknown))
        fixed (sbyte* folder = A(inbox.EntryIdHex))
        {
            // An unknown store gives a zero length and false from the other calls rather than an
            // exception.
            Assert.Equal(0, Module.GetLengthPSTpath(id));
            Assert.False(Module.IsMSPST(id));
            Assert.False(Module.WriteIntPropertyToFolder(PR_BACKUPMYFOLDER, 1, id, folder));
        }
        // A real store paired with a folder of the other store is no match either.
        fixed (sbyte* id = A(StoreId(first)))
        fixed (sbyte* folder = A(second.Root.EntryIdHex))
            Assert.False(Module.IsPropertyInFolder(PR_BACKUPMYFOLDER, id, folder));
    }

    [Fact]
    public void FolderSettingsAreWrittenThenReadBackFromTheFileThenCleared()
    {
        // Each fixed pins a managed buffer so that its address can be passed, and the pointers are
        // valid only inside these blocks.
        fixed (sbyte* store = A(StoreId(first)))
        fixed (sbyte* folder = A(inbox.EntryIdHex))
        fixed (sbyte* root = A(first.Root.EntryIdHex))
        fixed (sbyte* target = A("/backups/Backup.pst"))
        {
            Assert.False(Module.IsPropertyInFolder(PR_BACKUPMYFOLDER, store, folder));
            // Takes two store/folder pairs, here Inbox and the store's root, with target as the
            // file; the reads from the copy below show which tags end up on Inbox.
            Assert.True(Module.WritePropertiesToFolder(store, folder, store, root, true, false, true, true, target, false));
            Assert.True(Module.WriteIntPropertyToFolder(PR_PSTPLUGIN, 1, store, root));
            fixed (sbyte* date = A("2024/05/06/07/08"))
                Assert.True(Module.WriteStringPropertyToFolder(PR_LASTDATE, date, store, folder));

            // the file on disk holds them: read a copy of it
            string copy = Path.Combine(dir, "copy.pst");
            File.Copy(first.Path, copy);
            PstFolder reread = PstStore.Open(copy).FindFolder(inbox.EntryIdHex);
            // These tags are the ones DialogTests names PR_INCLUDESUB and PR_PSTFILE.
            Assert.Equal(1, reread.Get(PR_BACKUPMYFOLDER));
            Assert.Equal(true, reread.Get(0x7008000B));
            Assert.Equal("/backups/Backup.pst", reread.Get(0x700C001E));

            // Eight buffers of 255 bytes each, one for each value that ReadPropertiesFromFolder
            // writes in order; the fifth comes back empty.
            sbyte[][] buffers = Enumerable.Range(0, 8).Select(i => A(null, 254)).ToArray();
            fixed (sbyte* b0 = buffers[0]) fixed (sbyte* b1 = buffers[1]) fixed (sbyte* b2 = buffers[2]) fixed (sbyte* b3 = buffers[3])
            fixed (sbyte* b4 = buffers[4]) fixed (sbyte* b5 = buffers[5]) fixed (sbyte* b6 = buffers[6]) fixed (sbyte* b7 = buffers[7])
                Assert.Equal(0, Module.ReadPropertiesFromFolder(store, folder, b0, b1, b2, b3, b4, b5, b6, b7));
            Assert.Equal(new[] { "1", "0", "1", "2024/05/06/07/08", "", "1", "/backups/Backup.pst", "0" }, buffers.Select(S).ToArray());
            // The root's tag, written as 1 above, reads back as 1 through both the int call and
            // the string call.
            Assert.Equal(1, Module.ReadPropertyFromFolderAsInt(PR_PSTPLUGIN, store, root));
            sbyte[] text = A(null, 20);
            fixed (sbyte* t = text) Assert.Equal(1, Module.ReadPropertyFromFolderAsString(PR_PSTPLUGIN, store, root, t));

            // all false and no PST file: the folder's own settings go
            Assert.True(Module.WritePropertiesToFolder(store, folder, store, root, false, false, false, false, null, false));
            // Once cleared, the tag is reported absent, and the int read gives 0 instead of
            // failing.
            Assert.False(Module.IsPropertyInFolder(PR_BACKUPMYFOLDER, store, folder));
            Assert.Equal(0, Module.ReadPropertyFromFolderAsInt(PR_BACKUPMYFOLDER, store, folder));
        }
    }

    [Fact]
    public void FolderIdListIsWrittenReadAndDeletedOnTheRoot()
    {
        // Two entry IDs of 48 hex characters each give 96 characters of text, stored as 48 bytes
        // of binary, as the asserts below check.
        string ids = inbox.EntryIdHex + sent.EntryIdHex;
        fixed (sbyte* store = A(StoreId(first)))
        fixed (sbyte* root = A(first.Root.EntryIdHex))
        fixed (sbyte* value = A(ids))
        {
            // The length is 0 while the tag is unset, both before the write and after the delete.
            Assert.Equal(0, Module.GetLengthFolderEID(PR_FOLDERSEID, store, root));
            Assert.True(Module.WriteMapiPropertyFromFolder(PR_FOLDERSEID, value, store, root));
            int length = Module.GetLengthFolderEID(PR_FOLDERSEID, store, root);
            Assert.Equal(96, length);
            sbyte[] read = A(null, length);
            fixed (sbyte* r = read) Assert.True(Module.ReadMapiPropertyFromFolder(PR_FOLDERSEID, store, root, r));
            Assert.Equal(ids, S(read));
            Assert.Equal(48, ((byte[])first.Root.Get(PR_FOLDERSEID)).Length);
            Assert.True(Module.DeletePropertyInFolder(PR_FOLDERSEID, store, root));
            Assert.Equal(0, Module.GetLengthFolderEID(PR_FOLDERSEID, store, root));
            Assert.False(Module.IsPropertyInFolder(PR_FOLDERSEID, store, root));
        }
    }

    [Fact]
    public void ProfilesAndTheDefaultOneAreListed()
    {
        int size = Module.GetMAPIProfilesSize();
        sbyte[] list = A(null, size), def = A(null, size);
        // RetrieveMAPIProfiles returns how many names it wrote, which must match the count
        // MapiProfiles reports.
        fixed (sbyte* l = list) Assert.Equal(MapiProfiles.GetProfileNames().Length, Module.RetrieveMAPIProfiles(l));
        // Mono's registry gives key names back in lower case
        Assert.Contains(profile.ToLowerInvariant(), S(list).ToLowerInvariant().Split(';'));
        // GetDefaultMAPIProfile returns the length of the name; the name itself is compared
        // ignoring case, because of the lower-casing noted above.
        fixed (sbyte* d = def) Assert.Equal(profile.Length, Module.GetDefaultMAPIProfile(d));
        Assert.Equal(profile, S(def), true);
    }
}
