/*
 * Connects to Outlook as a COM add-in and keeps one backup job, stored in the job database, in
 * step with the PST stores of the current MAPI profile. It marks stores and folders for backup by
 * writing custom MAPI properties through the native helpers in Module. OnConnection stores the
 * Outlook application, loads configuration and tracing, creates the shared hashtables, runs
 * InitFoldersToBackupList and opens a local TCP remoting channel; OnStartupComplete opens the MAPI
 * session and builds the menu; OnBeginShutdown and OnDisconnection undo both. The static members
 * (newJob, applicationObject and the three hashtables) are shared by every static helper, so those
 * helpers need OnConnection to have run first. Store enumeration works on ';'-separated records
 * from GetMsgStoresTable, each split into a 48-character part and a remainder, and job changes
 * reach the database through UpdateToDB or AddToDB, which then signal the backup service.
 */
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System;
using System.Collections;
using System.ServiceProcess;

using Extensibility;
using Microsoft.Office.Interop.Outlook;
using MAPI;
using Microsoft.Office.Core;
using Microsoft.Win32;
using System.Windows.Forms;

using PSTStationCore;
using WeltaLio;
using System.Diagnostics;

using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

using Exception = System.Exception;

namespace BackupMyFolder
{
	/// <summary>
	/// The object for implementing an Add-in.
	/// </summary>
	[ProgId("BackupMyFolder.Connect")]
	[Guid("0CB1A4B3-3837-4904-BEA5-A2411FDDDDFC")]
	public class Connect : Object, Extensibility.IDTExtensibility2
	{
		// MAPI property types
		internal const uint PT_LONG = 0x00000003;
		internal const uint PT_STRING8 = 0x0000001E;
		internal const uint PT_BINARY = 0x00000102;
		internal const uint PT_BOOLEAN = 0x0000000B;
		// Internal property, identify the PST
		internal const uint PR_PSTPLUGIN = PT_LONG + (0x7001u << 16);
		// Internal property, identify the folder to backup
		internal const uint PR_BACKUPMYFOLDER = PT_LONG + (0x7002u << 16);
		// Internal property, identify the folder to exclude attachments
		internal const uint PR_BACKUPMYFOLDER_EXCLUDEATT = PT_LONG + (0x7003u << 16);
		// Internal property, identify the folder to add properities to mail before
		internal const uint PR_BACKUPMYFOLDER_ADDINFO = PT_LONG + (0x7004u << 16);
		// Internal property, identify the folder last backup date
		internal const uint PR_BACKUPMYFOLDER_LASTDATE = PT_STRING8 + (0x7005u << 16);
		// Internal property, identify the folder size
		internal const uint PR_BACKUPMYFOLDER_FOLDERSIZE = PT_STRING8 + (0x7006u << 16);
		// Internal property, identify the expired PST
		internal const uint PR_PSTPLUGIN_EXPIRED = PT_LONG + (0x7007u << 16);
		// Internal property, identify the folder to make a copy
		internal const uint PR_BACKUPMYFOLDER_INCLUDESUB = PT_BOOLEAN + (0x7008u << 16);
		// Internal property, identify the folder to not copy folder
		internal const uint PR_BACKUPMYFOLDER_NOBACKUP = PT_BOOLEAN + (0x7009u << 16);
		// Internal property, identify the number of items backup in a folder
		internal const uint PR_BACKUPMYFOLDER_ITEMCOUNT = PT_LONG + (0x700Au << 16);
		/// <summary>
		/// Tags follow the MAPI layout, with the property ID in the high 16 bits and the type in
		/// the low 16 bits, so this one is 0x700B0000 + 0x0102 = 0x700B0102. On a store's root it
		/// holds the folder-level selection as folder entry IDs joined with no separator. Readers
		/// cut it into 48-character pieces, so a 144-character value gives three folders and any
		/// remainder under 48 characters is ignored by the integer division.
		/// </summary>
		internal const uint PR_BACKUPMYFOLDER_FOLDERSEID = PT_BINARY + (0x700Bu << 16);
		/// <summary>
		/// Built the same way with the string type: 0x700C0000 + 0x001E = 0x700C001E.
		/// </summary>
		internal const uint PR_BACKUPMYFOLDER_PSTFILE = PT_STRING8 + (0x700Cu << 16);

		/// <summary>
		/// Set by MyEditMenu_Backup_Click to the highest ancestor of the chosen folder that still
		/// has a non-empty name; it is reset to null at the start of each click, so no value
		/// carries over between clicks.
		/// </summary>
		private Object oRootFolder = null;
		/// <summary>
		/// Cached major version of Outlook; 0 means not read yet or not parseable, so
		/// GetOutlookVersion tries again on its next call.
		/// </summary>
		private int OutlookVersion = 0;
		/// <summary>
		/// Template read from the add-in's own directory by ExportLast10; it must contain the
		/// [START_…]/[END_…] markers that method cuts apart, or the export fails inside its try
		/// block.
		/// </summary>
		private string htmlFile = "ExportLast10.htm";
				
		/// <summary>
		/// The single job the add-in edits, shared by all static helpers. It stays null until
		/// InitFoldersToBackupList, FolderLevelBackupOption or FullPstBackupOption loads the first
		/// database job or creates job 1; AddToDB dereferences it directly, so it must be set
		/// before that call.
		/// </summary>
		internal static Job newJob = null;

		#region "Accessors"

		/// <summary>
		/// Late-bound explorer from OnStartupComplete; the click handler reads its CurrentFolder
		/// and calls SelectFolder on it through reflection, so it must be set before any menu
		/// click.
		/// </summary>
		private Object oActiveExplorer = null;
		/// <summary>
		/// Source of the "Menu Bar" and "Folder Context Menu" bars; its OnUpdate event drives
		/// oCommandBars_OnUpdate and is unhooked in OnBeginShutdown.
		/// </summary>
		private Microsoft.Office.Core.CommandBars oCommandBars = null;

		/// <summary>
		/// Context-menu button, recreated by oCommandBars_OnUpdate whenever the context menu no
		/// longer holds a control with CTX_BackupMyFolder_TAG.
		/// </summary>
		private Microsoft.Office.Core.CommandBarButton MyCtxMenu_Backup = null;
		#region "BackupMyFolder! menu"
		/// <summary>
		/// The popup and its buttons are kept in fields so OnBeginShutdown can delete the popup and
		/// release all of them.
		/// </summary>
		private Microsoft.Office.Core.CommandBarButton MyEditMenu_Backup = null;
		private Microsoft.Office.Core.CommandBarPopup MyEditMenu_BackupTool = null;
		private Microsoft.Office.Core.CommandBarButton MyEditMenu_BackupStat = null;
		private Microsoft.Office.Core.CommandBarButton MyEditMenu_BackupConf = null;
		private Microsoft.Office.Core.CommandBarButton MyEditMenu_BackupList = null;
		private Microsoft.Office.Core.CommandBarButton MyEditMenu_BackupHelp = null;
		#endregion
		/// <summary>
		/// Control found on the folder context menu by oCommandBars_OnUpdate; the click handler
		/// executes it to make the right-clicked folder current and clears it afterwards.
		/// </summary>
		private Microsoft.Office.Core.CommandBarControl oOpenControl = null;
		/// <summary>
		/// Name of the right-clicked folder, refreshed on each visible context-menu update and
		/// compared with the explorer's current folder in MyEditMenu_Backup_Click.
		/// </summary>
		private string selFolderName = "";
		private bool bFirst = true;
		/// <summary>
		/// Guards against attaching the Click handler twice to the same context button; it is reset
		/// when a new button is created and at shutdown.
		/// </summary>
		private bool bCtxBackupEventRegistered = false;

		#endregion

		#region "Context menu and buttons event handler tags"

		/// <summary>
		/// Tags are how MyEditMenu_Backup_Click, which serves both the context entry and the menu
		/// entry, tells its caller apart, and how FindControl spots an entry already added.
		/// </summary>
		private const String CTX_BackupMyFolder_TAG = "CTX_BackupMyFolder";
		private const String CTX_BackupMyFolderStatus_TAG = "CTX_BackupMyFolder_Status";
		private const String MNU_Edit_BackupMyFolder_TAG = "MNU_Edit_BackupMyFolder";
		private const String MNU_Edit_BackupMyFolderTool_TAG = "MNU_Edit_BackupMyFolderTool";
		private const String MNU_Edit_BackupMyFolderConf_TAG = "MNU_Edit_BackupMyFolderConf";
		private const String MNU_Edit_BackupMyFolderStat_TAG = "MNU_Edit_BackupMyFolderStat";
		private const String MNU_Edit_BackupMyFolderList_TAG = "MNU_Edit_BackupMyFolderList";
		private const String MNU_Edit_BackupMyFolderStatus_TAG = "MNU_Edit_BackupMyFolderStatus";
		private const String MNU_Edit_BackupMyFolderHelp_TAG = "MNU_Edit_BackupMyFolderHelp";
		#endregion

		#region "Application properties"

		/// <summary>
		/// The Outlook Application object passed to OnConnection. It is static so that static
		/// helpers can call GetNamespace on it through InvokeMember, and it becomes null in
		/// OnDisconnection.
		/// </summary>
		public static Object applicationObject;
		/// <summary>
		/// Created once in OnConnection and shown again on every "List" click, so it keeps its
		/// state between showings.
		/// </summary>
		internal static FrmFolderView folderView;

		#endregion

		#region "Trace object"
		/// <summary>
		/// Instance trace; the static helpers take it as a parameter because they cannot reach this
		/// field.
		/// </summary>
		public WeltaLio.FensaVik AOMTrace = null;
		#endregion


		/// <summary>
		/// Folder-level selection in memory, keyed by the folder entry ID followed by the two
		/// store-side IDs, with EntryParamsFolders values. AddFolderToBackupToList and
		/// DeleteFolderToBackupFromList rebuild the FOLDERSEID property of a store from the entries
		/// sharing its StoreEntryID.
		/// </summary>
		public static Hashtable _ListFoldersBackupEIDs;
		/// <summary>
		/// Root folders of the stores the job backs up, filled by InitFoldersToBackupList (keyed by
		/// the folder object) or by FullPstBackupOption (keyed by the joined store IDs) and cleared
		/// by FullPstBackupOption first.
		/// </summary>
		public static Hashtable _ListMapiFolders;
		/// <summary>
		/// Every store of the profile whose root could be opened, keyed by its two joined IDs, with
		/// its PST path; InitFoldersToBackupList compares job sources against it in both
		/// directions.
		/// </summary>
		private static Hashtable _ListAllMapiFoldersInProf;

		//parametres
		public string[] tabSB;

		#region "Connect object's constructors"

		#region "Domain management"
		AppDomain mydomain;
		#endregion

		/// <summary>
		/// The resolver is hooked before anything else runs, so assemblies such as PSTStationCore
		/// and WeltaLio can be loaded from the add-in's folder rather than only from the host
		/// process's probing path.
		/// </summary>
		public Connect()
		{
			mydomain = AppDomain.CurrentDomain;
			mydomain.AssemblyResolve += new ResolveEventHandler(mydomain_AssemblyResolve);
		}

		/// <summary>
		/// Only the simple name is kept: a request for "WeltaLio, Version=…, Culture=neutral"
		/// splits on ',' to "WeltaLio", so the file tried is &lt;add-in folder&gt;\WeltaLio.dll. A
		/// missing file or a failed load returns null, which lets the runtime report the assembly
		/// as not found.
		/// </summary>
		private Assembly mydomain_AssemblyResolve(Object sender, ResolveEventArgs args)
		{
		    string[] myArg = args.Name.Split(",".ToCharArray());

			string pDllPath;

		    pDllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + myArg[0] + ".dll";

			Assembly pAssembly = null;

		    // Load errors are swallowed, so a damaged DLL looks to the runtime like a missing one
		    // rather than raising from inside the resolve event.
		    try
		    {
				if (File.Exists(pDllPath))
				{
                    pAssembly = Assembly.LoadFrom(pDllPath);
				}

            }
		    catch
		    {
            }

			return pAssembly;
		}
		#endregion

		#region "Extensibility"

		#region "DLL import"

		/// <summary>
		/// The wrappers below convert each StringBuilder into an AnsiBuffer for the native Module
		/// call; the using blocks dispose those buffers as soon as the call returns, and only the
		/// result is passed back.
		/// </summary>
		private static void OpenMAPISession() { global::Module.GetMAPISession(); }

		private static void CloseMAPISession() { global::Module.CloseMAPISession(); }

		private static unsafe bool IsMSPST(StringBuilder StoreID) { using (AnsiBuffer storeIDAnsi = new AnsiBuffer(StoreID)) return global::Module.IsMSPST(storeIDAnsi); }

		/// <summary>
		/// Size of the buffer GetMsgStoresTable needs; every caller allocates a StringBuilder of
		/// exactly this capacity and treats 0 as "no stores to scan".
		/// </summary>
		public static int GetLengthEntryPropertiesID() { return global::Module.GetLengthEntryPropertiesID(); }

		/// <summary>
		/// Length of the property's current value on a folder; callers treat 0 as "no property" and
		/// otherwise size the ReadMapiPropertyFromFolder buffer with it.
		/// </summary>
		private static unsafe int GetLengthFolderEID(uint Property, StringBuilder StoreID, StringBuilder EntryIDS) { using (AnsiBuffer storeIDAnsi = new AnsiBuffer(StoreID), entryIDSAnsi = new AnsiBuffer(EntryIDS)) return global::Module.GetLengthFolderEID(Property, storeIDAnsi, entryIDSAnsi); }

		/// <summary>
		/// Fills the buffer with one ';'-terminated record per store; callers take the first 48
		/// characters of a record as one ID and the rest as the other.
		/// </summary>
		private static unsafe bool GetMsgStoresTable(StringBuilder entryPropertiesID) { using (AnsiBuffer entryPropertiesIDAnsi = new AnsiBuffer(entryPropertiesID)) return global::Module.GetMsgStoresTable(entryPropertiesIDAnsi); }

		/// <summary>
		/// Callers use this two ways: with true and the configured flags to mark a folder or store,
		/// and with all flags false and a null path for the step their traces call deleting the
		/// properties.
		/// </summary>
		private static unsafe bool WritePropertiesToFolder(StringBuilder StoreID, StringBuilder EntryID, StringBuilder StoreEntryID,
														StringBuilder RootEntryID, bool BackupMyFolder, bool ExcludeAttachments, bool AddInfo,
														bool IncludeSubfolders, StringBuilder txtPstFile, bool DoNotBackup)
		{ using (AnsiBuffer storeIDAnsi = new AnsiBuffer(StoreID), entryIDAnsi = new AnsiBuffer(EntryID), storeEntryIDAnsi = new AnsiBuffer(StoreEntryID), rootEntryIDAnsi = new AnsiBuffer(RootEntryID), txtPstFileAnsi = new AnsiBuffer(txtPstFile)) return global::Module.WritePropertiesToFolder(storeIDAnsi, entryIDAnsi, storeEntryIDAnsi, rootEntryIDAnsi, BackupMyFolder, ExcludeAttachments, AddInfo, IncludeSubfolders, txtPstFileAnsi, DoNotBackup); }

		/// <summary>
		/// Argument order is tag, then store-side ID, then entry-side ID, then the output buffer,
		/// which must be sized from GetLengthFolderEID.
		/// </summary>
		private static unsafe bool ReadMapiPropertyFromFolder(uint Property, StringBuilder StoreID, StringBuilder EntryID, StringBuilder Result) { using (AnsiBuffer storeIDAnsi = new AnsiBuffer(StoreID), entryIDAnsi = new AnsiBuffer(EntryID), resultAnsi = new AnsiBuffer(Result)) return global::Module.ReadMapiPropertyFromFolder(Property, storeIDAnsi, entryIDAnsi, resultAnsi); }

		/// <summary>
		/// The value comes before the two IDs here, unlike the read and delete wrappers.
		/// </summary>
		private static unsafe bool WriteMapiPropertyFromFolder(uint Property, StringBuilder Value, StringBuilder StoreID, StringBuilder EntryID) { using (AnsiBuffer valueAnsi = new AnsiBuffer(Value), storeIDAnsi = new AnsiBuffer(StoreID), entryIDAnsi = new AnsiBuffer(EntryID)) return global::Module.WriteMapiPropertyFromFolder(Property, valueAnsi, storeIDAnsi, entryIDAnsi); }

