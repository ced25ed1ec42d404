// Stand-in for mapi32.dll (Extended MAPI): the calls and interfaces the product makes, over the
// store files and registry profiles of PstStore.cs. Interface pointers are unsafe structs holding
// a handle to a managed object, called with MAPI's method names and argument order.
// Strings are ANSI (no MAPI_UNICODE). Memory from MAPIAllocateBuffer/More is freed by MAPIFreeBuffer.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using MapiStore;

[StructLayout(LayoutKind.Sequential)]
public unsafe struct _SBinary { public uint cb; public byte* lpb; }

[StructLayout(LayoutKind.Sequential)]
public unsafe struct _MAPIUID { public fixed byte ab[16]; }

[StructLayout(LayoutKind.Sequential)]
public unsafe struct _ENTRYID { public fixed byte abFlags[4]; public fixed byte ab[1]; }

[StructLayout(LayoutKind.Explicit)]
public unsafe struct _PV
{
    [FieldOffset(0)] public int l;
    [FieldOffset(0)] public ushort b;
    [FieldOffset(0)] public long li;
    [FieldOffset(0)] public sbyte* lpszA;
    [FieldOffset(0)] public _SBinary bin;
    [FieldOffset(0)] public int err;
}

[StructLayout(LayoutKind.Sequential)]
public struct _SPropValue { public uint ulPropTag; public uint dwAlignPad; public _PV Value; }

[StructLayout(LayoutKind.Sequential)]
public unsafe struct _SPropTagArray { public uint cValues; public fixed uint aulPropTag[1]; }

[StructLayout(LayoutKind.Sequential)]
public unsafe struct _SRow { public uint ulAdrEntryPad; public uint cValues; public _SPropValue* lpProps; }

/// <summary>cRows rows from aRow on: index them as (&amp;rows->aRow)[i].</summary>
[StructLayout(LayoutKind.Sequential)]
public struct _SRowSet { public uint cRows; public _SRow aRow; }

/// <summary>Restrictions and sort orders are not supported: HrQueryAllRows takes null for both.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct _SRestriction { public uint rt; }

[StructLayout(LayoutKind.Sequential)]
public struct _SSortOrderSet { public uint cSorts; public uint cCategories; public uint cExpanded; }

[StructLayout(LayoutKind.Sequential)]
public struct _GUID { public uint Data1; public ushort Data2; public ushort Data3; public ulong Data4; }

public unsafe struct IUnknown { internal IntPtr h; public uint Release() { return Mapi32.Release(h); } }

public unsafe struct IMAPIProp
{
    internal IntPtr h;
    public int GetProps(_SPropTagArray* lpPropTagArray, uint ulFlags, uint* lpcValues, _SPropValue** lppPropArray) { return Mapi32.GetProps(h, lpPropTagArray, lpcValues, lppPropArray); }
    public int SetProps(uint cValues, _SPropValue* lpPropArray, void** lppProblems) { return Mapi32.SetProps(h, cValues, lpPropArray, lppProblems); }
    public int DeleteProps(_SPropTagArray* lpPropTagArray, void** lppProblems) { return Mapi32.DeleteProps(h, lpPropTagArray, lppProblems); }
    /// <summary>
    /// ulFlags is ignored, so the object stays usable after SaveChanges whatever is passed; MAPI
    /// keeps it usable only with KEEP_OPEN_READONLY or KEEP_OPEN_READWRITE.
    /// </summary>
    public int SaveChanges(uint ulFlags) { return Mapi32.SaveChanges(h); }
    public uint Release() { return Mapi32.Release(h); }
}

public unsafe struct IMAPISession
{
    internal IntPtr h;
    public int GetMsgStoresTable(uint ulFlags, IMAPITable** lppTable) { return Mapi32.Session(h).GetMsgStoresTable(lppTable); }
    /// <summary>
    /// lpInterface and ulFlags are ignored, so the store accepts SetProps even when MDB_WRITE was
    /// not requested; MAPI opens it read-only in that case.
    /// </summary>
    public int OpenMsgStore(uint ulUIParam, uint cbEntryID, _ENTRYID* lpEntryID, _GUID* lpInterface, uint ulFlags, IMsgStore** lppMDB) { return Mapi32.Session(h).OpenMsgStore(Mapi32.Bytes((byte*)lpEntryID, cbEntryID), lppMDB); }
    public int Logoff(uint ulUIParam, uint ulFlags, uint ulReserved) { return Mapi32.Session(h).Logoff(); }
    public uint Release() { return Mapi32.Release(h); }
}

