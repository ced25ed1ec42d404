/*
 * Exposes MAPI, C runtime, Win32 and shell helpers as static members of one class, and also offers
 * folder, store and profile operations as static entry points. Each entry point builds a new
 * NS_AOMMAPI.CAOMMAPI and forwards its arguments unchanged to the matching _Class method, so
 * instance state never carries from one call to the next. The only state shared across calls is
 * the static mapiSession pointer. GetMAPISession sets that pointer and CloseMAPISession reads it,
 * so the two must be called in that order.
 */
using System.Runtime.InteropServices;
using System.Security;


public unsafe class Module
{
    /// <summary>
    /// Holds the session returned by CAOMMAPI.GetMAPISession and is the pointer CloseMAPISession
    /// later hands back; it stays null until GetMAPISession has run.
    /// </summary>
    private static IMAPISession* mapiSession;

    /// <summary>
    /// MAPI needs MAPIInitialize before any other MAPI call on the thread, and each successful call
    /// is balanced by one MAPIUninitialize; the HRESULT is returned as is.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static int MAPIInitialize(void* init) { return Mapi32.MAPIInitialize(init); }

    [SuppressUnmanagedCodeSecurity]
    public static void MAPIUninitialize() { Mapi32.MAPIUninitialize(); }
    /// <summary>
    /// Memory obtained here belongs to the MAPI allocator and must be released with MAPIFreeBuffer,
    /// not LocalFree or the C runtime free.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static int MAPIAllocateBuffer(uint cbSize, void** lppBuffer) { return Mapi32.MAPIAllocateBuffer(cbSize, lppBuffer); }

    [SuppressUnmanagedCodeSecurity]
    public static uint MAPIFreeBuffer(void* p) { return Mapi32.MAPIFreeBuffer(p); }
    [SuppressUnmanagedCodeSecurity]
    public static int MAPIAdminProfiles(uint ulFlags, IProfAdmin** lppProfAdmin) { return Mapi32.MAPIAdminProfiles(ulFlags, lppProfAdmin); }
    /// <summary>
    /// On success the new session is written through lppSession; a failing HRESULT leaves nothing
    /// for the caller to close.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static int MAPILogonEx(uint ulUIParam, sbyte* lpszProfileName, sbyte* lpszPassword, uint flFlags, IMAPISession** lppSession) { return Mapi32.MAPILogonEx(ulUIParam, lpszProfileName, lpszPassword, flFlags, lppSession); }
    /// <summary>
    /// Passing crowsMax as 0 asks MAPI for every row, and the row set it returns must be released
    /// with FreeProws, which frees each row's values as well as the set.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static int HrQueryAllRows(IMAPITable* ptable, _SPropTagArray* ptaga, _SRestriction* pres, _SSortOrderSet* psos, int crowsMax, _SRowSet** pprows) { return Mapi32.HrQueryAllRows(ptable, ptaga, pres, psos, crowsMax, pprows); }
    [SuppressUnmanagedCodeSecurity]
    public static void FreeProws(_SRowSet* prows) { Mapi32.FreeProws(prows); }
    /// <summary>
    /// The property value is allocated by MAPI and is released with MAPIFreeBuffer once the caller
    /// has read it.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static int HrGetOneProp(IMAPIProp* pmsgstore, uint ulPropTag, _SPropValue** ppprop) { return Mapi32.HrGetOneProp(pmsgstore, ulPropTag, ppprop); }
    /// <summary>
    /// FBinFromHex returns nonzero on success and writes half as many bytes as there are hex digits
    /// into lpb. HexFromBin writes two characters per byte plus a terminator, so 4 input bytes need
    /// a 9-byte sz.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static int FBinFromHex(sbyte* lpsz, byte* lpb) { return Mapi32.FBinFromHex(lpsz, lpb); }
    [SuppressUnmanagedCodeSecurity]
    public static void HexFromBin(byte* pb, int cb, sbyte* sz) { Mapi32.HexFromBin(pb, cb, sz); }
    
    /// <summary>
    /// The buffer must hold the digits plus a terminator: 255 gives "ff" in radix 16 and "255" in
    /// radix 10, while a negative int in radix 2 can need 33 bytes.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static sbyte* _itoa(int value, sbyte* buffer, int radix) { return Msvcrt._itoa(value, buffer, radix); }
    [SuppressUnmanagedCodeSecurity]
    public static sbyte* lstrcpyA(sbyte* destination, sbyte* source) { return Kernel32.lstrcpyA(destination, source); }
    /// <summary>
    /// These C runtime routines work on bytes up to a terminating zero, or up to count bytes for
    /// memcmp and strncmp, and return negative, zero or positive by order.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [SuppressUnmanagedCodeSecurity]
    public static extern int memcmp(void* first, void* second, uint count);
    [DllImport("msvcrt.dll")]
    [SuppressUnmanagedCodeSecurity]
    public static extern int strcmp(sbyte* first, sbyte* second);
    [DllImport("msvcrt.dll")]
    [SuppressUnmanagedCodeSecurity]
    public static extern sbyte* strcat(sbyte* destination, sbyte* source);
    [DllImport("msvcrt.dll")]
    [SuppressUnmanagedCodeSecurity]
    public static extern int strncmp(sbyte* first, sbyte* second, uint count);
    [DllImport("msvcrt.dll")]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint strlen(sbyte* text);
   
