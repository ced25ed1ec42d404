/*
 * Holds per-folder options with no behaviour: a target path string and five flags, which default
 * to null and false.
 */
namespace PSTStationBackup
{
    public class FolderParams
    {
        public string _PSTTarget;
        public bool _recurseSubFolders;
        public bool _noBackup;
        public bool _deleteAttachments;
        public bool _addInfos;
        public bool _backupMyFolder;
    }

}