public unsafe struct IMsgStore
{
    internal IntPtr h;
    public int GetProps(_SPropTagArray* lpPropTagArray, uint ulFlags, uint* lpcValues, _SPropValue** lppPropArray) { return Mapi32.GetProps(h, lpPropTagArray, lpcValues, lppPropArray); }
    public int SetProps(uint cValues, _SPropValue* lpPropArray, void** lppProblems) { return Mapi32.SetProps(h, cValues, lpPropArray, lppProblems); }
    public int SaveChanges(uint ulFlags) { return Mapi32.SaveChanges(h); }
    /// <summary>cbEntryID 0 opens the root folder. The object comes back as IUnknown*: cast it to IMAPIFolder* or IMessage*.</summary>
    public int OpenEntry(uint cbEntryID, _ENTRYID* lpEntryID, _GUID* lpInterface, uint ulFlags, uint* lpulObjType, IUnknown** lppUnk) { return Mapi32.OpenEntry(h, Mapi32.Bytes((byte*)lpEntryID, cbEntryID), lpulObjType, lppUnk); }
    public uint Release() { return Mapi32.Release(h); }
}

public unsafe struct IMAPIFolder
{
    internal IntPtr h;
    public int GetProps(_SPropTagArray* lpPropTagArray, uint ulFlags, uint* lpcValues, _SPropValue** lppPropArray) { return Mapi32.GetProps(h, lpPropTagArray, lpcValues, lppPropArray); }
    public int SetProps(uint cValues, _SPropValue* lpPropArray, void** lppProblems) { return Mapi32.SetProps(h, cValues, lpPropArray, lppProblems); }
    public int DeleteProps(_SPropTagArray* lpPropTagArray, void** lppProblems) { return Mapi32.DeleteProps(h, lpPropTagArray, lppProblems); }
    public int SaveChanges(uint ulFlags) { return Mapi32.SaveChanges(h); }
    /// <summary>
    /// ulFlags is ignored, so the hierarchy table lists only direct subfolders even with
    /// CONVENIENT_DEPTH, which in MAPI adds all descendants.
    /// </summary>
    public int GetHierarchyTable(uint ulFlags, IMAPITable** lppTable) { return Mapi32.FolderTable(h, true, lppTable); }
    public int GetContentsTable(uint ulFlags, IMAPITable** lppTable) { return Mapi32.FolderTable(h, false, lppTable); }
    /// <summary>Opens the subfolder of that name when there is one (the caller passes OPEN_IF_EXISTS).</summary>
    public int CreateFolder(uint ulFolderType, sbyte* lpszFolderName, sbyte* lpszFolderComment, _GUID* lpInterface, uint ulFlags, IMAPIFolder** lppFolder) { return Mapi32.CreateFolder(h, new string(lpszFolderName), lppFolder); }
    /// <summary>The message joins the folder on its SaveChanges.</summary>
    public int CreateMessage(_GUID* lpInterface, uint ulFlags, IMessage** lppMessage) { return Mapi32.CreateMessage(h, lppMessage); }
    public uint Release() { return Mapi32.Release(h); }
}

public unsafe struct IMessage
{
    internal IntPtr h;
    public int GetProps(_SPropTagArray* lpPropTagArray, uint ulFlags, uint* lpcValues, _SPropValue** lppPropArray) { return Mapi32.GetProps(h, lpPropTagArray, lpcValues, lppPropArray); }
    public int SetProps(uint cValues, _SPropValue* lpPropArray, void** lppProblems) { return Mapi32.SetProps(h, cValues, lpPropArray, lppProblems); }
    public int SaveChanges(uint ulFlags) { return Mapi32.SaveChanges(h); }
    /// <summary>Copies properties and attachments into lpDestObj (an IMessage*); PR_MESSAGE_ATTACHMENTS in lpExcludeProps leaves the attachments out.</summary>
    public int CopyTo(uint ciidExclude, _GUID* rgiidExclude, _SPropTagArray* lpExcludeProps, uint ulUIParam, void* lpProgress, _GUID* lpInterface, void* lpDestObj, uint ulFlags, void** lppProblems) { return Mapi32.CopyTo(h, lpExcludeProps, ((IMessage*)lpDestObj)->h); }
    public uint Release() { return Mapi32.Release(h); }
}

public unsafe struct IMAPITable
{
    internal IntPtr h;
    public int GetRowCount(uint ulFlags, uint* lpulCount) { *lpulCount = (uint)Mapi32.Table(h).Rows.Count; return 0; }
    public uint Release() { return Mapi32.Release(h); }
}

