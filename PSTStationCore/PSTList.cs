using System;
using System.Collections;
using Microsoft.Win32;   // registry
using System.IO;    // file
using System.Reflection;    // assembly
using System.Text; // string builder
using System.Data;

using WeltaLio;

namespace PSTStationCore
{
    /// <summary>
    /// Summary description for PST.
    /// They might be more than one PST from different profiles.
    /// </summary>
    public class PSTList
    {
        private FensaVik AOMTrace;
        /// <summary>
        /// Holds PST objects only; every read casts back to PST. Stays null when the parameterless
        /// constructor is used, so any later call fails.
        /// </summary>
        private ArrayList _List;
        /// <summary>
        /// Mirrors _List.Count for adds and removals. Loops use this count rather than
        /// _List.Count, so the two must move together.
        /// </summary>
        private int _nbPST;

        public PSTList()
        {

        }
        public PSTList(FensaVik traces)
        {
            // Trace object is required: every add and remove method calls it without a null check.
            AOMTrace = traces;
            _List = new ArrayList(1);
        }
        /// <summary>
        /// Return path at index
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns>String path</returns>
        public string GetPathAt(int index)
        {
            return ((PST)_List[index]).Path;
        }
        /// <summary>
        /// Get all paths into string array
        /// </summary>
        public string[] GetAllPSTPath()
        {
            // An empty list gives null, not an empty array, so callers must test for null.
            if (_List.Count <= 0)
            {
                return null;
            }
            else
            {
                string[] tempPath = new string[_List.Count];
                for (int i = 0; i < _List.Count; i++)
                {
                    tempPath[i] = ((PST)_List[i]).Path;
                }
                return tempPath;
            }
        }

        /// <summary>
        /// Add a PST object to the list
        /// </summary>
        /// <param name="pst">PST object to add</param>
        /// <returns>PST object added : null if not added</returns>
        public PST AddPST(PST pst)
        {
            AOMTrace.TRACE_ENTER(TRACELVL.COMMENT);
            if (pst == null)
            {
                AOMTrace.TRACE_EXIT(TRACELVL.COMMENT, "Error : PST file is empty");
                return null;
            }
            AOMTrace.TRACE(TRACELVL.COMMENT, "Adding " + pst + " PST file to list");
            // Check if the file already exists : No PST overlaping
            for (int i = 0; i < _nbPST; i++)
            {
                if (((PST)_List[i]).Path.Equals(pst.Path))
                {
                    AOMTrace.TRACE("PST file already in list");
                    AOMTrace.TRACE_EXIT(TRACELVL.COMMENT);
                    return null;
                }
            }
            // Add pst to the list
            _List.Add(pst);
            _nbPST++;
            AOMTrace.TRACE_EXIT(TRACELVL.COMMENT, "File added");
            return pst;
        }
        /// <summary>
        /// Remove a PST from the list
        /// </summary>
        /// <param name="pst">PST to remove</param>
        /// <returns>Return true if PST removed</returns>
        public bool RemovePST(PST pst)
        {
            AOMTrace.TRACE_ENTER(TRACELVL.COMMENT);
            bool removedOK = false;
            if (pst == null)
            {
                AOMTrace.TRACE_EXIT(TRACELVL.COMMENT, "Error : PST file is empty");
                removedOK = false;
            }
            AOMTrace.TRACE(TRACELVL.COMMENT, "Remove PST file from list");
            // Takes the entry out of the list and lowers the count to match; the null case above
            // falls through to this loop and matches no entry.
            for (int i = 0; i < _nbPST; i++)
            {
                if (pst == (PST)_List[i])
                {
                    _List.RemoveAt(i);
                    _nbPST--;
                    AOMTrace.TRACE_EXIT(TRACELVL.COMMENT, "File removed");
                    removedOK = true;
                }
            }
            return removedOK;
        }
        /// <summary>
        /// Remove a PST from the list
        /// </summary>
        /// <param name="pstIndex">Index of the PST into the list</param>
        /// <returns>Return true if PST removed</returns>
        public bool RemovePST(int pstIndex)
        {
            AOMTrace.TRACE_ENTER(TRACELVL.COMMENT);
            bool removedOK = false;
            // Only -1 is rejected; any other out-of-range index makes the ArrayList indexer throw.
            if (pstIndex == -1)
            {
                AOMTrace.TRACE_EXIT(TRACELVL.COMMENT, "Error : PST file is empty");
                removedOK = false;
            }
            else
            {
                AOMTrace.TRACE(TRACELVL.COMMENT, "Remove  PST file to list");
                // Removes by reference equality of the fetched object, which takes out exactly
                // that entry; the count is then lowered to match.
                _List.Remove(_List[pstIndex]);
                _nbPST--;
                AOMTrace.TRACE_EXIT(TRACELVL.COMMENT, "File removed");
                removedOK = true;
            }
            return removedOK;
        }
        /// <summary>
        /// Add a all PST from a directory
        /// </summary>
        /// <param name="folderPath">Folder Path</param>
        /// <returns>true if pst(s) added</returns>
        public bool AddPSTFolder(string folderPath)
        {
            return AddPSTFolder(folderPath, String.Empty);
        }