		private static unsafe bool DeletePropertyInFolder(uint Property, StringBuilder StoreID, StringBuilder EntryID) { using (AnsiBuffer storeIDAnsi = new AnsiBuffer(StoreID), entryIDAnsi = new AnsiBuffer(EntryID)) return global::Module.DeletePropertyInFolder(Property, storeIDAnsi, entryIDAnsi); }

		internal static unsafe bool GetPSTpath(StringBuilder StoreEntryID, StringBuilder txtPstFile) { using (AnsiBuffer storeEntryIDAnsi = new AnsiBuffer(StoreEntryID), txtPstFileAnsi = new AnsiBuffer(txtPstFile)) return global::Module.GetPSTpath(storeEntryIDAnsi, txtPstFileAnsi); }

		/// <summary>
		/// Returns 0 when no path is available; callers then store an empty path instead of calling
		/// GetPSTpath.
		/// </summary>
		internal static unsafe int GetLengthPSTpath(StringBuilder StoreEntryID) { using (AnsiBuffer storeEntryIDAnsi = new AnsiBuffer(StoreEntryID)) return global::Module.GetLengthPSTpath(storeEntryIDAnsi); }

		/// <summary>
		/// Used with value 1 for PR_PSTPLUGIN and PR_BACKUPMYFOLDER when every store is added to
		/// the job.
		/// </summary>
		private static unsafe bool WriteIntPropertyToFolder(uint Property, int Value, StringBuilder StoreID, StringBuilder EntryID) { using (AnsiBuffer storeIDAnsi = new AnsiBuffer(StoreID), entryIDAnsi = new AnsiBuffer(EntryID)) return global::Module.WriteIntPropertyToFolder(Property, Value, storeIDAnsi, entryIDAnsi); }
		#endregion


		/// <summary>
		/// The order matters: the application must be stored before InitFoldersToBackupList, which
		/// calls GetNamespace on it, and the hashtables must exist before that call fills them. The
		/// remoting service type is registered only if the channel step gets through or finds the
		/// channel already there.
		/// </summary>
		public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
		{	

			applicationObject = application;

			// Intialize trace object
			FensaVik configTrace = null;
			// No trace exists yet because AOMTrace itself is built from the loaded trace path,
			// level and append settings, so LoadConfig gets null.
			PSTStationConfiguration.LoadConfig(configTrace);
			AOMTrace = FensaVik.InitTraces(PSTStationConfiguration.currentConfig.bmfTracePath, "BackupMyFolder", (TRACELVL)(PSTStationConfiguration.currentConfig.bmfTraceLevel), PSTStationConfiguration.currentConfig.bmfTraceAppend);
			AOMTrace.TRACE_ENTER();
			AOMTrace.TRACE("BackupMyFolder " + Assembly.GetExecutingAssembly().GetName().Version);
			PSTStationConfiguration.dumpConfiguration(AOMTrace);

			//Inilization de l'objet folderView
			folderView = new FrmFolderView(AOMTrace, applicationObject);

			//create new hashtable
			_ListFoldersBackupEIDs = new Hashtable();
			// The tables are recreated on every connection, so anything they held in a previous
			// load is dropped before the profile is scanned again.
			_ListMapiFolders = new Hashtable();
			_ListAllMapiFoldersInProf = new Hashtable();

			// A false result is not acted on; the connection continues with whatever the tables
			// hold.
			if (InitFoldersToBackupList())
			{
				AOMTrace.TRACE("Folders are loaded");
			}

			// Register .Net remoting events
			AOMTrace.TRACE("Create remote functions object with event handler");
			// This instance is separate from the ones remoting creates, because the type is
			// registered as SingleCall below.
			remFunc = new RemoteFunctions();

			// Register our object and start chanel
			try
			{
				AOMTrace.TRACE("Openning TcpChannel on port " + PSTStationConfiguration.currentConfig.pststationRemotePort.ToString());
				// Setting rejectRemoteRequests to true makes the TcpChannel accept connections
				// from the local machine only; the port comes from configuration.
				Hashtable channelProperties = new Hashtable();
				channelProperties["port"] = PSTStationConfiguration.currentConfig.pststationRemotePort;
				channelProperties["rejectRemoteRequests"] = true;
				// A name of its own: a wake-up of the service over remoting may already have left a client channel named "tcp".
				channelProperties["name"] = "BackupMyFolder";
				// Null sink providers give the channel the default binary formatter chains on both
				// sides.
				tcpServerChannel = new TcpChannel(channelProperties, null, null);
				ChannelServices.RegisterChannel(tcpServerChannel);
				AOMTrace.TRACE("TcpChannel created");
			}
			catch (RemotingException) 
			{
				// A RemotingException is taken to mean the channel is already registered, so the
				// service type is still registered below.
				AOMTrace.TRACE("The TcpChannel already exists");
			}
			catch (Exception e)
			{
				// Any other failure leaves the add-in without remoting: the method returns before
				// RegisterWellKnownServiceType.
				AOMTrace.TRACE_ERROR("Unable to register TcpChannel. Reason: " + e.Message);
				AOMTrace.TRACE_EXIT();
				return;
			}

			// With SingleCall, every call arriving at the URI "BackupMyFolder" is served by a
			// fresh RemoteFunctions instance.
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(RemoteFunctions), "BackupMyFolder", WellKnownObjectMode.SingleCall);

			AOMTrace.TRACE_EXIT();
		}



		/// <summary>
		/// Build a "Schedule string" for a daily backup
		/// </summary>
		/// <param name="AOMTrace">The trace object</param>
		/// <returns>A string that contains a daily schedule</returns>
		public static string BuildScheduleString(FensaVik AOMTrace)
		{

			// The schedule is daily, once per day, starting today at the time held in FrmConfig's
			// static _startTime; GetStringFromSchedule serializes it into the form the Job
			// constructor takes.
			Schedule schedule = new Schedule(AOMTrace);

			int type = 2;	//2=daily
			int frequency = 1;	//1=1/day

			schedule.Type = (ScheduleType)type;
			schedule.Frequency = frequency;
			schedule.StartTime = FrmConfig._startTime;
			schedule.StartDate = DateTime.Now;
			return schedule.GetStringFromSchedule();
		}