public unsafe struct IProfAdmin
{
    internal IntPtr h;
    /// <summary>Rows: PR_DISPLAY_NAME, PR_DEFAULT_PROFILE.</summary>
    public int GetProfileTable(uint ulFlags, IMAPITable** lppTable) { return Mapi32.ProfileTable(lppTable); }
    public int CreateProfile(sbyte* lpszProfileName, sbyte* lpszPassword, uint ulUIParam, uint ulFlags) { return MapiProfiles.CreateEmpty(new string(lpszProfileName)) ? 0 : Mapi32.MAPI_E_NO_ACCESS; }
    public int DeleteProfile(sbyte* lpszProfileName, uint ulFlags) { return MapiProfiles.Delete(new string(lpszProfileName)) ? 0 : Mapi32.MAPI_E_NOT_FOUND; }
    public int AdminServices(sbyte* lpszProfileName, sbyte* lpszPassword, uint ulUIParam, uint ulFlags, IMsgServiceAdmin** lppServiceAdmin) { return Mapi32.AdminServices(new string(lpszProfileName), lppServiceAdmin); }
    public uint Release() { return Mapi32.Release(h); }
}

public unsafe struct IMsgServiceAdmin
{
    internal IntPtr h;
    public int CreateMsgService(sbyte* lpszService, sbyte* lpszDisplayName, uint ulUIParam, uint ulFlags) { return Mapi32.CreateMsgService(h, new string(lpszService)); }
    /// <summary>Rows in creation order: PR_SERVICE_UID, PR_SERVICE_NAME, PR_DISPLAY_NAME.</summary>
    public int GetMsgServiceTable(uint ulFlags, IMAPITable** lppTable) { return Mapi32.ServiceTable(h, lppTable); }
    /// <summary>PR_PST_PATH sets the service's file, creating an empty store there when none exists (named PR_DISPLAY_NAME when given).</summary>
    public int ConfigureMsgService(_MAPIUID* lpUID, uint ulUIParam, uint ulFlags, uint cValues, _SPropValue* lpProps) { return Mapi32.ConfigureMsgService(h, Mapi32.Bytes((byte*)lpUID, 16), cValues, lpProps); }
    public uint Release() { return Mapi32.Release(h); }
}

public static unsafe class Mapi32
{
    public const int S_OK = 0, MAPI_W_ERRORS_RETURNED = 0x00040380;
    public const int MAPI_E_CALL_FAILED = unchecked((int)0x80004005), MAPI_E_NOT_ENOUGH_MEMORY = unchecked((int)0x8007000E), MAPI_E_INVALID_PARAMETER = unchecked((int)0x80070057);
    public const int MAPI_E_NO_SUPPORT = unchecked((int)0x80040102), MAPI_E_INVALID_ENTRYID = unchecked((int)0x80040107), MAPI_E_NOT_FOUND = unchecked((int)0x8004010F);
    public const int MAPI_E_LOGON_FAILED = unchecked((int)0x80040111), MAPI_E_NOT_INITIALIZED = unchecked((int)0x80040605), MAPI_E_NO_ACCESS = unchecked((int)0x80070005);
    public const uint MAPI_USE_DEFAULT = 0x40, MAPI_EXTENDED = 0x20, MAPI_NEW_SESSION = 0x2, MAPI_NO_MAIL = 0x8000;
    public const uint MAPI_FOLDER = 3, MAPI_MESSAGE = 5, MAPI_STORE = 1, MDB_WRITE = 0x4, MAPI_BEST_ACCESS = 0x10;

    /// <summary>PR_MDB_PROVIDER of personal folder (PST) stores.</summary>
    public static readonly byte[] MSPST_UID_PROVIDER = PstStore.PstProviderUid;

    static int initCount;
    static readonly Dictionary<IntPtr, List<IntPtr>> more = new Dictionary<IntPtr, List<IntPtr>>();

    // ---------- global functions ----------

    public static int MAPIInitialize(void* lpMapiInit) { System.Threading.Interlocked.Increment(ref initCount); return S_OK; }

    public static void MAPIUninitialize() { if (System.Threading.Interlocked.Decrement(ref initCount) < 0) initCount = 0; }

    public static int MAPIAllocateBuffer(uint cbSize, void** lppBuffer)
    {
        IntPtr p = Marshal.AllocHGlobal((int)Math.Max(cbSize, 1));
        for (uint i = 0; i < cbSize; i++) ((byte*)p)[i] = 0;
        lock (more) more[p] = new List<IntPtr>();
        *lppBuffer = (void*)p;
        return S_OK;
    }

