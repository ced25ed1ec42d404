using System;
using System.IO;
using System.Security.AccessControl;

namespace PSTStationCore
{
	/// <summary>
	/// Summary description for PST.
	/// </summary>
	public class PST
	{
    /// <summary>
    /// Constructor
    /// </summary>
		public PST()
		{
            // A zero size means "not yet read": the Size getter reads the file length lazily while
            // this stays 0.
            _size = 0;
		}

        /// <summary>
        /// These hold the service names with underscores, while the registry scan in PSTList
        /// compares against the forms with spaces.
        /// </summary>
        public static string MSUPST_MS = "MSUPST_MS";
        public static string MSPST_MS = "MSPST_MS";

        private string _path;
        private string _name;
        private string _alternateName;
        private string _type;
        private string _comment;
        private string _analyseResult;
        private bool _needRepair;
        private string _repairResult;
        private bool _accessible;
        private long _size;
        private string _profileName;

        /// <summary>
        /// Return the path of the pst file
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns the path, so string concatenation in trace messages prints the file path.
            return _path;
        }
        /// <summary>
        /// Return the file size in byte (if not already feeded)
        /// </summary>
        public long Size
        {
            get
            {
                // An empty file keeps 0 and is re-read on every call; a missing file also gives 0,
                // so totals count it as empty.
                if (_size==0 && File.Exists(_path))
                {
                    FileInfo fi = new FileInfo(_path);
                    _size=fi.Length;
                }
                return _size;
            }
            set {
                // Setting a nonzero value stops the getter from reading the file; setting 0 makes
                // it read again next time.
                _size = value;
            }
        }
        /// <summary>
        /// True if file accessible
        /// </summary>
        public bool Accessible
        {
            get 
            {
                return _accessible;
            }
            set 
            {
                _accessible = value;
            }
        }
        /// <summary>
        /// Return analyse result
        /// </summary>
        public string AnalyseResult
        {
            get 
            {
                return _analyseResult;
            }
            set 
            {
                _analyseResult = value;
            }
        }
        /// <summary>
        /// Get repair result
        /// </summary>
        public string RepairResult
        {
            get 
            {
                return _repairResult;
            }
            set 
            {
                _repairResult = value;
            }
        }
        /// <summary>
        /// Get if pst need repair or not
        /// </summary>
        public bool NeedRepair
        {
            get 
            {
                return _needRepair;
            }
            set 
            {
                _needRepair = value;
            }
        }
        /// <summary>
        /// Get or set comments
        /// </summary>
        public string Comment
        {
            get 
            {
                return _comment;
            }
            set 
            {
                _comment = value;
            }
        }

        /// <summary>
        /// Type of PST (office <2003 or 2003+)
        /// </summary>
        public string Type
        {
            get 
            {
                return _type;
            }
            set 
            {
                _type = value;
            }
        }

        /// <summary>
        /// Returns the file path
        /// </summary>
        public string Path
        {
            get 
            {
                return _path;
            }
            set 
            {
                _path = value;
            }
        }

        /// <summary>
        /// Get PST name
        /// </summary>
        public string Name
        {
            get 
            {
                return _name;
            }
            set 
            {
                _name = value;
            }
        }

        /// <summary>
        /// Get alternate PST name
        /// </summary>
        public string AlternateName
        {
            get 
            {
                return _alternateName;
            }
            set 
            {
                _alternateName = value;
            }
        }
        /// <summary>
        /// Get or set the profile name
        /// </summary>
        public string ProfileName
        {
            get 
            {
                return _profileName;
            }
            set 
            {
                _profileName = value;
            }
        }

    }
}
