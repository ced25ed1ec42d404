using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BackupMyFolder
{
    /// <summary>
    /// The AOMMAPI.DLL declarations are managed forwards into AOMMAPI's Module. This does for them
    /// what P/Invoke did with a StringBuilder argument: its text goes in as an ANSI string in a
    /// buffer of Capacity + 1 bytes, and what the call left there comes back into it. A null
    /// StringBuilder is a null pointer.
    /// </summary>
    internal sealed unsafe class AnsiBuffer : IDisposable
    {
        private readonly StringBuilder text;
        private readonly IntPtr buffer;

        public AnsiBuffer(StringBuilder text)
        {
            this.text = text;
            if (text == null)
                return;
            byte[] bytes = Encoding.Default.GetBytes(text.ToString());
            byte[] zeroed = new byte[Math.Max(text.Capacity, bytes.Length) + 1];
            bytes.CopyTo(zeroed, 0);
            buffer = Marshal.AllocHGlobal(zeroed.Length);
            Marshal.Copy(zeroed, 0, buffer, zeroed.Length);
        }

        public static implicit operator sbyte*(AnsiBuffer ansi)
        {
            return (sbyte*)ansi.buffer;
        }

        public void Dispose()
        {
            if (text == null)
                return;
            text.Length = 0;
            text.Append(Marshal.PtrToStringAnsi(buffer));
            Marshal.FreeHGlobal(buffer);
        }
    }
}
