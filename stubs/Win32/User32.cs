// Stand-in for user32.dll: the calls the product makes.
using System;
using System.Text;

public static class User32
{
    /// <summary>
    /// Loads a string from a module's string table. No Windows module is loaded here
    /// (Kernel32.GetModuleHandle gives IntPtr.Zero), so, as for a string that is not found, nothing
    /// is copied and 0 is returned.
    /// </summary>
    public static int LoadString(IntPtr hInstance, uint uID, StringBuilder lpBuffer, int nBufferMax)
    {
        if (lpBuffer != null) lpBuffer.Length = 0;
        return 0;
    }
}
