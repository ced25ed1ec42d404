/*
 * Reads two switches from an INI-style text file: whether a database should be deleted during
 * repair, and whether timing statistics are turned on. A single static factory builds the object.
 * It starts from the defaults, scans the file line by line while tracking the current bracketed
 * section, and overrides a value when its key appears in the matching section. Any failure while
 * reading is traced and swallowed, so the caller always gets an object back.
 */
namespace PSTStation
{
    using System;
    using System.IO;
    
    public class AdvConf
    {
        private string _fileName;
        public bool deleteDB;
        public bool activateTimeStats;
        
        private AdvConf()
        {
        }
        
        public static AdvConf readAdvSettings(WeltaLio.FensaVik AOMTrace, string fileName)
        {
            if (AOMTrace != null)
            {
                AOMTrace.TRACE_ENTER(fileName);
            }
            // Defaults come first, so a missing file, an unreadable file or an absent key leaves
            // deleteDB true and activateTimeStats false.
            AdvConf tmpConf = new AdvConf();
            tmpConf._fileName = fileName;
            tmpConf.activateTimeStats = false;
            tmpConf.deleteDB = true;
            try
            {
                FileInfo confFile = new FileInfo(fileName);
                if (confFile.Exists)
                {
                    // The reader is closed when this block is left, on success or exception.
                    using StreamReader aFile = new StreamReader(confFile.FullName);
                    // The starting value "[]" means lines before the first header belong to no
                    // known section and are ignored.
                    string section = "[]";
                    string line;
                    while ((line = aFile.ReadLine()) != null)
                    {
                        // The stored section is upper-cased, so "[repair]" and "[Repair]" both
                        // select the repair section. The header line itself then runs through the
                        // checks below but never matches a key.
                        if (line.StartsWith("[") & line.EndsWith("]") & !(line == section))
                        {
                            section = line.ToUpper();
                        }
                        if (section == "[REPAIR]")
                        {
                            // The key match ignores case, and the length test requires a value
                            // after the 9-character "DELETEDB=". A bare "DELETEDB=" therefore
                            // leaves the earlier value unchanged.
                            if (line.ToUpper().StartsWith("DELETEDB=") & (line.Length > 9))
                            {
                                string tmpStr = line.Substring(9);
                                // Only the exact text "1" enables the switch. "DELETEDB=0",
                                // "DELETEDB=true" and "DELETEDB= 1" all set it to false, and a
                                // later line overrides an earlier one.
                                if (tmpStr.Equals("1"))
                                {
                                    tmpConf.deleteDB = true;
                                }
                                else
                                {
                                    tmpConf.deleteDB = false;
                                }
                            }
                        }
                        else
                        {
                            // "TIMETRACES=" is 11 characters long, so the value starts at index
                            // 11, following the same "1"-only rule as DELETEDB.
                            if ((section == "[ALL]") && line.ToUpper().StartsWith("TIMETRACES=") && (line.Length > 11))
                            {
                                string tmpStr = line.Substring(11);
                                if (tmpStr.Equals("1"))
                                {
                                    tmpConf.activateTimeStats = true;
                                }
                                else
                                {
                                    tmpConf.activateTimeStats = false;
                                }
                            }
                        }
                    }
                }
                else if (AOMTrace != null)
                {
                    AOMTrace.TRACE("ini file does not exists. Use defaults");
                }
            }
            catch (System.Exception e)
            {
                // An exception raised partway through the file keeps any values that were already
                // parsed, so the result can mix file values and defaults.
                if (AOMTrace != null)
                {
                    AOMTrace.TRACE("Error:" + e.Message);
                }
            }
            if (AOMTrace != null)
            {
                AOMTrace.TRACE("Advanced configuration:");
                AOMTrace.TRACE("- deleteDB " + tmpConf.deleteDB.ToString());
                AOMTrace.TRACE("- activateTimeStats " + tmpConf.activateTimeStats.ToString());
                AOMTrace.TRACE_EXIT();
            }
            return tmpConf;
        }
    }
}
