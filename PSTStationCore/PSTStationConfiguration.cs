/*
 * Keeps one process-wide settings object for the PST station, reading it with XmlSerializer from
 * Settings.xml under the per-user application data folder and writing it back. LoadConfig fills
 * currentConfig once, either from the file or from SetDefaultConfig, and later calls return that
 * same object without touching the disk. Corporate and dumpConfiguration read currentConfig, so
 * LoadConfig has to run before them. Only public fields not marked XmlIgnore travel through the
 * file. The one-argument LoadConfig rebuilds the per-component trace paths, levels and append
 * flags from the backupmyfolder values after each read. SaveConfig and SetDefaultConfig call each
 * other, so building defaults also writes them to the file.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;
using Microsoft.Win32;

namespace PSTStationCore
{
	/// <summary>
	/// Settings of the PST station, stored as XML in the configuration path.
	/// </summary>
	[Serializable()]
	public class PSTStationConfiguration
	{
		/// <summary>
		/// File name joined to ConfigurationPath with a backslash to give the settings file that
		/// LoadConfig reads and SaveConfig writes.
		/// </summary>
		[XmlIgnore]
		private const string CONFIGURATION_FILE = "Settings.xml";
		/// <summary>
		/// Last object built by SetDefaultConfig; that same object becomes currentConfig, so later
		/// changes made through currentConfig also show here.
		/// </summary>
		private static PSTStationConfiguration _defConfig;
		/// <summary>
		/// Shared instance returned by LoadConfig. While it is null, LoadConfig reads the file or
		/// builds defaults; once it is set, every later LoadConfig call returns it unchanged.
		/// </summary>
		public static PSTStationConfiguration currentConfig = null;

		/// <summary>
		/// Trace sink stored through AOMTraceContext; LoadConfig sets it to the caller's trace
		/// after the first load.
		/// </summary>
		[XmlIgnore]
		private WeltaLio.FensaVik AOMTrace;
		/// <summary>
		/// Not read from the file, so it is 1 on every new instance; dumpConfiguration logs it as
		/// ThreadJobNumber.
		/// </summary>
		[XmlIgnore]
		public int ThJobNumb = 1;
		
		/// <summary>
		/// Single stored trace level; the one-argument LoadConfig copies it into all six
		/// per-component levels, which GetTracelevel then maps to trace levels.
		/// </summary>
		[XmlElement(ElementName="backupmyfolder.traceLevel")]
		public int bmfTraceLevel=0;
		/// <summary>
		/// Stored append flag, copied the same way into the six per-component append flags.
		/// </summary>
		[XmlElement(ElementName="backupmyfolder.traceAppend")]
		public bool bmfTraceAppend=false;

		///// PST Station /////
		[XmlIgnore()]
		public string pststationTracePath = null;
		/// <summary>
		/// None of these per-component trace settings are in the file. They come from the
		/// backupmyfolder values on load or from SetDefaultConfig; for example, bmfTraceLevel 3
		/// gives each of these levels 3.
		/// </summary>
		[XmlIgnore()]
		public int pststationTraceLevel=0;
		[XmlIgnore()]
		public bool pststationTraceAppend=false;

		//// PST Station Service /////
		[XmlIgnore()]
		public string pststationserviceTracePath = null;
		[XmlIgnore()]
		public int pststationserviceTraceLevel=0;
		[XmlIgnore()]
		public bool pststationserviceTraceAppend=false;
		[XmlIgnore()]
		public string pststationserviceJobsTracePath = null;
		[XmlIgnore()]
		public int pststationserviceJobsTraceLevel=0;
		[XmlIgnore()]
		public bool pststationserviceJobsTraceAppend=false;
		[XmlIgnore()]
		public string pststationserviceEventsTracePath = null;
		[XmlIgnore()]
		public int pststationserviceEventsTraceLevel=0;
		[XmlIgnore()]
		public bool pststationserviceEventsTraceAppend=false;
		[XmlIgnore()]
		public string pststationserviceStackTracePath = null;
		[XmlIgnore()]
		public int pststationserviceStackTraceLevel=0;
		[XmlIgnore()]
		public bool pststationserviceStackTraceAppend=false;
		/// <summary>
		/// Backing field of pststationserviceJobsThreadTracePath; while it is null, the property
		/// falls back to a folder under ConfigurationPath.
		/// </summary>
		[XmlIgnore()]
		private string p_pststationserviceJobsThreadTracePath = null;
		[XmlIgnore()]
		public int pststationserviceJobsThreadTraceLevel=0;
		[XmlIgnore()]
		public bool pststationserviceJobsThreadTraceAppend=false;

		/// <summary>
		/// Read from the file; SetDefaultConfig sets it to English.
		/// </summary>
		[XmlElement(ElementName="language")]
		public string language;

		/// <summary>
		/// Has no XmlElement name, so XmlSerializer stores it under its field name; the
		/// one-argument LoadConfig then overwrites it with bmfdbPath.
		/// </summary>
		public string dbPath;
		[XmlElement(ElementName="backupmyfolder.dbPath")]
		public string bmfdbPath;
		/// <summary>
		/// The one-argument LoadConfig takes the folder of this path and places every per-component
		/// trace file in it.
		/// </summary>
		[XmlElement(ElementName="backupmyfolder.tracePath")]
		public string bmfTracePath;
		[XmlElement(ElementName="showSummary")]
		public bool showSummary;
		[XmlElement(ElementName="ExcludeAttachments")]
		public bool chkExcludeAttach;

		[XmlElement(ElementName="WriteStatusInPSTs")]
		public bool chkWriteStatusInPSTs;
		[XmlElement(ElementName="IncludeSubfolders")]
		public bool chkIncludeSubfolders;
		/// <summary>
		/// Not stored; the one-argument LoadConfig rebuilds it as backupWorkingPath plus
		/// Backup.pst.
		/// </summary>
		[XmlIgnore]
		public string txtBackupPstFile;
		[XmlElement(ElementName="FullPstBackup")]
		public bool bFullPstBackup;
		[XmlElement(ElementName="CheckOutlookClosed")]
		public bool chkOutLookClose;
		/// <summary>
		/// Not stored, so a load from file leaves it false; only SetDefaultConfig sets it true.
		/// </summary>
		[XmlIgnore]
		public bool chkAlowBackupPST;
		/// <summary>
		/// Not stored; it is false after a load from file and false in the defaults as well.
		/// </summary>
		[XmlIgnore]
		public bool chkResetBackupPST;
		[XmlIgnore]
		public int chkFolderSplitsBackup;
		/// <summary>
		/// Time text in hour:minute form without zero padding, as built by SetDefaultConfig.
		/// </summary>
		[XmlElement(ElementName="StartTime")]
		public string dtHourStartAt;
		[XmlIgnore]
		public string txtBackupIgnorePstFile;

		[XmlElement(ElementName="overwriteOldBackup")]
		public bool overwriteOldBackup;

		/// <summary>
		/// LoadConfig creates this folder when it does not exist and ignores any failure in doing
		/// so.
		/// </summary>
		[XmlElement(ElementName="backupWorkingPath")]
		public string backupWorkingPath;

		/// <summary>
		/// Built on first read from the per-user application data folder plus a fixed subfolder and
		/// cached in _ConfigPath, so every later read returns the same string.
		/// </summary>
		[XmlIgnore]
		public static string ConfigurationPath 
		{
			get 
			{
				if(_ConfigPath==null)
				{
					_ConfigPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\AddOnMail\BackupMyFolder\2.0";
				}
				return _ConfigPath;
			}
		}
		/// <summary>
		/// XmlSerializer never writes static members, so StartType lives only in memory.
		/// </summary>
		[XmlIgnore]
		private static StartTypes _startType;
		[XmlIgnore]
		public static StartTypes StartType { get { return _startType; } set { _startType = value; } }
		[XmlIgnore]
		private static string _ConfigPath;
		/// <summary>
		/// Private, so XmlSerializer skips it, and a load from file leaves it false until Corporate
		/// is set.
		/// </summary>
		[XmlIgnore]
		private bool corporate;
		/// <summary>
		/// Computed once when the class is first used: the help file name in the folder of the
		/// running assembly.
		/// </summary>
		[XmlIgnore]
		public static string BMFHelpFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\BackupMyFolderHelp.chm";
		/// <summary>
		/// Stored as pststation.port; it is 3831 when absent from the file and in the defaults.
		/// </summary>
		[XmlElement(ElementName="pststation.port")]
		public int pststationRemotePort=3831;
		/// <summary>
		/// Stored as pststationservice.port; SetDefaultConfig does not set it, so the defaults keep
		/// -1.
		/// </summary>
		[XmlElement(ElementName="pststationservice.port")]
		public int pststationServiceRemotePort=-1;
		/// <summary>
		/// Reads and writes the field on currentConfig, so LoadConfig must have run first; with
		/// currentConfig null, either accessor throws NullReferenceException.
		/// </summary>
		[XmlIgnore]
		public static bool Corporate
		{
			get {return currentConfig.corporate;}
			set {currentConfig.corporate = value;}
		}
		/// <summary>
		/// Each of these properties maps its stored level through GetTracelevel; for example, level
		/// 10 gives POLL and level 2 gives WARNING.
		/// </summary>
		[XmlIgnore]
		public WeltaLio.TRACELVL TraceLevel { get { return GetTracelevel(pststationTraceLevel); } } 
		[XmlIgnore]
		public WeltaLio.TRACELVL ServiceTraceLevel { get { return GetTracelevel(pststationserviceTraceLevel); } } 
		[XmlIgnore]
		public WeltaLio.TRACELVL ServiceStackTraceLevel { get { return GetTracelevel(pststationserviceStackTraceLevel); } } 
		[XmlIgnore]
		public WeltaLio.TRACELVL ServiceJobsTraceLevel { get { return GetTracelevel(pststationserviceJobsTraceLevel); } } 
		[XmlIgnore]
		public WeltaLio.TRACELVL ServiceEventsTraceLevel { get { return GetTracelevel(pststationserviceEventsTraceLevel); } } 
		[XmlIgnore]
		public WeltaLio.TRACELVL ServiceJobsThreadTraceLevel { get { return GetTracelevel(pststationserviceJobsThreadTraceLevel); } } 
		/// <summary>
		/// When nothing has set the path, the getter stores and returns ConfigurationPath plus
		/// pststationJobsThreadTraces. LoadConfig with one argument and SetDefaultConfig both
		/// assign the path, so the fallback is used only on instances they did not fill.
		/// </summary>
		[XmlIgnore]
		public string pststationserviceJobsThreadTracePath 
		{ 
			get 
			{ 
				if(p_pststationserviceJobsThreadTracePath == null)
				{
					p_pststationserviceJobsThreadTracePath = ConfigurationPath + @"\pststationJobsThreadTraces" ;
				}
				return p_pststationserviceJobsThreadTracePath; 
			} 
			set { p_pststationserviceJobsThreadTracePath = value; } 
		}
        /// <summary>
        /// Not stored in the file; only the two-argument LoadConfig sets it from its argument, and
        /// only after a file load.
        /// </summary>
        [XmlIgnore]
        public string _ConfigPathToDBFreeWare;

		/// <summary>
		/// XmlSerializer needs a public parameterless constructor; the field initializers supply
		/// the starting values.
		/// </summary>
		public PSTStationConfiguration()
		{
		}

        /// <summary>
        /// Get AOMTrace TRACELVL corresponding to the filebased tracelevel
        /// The filebased tracelevel is the knuth from 0 to 10
        /// the AOMTrace TRACE LEVEL is 0 : none, 1 : Syntethis Traces, 3 : Detailed Traces, 10 : Very Detailed Traces (with method entering leaving and variables)
        /// </summary>
        /// <param name="tracelvl"></param>
        /// <returns></returns>
        private WeltaLio.TRACELVL GetTracelevel(int tracelvl)
        {
            // Stored levels run from 0 to 10; 3 to 9 all give COMMENT, e.g. 7 maps to COMMENT,
            // while 11 or -1 fall to NONE.
            switch (tracelvl)
            {
                case 0:
                    return WeltaLio.TRACELVL.NONE;
                case 1:
                    return WeltaLio.TRACELVL.ERROR;
                case 2:
                    return WeltaLio.TRACELVL.WARNING;
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                    return WeltaLio.TRACELVL.COMMENT;
                case 10:
                    return WeltaLio.TRACELVL.POLL;
                default:
                    return WeltaLio.TRACELVL.NONE;
            }
        }
        /// <summary>
        /// Write-only; LoadConfig passes in the trace it was given.
        /// </summary>
        public WeltaLio.FensaVik AOMTraceContext
        {
            set
            {
                AOMTrace = value;
            }
        }
		/// <summary>
		/// Returns the shared configuration and loads it only on the first call. The trace may be
		/// null, in which case nothing is logged.
		/// </summary>
		public static PSTStationConfiguration LoadConfig(WeltaLio.FensaVik AOMTrace)
		{
			if(AOMTrace!=null) AOMTrace.TRACE_ENTER();
			if(PSTStationConfiguration.currentConfig == null)
			{
				// A missing file goes straight to defaults. A file that exists but fails at any
				// step below is replaced through the catch.
				if (File.Exists(ConfigurationPath+ @"\" +CONFIGURATION_FILE))
				{
					try 
					{
						if(AOMTrace!=null)AOMTrace.TRACE("Loading configuration from '" + ConfigurationPath+@"\"+CONFIGURATION_FILE + "'");
						// Uses the same default namespace as SaveConfig, so files written by this
						// class can be read back.
						XmlSerializer s = new XmlSerializer(typeof(PSTStationConfiguration), "http://www.melsaren.com");
						FileStream fs = new FileStream(ConfigurationPath+@"\"+CONFIGURATION_FILE, FileMode.Open);
						XmlTextReader r = new XmlTextReader(fs);
						// Stops external resources such as DTDs from being fetched while the file
						// is read.
						r.XmlResolver = null;
						// Only public members not marked XmlIgnore come from the file; every
						// XmlIgnore field keeps its initializer here, so the derived values below
						// must be rebuilt after each load. The file is closed even when it cannot
						// be read, so the defaults can be saved over it.
						try
						{
							currentConfig = (PSTStationConfiguration)s.Deserialize(r);
						}
						finally
						{
							fs.Close();
						}
						// The file keeps dbPath and bmfdbPath apart; this step makes dbPath equal
						// to bmfdbPath.
						currentConfig.dbPath = currentConfig.bmfdbPath;
						// Example: bmfTracePath C:\Logs\bmf.txt gives folder C:\Logs and
						// pststationTracePath C:\Logs\pststationTraces.txt. If bmfTracePath is
						// missing from the file, GetDirectoryName returns null and each derived
						// path starts with a bare backslash.
						String bmfTraceDir = Path.GetDirectoryName(currentConfig.bmfTracePath);
						currentConfig.pststationTracePath = bmfTraceDir + @"\" + @"pststationTraces.txt";
						currentConfig.pststationserviceTracePath = bmfTraceDir + @"\" + @"backupMyFolderServiceTraces.txt";
						currentConfig.pststationserviceEventsTracePath = bmfTraceDir + @"\" + @"backupMyFolderServiceEventsTraces.txt";
						currentConfig.pststationserviceStackTracePath = bmfTraceDir + @"\" + @"backupMyFolderServiceStackTraces.txt";
						currentConfig.pststationserviceJobsTracePath = bmfTraceDir + @"\" + @"backupMyFolderServiceJobsTraces.txt";
						currentConfig.pststationserviceJobsThreadTracePath = bmfTraceDir + @"\" + @"backupMyFolderServiceJobsThreadTraces";
						// One stored level drives every component; for example, bmfTraceLevel 10
						// makes each trace level property return POLL.
						currentConfig.pststationserviceTraceLevel = currentConfig.bmfTraceLevel;
						currentConfig.pststationTraceLevel = currentConfig.bmfTraceLevel;
						currentConfig.pststationserviceEventsTraceLevel = currentConfig.bmfTraceLevel;
						currentConfig.pststationserviceStackTraceLevel = currentConfig.bmfTraceLevel;
						currentConfig.pststationserviceJobsTraceLevel = currentConfig.bmfTraceLevel;
						currentConfig.pststationserviceJobsThreadTraceLevel = currentConfig.bmfTraceLevel;
						currentConfig.pststationserviceTraceAppend = currentConfig.bmfTraceAppend;
						currentConfig.pststationTraceAppend = currentConfig.bmfTraceAppend;
						currentConfig.pststationserviceEventsTraceAppend = currentConfig.bmfTraceAppend;
						currentConfig.pststationserviceStackTraceAppend = currentConfig.bmfTraceAppend;
						currentConfig.pststationserviceJobsTraceAppend = currentConfig.bmfTraceAppend;
						currentConfig.pststationserviceJobsThreadTraceAppend = currentConfig.bmfTraceAppend;
						// Example: backupWorkingPath D:\Work gives D:\Work\Backup.pst.
						currentConfig.txtBackupPstFile = currentConfig.backupWorkingPath + @"\Backup.pst";
						// Writes the file back at once and also logs the settings through
						// dumpConfiguration. Only stored members reach the file, so the derived
						// values above are not written.
						SaveConfig(AOMTrace);
					}
					catch (Exception ex)
					{
						// Reached when reading, deriving or saving fails. A failure after
						// Deserialize can leave a partly set currentConfig, which SetDefaultConfig
						// then replaces.
						if(AOMTrace!=null)AOMTrace.TRACE("The file '" + ConfigurationPath+ @"\" +CONFIGURATION_FILE + "' doesn't exists. Load default config.");
						PSTStationConfiguration.SetDefaultConfig();
						if(AOMTrace!=null)AOMTrace.TRACE("Settings loaded will be default");
						dumpConfiguration(AOMTrace);
						try
						{
							// FileMode.Create replaces any earlier err.txt, so it holds only the
							// last load error; a failure to write it is ignored.
							FileStream fs = new FileStream(ConfigurationPath + @"\err.txt", FileMode.Create);
							StreamWriter sw = new StreamWriter(fs);
							sw.WriteLine("error in config load : " + ex.Message);
							sw.Close();
						}
						catch (Exception)
						{}
					}
				}
				else
				{
						if(AOMTrace!=null)AOMTrace.TRACE("The file '" + ConfigurationPath+ @"\" +CONFIGURATION_FILE + "' doesn't exists. Load default config.");
						if(!Directory.Exists(ConfigurationPath))
						{
							Directory.CreateDirectory(ConfigurationPath);
						}
					PSTStationConfiguration.SetDefaultConfig();
					if(AOMTrace!=null)AOMTrace.TRACE("Settings loaded will be default");
					dumpConfiguration(AOMTrace);
				}
				// Runs on every first-load path, so the stored trace is the one passed to the
				// first call; later calls skip this block and keep it.
				currentConfig.AOMTraceContext = AOMTrace;
				try
				{
					// Directory.Exists returns false for a null or invalid path. Any error from
					// CreateDirectory is swallowed, so the returned settings may name a folder
					// that does not exist.
					if (!Directory.Exists(currentConfig.backupWorkingPath))
					{
						if(AOMTrace!=null)AOMTrace.TRACE("Create backup directory:"+currentConfig.backupWorkingPath);
						Directory.CreateDirectory(currentConfig.backupWorkingPath);
					}
				}
				catch {}
			}
			// The first call and every later call return the same shared object.
			if(AOMTrace!=null) AOMTrace.TRACE_EXIT();
			return currentConfig;		
		}

		/// <summary>
		/// Follows the same flow as the other overload, with one more argument kept in
		/// _ConfigPathToDBFreeWare.
		/// </summary>
		public static PSTStationConfiguration LoadConfig(WeltaLio.FensaVik AOMTrace, string ConfigPathToDBFreeWare)
		{
			if(AOMTrace!=null) AOMTrace.TRACE_ENTER();
			if(PSTStationConfiguration.currentConfig == null)
			{
				if (File.Exists(ConfigurationPath+ @"\" +CONFIGURATION_FILE))
				{
					try 
					{
						if(AOMTrace!=null)AOMTrace.TRACE("Loading configuration from '" + ConfigurationPath+@"\"+CONFIGURATION_FILE + "'");
						XmlSerializer s = new XmlSerializer(typeof(PSTStationConfiguration), "http://www.melsaren.com");
						FileStream fs = new FileStream(ConfigurationPath+@"\"+CONFIGURATION_FILE, FileMode.Open);
						XmlTextReader r = new XmlTextReader(fs);
						r.XmlResolver = null;
						try
						{
							currentConfig = (PSTStationConfiguration)s.Deserialize(r);
						}
						finally
						{
							fs.Close();
						}
						// Only a successful file load stores the argument; the default paths leave
						// the value SetDefaultConfig gave. No trace paths, levels, dbPath or
						// backup file are derived here, so those in-memory fields keep their
						// initializers after a file load.
						currentConfig._ConfigPathToDBFreeWare = ConfigPathToDBFreeWare;
						dumpConfiguration(AOMTrace);
						PSTStationConfiguration.SaveConfig(AOMTrace);
					}
					catch (Exception ex)
					{
						if(AOMTrace!=null)AOMTrace.TRACE("The file '" + ConfigurationPath+ @"\" +CONFIGURATION_FILE + "' doesn't exists. Load default config.");
						PSTStationConfiguration.SetDefaultConfig();
						if(AOMTrace!=null)AOMTrace.TRACE("Settings loaded will be default");
						dumpConfiguration(AOMTrace);
						try
						{
							FileStream fs = new FileStream(ConfigurationPath + @"\err.txt", FileMode.Create);
							StreamWriter sw = new StreamWriter(fs);
							sw.WriteLine("error in config load : " + ex.Message);
							sw.Close();
						}
						catch (Exception)
						{}
					}
				}
				else
				{
						if(AOMTrace!=null)AOMTrace.TRACE("The file '" + ConfigurationPath+ @"\" +CONFIGURATION_FILE + "' doesn't exists. Load default config.");
						if(!Directory.Exists(ConfigurationPath))
						{
							Directory.CreateDirectory(ConfigurationPath);
						}
					PSTStationConfiguration.SetDefaultConfig();
					if(AOMTrace!=null)AOMTrace.TRACE("Settings loaded will be default");
					dumpConfiguration(AOMTrace);
				}
				// Same one-time trace assignment and backup folder step as in the other overload.
				currentConfig.AOMTraceContext = AOMTrace;
				try
				{
					if (!Directory.Exists(currentConfig.backupWorkingPath))
					{
						if(AOMTrace!=null)AOMTrace.TRACE("Create backup directory:"+currentConfig.backupWorkingPath);
						Directory.CreateDirectory(currentConfig.backupWorkingPath);
					}
				}
				catch {}
			}
			if(AOMTrace!=null) AOMTrace.TRACE_EXIT();
			return currentConfig;		
		}

		/// <summary>
		/// Writes currentConfig over Settings.xml and creates the settings folder if needed. With
		/// currentConfig null, it builds defaults instead; SetDefaultConfig then calls back here
		/// with currentConfig set, so the file is written on that inner call.
		/// </summary>
		public static void SaveConfig(WeltaLio.FensaVik AOMTrace)
		{
			if (PSTStationConfiguration.currentConfig != null)
			{
				XmlSerializer s = new XmlSerializer(typeof(PSTStationConfiguration), "http://www.melsaren.com");
				if (!Directory.Exists(ConfigurationPath))
				{
					Directory.CreateDirectory(ConfigurationPath);
				}
				// StreamWriter truncates an existing file, so the file ends up holding only this
				// serialization.
				TextWriter w = new StreamWriter(ConfigurationPath+@"\"+CONFIGURATION_FILE);
				s.Serialize(w, PSTStationConfiguration.currentConfig);
				w.Close();
				dumpConfiguration(AOMTrace);
			}
			else
			{
				PSTStationConfiguration.SetDefaultConfig();
				if(AOMTrace!=null)AOMTrace.TRACE("Settings saved will be default");
				dumpConfiguration(AOMTrace);
			}
		}

		/// <summary>
		/// Logs the settings through the given trace and does nothing when the trace is null. With
		/// a trace, it reads currentConfig, which must already be set.
		/// </summary>
		public static void dumpConfiguration(WeltaLio.FensaVik AOMTrace)
		{
			if(AOMTrace!=null)
			{
				AOMTrace.TRACE("--- Environment settings ---");
				AOMTrace.TRACE("Database path                       : " + PSTStationConfiguration.currentConfig.dbPath);
				AOMTrace.TRACE("Corporate Mode                      : " + PSTStationConfiguration.currentConfig.corporate);
				AOMTrace.TRACE("BackypMyFolder Refresh RemotePort   : " + PSTStationConfiguration.currentConfig.pststationRemotePort);

				AOMTrace.TRACE("ServiceRemotePort                   : " + PSTStationConfiguration.currentConfig.pststationServiceRemotePort);
				AOMTrace.TRACE("--- Job settings ---");
				AOMTrace.TRACE("backupWorkingPath                   : " + PSTStationConfiguration.currentConfig.backupWorkingPath);
				AOMTrace.TRACE("overwriteOldBackup                  : " + PSTStationConfiguration.currentConfig.overwriteOldBackup);
				AOMTrace.TRACE("bmfdbPath                           : " + PSTStationConfiguration.currentConfig.bmfdbPath);
				AOMTrace.TRACE("backupWorkingPath                   : " + PSTStationConfiguration.currentConfig.backupWorkingPath);
				AOMTrace.TRACE("bmfTracePath                        : " + PSTStationConfiguration.currentConfig.bmfTracePath);
				AOMTrace.TRACE("bmfTraceLevel                       : " + PSTStationConfiguration.currentConfig.bmfTraceLevel);
				AOMTrace.TRACE("bmfTraceAppend                      : " + PSTStationConfiguration.currentConfig.bmfTraceAppend);
				AOMTrace.TRACE("chkExcludeAttach                    : " + PSTStationConfiguration.currentConfig.chkExcludeAttach);
				AOMTrace.TRACE("showSummary                         : " + PSTStationConfiguration.currentConfig.showSummary);
				AOMTrace.TRACE("chkWriteStatusInPSTs                : " + PSTStationConfiguration.currentConfig.chkWriteStatusInPSTs);
				AOMTrace.TRACE("chkIncludeSubfolders                : " + PSTStationConfiguration.currentConfig.chkIncludeSubfolders);
				AOMTrace.TRACE("chkOutLookClose                     : " + PSTStationConfiguration.currentConfig.chkOutLookClose);
				AOMTrace.TRACE("chkResetBackupPST                   : " + PSTStationConfiguration.currentConfig.chkResetBackupPST);
				AOMTrace.TRACE("dtHourStartAt                       : " + PSTStationConfiguration.currentConfig.dtHourStartAt);
				AOMTrace.TRACE("txtBackupPstFile                    : " + PSTStationConfiguration.currentConfig.txtBackupPstFile);
				AOMTrace.TRACE("FullPstBackup                       : " + PSTStationConfiguration.currentConfig.bFullPstBackup);
				AOMTrace.TRACE("chkResetBackupPST                   : " + PSTStationConfiguration.currentConfig.chkResetBackupPST);
				AOMTrace.TRACE("chkAlowBackupPST                    : " + PSTStationConfiguration.currentConfig.chkAlowBackupPST);

				AOMTrace.TRACE("--- Trace settings ---");
				AOMTrace.TRACE("pststationTracePath                 : " + PSTStationConfiguration.currentConfig.pststationTracePath);
				AOMTrace.TRACE("pststationTraceLevel                : " + PSTStationConfiguration.currentConfig.pststationTraceLevel);
				AOMTrace.TRACE("pststationTraceAppend               : " + PSTStationConfiguration.currentConfig.pststationTraceAppend);
				AOMTrace.TRACE("pststationserviceTracePath          : " + PSTStationConfiguration.currentConfig.pststationserviceTracePath);
				AOMTrace.TRACE("pststationserviceTraceLevel         : " + PSTStationConfiguration.currentConfig.pststationserviceTraceLevel);
				AOMTrace.TRACE("pststationserviceTraceAppend        : " + PSTStationConfiguration.currentConfig.pststationserviceTraceAppend);
				AOMTrace.TRACE("pststationserviceEventsTracePath    : " + PSTStationConfiguration.currentConfig.pststationserviceEventsTracePath);
				AOMTrace.TRACE("pststationserviceEventsTraceLevel   : " + PSTStationConfiguration.currentConfig.pststationserviceEventsTraceLevel);
				AOMTrace.TRACE("pststationserviceEventsTraceAppend  : " + PSTStationConfiguration.currentConfig.pststationserviceEventsTraceAppend);
				AOMTrace.TRACE("pststationserviceStackTracePath     : " + PSTStationConfiguration.currentConfig.pststationserviceStackTracePath);
				AOMTrace.TRACE("pststationserviceStackTraceLevel    : " + PSTStationConfiguration.currentConfig.pststationserviceStackTraceLevel);
				AOMTrace.TRACE("pststationserviceStackTraceAppend   : " + PSTStationConfiguration.currentConfig.pststationserviceStackTraceAppend);
				AOMTrace.TRACE("pststationserviceJobsTracePath      : " + PSTStationConfiguration.currentConfig.pststationserviceJobsTracePath);
				AOMTrace.TRACE("pststationserviceJobsTraceLevel     : " + PSTStationConfiguration.currentConfig.pststationserviceJobsTraceLevel);
				AOMTrace.TRACE("pststationserviceJobsTraceAppend    : " + PSTStationConfiguration.currentConfig.pststationserviceJobsTraceAppend);
				AOMTrace.TRACE("ThreadJobNumber                     : " + PSTStationConfiguration.currentConfig.ThJobNumb);
			}
		}
		/// <summary>
		/// Builds a fresh settings object with paths under ConfigurationPath, makes it
		/// currentConfig and saves it, overwriting any existing Settings.xml.
		/// </summary>
		private static void SetDefaultConfig()
		{
			PSTStationConfiguration._defConfig = new PSTStationConfiguration();
			_defConfig.language = "English";
			_defConfig.bmfdbPath = PSTStationConfiguration.ConfigurationPath + @"\database\BackupMyFolder.mdb";
			_defConfig.dbPath = _defConfig.bmfdbPath;
			_defConfig.backupWorkingPath = ConfigurationPath + @"\BackupDirectory";
			_defConfig.bmfTracePath = ConfigurationPath + @"\backupmyfolderTraces.txt";
			_defConfig.bmfTraceLevel = 0;
			_defConfig.bmfTraceAppend = false;
			_defConfig.showSummary = true;
			_defConfig.chkExcludeAttach = false;
			_defConfig.chkWriteStatusInPSTs = true;
			_defConfig.chkIncludeSubfolders = true;
			_defConfig.chkOutLookClose = false;
			_defConfig.chkResetBackupPST = true;
			_defConfig.chkResetBackupPST = true;
			// Hour and minute are not zero-padded; for example, 9:05 gives 9:5.
			_defConfig.dtHourStartAt = DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString();
			_defConfig.txtBackupPstFile = ConfigurationPath + @"\BackupDirectory\Backup.pst";
			_defConfig.bFullPstBackup = true;
			// Of the assignments to chkResetBackupPST, this last one wins, so the defaults hold
			// false.
			_defConfig.chkResetBackupPST = false;
			_defConfig.chkAlowBackupPST = true;
			_defConfig.backupWorkingPath = ConfigurationPath + @"\BackupDirectory";
			_defConfig.overwriteOldBackup = true;
			_defConfig.corporate = false;
			_defConfig._ConfigPathToDBFreeWare = "";

			// These trace files match what the one-argument LoadConfig would derive from the
			// default bmfTracePath, since that file also sits directly in ConfigurationPath.
			_defConfig.pststationTracePath = ConfigurationPath + @"\pststationTraces.txt";
			_defConfig.pststationserviceTracePath = ConfigurationPath + @"\backupMyFolderServiceTraces.txt";
			_defConfig.pststationserviceEventsTracePath = ConfigurationPath + @"\backupMyFolderServiceEventsTraces.txt";
			_defConfig.pststationserviceStackTracePath = ConfigurationPath + @"\backupMyFolderServiceStackTraces.txt";
			_defConfig.pststationserviceJobsTracePath = ConfigurationPath + @"\backupMyFolderServiceJobsTraces.txt";
			_defConfig.pststationserviceJobsThreadTracePath = ConfigurationPath + @"\backupMyFolderServiceJobsThreadTraces";
			_defConfig.pststationserviceTraceLevel = 0;
			_defConfig.pststationTraceLevel = 0;
			_defConfig.pststationserviceEventsTraceLevel = 0;
			_defConfig.pststationserviceStackTraceLevel = 0;
			_defConfig.pststationserviceJobsTraceLevel = 0;
			_defConfig.pststationserviceJobsThreadTraceLevel = 0;
			_defConfig.pststationserviceTraceAppend = false;
			_defConfig.pststationTraceAppend = false;
			_defConfig.pststationserviceEventsTraceAppend = false;
			_defConfig.pststationserviceStackTraceAppend = false;
			_defConfig.pststationserviceJobsTraceAppend = false;
			_defConfig.pststationserviceJobsThreadTraceAppend = false;
			_defConfig.pststationRemotePort = 3831;
			// currentConfig is set before saving, so SaveConfig takes its write branch instead of
			// calling back here.
			PSTStationConfiguration.currentConfig = _defConfig;
			PSTStationConfiguration.SaveConfig(null);
		}
	}
}
