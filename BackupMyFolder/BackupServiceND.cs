using System.Text;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using System.IO;
using WeltaLio;
using System.Timers;


namespace BackupMyFolder
{
    /// <summary>
    /// Lets a tree refresh be passed to Control.Invoke from a non-UI thread.
    /// </summary>
    delegate void RefreshTreeViewDelegate();
    /// <summary>
    /// This defines the structure to fill before calling EnumFolder. It's a copy of PSE_ENTRYPARAMS
    /// </summary>
    public struct EntryParamsMAPIFullPST
    {
        /// <summary>
        /// Store entryID
        /// </summary>
        public StringBuilder StoreEntryID;
        /// <summary>
        /// Root folder entryID
        /// </summary>
        public StringBuilder rootEntryID;
        /// <summary>
        /// Path to the PST file
        /// </summary>
        public string path;
        /// <summary>
        /// MAPI Folder
        /// </summary>
        public MAPIFolder Mfolder;
    }
}