    /// <summary>Memory freed together with lpObject.</summary>
    public static int MAPIAllocateMore(uint cbSize, void* lpObject, void** lppBuffer)
    {
        IntPtr p = Marshal.AllocHGlobal((int)Math.Max(cbSize, 1));
        lock (more)
        {
            List<IntPtr> list;
            if (!more.TryGetValue((IntPtr)lpObject, out list)) { Marshal.FreeHGlobal(p); return MAPI_E_INVALID_PARAMETER; }
            list.Add(p);
        }
        *lppBuffer = (void*)p;
        return S_OK;
    }

    public static uint MAPIFreeBuffer(void* pv)
    {
        if (pv == null) return 0;
        List<IntPtr> list;
        lock (more)
        {
            if (!more.TryGetValue((IntPtr)pv, out list)) return unchecked((uint)MAPI_E_INVALID_PARAMETER);
            more.Remove((IntPtr)pv);
        }
        foreach (IntPtr p in list) Marshal.FreeHGlobal(p);
        Marshal.FreeHGlobal((IntPtr)pv);
        return 0;
    }

    public static int MAPIAdminProfiles(uint ulFlags, IProfAdmin** lppProfAdmin)
    {
        if (initCount <= 0) return MAPI_E_NOT_INITIALIZED;
        *lppProfAdmin = (IProfAdmin*)Wrap(new ProfAdminObj());
        return S_OK;
    }

    /// <summary>A null profile name with MAPI_USE_DEFAULT logs on to the default profile.</summary>
    public static int MAPILogonEx(uint ulUIParam, sbyte* lpszProfileName, sbyte* lpszPassword, uint flFlags, IMAPISession** lppSession)
    {
        if (initCount <= 0) return MAPI_E_NOT_INITIALIZED;
        // A null name without MAPI_USE_DEFAULT fails at once, and the UI flags and password are
        // ignored, so MAPI_LOGON_UI never brings up the profile prompt that MAPI would show.
        string name = lpszProfileName != null ? new string(lpszProfileName) : (flFlags & MAPI_USE_DEFAULT) != 0 ? MapiProfiles.DefaultProfile : null;
        if (name == null || !MapiProfiles.Exists(name)) return MAPI_E_LOGON_FAILED;
        *lppSession = (IMAPISession*)Wrap(new SessionObj { Profile = name });
        return S_OK;
    }

    public static int HrQueryAllRows(IMAPITable* ptable, _SPropTagArray* ptaga, _SRestriction* pres, _SSortOrderSet* psos, int crowsMax, _SRowSet** pprows)
    {
        if (pres != null || psos != null) return MAPI_E_NO_SUPPORT;
        TableObj t = Table(ptable->h);
        // A null ptaga yields rows with no properties here, where MAPI returns the table's current
        // columns. crowsMax is ignored too, so a table larger than it never gives
        // MAPI_E_TABLE_TOO_BIG.
        List<uint> cols = TagList(ptaga);
        int n = t.Rows.Count;
        _SRowSet* rows;
        MAPIAllocateBuffer((uint)(sizeof(_SRowSet) + Math.Max(n - 1, 0) * sizeof(_SRow)), (void**)&rows);
        rows->cRows = (uint)n;
        for (int i = 0; i < n; i++)
        {
            _SRow* row = &rows->aRow + i;
            uint count;
            GetProps(t.Rows[i], cols, &count, &row->lpProps);
            row->cValues = count;
        }
        *pprows = rows;
        return S_OK;
    }

    public static void FreeProws(_SRowSet* prows)
    {
        if (prows == null) return;
        for (uint i = 0; i < prows->cRows; i++) MAPIFreeBuffer((&prows->aRow)[i].lpProps);
        MAPIFreeBuffer(prows);
    }

    /// <summary>MAPI_E_NOT_FOUND when the object lacks the property.</summary>
    public static int HrGetOneProp(IMAPIProp* pmp, uint ulPropTag, _SPropValue** ppprop)
    {
        uint count;
        _SPropValue* props;
        int hr = GetProps(Obj(pmp->h), new List<uint> { ulPropTag }, &count, &props);
        if (hr != S_OK) { MAPIFreeBuffer(props); *ppprop = null; return hr == MAPI_W_ERRORS_RETURNED ? MAPI_E_NOT_FOUND : hr; }
        *ppprop = props;
        return S_OK;
    }

    public static int HrSetOneProp(IMAPIProp* pmp, _SPropValue* pprop) { return SetProps(pmp->h, 1, pprop, null); }

    /// <summary>Upper- or lower-case hex; false on any other character.</summary>
    public static int FBinFromHex(sbyte* lpsz, byte* lpb)
    {
        byte[] b = PstStore.FromHex(new string(lpsz));
        if (b == null) return 0;
        Marshal.Copy(b, 0, (IntPtr)lpb, b.Length);
        return 1;
    }

