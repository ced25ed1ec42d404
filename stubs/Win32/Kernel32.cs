// Stand-in for kernel32.dll: the calls the product makes, done with Mono's own facilities.
// Named events live inside the process: one EventWaitHandle per name, whose raw handle is what
// CreateEvent/OpenEvent return, so a caller may put it into a WaitHandle and wait on it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

public static unsafe class Kernel32
{
    static readonly Dictionary<string, EventWaitHandle> byName = new Dictionary<string, EventWaitHandle>();
    static readonly Dictionary<IntPtr, EventWaitHandle> byHandle = new Dictionary<IntPtr, EventWaitHandle>();

    public static bool QueryPerformanceCounter(out long count) { count = Stopwatch.GetTimestamp(); return true; }

    public static bool QueryPerformanceFrequency(out long freq) { freq = Stopwatch.Frequency; return true; }

    public static IntPtr CreateEvent(uint attributes, bool manualReset, bool initialState, string name)
    {
        lock (byName)
        {
            EventWaitHandle ev;
            if (name != null && byName.TryGetValue(name, out ev))
                return ev.SafeWaitHandle.DangerousGetHandle();
            ev = new EventWaitHandle(initialState, manualReset ? EventResetMode.ManualReset : EventResetMode.AutoReset);
            if (name != null) byName[name] = ev;
            IntPtr handle = ev.SafeWaitHandle.DangerousGetHandle();
            byHandle[handle] = ev;
            return handle;
        }
    }

    /// <summary>IntPtr.Zero when no event of that name was created in this process.</summary>
    public static IntPtr OpenEvent(uint desiredAccess, bool inheritHandle, string name)
    {
        lock (byName)
        {
            EventWaitHandle ev;
            return name != null && byName.TryGetValue(name, out ev) ? ev.SafeWaitHandle.DangerousGetHandle() : IntPtr.Zero;
        }
    }

    public static void* OpenEventA(uint desiredAccess, int inheritHandle, sbyte* name)
    {
        return (void*)OpenEvent(desiredAccess, inheritHandle != 0, new string(name));
    }

    public static bool SetEvent(IntPtr handle)
    {
        EventWaitHandle ev;
        lock (byName)
            if (!byHandle.TryGetValue(handle, out ev)) return false;
        return ev.Set();
    }

    public static int SetEvent(void* handle) { return SetEvent((IntPtr)handle) ? 1 : 0; }

    /// <summary>Events stay alive for the process: a WaitHandle built on the raw handle may still use it.</summary>
    public static bool CloseHandle(IntPtr handle) { lock (byName) return byHandle.ContainsKey(handle); }

    public static int CloseHandle(void* handle) { return CloseHandle((IntPtr)handle) ? 1 : 0; }

    public static int GetDiskFreeSpaceExA(sbyte* directory, _ULARGE_INTEGER* freeToCaller, _ULARGE_INTEGER* total, _ULARGE_INTEGER* totalFree)
    {
        try
        {
            DriveInfo drive = new DriveInfo(Path.GetFullPath(new string(directory)));
            if (freeToCaller != null) freeToCaller->QuadPart = (ulong)drive.AvailableFreeSpace;
            if (total != null) total->QuadPart = (ulong)drive.TotalSize;
            if (totalFree != null) totalFree->QuadPart = (ulong)drive.TotalFreeSpace;
            return 1;
        }
        catch (Exception) { return 0; }
    }

    /// <summary>Copies the terminated string, terminator included.</summary>
    public static sbyte* lstrcpyA(sbyte* dest, sbyte* src)
    {
        int i = 0;
        do dest[i] = src[i]; while (src[i++] != 0);
        return dest;
    }

    /// <summary>The one module loaded here is MAPI's resource module (MAPIR.DLL, its strings in User32.LoadString);
    /// IntPtr.Zero for any other, as for a module that is absent.</summary>
    public static IntPtr GetModuleHandle(string moduleName)
    {
        return string.Equals(moduleName, "MAPIR.DLL", StringComparison.OrdinalIgnoreCase) ? User32.MapiResources : IntPtr.Zero;
    }
}

[StructLayout(LayoutKind.Sequential)]
public struct _ULARGE_INTEGER { public ulong QuadPart; }

[StructLayout(LayoutKind.Sequential)]
public unsafe struct _SECURITY_ATTRIBUTES { public uint nLength; public void* lpSecurityDescriptor; public int bInheritHandle; }

[StructLayout(LayoutKind.Sequential)]
public unsafe struct _OVERLAPPED { public UIntPtr Internal; public UIntPtr InternalHigh; public uint Offset; public uint OffsetHigh; public void* hEvent; }

/// <summary>Stand-in for msvcrt's _itoa, which libc lacks (Mono maps the other msvcrt imports to libc).</summary>
public static unsafe class Msvcrt
{
    public static sbyte* _itoa(int value, sbyte* buffer, int radix)
    {
        string s = radix == 10 ? value.ToString() : Convert.ToString(value, radix);
        for (int i = 0; i < s.Length; i++) buffer[i] = (sbyte)s[i];
        buffer[s.Length] = 0;
        return buffer;
    }
}
