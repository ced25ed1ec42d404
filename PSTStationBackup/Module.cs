/// <summary>
/// Gives the rest of the code static entry points into MAPI, Kernel32 and the C runtime. Most
/// methods forward their arguments unchanged to the same-named member of Mapi32 or Kernel32 and
/// return its result, while four bind straight to msvcrt.dll through DllImport. Each one carries
/// SuppressUnmanagedCodeSecurity, which skips the runtime's security stack walk on the unmanaged
/// call. Buffers handed out by the MAPI calls stay owned by the caller and must be released with
/// the matching free routine.
/// </summary>
internal class Module
{
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe uint MAPIFreeBuffer(void* buffer) { return Mapi32.MAPIFreeBuffer(buffer); }

    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe int HrGetOneProp(IMAPIProp* mapiProp, uint propTag, _SPropValue** propValue) { return Mapi32.HrGetOneProp(mapiProp, propTag, propValue); }

    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe void FreeProws(_SRowSet* rows) { Mapi32.FreeProws(rows); }

    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe int HrQueryAllRows(IMAPITable* table, _SPropTagArray* propTags, _SRestriction* restriction, _SSortOrderSet* sortOrder, int maxRows, _SRowSet** rows) { return Mapi32.HrQueryAllRows(table, propTags, restriction, sortOrder, maxRows, rows); }

    [System.Runtime.InteropServices.DllImport("msvcrt.dll")]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe extern int memcmp(void* first, void* second, uint count);

    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe int SetEvent(void* eventHandle) { return Kernel32.SetEvent(eventHandle); }

    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe void* OpenEventA(uint desiredAccess, int inheritHandle, sbyte* name) { return Kernel32.OpenEventA(desiredAccess, inheritHandle, name); }

    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe int MAPIAllocateBuffer(uint size, void** buffer) { return Mapi32.MAPIAllocateBuffer(size, buffer); }

    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe int HrSetOneProp(IMAPIProp* mapiProp, _SPropValue* propValue) { return Mapi32.HrSetOneProp(mapiProp, propValue); }

    [System.Runtime.InteropServices.DllImport("msvcrt.dll")]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe extern uint strlen(sbyte* text);

    [System.Runtime.InteropServices.DllImport("msvcrt.dll")]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe extern sbyte* strcat(sbyte* destination, sbyte* source);

    [System.Runtime.InteropServices.DllImport("msvcrt.dll")]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe extern int strcmp(sbyte* first, sbyte* second);

    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe int MAPIAdminProfiles(uint flags, IProfAdmin** profAdmin) { return Mapi32.MAPIAdminProfiles(flags, profAdmin); }

    /// <summary>
    /// MAPIInitialize must succeed before any other MAPI call here, and each success is paired with
    /// one MAPIUninitialize on the same thread.
    /// </summary>
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe int MAPIInitialize(void* mapiInit) { return Mapi32.MAPIInitialize(mapiInit); }

    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static void MAPIUninitialize() { Mapi32.MAPIUninitialize(); }

    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe int MAPILogonEx(uint uiParam, sbyte* profileName, sbyte* password, uint flags, IMAPISession** session) { return Mapi32.MAPILogonEx(uiParam, profileName, password, flags, session); }

    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe void HexFromBin(byte* bytes, int count, sbyte* hex) { Mapi32.HexFromBin(bytes, count, hex); }

    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe int GetDiskFreeSpaceExA(sbyte* directory, _ULARGE_INTEGER* freeBytesAvailable, _ULARGE_INTEGER* totalBytes, _ULARGE_INTEGER* totalFreeBytes) { return Kernel32.GetDiskFreeSpaceExA(directory, freeBytesAvailable, totalBytes, totalFreeBytes); }

    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe int CloseHandle(void* handle) { return Kernel32.CloseHandle(handle); }
}
