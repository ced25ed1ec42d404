using System;
using System.Data;
using System.Text;
using WeltaLio;
using PSTStationCore;

namespace BackupMyFolder
{
    /// <summary>
    /// Class used to parse the properties binded to a folder
    /// </summary>
    public class FolderProperties
    {
        /// <summary>
        /// Private so instances come only from ReadPropertiesFromFolder.
        /// </summary>
        private FolderProperties()
        {
        }

        /// <summary>
        /// Read folder properties from a folder, given AOMTrace, folder EntryID and store EntryID
        /// </summary>
        /// <param name="AOMTrace">AOMTrace object used to trace</param>
        /// <param name="folderEntryID">Folder EntryID</param>
        /// <param name="storeEID">Store EntryID</param>
        /// <returns>Folder Properties</returns>
        public static FolderProperties ReadPropertiesFromFolder(FensaVik AOMTrace, StringBuilder folderEntryID, StringBuilder storeEID)
        {
            FolderProperties currentFolderProperties = new FolderProperties();
            byte[] bMustbak = new byte[10];
            byte[] bExcludeAttach = new byte[10];
            byte[] bAddInfo = new byte[10];
            byte[] sLastDate = new byte[255];
            byte[] sFolderSize = new byte[255];
            byte[] IncludeSub = new byte[10];
            byte[] ResetFolder = new byte[10];
            byte[] AllowResetPST = new byte[10];
            byte[] sPstFile = new byte[255];
            byte[] bNotToBak = new byte[10];

            // The caller's StringBuilders are stored by reference, so later changes to them show
            // through these fields.
            currentFolderProperties.storeEID = storeEID;
            currentFolderProperties.folderEID = folderEntryID;

            // Read all binary properties fill them, 
            BMFOptions.ReadPropertiesFromFolder(storeEID, folderEntryID, bMustbak, bExcludeAttach, bAddInfo, sLastDate, sFolderSize, IncludeSub, sPstFile, bNotToBak);

            // Decode each property
            string sMustbak = "";
            string sExcludeAttach = "";
            string sAddInfo = "";
            string sIncludeSub = "";
            string sNotToBak = "";

            try
            {
                // Must be backedup
                sMustbak += (char)bMustbak[0];
                // Only the first byte is read; any character other than a digit throws
                // FormatException and leaves the flag false, so a zero byte (property absent)
                // counts as "no".
                if (int.Parse(sMustbak) == 1)
                    currentFolderProperties.bBackupMyFolder = true;
                else
                    currentFolderProperties.bBackupMyFolder = false;

            }
            catch (FormatException e)
            {
                currentFolderProperties.bBackupMyFolder = false;
                AOMTrace.TRACE("Exception " + e.ToString());
            }

            AOMTrace.TRACE("The PR_BACKUPMYFOLDER property: " + currentFolderProperties.bBackupMyFolder);


            try
            {
                // Exclude attachements
                sExcludeAttach += (char)bExcludeAttach[0];
                if (int.Parse(sExcludeAttach) == 1)
                    currentFolderProperties.bExcludeAttachments = true;
                else
                    currentFolderProperties.bExcludeAttachments = false;

            }
            catch (FormatException e)
            {
                currentFolderProperties.bExcludeAttachments = false;
                AOMTrace.TRACE("Exception " + e.ToString());
            }

            AOMTrace.TRACE("The PR_BACKUPMYFOLDER_EXCLUDEATT property: " + currentFolderProperties.bExcludeAttachments);


            try
            {
                // Add folder information in PST
                sAddInfo += (char)bAddInfo[0];
                if (int.Parse(sAddInfo) == 1)
                    currentFolderProperties.bAddInfo = true;
                else
                    currentFolderProperties.bAddInfo = false;
            }
            catch (FormatException e)
            {
                currentFolderProperties.bAddInfo = false;
                AOMTrace.TRACE("Exception " + e.ToString());
            }

            AOMTrace.TRACE("The PR_BACKUPMYFOLDER_ADDINFO property: " + currentFolderProperties.bAddInfo);

            // Last backup date
            AOMTrace.TRACE("Read LastDate property from last log");
            // The last backup date comes from the most recent log, not from the folder, so every
            // folder reports the same date.
            Log lastLog = Log.GetLastLog(AOMTrace);
            if (lastLog != null)
            {
                // StopRun is taken as a tick count; zero gives DateTime.MinValue, which is shown
                // as "Unknown".
                DateTime dtLastBackup = new DateTime(lastLog.StopRun);
                if (dtLastBackup != DateTime.MinValue)
                    currentFolderProperties.sLastDate = dtLastBackup.ToShortDateString() + " " + dtLastBackup.ToShortTimeString();
                else
                    currentFolderProperties.sLastDate = "Unknown";
            }
            else
            {
                currentFolderProperties.sLastDate = "Unknown";
            }

            AOMTrace.TRACE("LastDate property: " + currentFolderProperties.sLastDate);

            // Folder size
            AOMTrace.TRACE("Read FolderSize property from last FolderDetail");
            // Starts null on every call, so the PST path is always fetched from the store below
            // before the history lookup.
            StringBuilder sPSTPath = null;

            // first try to get the folder size from FolderDetail
            DataSet ds = LogPSTFolderDetail.GetFolderDetailList(AOMTrace);
            // if there s history
            if (ds != null && ds.Tables.Count > 0)
            {
                // if we don t know the PST path, get it from mapi
                if (sPSTPath == null)
                {
                    AOMTrace.TRACE("Search PSTPath with AOMMAPI because it is not in the backup list");
                    // get pst path
                    int nLength = Connect.GetLengthPSTpath(storeEID);

                    AOMTrace.TRACE("Length of PST file path :" + nLength);

                    if (nLength != 0)
                    {
                        // A zero length skips the lookup; the path then stays null and the size
                        // is unknown (-1).
                        sPSTPath = new StringBuilder(nLength);

                        if (!Connect.GetPSTpath(storeEID, sPSTPath))
                            AOMTrace.TRACE("Unable to get PST path");
                    }
                }

                if (sPSTPath != null && sPSTPath.Length > 0)
                {
                    // Single quotes are doubled so a path or EntryID holding a quote cannot break
                    // the DataTable filter expression.
                    DataRow[] rows = ds.Tables[0].Select("PSTName='" + sPSTPath.ToString().Replace("'", "''") + "' AND FolderEID='" + folderEntryID.ToString().Replace("'", "''") + "'");
                    if (rows.Length > 0)
                    {
                        string sSize = rows[0]["FolderSize"].ToString();
                        try
                        {
                            // A size that is not a valid int, or exceeds int range, falls to the
                            // catch and reads as 0.
                            currentFolderProperties.lFolderSize = int.Parse(sSize);
                        }
                        catch
                        {
                            currentFolderProperties.lFolderSize = 0;
                        }
                    }
                    else
                        currentFolderProperties.lFolderSize = -1;
                }
                else
                    currentFolderProperties.lFolderSize = -1;
            }
            else
                currentFolderProperties.lFolderSize = -1;

            AOMTrace.TRACE("The FolderSize property: " + currentFolderProperties.lFolderSize);


            try
            {
                // Do include sub folders
                sIncludeSub += (char)IncludeSub[0];
                if (int.Parse(sIncludeSub) == 1)
                    currentFolderProperties.bIncludeSubfolders = true;
                else
                    currentFolderProperties.bIncludeSubfolders = false;
            }
            catch (FormatException e)
            {
                currentFolderProperties.bIncludeSubfolders = false;
                AOMTrace.TRACE("Exception " + e.ToString());
            }

            AOMTrace.TRACE("The PR_BACKUPMYFOLDER_INCLUDESUB property: " + currentFolderProperties.bIncludeSubfolders);

            // A zero first byte means no PST file was set, giving an empty string rather than
            // null.
            if (sPstFile[0] != 0)
            {
                // The bytes are copied up to the first zero, so the padding after the name is
                // left out.
                for (int c = 0; c <= 254 && sPstFile[c] != 0; c++)
                {
                    currentFolderProperties.sPstFile += (char)sPstFile[c];
                }
            }
            else
                currentFolderProperties.sPstFile = "";

            AOMTrace.TRACE("The PR_BACKUPMYFOLDER_PSTFILE property: " + currentFolderProperties.sPstFile);

            try
            {
                // Do backup but not this one 
                sNotToBak += (char)bNotToBak[0];
                if (int.Parse(sNotToBak) == 1)
                    currentFolderProperties.bDoNotBackup = true;
                else
                    currentFolderProperties.bDoNotBackup = false;
            }
            catch (FormatException e)
            {
                currentFolderProperties.bDoNotBackup = false;
                AOMTrace.TRACE("Exception " + e.ToString());
            }

            AOMTrace.TRACE("The PR_BACKUPMYFOLDER_NOBACKUP property: " + currentFolderProperties.bDoNotBackup);


            return currentFolderProperties;

        }

        // Folder EntryID
        public StringBuilder folderEID;
        // Store EntryID
        public StringBuilder storeEID;
        // Folder name
        public string sFolderName = "";
        // Backup folder
        public bool bBackupMyFolder;
        // Exclude attachments from backup
        public bool bExcludeAttachments;
        // Add info to PST folder name
        public bool bAddInfo;
        // Last backup date
        public string sLastDate;
        // Folder size
        public Int64 lFolderSize;
        // Include subfolder in backup
        public bool bIncludeSubfolders;
        /// <summary>
        /// Never set by ReadPropertiesFromFolder, so it stays false on every instance built here.
        /// </summary>
        public bool bResetBackupPST;
        public bool bAlowBackupPST;
        // Name of the PST file to use for backup
        public string sPstFile;
        // True for property inheritance
        public bool bInheritFromParent = false;
        // If true, do not backup the folder, but maybe the subfolders
        public bool bDoNotBackup;

    }
}