    public static void HexFromBin(byte* pb, int cb, sbyte* sz)
    {
        byte[] hex = Encoding.ASCII.GetBytes(PstStore.ToHex(Bytes(pb, (uint)cb)));
        Marshal.Copy(hex, 0, (IntPtr)sz, hex.Length);
        sz[hex.Length] = 0;
    }

    // ---------- managed objects behind the interface pointers ----------

    internal abstract class MapiObj
    {
        public virtual object Get(uint tag) { return null; }
        public virtual int Set(uint tag, object value) { return MAPI_E_NO_ACCESS; }
        public virtual int Delete(uint tag) { return MAPI_E_NO_ACCESS; }
        public virtual int Save() { return S_OK; }
    }

    internal class RowObj : MapiObj
    {
        public readonly Dictionary<uint, object> Values = new Dictionary<uint, object>();
        public override object Get(uint tag) { object v; return Values.TryGetValue(tag, out v) ? v : null; }
    }

    internal class TableObj : MapiObj
    {
        public List<MapiObj> Rows = new List<MapiObj>();
    }

    internal class StoreObj : MapiObj
    {
        public PstStore Store;
        public override object Get(uint tag)
        {
            switch (tag)
            {
                case Tags.PR_ENTRYID: return Store.StoreEntryId;
                case Tags.PR_RECORD_KEY: return Store.Uid;
                case Tags.PR_MDB_PROVIDER: return PstStore.PstProviderUid;
                case Tags.PR_IPM_SUBTREE_ENTRYID: return Store.Root.EntryId;
                case Tags.PR_PST_PATH: return Store.Path;
                case Tags.PR_OBJECT_TYPE: return (int)MAPI_STORE;
            }
            return Store.Get(tag);
        }
        public override int Set(uint tag, object value) { Store.Set(tag, value); return S_OK; }
        public override int Save() { Store.Save(); return S_OK; }
    }

    /// <summary>Folder property changes are written to the store file at once.</summary>
    internal class FolderObj : MapiObj
    {
        public PstFolder Folder;
        public override object Get(uint tag)
        {
            switch (tag)
            {
                case Tags.PR_ENTRYID: case Tags.PR_RECORD_KEY: return Folder.EntryId;
                case Tags.PR_PARENT_ENTRYID: return (Folder.Parent ?? Folder).EntryId;
                case Tags.PR_STORE_ENTRYID: return Folder.Store.StoreEntryId;
                case Tags.PR_CONTENT_COUNT: return Folder.Messages.Count;
                case Tags.PR_SUBFOLDERS: return Folder.Folders.Count > 0;
                case Tags.PR_OBJECT_TYPE: return (int)MAPI_FOLDER;
            }
            return Folder.Get(tag);
        }
        public override int Set(uint tag, object value) { Folder.Set(tag, value); Folder.Store.Save(); return S_OK; }
        public override int Delete(uint tag) { if (Folder.Delete(tag)) Folder.Store.Save(); return S_OK; }
        public override int Save() { Folder.Store.Save(); return S_OK; }
    }

    /// <summary>A new message joins its folder on Save.</summary>
    internal class MessageObj : MapiObj
    {
        public PstMessage Message;
        public PstFolder NewIn;
        public override object Get(uint tag)
        {
            switch (tag)
            {
                case Tags.PR_ENTRYID: return NewIn != null ? null : Message.EntryId;
                case Tags.PR_MESSAGE_SIZE: return Message.Size();
                case Tags.PR_HASATTACH: return Message.Attachments.Count > 0;
                case Tags.PR_OBJECT_TYPE: return (int)MAPI_MESSAGE;
            }
            return Message.Get(tag);
        }
        public override int Set(uint tag, object value) { Message.Set(tag, value); return S_OK; }
        public override int Delete(uint tag) { Message.Delete(tag); return S_OK; }
        public override int Save()
        {
            lock (PstStore.Sync)
            {
                if (NewIn != null) { NewIn.AddMessage(Message); NewIn = null; }
                Message.Store.Save();
            }
            return S_OK;
        }
    }

    internal class SessionObj : MapiObj
    {
        public string Profile;
        public bool LoggedOff;

        /// <summary>The stores of the profile's PST services whose file opens.</summary>
        public List<PstStore> Stores()
        {
            List<PstStore> stores = new List<PstStore>();
            foreach (string path in MapiProfiles.GetPstPaths(Profile))
            {
                PstStore s = PstStore.Open(path);
                if (s != null) stores.Add(s);
            }
            return stores;
        }