		/// <summary>
		/// In order, the method makes sure the working folder exists and that a job is loaded or
		/// created (on a first run it switches to full-PST mode and returns early). It records
		/// every profile store, strips folder lists in full-PST mode and collects folder-level
		/// selections, then drops job sources no longer in the profile. It may rebuild the sources
		/// from all stores and finally fills _ListMapiFolders for the tree view. It returns false
		/// only when an exception escapes the outer try.
		/// </summary>
		public bool InitFoldersToBackupList()
		{
            AOMTrace.TRACE_ENTER();

			EntryParamsFolders entryFolders = new EntryParamsFolders();//entryID dans le htable
			NameSpace oNS = null;
			string StrSchedule = "";
			bool chkFlag = false;//flag de comparaison pour pst
			StringBuilder szTxtPstPath = null;
			bool dPB = false;

			try
			{
				// Create BackupMyFolder directories
				try
				{
					// A failure to create the working folder is only traced; the scan goes on.
					if(!Directory.Exists(PSTStationConfiguration.currentConfig.backupWorkingPath))
					{
						Directory.CreateDirectory(PSTStationConfiguration.currentConfig.backupWorkingPath);
					}
				}
				catch(Exception e)
				{
					AOMTrace.TRACE("Error CreateDirectory: 'BackupDirectory'" + e.ToString());
				}

				string pJobName = "BackupMyFolder";

				// newJob is static and survives between calls, so only the first call reads the
				// job table.
				if (newJob == null)
				{
					Job[] jobs = Job.GetAllJobsFromDB(AOMTrace);
					
					// A null or empty job table means a first run: job 1 is created with a daily
					// schedule, Scheduled status and a NonScheduled result, targeting the working
					// folder.
					if (jobs == null || jobs.Length == 0)
					{
						StrSchedule = BuildScheduleString(AOMTrace);
						newJob = new Job(AOMTrace, 1, pJobName, JobAction.Backup, JobStatus.Scheduled, JobResult.NonScheduled,
							0, 0, PSTStationConfiguration.currentConfig.backupWorkingPath, false, true, "", false, false, false, StrSchedule, false, 0, PSTStationConfiguration.currentConfig.chkOutLookClose);

						// A failed insert is only traced; newJob stays set in memory either way.
						if (newJob.AddJobToDB())
						{
							AOMTrace.TRACE("Job is Created");
						}

	                    // A new installation starts in full-PST mode: every store becomes a source
	                    // and is marked through its properties before the user sees the prompt
	                    // below.
	                    FullPstBackupOption(AOMTrace, true);
						
						DialogResult dr = BackupMessage.Show(message_no_back_configured_FullPST, MessageBoxButtons.YesNo);
						if (dr == DialogResult.Yes)
						{
							FrmConfig config = new FrmConfig(AOMTrace);
							config.ShowDialog();
							config.Dispose();
						}
						// Returning here skips the profile scan, the source pruning and the
						// tree-view list for this load; _ListAllMapiFoldersInProf stays empty and
						// _ListMapiFolders holds what FullPstBackupOption put in it.
						WakeUpBMFService(AOMTrace);
						AOMTrace.TRACE_EXIT();
						return true;
					}
					else
					{
						// Only the first job returned is used; any other jobs in the table are
						// ignored by this add-in.
						newJob = jobs[0];
						if (PSTStationConfiguration.currentConfig.showSummary)
						{
							WelcomeScreen welcomeScreen = new WelcomeScreen(AOMTrace);
							welcomeScreen.ShowDialog();
						}
						WakeUpBMFService(AOMTrace);
					}

				}
				else
				{
					AOMTrace.TRACE("Job is already created");
				}


				AOMTrace.TRACE("Read all PST from job");
				// Sources are reloaded from the database so the comparisons below run against
				// stored data, not against a previous in-memory state.
				newJob.LoadJobSourcesFromDB();

				//Retrieve the length of EntryPropertiesID
				int _lenBins = GetLengthEntryPropertiesID();
				AOMTrace.TRACE("Length of 'EntryPropertiesID' : " + _lenBins);

				// We will retrieve all stores and check if they're PST or not
				if (_lenBins != 0)
				{
					AOMTrace.TRACE("We have some psts to work on");
					// In full-PST mode all stores are scanned once up front; dPB records whether
					// any store still carries a folder-level list, which the per-store loop below
					// then strips.
					if (PSTStationConfiguration.currentConfig.bFullPstBackup)
					{
						if (specParametersSet(AOMTrace))
						{
							AOMTrace.TRACE("There are specific parameter of BackupMyFolder in PST");
							dPB = true;
						}
						else
						{
							AOMTrace.TRACE("There are no specific parameter of BackupMyFolder in PST");
						}
					}

					AOMTrace.TRACE("Construct Namespace object");

					object[] args = new object[1] {"MAPI"};
					// The application is held as Object, so GetNamespace("MAPI") is called through
					// reflection and the result cast to NameSpace.
					oNS = (NameSpace)applicationObject.GetType().InvokeMember("GetNamespace", BindingFlags.InvokeMethod, null, applicationObject, args);

					StringBuilder entryPropertiesID = new StringBuilder(_lenBins);

					//recup les stores
					bool Outp = GetMsgStoresTable(entryPropertiesID);
					if (Outp)
					{
						AOMTrace.TRACE("GetMsgStoresTable: Retrieve the current PST");
						// This declares a local that hides the tabSB field, which stays untouched.
						// The loop stops one short of the array's end: a string "A;B;" splits into
						// "A", "B" and "" and only the first two are visited.
						string[] tabSB = entryPropertiesID.ToString().Split(';');
						//parcourir les psts
						for (int i = 0; i < tabSB.Length - 1; i++)
						{

							// A record shorter than 48 characters makes Substring throw, which
							// lands in the outer catch and makes the whole method return false.
							StringBuilder StoreEID = new StringBuilder(tabSB[i].Substring(0, 48).ToString());
							StringBuilder rootEID = new StringBuilder(tabSB[i].Substring(48).ToString());

							//retrieve current pst
							string pState = null;
							try
							{
								// Reading the root's name doubles as an existence check: a store
								// whose root cannot be opened is skipped for this whole iteration,
								// so it never enters the profile table and its job source is
								// removed further down.
								pState = oNS.GetFolderFromID(StoreEID.ToString(), rootEID.ToString()).Name;
							}
							catch (Exception e)
							{
								AOMTrace.TRACE("Exception raised. Folder doest not exists (Maybe PST deleted)");
								AOMTrace.TRACE("Reason: " + e.Message);
								continue;
							}
							AOMTrace.TRACE("The current PST is : " + pState.ToString());

	                        MAPIFolder oFolder = oNS.GetFolderFromID(StoreEID.ToString(), rootEID.ToString());
							string entryFolderID = StoreEID.ToString() + rootEID.ToString();
							
							if (!_ListAllMapiFoldersInProf.ContainsKey(entryFolderID))
							{
	                            AOMTrace.TRACE("The Htable does not Contains the Key :" + entryFolderID);
								try
								{
									EntryParamsMAPIFullPST entryFolder = new EntryParamsMAPIFullPST();

									// The fields are crossed on purpose: rootEntryID holds the
									// first 48 characters and StoreEntryID holds the rest, and
									// later lookups pass rootEntryID first to GetFolderFromID to
									// restore the original order.
									entryFolder.rootEntryID = StoreEID;
									entryFolder.StoreEntryID = rootEID;
									entryFolder.Mfolder = oFolder;

									int sizePstPath = GetLengthPSTpath(rootEID);

									AOMTrace.TRACE("Length of PST file path :" + sizePstPath.ToString());

									// A zero length or a failed lookup leaves the path empty; an
									// empty path only matches a job source whose value is also
									// empty.
									if (sizePstPath != 0)
									{
										szTxtPstPath = new StringBuilder(sizePstPath);

										if (GetPSTpath(rootEID, szTxtPstPath ))
										{
											entryFolder.path = szTxtPstPath.ToString();
										}
										else
										{
											entryFolder.path = "";
										}
									}
									else
									{
										entryFolder.path = "";
									}

									// Hashtable.Add throws on a duplicate key, which the
									// ContainsKey test above rules out.
									_ListAllMapiFoldersInProf.Add(entryFolderID, entryFolder);
								}
								catch (Exception e)
								{
									AOMTrace.TRACE("Exception raised. Folder doest not exists (Maybe PST deleted)");
									AOMTrace.TRACE("Reason: " + e.Message);	
								}
								AOMTrace.TRACE("The MapiFolders is added to the Htable");
							}
							else
							{
								AOMTrace.TRACE("MapiFolders already exists and NOT added");
							}



							if (PSTStationConfiguration.currentConfig.bFullPstBackup)
							{
								
								AOMTrace.TRACE("Full PST backup option is activated");

								int sizePstPath = GetLengthPSTpath(rootEID);

								AOMTrace.TRACE("Length of PST file path :" + sizePstPath.ToString());

								if (sizePstPath != 0)
								{
									// Stripping runs only when specParametersSet found a list in
									// some store; the stores are then each checked for their own
									// list.
									if (dPB == true)
									{
										AOMTrace.TRACE("We have to remove all specific parameters of BackupMyFolder in PST");

										int lenBins = GetLengthFolderEID(PR_BACKUPMYFOLDER_FOLDERSEID, rootEID, StoreEID);

										AOMTrace.TRACE("Length of 'EntryPropertiesID' : " + lenBins);

										if (lenBins != 0)
										{
											// Integer division gives the number of 48-character
											// IDs: 144 characters give 3, and 100 give 2 with the
											// last 4 characters ignored.
											int nbEID =  lenBins / 48;
											string[] tabEntryID = new string[nbEID];
											StringBuilder folderEntryPropertiesID = new StringBuilder(lenBins);

											bool Output = ReadMapiPropertyFromFolder(PR_BACKUPMYFOLDER_FOLDERSEID, rootEID, StoreEID, folderEntryPropertiesID);

											if (!Output)
											{
												AOMTrace.TRACE("The property is not readed in folder");
											}
											else
											{
												for (int j = 0; j < nbEID; j++)
												{
													// Piece j starts at j * 48, so the third ID of a
													// 144-character value is characters 96 to 143.
													tabEntryID[j] = folderEntryPropertiesID.ToString().Substring(j * 48, 48);
													StringBuilder folderEID = new StringBuilder(tabEntryID[j].ToString());
	                                                try
	                                                {
	                                                    // Opening the folder only serves the trace; a folder
	                                                    // that no longer exists throws and is skipped by the
	                                                    // catch below, leaving its properties in place.
	                                                    MAPIFolder aFolder = oNS.GetFolderFromID(folderEID.ToString(), rootEID.ToString());
	                                                    if (aFolder != null)
	                                                    {
	                                                        AOMTrace.TRACE("The current Folder is :" + aFolder.Name);
	                                                    }
	                                                    // All-false flags and a null path are passed for
	                                                    // each listed folder, the step the traces describe
	                                                    // as deleting its properties.
	                                                    if (WritePropertiesToFolder(rootEID, folderEID, rootEID, StoreEID, false, false, false, false, null, false))
	                                                    {
	                                                        AOMTrace.TRACE("The Properties of each backuped folder are deleted");
	                                                    }
	                                                    else
	                                                    {
	                                                        AOMTrace.TRACE("Error :The Properties of each backuped folder are not deleted");
	                                                    }
	                                                }
	                                                catch (Exception e)
	                                                {
	                                                    AOMTrace.TRACE("Exception raised. Folder doest not exists (Maybe Folder deleted)");
	                                                    AOMTrace.TRACE("Reason: " + e.Message);
	                                                }
												}


												AOMTrace.TRACE("Delete the Property 'PR_BACKUPMYFOLDER_FOLDERSEID' --> Full PST backup option");

												// Once every listed folder is handled, the list
												// property itself is removed from the store root, so
												// the folder-level read just below finds no list.
												DeletePropertyInFolder(PR_BACKUPMYFOLDER_FOLDERSEID, rootEID, StoreEID);

												AOMTrace.TRACE("The property 'PR_BACKUPMYFOLDER_FOLDERSEID' is deleted");
											}
										}

									}
									else
									{
										AOMTrace.TRACE("We have no specific parameters of BackupMyFolder in PST");
									}
								}

							}
							else
							{
								AOMTrace.TRACE("Full PST backup option is not activated (Folder level backup)");
							}


							// In folder-level mode this read collects the store's selected folders
							// into _ListFoldersBackupEIDs; when the property is absent, its length
							// is 0 and the store adds nothing.
							int lenFolderEID = GetLengthFolderEID(PR_BACKUPMYFOLDER_FOLDERSEID, rootEID, StoreEID);

							AOMTrace.TRACE("GetLengthEntryPropertiesID : " + lenFolderEID);

							if (lenFolderEID != 0)
							{
								int nbEID =  lenFolderEID / 48;

								string[] tabEntryID = new string[nbEID];

								StringBuilder folderEntryPropertiesID = new StringBuilder(lenFolderEID);

								bool Output = ReadMapiPropertyFromFolder(PR_BACKUPMYFOLDER_FOLDERSEID, rootEID, StoreEID, folderEntryPropertiesID);

								if (!Output)
								{
									AOMTrace.TRACE("The property is not readed in folder");
								}
								else
								{
									for (int j = 0; j < nbEID; j++)
									{
										tabEntryID[j] = folderEntryPropertiesID.ToString().Substring(j * 48, 48);
										StringBuilder folderEID = new StringBuilder(tabEntryID[j].ToString());
	                                    try
	                                    {
	                                        MAPIFolder aFolder = oNS.GetFolderFromID(folderEID.ToString(), rootEID.ToString());
	                                        if (aFolder != null)
	                                        {
	                                            AOMTrace.TRACE("The current Folder is :" + aFolder.Name);
	                                        }

	                                        // The key joins the folder ID with the first 48
	                                        // characters and then the rest of the store record.
	                                        string htKey = folderEID.ToString() + StoreEID.ToString() + rootEID.ToString();

	                                        AOMTrace.TRACE("Key :" + htKey.ToString());

	                                        if (!_ListFoldersBackupEIDs.ContainsKey(htKey.ToString()))
	                                        {
	                                            AOMTrace.TRACE("The Htable does not Contains the Key :" + htKey.ToString());

	                                            // EntryParamsFolders is a struct
	                                            // (DeleteFolderToBackupFromList fills one field by
	                                            // field without new), so Add stores a boxed copy and
	                                            // reusing entryFolders for the next folder leaves
	                                            // earlier entries unchanged.
	                                            entryFolders.entryID = folderEID;
	                                            entryFolders.rootEntryID = StoreEID;
	                                            entryFolders.StoreEntryID = rootEID;

	                                            int sizePstPath = GetLengthPSTpath(rootEID);

	                                            AOMTrace.TRACE("Length of PST file path :" + sizePstPath.ToString());

	                                            if (sizePstPath != 0)
	                                            {
	                                                szTxtPstPath = new StringBuilder(sizePstPath);

	                                                if (GetPSTpath(rootEID, szTxtPstPath))
	                                                {
	                                                    entryFolders.path = szTxtPstPath.ToString();
	                                                }
	                                                else
	                                                {
	                                                    entryFolders.path = "";
	                                                }
	                                            }
	                                            else
	                                            {
	                                                entryFolders.path = "";
	                                            }

	                                            _ListFoldersBackupEIDs.Add(htKey, entryFolders);
	                                            AOMTrace.TRACE("The Key is added to the Htable");
	                                        }
	                                        else
	                                        {
	                                            AOMTrace.TRACE("Folder already exists and NOT added");
	                                        }
	                                    }
	                                    catch (Exception e)
	                                    {
	                                        AOMTrace.TRACE("Exception raised. Folder doest not exists (Maybe Folder deleted)");
	                                        AOMTrace.TRACE("Reason: " + e.Message);
	                                    }
									}
								}

								// Source paths are lowercased on both sides, so two paths that
								// differ only in case count as the same PST.
								Hashtable _List2MapiFoldersInBMFProf = new Hashtable();
								bool isModified2 = false;
								//add in to the job
								foreach (JobPSTSource source in newJob.GetSourceFromJob())
								{
									string pathPstLow2 = source.SourceValue.ToString();
									if (!_List2MapiFoldersInBMFProf.ContainsKey(pathPstLow2.ToLower()))
									{
										AOMTrace.TRACE("PST source " + pathPstLow2.ToString() + " is present to the DB");
										_List2MapiFoldersInBMFProf.Add(pathPstLow2.ToLower(), pathPstLow2.ToLower());
									}
									else
									{
										AOMTrace.TRACE("PST source " + pathPstLow2.ToString() + " already exists in the hashtable and NOT added ");
									}
								}

								AOMTrace.TRACE("Check if there is new PST in the profile and if PST have been removed from the profile");
								// Any folder-level path that is not yet a job source is added as a
								// File source under the current profile. A PST whose path
								// came back empty gives an empty-path source.
								foreach (DictionaryEntry htItem in _ListFoldersBackupEIDs)
								{
	                                try
	                                {
	                                    EntryParamsFolders pst = (EntryParamsFolders)htItem.Value;
	                                    // The path is lowercased before the lookup, and that
	                                    // lowercased form is what is stored as the new source
	                                    // value.
	                                    string pathPstItem = pst.path.ToLower();
	                                    if (!_List2MapiFoldersInBMFProf.ContainsKey(pathPstItem))
	                                    {
	                                        AOMTrace.TRACE("PST " + pathPstItem + " is in the profile, but isn't in the job, we set the flag");
	                                        string pProfileJob = Connect.GetCurrentProfile(AOMTrace) ;
	                                        AOMTrace.TRACE("Current profile: " + pProfileJob.ToString());
	                                        newJob.AddPSTSource(new JobPSTSource(AOMTrace, SourceType.File, pathPstItem, pProfileJob));
	                                        _List2MapiFoldersInBMFProf.Add(pathPstItem, pathPstItem);

	                                        isModified2 = true;
	                                    }
	                                    else
	                                    {
	                                        AOMTrace.TRACE("PST " + pathPstItem + "is in the profile and is in the job");
	                                    }
	                                }
	                                catch (Exception e)
	                                {
	                                    AOMTrace.TRACE("Exception raised. Folder doest not exists (Maybe Folder deleted)");
	                                    AOMTrace.TRACE("Reason: " + e.Message);
	                                }
								
								}
								// The job is written back only when this store's pass added a
								// source; UpdateToDB also wakes the service.
								if (isModified2 == true)
								{
									if (UpdateToDB(AOMTrace))
									{
										AOMTrace.TRACE("Job is Update");
									}

								}

								// In folder-level mode the working folder is checked again for
								// each store that has a selection.
								if (!PSTStationConfiguration.currentConfig.bFullPstBackup)
								{
									// Create BackupMyFolder directories
									try
									{
										if(!Directory.Exists(PSTStationConfiguration.currentConfig.backupWorkingPath))
										{
											Directory.CreateDirectory(PSTStationConfiguration.currentConfig.backupWorkingPath);
										}
									}
									catch(Exception e)
									{
										AOMTrace.TRACE("Error CreateDirectory: 'BackupDirectory'" + e.ToString());
									}
								}
							}
							else
							{
								AOMTrace.TRACE("GetLengthFolderEID: the length of the PST FolderEID is empty");
							}
						}
					}//fin parcourir les psts
					else
					{
						AOMTrace.TRACE("The entry PropertiesID is empty");
					}
				}
				else
				{
					AOMTrace.TRACE("The length of the EntryPropertiesID is empty : there is no PST files to work on");
				}


				AOMTrace.TRACE("Get PST configured in the job");

				// From here on the comparison runs against every profile store, whatever the
				// backup mode.
				Hashtable _ListMapiFoldersInJob = new Hashtable();
				chkFlag = false;

				JobPSTSource[] sources = newJob.GetSourceFromJob();

				//add in to the job
				for (int k = 0; k < sources.Length; k++)
				{
					string pathPstLow = sources[k].SourceValue.ToString();
					if (!_ListMapiFoldersInJob.ContainsKey(pathPstLow.ToLower()))
					{
						AOMTrace.TRACE("PST source " + pathPstLow.ToString() + " is present to the DB");
						_ListMapiFoldersInJob.Add(pathPstLow.ToLower(), pathPstLow.ToLower());
					}
					else
					{
						AOMTrace.TRACE("PST source " + pathPstLow.ToString() + " already exists in the hashtable and NOT added ");
					}
				}
				AOMTrace.TRACE("Check if there is new PST in the profile and if PST have been removed from the profile");
				// chkFlag turns true as soon as one profile store's path is not a job source; a
				// store with an empty path counts unless the job holds an empty source.
				foreach (DictionaryEntry htItem in _ListAllMapiFoldersInProf)
				{
	                try
	                {
	                    string pathPstItem = ((EntryParamsMAPIFullPST)htItem.Value).path.ToLower();
	                    if (!_ListMapiFoldersInJob.ContainsKey(pathPstItem))
	                    {
	                        AOMTrace.TRACE("PST " + pathPstItem + " is in the profile, but isn't in the job, we set the flag");
	                        chkFlag = true;
	                    }
	                    else
	                    {
	                        AOMTrace.TRACE("PST " + pathPstItem + "is in the profile and is in the job");
	                    }
	                }
	                catch (Exception e)
	                {
	                    AOMTrace.TRACE("Exception raised. Folder doest not exists (Maybe Folder deleted)");
	                    AOMTrace.TRACE("Reason: " + e.Message);
	                }
				}

		
				AOMTrace.TRACE("Check and remove all PST in the database that aren't in the profile");
				bool isModified = false;

				// Every source whose path matches no profile store, ignoring case, is removed from
				// the job; this includes sources for stores whose root could not be opened during
				// the scan.
				for (int j = 0; j < sources.Length; j++)
				{
					bool _chkFoundPstInProf = false;
					string pstSourcePath = sources[j].SourceValue.ToString();

					foreach (DictionaryEntry htItem in _ListAllMapiFoldersInProf)
					{
						string pathPstItem = ((EntryParamsMAPIFullPST)htItem.Value).path.ToLower();

						if (pstSourcePath.ToLower().Equals(pathPstItem))
						{
							//found path
							_chkFoundPstInProf = true;
							break;
						}
							
					}
					if (!_chkFoundPstInProf)
					{
						AOMTrace.TRACE("The PST '" + pstSourcePath + "' doesn't exist in the Outlook profile ==> we have to remove it");
						newJob.RemovePSTSource(sources[j]);
						AOMTrace.TRACE("PST source is deleted from the DB!");
						isModified = true;
					}
					else
					{
						AOMTrace.TRACE("The PST '" + pstSourcePath + "' exist in the Outlook profile ==> do nothing");
					}
				}
				// The database is rewritten only if at least one source was removed.
				if (isModified == true)
				{
					if (UpdateToDB(AOMTrace))
					{
						AOMTrace.TRACE("Job is Update");
					}

				}
				// The source array is fetched again because the removals above changed the job.
				sources = newJob.GetSourceFromJob();

				#region "Added, Scheduled jobs features"

				bool Clear_First = false;
				// In folder-level mode an empty job only produces an informational message;
				// nothing is added.
				if (sources.Length == 0 && (!PSTStationConfiguration.currentConfig.bFullPstBackup))
				{
					BackupMessage.Show(message_no_back_configured_FolderLevel, MessageBoxButtons.OK);
				}

				if (Clear_First == false)
				{
					// The sources are rebuilt only in full-PST mode and only when the profile
					// holds a store missing from the job.
					if (chkFlag == true && PSTStationConfiguration.currentConfig.bFullPstBackup)
					{
						DialogResult res = DialogResult.Yes;
						AOMTrace.TRACE("We are configured as FullPstBackup and there is new PST to add in the Job");
						// A job with no sources is rebuilt without asking; otherwise the user
						// confirms first.
						if (sources.Length == 0)
						{
							res = DialogResult.Yes;
						}
						else
						{
							
							res = BackupMessage.Show(message_nb_PST_changed, MessageBoxButtons.YesNo);
						}

						if (res == DialogResult.Yes)
						{

							AOMTrace.TRACE("Clear the list of PST in the job");
							// Every source is cleared and every profile store is added back, not
							// just the new ones, so a source edited by hand is replaced by the
							// profile's own path.
							newJob.ClearPSTSource();
						
							foreach (DictionaryEntry htItem in _ListAllMapiFoldersInProf)
							{
	                            try
	                            {
	                                // The crossed fields are swapped back here: StoreEntryIDCur
	                                // gets the remainder of the store record and rootEntryIDCur
	                                // the first 48 characters.
	                                StringBuilder StoreEntryIDCur = new StringBuilder(((EntryParamsMAPIFullPST)htItem.Value).StoreEntryID.ToString());
	                                StringBuilder rootEntryIDCur = new StringBuilder(((EntryParamsMAPIFullPST)htItem.Value).rootEntryID.ToString());

	                                AOMTrace.TRACE("Write PR_PSTPLUGIN and PR_BACKUPMYFOLDER property");

	                                // Both markers are set to 1 on the store root before the
	                                // configured options are written.
	                                WriteIntPropertyToFolder(PR_PSTPLUGIN, 1, StoreEntryIDCur, rootEntryIDCur);// Active the PST						
	                                WriteIntPropertyToFolder(PR_BACKUPMYFOLDER, 1, StoreEntryIDCur, rootEntryIDCur);// Backup the PST						
	                                // The configured flags for excluding attachments, writing
	                                // status into PSTs and including subfolders are applied, with
	                                // an empty PST path and DoNotBackup false.
	                                WritePropertiesToFolder(StoreEntryIDCur, rootEntryIDCur, StoreEntryIDCur, rootEntryIDCur,
	                                    true, PSTStationConfiguration.currentConfig.chkExcludeAttach, PSTStationConfiguration.currentConfig.chkWriteStatusInPSTs,
	                                    PSTStationConfiguration.currentConfig.chkIncludeSubfolders, new StringBuilder(""), false);// Set properties

	                                //ajoute le chemin du pst dans la bases
	                                int sizePstPath = GetLengthPSTpath(StoreEntryIDCur);

	                                AOMTrace.TRACE("Length of PST file path :" + sizePstPath.ToString());

	                                szTxtPstPath = new StringBuilder(sizePstPath);

	                                if (GetPSTpath(StoreEntryIDCur, szTxtPstPath))
	                                {

	                                    AOMTrace.TRACE("PST file path : " + szTxtPstPath.ToString() + "is added in the job");

	                                    string pProfileJob = Connect.GetCurrentProfile(AOMTrace);
	                                    AOMTrace.TRACE("Current profile: " + pProfileJob.ToString());
	                                    // Here the path is added in its original case, unlike the
	                                    // lowercased paths added in the folder-level pass.
	                                    newJob.AddPSTSource(new JobPSTSource(AOMTrace, SourceType.File, szTxtPstPath.ToString(), pProfileJob));

	                                }
	                            }
	                            catch (Exception e)
	                            {
	                                AOMTrace.TRACE("Exception raised. Folder doest not exists (Maybe PST deleted)");
	                                AOMTrace.TRACE("Reason: " + e.Message);
	                            }

							}
							// One write saves the whole rebuilt source list and wakes the service.
							if (UpdateToDB(AOMTrace))
							{
								AOMTrace.TRACE("Job is Update");
							}

							AOMTrace.TRACE("New PST files have been added to DB --> update");

						}
						else
						{
						
						AOMTrace.TRACE("there is new PST to add in the Job but it deosn't added in the data base");
						}
						
					}
				}

				sources = newJob.GetSourceFromJob();

				AOMTrace.TRACE("We are construct the list for the treeview, there is " + sources.Length + " PST");
				// Each job source is matched to a profile store by path, ignoring case, and that
				// store's root is opened again for the tree view; a source with no matching store
				// is only traced.
				for (int l = 0; l < sources.Length; l++)
				{
	                try
	                {
	                    MAPIFolder oFolder = null;
	                    bool isFoundPst = false;
	                    foreach (DictionaryEntry htItem in _ListAllMapiFoldersInProf)
	                    {
	                        string pathPst = ((EntryParamsMAPIFullPST)htItem.Value).path;
	                        if (pathPst.ToLower().Equals(sources[l].SourceValue.ToLower()))
	                        {
	                            // The crossed fields are passed back in record order: first the
	                            // 48-character part, then the remainder.
	                            oFolder = oNS.GetFolderFromID(((EntryParamsMAPIFullPST)htItem.Value).rootEntryID.ToString(), ((EntryParamsMAPIFullPST)htItem.Value).StoreEntryID.ToString());

	                            // Hashtable.Add throws if the same key is already present; that
	                            // exception is caught below and only this source is skipped.
	                            _ListMapiFolders.Add(oFolder, oFolder);
	                            AOMTrace.TRACE("The MAPIFolders of " + pathPst + " is added for the treeview");
	                            // we have found the corrsponding entry in profile
	                            isFoundPst = true;
	                            break;
	                        }
	                    }
	                    if (isFoundPst == false)
	                    {
	                        AOMTrace.TRACE("The PST " + sources[l].SourceValue + " isn't found and isn't added in the treeview ==> PROBLEM");
	                    }
	                }
	                catch (Exception e)
	                {
	                    AOMTrace.TRACE("Exception raised. Folder doest not exists (Maybe PST deleted)");
	                    AOMTrace.TRACE("Reason: " + e.Message);
	                }

				}

				#endregion
			}
			catch (Exception ex)
			{
				// Any exception that escapes the inner handlers ends the whole method with false,
				// after the job may already have been partly updated.
				AOMTrace.TRACE_EXIT("Error " + ex.ToString());
				return false;
			}

            AOMTrace.TRACE_EXIT();
            return true;
		}