        /// <summary>
        /// Add a all PST from a directory with profile name
        /// </summary>
        /// <param name="folderPath">Folder Path</param>
        /// <param name="profileName">Profile Name</param>
        /// <returns>true if pst(s) found</returns>
        public bool AddPSTFolder(string folderPath, string profileName)
        {
            AOMTrace.TRACE_ENTER();
            AOMTrace.TRACE("Searching in directory : " + folderPath);
            bool found = false;
            if (Directory.Exists(folderPath))
            {
                // Only the top folder's files are matched here; subfolders are handled by the
                // recursion below. Duplicates return null from AddPST and keep the profile name
                // they already had.
                string[] tabPST = Directory.GetFiles(folderPath, "*.pst");
                for (int i = 0; i < tabPST.Length; i++)
                {
                    AOMTrace.TRACE("PST file found " + tabPST[i]);
                    found = true;
                    PST pst = AddPST(tabPST[i]);
                    // An empty profile name means "leave unset", so the one-argument overload
                    // never writes ProfileName.
                    if (pst != null && !profileName.Equals(string.Empty))
                    {
                        pst.ProfileName =profileName;
                    }
                }
                string[] tabFolder = Directory.GetDirectories(folderPath);

                for (int i = 0; i < tabFolder.Length; i++)
                {
                    // GetDirectories does not return "." or "..", so this test never skips
                    // anything; recursion ends when a folder has no subfolders.
                    if (!(tabFolder[i].Equals(".")) && !(tabFolder[i].Equals("..")))
                    {
                        bool fileFound = AddPSTFolder(tabFolder[i], profileName);
                        // Found becomes true if any nested folder held a .pst file, even when
                        // every file was already in the list.
                        if (!found)
                        {
                            if (fileFound)
                            {
                                found = true;
                            }
                        }
                    }
                }
            }  
            else
            {
                AOMTrace.TRACE("The folder does not exists");
            }
            AOMTrace.TRACE_EXIT();
            return found;
        }

        /// <summary>
        /// Add a PST object to the list
        /// </summary>
        /// <param name="pstPath">String PST path to add</param>
        /// <returns>PST object added : null if not added</returns>
        public PST AddPST(string pstPath)
        {
            PST pst = null;
            AOMTrace.TRACE_ENTER(TRACELVL.COMMENT);
            // Null and empty paths are refused here; AddPSTAtraitee takes the same path without
            // this check.
            if (pstPath == null || pstPath == "")
            {
                AOMTrace.TRACE_EXIT(TRACELVL.COMMENT, "Error : given path is null or empty");
                return null;
            }
            AOMTrace.TRACE(TRACELVL.COMMENT, "Adding " + pstPath + " PST file to list");
            // Check if the file already exists : No PST overlaping
            for (int i = 0; i < _nbPST; i++)
            {
                if (((PST)_List[i]).Path.Equals(pstPath))
                {
                    AOMTrace.TRACE("PST file already in list");
                    AOMTrace.TRACE_EXIT(TRACELVL.COMMENT);
                    return null;
                }
            }
            pst = new PST();
            pst.Path = pstPath;
            // Add pst to the list
            _List.Add(pst);
            _nbPST++;
            AOMTrace.TRACE_EXIT(TRACELVL.COMMENT, "File added");
            return pst;
        }

