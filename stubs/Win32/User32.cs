// Stand-in for user32.dll: the calls the product makes.
using System;
using System.Text;

public static class User32
{
    /// <summary>The handle of MAPI's resource module (MAPIR.DLL), which belongs to the MAPI host.</summary>
    public static readonly IntPtr MapiResources = new IntPtr(0x4D415052);

    /// <summary>MAPIR.DLL's string 3099: the filter of a dialog that picks a PST file, its parts separated by \x1.</summary>
    const string PstFilter = "Personal Folders (*.pst)\x1*.pst\x1";

    /// <summary>
    /// Loads a string from a module's string table into lpBuffer (nBufferMax - 1 characters at most) and
    /// returns its length. The one string here is MAPIR.DLL's 3099; for any other, as for a string that is
    /// not found, nothing is copied and 0 is returned.
    /// </summary>
    public static int LoadString(IntPtr hInstance, uint uID, StringBuilder lpBuffer, int nBufferMax)
    {
        string text = hInstance == MapiResources && uID == 3099 ? PstFilter : "";
        lpBuffer.Length = 0;
        lpBuffer.Append(text, 0, Math.Min(text.Length, nBufferMax - 1));
        return lpBuffer.Length;
    }
}