		/// <summary>
		/// Verify if some backup parameters are defined in PST
		/// </summary>
		/// <param name="AOMTrace">The AOMTrace object</param>
		/// <returns>Return false if there are no specific parameters // true if yes</returns>
		public static bool specParametersSet(FensaVik AOMTrace)
		{
			// The method returns true at the first store whose root carries a non-empty FOLDERSEID
			// list; an exception ends the scan and returns the value found so far.
			AOMTrace.TRACE_ENTER();


			NameSpace oNS = null;
			bool dPB = false;

			try
			{
				//Retrieve the length of EntryPropertiesID
				int _lenBins = GetLengthEntryPropertiesID();
				AOMTrace.TRACE("Length of 'EntryPropertiesID' : " + _lenBins);
			
				if (_lenBins != 0)
				{
		
					AOMTrace.TRACE("Construct Namespace object");

					object[] args = new object[1] {"MAPI"};
					// As elsewhere, the namespace is reached through reflection because
					// applicationObject is typed as Object.
					oNS = (NameSpace)applicationObject.GetType().InvokeMember("GetNamespace", BindingFlags.InvokeMethod, null, applicationObject, args);

					StringBuilder entryPropertiesID = new StringBuilder(_lenBins);

					//recup les stores
					bool Outp = GetMsgStoresTable(entryPropertiesID);
					if (Outp)
					{
						AOMTrace.TRACE("GetMsgStoresTable: Retrieve the current PST");
						string[] tabSB = entryPropertiesID.ToString().Split(';');
						//parcourir les psts
						for (int i = 0; i < tabSB.Length - 1; i++)
						{

							StringBuilder StoreEID = new StringBuilder(tabSB[i].Substring(0, 48).ToString());
							StringBuilder rootEID = new StringBuilder(tabSB[i].Substring(48).ToString());

							//retrieve current pst
							if ((int)AOMTrace.CurrentTracelvl >= (int)TRACELVL.WARNING)
							{
								string pState = oNS.GetFolderFromID(StoreEID.ToString(), rootEID.ToString()).Name;
								AOMTrace.TRACE("The current PST is : " + pState.ToString());
							}

							// The same argument order as in InitFoldersToBackupList: the remainder
							// as the store-side ID, the 48-character part as the entry-side ID.
							int lenBins = GetLengthFolderEID(PR_BACKUPMYFOLDER_FOLDERSEID, rootEID, StoreEID);

							AOMTrace.TRACE("GetLengthEntryPropertiesID : " + lenBins);

							if (lenBins != 0)
							{
								dPB = true;
								// One store with a list is enough, so the remaining stores are not
								// read.
								break;
							}

						}

					}
					else
					{
						AOMTrace.TRACE("GetMsgStoresTable: the entry PropertiesID is empty");
					}
				}
				else
				{
					AOMTrace.TRACE("GetLengthEntryPropertiesID: the length of the EntryPropertiesID is empty");
				}

			}
			catch (Exception ex)
			{
				AOMTrace.TRACE("Exception :" + ex);	
			}

			AOMTrace.TRACE_EXIT();

			return dPB;
		}

		/// <summary>
		/// Set Full Pst Backup option of BMF (DEPRECATED !!!!!)
		/// </summary>
		/// <param name="AOMTrace">The AOMTrace object</param>
		public static void SetFullPSTBackupOption(FensaVik AOMTrace)
		{

            // The method writes the configured options onto every store root and touches neither
            // the job nor the hashtables. It has no try block, so an exception from
            // GetFolderFromID or a native call reaches the caller.
            AOMTrace.TRACE_ENTER();

			NameSpace oNS = null;

			StringBuilder StoreEID = null;
			StringBuilder rootEID = null;

			//Retrieve the length of EntryPropertiesID
			int _lenBins = GetLengthEntryPropertiesID();
			AOMTrace.TRACE("Length of 'EntryPropertiesID' : " + _lenBins);
			
			if (_lenBins != 0)
			{
	
				AOMTrace.TRACE("Construct Namespace object");
				object[] args = new object[1] {"MAPI"};
				oNS = (NameSpace)applicationObject.GetType().InvokeMember("GetNamespace", BindingFlags.InvokeMethod, null, applicationObject, args);

				StringBuilder entryPropertiesID = new StringBuilder(_lenBins);

				// Recup les stores
				bool Outp = GetMsgStoresTable(entryPropertiesID);

				if (Outp)
				{
					AOMTrace.TRACE("GetMsgStoresTable: Retrieve the current PST");

					string[] tabSB = entryPropertiesID.ToString().Split(';');

					for (int i = 0; i < tabSB.Length - 1; i++)
					{

						StoreEID = new StringBuilder(tabSB[i].Substring(0, 48).ToString());
						rootEID = new StringBuilder(tabSB[i].Substring(48).ToString());

						// Retrieve current pst
						MAPIFolder oFolder = oNS.GetFolderFromID(StoreEID.ToString(), rootEID.ToString());
						if(oFolder != null)
						{
							string pState = oFolder.Name;
							AOMTrace.TRACE("The current PST is : " + pState.ToString());
								
							// Write properties
							AOMTrace.TRACE("Write PR_PSTPLUGIN and PR_BACKUPMYFOLDER property");

							// The remainder goes in the store-side slots and the 48-character part
							// in the entry-side slots, the same order InitFoldersToBackupList uses
							// when it adds all stores.
							WritePropertiesToFolder(rootEID, StoreEID, rootEID, StoreEID,
								true, PSTStationConfiguration.currentConfig.chkExcludeAttach, PSTStationConfiguration.currentConfig.chkWriteStatusInPSTs,
								PSTStationConfiguration.currentConfig.chkIncludeSubfolders, new StringBuilder(""), false);// Set properties
						}
						else
						{
							AOMTrace.TRACE("The folder doesn't exists");
						}

					}
				}
				AOMTrace.TRACE_EXIT("GetMsgStoresTable: the entry PropertiesID is empty");
			}
			else
			{
				AOMTrace.TRACE_EXIT("GetLengthEntryPropertiesID: the length of the EntryPropertiesID is empty");
			}

		}

		/// <summary>
		/// The full pst rigth clic
		/// </summary>
		/// <param name="AOMTrace">the AOMTrace object</param>
		/// <returns></returns>
		public static bool FullPstBackupOption(FensaVik AOMTrace)
		{
			// Forwards with false; the second argument makes no difference to the result.
			return FullPstBackupOption(AOMTrace, false);
		}
		/// <summary>
		/// This switches to whole-PST backup. It clears the job sources and folder table, wipes
		/// folder-level data when present, then for each store: records the root, writes the
		/// settings, adds its path as a source, and strips any per-folder list. It ends by saving
		/// or loading the job. The bForceFullPST flag is not read.
		/// </summary>
		public static bool FullPstBackupOption(FensaVik AOMTrace, bool bForceFullPST)
		{
            AOMTrace.TRACE_ENTER();
			NameSpace oNS = null;
			bool dPB = false;
			StringBuilder StoreEID = null;
			StringBuilder rootEID = null;
			try
			{
				// With no job loaded there are no sources to clear; the job is looked up at the
				// end instead.
				if (newJob != null)
				{
					newJob.ClearPSTSource();
				}
				// The table must already exist, which OnConnection ensures; otherwise the
				// exception lands in the catch and the method returns false.
				_ListMapiFolders.Clear();

				//Retrieve the length of EntryPropertiesID
				int _lenBins = GetLengthEntryPropertiesID();
				AOMTrace.TRACE("Length of 'EntryPropertiesID' : " + _lenBins);

				if (_lenBins != 0)
				{
					// Any folder-level list in the profile triggers ClearPstDB first, which
					// empties the job's sources, the folder table and the database source rows and
					// resets every store's properties.
					if (specParametersSet(AOMTrace))
					{
						ClearPstDB(AOMTrace);
						dPB = false;
					}
	
					AOMTrace.TRACE("Construct Namespace object");

					object[] args = new object[1] {"MAPI"};
					oNS = (NameSpace)applicationObject.GetType().InvokeMember("GetNamespace", BindingFlags.InvokeMethod, null, applicationObject, args);

					StringBuilder entryPropertiesID = new StringBuilder(_lenBins);

					// Recup les stores
					bool Outp = GetMsgStoresTable(entryPropertiesID);

					if (Outp)
					{
						AOMTrace.TRACE("GetMsgStoresTable: Retrieve the current PST");

						// Cleared again so the table ends up holding exactly the stores enumerated
						// now.
						_ListMapiFolders.Clear();

						string[] tabSB = entryPropertiesID.ToString().Split(';');

						for (int i = 0; i < tabSB.Length - 1; i++)
						{

							StoreEID = new StringBuilder(tabSB[i].Substring(0, 48).ToString());
							rootEID = new StringBuilder(tabSB[i].Substring(48).ToString());

							// Retrieve current pst
							MAPIFolder oFolder = oNS.GetFolderFromID(StoreEID.ToString(), rootEID.ToString());
							if (oFolder != null)
							{
								string pState = oFolder.Name;
								AOMTrace.TRACE("The current PST is : " + pState.ToString());

								// Keyed by the store record's two parts joined, so each store is
								// marked only once even if the store table lists it twice.
								string htPstKey = StoreEID.ToString() + rootEID.ToString();
			
								if (!_ListMapiFolders.ContainsKey(htPstKey))
								{
                                    AOMTrace.TRACE("The Htable does not Contains the Key :" + oFolder.Name);
									_ListMapiFolders.Add(htPstKey, oFolder);
									AOMTrace.TRACE("The MapiFolders is added to the Htable");

									AOMTrace.TRACE("Write PR_PSTPLUGIN and PR_BACKUPMYFOLDER property");

									// Options are written only when the store is first seen in
									// this pass.
									WritePropertiesToFolder(rootEID, StoreEID, rootEID, StoreEID,
										true, PSTStationConfiguration.currentConfig.chkExcludeAttach, PSTStationConfiguration.currentConfig.chkWriteStatusInPSTs,
										PSTStationConfiguration.currentConfig.chkIncludeSubfolders, new StringBuilder(""), false);// Set properties

								}
								else
								{
									AOMTrace.TRACE("MapiFolders already exists and NOT added");
								}
								// Create BackupMyFolder directories
								try
								{
									if(!Directory.Exists(PSTStationConfiguration.currentConfig.backupWorkingPath))
									{
										Directory.CreateDirectory(PSTStationConfiguration.currentConfig.backupWorkingPath);
									}
								}
								catch(Exception e)
								{
									AOMTrace.TRACE("Error CreateDirectory: 'BackupDirectory'" + e.ToString());
								}

								// Get PST informations
								int length = GetLengthPSTpath(rootEID);

								AOMTrace.TRACE("Length of PST file path :" + length.ToString());

								if(length != 0)
								{
									if (dPB == false)
									{

										StringBuilder path = new StringBuilder( length );

										// A source is added only when GetPSTpath succeeds;
										// AddPSTSource needs newJob set, otherwise the exception
										// goes to the outer catch and the method returns false.
										if (GetPSTpath(rootEID, path))
										{
											AOMTrace.TRACE("PST file path : " + path.ToString() );

											string pProfile = GetCurrentProfile(AOMTrace);
											AOMTrace.TRACE("Current profile: " + pProfile.ToString());
											newJob.AddPSTSource(new JobPSTSource(AOMTrace, SourceType.File, path.ToString(), pProfile));
											AOMTrace.TRACE("PST source is added");
										}

										// The same stripping as in InitFoldersToBackupList: each
										// listed folder gets all-false options, then the list
										// property is removed from the store root.
										int lenBins = GetLengthFolderEID(PR_BACKUPMYFOLDER_FOLDERSEID, rootEID, StoreEID);

										AOMTrace.TRACE("Length of 'EntryPropertiesID' : " + lenBins);

										if (lenBins != 0)
										{
											int nbEID =  lenBins / 48;

											string[] tabEntryID = new string[nbEID];

											StringBuilder entryPropertiesID2 = new StringBuilder(lenBins);

											bool Output = ReadMapiPropertyFromFolder(PR_BACKUPMYFOLDER_FOLDERSEID, rootEID, StoreEID, entryPropertiesID2);

											if (!Output)
											{
												AOMTrace.TRACE("The property is not readed in folder");
											}
											else
											{
												for (int j = 0; j < nbEID; j++)
												{
													// Piece j is cut at offset j * 48, so a 96-character
													// value gives the IDs at 0 and 48.
													tabEntryID[j] = entryPropertiesID2.ToString().Substring(j * 48, 48);
													StringBuilder folderEID = new StringBuilder(tabEntryID[j].ToString());

                                                    try
                                                    {
                                                        MAPIFolder aFolder2 = oNS.GetFolderFromID(folderEID.ToString(), rootEID.ToString());

                                                        if (aFolder2 != null)
                                                        {
                                                            AOMTrace.TRACE("The current Folder is :" + aFolder2.Name);
                                                        }
                                                        if (WritePropertiesToFolder(rootEID, folderEID, rootEID, StoreEID, false, false, false, false, null, false))
                                                        {
                                                            AOMTrace.TRACE("The Properties of each backuped folder are deleted");
                                                        }
                                                        else
                                                        {
                                                            AOMTrace.TRACE("Error :The Properties of each backuped folder are not deleted");
                                                        }
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        AOMTrace.TRACE("Exception raised. Folder doest not exists (Maybe Folder deleted)");
                                                        AOMTrace.TRACE("Reason: " + e.Message);
                                                    }

												}


												AOMTrace.TRACE("Delete the Property 'PR_BACKUPMYFOLDER_FOLDERSEID' --> Full PST backup option");

												DeletePropertyInFolder(PR_BACKUPMYFOLDER_FOLDERSEID, rootEID, StoreEID);

												AOMTrace.TRACE("The property 'PR_BACKUPMYFOLDER_FOLDERSEID' is deleted");
							
											}
										}
									}
									else
									{
										AOMTrace.TRACE("The specific parameter setting of each folder will be not lost!: 'Folder level backup' option");

										PSTStationConfiguration.currentConfig.bFullPstBackup = false;
									}
										
								}

							}
							else
							{
								AOMTrace.TRACE("The folder doesn't exists");
							}

						}
					}// fin for des pst
					else
					{
						AOMTrace.TRACE_EXIT("GetMsgStoresTable: the entry PropertiesID is empty");
					}
				}
				else
				{
					AOMTrace.TRACE_EXIT("GetLengthEntryPropertiesID: the length of the EntryPropertiesID is empty");
				}
				//Ajout Jobs
				if (newJob == null)
				{
					int _JobID = 1;
					newJob = Job.GetJobFromID(AOMTrace, _JobID, true);
					if (newJob != null)
					{
						if (AddToDB(AOMTrace))
						{
							AOMTrace.TRACE("Job is Added");
						}
						AOMTrace.TRACE("PST files have been added to DB --> update");
					}
				}
				else
				{
					
					if (UpdateToDB(AOMTrace))
					{
						AOMTrace.TRACE("Job is updated");
					}
				}
									

				AOMTrace.TRACE_EXIT();
				return true;
			}
			catch (Exception e)
			{
				AOMTrace.TRACE_EXIT("Error " + e.ToString());
				return false;
			}
		}