        /// <summary>
        /// Add a PST object to the list : it is the same that two functions above but 
        /// no check is done on the given path
        /// </summary>
        /// <param name="pstPath">String PST path to add</param>
        /// <returns>PST object added : null if not added</returns>
        public PST AddPSTAtraitee(string pstPath)
        {
            // No TRACE_ENTER is made here, yet TRACE_EXIT is called on both exits, so enter and
            // exit traces do not pair up.
            AOMTrace.TRACE(TRACELVL.COMMENT, "Adding " + pstPath + " PST file to list");
            // Check if the file already exists : No PST overlaping
            for (int i = 0; i < _nbPST; i++)
            {
                if (((PST)_List[i]).Path.Equals(pstPath))
                {
                    AOMTrace.TRACE("PST file already in list");
                    AOMTrace.TRACE_EXIT(TRACELVL.COMMENT);
                    return null;
                }
            }
            PST pst = new PST();
            pst.Path = pstPath;
            // Add pst to the list
            _List.Add(pst);
            _nbPST++;
            AOMTrace.TRACE_EXIT(TRACELVL.COMMENT, "File added");
            return pst;
        }

        /// <summary>
        /// Get the Pst object at index position
        /// </summary>
        /// <param name="index">Index position of the pst file</param>
        /// <returns></returns>
        public PST GetPST(int index)
        {
            return (PST)_List[index];
        }

        /**************************************************************
        *
        * All methods below are just a scan PST file !
        *
        **************************************************************/

        const string PROFILE_MAPI_REG_KEY = @"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles";
        const string PROFILE_MAPI_SPECIFIC_GUID = "9207f3e0a3b11019908b08002b2a56c2";
        const string PROFILE_MAPI_LIST_SERVICES = "01023d00";
    
        /* 
         * 2002 and 2003 version datas representation are different inside the registry...
         * This is "scan" related part of the code...
         */
        
        /* Constantes du PST de 2002 et + a priori */
        const string PROFILE_MAPI_TYPE_PROVIDER_O2002 = "001e3d09";
        const string PROFILE_MAPI_PST_PATH_O2002 = "001e6700";

        /* Constantes pour les nouveaux PST OFFICE 2003 */
        const string PROFILE_MAPI_TYPE_PROVIDER_O2003 = "001f3d09";
        const string PROFILE_MAPI_PST_PATH_O2003="001f6700";

        /* Let the key "MSPST MS" be the same in case of 2003 or not */
        const string PST_SERVICE_PROVIDER_2002 = "MSPST MS";
        const string PST_SERVICE_PROVIDER_2003 = "MSUPST MS";
        /* End of scan related constants */

