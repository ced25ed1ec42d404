// Stand-in for advapi32.dll: the SID calls the product makes (string SID to binary SID, its length, and
// the account name of a well-known SID), done in managed code. Binary SIDs are laid out as on Windows:
// revision, sub-authority count, 6-byte identifier authority (big-endian), 32-bit sub-authorities.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

public static class Advapi32
{
    public const int ERROR_INSUFFICIENT_BUFFER = 122;
    public const int ERROR_INVALID_SID = 1337;
    public const int ERROR_NONE_MAPPED = 1332;
    public const int SidTypeWellKnownGroup = 5;

    // The well-known SIDs this machine names, with the account name Windows gives them (no domain).
    static readonly Dictionary<string, string> wellKnown = new Dictionary<string, string> { { "S-1-1-0", "Everyone" } };

    /// <summary>The SID is allocated with Marshal.AllocHGlobal (LocalAlloc's counterpart).</summary>
    public static bool ConvertStringSidToSid(string stringSid, out IntPtr sid)
    {
        sid = IntPtr.Zero;
        string[] parts = stringSid == null ? new string[0] : stringSid.ToUpperInvariant().Split('-');
        ulong authority;
        if (parts.Length < 3 || parts.Length > 18 || parts[0] != "S" || parts[1] != "1" || !ulong.TryParse(parts[2], out authority) || authority >= 1UL << 48)
            return Fail(ERROR_INVALID_SID);
        byte[] bytes = new byte[8 + 4 * (parts.Length - 3)];
        bytes[0] = 1;
        bytes[1] = (byte)(parts.Length - 3);
        for (int i = 0; i < 6; i++)
            bytes[2 + i] = (byte)(authority >> (8 * (5 - i)));
        for (int i = 3; i < parts.Length; i++)
        {
            uint sub;
            if (!uint.TryParse(parts[i], out sub))
                return Fail(ERROR_INVALID_SID);
            BitConverter.GetBytes(sub).CopyTo(bytes, 8 + 4 * (i - 3));
        }
        sid = Marshal.AllocHGlobal(bytes.Length);
        Marshal.Copy(bytes, 0, sid, bytes.Length);
        return true;
    }

    public static int GetLengthSid(IntPtr sid) { return 8 + 4 * Marshal.ReadByte(sid, 1); }

    /// <summary>Names a well-known SID. Too small a buffer: false, ERROR_INSUFFICIENT_BUFFER and the sizes needed.</summary>
    public static bool LookupAccountSid(string systemName, byte[] sid, StringBuilder name, ref uint cchName, StringBuilder domain, ref uint cchDomain, out int use)
    {
        use = 0;
        string account;
        if (sid == null || sid.Length < 8 || !wellKnown.TryGetValue(ToString(sid), out account))
            return Fail(ERROR_NONE_MAPPED);
        if (cchName <= account.Length)
        {
            cchName = (uint)account.Length + 1;
            cchDomain = 1;
            return Fail(ERROR_INSUFFICIENT_BUFFER);
        }
        name.Length = 0;
        name.Append(account);
        domain.Length = 0;
        cchName = (uint)account.Length;
        cchDomain = 0;
        use = SidTypeWellKnownGroup;
        return true;
    }

    static string ToString(byte[] sid)
    {
        ulong authority = 0;
        for (int i = 2; i < 8; i++)
            authority = (authority << 8) | sid[i];
        StringBuilder text = new StringBuilder("S-" + sid[0] + "-" + authority);
        for (int i = 0; i < sid[1] && 12 + 4 * i <= sid.Length; i++)
            text.Append("-" + BitConverter.ToUInt32(sid, 8 + 4 * i));
        return text.ToString();
    }

    // What SetLastError does for a P/Invoke: the error Marshal.GetLastWin32Error() then returns.
    static bool Fail(int error)
    {
        typeof(Marshal).GetMethod("SetLastWin32Error", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(null, new object[] { error });
        return false;
    }
}