		/// <summary>
		/// Set folder level backup option
		/// </summary>
		/// <param name="AOMTrace">The AOMTrace object</param>
		/// <param name="StoreEntryIDCur">The store entry id of the folder</param>
		/// <param name="rootEntryIDCur">The root entry id of the folder</param>
		/// <param name="entryIDCur">The entry of the folder</param>
		/// <returns></returns>
		public static bool FolderLevelBackupOption(FensaVik AOMTrace, StringBuilder StoreEntryIDCur, StringBuilder rootEntryIDCur, StringBuilder entryIDCur)
		{
            // The method returns true only when entryIDCur appears in the store's FOLDERSEID list.
            // In that case it records the folder in _ListFoldersBackupEIDs, makes sure a job
            // exists and adds the store's PST as a source unless job 1 already has it. An empty or
            // unreadable list, a folder not in the list, or an exception gives false.
            try 
			{
			AOMTrace.TRACE_ENTER();
			NameSpace oNS = null;

			string StrSchedule = "";

			bool chkSource = false;

			EntryParamsFolders entryFolders = new EntryParamsFolders();//entryID dans le htable

			AOMTrace.TRACE("Construct Namespace object");

			object[] args = new object[1] {"MAPI"};
			oNS = (NameSpace)applicationObject.GetType().InvokeMember("GetNamespace", BindingFlags.InvokeMethod, null, applicationObject, args);

			// Opening the store root is a precondition: if it fails, the outer catch returns false
			// before the list is read.
			string currentFolder = oNS.GetFolderFromID(rootEntryIDCur.ToString(), StoreEntryIDCur.ToString()).Name;
			AOMTrace.TRACE("The current PST is : " + currentFolder.ToString());

			int lenBins = GetLengthFolderEID(PR_BACKUPMYFOLDER_FOLDERSEID, StoreEntryIDCur, rootEntryIDCur);
			AOMTrace.TRACE("GetLengthEntryPropertiesID : " + lenBins);

			if (lenBins != 0)
			{
				// As elsewhere, the count is the length divided by 48, so a 96-character list is
				// checked as two IDs.
				int nbEID =  lenBins / 48;

				string[] tabEntryID = new string[nbEID];

				StringBuilder entryPropertiesID = new StringBuilder(lenBins);

				bool Output = ReadMapiPropertyFromFolder(PR_BACKUPMYFOLDER_FOLDERSEID, StoreEntryIDCur, rootEntryIDCur, entryPropertiesID);

				if (!Output)
				{
					AOMTrace.TRACE("The Mapi_property is not readed in folder");
					AOMTrace.TRACE_EXIT();
					return false;
				}
				AOMTrace.TRACE("The Mapi_property is readed in folder");
				for (int j = 0; j < nbEID; j++)
				{
					tabEntryID[j] = entryPropertiesID.ToString().Substring(j * 48, 48);
					StringBuilder folderEID = new StringBuilder(tabEntryID[j].ToString());
					// The comparison is exact and case-sensitive, so the ID must be in the same
					// form as the one written into the property.
					if (folderEID.ToString().Equals(entryIDCur.ToString()))
					{
                        try
                        {
                            MAPIFolder aFolder = oNS.GetFolderFromID(folderEID.ToString(), StoreEntryIDCur.ToString());
                            string currentFolderName = aFolder.Name;
                            AOMTrace.TRACE("The current Folder is :" + currentFolderName.ToString());


                            // The key order here is folder ID, then rootEntryIDCur, then
                            // StoreEntryIDCur, which matches the key DeleteFolderToBackupFromList
                            // builds from the same arguments.
                            string htKey = folderEID.ToString() + rootEntryIDCur.ToString() + StoreEntryIDCur.ToString();

                            AOMTrace.TRACE("Key :" + htKey.ToString());

                            if (!_ListFoldersBackupEIDs.ContainsKey(htKey.ToString()))
                            {
                                AOMTrace.TRACE("The Htable does not Contains the Key :" + htKey.ToString());
                                // Get PST informations
                                int length = GetLengthPSTpath(StoreEntryIDCur);

                                AOMTrace.TRACE("Length of PST file path :" + length.ToString());

                                if (length != 0)
                                {
                                    StringBuilder path = new StringBuilder(length);

                                    if (GetPSTpath(StoreEntryIDCur, path))
                                    {
                                        entryFolders.path = path.ToString();
                                    }
                                    else
                                    {
                                        entryFolders.path = "";
                                    }
                                }
                                else
                                {
                                    entryFolders.path = "";
                                }

                                entryFolders.entryID = folderEID;
                                entryFolders.rootEntryID = rootEntryIDCur;
                                entryFolders.StoreEntryID = StoreEntryIDCur;

                                _ListFoldersBackupEIDs.Add(htKey, entryFolders);

                                AOMTrace.TRACE("The Key is added to the Htable");
                            }
                            else
                            {
                                AOMTrace.TRACE("Folder already exists and NOT added");
                            }
                        }
                        catch (Exception e)
                        {
                            AOMTrace.TRACE("Exception raised. Folder doest not exists (Maybe Folder deleted)");
                            AOMTrace.TRACE("Reason: " + e.Message);
                        }


						#region "Backup and Create Job"
						// Create BackupMyFolder directories
						try
						{
							if(!Directory.Exists(PSTStationConfiguration.currentConfig.backupWorkingPath))
							{
								Directory.CreateDirectory(PSTStationConfiguration.currentConfig.backupWorkingPath);
							}
						}
						catch(Exception e)
						{
							AOMTrace.TRACE("Error CreateDirectory: 'BackupDirectory'" + e.ToString());
						}

						string pJobName = "BackupMyFolder";

						if (newJob == null)
						{
							Job[] jobs = Job.GetAllJobsFromDB(AOMTrace);

							// If the database holds no job, job 1 is created as in
							// InitFoldersToBackupList and then stored.
							if (jobs.Length == 0)
							{
								StrSchedule = BuildScheduleString(AOMTrace);
								newJob = new Job(AOMTrace, 1, pJobName, JobAction.Backup, JobStatus.Scheduled, JobResult.Scheduled,
									0, 0, PSTStationConfiguration.currentConfig.backupWorkingPath, false, true, "", false, false, false, StrSchedule, false, 0, PSTStationConfiguration.currentConfig.chkOutLookClose);

								// The FrmConfig.bschedule flag overrides the result given to the
								// constructor, so an unscheduled job is stored as
								// Scheduled/NonScheduled.
								if (FrmConfig.bschedule)
								{
									newJob.Status = JobStatus.Scheduled;
									newJob.Result = JobResult.Scheduled;
								}
								else
								{
									newJob.Status = JobStatus.Scheduled;
									newJob.Result = JobResult.NonScheduled;
								}

								if (newJob.AddJobToDB())
								{
									AOMTrace.TRACE("Job is Created");
								}

							}
							else
							{
								newJob = jobs[0];
							}
							// The service is woken once a job has been loaded or created, before
							// the source check.
							WakeUpBMFService(AOMTrace);
						}
						else
						{
							AOMTrace.TRACE("Job is already created");
						}

						// The PST path is looked up again here for the duplicate check and the new
						// source.
						int length_1 = GetLengthPSTpath(StoreEntryIDCur);
						AOMTrace.TRACE("Length of PST file path :" + length_1.ToString());
						StringBuilder path_1 = new StringBuilder( length_1 );
						if (GetPSTpath(StoreEntryIDCur, path_1))
						{

							//verifier si la source est dans le job
							int jobID = 1;
							// Job 1 is re-read from the database to check existing sources. The
							// comparison ignores case, as InitFoldersToBackupList stores paths in
							// lower case.
							Job job = Job.GetJobFromID(AOMTrace, jobID, true);

							if (job != null)
							{
								// The loop does not stop at the first match; any matching source
								// sets chkSource.
								foreach (JobPSTSource source in job.GetSourceFromJob())
								{
									if (source.SourceValue.ToString().ToLower().Equals(path_1.ToString().ToLower()))
									{
										AOMTrace.TRACE("PST file path : " + path_1.ToString());
										AOMTrace.TRACE("PST source is already added in DB");
										chkSource = true;
									}
								}

							}//fin if job != null
						}//fin path_1

						// only if the PST is not alreayd in the DB
						if (chkSource == false)
						{

							AOMTrace.TRACE("PST file path : " + path_1.ToString());

							string pProfileJob = Connect.GetCurrentProfile(AOMTrace) ;
							AOMTrace.TRACE("Current profile: " + pProfileJob.ToString());
							// The new source is added with the current profile name, and
							// UpdateToDB rewrites every source of the job.
							newJob.AddPSTSource(new JobPSTSource(AOMTrace, SourceType.File, path_1.ToString(), pProfileJob));
							AOMTrace.TRACE("PST source is added");

							// update job
							if (UpdateToDB(AOMTrace))
							{
								AOMTrace.TRACE("Job is Update");

								AOMTrace.TRACE("New PST files have been updated to DB --> update");
							}
							else
							{
								AOMTrace.TRACE("Error : --> Job is not Update");
							}
						}
						#endregion

						AOMTrace.TRACE_EXIT();
						// The method returns at the first match, so IDs after it in the list are
						// not examined.
						return true;

					}
					else
					{
						try
						{
							// For the other IDs only their names are traced; a missing folder
							// throws and is only traced.
							string currentFolder2 = oNS.GetFolderFromID(folderEID.ToString(), StoreEntryIDCur.ToString()).Name;
							AOMTrace.TRACE("It is not the current Folder --> Folder already treated: " + currentFolder2.ToString());
						}
						catch (Exception e)
						{
							AOMTrace.TRACE("Exception raised. Folder doest not exists (Maybe Folder deleted)");
							AOMTrace.TRACE("Reason: " + e.Message);
						}
					}
				}

				AOMTrace.TRACE_EXIT();
				return false;

			}
			else
			{
				AOMTrace.TRACE("GetLengthFolderEID: the length of the PST FolderEID is empty");
			}

			AOMTrace.TRACE_EXIT();
			return false;
			}

			catch (Exception e)
			{
				AOMTrace.TRACE("Error " + e.ToString());
				return false;
			}

		}
			/// <summary>
			/// Return Path of pst file (VirtualStore environement)
			/// </summary>
			/// <param name="StoreEntID">StoreEntryID</param>
			/// <returns></returns>
		public static StringBuilder PSTpath(StringBuilder StoreEntID, FensaVik AOMTrace)
		{
			// The builder is returned whether or not GetPSTpath succeeded; only the trace tells
			// the two cases apart, so callers cannot tell from the result.
			int length = GetLengthPSTpath(StoreEntID);

			AOMTrace.TRACE("Length of PST file path :" + length.ToString());

			StringBuilder path = new StringBuilder( length );

			if ( GetPSTpath(StoreEntID, path) )
			{
				AOMTrace.TRACE("PST file path : " + path.ToString() );
			}
			else
			{
				AOMTrace.TRACE("Error : -->PST file path ");
			}

			return path;
		}

		/// <summary>
		/// Clear the choice of PSTs in the BD -->PR_PSTPLUGIN to 0
		/// </summary>
		/// <param name="AOMTrace">The AOMTrace object</param>
		public static void ClearPstDB(FensaVik AOMTrace)
		{
			// Job-side state is cleared only when a job is loaded: the in-memory sources, the
			// folder table and the job's source rows in the database. The stores are reset in
			// every case.
			AOMTrace.TRACE_ENTER();

			if (newJob != null)
			{
				newJob.ClearPSTSource();
				_ListFoldersBackupEIDs.Clear();
				JobPSTSource.DeletePSTSourcesWithJobIDFromDB(AOMTrace, newJob.JobID);
			}

			try
			{
				//Retrieve the length of EntryPropertiesID
				int _lenBins = GetLengthEntryPropertiesID();
				AOMTrace.TRACE("Length of 'EntryPropertiesID' : " + _lenBins);
			
				if (_lenBins != 0)
				{
				
					StringBuilder entryPropertiesID = new StringBuilder(_lenBins);

					//recup les stores
					bool Outp = GetMsgStoresTable(entryPropertiesID);
					if (Outp)
					{
						AOMTrace.TRACE("GetMsgStoresTable: Retrieve the current PST");
						string[] tabSB = entryPropertiesID.ToString().Split(';');

						//parcourir les psts
						for (int i = 0; i < tabSB.Length - 1; i++)
						{

							StringBuilder StoreEID = new StringBuilder(tabSB[i].Substring(0, 48).ToString());
							StringBuilder rootEID = new StringBuilder(tabSB[i].Substring(48).ToString());

							// PR_PSTPLUGIN is removed first, then all-false options are written to
							// the store root, with the same argument order used elsewhere for
							// store roots.
							DeletePropertyInFolder(PR_PSTPLUGIN, rootEID, StoreEID);
			
							if (WritePropertiesToFolder(rootEID, StoreEID, rootEID, StoreEID, false, false, false, false, null, false))
							{
								AOMTrace.TRACE("All mapi properties have been Removed of this folder");
							}
							else
							{
								AOMTrace.TRACE("Error :The Properties of each backuped folder are not deleted");
							}

						}
					}
					else
					{
						AOMTrace.TRACE("GetMsgStoresTable: the entry PropertiesID is empty");
					}
				}
				else
				{
					AOMTrace.TRACE("GetLengthEntryPropertiesID: the length of the EntryPropertiesID is empty");
				}
			}
			catch (Exception ex)
			{
				// An exception stops the store loop; stores after the failing one keep their
				// properties.
				AOMTrace.TRACE("Exception :" + ex);	
			}


			AOMTrace.TRACE_EXIT();

		}

		#endregion

		#region My_Functions