        /// <summary>
        /// Recherche dans la base de registre les PST associés au profile passé en
        /// paramètre.
        /// </summary>
        /// <param name="profile">Nom du profil Outlook</param>
        /// <returns>PST trouvé ou null si non trouvé ou autre cas</returns>
        public bool CreateListPSTFromProfile(string profile)
        {
            AOMTrace.TRACE_ENTER();
            if(profile==null || profile.Length==0)
            {
                AOMTrace.TRACE("MAPI profile name is empty or null");
                AOMTrace.TRACE_EXIT();
                return false;
            }
            AOMTrace.TRACE("MAPI profile name: "+profile);
            /* construction du chemin complet de la clef */
            string entryKey = PROFILE_MAPI_REG_KEY + "\\" + profile;
            // Opened read-only under the current user, so only profiles of the user running this
            // code are seen.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(entryKey);
            if (key == null)
            {
                AOMTrace.TRACE("the registry key corresponding to "+profile+" has not been found");
                AOMTrace.TRACE_EXIT();
                return false;
            }
            
            /* On cherche la liste des services disponible via la sous clef
             * "9207f3e0a3b11019908b08002b2a56c2" qui est toujours présente.
             * 01023d00 = liste des services présent dans le profil. on doit donc
             *            parcourir la liste pour rechercher le type de service qui
             *            contient les PST.
             */
            RegistryKey subKey = key.OpenSubKey(PROFILE_MAPI_SPECIFIC_GUID, false);
            if (subKey == null)
            {
                key.Close();
                AOMTrace.TRACE(@"the registry key has not been found : 9207f3e0a3b11019908b08002b2a56c2.How could it be ?");
                AOMTrace.TRACE_EXIT();
                return false;
            }
            string entryName = PROFILE_MAPI_LIST_SERVICES;
            object valeur = subKey.GetValue(entryName);
            if (valeur == null)
            {
                subKey.Close();
                key.Close();
                AOMTrace.TRACE("no services !!!");
                AOMTrace.TRACE_EXIT();
                return false;
            }
            byte[] tabServices = (byte[])valeur;
            // The services value is a list of 16-byte GUIDs; a 48-byte value gives 3 services.
            // Trailing bytes under 16 are ignored in the count but still read by the loop below.
            int nbServices = tabServices.GetLength(0) / 16;
            AOMTrace.TRACE("nb of services : " + nbServices);
            if (nbServices == 0)
            {
                subKey.Close();
                key.Close();
                AOMTrace.TRACE("no services into priofile to serach for. Aborting");
                AOMTrace.TRACE_EXIT();
                return false;
            }
            for (int i = 0; i < tabServices.GetLength(0); i += 16)
            {
                AOMTrace.TRACE("////////////////////////////////////////////");
                /* tab contient le GUID du service en cours */
                string guidService = "";
                byte[] tempData = null;
                bool isServiceProvider = false;
                // Each byte becomes two lowercase hex digits in stored order, giving the
                // 32-character subkey name, e.g. bytes 0x0A,0xFF give "0aff".
                for (int j = i; j <= i + 15; j++)
                {
                    /* Build guid service ID */
                    string s=tabServices[j].ToString("x");
                    if(s.Length==1)
                    {
                        s = "0" + s;
                    }
                    guidService += s;
                }
                AOMTrace.TRACE("current service GUID = " + guidService);
                // On se place dans la sous clef (Pour chaque guid de la liste)
                RegistryKey keyService = key.OpenSubKey(guidService);
                // One missing service subkey ends the whole scan and returns false, closing the
                // open keys and leaving PST files found so far in the list.
                if (keyService == null)
                {
                    subKey.Close();
                    key.Close();
                    AOMTrace.TRACE("the registry key has not been found : " + guidService);
                    AOMTrace.TRACE_EXIT();
                    return false;
                }
                AOMTrace.TRACE("now in the " + keyService + " key");
                /* Recherche le type de service de mail pour chaque GUID de la liste.
                 * En 2000-2002 (ascii), c'est un champs simple,
                 * en 2003 (unicode), c'est un champs "binaire" qu'il faut décoder. */
                string keyValue = (string)keyService.GetValue(PROFILE_MAPI_TYPE_PROVIDER_O2002);
                if (keyValue != null)
                {
                    AOMTrace.TRACE("Service Provider Name found : " + keyValue);
                    // ok, only try to search on 2002 and 2003 PST
                    if ((keyValue.CompareTo(PST_SERVICE_PROVIDER_2002) == 0) || (keyValue.CompareTo(PST_SERVICE_PROVIDER_2003) == 0))
                    {
                        AOMTrace.TRACE("MSPST MS Service Provider found.");
                        isServiceProvider = true;
                    }
                    else
                    {
                        AOMTrace.TRACE("Service Provider is not MSPST MS : stop analysing this registry entry");
                        isServiceProvider = false;
                    }
                }
                else
                {
                    // Not a 2002-2000, trying to decode tempData
                    AOMTrace.TRACE("Service Provider Name is null, wrong key. Service type key doesn't exists in 2000-2002 format (ASCII) : trying to load 2003 type key");
                    // reading binary data
                    tempData = (byte[])keyService.GetValue(PROFILE_MAPI_TYPE_PROVIDER_O2003);
                    // A missing value is not returned early: UnicodeToASCII then fails on null and
                    // returns null, which reaches the "no provider" branch.
                    if (tempData == null)
                    {
                        AOMTrace.TRACE("Service provider key is empty.");
                        isServiceProvider = false;
                    }
                    // decoding binary data
                    keyValue = UnicodeToASCII(tempData);
                    if (keyValue != null)
                    {
                        AOMTrace.TRACE("Service Provider Name found : " + keyValue);
                        // ok, only try to search on 2002 and 2003 PST
                        if ((keyValue.CompareTo(PST_SERVICE_PROVIDER_2002) == 0) || (keyValue.CompareTo(PST_SERVICE_PROVIDER_2003) == 0))
                        {
                            AOMTrace.TRACE("MSUPST MS Service Provider found.");
                            isServiceProvider = true;
                        }
                        else
                        {
                            // is not pst-manu-service
                            AOMTrace.TRACE("Service Provider is not MSPST MS : stop analysing this registry entry");
                            isServiceProvider = false;
                        }
                    }
                    else
                    {
                        // We stop checking this registry entry
                        AOMTrace.TRACE("No service provider key found (2002 or 2003 key : aborting check for this service GUID : "
                        + keyService);
                        isServiceProvider = false;
                    }
                }// end else 2002
                if (isServiceProvider)
                {
                    AOMTrace.TRACE("Trying to read 2000-2002 path type (ASCII encoding)");
                    // The string path value is tried first; only if absent is the UTF-16 byte
                    // value read.
                    string s = (string)keyService.GetValue(PROFILE_MAPI_PST_PATH_O2002);
                    if (s != null)
                    {
                        PST pst = new PST();
                        pst.Path = s;
                        AOMTrace.TRACE("PST file : " + s);
                        // Profile PSTs get no ProfileName here; duplicates already in the list are
                        // left as they are.
                        if (AddPST(pst) == null)
                        {
                            AOMTrace.TRACE("=> PST file already exists in profile");
                        }
                    }
                    else
                    {
                        // 2003 version
                        AOMTrace.TRACE("Note a 2000-2002 path type (ASCII). Probably a 2003 (Unicode) one.");
                        tempData = (byte[])keyService.GetValue(PROFILE_MAPI_PST_PATH_O2003);
                        if (tempData != null)
                        {
                            /* un-encoding PST path in Unicode */
                            s = UnicodeToASCII(tempData);
                            if (s != null)
                            {
                                PST pstUnicode = new PST();
                                pstUnicode.Path = s;
                                AOMTrace.TRACE("=> PST file : " + s);
                                if (AddPST(pstUnicode) == null)
                                {
                                    AOMTrace.TRACE("PST file already exists in profile");
                                }
                            }
                            else
                            {
                                AOMTrace.TRACE("No path avaible.");
                            }
                        }
                        else
                        {
                            AOMTrace.TRACE("No path avaible");
                        }
                    }
                }
                keyService.Close();
            }//END FOR SERVICES
            AOMTrace.TRACE("////////////////////////////////////////////");
            subKey.Close();
            key.Close();
            AOMTrace.TRACE_EXIT("All done !");
            return true;
        }