        /// <summary>Rows: PR_ENTRYID, PR_DISPLAY_NAME, PR_MDB_PROVIDER, PR_PST_PATH.</summary>
        public int GetMsgStoresTable(IMAPITable** lppTable)
        {
            if (LoggedOff) return MAPI_E_CALL_FAILED;
            TableObj t = new TableObj();
            foreach (PstStore s in Stores()) t.Rows.Add(new StoreObj { Store = s });
            *lppTable = (IMAPITable*)Wrap(t);
            return S_OK;
        }

        public int OpenMsgStore(byte[] entryId, IMsgStore** lppMDB)
        {
            if (LoggedOff) return MAPI_E_CALL_FAILED;
            foreach (PstStore s in Stores())
                if (entryId != null && PstStore.ToHex(entryId) == PstStore.ToHex(s.StoreEntryId))
                {
                    *lppMDB = (IMsgStore*)Wrap(new StoreObj { Store = s });
                    return S_OK;
                }
            return entryId != null && entryId.Length == 36 ? MAPI_E_NOT_FOUND : MAPI_E_INVALID_ENTRYID;
        }

        public int Logoff() { LoggedOff = true; return S_OK; }
    }

    internal class ProfAdminObj : MapiObj { }

    internal class ServiceAdminObj : MapiObj { public string Profile; }

    // ---------- helpers the interface structs call ----------

    internal static IntPtr Wrap(MapiObj o)
    {
        IntPtr p = Marshal.AllocHGlobal(IntPtr.Size);
        *(IntPtr*)p = GCHandle.ToIntPtr(GCHandle.Alloc(o));
        return p;
    }

    /// <summary>Frees the object's handle. The 8 bytes of the pointer itself stay allocated, so a stale pointer fails cleanly.</summary>
    internal static uint Release(IntPtr h)
    {
        // Every Release frees the handle outright and returns 0, with no reference count behind
        // it; COM's IUnknown::Release returns the remaining count and frees only at zero.
        if (h != IntPtr.Zero) GCHandle.FromIntPtr(h).Free();
        return 0;
    }

    internal static MapiObj Obj(IntPtr h) { return (MapiObj)GCHandle.FromIntPtr(h).Target; }
    internal static SessionObj Session(IntPtr h) { return (SessionObj)Obj(h); }
    internal static TableObj Table(IntPtr h) { return (TableObj)Obj(h); }

    internal static byte[] Bytes(byte* p, uint cb)
    {
        if (p == null || cb == 0) return null;
        byte[] b = new byte[cb];
        Marshal.Copy((IntPtr)p, b, 0, (int)cb);
        return b;
    }

    internal static List<uint> TagList(_SPropTagArray* tags)
    {
        List<uint> list = new List<uint>();
        for (uint i = 0; tags != null && i < tags->cValues; i++) list.Add(tags->aulPropTag[i]);
        return list;
    }

    internal static int GetProps(IntPtr h, _SPropTagArray* lpPropTagArray, uint* lpcValues, _SPropValue** lppPropArray)
    {
        // A null tag array gives MAPI_E_NO_SUPPORT here, where MAPI's GetProps returns all of the
        // object's properties.
        if (lpPropTagArray == null) return MAPI_E_NO_SUPPORT;
        return GetProps(Obj(h), TagList(lpPropTagArray), lpcValues, lppPropArray);
    }

    /// <summary>Missing properties come back as PT_ERROR/MAPI_E_NOT_FOUND with MAPI_W_ERRORS_RETURNED.</summary>
    internal static int GetProps(MapiObj o, List<uint> tags, uint* lpcValues, _SPropValue** lppPropArray)
    {
        _SPropValue* props;
        MAPIAllocateBuffer((uint)(Math.Max(tags.Count, 1) * sizeof(_SPropValue)), (void**)&props);
        int hr = S_OK;
        lock (PstStore.Sync)
            for (int i = 0; i < tags.Count; i++)
            {
                object v = o.Get(tags[i]);
                props[i].ulPropTag = tags[i];
                switch (v == null ? Tags.PT_ERROR : Tags.Type(tags[i]))
                {
                    case Tags.PT_LONG: props[i].Value.l = (int)v; break;
                    case Tags.PT_BOOLEAN: props[i].Value.b = (ushort)((bool)v ? 1 : 0); break;
                    case Tags.PT_I8: case Tags.PT_SYSTIME: props[i].Value.li = (long)v; break;
                    case Tags.PT_STRING8:
                        byte[] s = Encoding.Default.GetBytes((string)v);
                        MAPIAllocateMore((uint)s.Length + 1, props, (void**)&props[i].Value.lpszA);
                        Marshal.Copy(s, 0, (IntPtr)props[i].Value.lpszA, s.Length);
                        props[i].Value.lpszA[s.Length] = 0;
                        break;
                    case Tags.PT_BINARY:
                        byte[] b = (byte[])v;
                        MAPIAllocateMore((uint)b.Length, props, (void**)&props[i].Value.bin.lpb);
                        Marshal.Copy(b, 0, (IntPtr)props[i].Value.bin.lpb, b.Length);
                        props[i].Value.bin.cb = (uint)b.Length;
                        break;
                    default:
                        // A property whose type is not one of the five above is reported as
                        // MAPI_E_NOT_FOUND even when the object holds a value for it, where MAPI
                        // would return that value.
                        props[i].ulPropTag = (tags[i] & 0xFFFF0000) | Tags.PT_ERROR;
                        props[i].Value.err = MAPI_E_NOT_FOUND;
                        hr = MAPI_W_ERRORS_RETURNED;
                        break;
                }
            }
        *lpcValues = (uint)tags.Count;
        *lppPropArray = props;
        return hr;
    }