		/// <summary>
		/// Update the PST source to the DB
		/// </summary>
		/// <param name="AOMTrace">The trace object</param>
		/// <returns></returns>
		public static bool UpdateToDB(FensaVik AOMTrace)
		{
			return UpdateToDB(AOMTrace, newJob);
		}

		/// <summary>
		/// Update the PST source to the DB
		/// </summary>
		/// <param name="AOMTrace">The trace object</param>
		/// <param name="pJob">The job concerned</param>
		/// <returns></returns>
		public static bool UpdateToDB(FensaVik AOMTrace, Job pJob)
		{
            // The job's stored source rows are deleted before MinimalUpdateJobToDB runs; if that
            // call fails, the rows stay deleted and false is returned.
            AOMTrace.TRACE_ENTER();
			bool retValue = false;
			if (pJob != null)
			{
				JobPSTSource.DeletePSTSourcesWithJobIDFromDB(AOMTrace, pJob.JobID);

				if (pJob.MinimalUpdateJobToDB())
				{
					AOMTrace.TRACE("Job is Update. Close dialog");
					retValue = true;
				}
				else
				{
					
					AOMTrace.TRACE("Job has not been Update");
				}
			}
			else
			{
				AOMTrace.TRACE("The job doesn't exists");
			}
			// The service is signalled even when the job is null or the update failed.
			WakeUpBMFService(AOMTrace);
			AOMTrace.TRACE_EXIT();
			return retValue;
		}

		/// <summary>
		/// Inserts newJob, which must be non-null, and wakes the service whatever the insert
		/// result.
		/// </summary>
		public static bool AddToDB(FensaVik AOMTrace)
		{
			bool retValue = false;
			if(newJob.AddJobToDB())
			{
				AOMTrace.TRACE("Job is added. Close dialog");
				retValue = true;

			}
			else
			{

				AOMTrace.TRACE("Job has not been added");

			}
			WakeUpBMFService(AOMTrace);
			return (retValue);

		}


		/// <summary>
		/// Delete a folder to the list of folder that are backuped
		/// </summary>
		/// <param name="entryID">The entryID of the folder to delete</param>
		/// <param name="rootEntryID">The rootEntryID of the folder to delete</param>
		/// <param name="StoreEntryID">The StoreEntryID of the folder to delete</param>
		/// <param name="AOMTrace">The AOMTrace object</param>
		/// <returns></returns>
		public static bool DeleteFolderToBackupFromList(StringBuilder entryID, StringBuilder rootEntryID, StringBuilder StoreEntryID, FensaVik AOMTrace)
		{
			// The folder is removed from _ListFoldersBackupEIDs and the store's list property is
			// rebuilt from the folders left with the same StoreEntryID. With A, B and C selected
			// and B removed, the new value is A and C joined (96 characters, two IDs next read);
			// with none left, the property is deleted instead of being written empty.
			AOMTrace.TRACE_ENTER();
			EntryParamsFolders entryFolders;
			entryFolders.entryID = entryID;
			entryFolders.rootEntryID = rootEntryID;
			entryFolders.StoreEntryID = StoreEntryID;

			StringBuilder result;

			string removeTabEID = "";

			StringBuilder szTxtPstPath;

			int sizePstPath = GetLengthPSTpath(StoreEntryID);

			AOMTrace.TRACE("Length of PST file path :" + sizePstPath.ToString());

			if (sizePstPath != 0)
			{
				szTxtPstPath = new StringBuilder(sizePstPath);

				if (GetPSTpath(StoreEntryID, szTxtPstPath ))
				{
					entryFolders.path = szTxtPstPath.ToString();
				}
				else
				{
					entryFolders.path = "";
				}
			}
			else
			{
				entryFolders.path = "";
			}

			try 
			{
				AOMTrace.TRACE("entryID :" + entryID.ToString());
				AOMTrace.TRACE("rootEntryID :" + rootEntryID.ToString());
				AOMTrace.TRACE("StoreEntryID :" + StoreEntryID.ToString());

				// The key must be built in the same order as AddFolderToBackupToList builds it, or
				// the lookup misses and false is returned.
				string htKey = entryID.ToString() + rootEntryID.ToString() + StoreEntryID.ToString();

				AOMTrace.TRACE("Key :" + htKey.ToString());
			
				if (_ListFoldersBackupEIDs.ContainsKey(htKey.ToString()))
				{
					AOMTrace.TRACE("The Htable Contains the Key :" + htKey.ToString());

					//remove item form htable
					_ListFoldersBackupEIDs.Remove(htKey.ToString());
					AOMTrace.TRACE("The Key is deleted to the Htable");

					foreach (DictionaryEntry htItem in _ListFoldersBackupEIDs)
					{
						// Entries are grouped by plain string equality on StoreEntryID; the join
						// follows Hashtable enumeration order, which is not the order of
						// selection.
						if (((EntryParamsFolders)htItem.Value).StoreEntryID.ToString() == StoreEntryID.ToString())
						{
							string remindEID = ((EntryParamsFolders)htItem.Value).entryID.ToString();
							removeTabEID += remindEID.ToString();
						}
					}
					
					if (removeTabEID == "")
					{
						AOMTrace.TRACE("Delete the Property 'PR_BACKUPMYFOLDER_FOLDERSEID'");
						// The store-side and entry-side IDs are passed in the same order the list
						// was written with.
						DeletePropertyInFolder(PR_BACKUPMYFOLDER_FOLDERSEID, StoreEntryID, rootEntryID);
						AOMTrace.TRACE("The property 'PR_BACKUPMYFOLDER_FOLDERSEID' is deleted");
						
					}
					else
					{
					
						AOMTrace.TRACE("Write the new property in folder");
						result = new StringBuilder(removeTabEID);

						WriteMapiPropertyFromFolder(PR_BACKUPMYFOLDER_FOLDERSEID, result, StoreEntryID, rootEntryID);

						AOMTrace.TRACE("The new property is writed in folder");

					}
			
					AOMTrace.TRACE_EXIT();
					return true;
				}

				AOMTrace.TRACE_EXIT("The Htable does not Contains the Key :" + htKey.ToString());

				return false;
				}
			catch (Exception e)
			{
				AOMTrace.TRACE_EXIT("Error " + e.ToString());
				return false;
			}
		}



		/// <summary>
		/// Add a folder to the list of folder that will be backuped
		/// </summary>
		/// <param name="entryID">The entryID of the folder to add</param>
		/// <param name="rootEntryID">The rootEntryID of the folder to add</param>
		/// <param name="StoreEntryID">The StoreEntryID of the folder to add</param>
		/// <param name="AOMTrace">The AOMTrace object</param>
		/// <returns></returns>
		public static bool AddFolderToBackupToList(StringBuilder entryID, StringBuilder rootEntryID, StringBuilder StoreEntryID, FensaVik AOMTrace)
		{
			// Adds the folder and rewrites the whole list of its store from the table, so the
			// property is rebuilt rather than appended to: with A stored and B added, the new
			// value is A and B joined in enumeration order, 96 characters. A key already present
			// returns false and leaves the property as it is.
			AOMTrace.TRACE_ENTER();
		
			EntryParamsFolders entryFolders = new EntryParamsFolders();

			entryFolders.entryID = entryID;
			entryFolders.rootEntryID = rootEntryID;
			entryFolders.StoreEntryID = StoreEntryID;

			StringBuilder result;

			string concatTabEID = "";

			try 
			{
				AOMTrace.TRACE("entryID :" + entryID.ToString());
				AOMTrace.TRACE("rootEntryID :" + rootEntryID.ToString());
				AOMTrace.TRACE("StoreEntryID :" + StoreEntryID.ToString());

				string htKey = entryID.ToString() + rootEntryID.ToString() + StoreEntryID.ToString();

				int length = GetLengthPSTpath(StoreEntryID);


				AOMTrace.TRACE("Length of PST file path :" + length.ToString());

				if(length != 0)
				{
					StringBuilder path = new StringBuilder( length );

					if (GetPSTpath(StoreEntryID, path))
					{
						entryFolders.path = path.ToString();
					}
					else
					{
						entryFolders.path = "";
					}
				}
				else
				{
					entryFolders.path = "";
				}

				AOMTrace.TRACE("Key :" + htKey.ToString());

				if (!_ListFoldersBackupEIDs.ContainsKey(htKey.ToString()))
				{
					AOMTrace.TRACE("The Htable does not Contains the Key :" + htKey.ToString());

					//ajoute le htable
					_ListFoldersBackupEIDs.Add(htKey, entryFolders);
					AOMTrace.TRACE("The Key is added to the Htable");

				
					//creation de tableau pour mettre en propertie
					//recupere les propertie deja existante
					foreach (DictionaryEntry htItem in _ListFoldersBackupEIDs)
					{
						// The folder just added matches its own store, so it is part of the
						// rewritten list.
						if (((EntryParamsFolders)htItem.Value).StoreEntryID.ToString() == StoreEntryID.ToString())
						{

							string remindEID = ((EntryParamsFolders)htItem.Value).entryID.ToString();
							concatTabEID += remindEID.ToString();
						}
					}

					AOMTrace.TRACE("Write the new property in folder");

					result = new StringBuilder(concatTabEID);

					// The value is written to the store-side and entry-side IDs passed in, which
					// for a correct list must name the store root.
					WriteMapiPropertyFromFolder(PR_BACKUPMYFOLDER_FOLDERSEID, result, StoreEntryID, rootEntryID);
				
					AOMTrace.TRACE_EXIT("The new property is writed in folder");
					return true;
				}

				AOMTrace.TRACE_EXIT("Folder already exists and NOT added");
				return false;
				}
			catch (Exception e)
			{
				AOMTrace.TRACE_EXIT("Error " + e.ToString());
				return false;
			}
		}
		#endregion

		#region "Extensibility Member Handlers"

		/// <summary>
        /// Indicates the Add-in is being unloaded.
        /// </summary>
		public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
		{

			// Removing a newly built delegate works because delegates to the same method on the
			// same target compare equal.
			mydomain.AssemblyResolve -= new ResolveEventHandler(mydomain_AssemblyResolve);

            // Nettoyage de Outlook
			applicationObject = null;

			// The remoting channel opened by OnConnection is closed, also when the add-in is
			// unloaded without OnBeginShutdown (for example by the user in Outlook's add-in list).
			if (tcpServerChannel != null)
			{
				ChannelServices.UnregisterChannel(tcpServerChannel);
				tcpServerChannel = null;
			}

			// trace object
			AOMTrace.TRACE_ENTER();

			AOMTrace.TRACE("Destroy Trace object");
			AOMTrace.TRACE_EXIT();
			// The trace is closed last so every step above could still write to it; AOMTrace keeps
			// its reference afterwards.
			AOMTrace.CloseTraces();
		}

		/// <summary>
		/// Left empty: nothing happens when the set of loaded add-ins changes, though the interface
		/// requires the method.
		/// </summary>
		public void OnAddInsUpdate(ref System.Array custom)
		{
		}

		/// <summary>
		/// Outlook has started: the "BackupMyFolder!" menu (Backup, Stat, Conf, List, Help) goes
		/// into the active explorer's menu bar, and the folder context menu gets its entry each time
		/// it opens (oCommandBars_OnUpdate).
		/// </summary>
		public void OnStartupComplete(ref System.Array custom)
		{
			AOMTrace.TRACE_ENTER();
			// The MAPI session is opened before the try block, so it stays open even if building
			// the menu fails; OnBeginShutdown closes it.
			OpenMAPISession();
			try
			{
				// Explorer and CommandBars are reached through reflection because the application
				// is held as Object.
				oActiveExplorer = applicationObject.GetType().InvokeMember("ActiveExplorer", BindingFlags.InvokeMethod, null, applicationObject, null);
				oCommandBars = (CommandBars)oActiveExplorer.GetType().InvokeMember("CommandBars", BindingFlags.GetProperty, null, oActiveExplorer, null);

				CommandBar menuBar = oCommandBars["Menu Bar"];
				// The last argument of Add is Temporary; true keeps the controls out of Outlook's
				// saved customisations, so they have to be rebuilt on every start.
				MyEditMenu_BackupTool = (CommandBarPopup)menuBar.Controls.Add(MsoControlType.msoControlPopup, Missing.Value, Missing.Value, Missing.Value, true);
				MyEditMenu_BackupTool.Caption = "BackupMyFolder!";
				MyEditMenu_BackupTool.Tag = MNU_Edit_BackupMyFolderTool_TAG;
				MyEditMenu_Backup = AddMenuButton("Backup", MNU_Edit_BackupMyFolder_TAG, MyEditMenu_Backup_Click);
				MyEditMenu_BackupStat = AddMenuButton("Stat", MNU_Edit_BackupMyFolderStat_TAG, MyEditMenu_Backup_Stat_Click);
				MyEditMenu_BackupConf = AddMenuButton("Conf", MNU_Edit_BackupMyFolderConf_TAG, MyEditMenu_Backup_Conf_Click);
				MyEditMenu_BackupList = AddMenuButton("List", MNU_Edit_BackupMyFolderList_TAG, MyEditMenu_Backup_Folder_view_Click);
				MyEditMenu_BackupHelp = AddMenuButton("Help", MNU_Edit_BackupMyFolderHelp_TAG, MyEditMenu_Backup_Help_Click);

				// Outlook raises OnUpdate for many command bar changes, and oCommandBars_OnUpdate
				// uses it to catch the folder context menu when it is shown.
				oCommandBars.OnUpdate += new _CommandBarsEvents_OnUpdateEventHandler(oCommandBars_OnUpdate);
				AOMTrace.TRACE("BackupMyFolder! menu added");
			}
			catch (Exception e)
			{
				AOMTrace.TRACE_ERROR("Unable to add the BackupMyFolder! menu. Reason: " + e.Message);
			}
			AOMTrace.TRACE_EXIT();
		}

		/// <summary>
		/// Must run after MyEditMenu_BackupTool is created, since the button is added to that
		/// popup's controls, again as a temporary control.
		/// </summary>
		private CommandBarButton AddMenuButton(string caption, string tag, _CommandBarButtonEvents_ClickEventHandler handler)
		{
			CommandBarButton button = (CommandBarButton)MyEditMenu_BackupTool.Controls.Add(MsoControlType.msoControlButton, Missing.Value, Missing.Value, Missing.Value, true);
			button.Caption = caption;
			button.Tag = tag;
			button.Click += handler;
			return button;
		}

		/// <summary>
		/// When the folder context menu opens, it gets the "BackupMyFolder!" entry, and its "Open"
		/// control (which opens the right-clicked folder and carries its name) is kept with that
		/// name for the context-menu branch of MyEditMenu_Backup_Click.
		/// </summary>
		private void oCommandBars_OnUpdate()
		{
			try
			{
				CommandBar ctxMenu = oCommandBars["Folder Context Menu"];
				// OnUpdate also fires when the context menu is hidden; in that case nothing is
				// changed.
				if (!ctxMenu.Visible)
				{
					return;
				}
				// The search by tag stops a second entry from being added on every update. A
				// missing entry gets a new button, and the flag is reset so the handler is
				// attached to the new object.
				if (ctxMenu.FindControl(Missing.Value, Missing.Value, CTX_BackupMyFolder_TAG, Missing.Value, Missing.Value) == null)
				{
					MyCtxMenu_Backup = (CommandBarButton)ctxMenu.Controls.Add(MsoControlType.msoControlButton, Missing.Value, Missing.Value, Missing.Value, true);
					MyCtxMenu_Backup.Caption = "BackupMyFolder!";
					MyCtxMenu_Backup.Tag = CTX_BackupMyFolder_TAG;
					bCtxBackupEventRegistered = false;
				}
				if (!bCtxBackupEventRegistered)
				{
					MyCtxMenu_Backup.Click += new _CommandBarButtonEvents_ClickEventHandler(MyEditMenu_Backup_Click);
					bCtxBackupEventRegistered = true;
				}
				// The control is looked up again on each visible update, so selFolderName always
				// reflects the most recently opened context menu.
				oOpenControl = ctxMenu.FindControl(MsoControlType.msoControlButton, 23, Missing.Value, Missing.Value, Missing.Value);
				if (oOpenControl != null)
				{
					selFolderName = oOpenControl.Parameter;
				}
			}
			catch (Exception e)
			{
				AOMTrace.TRACE_ERROR("Unable to update the folder context menu. Reason: " + e.Message);
			}
		}