    [DllImport("kernel32.dll")]
    [SuppressUnmanagedCodeSecurity]
    public static extern int CloseHandle(void* handle);
    /// <summary>
    /// Failure is reported as INVALID_HANDLE_VALUE, all bits set, rather than a null pointer, and a
    /// handle that opens is released with CloseHandle.
    /// </summary>
    [DllImport("kernel32.dll")]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* CreateFileA(sbyte* fileName, uint desiredAccess, uint shareMode, _SECURITY_ATTRIBUTES* securityAttributes, uint creationDisposition, uint flagsAndAttributes, void* templateFile);
    [DllImport("kernel32.dll")]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* LocalFree(void* memory);
    /// <summary>
    /// When distanceToMoveHigh is null the move is limited to a signed 32-bit offset, and the low
    /// 32 bits of the new position are returned.
    /// </summary>
    [DllImport("kernel32.dll")]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint SetFilePointer(void* file, int distanceToMove, int* distanceToMoveHigh, uint moveMethod);
    /// <summary>
    /// Copies at most maxLength - 1 characters and always terminates the string, so maxLength is the
    /// full size of the destination buffer.
    /// </summary>
    [DllImport("kernel32.dll")]
    [SuppressUnmanagedCodeSecurity]
    public static extern sbyte* lstrcpynA(sbyte* destination, sbyte* source, int maxLength);
    /// <summary>
    /// The copy is allocated with LocalAlloc, which is why LocalFree is declared alongside it for
    /// releasing the result.
    /// </summary>
    [DllImport("shlwapi.dll")]
    [SuppressUnmanagedCodeSecurity]
    public static extern sbyte* StrDupA(sbyte* source);
    
    /// <summary>
    /// A zero return means failure, and with overlapped null, bytesWritten must point at a real
    /// uint to receive the count.
    /// </summary>
    [DllImport("kernel32.dll")]
    [SuppressUnmanagedCodeSecurity]
    public static extern int WriteFile(void* file, void* buffer, uint bytesToWrite, uint* bytesWritten, _OVERLAPPED* overlapped);

    /// <summary>
    /// Marshaling the return as U1 makes callers see a one-byte 0 or 1 rather than a four-byte
    /// BOOL, and the same attribute is used on every bool entry point and parameter here.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool GetPSTpath(sbyte* StoreEntryID, sbyte* PSTPath)
    {
        return new NS_AOMMAPI.CAOMMAPI().GetPSTpath_Class(StoreEntryID, PSTPath);
    }

    public static int GetLengthPSTpath(sbyte* StoreEntryID)
    {
        return new NS_AOMMAPI.CAOMMAPI().GetLengthPSTpath_Class(StoreEntryID);
    }

    public static int RetrieveMAPIProfiles(sbyte* ProfileList)
    {
        return new NS_AOMMAPI.CAOMMAPI().RetrieveMAPIProfiles_Class(ProfileList);
    }

    public static int GetLengthEntryPropertiesID()
    {
        return new NS_AOMMAPI.CAOMMAPI().GetLengthEntryPropertiesID_Class();
    }