    internal static int SetProps(IntPtr h, uint cValues, _SPropValue* lpPropArray, void** lppProblems)
    {
        if (lppProblems != null) *lppProblems = null;
        MapiObj o = Obj(h);
        lock (PstStore.Sync)
            for (uint i = 0; i < cValues; i++)
            {
                _SPropValue* p = lpPropArray + i;
                object v;
                switch (Tags.Type(p->ulPropTag))
                {
                    case Tags.PT_LONG: v = p->Value.l; break;
                    case Tags.PT_BOOLEAN: v = p->Value.b != 0; break;
                    case Tags.PT_I8: case Tags.PT_SYSTIME: v = p->Value.li; break;
                    case Tags.PT_STRING8: v = new string(p->Value.lpszA); break;
                    case Tags.PT_BINARY: v = Bytes(p->Value.bin.lpb, p->Value.bin.cb) ?? new byte[0]; break;
                    // Any other type ends the whole call with MAPI_E_NO_SUPPORT. Values before it
                    // stay set and lppProblems stays null, whereas MAPI reports per-property
                    // failures in the problem array.
                    default: return MAPI_E_NO_SUPPORT;
                }
                int hr = o.Set(p->ulPropTag, v);
                if (hr != S_OK) return hr;
            }
        return S_OK;
    }

    internal static int DeleteProps(IntPtr h, _SPropTagArray* lpPropTagArray, void** lppProblems)
    {
        if (lppProblems != null) *lppProblems = null;
        MapiObj o = Obj(h);
        lock (PstStore.Sync)
            foreach (uint tag in TagList(lpPropTagArray))
            {
                int hr = o.Delete(tag);
                if (hr != S_OK) return hr;
            }
        return S_OK;
    }

    internal static int SaveChanges(IntPtr h) { return Obj(h).Save(); }

    internal static int OpenEntry(IntPtr h, byte[] entryId, uint* lpulObjType, IUnknown** lppUnk)
    {
        PstStore store = ((StoreObj)Obj(h)).Store;
        object found;
        lock (PstStore.Sync) found = entryId == null ? store.Root : store.Find(entryId);
        if (found == null) return entryId.Length == 24 ? MAPI_E_NOT_FOUND : MAPI_E_INVALID_ENTRYID;
        PstFolder folder = found as PstFolder;
        *lpulObjType = folder != null ? MAPI_FOLDER : MAPI_MESSAGE;
        *lppUnk = (IUnknown*)(folder != null ? Wrap(new FolderObj { Folder = folder }) : Wrap(new MessageObj { Message = (PstMessage)found }));
        return S_OK;
    }

    internal static int FolderTable(IntPtr h, bool hierarchy, IMAPITable** lppTable)
    {
        PstFolder folder = ((FolderObj)Obj(h)).Folder;
        TableObj t = new TableObj();
        lock (PstStore.Sync)
            if (hierarchy)
            {
                foreach (PstFolder f in folder.Folders)
                    t.Rows.Add(new FolderObj { Folder = f });
            }
            else
                foreach (PstMessage m in folder.Messages) t.Rows.Add(new MessageObj { Message = m });
        *lppTable = (IMAPITable*)Wrap(t);
        return S_OK;
    }

    internal static int CreateFolder(IntPtr h, string name, IMAPIFolder** lppFolder)
    {
        PstFolder parent = ((FolderObj)Obj(h)).Folder;
        PstFolder f;
        lock (PstStore.Sync)
        {
            // An existing folder of that name is opened whatever ulFlags holds, whereas MAPI
            // returns MAPI_E_COLLISION unless OPEN_IF_EXISTS is passed.
            f = parent.FindFolder(name);
            if (f == null) { f = parent.CreateFolder(name); parent.Store.Save(); }
        }
        *lppFolder = (IMAPIFolder*)Wrap(new FolderObj { Folder = f });
        return S_OK;
    }