		/// <summary>
		/// Outlook is closing: the menu and the context-menu entry go, and the remoting channel
		/// opened by OnConnection and the MAPI session opened by OnStartupComplete are closed.
		/// </summary>
		public void OnBeginShutdown(ref System.Array custom)
		{
			AOMTrace.TRACE_ENTER();
			try
			{
				if (oCommandBars != null)
				{
					// The event is unhooked before the controls are deleted, so no update handler
					// runs against a deleted button.
					oCommandBars.OnUpdate -= new _CommandBarsEvents_OnUpdateEventHandler(oCommandBars_OnUpdate);
					if (MyCtxMenu_Backup != null)
					{
						MyCtxMenu_Backup.Click -= new _CommandBarButtonEvents_ClickEventHandler(MyEditMenu_Backup_Click);
						MyCtxMenu_Backup.Delete(Missing.Value);
					}
					if (MyEditMenu_BackupTool != null)
					{
						MyEditMenu_BackupTool.Delete(Missing.Value);
					}
				}
				// All references are dropped and the flag reset, so a later OnStartupComplete
				// starts from a clean state.
				MyCtxMenu_Backup = MyEditMenu_Backup = MyEditMenu_BackupStat = MyEditMenu_BackupConf = MyEditMenu_BackupList = MyEditMenu_BackupHelp = null;
				MyEditMenu_BackupTool = null;
				oOpenControl = null;
				oCommandBars = null;
				oActiveExplorer = null;
				bCtxBackupEventRegistered = false;

				if (tcpServerChannel != null)
				{
					ChannelServices.UnregisterChannel(tcpServerChannel);
					tcpServerChannel = null;
					AOMTrace.TRACE("TcpChannel closed");
				}
			}
			catch (Exception e)
			{
				AOMTrace.TRACE_ERROR("Error while shutting down. Reason: " + e.Message);
			}
			// Called outside the try, so the MAPI session is closed even when removing the menus
			// failed.
			CloseMAPISession();
			AOMTrace.TRACE_EXIT();
		}

		#endregion


		#region "Button Action"

