namespace PSTStationBackup
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /*----- class ToolBox --------------*/
    
    /// <summary>
    /// This class represent a container of convertion routines
    /// </summary>

    public class ToolBox
    {
        private WeltaLio.FensaVik AOMTrace;
        public static PSTStationBackup.ToolBox toolbox;

        public ToolBox(WeltaLio.FensaVik AOMTrace)
        {
            this.AOMTrace = AOMTrace;
            // Only the first ToolBox built becomes the shared static instance; later ones leave it
            // unchanged.
            if (toolbox == null)
            {
                toolbox = this;
            }
        }

        /// <summary>
        /// Reverse the oder of bytes in the passed array
        /// </summary>
        /// <param name="inBuff">In input the allocated array of bytes</param>
        /// <returns>Returns the passed bytes array in the reverse order</returns>
        public byte[] Reverse(byte[] inBuff)
        {
            try
            {
                // Null input returns null; an empty input gives an empty array, which the ToInt
                // and ToUInt callers pad to zero.
                if (inBuff != null)
                {
                    byte[] reversed = new byte[inBuff.Length];
                    reversed.Initialize();
                    // The bytes are copied before reversing, so the caller's array is left
                    // unchanged.
                    Buffer.BlockCopy(inBuff, 0, reversed, 0, inBuff.Length);
                    Array.Reverse(reversed);
                    return reversed;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Convert a byte array (maxlength 4 bytes) to an int
        /// </summary>
        /// <param name="inBuff">In input the array of bytes</param>
        /// <returns>int</returns>
        public int ToInt32(byte[] inBuff)
        {
            int index;
            // After reversing, a big-endian input becomes little-endian for BitConverter on x86.
            // Example: {0x01, 0x02} becomes {0x02, 0x01, 0, 0}, which gives 0x0102 = 258.
            inBuff = this.Reverse(inBuff);
            // Inputs shorter than 4 bytes are padded with zero high bytes; longer inputs use only
            // their first 4 reversed bytes.
            if (inBuff.Length < 4)
            {
                byte[] padded = new byte[4];
                padded.Initialize();
                index = 0;
                if (0 < inBuff.Length)
                {
                    do
                    {
                        padded[index] = inBuff[index];
                        index++;
                    }
                    while (index < inBuff.Length);
                }
                return BitConverter.ToInt32(padded, 0);
            }
            return BitConverter.ToInt32(inBuff, 0);
        }

        /// <summary>
        /// Convert a byte array (max length to 8 bytes) to an int64 integer
        /// </summary>
        /// <param name="inBuff">In input the array of bytes</param>
        /// <returns>long</returns>
        public long ToInt64(byte[] inBuff)
        {
            int index;
            inBuff = this.Reverse(inBuff);
            // The input is padded to 8 bytes in the same way, so {0x01} gives 1.
            if (inBuff.Length < 8)
            {
                byte[] padded = new byte[8];
                padded.Initialize();
                index = 0;
                if (0 < inBuff.Length)
                {
                    do
                    {
                        padded[index] = inBuff[index];
                        index++;
                    }
                    while (index < inBuff.Length);
                }
                return BitConverter.ToInt64(padded, 0);
            }
            return BitConverter.ToInt64(inBuff, 0);
        }

        /// <summary>
        /// Convert a byte array to an unsigned int64 integer
        /// </summary>
        /// <param name="inBuff">In input the array of bytes</param>
        /// <returns>ulong</returns>
        public ulong ToUInt64(byte[] inBuff)
        {
            int index;
            inBuff = this.Reverse(inBuff);
            // Same padding as ToInt64, but read unsigned, so {0xFF x8} gives ulong.MaxValue and
            // not -1.
            if (inBuff.Length < 8)
            {
                byte[] padded = new byte[8];
                padded.Initialize();
                index = 0;
                if (0 < inBuff.Length)
                {
                    do
                    {
                        padded[index] = inBuff[index];
                        index++;
                    }
                    while (index < inBuff.Length);
                }
                return BitConverter.ToUInt64(padded, 0);
            }
            return BitConverter.ToUInt64(inBuff, 0);
        }

        /// <summary>
        /// Convert an unsigned int 64 integer to a byta array of 8 bytes
        /// </summary>
        /// <param name="value">In input the unsigned integer to convert</param>
        /// <returns>array of bytes</returns>
        public byte[] ToByte(ulong value)
        {
            byte[] bytes = new byte[8];
            bytes.Initialize();
            // Writes big-endian, most significant byte first, the inverse of ToUInt64. Example:
            // 0x0102 gives {0,0,0,0,0,0,0x01,0x02}.
            bytes[0] = (byte)(value >> 0x38);
            bytes[1] = (byte)(value >> 0x30);
            bytes[2] = (byte)(value >> 40);
            bytes[3] = (byte)(value >> 0x20);
            bytes[4] = (byte)(value >> 0x18);
            bytes[5] = (byte)(value >> 0x10);
            bytes[6] = (byte)(value >> 8);
            bytes[7] = (byte)value;
            return bytes;
        }
    }
}