    internal static int CreateMessage(IntPtr h, IMessage** lppMessage)
    {
        PstFolder folder = ((FolderObj)Obj(h)).Folder;
        *lppMessage = (IMessage*)Wrap(new MessageObj { Message = new PstMessage { Store = folder.Store }, NewIn = folder });
        return S_OK;
    }

    internal static int CopyTo(IntPtr h, _SPropTagArray* lpExcludeProps, IntPtr dest)
    {
        PstMessage src = ((MessageObj)Obj(h)).Message, dst = ((MessageObj)Obj(dest)).Message;
        List<uint> exclude = TagList(lpExcludeProps);
        lock (PstStore.Sync)
        {
            src.CopyPropsTo(dst);
            foreach (uint tag in exclude) dst.Delete(tag);
            if (!exclude.Contains(Tags.PR_MESSAGE_ATTACHMENTS))
                foreach (PstObject a in src.Attachments) { PstObject c = new PstObject(); a.CopyPropsTo(c); dst.Attachments.Add(c); }
        }
        return S_OK;
    }

    internal static int ProfileTable(IMAPITable** lppTable)
    {
        TableObj t = new TableObj();
        string def = MapiProfiles.DefaultProfile;
        foreach (string name in MapiProfiles.GetProfileNames())
        {
            RowObj r = new RowObj();
            r.Values[Tags.PR_DISPLAY_NAME] = name;
            r.Values[Tags.PR_DEFAULT_PROFILE] = string.Equals(name, def, StringComparison.OrdinalIgnoreCase);
            t.Rows.Add(r);
        }
        *lppTable = (IMAPITable*)Wrap(t);
        return S_OK;
    }

    internal static int AdminServices(string profile, IMsgServiceAdmin** lppServiceAdmin)
    {
        if (!MapiProfiles.Exists(profile)) return MAPI_E_NOT_FOUND;
        *lppServiceAdmin = (IMsgServiceAdmin*)Wrap(new ServiceAdminObj { Profile = profile });
        return S_OK;
    }

    internal static int CreateMsgService(IntPtr h, string service)
    {
        // Only the PST service can be added; any other service name gives MAPI_E_NOT_FOUND here,
        // even one that MAPI has installed.
        if (service != MapiProfiles.PstService) return MAPI_E_NOT_FOUND;
        MapiProfiles.AddService(((ServiceAdminObj)Obj(h)).Profile, service);
        return S_OK;
    }

    internal static int ServiceTable(IntPtr h, IMAPITable** lppTable)
    {
        TableObj t = new TableObj();
        foreach (KeyValuePair<byte[], string[]> s in MapiProfiles.GetServices(((ServiceAdminObj)Obj(h)).Profile))
        {
            RowObj r = new RowObj();
            r.Values[Tags.PR_SERVICE_UID] = s.Key;
            r.Values[Tags.PR_SERVICE_NAME] = s.Value[0];
            r.Values[Tags.PR_DISPLAY_NAME] = s.Value[0];
            t.Rows.Add(r);
        }
        *lppTable = (IMAPITable*)Wrap(t);
        return S_OK;
    }

    internal static int ConfigureMsgService(IntPtr h, byte[] uid, uint cValues, _SPropValue* lpProps)
    {
        string profile = ((ServiceAdminObj)Obj(h)).Profile, path = null, name = "Personal Folders";
        bool known = false;
        foreach (KeyValuePair<byte[], string[]> s in MapiProfiles.GetServices(profile))
            known |= PstStore.ToHex(s.Key) == PstStore.ToHex(uid);
        if (!known) return MAPI_E_NOT_FOUND;
        for (uint i = 0; i < cValues; i++)
        {
            if (lpProps[i].ulPropTag == Tags.PR_PST_PATH) path = new string(lpProps[i].Value.lpszA);
            if (lpProps[i].ulPropTag == Tags.PR_DISPLAY_NAME) name = new string(lpProps[i].Value.lpszA);
        }
        if (path == null) return MAPI_E_INVALID_PARAMETER;
        try
        {
            if (!System.IO.File.Exists(path)) PstStore.Create(path, name);
            else if (PstStore.Open(path) == null) return MAPI_E_CALL_FAILED;
        }
        catch (Exception) { return MAPI_E_NO_ACCESS; }
        MapiProfiles.SetServiceValue(profile, uid, Tags.PR_PST_PATH, System.IO.Path.GetFullPath(path));
        return S_OK;
    }
}