		/// <summary>
		/// The focus folder PST plugin action
		/// </summary>
		private void MyEditMenu_Backup_Click(CommandBarButton Ctrl, ref bool CancelDefault)
		{
			AOMTrace.TRACE_ENTER();

			// In full-PST mode folder selection is refused with a message; nothing else happens.
			if (PSTStationConfiguration.currentConfig.bFullPstBackup)
			{
				BackupMessage.Show(message_default_backup_exists, MessageBoxButtons.OK);
				AOMTrace.TRACE_EXIT();
				return;
			}

			Object     oSelectedFolder = null;
			string     szFolderName;
			Object     oSelectedFolder2 = null;
			string     szFolderToBackup;

			string pProfile = GetCurrentProfile(AOMTrace);

			AOMTrace.TRACE("Save the current folder");

			// The explorer's current folder is read before anything else, so it can be selected
			// again after the Open control has changed it.
			oSelectedFolder = oActiveExplorer.GetType().InvokeMember("CurrentFolder", BindingFlags.GetProperty, null, oActiveExplorer, null);

			if (oSelectedFolder != null)
			{
				oRootFolder = null;

				// Tag is a string, so == compares text, not references.
				if (oSelectedFolder != null && Ctrl.Tag != null)
				{
					AOMTrace.TRACE("Compare the 'Ctrl' (menu clicked) tag with the 'BackupMyFolder' tag");

					//control click
					if (Ctrl.Tag == CTX_BackupMyFolder_TAG)
					{
						AOMTrace.TRACE("This control is the 'BackupMyFolder' context menu");
						AOMTrace.TRACE("Retrieve folder name");

						szFolderName = (string)oSelectedFolder.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, oSelectedFolder, null);

						AOMTrace.TRACE("Folder name: " + szFolderName);

						AOMTrace.TRACE("Compare the 'Folder Name' ('" + szFolderName + "') to the 'Selected Folder Name' ('" + selFolderName + "')");

						// A right-click on a folder that is not the current one leaves the
						// explorer showing another folder, so the Open control is executed until
						// the current folder's name matches.
						if (!szFolderName.Equals(selFolderName))
						{
							AOMTrace.TRACE("Different");

							if (oOpenControl != null)
							{
								szFolderToBackup = "";
								int count = 0;

								// The loop runs at most 11 times: count reaches 11 on the eleventh
								// Execute and the test count > 10 breaks. oSelectedFolder2 then
								// holds the last folder read, even if it never matched.
								while (!szFolderToBackup.Equals(selFolderName))
								{
									AOMTrace.TRACE("Click the 'Open' controls");
									oOpenControl.Execute();
									AOMTrace.TRACE("Retrieve the current folder");
									oSelectedFolder2 = oActiveExplorer.GetType().InvokeMember("CurrentFolder", BindingFlags.GetProperty, null, oActiveExplorer, null);
									AOMTrace.TRACE("Retrieve the current folder name");
									szFolderToBackup = (string)oSelectedFolder2.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, oSelectedFolder2, null);

									AOMTrace.TRACE("Current Folder Name: " + szFolderToBackup);
									count++;
									AOMTrace.TRACE("Make only 10 try: now is " + count);
									if (count > 10)
									{
										AOMTrace.TRACE("break");
										break;
									}
								}
								try
								{
									AOMTrace.TRACE("Select the old current folder and assign it to the new selected folder");
									object[] args = new object[1];
									args[0] = oSelectedFolder;
									AOMTrace.TRACE("Select the old current folder and assign it to the new selected folder" + oSelectedFolder.ToString());
									// The originally current folder is selected again so the
									// explorer view is left as it was; a failure here ends the
									// handler.
									oActiveExplorer.GetType().InvokeMember("SelectFolder", BindingFlags.InvokeMethod, null, oActiveExplorer, args);
								}
								catch (Exception)
								{
									AOMTrace.TRACE("Error when selected the old current folder");
									AOMTrace.TRACE_EXIT_ERROR();
									return;
								}
					
								// Cleared so the next click waits for a fresh control from
								// oCommandBars_OnUpdate.
								oOpenControl = null;
							}
						}
						else
						{
							AOMTrace.TRACE("Equal, set the new selected folder to current folder");
							oSelectedFolder2 = oSelectedFolder;
						}
					}
					else if (Ctrl.Tag == MNU_Edit_BackupMyFolder_TAG)
					{
						AOMTrace.TRACE("This control is the 'BackupMyFolder' File menu");
						AOMTrace.TRACE("Assign the new selected folder to current folder");
						// From the menu bar, the folder to back up is simply the current one.
						oSelectedFolder2 = oSelectedFolder;
					}

					AOMTrace.TRACE("Searching root folder...");

					try
					{
						bool bReturn = true;
						AOMTrace.TRACE("Get new selected folder parent");
						Object parentObj = oSelectedFolder2.GetType().InvokeMember("Parent", BindingFlags.GetProperty, null, oSelectedFolder2, null);
						// Walks up through Parent, keeping the last ancestor with a non-empty
						// name. An empty name clears oRootFolder and stops the walk; an exception
						// from Parent or Name also stops it but keeps the last ancestor found.
						while (bReturn)
						{
							bReturn = false;

							AOMTrace.TRACE("Get parent folder name");
							string szName = (string)parentObj.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, parentObj, null);
							AOMTrace.TRACE("Name: " + szName);

							if (szName.Length == 0)
							{
								AOMTrace.TRACE("Unable to retrieve the parent name. Return");
								oRootFolder = null;
								break;
							}

							oRootFolder = parentObj;

							AOMTrace.TRACE("Get parent folder parent");
							parentObj = parentObj.GetType().InvokeMember("Parent", BindingFlags.GetProperty, null, parentObj, null);
							bReturn = true;
						}
					}
					catch
					{
						// If the very first Parent or Name access throws, the chosen folder itself
						// is used as the root. When oSelectedFolder2 is null, the exception lands
						// here and both stay null, which leads to the "can't be managed" message.
						AOMTrace.TRACE("We are now on the root folder");
						if (oRootFolder == null)
						{
							oRootFolder = oSelectedFolder2;
						}
					}
				
			
					if (oRootFolder != null && oSelectedFolder2 != null)
					{
						try
						{
							AOMTrace.TRACE("Retrieve StoreID of current folder");
			
							StringBuilder StoreEntryIDCur = new StringBuilder( oSelectedFolder2.GetType().InvokeMember("StoreID", BindingFlags.GetProperty, null, oSelectedFolder2, null).ToString() );
							string szSelectedFolderName = (string)oSelectedFolder2.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, oSelectedFolder2, null);

							AOMTrace.TRACE("Current Folder Name: " + szSelectedFolderName);

							// Only folders in a PST store are accepted; others get a message and
							// no dialog.
							bool isPst = IsMSPST(StoreEntryIDCur);

							if (isPst == false)
							{
								BackupMessage.Show("This folder can't be managed by BackupMyFolder!. BackupMyFolder! can manage only PST files.", MessageBoxButtons.OK);
								AOMTrace.TRACE("Folder is not a PST. Close dialog");
	
							}
							else
							{
								AOMTrace.TRACE("Folder is a PST");
									
								AOMTrace.TRACE("Display BackupMyFolder options dialog");

								AOMTrace.TRACE("Retrieve StoreID and EntryID of root folder");
			
								StringBuilder StoreEntryID = new StringBuilder( oRootFolder.GetType().InvokeMember("StoreID", BindingFlags.GetProperty, null, oRootFolder, null).ToString() );

								StringBuilder rootEntryID = new StringBuilder( oRootFolder.GetType().InvokeMember("EntryID", BindingFlags.GetProperty, null, oRootFolder, null).ToString() );

								AOMTrace.TRACE("StoreEntryID: " + StoreEntryID);
								AOMTrace.TRACE("RootEntryID: " + rootEntryID);

								string entryIDCurrentFolder = oSelectedFolder2.GetType().InvokeMember("EntryID", BindingFlags.GetProperty, null, oSelectedFolder2, null).ToString();

								// The options dialog receives the root and the chosen folder
								// together with the application object.
								BMFOptions frmOptions = new BMFOptions(AOMTrace, oRootFolder, oSelectedFolder2, applicationObject);

								frmOptions.ShowDialog();
							}
						}
						catch (Exception e)
						{
							AOMTrace.TRACE("Exception :" + e.ToString());
							MessageBox.Show("An error occured");
						}
					}
					else
					{
						BackupMessage.Show("This folder can't be managed by BackupMyFolder!.", MessageBoxButtons.OK);
						AOMTrace.TRACE("rootFolder is not initialized. Close dialog");
					}
				}
				
				AOMTrace.TRACE_EXIT();
				
			}


		}




		private void MyEditMenu_Backup_Stat_Click(CommandBarButton Ctrl, ref bool CancelDefault)
		{
			AOMTrace.TRACE("Display BackupMyFolder Status dialog");
			// The export runs on its own thread while BackupMessage is shown with that thread, so
			// the page can be built while the message box waits.
			Thread thrExpMail = new Thread(new ThreadStart(ExportLast10));
			thrExpMail.Start();
			BackupMessage.Show("Exporting backup history.\n\nPlease wait...", MessageBoxButtons.RetryCancel, thrExpMail);
		}





		private void MyEditMenu_Backup_Conf_Click(CommandBarButton Ctrl, ref bool CancelDefault)
		{


			AOMTrace.TRACE("Display BackupMyFolder Conf dialog");
			// The dialog is disposed right after it closes, so each click builds a new one.
			FrmConfig dlg = new FrmConfig(AOMTrace);
			dlg.ShowDialog();
			dlg.Dispose();


		}

		private void MyEditMenu_Backup_Folder_view_Click(CommandBarButton Ctrl, ref bool CancelDefault)
		{
			AOMTrace.TRACE("Display BackupMyFolder Folder View dialog");
			// The same form instance from OnConnection is shown again on every click.
			folderView.ShowDialog();

		}

		private void MyEditMenu_Backup_Help_Click(CommandBarButton Ctrl, ref bool CancelDefault)
		{

			AOMTrace.TRACE("Display BackupMyFolder help");

            // The help file is opened through the shell's default handler; if it is missing, the
            // click does nothing.
            if (File.Exists(PSTStationConfiguration.BMFHelpFile))
            {
				Process Help = new Process();

				Help.StartInfo.FileName = PSTStationConfiguration.BMFHelpFile;
				Help.StartInfo.UseShellExecute = true;
				Help.StartInfo.CreateNoWindow = true;
				Help.Start();
            }
        }

		public static void WakeUpBMFService(FensaVik pAOMTrace)
		{
			pAOMTrace.TRACE_ENTER();
			// Look for the service - then wake it up if BackupMyFolder service is installed an running
			ServiceController controller =  new ServiceController("BackupMyFolder");
			try
			{
				// Reading Status throws when no such service is installed; the outer catch traces
				// it, and the controller is closed in both cases.
				if (controller != null && controller.Status == ServiceControllerStatus.Running)
				{
					// BMF Service detected - send signal
					pAOMTrace.TRACE("Communication by ServiceController or Remoting");

					if (PSTStationConfiguration.currentConfig.pststationServiceRemotePort == -1)
					{
						pAOMTrace.TRACE("Communication with ExecuteCommand");
						pAOMTrace.TRACE("Command number 128 (NewJob)");

						controller.ExecuteCommand(128);
					}
					else
					{
						pAOMTrace.TRACE("Active communication with localhost on port " +
							PSTStationConfiguration.currentConfig.pststationServiceRemotePort.ToString() + " with application PSTStationService");

						// Activator.GetObject only builds the proxy; the connection is made at the
						// InterCommNewJob call, so failures show up in the inner catch.
						InterCommunicationPSTStationService myRemoteObject = 
							(InterCommunicationPSTStationService)Activator.GetObject(typeof(InterCommunicationPSTStationService), "tcp://localhost:" +
							PSTStationConfiguration.currentConfig.pststationServiceRemotePort.ToString() + "/PSTStationService");		

						try
						{
							pAOMTrace.TRACE("Call InterCommNewJob function");
							myRemoteObject.InterCommNewJob();
							pAOMTrace.TRACE("Function called");
						}
						catch (Exception e)
						{
							pAOMTrace.TRACE_ERROR("Unable to call function. Reason: " + e.Message);
						}
					}
				}
			}
			catch (Exception e)
			{
				pAOMTrace.TRACE(e.Message + ", " + e.StackTrace);
			}
			// Close runs after both the success and the failure paths, releasing the service
			// handle.
			controller.Close();
			pAOMTrace.TRACE_EXIT();

		}

		#endregion

		#region "Usage Tracking"
		/// <summary>
		/// Get Outlook version
		/// </summary>
		/// <returns></returns>
		private int GetOutlookVersion()
		{
			// Parses the text before the first '.' of the Version string as the major number. A
			// string without '.' makes IndexOf return -1 and Substring throw, which leaves 0 and
			// causes a retry on the next call.
			AOMTrace.TRACE_ENTER(TRACELVL.POLL);
			if (OutlookVersion == 0)
			{
            
				try
				{
					string sVer = (string) applicationObject.GetType().InvokeMember("Version", BindingFlags.GetProperty, null, applicationObject, null);
					OutlookVersion = int.Parse(sVer.Substring(0, sVer.IndexOf(".")));
				}
				catch
				{
					OutlookVersion = 0;
				}

			}

			AOMTrace.TRACE_EXIT(TRACELVL.POLL, "Return " + OutlookVersion.ToString());

			return OutlookVersion;
		}

		/// <summary>
		/// Retrieve the Outlook profile
		/// </summary>
		public static string GetCurrentProfile(FensaVik AOMTrace)
		{
			// A separate MAPI session is logged on with ShowDialog false and NewSession false, so
			// it reuses the existing session without prompting, reads the profile name and logs
			// off. Any failure returns an empty string, which callers then store as the source's
			// profile.
			try
			{
				Object oMissing = System.Reflection.Missing.Value;

				MAPI.SessionClass oMapi = new MAPI.SessionClass();

				oMapi.Logon(oMissing,oMissing,false,false,oMissing,oMissing,oMissing);
			
				// Récupération du nom du profil actif
				string szProfile = (string)oMapi.Name;

				oMapi.Logoff();

				oMapi = null;

				return szProfile;

			}
			catch (Exception ex)
			{
				AOMTrace.TRACE("Error: OutlookProfile --> GetCurrentProfile" + ex);
			}

			return "";
		}


		/// <summary>
		/// Export the last 10 backup in an HTML page
		/// </summary>
		public void ExportLast10()
		{
            // Fills the HTML template with the last 10 backup logs and opens the result. The
            // [START_BACKUP]…[END_BACKUP] block is repeated per log, [START_PST]…[END_PST] per
            // treated PST, and [START_FOLDER]/[START_FOLDER_NOT_BACKUPED] blocks per folder
            // detail. Each marker is found with LastIndexOf, so only its last occurrence counts; a
            // missing marker makes Substring or Remove throw, the error is traced and no page is
            // written.
            AOMTrace.TRACE_ENTER();
			string content;
			string finalContent = "";

			try
			{
				// The page is written to a fixed name in the temp folder, replacing any earlier
				// export.
				string outputName = System.IO.Path.GetTempPath() + "\\" + "ExportLast10.Generated.htm";
				if (outputName == "")
				{
					AOMTrace.TRACE("Cannot create temporary file in temp directory");
					AOMTrace.TRACE_EXIT();
					return;
				}
				AOMTrace.TRACE("Temporary filename: " + outputName);

				string executingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";

				AOMTrace.TRACE("Template file: " + executingPath + htmlFile);
				// The template is read whole into memory and the reader closed before the logs are
				// loaded.
				StreamReader stmRd = File.OpenText(executingPath + htmlFile);
				content = stmRd.ReadToEnd();
				stmRd.Close();

				AOMTrace.TRACE("Load last 10 logs");
				Log[] logList = Log.GetLastLogs(AOMTrace, 10);

				StreamWriter outputFile;
				Process  process;
				if (logList != null && logList.Length > 0)
				{
					// The repeated block is the text between the last [START_BACKUP] and the last
					// [END_BACKUP]: for "H[START_BACKUP]X[END_BACKUP]F", logData becomes "X".
					string logData = content.Substring(content.LastIndexOf("[START_BACKUP]") + "[START_BACKUP]".Length);
					logData = logData.Remove(logData.LastIndexOf("[END_BACKUP]"), logData.Length - logData.LastIndexOf("[END_BACKUP]"));
					string writeText = "";

					// Process all logs
					foreach (Log x in logList)
					{
						if (x != null)
						{
							AOMTrace.TRACE("Log '" + x.Name + "' (" + x.LogID + ")");
							string txt = "";

							// Each result value gets its own status text; KO also shows the log's
							// comment, and any other value leaves the placeholder empty.
							switch (x.Result)
							{
								case JobResult.OK:
									txt = logData.Replace("[BACKUP_STATUS]", "<font color=\"#008800\">OK</font>");
									break;
								case JobResult.KO:
									txt = logData.Replace("[BACKUP_STATUS]", "<font color=\"#FF0000\">Failed</font><br>" + x.Comment);
									break;
								case JobResult.Running:
									txt = logData.Replace("[BACKUP_STATUS]", "Running");
									break;
								case JobResult.Halted:
									txt = logData.Replace("[BACKUP_STATUS]", "Halted");
									break;
								case JobResult.Scheduled:
									txt = logData.Replace("[BACKUP_STATUS]", "Scheduled");
									break;
								case JobResult.NonScheduled:
									txt = logData.Replace("[BACKUP_STATUS]", "Non Scheduled");
									break;
								default:
									txt = logData.Replace("[BACKUP_STATUS]", "");
									break;
							}

							// StartRun and StopRun are read as DateTime ticks and printed as short
							// date and short time.
							DateTime date = new DateTime(x.StartRun);
							txt = txt.Replace("[BACKUP_STARTTIME]", date.ToShortDateString() + " " + date.ToShortTimeString());

							date = new DateTime(x.StopRun);
							txt = txt.Replace("[BACKUP_ENDTIME]", date.ToShortDateString() + " " + date.ToShortTimeString());

							string pstData = txt.Substring(txt.LastIndexOf("[START_PST]") + "[START_PST]".Length);
							pstData = pstData.Remove(pstData.LastIndexOf("[END_PST]"), pstData.Length - pstData.LastIndexOf("[END_PST]"));

							string pstDataResult = "";

							AOMTrace.TRACE("Load PSTTreated");
							if (x.LoadLogPSTTreatedFromDB(AOMTrace))
							{
								LogPSTTreated[] pstList = x.GetLogPSTTreatedFromLog();

								if (pstList != null && pstList.Length > 0)
								{
									foreach (LogPSTTreated p in pstList)
									{
										AOMTrace.TRACE("PSTTreated '" + p.PSTName + "' (" + p.PSTID + ")");
										string pstTxt = "";
										// A non-empty PST comment is shown as a failure line under
										// the PST name.
										if (p.Comment.Length > 0)
										{
											pstTxt = pstData.Replace("[PST_PSTPATH]", p.PSTName + "<br><font color=\"#FF0000\">Failed:</font>&nbsp;" + p.Comment);
										}
										else
										{
											pstTxt = pstData.Replace("[PST_PSTPATH]", p.PSTName);
										}

										
										// Both folder templates are cut from the PST block that
										// has already had its path filled in.
										string folderData = pstTxt.Substring(pstTxt.LastIndexOf("[START_FOLDER]") + "[START_FOLDER]".Length);
										folderData = folderData.Remove(folderData.LastIndexOf("[END_FOLDER]"), folderData.Length - folderData.LastIndexOf("[END_FOLDER]"));
										string folderDataNot = pstTxt.Substring(pstTxt.LastIndexOf("[START_FOLDER_NOT_BACKUPED]") + "[START_FOLDER_NOT_BACKUPED]".Length);
										folderDataNot = folderDataNot.Remove(folderDataNot.LastIndexOf("[END_FOLDER_NOT_BACKUPED]"), folderDataNot.Length - folderDataNot.LastIndexOf("[END_FOLDER_NOT_BACKUPED]"));

										string folderDataResult = "";
										AOMTrace.TRACE("Load PSTFolderDetail");
										LogPSTFolderDetail[] foldList = LogPSTFolderDetail.GetLogPSTFolderDetailListFromID(AOMTrace, p.PSTID);

										if (foldList != null && foldList.Length > 0)
										{
											foreach (LogPSTFolderDetail f in foldList)
											{
												AOMTrace.TRACE("LogPSTFolderDetail '" + f.FolderName + "' (" + f.LogFolderDetailID + ")");
												string foldTxt = "";

												// Separation des dossiers backupés et non backupés
												if (f.FolderNoBackup == false)
												{
													foldTxt = folderData.Replace("[FOLDER_FOLDERNAME]", f.FolderName);
												}
												else
												{
													foldTxt = folderDataNot.Replace("[FOLDER_FOLDERNAME]", f.FolderName);
												}

												foldTxt = foldTxt.Replace("[FOLDER_TARGETPST]", f.FolderTargetPSTName);
												// The size is divided by 1024 and shown with a KB
												// suffix.
												foldTxt = foldTxt.Replace("[FOLDER_SIZE]", (f.FolderSize / 1024).ToString() + " KB");
												foldTxt = foldTxt.Replace("[FOLDER_INCLUDESUBFOLDERS]", f.FolderIncludeSub.ToString());
												foldTxt = foldTxt.Replace("[PST_PSTPATH]", p.PSTName);

												switch (f.FolderResult)
												{
													case JobResult.OK:
														foldTxt = foldTxt.Replace("[FOLDER_STATUS]", "<font color=\"#008800\">OK</font>");
														break;
													case JobResult.KO:
														foldTxt = foldTxt.Replace("[FOLDER_STATUS]", "<font color=\"#FF0000\">Failed</font><br>" + f.FolderComment);
														break;
													case JobResult.Running:
														foldTxt = foldTxt.Replace("[FOLDER_STATUS]", "Running");
														break;
													case JobResult.Halted:
														foldTxt = foldTxt.Replace("[FOLDER_STATUS]", "Halted");
														break;
													case JobResult.Scheduled:
														foldTxt = foldTxt.Replace("[FOLDER_STATUS]", "Scheduled");
														break;
													case JobResult.NonScheduled:
														foldTxt = foldTxt.Replace("[FOLDER_STATUS]", "Non Scheduled");
														break;
													default:
														foldTxt = foldTxt.Replace("[FOLDER_STATUS]", "");
														break;
												}

												folderDataResult += foldTxt;
											}
										}
										else
										{
											AOMTrace.TRACE("No PSTFolderDetail");
										}

										// The PST result keeps the text before [START_FOLDER] and
										// after [END_FOLDER_NOT_BACKUPED], with the folder rows in
										// between, so both folder templates must sit between those
										// two markers. Text between [END_FOLDER] and
										// [START_FOLDER_NOT_BACKUPED] is dropped.
										string res = pstTxt.Substring(0, pstTxt.LastIndexOf("[START_FOLDER]"));
										res += folderDataResult;
										res += pstTxt.Substring(pstTxt.LastIndexOf("[END_FOLDER_NOT_BACKUPED]") + "[END_FOLDER_NOT_BACKUPED]".Length);

										pstDataResult += res;
									}
								}
								else
								{
									AOMTrace.TRACE("No PST treated");
								}
							}
							
							// The log block is put together the same way: the text before
							// [START_PST], the PST rows, then the text after [END_PST].
							string logDataResult = txt.Substring(0, txt.LastIndexOf("[START_PST]"));
							logDataResult += pstDataResult;
							logDataResult += txt.Substring(txt.LastIndexOf("[END_PST]") + "[END_PST]".Length);

							writeText += logDataResult;
						}
					}

					// The final page is the template's text before [START_BACKUP], one block per
					// log, then the text after [END_BACKUP].
					finalContent = content.Substring(0, content.LastIndexOf("[START_BACKUP]"));
					finalContent += writeText;
					finalContent += content.Substring(content.LastIndexOf("[END_BACKUP]") + "[END_BACKUP]".Length);

					// The footer paragraph takes the place of the last "</body>" in the page.
					finalContent = finalContent.Substring(0, finalContent.LastIndexOf("</body>")) + "<p style=\"font-family:Arial, Helvetica, sans-serif;font-size:14px;\">BackupMyFolder! - Copyright&copy; 2005-2007 MelsaRen. All rights reserved.</p>" + finalContent.Substring(finalContent.LastIndexOf("</body>") + "</body>".Length);
					// Accented letters are turned into entities only on this path, not on the "no
					// logs" path below.
					finalContent = ReplaceAccent(finalContent);

					// Any earlier export is deleted before the new file is created.
					if (File.Exists(outputName)) File.Delete(outputName);
				}
				else
				{
					AOMTrace.TRACE("No logs. Write information in HTML page");
					finalContent = content.Substring(0, content.LastIndexOf("[START_BACKUP]"));
					finalContent += "<p style=\"font-family:Arial, Helvetica, sans-serif;font-size:14px;\">No backup have been done.</p>";
					finalContent += content.Substring(content.LastIndexOf("[END_BACKUP]") + "[END_BACKUP]".Length);

					finalContent = finalContent.Substring(0, finalContent.LastIndexOf("</body>")) + "<p style=\"font-family:Arial, Helvetica, sans-serif;font-size:14px;\">BackupMyFolder! - Copyright&copy; 2005-2007 MelsaRen. All rights reserved.</p>" + finalContent.Substring(finalContent.LastIndexOf("</body>") + "</body>".Length);

				}

				if (finalContent.Length > 0)
				{
					// The page is written with File.CreateText, which uses UTF-8, then opened
					// through the shell's default handler for .htm files.
					outputFile = File.CreateText(outputName);
					outputFile.Write(finalContent);
					outputFile.Flush();
					outputFile.Close();

					process = new Process();
					process.StartInfo.FileName = outputName;
					process.StartInfo.UseShellExecute = true;
					process.StartInfo.CreateNoWindow = true;
					process.Start();
				}
			}
			catch (Exception ex)
			{
				AOMTrace.TRACE_ERROR(ex.Message + ", " + ex.StackTrace);
			}

			AOMTrace.TRACE_EXIT();

		}


		/// <summary>
		/// Replace accents for browser display
		/// </summary>
		/// <param name="source">Source string</param>
		/// <returns>Converted string</returns>
		private string ReplaceAccent(string source)
		{
			// Each listed accented letter becomes its HTML named entity, so the page shows the
			// same text whatever character set the browser assumes; letters not listed are left as
			// they are.
			string ret = source;
			ret = ret.Replace("É", "&Eacute;");
			ret = ret.Replace("È", "&Egrave;");
			ret = ret.Replace("Ê", "&Ecirc;");
			ret = ret.Replace("Ë", "&Euml;");
			ret = ret.Replace("é", "&eacute;");
			ret = ret.Replace("è", "&egrave;");
			ret = ret.Replace("ê", "&ecirc;");
			ret = ret.Replace("ë", "&euml;");
			ret = ret.Replace("À", "&Agrave;");
			ret = ret.Replace("à", "&agrave;");
			ret = ret.Replace("â", "&acirc;");
			ret = ret.Replace("ä", "&auml;");
			ret = ret.Replace("ù", "&ugrave;");
			ret = ret.Replace("û", "&ucirc;");
			ret = ret.Replace("ü", "&uuml;");
			ret = ret.Replace("ô", "&ocirc;");
			ret = ret.Replace("ö", "&ouml;");
			ret = ret.Replace("î", "&icirc;");
			ret = ret.Replace("ï", "&iuml;");
			ret = ret.Replace("ÿ", "&yuml;");
			ret = ret.Replace("ç", "&ccedil;");
	        
			return ret;
		}

		#endregion

		#region Attributs

		/// <summary>
		/// Created in OnConnection; remote calls are served by separate SingleCall instances, not
		/// by this object.
		/// </summary>
		private RemoteFunctions remFunc = null;

		/// <summary>
		/// Set in OnConnection only when the channel is created; OnBeginShutdown and
		/// OnDisconnection both unregister it, and the null check stops the second of them from
		/// unregistering it again.
		/// </summary>
		private TcpChannel tcpServerChannel = null;

		#endregion Attributs

		#region Messages

		/// <summary>
		/// Texts for the BackupMessage prompts: new PSTs in the profile, a first run with no backup
		/// set up, folder-level mode without folders, and a folder-level click in full-PST mode.
		/// </summary>
		private static string message_nb_PST_changed = "One or more PST files have been added in your profile since the last Outlook session.\n\nDo you want that BackupMyfolder! manage these new PST files ?";
		private static string message_no_back_configured_FullPST = "There are no backup configured.\n\nDo you want to configure the backup?";
		private static string message_no_back_configured_FolderLevel = "There are no folder configured to be backed up by 'BackupMyFolder!'.\nIn order to backup folder, you must set backup information by using right clic on folder and selecting 'BackupMyFolder!'.";
		private static string message_default_backup_exists = "BackupMyFolder! is configured to backup whole the PST file.\n\n" + 
			"If you want to backup only this folder, set the \"folder level backup\" option in the settings of BackupMyFolder!";
		#endregion

		#region Supporting Classes

		/// <summary>
		/// Represent an item of the list box
		/// </summary>
		public class PSTItem
		{
			/// <summary>
			/// Display name and PST path of one list-box entry; ToString returns the name so the
			/// list box shows it, while Path carries the file for later lookup.
			/// </summary>
			private string _name;
			private string _path;

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="pName">Name display in the list box</param>
			/// <param name="pPath">PST path</param>
			public PSTItem(string pName, string pPath)
			{
				_name = pName;
				_path = pPath;
			}

			/// <summary>
			/// Overwrite ToString() method of Object class
			/// </summary>
			/// <returns>Return the property _name (to display into the list box)</returns>
			public override string ToString()
			{
				return Name;
			}

			/// <summary>
			/// Get the PST path
			/// </summary>
			public string Path
			{
				get
				{
					return _path;
				}
			}

			/// <summary>
			/// Get the name of the item
			/// </summary>
			public string Name
			{
				get
				{
					return _name;
				}
			}
		}	

		#endregion

	}
}