    public static int GetLengthFolderEID(uint Property, sbyte* StoreID, sbyte* EntryID)
    {
        return new NS_AOMMAPI.CAOMMAPI().GetLengthFolderEID_Class(Property, StoreID, EntryID);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool GetMsgStoresTable(sbyte* entryPropertiesIDs)
    {
        return new NS_AOMMAPI.CAOMMAPI().GetMsgStoresTable_Class(entryPropertiesIDs);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool ReadMapiPropertyFromFolder(uint Property, sbyte* StoreID, sbyte* EntryID, sbyte* entryFolderIDs)
    {
        return new NS_AOMMAPI.CAOMMAPI().ReadMapiPropertyFromFolder_Class(Property, StoreID, EntryID, entryFolderIDs);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool IsMSPST(sbyte* lpStoreEID)
    {
        return new NS_AOMMAPI.CAOMMAPI().IsMSPST_Class(lpStoreEID);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool IsPropertyInFolder(uint Property, sbyte* StoreID, sbyte* EntryID)
    {
        return new NS_AOMMAPI.CAOMMAPI().IsPropertyInFolder_Class(Property, StoreID, EntryID);
    }

    public static int GetDefaultMAPIProfile(sbyte* DefaultProfile)
    {
        return new NS_AOMMAPI.CAOMMAPI().GetDefaultMAPIProfile_Class(DefaultProfile);
    }

    public static int GetMAPIProfilesSize()
    {
        return new NS_AOMMAPI.CAOMMAPI().GetMAPIProfilesSize_Class();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool WriteIntPropertyToFolder(uint Property, int Value, sbyte* StoreID, sbyte* EntryID)
    {
        return new NS_AOMMAPI.CAOMMAPI().WriteIntPropertyToFolder_Class(Property, Value, StoreID, EntryID);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool WriteStringPropertyToFolder(uint Property, sbyte* Value, sbyte* StoreID, sbyte* EntryID)
    {
        return new NS_AOMMAPI.CAOMMAPI().WriteStringPropertyToFolder_Class(Property, Value, StoreID, EntryID);
    }

    /// <summary>
    /// Takes the folder and root identifiers, five flags and a PST file name in one call; each flag
    /// crosses the boundary as a single byte.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool WritePropertiesToFolder(sbyte* StoreID, sbyte* EntryID, sbyte* RootStoreID, sbyte* RootEntryID, [MarshalAs(UnmanagedType.U1)] bool BackupMyFolder, [MarshalAs(UnmanagedType.U1)] bool ExcludeAttachments, [MarshalAs(UnmanagedType.U1)] bool AddInfo, [MarshalAs(UnmanagedType.U1)] bool IncludeSubfolders, sbyte* PstFile, [MarshalAs(UnmanagedType.U1)] bool DoNotBackup)
    {
        return new NS_AOMMAPI.CAOMMAPI().WritePropertiesToFolder_Class(StoreID, EntryID, RootStoreID, RootEntryID, BackupMyFolder, ExcludeAttachments, AddInfo, IncludeSubfolders, PstFile, DoNotBackup);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool WriteMapiPropertyFromFolder(uint Property, sbyte* Value, sbyte* StoreID, sbyte* EntryID)
    {
        return new NS_AOMMAPI.CAOMMAPI().WriteMapiPropertyFromFolder_Class(Property, Value, StoreID, EntryID);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool DeletePropertyInFolder(uint Property, sbyte* StoreID, sbyte* EntryID)
    {
        return new NS_AOMMAPI.CAOMMAPI().DeletePropertyInFolder_Class(Property, StoreID, EntryID);
    }

    public static int ReadPropertyFromFolderAsInt(uint Property, sbyte* StoreID, sbyte* EntryID)
    {
        return new NS_AOMMAPI.CAOMMAPI().ReadPropertyFromFolderAsInt_Class(Property, StoreID, EntryID);
    }

    public static int ReadPropertyFromFolderAsString(uint Property, sbyte* StoreID, sbyte* EntryID, sbyte* Result)
    {
        return new NS_AOMMAPI.CAOMMAPI().ReadPropertyFromFolderAsString_Class(Property, StoreID, EntryID, Result);
    }

    /// <summary>
    /// Every setting is returned through its own output buffer, including LastDate and FolderSize,
    /// which have no counterpart in WritePropertiesToFolder, and the int result comes straight from
    /// ReadPropertiesFromFolder_Class.
    /// </summary>
    public static int ReadPropertiesFromFolder(sbyte* StoreID, sbyte* EntryID, sbyte* BackupMyFolder, sbyte* ExcludeAttachments, sbyte* AddInfo, sbyte* LastDate, sbyte* FolderSize, sbyte* IncludeSubfolders, sbyte* PstFile, sbyte* DoNotBackup)
    {
        return new NS_AOMMAPI.CAOMMAPI().ReadPropertiesFromFolder_Class(StoreID, EntryID, BackupMyFolder, ExcludeAttachments, AddInfo, LastDate, FolderSize, IncludeSubfolders, PstFile, DoNotBackup);
    }

    /// <summary>
    /// Stores the session in the static field so that a later CloseMAPISession call, made through a
    /// different CAOMMAPI instance, can reach it.
    /// </summary>
    public static void GetMAPISession()
    {
        mapiSession = new NS_AOMMAPI.CAOMMAPI().GetMAPISession();
    }

    /// <summary>
    /// Passes the stored pointer on as it is, which is null if GetMAPISession has not been called
    /// first.
    /// </summary>
    public static void CloseMAPISession()
    {
        new NS_AOMMAPI.CAOMMAPI().CloseMAPISession(mapiSession);
    }

}

namespace NS_AOMMAPI
{
    public unsafe partial class CAOMMAPI
    {

        /// <summary>
        /// Takes no arguments and does no setup of its own, which is what lets each Module entry
        /// point create a throwaway instance per call.
        /// </summary>
        public CAOMMAPI()
        {
        }

    }
}
