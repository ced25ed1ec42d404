using System.Text;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using WeltaLio;
using System.Timers;


namespace BackupMyFolder
{
    /// <summary>
    /// This defines the structure to fill before calling EnumFolder. It's a copy of PSE_ENTRYPARAMS
    /// </summary>
    public struct EntryParamsFolders
    {
        /// <summary>
        /// Folder entryID
        /// </summary>
        public StringBuilder entryID;
        /// <summary>
        /// Store entry ID
        /// </summary>
        public StringBuilder StoreEntryID;
        /// <summary>
        /// Root folder entryID
        /// </summary>
        public StringBuilder rootEntryID;
        /// <summary>
        /// Folder path
        /// </summary>
        public string path;
    }

}
