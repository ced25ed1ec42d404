using System.Text;

namespace BackupMyFolder
{
    /// <summary>
    /// Data storage class for the backup settings and state of a folder
    /// </summary>
    class BackupMyFolderDataClass
    {

        /// <summary>
        /// Store, entry and root entry IDs stay null until assigned, so a reader must check for
        /// null before using them.
        /// </summary>
        public StringBuilder storeID = null;
        public StringBuilder entryID = null;
        public StringBuilder rootEntryID = null;
  
	    public  bool		isBackuped = false;
	    public  bool		isSetDoNotBackuped=false; 
	    public  bool		exclude=false ;
        public bool allow = false;
	    public  bool		includeSubfolders=false ;
	    public  string		pstFile ;
	    public  string		date ;
	    public  string		size ;
        /// <summary>
        /// Unlike the other flags, bInherit has no initializer, so it starts false by default.
        /// </summary>
        public  bool bInherit;
    }
}
