internal class Module
{
    /// <summary>
    /// These are native entry points called with no marshalling and no security stack walk; the
    /// caller owns every pointer and buffer.
    /// </summary>
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe uint MAPIFreeBuffer(void* p0) { return Mapi32.MAPIFreeBuffer(p0); }

    /// <summary>
    /// A property returned here is allocated by MAPI and must be freed with MAPIFreeBuffer.
    /// </summary>
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe int HrGetOneProp(IMAPIProp* p0, uint p1, _SPropValue** p2) { return Mapi32.HrGetOneProp(p0, p1, p2); }

    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe void FreeProws(_SRowSet* p0) { Mapi32.FreeProws(p0); }

    /// <summary>
    /// A row set returned here must be freed with FreeProws, not with MAPIFreeBuffer.
    /// </summary>
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe int HrQueryAllRows(IMAPITable* p0, _SPropTagArray* p1, _SRestriction* p2, _SSortOrderSet* p3, int p4, _SRowSet** p5) { return Mapi32.HrQueryAllRows(p0, p1, p2, p3, p4, p5); }

    [System.Runtime.InteropServices.DllImport("msvcrt.dll")]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe extern int memcmp(void* p0, void* p1, uint p2);

    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe int SetEvent(void* p0) { return Kernel32.SetEvent(p0); }

    /// <summary>
    /// The name passed is an ANSI, null-terminated string; a null return means the event was not
    /// opened, and a handle that was opened is closed with CloseHandle.
    /// </summary>
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe void* OpenEventA(uint p0, int p1, sbyte* p2) { return Kernel32.OpenEventA(p0, p1, p2); }

    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe int MAPIAllocateBuffer(uint p0, void** p1) { return Mapi32.MAPIAllocateBuffer(p0, p1); }

    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe int HrSetOneProp(IMAPIProp* p0, _SPropValue* p1) { return Mapi32.HrSetOneProp(p0, p1); }

    [System.Runtime.InteropServices.DllImport("msvcrt.dll")]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe extern uint strlen(sbyte* p0);

    [System.Runtime.InteropServices.DllImport("msvcrt.dll")]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe extern sbyte* strcat(sbyte* p0, sbyte* p1);

    [System.Runtime.InteropServices.DllImport("msvcrt.dll")]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe extern int strcmp(sbyte* p0, sbyte* p1);

    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe int MAPIAdminProfiles(uint p0, IProfAdmin** p1) { return Mapi32.MAPIAdminProfiles(p0, p1); }

    /// <summary>
    /// Each successful MAPIInitialize must be matched by one MAPIUninitialize on the same thread.
    /// </summary>
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe int MAPIInitialize(void* p0) { return Mapi32.MAPIInitialize(p0); }

    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static void MAPIUninitialize() { Mapi32.MAPIUninitialize(); }

    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe int MAPILogonEx(uint p0, sbyte* p1, sbyte* p2, uint p3, IMAPISession** p4) { return Mapi32.MAPILogonEx(p0, p1, p2, p3, p4); }

    /// <summary>
    /// Writes two hex characters per input byte plus a terminator, so the output buffer needs
    /// 2*count+1 bytes; 16 bytes need 33.
    /// </summary>
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe void HexFromBin(byte* p0, int p1, sbyte* p2) { Mapi32.HexFromBin(p0, p1, p2); }

    /// <summary>
    /// The path is an ANSI string; a zero return means failure, and sizes are 64-bit byte counts.
    /// </summary>
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe int GetDiskFreeSpaceExA(sbyte* p0, _ULARGE_INTEGER* p1, _ULARGE_INTEGER* p2, _ULARGE_INTEGER* p3) { return Kernel32.GetDiskFreeSpaceExA(p0, p1, p2, p3); }

    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static unsafe int CloseHandle(void* p0) { return Kernel32.CloseHandle(p0); }
}
