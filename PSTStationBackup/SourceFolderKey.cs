/*
 * Keys source folders by their entry ID written as hex. SourceFolderKey turns its binary ID into
 * that string, and SourceFolderKeyContainer stores each key under it in a Hashtable. A key whose
 * hex string is already present is not stored again; the error is traced and then dropped.
 */
namespace PSTStationBackup
{
    using System;
    using System.Runtime.Remoting;

    /* ---------- class SourceFolderKey ----------*/
    
    /// <summary>
    /// Kept for the migration tool (key for each source folder)
    /// </summary>

    public class SourceFolderKey
    {
        public WeltaLio.FensaVik AOMTrace;
        public _SBinary  _SourceEID;
        public ulong     _LastModificationDate;
        public byte []   _LastModificationDateBinary;

        public SourceFolderKey(WeltaLio.FensaVik AOMTrace)
        {
            this.AOMTrace = AOMTrace;
            // Starts as eight zero bytes, the width of a ulong.
            byte [] zeroDate = new byte[8];
            zeroDate.Initialize();
            this._LastModificationDateBinary = zeroDate;
        }

        /// <summary>
        /// The key of the source folder: its entry ID in hex
        /// </summary>
        public unsafe string ToString(WeltaLio.FensaVik AOMTrace)
        {
            // HexFromBin writes two characters per byte plus a terminating zero: cb = 3 needs 7
            // bytes and gives a 6-digit string.
            sbyte* hex = stackalloc sbyte[(int)(2 * this._SourceEID.cb + 1)];
            Module.HexFromBin(this._SourceEID.lpb, (int)this._SourceEID.cb, hex);
            return new string(hex);
        }
    }

    /* ---------- class SourceFolderKeyContainer ----------*/

    /// <summary>
    /// Kept for the migration tool (container of SourceFolderKeys)
    /// </summary>

    public class SourceFolderKeyContainer : System.Collections.Hashtable
    {
        private WeltaLio.FensaVik AOMTrace;

        public SourceFolderKeyContainer(WeltaLio.FensaVik AOMTrace)
        {
            this.AOMTrace = AOMTrace;
        }

        public int AddKey(PSTStationBackup.SourceFolderKey key)
        {
            this.AOMTrace.TRACE_ENTER();
            try
            {
                if (key != null)
                {
                    this.Contains(key.ToString(AOMTrace));
                    // The hex key is computed again for Add, and the method returns 0 whether or
                    // not the key was stored.
                    this.Add(key.ToString(AOMTrace), key);
                }
            }
            catch(Exception e)
            {
                this.AOMTrace.TRACE_ERROR(e.Message);
            }
            this.AOMTrace.TRACE_EXIT();
            return 0;
        }

        /// <summary>
        /// Delegates unchanged, so string keys hash as usual.
        /// </summary>
        protected override int GetHash(object obj)
        {
            return base.GetHash(obj);
        }
    }
}