        /// <summary>
	    /// Returns number of pst found
	    /// </summary>
	    public int NumberPST
	    {
		    get{return _nbPST;}
	    }

        /// <summary>
        /// Converter pour la Clef 2003.
        /// Convertit les clefs du type 001f6700 et 001f6701 en chemins de fichiers lisibles.
        /// </summary>
        /// <param name="unicodeBytes">Tableau de bytes (clef brute)</param>
        /// <returns>Chaine resultat ou null si erreur</returns>
        private static string UnicodeToASCII(byte[] unicodeBytes)
        {
            string DecodedString = "";
            try
            {
                UnicodeEncoding unicodeEnc = new UnicodeEncoding();
                DecodedString = unicodeEnc.GetString(unicodeBytes);
                // Strips one trailing NUL as stored in registry binary strings; an empty array
                // makes Substring throw, which is caught and gives null.
                if (DecodedString.Substring(DecodedString.Length - 1, 1).Equals("\0"))
                {
                    DecodedString = DecodedString.Substring(0, DecodedString.Length - 1);
                }
            }
            catch
            {
                return null;
            }
            return DecodedString;
        }

        /**
         * Return true if there is an oversized pst file into the list depending on the
         * given maximum size in MB (0 means 2 GB).
         * The method checks the file size and not the file type extension (old or new one).
         */
        public bool HasOversizedPST(long sizeMB)
        {
            // Zero selects 2^31 bytes (2 GB); otherwise MB are turned into bytes, e.g. 500 gives
            // 524,288,000.
            if (sizeMB == 0)
            {
                sizeMB = (long) Math.Pow(2,31);
            }
            else
            {
                sizeMB = sizeMB * 1024 * 1024;
            }
            for (int i = 0; i < NumberPST; i++)
            {
                PST temp = GetPST(i);
                // Size of the file (old or new one)
                if (temp.Size >= sizeMB)
                {
                    return true;
                }
            }
            // No oversized pst file
            return false;
        }
        /// <summary>
        /// Get size of all pst in list
        /// </summary>
        /// <returns></returns>
        public long GetPSTSizeSum()
        {
            long taille = 0;
            for (int i = 0; i < _nbPST; i++)
            {
                // Files that are missing count as 0 bytes.
                taille += GetPST(i).Size;
            }
            return taille;
        }
    }
}
