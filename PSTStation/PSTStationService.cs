/*
 * Runs scheduled and on-demand backup jobs in one of three ways: as a Windows service, from a
 * command line in debug or normal mode, or as a one-shot run of a single job given by "-job ID".
 * In the full modes three threads work together. RefreshSchedJobs waits on named kernel events
 * that other processes signal and reloads the job array from the database; GetJobsToRun wakes each
 * minute from a timer and moves due jobs from that array onto the shared linked pile; JobManager
 * moves jobs from the pile into a fixed slot table and starts one ThreadTraitJob thread per placed
 * job. Shutdown is a chain of events: the named exit event ends RefreshSchedJobs, which sets
 * exitGetJobsToRunEvent, which makes GetJobsToRun set exitJobManager. In immediate-job mode only
 * RefreshSchedJobs and ImmediateJob run, and JobManager makes a single pass that waits for each
 * job thread before OnStop.
 */
namespace PSTStation {
	using System;
	using System.IO;
	using System.Security.Permissions;
	using System.Configuration.Install;
	using System.Diagnostics;
	using System.ServiceProcess;
	using System.Collections;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using PSTStationCore;
	using PSTStationBackup;
	using WeltaLio;
    using System.Threading;
    using Microsoft.Win32.SafeHandles;

	/// <summary>
	/// Main either hands one instance to ServiceBase.Run or calls OnStart on it directly. The
	/// threads below share that instance's fields together with the static pile and the static
	/// trace objects.
	/// </summary>
	public class PSTStationService : ServiceBase {
		private static FensaVik AOMTraceMain;										// Main Traces for PSTStationBackup 
		public static FensaVik AOMTraceRefreshSchedJobs;								// Traces for RefreshSchedJobs thread
		private static FensaVik AOMTraceGetJobsToRun;								// Traces for GetJobsToRun thread
		private static FensaVik AOMTraceJobs;										// Traces for Job's thread
		private static Assembly _assembly;
		/// <summary>
		/// _config is loaded once in OnStart, and the path, level and append flag of every FensaVik
		/// trace created in this class come from it, so it must be set before any worker thread
		/// starts.
		/// </summary>
		private PSTStationConfiguration _config;										// configuration
		/// <summary>
		/// These names are shared with other processes. SetCustomEvent opens the events by these
		/// strings and RefreshSchedJobs creates them. ExitEvent is static and is reassigned in
		/// immediate-job mode, so later opens in the same process use the new name.
		/// </summary>
		public static string ExitEvent = "BACKUPMYFOLDERSERVICEEXITEVENT";              // Exit event handle
		public static string RunJobEvent = "BACKUPMYFOLDERSERVICERUNJOBEVENT";          // RunJob event handle
		public static string StopJobEvent = "BACKUPMYFOLDERSERVICESTOPJOBEVENT";		// StopJob event handle
		public static string ImmediatelyDBRefreshEvent = "BACKUPMYFOLDERSERVICEIMEDIATLY";			// immediatelyDbRefreshEventHandle event handle
		/// <summary>
		/// Instance copy of the refresh event name. RefreshSchedJobs replaces it in immediate-job
		/// mode, and ThreadTraitJob passes whichever value is current to PSTBackup.
		/// </summary>
		private string RefreshEvent = "BACKUPMYFOLDERSERVICEREFRESHEVENT";              // Refresh event handle
		/// <summary>
		/// Created by GetJobsToRun and disposed when that thread leaves its loop. Each tick runs
		/// PollJobTimerFunc on a thread-pool thread.
		/// </summary>
		private System.Threading.Timer pollJobTimer; 									// polling job timer to decide to launch a job
		/// <summary>
		/// A one-shot 60 s timer that JobManager creates on each pass that leaves jobs in the pile.
		/// Every such pass replaces this reference with a new timer.
		/// </summary>
		private System.Threading.Timer pollJobTermThreadTimer; 							// polling Job Thread timer to know when thread are terminated
		/// <summary>
		/// Period of pollJobTimer in milliseconds. After the first tick, which is aligned to a
		/// minute boundary, the pile is checked once a minute.
		/// </summary>
		private int _pollJobInterval = 60000;                 							// polling job period
		/// <summary>
		/// Parsed from the second argument in OnStart when the process starts with -job.
		/// ImmediateJob loads the job with this ID.
		/// </summary>
		private int _immediateJobID;                      							    // Job used in nodemo when start as immediateJob
		/// <summary>
		/// Shared by all job threads. ThreadTraitJob sets it true when a job starts and false when
		/// the job completes normally. StopJobManager acts only while it is true and clears it
		/// after stopping a run, so a second request does not stop the same run again.
		/// </summary>
		private bool _canHalt = false;                                                  // Job can be stopped
		public int ComptTimer = 0;
		/// <summary>
		/// Set by ThreadTraitJob once a job passes its Scheduled check, and set back to null when
		/// that thread ends. StopJobManager acts only while it is set and chooses its stop call
		/// from this job's Action.
		/// </summary>
		private Job _runningJob;														// running job ref
		private Log _currentLog;														// current log ref
		/// <summary>
		/// Read from backupmyfolderservice.ini in the executable's folder. In this class only its
		/// activateTimeStats flag is used, when traces are created.
		/// </summary>
		private AdvConf _advancedConf;
        /// <summary>
        /// RefreshSchedJobs replaces the native handle of this event and of the four below with a
        /// named kernel event. A wait on any of them then sees signals that other processes send by
        /// name.
        /// </summary>
        private System.Threading.AutoResetEvent exitEventHandle;                        // Exit event
        private System.Threading.AutoResetEvent startEventHandle;                       // start job event handle
		private System.Threading.AutoResetEvent stopEventHandle;                        // Stop job event handle
		/// <summary>
		/// Besides signals from other processes, ThreadTraitJob sets this event after an
		/// Immediately job ends, which makes RefreshSchedJobs reload the array with
		/// queueImmediateJobs false.
		/// </summary>
		private System.Threading.AutoResetEvent immediatelyDbRefreshEventHandle;          // immediate DB refresh event handle
        private System.Threading.AutoResetEvent refreshEventHandle;                     // Refresh event handle
		private System.Threading.Thread immediateJob; 						            // immediate job thread handle
		/// <summary>
		/// GetJobsToRun creates this event and the three below it when that thread starts. Until
		/// then they are null, which is why other threads test them before calling Set.
		/// </summary>
		private System.Threading.AutoResetEvent pollJobEvent; 								// polling job event handle between pollJobTimer and the handle that look for jobs to do
		private System.Threading.AutoResetEvent newImmediateJobEvent;						// polling job event handle from outside of this PID by BackupMyFolderService instances
		private System.Threading.AutoResetEvent stopJobsEvent;                              // stop job event handle
		private System.Threading.AutoResetEvent exitGetJobsToRunEvent;						// exit handle event handle
		/// <summary>
		/// Created by whichever of GetJobsToRun or JobManager reaches it first; each creates it
		/// only while the field is still null. GetJobsToRun sets it when RefreshJobsPile reports a
		/// newly queued job.
		/// </summary>
		private System.Threading.AutoResetEvent newJobToDoEvent;					        // event for create new job in the pile to do between the 2 thread getjobstorun and jobmanager
		/// <summary>
		/// Created by JobManager. GetJobsToRun sets it on exit, and JobManager sets it itself after
		/// a stop request, which ends JobManager's loop on its next wait.
		/// </summary>
		private System.Threading.AutoResetEvent exitJobManager;					            // exit event for job manager thread
		private System.Threading.AutoResetEvent pollJobTermThreadEvent; 					// event set by the pollJobTermThreadTimerFunc to manage all thread that run a job were all terminated or for adding jobs in the pile
		private System.Threading.AutoResetEvent stopJobManager;                             // stop jobs event
		private System.Threading.Mutex pileMutex = new System.Threading.Mutex();			// mutex on pile, for GetJobsToRun and JobManager alike
		/// <summary>
		/// Created by RefreshSchedJobs and closed when that thread exits. RefreshJobsArray holds it
		/// during a reload, and RefreshJobsPile waits on it together with pileMutex.
		/// </summary>
		private System.Threading.Mutex tabMutex; 											// mutex on jobs	
		/// <summary>
		/// Taken by each new job thread while it claims its slot through getJobToDoTab.
		/// </summary>
		private System.Threading.Mutex tabJobsThread; 										// mutex on TableauJob
		/// <summary>
		/// Taken around getFreeTab in JobManager and around the release of a slot at the end of
		/// ThreadTraitJob.
		/// </summary>
		private System.Threading.Mutex tabAddJobThread;										// mutex on add/remove of a job present on PST list in the add tableaujob
		/// <summary>
		/// Held around each add and each remove on _ListTraiteJob, the table of PST file names
		/// currently being treated.
		/// </summary>
		private System.Threading.Mutex pstTabAddRemove;										// mutex on add/remove of a job present on PST list in the add tableaujob
		/// <summary>
		/// RefreshJobsArray replaces this whole array from the database. RefreshJobsPile sets to
		/// null the entries it has queued or turned away, so null entries are normal here.
		/// </summary>
		private Job[] jobs;                                                             // array of jobs that must run
		/// <summary>
		/// Key and value are both the PST file name without its folder. JobManager creates a new
		/// table each time it starts.
		/// </summary>
		public Hashtable _ListTraiteJob;                                                // list of current treatments in all jobs
		/// <summary>
		/// Head of a linked list of cloned jobs, chained through Job.Next. It is static so
		/// ImmediateJob can seed it before running the JobManager body. In the full modes every
		/// change to it is made under pileMutex.
		/// </summary>
		private static Job pile = null;                                                 // stack of jobs to do
		/// <summary>
		/// One slot per allowed job thread, sized ThJobNumb. A slot's index also names that
		/// thread's trace file, and its runningJobObject lets StopJobManager reach a running
		/// backup.
		/// </summary>
		private ThreadJob[] tableauJob;                                                 // array of thread for all jobs

		// Win32 functions
		private static System.IntPtr OpenEvent( uint dwDesiredAccess, bool bInheritHandle, string lpName ) { return Kernel32.OpenEvent( dwDesiredAccess, bInheritHandle, lpName ); }
		private static System.IntPtr CreateEvent( uint dwDesiredAccess, bool bManualReset, bool bInitialState, string lpName ) { return Kernel32.CreateEvent( dwDesiredAccess, bManualReset, bInitialState, lpName ); }
		private static bool SetEvent( System.IntPtr hEvent ) { return Kernel32.SetEvent( hEvent ); }
		private static bool CloseHandle( IntPtr hHandle ) { return Kernel32.CloseHandle( hHandle ); }

		// Required designer variable.
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Created only in OnStart outside immediate-job mode. OnStop calls Uninitialize on it when
		/// it is set.
		/// </summary>
		private PSTStationInterCommunication pstComm = null;

		// Threads references
		System.Threading.Thread thJobManager = null;
		/// <summary>
		/// These thread references are kept so OnStop can join them with bounded timeouts. Any that
		/// stay null, as GetJobsToRun and JobManager do in immediate-job mode, are skipped.
		/// </summary>
		System.Threading.Thread thGetJobsToRun = null;
		System.Threading.Thread thRefreshSchedJobs = null;

		/// <summary>
		/// InitializeComponent only sets the service name and the shutdown flag; no thread starts
		/// before OnStart.
		/// </summary>
		public PSTStationService() { InitializeComponent(); }

		// say if process is running
		public static bool IsProcessRunning() { return IsProcessRunning( string.Empty ); }

		// say if process is running
		public static bool IsProcessRunning( string szProcessNameWithoutExtension ) {
            // An empty name means this process's own name: the app domain's friendly name cut at
            // its last dot, so "Station.exe" gives "Station". Process.ProcessName has no
            // extension, and both sides are lowered before comparing, so the match ignores case.
            var szProcessName = szProcessNameWithoutExtension;
            if ( szProcessNameWithoutExtension.Length == 0 )
                szProcessName = AppDomain.CurrentDomain.FriendlyName.Substring( 0, AppDomain.CurrentDomain.FriendlyName.LastIndexOf( "." ) );
            var processes = Process.GetProcesses();
            foreach ( Process prc in processes )
                try {
                    if ( prc.ProcessName.ToLower().Equals( szProcessName.ToLower() ) )
                        return true;
                }
                catch ( InvalidOperationException ) { }     // exited since the list was taken: not counted

            return false;
        }

		// returns the number of service process running
		private static int ProcessCount() {
		    // Counts processes with this process's own name, including this one. OnStart uses it
		    // in immediate-job mode, where a count of 3 means two other copies are running besides
		    // this one.
		    int count = 0;
		    string szProcessName = AppDomain.CurrentDomain.FriendlyName.Substring(0, AppDomain.CurrentDomain.FriendlyName.LastIndexOf("."));
		    Process[] prcs = Process.GetProcesses();
		    if (prcs == null)
		        return 0;
		    foreach (Process prc in prcs)
		        try {
		            if (prc.ProcessName.ToLower().Equals(szProcessName.ToLower()))
		                count++;
		        }
		        catch (InvalidOperationException) { }   // exited since the list was taken: not counted
		    return count;
		}

		/// The main entry point for the process
        /*
        * Arguments : 
        *	no arg	    : start as service
        *	"-debug"	: start as debug mode
        *	"-job ID"	: start as IMMEDIATELY JOB, ID is job ID
        */
		static void Main( string[] args ) {
            // With no arguments the process runs under the service control manager. With any
            // argument, OnStart is called directly on this thread and Main returns after it. The
            // worker threads OnStart started are foreground threads, so they keep the process
            // alive until they end.
            if (args.Length == 0) {
                PSTStationConfiguration.StartType = StartTypes.service;
                var ServicesToRun = new ServiceBase[] { new PSTStationService() };
                ServiceBase.Run( ServicesToRun );
            }
            else {
                // Any first argument other than the two tested below keeps the normal start type,
                // and the remaining arguments are not read.
                PSTStationConfiguration.StartType = StartTypes.normal;
                if (args[0].Equals("-debug")) {
                    PSTStationConfiguration.StartType = StartTypes.debug;
                }
                if (args[0].Equals("-job")) {
                    PSTStationConfiguration.StartType = StartTypes.immediateJob;
                    // "-job" must be followed by exactly one ID. With no ID or with extra
                    // arguments the process ends without starting anything.
                    if (args.Length != 2)
                        return;
                    // The parsed value is thrown away here. OnStart parses args[1] again and
                    // returns if that fails, so a bad ID also starts nothing.
                    try { int.Parse(args[1]); }
                    catch (Exception) { }
                }
                var service = new PSTStationService();
                service.OnStart(args);
            }
		}

		/// Required method for Designer support - do not modify the contents of this method with the code editor.
		private void InitializeComponent() {
            this.CanShutdown = true;
            this.ServiceName = "BackupMyFolder";
		}

		/// Clean up any resources being used.
		protected override void Dispose( bool disposing ) {
            if ( disposing && ( components != null ) )
                components.Dispose();
            base.Dispose( disposing );
		}

		/// Set things in motion so your service can do its work.
		protected override void OnStart(string[] args) {
            // The steps run in a fixed order. The configuration comes first because trace and
            // database paths come from it. Traces, the database and the inter-process setup
            // follow, and the threads start last, since each thread builds its own trace from
            // _config and _advancedConf.
            _assembly = System.Reflection.Assembly.GetExecutingAssembly();
            if (PSTStationConfiguration.StartType == StartTypes.immediateJob)
            {
                try
                {
                    // In immediate-job mode, a count of 3 or more, this process included, ends the
                    // start. Any failure while listing processes ends it too.
                    if (ProcessCount() > 2)
                    {
                        // there are more than one instance of BackupMyFolder nodemo
                        // exit program
                        return;
                    }
                }
                catch
                {
                    return;
                }
                try
                {
                    // args[1] exists here because Main has already returned when "-job" was not
                    // followed by exactly one argument.
                    _immediateJobID = int.Parse(args[1]);
                }
                catch
                {
                    return;
                }
            }
            try
            {
                // Init the configuration
                if ((_config = PSTStationConfiguration.LoadConfig(null)) == null)
                {
                    // A null configuration can only be reported through a fixed error file on C:,
                    // because traces need the configuration. A failure to write that file is
                    // ignored and the start ends.
                    try
                    {
                        FileStream fs1 = new FileStream("C:\\PSTStationServiceError.txt", FileMode.Create);
                        StreamWriter sw1 = new StreamWriter(fs1);
                        sw1.WriteLine("Error in LoadConfig");
                        sw1.Close();
                    }
                    catch (Exception) { }
                    return;
                }
            }
            catch (Exception e)
            {
                // Only the fact that LoadConfig threw is written, not the exception text.
                // FileMode.Create overwrites any earlier content of the file.
                FileStream fs1 = new FileStream("C:\\PSTStationServiceError.txt", FileMode.Create);
                StreamWriter sw1 = new StreamWriter(fs1);
                sw1.WriteLine("Exception in LoadConfig");
                sw1.Close();
                return;
            }

            // The advanced settings file is looked up next to the executable rather than in the
            // current directory.
            _advancedConf = AdvConf.readAdvSettings(null, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\backupmyfolderservice.ini");

            // Launch main traces
            if (PSTStationConfiguration.StartType != StartTypes.immediateJob)
            {
                // Traces must be ready before anything below, because the later steps of OnStart
                // and OnStop all write to AOMTraceMain.
                AOMTraceMain = FensaVik.InitTraces(_config.pststationserviceTracePath, "PSTStationService", _config.ServiceTraceLevel, _config.pststationserviceTraceAppend, _advancedConf.activateTimeStats, _config.pststationserviceTracePath + "timeEval.txt");
            }
            else
            {
                // Immediate-job runs trace to a file whose name is built from the same path, so
                // they do not write into the service's main trace file.
                AOMTraceMain = FensaVik.InitTraces(_config.pststationserviceTracePath + "ImmediateJob.txt", "PSTStationService-ImmediateJob", _config.ServiceTraceLevel, _config.pststationserviceTraceAppend, _advancedConf.activateTimeStats, _config.pststationserviceTracePath + "timeEval.txt");
            }
            AOMTraceMain.TRACE_ENTER("PSTStationService");
            AOMTraceMain.TRACE("================================================================");
            AOMTraceMain.TRACE_ENTER();

            // Display configuration
            PSTStationConfiguration.dumpConfiguration(AOMTraceMain);
            AOMTraceMain.TRACE("Launch type : " + PSTStationConfiguration.StartType);
            if (PSTStationConfiguration.StartType == StartTypes.immediateJob)
                AOMTraceMain.TRACE("immediateJob startType, launch Job " + _immediateJobID.ToString());

            // Check DB 
            DBMgr pstDataBase = new DBMgr(AOMTraceMain, PSTStationConfiguration.currentConfig.dbPath);
            // Creating the database, setting up the inter-process channel and resetting leftover
            // running jobs and logs happen only in the full modes. An immediate-job run skips them
            // and uses the database as it finds it.
            if (PSTStationConfiguration.StartType != StartTypes.immediateJob)
            {
                if (pstDataBase.CreateDB(AOMTraceMain) == false)
                {
                    AOMTraceMain.TRACE("Database not created");
                    AOMTraceMain.TRACE_EXIT();
                    return;
                }
                // Initialization of the inter thread/process communication system
                // It allows NoDemo to request the service (get configuration / jobs infos)
                this.pstComm = new PSTStationInterCommunication();
                // Initialize receives the main trace. OnStop later calls Uninitialize on this same
                // object.
                if (this.pstComm != null)
                    this.pstComm.Initialize(AOMTraceMain);

                // halt "running" jobs in database
                if (Job.HaltRunningJobs(AOMTraceMain) == false)
                    AOMTraceMain.TRACE("No jobs badly initialised");
                else
                    RefreshIHM(AOMTraceMain);

                // halt "running" logs in database
                if (Log.HaltRunningLogs(AOMTraceMain) == false)
                    AOMTraceMain.TRACE("No logs badly initialised");
                else
                    RefreshIHM(AOMTraceMain);
            }

            // Starting RefreshSchedJobs thread
            System.Threading.ThreadStart tsRefreshSchedJobs = RefreshSchedJobs;
            // RefreshSchedJobs runs in every mode. It creates tabMutex and the named events,
            // including exitEventHandle, which OnStop sets.
            this.thRefreshSchedJobs = new System.Threading.Thread(tsRefreshSchedJobs);
            this.thRefreshSchedJobs.Start();

            if (PSTStationConfiguration.StartType != StartTypes.immediateJob)
            {
                // Starting GetJobsToRun thread
                System.Threading.ThreadStart tsGetJobsToRun = GetJobsToRun;
                // GetJobsToRun and JobManager run only in the full modes. They communicate through
                // the pile, pileMutex and newJobToDoEvent.
                this.thGetJobsToRun = new System.Threading.Thread(tsGetJobsToRun);
                this.thGetJobsToRun.Start();

                // Starting JobManager thread
                System.Threading.ThreadStart tsJobManager = JobManager;
                this.thJobManager = new System.Threading.Thread(tsJobManager);
                this.thJobManager.Start();
            }
            else
            {
                // Starting immediateJob thread that manage immediate job thread
                System.Threading.ThreadStart tsImmediateJob = ImmediateJob;
                // In immediate-job mode ImmediateJob replaces both threads: it seeds the pile with
                // the one job and runs the JobManager body on its own thread.
                this.immediateJob = new System.Threading.Thread(tsImmediateJob);
                this.immediateJob.Start();
            }

            AOMTraceMain.TRACE_EXIT();
            AOMTraceMain.TRACE("================================================================");
		}

		/// Stop this service.
		protected override void OnStop() {
            // The service control manager calls this in service mode. In the other modes
            // RefreshSchedJobs or ImmediateJob call it directly. In debug and normal starts it is
            // reached only after RefreshSchedJobs has left its loop, so the exit event is not set
            // again.
            AOMTraceMain.TRACE("================================================================");
            AOMTraceMain.TRACE_ENTER();

            // Signal to the worker thread to exit.
            if (PSTStationConfiguration.StartType == StartTypes.service || PSTStationConfiguration.StartType == StartTypes.immediateJob)
                this.exitEventHandle.Set();

            // Wait for worker thread to exit.
            if (this.thJobManager != null)
                this.thJobManager.Join(30000);
            // The join timeouts limit the wait to about 50 s in total: 30 + 10 + 10. A thread
            // still running after its timeout is left as it is, and the database reset below runs
            // anyway.
            if (this.thGetJobsToRun != null)
                this.thGetJobsToRun.Join(10000);
            if (this.thRefreshSchedJobs != null)
                this.thRefreshSchedJobs.Join(10000);
            // halt "running" jobs in database
            if (Job.HaltRunningJobs(AOMTraceMain) == false)
                AOMTraceMain.TRACE("No jobs badly initialised");
            // halt "running" logs in database
            if (Log.HaltRunningLogs(AOMTraceMain) == false)
                AOMTraceMain.TRACE("No logs badly initialised");
            // Shutting down communication threads
            if (this.pstComm != null)
                this.pstComm.Uninitialize();
            // Traces are closed last, after the database reset and the channel shutdown have
            // written their lines.
            AOMTraceMain.TRACE_EXIT();
            AOMTraceMain.TRACE("================================================================");
            AOMTraceMain.TRACE_EXIT("PSTStationService");
            AOMTraceMain.CloseTraces();
		}

		/// <summary>
		/// Handles custom control codes from the service control manager, which Windows limits to
		/// 128 through 255. Codes 128 to 131 are handled below; any other code only writes the
		/// enter and exit trace lines.
		/// </summary>
		protected override void OnCustomCommand(int command) {
            AOMTraceMain.TRACE("================================================================");
            AOMTraceMain.TRACE_ENTER();
            switch (command) {
                // RunJob
                case 128:
                    // AOMTraceJobs is created by JobManager and may still be null here.
                    // SetCustomEvent skips its trace line in that case.
                    SetCustomEvent( AOMTraceJobs, PSTStationService.RunJobEvent );
                    AOMTraceMain.TRACE("RunJobEvent--->OK!");
                    break;
                // StopJob
                case 129:
                    SetCustomEvent( AOMTraceJobs, PSTStationService.StopJobEvent );
                    AOMTraceMain.TRACE("StopJobEvent--->OK!");
                    break;
                //ExitService
                case 130: 
                    // Code 130 ends the worker threads through the exit chain. In service mode
                    // nothing on that path calls OnStop.
                    SetCustomEvent( AOMTraceJobs, PSTStationService.ExitEvent );
                    AOMTraceMain.TRACE("ExitEvent--->OK!");
                    break;
                // RunJobOnCurrentOutlook
                case 131:
                    // Sends a request to NoDemo to exec this service on the current or last apparition of outlook.exe.
                    PSTStationInterCommunication pstComm = new PSTStationInterCommunication();
                    // A new channel object handles this request on its own thread and traces to
                    // the events trace, so the control handler returns without waiting for the
                    // request to finish.
                    pstComm.InitializeAOMTrace(PSTStationService.AOMTraceRefreshSchedJobs);
                    System.Threading.Thread thRunJobOnCurrentOutlook = new System.Threading.Thread(pstComm.InterCommRemotingValidated);
                    thRunJobOnCurrentOutlook.Start();
                    break;
            }
            AOMTraceMain.TRACE_EXIT();
            AOMTraceMain.TRACE("================================================================");
		}

        #region Main program
        /*********************************************          ********************************************************************/
        /***************************** Jobs and resources initialization  *********************************************************/

        // This thread manage all jobs to do
        private void RefreshSchedJobs() {
            // This thread's traces are separate from the main trace and get an ImmediateJob suffix
            // in immediate-job mode. AOMTraceRefreshSchedJobs is static, and RefreshJobsArray and
            // OnCustomCommand also use it.
            if (PSTStationConfiguration.StartType != StartTypes.immediateJob)
                AOMTraceRefreshSchedJobs = FensaVik.InitTraces(_config.pststationserviceEventsTracePath,
                                            "PSTStationServiceEvents",
                                            _config.ServiceEventsTraceLevel, _config.pststationserviceJobsTraceAppend,
                                            _advancedConf.activateTimeStats,
                                            _config.pststationserviceEventsTracePath + "timeEval.txt");
            else
                AOMTraceRefreshSchedJobs = FensaVik.InitTraces(_config.pststationserviceEventsTracePath + "ImmediateJob.txt",
                                            "PSTStationServiceEvents-ImmediateJob",
                                            _config.ServiceEventsTraceLevel, _config.pststationserviceJobsTraceAppend,
                                            _advancedConf.activateTimeStats,
                                            _config.pststationserviceEventsTracePath + "timeEval.txt");
            FensaVik AOMTrace = PSTStationService.AOMTraceRefreshSchedJobs;
            AOMTrace.TRACE_ENTER();
            IntPtr hEvent = IntPtr.Zero;
            WaitHandle[] waitHandles = null;

            // In immediate-job mode both names are switched before the events are created. This
            // process therefore creates events under names different from the service's and waits
            // only on these two.
            if (PSTStationConfiguration.StartType == StartTypes.immediateJob) {
                // For refresh event from BackupMyFolder
                RefreshEvent = "BACKUPMYFOLDERREFRESHEVENT";
                AOMTrace.TRACE("Create refresh event");
                hEvent = CreateEvent(0, false, false, RefreshEvent);
                if (hEvent == IntPtr.Zero) {
                    AOMTrace.TRACE_ERROR("CreateEvent failed on " + RefreshEvent + " event.");
                    AOMTrace.TRACE_EXIT_ERROR("Exiting program as we cannot launch any JobManager.");
                    return;
                }
                // The managed event is only a wrapper. Its native handle is replaced by the named
                // one, so WaitAny waits on the event that other processes signal by name.
                refreshEventHandle = new AutoResetEvent(false);
                refreshEventHandle.Handle = hEvent;
                hEvent = IntPtr.Zero;
                // For Exiting on immediately job
                ExitEvent = "BACKUPMYFOLDEREXITEVENT";
                AOMTrace.TRACE("Create exit event");
                hEvent = CreateEvent(0, false, false, ExitEvent);
                if (hEvent == IntPtr.Zero) {
                    // If the exit event cannot be created, it is opened by name instead. The
                    // refresh, run, stop and DB-refresh events have no such fallback, and a
                    // failure on any of them ends this thread.
                    hEvent = OpenEvent(0, false, ExitEvent);
                    if (hEvent == IntPtr.Zero) {
                        AOMTrace.TRACE_ERROR("CreateEvent failed on " + ExitEvent + " event.");
                        AOMTrace.TRACE_EXIT_ERROR("Exiting program as we cannot exit later...");
                        return;
                    }
                }
                exitEventHandle = new AutoResetEvent(false);
                exitEventHandle.Handle = hEvent;
                // The index order fixes how WaitAny's result is read below: 0 is refresh and 1 is
                // exit.
                waitHandles = new WaitHandle[2];
                waitHandles[0] = refreshEventHandle;
                waitHandles[1] = exitEventHandle;
            }
            else {
                // Create exit signal handle
                AOMTrace.TRACE("Create exit event");
                hEvent = CreateEvent(0, false, false, ExitEvent);
                if (hEvent == IntPtr.Zero) {
                    hEvent = OpenEvent(0, false, ExitEvent);
                    if (hEvent == IntPtr.Zero) {
                        AOMTrace.TRACE_ERROR("CreateEvent failed on " + ExitEvent + " event.");
                        AOMTrace.TRACE_EXIT_ERROR("Exiting program as we cannot exit later...");
                        return;
                    }
                }
                exitEventHandle = new AutoResetEvent(false);
                exitEventHandle.Handle = hEvent;
                hEvent = IntPtr.Zero;
                // Create start signal handle
                AOMTrace.TRACE("Create run job event");
                hEvent = CreateEvent(0, false, false, RunJobEvent);
                if (hEvent == IntPtr.Zero) {
                    AOMTrace.TRACE_ERROR("CreateEvent failed on " + RunJobEvent + " event.");
                    AOMTrace.TRACE_EXIT_ERROR("Exiting program as we cannot launch any JobManager.");
                    return;
                }
                startEventHandle = new AutoResetEvent(false);
                startEventHandle.Handle = hEvent;
                hEvent = IntPtr.Zero;
                // Create stop signal handle
                AOMTrace.TRACE("Create stop job event");
                hEvent = CreateEvent(0, false, false, StopJobEvent);
                if (hEvent == IntPtr.Zero) {
                    AOMTrace.TRACE_ERROR("CreateEvent failed on " + StopJobEvent + " event.");
                    AOMTrace.TRACE_EXIT_ERROR("Exiting program as we cannot launch any StopManager.");
                    return;
                }
                stopEventHandle = new AutoResetEvent(false);
                stopEventHandle.Handle = hEvent;
                hEvent = IntPtr.Zero;


                // Create imediatlyDbRefreshEvent signal handle
                AOMTrace.TRACE("Create imediatlyDbRefreshEventHandle job event");
                hEvent = CreateEvent(0, false, false, ImmediatelyDBRefreshEvent);
                if (hEvent == IntPtr.Zero) {
                    AOMTrace.TRACE_ERROR("CreateEvent failed on " + ImmediatelyDBRefreshEvent + " event.");
                    AOMTrace.TRACE_EXIT_ERROR("Exiting program as we cannot launch any imediatlyDbRefreshEventHandle.");
                    return;
                }
                immediatelyDbRefreshEventHandle = new AutoResetEvent(false);
                immediatelyDbRefreshEventHandle.Handle = hEvent;
                hEvent = IntPtr.Zero;

                // Create refresh signal handle
                // where other application can communicate with the service.
                AOMTrace.TRACE("Create refresh event");
                hEvent = CreateEvent(0, false, false, RefreshEvent);
                if (hEvent == IntPtr.Zero) {
                    AOMTrace.TRACE_ERROR("CreateEvent failed on " + RefreshEvent + " event.");
                    AOMTrace.TRACE_EXIT_ERROR("Exiting program as we cannot launch any JobManager.");
                    return;
                }
                refreshEventHandle = new AutoResetEvent(false);
                refreshEventHandle.Handle = hEvent;
                // wait handles include the five above
                waitHandles = new WaitHandle[5];
                // The indexes set here are the ones the loop tests: 0 refresh, 1 exit, 2 stop job,
                // 3 DB refresh after an immediate job, 4 run job. In immediate-job mode only 0 and
                // 1 exist.
                waitHandles[0] = refreshEventHandle;
                waitHandles[1] = exitEventHandle;
                waitHandles[2] = stopEventHandle;
                waitHandles[3] = immediatelyDbRefreshEventHandle;
                waitHandles[4] = startEventHandle;

            }

            // mutex creation (tabmutex allows access to job tab informations)
            this.tabMutex = new System.Threading.Mutex();
            // tabMutex exists only from this point on. RefreshJobsArray and RefreshJobsPile wait
            // on it, and it is closed when this thread leaves its loop.
            AOMTrace.TRACE("tabMutex created");

            // At the begin, refresh IHM
            RefreshJobsArray(true);
            // The first load queues any Immediately jobs found in the database and stores next run
            // dates for the others. A failure while refreshing IHM is only traced.
            try {
                RefreshIHM(AOMTrace);
            }
            catch (System.Exception e) {
                AOMTrace.TRACE_ERROR(e.Message);
            }
            // pollJobEvent stays null until GetJobsToRun creates it. When it exists, setting it
            // makes that thread scan for due jobs at once rather than wait for the first minute
            // tick.
            if (this.pollJobEvent != null)
                this.pollJobEvent.Set();

            while (true) {
                // wait for any event
                AOMTrace.TRACE("Waiting for an event");
                // WaitAny returns the index of a signalled handle, the lowest one if several are
                // set, so with several signals at once the refresh at index 0 is handled first.
                int n = WaitHandle.WaitAny(waitHandles);
                // A run-job request reloads the array with immediate jobs queued. If one is found,
                // newImmediateJobEvent is set.
                if (n == 4) {
                    // start a new job
                    AOMTrace.TRACE("Start Job event received");
                    RefreshJobsArray(true);
                    try {
                        RefreshIHM(AOMTrace);
                    }
                    catch (System.Exception e) {
                        AOMTrace.TRACE_ERROR(e.Message);
                    }
                }
                else if (n == 1) {
                    // exit event
                    AOMTrace.TRACE("Exit event received");
                    // The exit is passed to GetJobsToRun, which in turn sets exitJobManager to
                    // stop JobManager.
                    if (this.exitGetJobsToRunEvent != null)
                        this.exitGetJobsToRunEvent.Set();
                    break;
                }
                else if (n == 2) {
                    // stop job event
                    AOMTrace.TRACE("Stop Job event received");
                    // Stop requests are handled on this thread. StopJobManager does nothing unless
                    // a job is marked as haltable and running.
                    StopJobManager(AOMTrace);
                }
                else if (n == 3) {
                    AOMTrace.TRACE("imediatlyDbRefreshEventHandle received");
                    // false keeps the Immediately job that just finished from being queued again,
                    // while the next run dates of the scheduled jobs are still refreshed.
                    RefreshJobsArray(false);
                    try {
                        RefreshIHM(AOMTrace);
                    }
                    catch (System.Exception e) {
                        AOMTrace.TRACE_ERROR(e.Message);
                    }
                }
                else if (n == 0) {
                    // Refresh event from other program (NoDemo)
                    AOMTrace.TRACE("refreshEventHandle received");
                    // A refresh from another program is only forwarded to IHM; the job array is
                    // not reloaded.
                    RefreshIHM(AOMTrace);
                }
                else
                    AOMTrace.TRACE_ERROR("Error on waiting for " + RunJobEvent + " event.");
            }
            // The exit has already been passed to GetJobsToRun, which leaves its loop on that
            // signal.
            this.tabMutex.Close();
            AOMTrace.TRACE("tabMutex closed");

            // Windows handles closing
            waitHandles[0].Close();
            CloseHandle(waitHandles[0].Handle);
            waitHandles[1].Close();
            CloseHandle(waitHandles[1].Handle);
            // Handles 2 to 4 exist only outside immediate-job mode, where the array has five
            // entries.
            if (PSTStationConfiguration.StartType != StartTypes.immediateJob) {
                waitHandles[2].Close();
                CloseHandle(waitHandles[2].Handle);
                waitHandles[3].Close();
                CloseHandle(waitHandles[3].Handle);
                waitHandles[4].Close();
                CloseHandle(waitHandles[4].Handle);
            }

            // Stop the service if debug or immediate job
            if (PSTStationConfiguration.StartType != StartTypes.immediateJob) {
                // In service mode the control manager calls OnStop itself. In debug and normal
                // starts it is called here, and in immediate-job mode ImmediateJob calls it.
                AOMTrace.TRACE("Going to stop");
                if (PSTStationConfiguration.StartType != StartTypes.service) {
                    AOMTrace.TRACE("Launch OnStop");
                    OnStop();
                }
            }
            AOMTrace.TRACE_EXIT();
        }

        // Refresh the tableauJob.
        private void RefreshJobsArray(bool queueImmediateJobs) {
            // tabMutex is held for the whole reload, so RefreshJobsPile never scans a half-built
            // array. The array is replaced, not merged, so entries that RefreshJobsPile set to
            // null are present again whenever the database still lists those jobs.
            FensaVik AOMTrace = PSTStationService.AOMTraceRefreshSchedJobs;
            AOMTrace.TRACE_ENTER();
            AOMTrace.TRACE("Waiting for tabMutex release");
            this.tabMutex.WaitOne();
            AOMTrace.TRACE("tabMutex released");

            // Loading jobs configuration from database
            this.jobs = Job.GetAllJobsFromDB(AOMTrace);

            // For each job
            bool immediatelyCase = false;
            
            // Null entries and jobs without a schedule are skipped.
            for (int i = 0; i < this.jobs.Length; i++) {
                Job job = this.jobs[i];
                if (job != null) {
                    // For every schedule type other than Immediately, the date from
                    // Schedule.GetNextDate is stored as the next run. RefreshJobsPile later
                    // compares that date with the current minute.
                    if (job.Schedule != null) {
                        // A job is immediate ?
                        if (job.Schedule.Type == ScheduleType.Immediately)
                        {
                            // An Immediately job whose status is NonScheduled is only traced and
                            // is never queued.
                            if (job.Status == JobStatus.NonScheduled)
                            {
                                AOMTrace.TRACE("Immediately job detected BUT job is deactivated");
                            }
                            else
                            {
                                AOMTrace.TRACE("Immediately job detected");
                                // queueImmediateJobs is false on the refresh raised after an immediate job
                                // ends, so the finished job is not queued again.
                                if (queueImmediateJobs)
                                {
                                    immediatelyCase = true;
                                    RefreshIHM(AOMTrace);
                                }
                                else
                                    AOMTrace.TRACE("But on an \"immediately job\" refresh DB call");
                            }
                        }
                        else
                            // We set the next run date with the schedule configured
                            job.SetJobNextRun(job.Schedule.GetNextDate(AOMTrace), AOMTrace);
                    }
                }
            }
            this.tabMutex.ReleaseMutex();
            AOMTrace.TRACE("tabMutex released");
            AOMTrace.TRACE("release of tabMutex ");
            if (immediatelyCase == true) {
                AOMTrace.TRACE("We have an immediately job to do : wake up refresh job stack");
                // newImmediateJobEvent is set outside tabMutex, because RefreshJobsPile on the
                // other thread needs tabMutex too. GetJobsToRun makes it, and does not run for -job.
                if (this.newImmediateJobEvent != null)
                    this.newImmediateJobEvent.Set();
            }
            AOMTrace.TRACE_EXIT();
        }

        // Get the jobs to do function
        private void GetJobsToRun() {
            // Owns pollJobTimer and the four events it waits on. RefreshJobsPile does the
            // scanning; this loop only turns a true result into a newJobToDoEvent signal for
            // JobManager.
            AOMTraceGetJobsToRun = FensaVik.InitTraces(_config.pststationserviceStackTracePath,
                                        "PSTStationServiceStack",
                                        _config.ServiceStackTraceLevel, _config.pststationserviceStackTraceAppend,
                                        _advancedConf.activateTimeStats,
                                        _config.pststationserviceStackTracePath + "timeEval.txt");
            FensaVik AOMTrace = PSTStationService.AOMTraceGetJobsToRun;
            AOMTrace.TRACE_ENTER();

            // get date now and add one minute and set seconds to 0
            System.DateTime dtNow = System.DateTime.Now;
            AOMTrace.TRACE("Date is " + dtNow.Month.ToString() + "/" + dtNow.Day.ToString() + "/" + dtNow.Year.ToString() + " " + dtNow.Hour.ToString() + ":" + dtNow.Minute.ToString() + ":" + dtNow.Second.ToString());
            // Example: at 10:15:42.300, one minute later is 10:16:42.300, which is cut to
            // 10:16:00, so tsNextDate is 17.7 s.
            System.DateTime datePlus1Min = dtNow.AddMinutes(1);
            System.DateTime toCheckNextDate = new System.DateTime(datePlus1Min.Year, datePlus1Min.Month, datePlus1Min.Day, datePlus1Min.Hour, datePlus1Min.Minute, 0);
            AOMTrace.TRACE("Next date will be " + toCheckNextDate.Month.ToString() + "/" + toCheckNextDate.Day.ToString() + "/" + toCheckNextDate.Year.ToString() + " " + toCheckNextDate.Hour.ToString() + ":" + toCheckNextDate.Minute.ToString() + ":" + toCheckNextDate.Second.ToString());

            // difference between the 2 dates in seconds
            System.TimeSpan tsNextDate = toCheckNextDate - dtNow;
            AOMTrace.TRACE("Time to wait : " + tsNextDate.TotalSeconds.ToString());

            // creates the timer with a timeout of X seconds
            System.Threading.TimerCallback tcbPollJobFunction = PollJobTimerFunc;
            // The due time is the whole seconds plus one: (int)17.7 + 1 = 18 s. The first tick
            // therefore lands just after the minute boundary, at 10:16:00.3, and RefreshJobsPile's
            // truncated minute equals the minute the tick was aimed at. At exactly 10:15:00.000
            // the wait is 61 s.
            this.pollJobTimer = new System.Threading.Timer(tcbPollJobFunction, null, ((int)tsNextDate.TotalSeconds + 1) * 1000, this._pollJobInterval);

			// create events
            // Create the 4 handles thread waiting
            WaitHandle[] _waitHandles = new WaitHandle[4];
            // These events are created only here. Until then, Set calls from other threads are
            // skipped by their null checks.
            this.pollJobEvent = new System.Threading.AutoResetEvent( false );
			this.newImmediateJobEvent = new System.Threading.AutoResetEvent( false );
			this.exitGetJobsToRunEvent = new System.Threading.AutoResetEvent( false );
			this.stopJobsEvent = new System.Threading.AutoResetEvent( false );
            // first handle is the polling handle
            _waitHandles[0] = this.pollJobEvent;
			// second is the immediately handle
			_waitHandles[1] = this.newImmediateJobEvent;
			// third is the one who tell us to exit
            _waitHandles[2] = this.exitGetJobsToRunEvent;
			// fourth is the one who tell us to stop all running jobs
			_waitHandles[3] = this.stopJobsEvent;

			// pileMutex, which allows access to the job stack, is made with the service: JobManager takes it too

            while (true) {
                // wait for the next date...
                AOMTrace.TRACE("Waiting for an event");
                // Index 0 is the minute tick or the first wake-up from RefreshSchedJobs, and index
                // 1 is a newly found immediate job. Both run the same scan.
                int n = WaitHandle.WaitAny(_waitHandles);
				if (n == 0) {
					AOMTrace.TRACE("Look for jobs to do");
					if( RefreshJobsPile() ) {
						// JobManager may not have created newJobToDoEvent yet. JobManager creates
						// one only while the field is null, so both threads end up with the object
						// made here.
						if( newJobToDoEvent == null )
							newJobToDoEvent = new System.Threading.AutoResetEvent( false );
						AOMTrace.TRACE( "Set newJobToDoEvent" );
						newJobToDoEvent.Set();
					}
					else
						AOMTrace.TRACE("No new job to look out");
				}
				else if( 1 == n ) {
					AOMTrace.TRACE("A job is to run imediatly !");
					if( RefreshJobsPile() ) {
						if( newJobToDoEvent == null )
							newJobToDoEvent = new System.Threading.AutoResetEvent( false );
						AOMTrace.TRACE("Set newJobToDoEvent");
						newJobToDoEvent.Set();
					}
					else
						AOMTrace.TRACE("No new job to look out");
                }
				else if( 2 == n ) {
					AOMTrace.TRACE("Received the exit event");
					// On exit a stop of any haltable running job is attempted first, then
					// JobManager is told to end.
					StopJobManager(AOMTrace);
                    this.exitJobManager.Set();
					break;
				}
				else if( 3 == n ) {
					AOMTrace.TRACE("Received the stop job event");
					// A stop without exit keeps this loop running.
					StopJobManager(AOMTrace);
				}
			}

			// Event handles closing
			this.pollJobEvent.Close();
			this.newImmediateJobEvent.Close();
			this.exitGetJobsToRunEvent.Close();
			this.stopJobsEvent.Close();

            // stop the timer
            AOMTrace.TRACE("Stop the polling timer!");
			this.pollJobTimer.Dispose();
			AOMTrace.TRACE_EXIT();
		}

        /// <summary>
        /// Scans the job array against the current minute and pushes clones of due jobs onto the
        /// pile. It holds tabMutex and pileMutex together through WaitAll, so neither the array nor
        /// the pile changes during the scan. It returns true when at least one job was newly
        /// queued. Both mutexes are released on every return after the wait. This includes the
        /// early returns when an OUTLOOK process blocks a job, which also end the scan of the
        /// remaining jobs until the next tick.
        /// </summary>
        private bool RefreshJobsPile() {
			FensaVik AOMTrace = PSTStationService.AOMTraceGetJobsToRun;
			AOMTrace.TRACE_ENTER();
			bool newJobOut = false;
			WaitHandle[] _waitHandles = new WaitHandle[2];
			_waitHandles[0] = this.tabMutex;
			_waitHandles[1] = this.pileMutex;
			AOMTrace.TRACE("Waiting for tabMutex or pileMutex release");
			if( WaitHandle.WaitAll( _waitHandles ) ) {
				AOMTrace.TRACE("tabMutex or pileMutex released");
				// for each job in the array
				for( int i = 0; i < this.jobs.Length; i++ ) {
					Job job = this.jobs[i];
					if (job != null ) {
						AOMTrace.TRACE("Job ID " + job.JobID);
						if( job.Status == JobStatus.Scheduled || job.Result != JobResult.Running) {
							AOMTrace.TRACE("Is scheduled");
							System.DateTime dtNow = System.DateTime.Now;
							// Seconds and milliseconds are dropped, so a job due at 10:16:00
							// matches any tick from 10:16:00.000 to 10:16:59.999.
							System.DateTime toCheckDate = new System.DateTime(dtNow.Year, dtNow.Month, dtNow.Day, dtNow.Hour, dtNow.Minute, 0, 0);
							AOMTrace.TRACE("Nextdate : " + job.Schedule.GetNextDate( AOMTrace).ToString());
							AOMTrace.TRACE("Now      : " + toCheckDate.ToString());
							bool canRunJob = false;
							System.DateTime nextRunDate;
							// The job runs only when its next date equals the current minute
							// exactly. A later date waits for a later tick.
							if ((nextRunDate = job.Schedule.GetNextDate(AOMTrace)) == toCheckDate) {
								// run the job
								AOMTrace.TRACE("To do now");
								canRunJob = true;
							}
							else if (nextRunDate < toCheckDate){
							    // the next run date is sooner than the actual date
								// we get the next date from actual one
								AOMTrace.TRACE("The next date is passed, have to get the next date from now !");
							    AOMTrace.TRACE("Next date : " + nextRunDate);
							    AOMTrace.TRACE("Next date : " + toCheckDate);
							    // A next date already in the past, for example 10:10 seen at
							    // 10:16, is reset to MinValue and GetNextDate is asked again. The
							    // job runs only if the new answer is exactly the current minute;
							    // earlier missed dates do not run on their own.
							    job.Schedule.NextDate= System.DateTime.MinValue;
								if ((nextRunDate = job.Schedule.GetNextDate(AOMTrace)) == toCheckDate) {
									// run the job
									AOMTrace.TRACE("To do now");
									canRunJob = true;
								} else
									AOMTrace.TRACE("Job is not to be done now");
							} else
								AOMTrace.TRACE("Job is not to be done now");

							if( canRunJob ) {
								bool outlookProcessRunning = false;
								AOMTrace.TRACE("Searching for Outlook process");
								// The process counts as running only when exactly one process
								// named OUTLOOK is found and it has not exited. With none or with
								// several, the flag stays false.
								Process[] processes = Process.GetProcessesByName("OUTLOOK");
								if (processes.Length == 1){
									if (!processes[0].HasExited) {
										AOMTrace.TRACE("OUTLOOK.exe is running.");
										outlookProcessRunning = true;
									}
									else
										AOMTrace.TRACE("Outlook is running but has exited. Continue");
								}
								else
									AOMTrace.TRACE("Outlook is not running. Continue");
						
								// Jobs with RunWithoutOutlook set are skipped while that process
								// runs. The entry is set to null, so the job is not looked at
								// again until RefreshJobsArray reloads the array.
								if (job.RunWithoutOutlook){
									if (outlookProcessRunning){
										jobs[i] = null;
										tabMutex.ReleaseMutex();
										AOMTrace.TRACE("release of tabMutex ");
										pileMutex.ReleaseMutex();
										AOMTrace.TRACE("release of pileMutex ");
										AOMTrace.TRACE_EXIT("Outlook running and RunWithoutOutlook = " + job.RunWithoutOutlook);
										return false;
									}
									else
										AOMTrace.TRACE("Outlook not running, continue");
								}
								else {
									// When RunWithoutOutlook is false and the process is running,
									// the job ID is handed to another program through the
									// inter-process channel, and the entry is dropped from the
									// array in the same way.
									if (outlookProcessRunning){
										// should relaunch the job through NoDemo
										// inform the job is halted
										this.RefreshBMF_OutlookIsRunning(AOMTrace, job.JobID);
										jobs[i] = null;
										tabMutex.ReleaseMutex();
										AOMTrace.TRACE("release of tabMutex ");
										pileMutex.ReleaseMutex();
										AOMTrace.TRACE("release of pileMutex ");
										AOMTrace.TRACE_EXIT("Outlook running : do nothing");
										return false;
									}
									else
										AOMTrace.TRACE("Outlook not running, continue");
								}

								Job queuedJob;
								// Job.search looks for the same job already in the pile. A queued
								// Immediately job is left as it is, and so is a queued scheduled
								// job at the head.
								if ((queuedJob = Job.search(pile, job)) != null) {
									// if the job is already in the stack we must change date if the job is not immediate
									AOMTrace.TRACE("Is already in the stack");
									if (queuedJob.Schedule.Type != ScheduleType.Immediately) {
										// A queued scheduled job that is not at the head is
										// removed and logged as KO with a comment that it will not
										// start. A fresh clone of the array entry is then pushed,
										// and the scan reports a new job.
										if (queuedJob != pile) {
											AOMTrace.TRACE("Is not the head of the stack");
											Job.removeID(pile, queuedJob.JobID);
											Log log = Log.CreateLogFromJob(AOMTrace, queuedJob);
											job.SetJobResultKO(AOMTrace);
											log.SetJobResultKO();
											log.SetStartRunDate(job.jobStartTime);
											log.Comment = "Job will not be started.";
											log.UpdateCommentToDB();
											log.SetStopRunDate(System.DateTime.Now);
											// we replace the last job with the new one which has a scheduled date planned
											AOMTrace.TRACE("Last schedule has been replaced by the next by date");
											pile = Job.push(AOMTrace, pile, (Job) job.Clone(AOMTrace));
											newJobOut = true;
											AOMTrace.TRACE("Is now queued into the stack");
										} else
											AOMTrace.TRACE("Is the head of the stack");
									}
								}
								else {
									AOMTrace.TRACE("Has not been found in the stack");
									// if the job is not in the stack we push it in
									pile = Job.push(AOMTrace, pile, (Job)job.Clone(AOMTrace));
									// Immediately jobs are set to null after queueing, so the next
									// tick cannot queue them again before the array is reloaded.
									if (this.jobs[i].Schedule.Type == ScheduleType.Immediately) {
										// job is immediate it can now be forgotten
										AOMTrace.TRACE("It is an immediately job : it is now in the stack and can be abandonned");
										this.jobs[i] = null;
									}
									newJobOut = true;
									AOMTrace.TRACE("Is now queued into the stack");
									job.Schedule.GetNextDate(AOMTrace);
								}

							}
						}
						else
							AOMTrace.TRACE("\tIs NOT scheduled");
					}
				}
				tabMutex.ReleaseMutex();
				AOMTrace.TRACE("release of tabMutex ");
				pileMutex.ReleaseMutex();
				AOMTrace.TRACE("release of pileMutex ");
				AOMTrace.TRACE_EXIT();
				return newJobOut;
			}
			AOMTrace.TRACE("Something wrong occured while waiting for full access to both stack and array");
			AOMTrace.TRACE_EXIT_ERROR();
			return false;
		}

		/// <summary>
		/// Runs on a thread-pool thread once a minute. It only signals GetJobsToRun; no scanning
		/// happens on the timer thread.
		/// </summary>
		private void PollJobTimerFunc(object state) {
			if( this.pollJobEvent != null ) {
				FensaVik AOMTrace = PSTStationService.AOMTraceGetJobsToRun;
				AOMTrace.TRACE("Time to look for jobs to do");
	            this.pollJobEvent.Set();
			}
		}

		/// <summary>
		/// timer for call the function who must know about the complete job terminated
		/// </summary>
		/// <param name="state"></param>
		private void pollJobTermThreadTimerFunc(object state) {
			// Fires once, 60 s after a JobManager pass that left jobs in the pile without a free
			// slot. It wakes JobManager for another pass only while the pile is still non-empty.
			if( this.pollJobTermThreadEvent != null ) {
				FensaVik AOMTrace = PSTStationService.AOMTraceJobs;
				AOMTrace.TRACE("Time to look for jobs in thread create by JobManager is finish");

				if (pile!=null)
					this.pollJobTermThreadEvent.Set();
			}
		}

		/// <summary>
		/// Thread entry in the full modes: creates the jobs trace, then runs the shared body.
		/// ImmediateJob calls that body directly with the main trace instead.
		/// </summary>
		private void JobManager() {
            if (PSTStationConfiguration.StartType != StartTypes.immediateJob)
                AOMTraceJobs = FensaVik.InitTraces(_config.pststationserviceJobsTracePath,
                                            "PSTStationServiceJobs",
                                            _config.ServiceJobsTraceLevel, _config.pststationserviceStackTraceAppend);
            else
                AOMTraceJobs = FensaVik.InitTraces(_config.pststationserviceJobsTracePath + "-Immediately.txt",
                                            "PSTStationServiceJobs-Immediately",
                                            _config.ServiceJobsTraceLevel, _config.pststationserviceStackTraceAppend);
            JobManager(AOMTraceJobs);
        }
			/// <summary>
			/// Moves jobs from the pile into tableauJob and starts one ThreadTraitJob thread per
			/// placed job. Each pass walks the whole pile once. A job that gets a slot is removed
			/// and started; one that does not stays for a later pass. Passes are woken by a new
			/// job, by a job thread ending, by the retry timer, by a stop request or by exit. In
			/// immediate-job mode there is no wait, and the do-while runs a single pass that joins
			/// each job thread before placing the next.
			/// </summary>
			private void JobManager(FensaVik AOMTrace) {
			AOMTrace.TRACE_ENTER();

			// jobtable for thread
            tableauJob = new ThreadJob[PSTStationConfiguration.currentConfig.ThJobNumb];
			// _ListTraiteJob starts empty each time this body runs; no reservation is carried over
			// from an earlier run.
			_ListTraiteJob = new Hashtable();
			int indexOfFreeTabElement = 0;
			
			// Wait for wake up event from getjobtorun thread
			if( newJobToDoEvent == null )
				newJobToDoEvent = new System.Threading.AutoResetEvent( false );
			// GetJobsToRun's exit path sets exitJobManager and each job thread sets
			// pollJobTermThreadEvent, and both of these events are created only here.
			exitJobManager = new System.Threading.AutoResetEvent( false );
			pollJobTermThreadEvent = new System.Threading.AutoResetEvent( false );
			stopJobManager = new System.Threading.AutoResetEvent( false );
            // The index order gives the meaning of n: 0 new job, 1 exit, 2 job ended or retry
            // timer, 3 stop.
            WaitHandle[] _waitHandles = new WaitHandle[] { this.newJobToDoEvent, this.exitJobManager, this.pollJobTermThreadEvent, this.stopJobManager };

			// mutex creation jobsTab --> tabMutex ; ThreadJob --> tabJobsThread
			tabJobsThread = new System.Threading.Mutex();
			tabAddJobThread = new System.Threading.Mutex();
			pstTabAddRemove = new System.Threading.Mutex();
			do {
				AOMTrace.TRACE("Waiting for a new job");
				// n stays 0 in immediate-job mode, so the pass below runs as if a new job had
				// arrived.
				int n = 0;
				if (PSTStationConfiguration.StartType != StartTypes.immediateJob)
					n = WaitHandle.WaitAny(_waitHandles);
				AOMTrace.TRACE("--------- WAKE UP ! ----------");
				if (n == 0)
					AOMTrace.TRACE("Handle is wake up by newJobToDoEvent");
				if (n == 2)
					AOMTrace.TRACE("Handle is wake up by pollJobTermThreadEvent");
				if (n == 1)
					AOMTrace.TRACE("Handle is wake up by exitJobManager");
				if (n == 3)
					AOMTrace.TRACE("Handle is wake up by stopJobsManager");
				if (n == 0 || n == 2)
					AOMTrace.TRACE("Look for jobs to do");

				// Before the walk, Immediately jobs at the head of the pile that already hold a
				// slot are dropped.
				pileMutex.WaitOne();
					removeDuplicatesJobs(AOMTrace, ref pile);
				pileMutex.ReleaseMutex();

				Job currentPile = pile;
				while (currentPile != null) {
					AOMTrace.TRACE("Current job : " + currentPile.JobID);

					tabAddJobThread.WaitOne();
					indexOfFreeTabElement = getFreeTab(AOMTrace, currentPile);
					tabAddJobThread.ReleaseMutex();

					// we have a free row
					if (indexOfFreeTabElement != -1) {
						AOMTrace.TRACE("free row found at index: " + indexOfFreeTabElement);
						// The name is taken before the walk moves on, because currentPile changes
						// when the job is removed below.
						string ThreadName = "Job_" + currentPile.JobID;
						AOMTrace.TRACE("jobid:" + this.tableauJob[indexOfFreeTabElement].job.JobID);
						
						pileMutex.WaitOne();
						// The walk continues with the job returned here. After this point the
						// placed job is reached only through its slot.
						currentPile = Job.RemoveJobAndGetNext(AOMTrace, ref pile, currentPile);
						pileMutex.ReleaseMutex();

						if(currentPile != null)
							AOMTrace.TRACE("Thread Start:" + currentPile.Name);

						System.Threading.ThreadStart tsThreadTraitJob = ThreadTraitJob;
						System.Threading.Thread thJob = new System.Threading.Thread(tsThreadTraitJob);
						thJob.Name = ThreadName;
						thJob.Start();
						if (PSTStationConfiguration.StartType == StartTypes.immediateJob) {
							AOMTrace.TRACE("Job launched");
							// Joining here makes immediate-job runs one at a time, so ImmediateJob
							// calls OnStop only after the job thread has finished.
							thJob.Join();
							AOMTrace.TRACE("Job has ended");
						}
					}
					else {
						AOMTrace.TRACE("no free row found ");
						if (AOMTrace.CurrentTracelvl >= TRACELVL.POLL)
							Job.DumpPile(AOMTrace, pile);

						// A job with no free slot, or over its action's limit, stays in the pile
						// and the walk moves to the next job.
						currentPile = Job.GetNext(AOMTrace, currentPile);
					}
				}
				if (pile == null)
					AOMTrace.TRACE("No job to work on");
				else {
					AOMTrace.TRACE("Launch the polling timer");
					System.Threading.TimerCallback tcbPollJobTermThreadFunction = pollJobTermThreadTimerFunc;
					// A period of 0 makes the timer fire once, 60 s from now. A job thread that
					// ends sooner wakes JobManager earlier through pollJobTermThreadEvent.
					this.pollJobTermThreadTimer = new System.Threading.Timer(tcbPollJobTermThreadFunction, null, 60000, 0);
				}

				AOMTrace.TRACE("OK done");
				// if exit event we exit
				if (n == 1) {
					AOMTrace.TRACE("Exit event received");
					break;
				}
				// After a stop request JobManager sets exitJobManager itself, so the next wait
				// returns 1 and the loop ends. If newJobToDoEvent is also set, that pass runs
				// first, because WaitAny returns the lowest signalled index.
				if (n == 3) {
					AOMTrace.TRACE("Received the stop job event");
					StopJobManager(AOMTrace);
                    this.exitJobManager.Set();
                }

			} while (PSTStationConfiguration.StartType != StartTypes.immediateJob);
            AOMTrace.TRACE_EXIT();

		}

		/*
		 * gets a free room in the job(thread) tab
		 */
		public int getFreeTab( FensaVik traces, Job job ) {
			traces.TRACE_ENTER();
			int freeThread = -1; //  -1 = nospace in tableau for this job
			int sameAction = 0; // init same action = 0
            int maxThread = PSTStationConfiguration.currentConfig.ThJobNumb;
			traces.TRACE("Nb max thread : " + maxThread);
			traces.TRACE("Job's action is:" + job.Action);

			for (int i = 0; i < maxThread; i++) {
				// Only the first empty slot is remembered, and an empty slot is never counted
				// toward the same action.
				if (this.tableauJob[i].job == null && freeThread == -1)
					freeThread = i;
				// not signe 0 or and not immediatly
				// Choice maximum thread
				else if (this.tableauJob[i].job != null && this.tableauJob[i].job.Action == job.Action)
					sameAction++;
			}

			// sameAction counts only other occupied slots, so the limit is how many slots of one
			// action may run at once.
			if (sameAction < job.TabnJobmax[(int)job.Action] && freeThread != -1) {
					this.tableauJob[freeThread].job = job;
					this.tableauJob[freeThread].Todo = true;
				traces.TRACE("Job's name    : " + job.Name);
					traces.TRACE("Job's Action    : " + job.Action);
					traces.TRACE("Job's index in the JobThreadArray    : " + freeThread);
			} else {
				traces.TRACE("The JobThreadArray is full or there are more 2 :" + job.Action);
				freeThread = -1;
			}
			traces.TRACE_EXIT();
			return freeThread;
		}

		/// <summary>
		/// Moves the pile head past Immediately jobs that already occupy a slot, so a queued
		/// duplicate does not start beside its running copy. It makes one pass over the slots: each
		/// time the current head's ID matches slot i, the head moves to Next and the scan goes on
		/// from slot i + 1. The Immediately test is made once, on the head as it was at the start.
		/// Skipped jobs are not logged. Called with pileMutex held.
		/// </summary>
		public void removeDuplicatesJobs(FensaVik traces,ref Job CurrPile) {
            int maxThread = PSTStationConfiguration.currentConfig.ThJobNumb;
			if (CurrPile != null && CurrPile.Schedule.Type == ScheduleType.Immediately) {
				for (int i = 0; i < maxThread; i++) {
					if (this.tableauJob[i].job != null && this.tableauJob[i].job.JobID == CurrPile.JobID) {
						CurrPile=CurrPile.Next;
						if (CurrPile == null)
							return;
					}
				}
			}
		}


		/*
		 * get the first job to do
		 */
		public int getJobToDoTab() {
			int index = 0;
            int maxThread = PSTStationConfiguration.currentConfig.ThJobNumb;
			for (int i = 0; i < maxThread; i++) {
				if (this.tableauJob[i].job != null && this.tableauJob[i].Todo == true) {
					this.tableauJob[i].Todo = false;
					index = i;
					break;
				}	
				else 	
					index = -1;
			}
			return index;
		}
		


		/// <summary>
		/// Runs one job from tableauJob from start to finish. It checks the job's sources, logs
		/// each PST file, reserves and treats the first accessible one, and records OK, KO or
		/// Halted on the job and its log. It then sets the next run date, frees its slot and wakes
		/// JobManager. Result changes on the job go through SetJobResultOK and SetJobResultKO,
		/// which act only on Immediately or ScheduleDeleted jobs; other jobs get
		/// SetJobResultScheduled at the end instead.
		/// </summary>
		private void ThreadTraitJob() {
			this.tabJobsThread.WaitOne();
			// The slot is claimed under tabJobsThread. The index stays this thread's for the rest
			// of the run and is released only at the end, under tabAddJobThread.
			int index = getJobToDoTab();
			Job _job = tableauJob[index].job;
			tabJobsThread.ReleaseMutex();
			// New Thread path for Jobtracefile (text file)
			string newpath = (PSTStationConfiguration.currentConfig.pststationserviceJobsThreadTracePath + "[" + index) + "].txt";
			// initilisation of traces
			FensaVik AOMTrace = FensaVik.InitTraces(newpath, "Job", _config.ServiceJobsThreadTraceLevel, _config.pststationserviceJobsThreadTraceAppend,
						_advancedConf.activateTimeStats, 
						newpath + "timeEval.txt");
			// The trace file path is the configured jobs-thread path plus the slot index, for
			// example "[2].txt" for slot 2, so two slots running at the same time never write to
			// the same file.
			AOMTrace.TRACE("================================================================");
			AOMTrace.TRACE_ENTER();

			bool jobCanRun = false;
			bool jobInOutlookFilesRun = false;
			bool haveJobRunningAction = false;
            // Init time wait if an Pst file is already in use for the sleep before resend a job .
            int TIMEWAIT = 5;

			AOMTrace.TRACE("Look for jobs to do");
			try {
				// critSectionResult starts true and is cleared by failures on a file or on the
				// job. It is what chooses between the OK and KO results after the file loop.
				bool critSectionResult = true;
				// get the job from tableauJob
				// tableauJob is filled on getFreeTab
				Log log = null;

				// is there a job to do ?
				if (_job == null)
					AOMTrace.TRACE(WeltaLio.TRACELVL.POLL, "No job to do");
				else {
					_job.SetTraces(AOMTrace);

					AOMTrace.TRACE("=================================================================");
					AOMTrace.TRACE("|                          BEGIN OF JOB                         |");
					AOMTrace.TRACE("=================================================================");

					// Logs created below take their start date from this time. It is reset to
					// MinValue when the thread ends.
					_job.jobStartTime = System.DateTime.Now;
					// we set this job's last run to the current one
					_job.SetJobLastRun(_job.jobStartTime);
					// From here on, StopJobManager may act on a halt request.
					_canHalt = true;

					// the job is scheduled : set running


					if (_job.IsScheduled()) {
						AOMTrace.TRACE("job is scheduled");

						// A job with no sources gets a KO log whose start and stop dates enclose
						// this attempt. The running mark and its finally block below are skipped.
						if (_job.LoadJobSourcesFromDB() == false) {
							AOMTrace.TRACE("No sources to work on");
							log = Log.CreateLogFromJob(AOMTrace, _job);
							_job.SetJobResultKO(AOMTrace);
							log.SetJobResultKO();
							log.SetStartRunDate(_job.jobStartTime);
							log.Comment = "Job has no file, folder or profile to work on.";
							log.UpdateCommentToDB();
							log.SetStopRunDate(System.DateTime.Now);
						}
						else {
							try {
							// The returned flag gates the finally block further down: only a job
							// that was marked running gets a stop date and an IHM refresh there.
							haveJobRunningAction = _job.SetJobResultRunning(AOMTrace);
							// check il job can run
							if (_job.Status != JobStatus.Scheduled) {
								AOMTrace.TRACE("Job is not at \"scheduled\" state. stop the job");
								throw new JobNotScheduledException();
							}
							_runningJob = _job;
							log = Log.CreateLogFromJob(AOMTrace, _job);
							_currentLog = log;

							// load all sources from log (backup)
							log.LoadLogPSTSourceConfiguredFromDB(AOMTrace);

							if (log == null)
							{
								return;
							}
							log.SetJobRunning();
							log.SetStartRunDate(_job.jobStartTime);

							RefreshIHM(AOMTrace);

							// begin treatment
							PSTList pstList = _job.GetPSTList();
							// An empty PST list counts as a success with its own comment, and no
							// file is treated.
							if (pstList != null && pstList.NumberPST == 0) {
							    AOMTrace.TRACE("No PST to work on");
							    log.Comment = "There were no PST to work on";
							    log.UpdateCommentToDB();
							    SetJobResultOK(_job, AOMTrace);
							    log.SetJobResultOK();
							}
							else
							{
							    // all file are accessible update logpsttreated with size and verify files really exist
							    for (int i = 0; i < pstList.NumberPST; i++)
							    {
							        // Each listed file gets a LogPSTTreated entry before any work
							        // starts, with the file size, or 0 when FileInfo fails. Files
							        // skipped later still appear in the log.
							        AOMTrace.TRACE("File : " + pstList.GetPathAt(i));
							        long lSize = 0;
							        try
							        {
							            FileInfo fileInfo = new FileInfo(pstList.GetPathAt(i));
							            lSize = fileInfo.Length;
							        }
							        catch (Exception e)
							        {
							            AOMTrace.TRACE_ERROR("No size available : " + e.Message);
							        }
							        AOMTrace.TRACE("Size : " + lSize);
							        AOMTrace.TRACE("Action : " + _job.Action);
							        LogPSTTreated logpsttreated = new LogPSTTreated(AOMTrace, log.LogID, pstList.GetPathAt(i), _job.Action, JobResult.NonScheduled,
							                                    "", System.DateTime.MinValue, System.DateTime.MinValue, lSize, "", 0 );
							        try
							        {
							            // PSTFileAccessible throws when the file is missing. The
							            // entry is then recorded as Halted with equal start and
							            // stop times, the file is flagged inaccessible, and the
							            // job as a whole ends KO.
							            this.PSTFileAccessible(AOMTrace, pstList.GetPathAt(i), logpsttreated);
							            AOMTrace.TRACE("File accessible");
							            pstList.GetPST(i).Accessible = true;
							            if (log.AddLogPSTTreated(logpsttreated))
							                logpsttreated.AddLogPSTTreatedToDB();
							        }
							            catch (PSTDoesNotExistException PSTDNEe)
							            {
							                AOMTrace.TRACE("File NOT accessible, and won't be treated !!");
							                AOMTrace.TRACE_ERROR("PSTDoesNotExistException : " + PSTDNEe.Message + " : " + PSTDNEe.StackTrace);
							                logpsttreated.Result = JobResult.Halted;
							                logpsttreated.StartRun = System.DateTime.Now;
							                logpsttreated.StopRun = System.DateTime.Now;
							                if (log.AddLogPSTTreated(logpsttreated))
							                    logpsttreated.AddLogPSTTreatedToDB();
							                critSectionResult = false;
							                logpsttreated.Comment = PSTStationResources.GetString(AOMTrace, "log.pstfiledoesnotexist");
							                pstList.GetPST(i).Accessible = false;
							            }
							            catch (PSTNotAccessibleException PSTNAe)
							            {
							                AOMTrace.TRACE("File NOT accessible, and won't be treated !!");
							                AOMTrace.TRACE_ERROR("PSTNotAccessibleException : " + PSTNAe.Message + " : " + PSTNAe.StackTrace);
							                logpsttreated.Result = JobResult.Halted;
							                logpsttreated.StartRun = System.DateTime.Now;
							                logpsttreated.StopRun = System.DateTime.Now;
							                if (log.AddLogPSTTreated(logpsttreated))
							                    logpsttreated.AddLogPSTTreatedToDB();
							                critSectionResult = false;
							                logpsttreated.Comment = PSTStationResources.GetString(AOMTrace, "log.pstfilenotaccessible");
							                pstList.GetPST(i).Accessible = false;
							            }
							    }

							    AOMTrace.TRACE("************PSTLIST************");
							    // For Export and Import, one live OUTLOOK process sets every file
							    // entry to Halted. The job then ends KO through
							    // OutlookIsRunningException, which is caught further down.
							    if (_job.Action == JobAction.Export || _job.Action == JobAction.Import)
							    {
							        // the job is EXPORT or IMPORT on file : must check pst is not in use to avoid corruption
							        AOMTrace.TRACE("Searching for Outlook process");
							        Process[] processes = Process.GetProcessesByName("OUTLOOK");
							        if (processes.Length == 1)
							        {
							            if (!processes[0].HasExited)
							            {
							                AOMTrace.TRACE("OUTLOOK.exe is running.");
							                // cannot run import, the PST may not be import complete
							                for (int i = 0; i < pstList.NumberPST; i++)
							                {
							                    LogPSTTreated logpsttreated = log.GetLogPSTTreated(i);
							                    logpsttreated.SetPSTResultHalted();
							                    logpsttreated.Comment = PSTStationResources.GetString(AOMTrace, "log.outlookisrunning");
							                }
							                throw new OutlookIsRunningException();
							            }
							            else
							                AOMTrace.TRACE("Outlook is running but has exited. Continue");
							        }
							        else
							            AOMTrace.TRACE("Outlook is not running. Continue");
							    }

							    // check PSTFiles does not run elsewhere
							    jobInOutlookFilesRun = false;

							    // for every psts
							    for (int j = 0; j < pstList.NumberPST; j++)
							    {
							        // Entries with an empty path are passed over. Of the rest,
							        // only the first accessible file is treated, because the loop
							        // breaks after it.
							        if (pstList.GetPST(j).Path != "")
							        {
							            if (pstList.GetPST(j).Accessible)
							            {
							                AOMTrace.TRACE("File accessible : perform action on it");
							                LogPSTTreated logpsttreated = log.GetLogPSTTreated(j);
							                // The file name is reserved in _ListTraiteJob under
							                // pstTabAddRemove. If another job thread holds the
							                // same name, this job stops treating files; its result
							                // then depends on the failures recorded so far, and it
							                // sleeps before ending.
							                this.pstTabAddRemove.WaitOne();
							                bool pstAdded = AddTraitementPst(AOMTrace, logpsttreated.PSTName);
							                pstTabAddRemove.ReleaseMutex();
							                if (pstAdded == false)
							                {		 
							                    AOMTrace.TRACE("PST file already in use by an other job");
							                    jobInOutlookFilesRun = true;
							                    break;
							                }else
                                                AOMTrace.TRACE("PST file is free to be used by another job");

							                #region try
							                try
							                {
							                    switch (_job.Action)
							                    {
							                        // Backup is the only action treated here. Any other
							                        // action only traces an error and leaves
							                        // critSectionResult as it is.
							                        case JobAction.Backup:
							                            // sleep a little for outlook to break all handles onn the pst file
							                            // cannot know when all files are closed even the given pst
							                            System.Threading.Thread.Sleep(1000);

							                            AOMTrace.TRACE("*********************************");
							                            AOMTrace.TRACE("*                               *");
							                            AOMTrace.TRACE("*        BEGIN OF BACKUP        *");
							                            AOMTrace.TRACE("*                               *");
							                            AOMTrace.TRACE("*********************************");

                                                        AOMTrace.TRACE("RefreshEvent: " + this.RefreshEvent);

							                            // Backup job
							                            // backup management object
							                            PSTBackup pstbm = new PSTBackup(AOMTrace, PSTStationConfiguration.Corporate, false, this.RefreshEvent);
							                            // Storing the backup object in the slot is what lets
							                            // StopJobManager find it by job ID and call
							                            // StopRunningJob on it.
							                            tableauJob[index].runningJobObject = pstbm;
							                            log.GetLogPSTTreatedFromLog();
							                            pstList.GetPSTSizeSum();
							                            // A false return from Backup marks the job KO
							                            // without any exception. The whole PST list is
							                            // passed in, not only the reserved file.
							                            if (!pstbm.Backup(pstList.GetAllPSTPath(), log.GetLogPSTTreatedFromLog(), _job.BackupOverwrite, _job.ConstructPath, _job.WorkingDir))
							                                critSectionResult = false;
							                            break;
							                        default:
							                            AOMTrace.TRACE("ERROR !");
							                            break;
							                    }
							                }
							                catch (PSTStationBackup.PSTDoesNotExistException PSTDNEe)
							                {
							                    AOMTrace.TRACE_ERROR("PSTDoesNotExistException : " + PSTDNEe.Message + " : " + PSTDNEe.StackTrace);
							                    logpsttreated.SetPSTResultKO();
							                    critSectionResult = false;
							                    logpsttreated.Comment = PSTStationResources.GetString(AOMTrace, "log.pstfiledoesnotexist");
							                }
							                catch (PSTStationBackup.PSTNotAccessibleException PSTNAe)
							                {
							                    AOMTrace.TRACE_ERROR("PSTNotAccessibleException : " + PSTNAe.Message + " : " + PSTNAe.StackTrace);
							                    logpsttreated.SetPSTResultKO();
							                    critSectionResult = false;
							                    logpsttreated.Comment = PSTStationResources.GetString(AOMTrace, "log.pstfilenotaccessible");
							                }
							                catch (CreateProfileException CPe)
							                {
							                    AOMTrace.TRACE_ERROR("CreateProfileException : " + CPe.Message + " : " + CPe.StackTrace);
							                    logpsttreated.SetPSTResultKO();
							                    critSectionResult = false;
							                    logpsttreated.Comment = PSTStationResources.GetString(AOMTrace, "log.createprofilefailed");
							                }
							                catch (CanNotCreateBackupDirectoryException Be)
							                {
							                    AOMTrace.TRACE_ERROR("CanNotCreateBackupDirectoryException : " + Be.Message + " : " + Be.StackTrace);
							                    logpsttreated.SetPSTResultKO();
							                    critSectionResult = false;
							                    logpsttreated.Comment = PSTStationResources.GetString(AOMTrace, "log.cannotcreatedirectory") + Be.Message;
							                }
							                catch (CanNotCopyFolderException CNCFe)
							                {
							                    AOMTrace.TRACE_ERROR("CanNotCopyFolderException : " + CNCFe.Message + " : " + CNCFe.StackTrace);
							                    logpsttreated.SetPSTResultKO();
							                    critSectionResult = false;
							                    logpsttreated.Comment = PSTStationResources.GetString(AOMTrace, "log.cannotcopyfolder") + CNCFe.Message;
							                }
							                catch (CanNotDeleteBackupFileException DeleteBackupexc)
							                {
							                    AOMTrace.TRACE_ERROR("CanNotDeleteBackupFileException");
							                    logpsttreated.SetPSTResultKO();
							                    critSectionResult = false;
							                    logpsttreated.Comment = PSTStationResources.GetString(AOMTrace, "log.cannotdeletebackuppst") + DeleteBackupexc.Message;
							                }
							                catch (CanNotCopyOriginalFileException CopyBackupexc)
							                {
							                    AOMTrace.TRACE_ERROR("CanNotCopyOriginalFileException");
							                    logpsttreated.SetPSTResultKO();
							                    critSectionResult = false;
							                    logpsttreated.Comment = PSTStationResources.GetString(AOMTrace, "log.cannotcopyoriginalpst") + CopyBackupexc.Message;
							                }
							                catch (MigrateFileAlreadyExistsException Me)
							                {
							                    AOMTrace.TRACE_ERROR("MigrateFileAlreadyExistsException");
							                    logpsttreated.SetPSTResultKO();
							                    critSectionResult = false;
							                    logpsttreated.Comment = PSTStationResources.GetString(AOMTrace,"log.migratefilealreadyexists") + Me.Message;
							                }
							                catch (SourcePSTAlreadyInUNICODEFormatException)
							                {
							                    // An already converted source counts as a success
							                    // for this file.
							                    AOMTrace.TRACE_ERROR("SourcePSTAlreadyInUNICODEFormatException");
							                    logpsttreated.SetPSTResultOK();
							                    critSectionResult = true;
							                    // this is not an ERROR
							                    logpsttreated.Comment = PSTStationResources.GetString(AOMTrace, "log.sourcealreadyinunicodeformat");
							                }
							                catch (ErrorRenamingNewPersonalFolderNameException)
							                {
							                    AOMTrace.TRACE_ERROR("ErrorRenamingNewPersonalFolderNameException");
							                    logpsttreated.SetPSTResultKO();
							                    critSectionResult = false;
							                    logpsttreated.Comment = PSTStationResources.GetString(AOMTrace, "log.errorrenamingpstname");
							                }
							                catch (NotEnoughFreeSpaceException nefe)
							                {
							                    AOMTrace.TRACE_ERROR("NotEnoughFreeSpaceException");
							                    logpsttreated.SetPSTResultKO();
							                    critSectionResult = false;
							                    logpsttreated.Comment = PSTStationResources.GetString(AOMTrace, "log.notenoughfreespace") + nefe.Message;
							                }
							                catch (CannotAddPSTFileException cape)
							                {
							                    AOMTrace.TRACE_ERROR("CannotAddPSTFileException");
							                    logpsttreated.SetPSTResultKO();
							                    critSectionResult = false;
							                    logpsttreated.Comment = PSTStationResources.GetString(AOMTrace, "log.cannotaddpstfile") + cape.Message;
							                }
							                catch(DemoLimitExceededException dlee)
							                {
							                    // Reaching the demo limit counts as a success for
							                    // Migrate and Backup, and jobCanRun makes the final
							                    // Backup comment name the limit. For any other
							                    // action the file and the job are KO.
							                    AOMTrace.TRACE("DemoLimitExceededException");
							                    if (_job.Action == JobAction.Migrate)
							                    {
							                        jobCanRun = true;
							                        logpsttreated.SetPSTResultOK();
							                        logpsttreated.Comment = PSTStationResources.GetString(AOMTrace, "log.migratedemolimitexceeded");
							                    }
							                    else if (_job.Action == JobAction.Backup)
							                    {
							                        jobCanRun = true;
							                        logpsttreated.SetPSTResultOK();
							                        logpsttreated.Comment = PSTStationResources.GetString(AOMTrace, "log.backupdemolimitexceeded");
							                    }
							                    else
							                    {
							                        jobCanRun = false;
							                        logpsttreated.SetPSTResultKO();
							                        critSectionResult = false;
							                    }
							                }
							                catch (Exception e)
							                {
							                    // Any other exception frees the file name
							                    // reservation before it is rethrown. The outer
							                    // handler then records the job as KO with the
							                    // internal-error comment.
							                    this.pstTabAddRemove.WaitOne();
							                    if(this.RemoveTraitementPst(AOMTrace, logpsttreated.PSTName))
							                        AOMTrace.TRACE("The file in the TabTraitementPst is Removed");
							                    else
							                        AOMTrace.TRACE("The file in the TabTraitementPst is not Removed");
							                    this.pstTabAddRemove.ReleaseMutex();

							                    AOMTrace.TRACE_ERROR(e.Message);
							                    throw (e);
							                }
							                finally
							                {
							                    // no matter what happens we must set the good date
							                    logpsttreated.SetStopRunDate(System.DateTime.Now);

							                    AOMTrace.TRACE("*********************************");
							                    AOMTrace.TRACE("*                               *");
							                    AOMTrace.TRACE("*      END OF PST TREATMENT     *");
							                    AOMTrace.TRACE("*                               *");
							                    AOMTrace.TRACE("*********************************");

							                    // refresh nodemo interface
							                    RefreshIHM(AOMTrace);
							                }
							                //remove psts from our lists, from the last one so that a removal shifts no entry still to remove
							                for (int i = pstList.NumberPST - 1; i >= 0; i--)
							                {
							                    // Each step also releases the reserved name.
							                    // Hashtable.Remove leaves the table unchanged when
							                    // the name is already gone, so repeated releases
							                    // still report true.
							                    if (pstList.RemovePST(pstList.GetPST(i)))
							                        AOMTrace.TRACE("The file in the list of Pst is Removed");
							                    else
							                        AOMTrace.TRACE("The file is not Removed");

							                    this.pstTabAddRemove.WaitOne();
							                    if (this.RemoveTraitementPst(AOMTrace, logpsttreated.PSTName))
							                        AOMTrace.TRACE("The file in the TabTraitementPst is Removed");
							                    else
							                        AOMTrace.TRACE("The file in the TabTraitementPst is not Removed");
                                                this.pstTabAddRemove.ReleaseMutex();
							                }
							                #endregion
							                // Leaves the file loop after the first file has been
							                // treated.
							                break;
							            }else
                                        {
                                            AOMTrace.TRACE("File inaccessible : no work to do on it because curent value on List off PST is null.");
                                        }
							        }
							    }
							    // job output control	
							    if (critSectionResult)
							    {
							        // Only Backup gets a job-level comment. With jobCanRun set, it
							        // names the demo limit instead of the all-backed-up text.
							        switch (_job.Action)
							        {
							            case JobAction.Backup:
							                if(jobCanRun)
							                    log.Comment = PSTStationResources.GetString(AOMTrace, "log.backupdemolimitexceeded");
							                else
							                    log.Comment = PSTStationResources.GetString(AOMTrace, "log.allPSTBackuped");
							                break;
							        }
							        // update comment
							        log.UpdateCommentToDB();

							        // SetJobResultOK changes the job only for Immediately or
							        // ScheduleDeleted schedules, while the log is marked OK in
							        // every case.
							        SetJobResultOK(_job, AOMTrace);
							        log.SetJobResultOK();
							    }
							    else
							    {
							        switch (_job.Action)
							        {
							            case JobAction.Backup:
							                log.Comment = PSTStationResources.GetString(AOMTrace, "log.allPSTBackupedKO");
							                break;
							        }
							        // update comment
							        log.UpdateCommentToDB();
							        SetJobResultKO(_job, AOMTrace);
							        log.SetJobResultKO();
							    }

							    // This branch runs when the PST name was held by another job.
							    // TIMEWAIT is a local that starts at 5, and this block runs at
							    // most once per call, so the sleep is 5 s.
							    if( jobInOutlookFilesRun == true ) {
                                    AOMTrace.TRACE("job not runned on pst file");
									if (TIMEWAIT < 300) {
										System.Threading.Thread.Sleep(TIMEWAIT * 1000);
										AOMTrace.TRACE("Thread Sleep : " + TIMEWAIT + "s");
										TIMEWAIT *= 2;
									} else {
										AOMTrace.TRACE("Thread does not Sleep");
									}
								}

							}
							} // try
							catch (OutlookIsRunningException OIRe) {
								// With a live OUTLOOK process the job and log end KO, and every
								// PST entry of this log still marked running is set to Halted.
								AOMTrace.TRACE_ERROR("OutlookIsRunningException : " + OIRe.Message + " : " + OIRe.StackTrace);
								SetJobResultKO(_job, AOMTrace);
								log.SetJobResultKO();
								critSectionResult = false;
								log.Comment = PSTStationResources.GetString(AOMTrace, "log.outlookisrunning");
								LogPSTTreated.SetRunningPSTToHalted(AOMTrace, log.LogID);
							}
							catch (HaltJobException HJe) {
								// A HaltJobException from either namespace ends the job as Halted
								// rather than KO, with the job-halted comment.
								AOMTrace.TRACE("Halt job asked : " + HJe.Message);
								_job.SetJobResultHalted(AOMTrace);
								log.SetJobResultHalted();
								critSectionResult = false;
								log.Comment = PSTStationResources.GetString(AOMTrace, "log.jobhalted");
								LogPSTTreated.SetRunningPSTToHalted(AOMTrace, log.LogID);
							}
							catch (PSTStationBackup.HaltJobException HJbe) {
								AOMTrace.TRACE("Halt job asked : " + HJbe.Message);
								_job.SetJobResultHalted(AOMTrace);
								log.SetJobResultHalted();
								critSectionResult = false;
								log.Comment = PSTStationResources.GetString(AOMTrace, "log.jobhalted");
								LogPSTTreated.SetRunningPSTToHalted(AOMTrace, log.LogID);
							}
							catch (JobNotScheduledException) {
								// This exception is thrown before the log is created, so only the
								// job is marked Halted.
								AOMTrace.TRACE_ERROR("Job is not scheduled");
								_job.SetJobResultHalted(AOMTrace);
								critSectionResult = false;
							}
							catch (System.Exception e) {
								AOMTrace.TRACE_ERROR("Unhandled exception : " + e.Message + " : " + e.StackTrace);
								SetJobResultKO(_job, AOMTrace);
								log.SetJobResultKO();
								critSectionResult = false;
								log.Comment = PSTStationResources.GetString(AOMTrace, "log.internalerror");
								LogPSTTreated.SetRunningPSTToHalted(AOMTrace, log.LogID);
							}
							finally {
								// This is gated by the flag from SetJobResultRunning, so a job
								// that was never marked running gets no stop date or refresh here.
								if( haveJobRunningAction == true )
								{
									log.SetStopRunDate(System.DateTime.Now);
									
									RefreshIHM(AOMTrace);
								}
							}
						}
					}
					else
						AOMTrace.TRACE("job is not scheduled");

					AOMTrace.TRACE("=================================================================");
					AOMTrace.TRACE("|                          END OF JOB                           |");
					AOMTrace.TRACE("=================================================================");


					// Job's ended at last ?
						SetJobResultScheduled(_job, AOMTrace);
					// gets the next run date
					AOMTrace.TRACE("If not immediately set the next date");

                    // Scheduled jobs, already set back to Scheduled just above, get their next run
                    // date from the schedule for RefreshJobsPile to compare with each minute.
                    // Immediately jobs keep their date.
                    if (_job.Schedule.Type != ScheduleType.Immediately) {
						AOMTrace.TRACE("NOT immediately : set the next date");
						_job.SetJobNextRun(_job.Schedule.GetNextDate(AOMTrace), AOMTrace);
						// sets the next date and get the next time to run the job;
						// if it is an immediate job, no need to reset next date
					}
					else
						AOMTrace.TRACE("immediately : do not change next date");

					AOMTrace.TRACE("immediately ?");
                    // The DB-refresh handle exists only in the full modes. In immediate-job mode
                    // it is null and the signal is skipped.
                    if(_job.Schedule.Type == ScheduleType.Immediately){
						if (immediatelyDbRefreshEventHandle != null) {
							AOMTrace.TRACE("immediately : refresh DB");
							immediatelyDbRefreshEventHandle.Set();
						}
					}
					else
					{
						AOMTrace.TRACE("not immediately : refresh IHM");
						RefreshIHM(AOMTrace);
					}
					_canHalt = false;
				}

			} catch (System.Exception e) {
				// Anything thrown past the inner handlers is only traced here. The cleanup below
				// still runs.
				AOMTrace.TRACE_ERROR("Unhandled exception : " + e.Message + " : " + e.StackTrace);
			}

			// The shared running references are cleared before the slot is freed.
			_job.jobStartTime = System.DateTime.MinValue;
			_runningJob = null;
			_currentLog = null;

			AOMTrace.TRACE("wait for access to tableauJob");
			this.tabAddJobThread.WaitOne();
			AOMTrace.TRACE("access to tableauJob");
			// The slot is freed under tabAddJobThread, the same mutex JobManager holds around
			// getFreeTab, so getFreeTab never reads it halfway through the change.
			tableauJob[index].job = null;
            this.tabAddJobThread.ReleaseMutex();
			AOMTrace.TRACE("tableauJob released");

			// signal to know about job's terminated(release a thread createby the jobmanager)
			AOMTrace.TRACE("set the pollJobTermThreadEvent event");
			// Setting pollJobTermThreadEvent wakes JobManager with n = 2, so jobs waiting in the
			// pile for a free slot are placed without waiting for the 60 s timer.
			pollJobTermThreadEvent.Set();

			AOMTrace.TRACE("Job is finished");
			AOMTrace.TRACE_EXIT();
		}

		/// function to verif if a PST file is used by an other job
		private bool AddTraitementPst(FensaVik AOMTrace, string pstPath) {
			// Reserves a PST for one job thread by file name only: a\mail.pst and b\mail.pst both
			// map to mail.pst and cannot be treated at the same time. Returns true when the name
			// was free and is now held, and false when it is already held or the add fails.
			// Callers hold pstTabAddRemove.
			AOMTrace.TRACE_ENTER();
			try {
				AOMTrace.TRACE("Search " + pstPath);
				// work on pstname because ListTraiteJob is a required to have key and value identical
				string pstName = System.IO.Path.GetFileName(pstPath);
				if (!this._ListTraiteJob.ContainsValue(pstName)) {
					AOMTrace.TRACE("Adding the pst file " + pstName);
					this._ListTraiteJob.Add(pstName, pstName);
					AOMTrace.TRACE_EXIT("Pst added");
					return true;
				}
				else {
					AOMTrace.TRACE_EXIT("Pst already exists and NOT added");
					return false;
				}
			}
			catch (System.ArgumentException) {
				// Hashtable.Add throws ArgumentException for a key that is already present, so
				// this case also reports the name as held.
				AOMTrace.TRACE_EXIT("Pst already exists and NOT added");
				return false;
			}
            catch (System.Exception e) {
				AOMTrace.TRACE_EXIT("An unknown error occured : " + e.Message);
				return false;
			}
		}

		/// function to verif if a PST file is used by an other job
		// called at the end of job by each jobtread in order to free the used file
		private bool RemoveTraitementPst(FensaVik AOMTrace, string pstPath) {
			// Releases a reserved name. Hashtable.Remove does nothing for an absent key, so
			// releasing twice still returns true. A null path gives a null file name, which makes
			// Remove throw ArgumentNullException; that lands in the ArgumentException handler and
			// returns false.
			AOMTrace.TRACE_ENTER();
			try {
				string pstName = System.IO.Path.GetFileName(pstPath);
				AOMTrace.TRACE("Deleting the pst file " + pstName);
                this._ListTraiteJob.Remove(pstName);
				AOMTrace.TRACE_EXIT("Pst Removed");
				return true;
			}
			catch (System.ArgumentException) {
				AOMTrace.TRACE_EXIT("Pst already exists and NOT added");
				return false;
			}
			catch (System.Exception e) {
				AOMTrace.TRACE_EXIT("An unknown error occured : " + e.Message);
				return false;
			}
		}

		// job results management	
		/// sets the job to be scheduled or KO or Halted
		private void SetJobResultOK( Job job, FensaVik trace) {
            // The OK and KO helpers change only Immediately and ScheduleDeleted jobs, and
            // SetJobResultScheduled changes only the rest. A recurring job's stored result
            // therefore goes back to Scheduled after each run instead of staying OK or KO, and the
            // log keeps the outcome.
            if (job.Schedule.Type == ScheduleType.Immediately || job.Schedule.Type == ScheduleType.ScheduleDeleted)
				job.SetJobResultOK(trace);
		}
		private void SetJobResultKO( Job job, FensaVik trace) {
            if (job.Schedule.Type == ScheduleType.Immediately || job.Schedule.Type == ScheduleType.ScheduleDeleted) {
				job.SetJobResultKO(trace);
			}
		}
		/// <summary>
		/// set the job to scheduled
		/// </summary>
		private void SetJobResultScheduled( Job job, FensaVik trace) {
			trace.TRACE_ENTER();
            if (job.Schedule.Type != ScheduleType.Immediately && job.Schedule.Type != ScheduleType.ScheduleDeleted)
                job.SetJobResultScheduled(trace);
			trace.TRACE_EXIT();
		}

		/// <summary>
		/// thread for stop a job
		/// </summary>
		private void StopJobManager(FensaVik AOMTrace) {
			// Halts the jobs the database lists as halting, but only while a job thread has marked
			// a job haltable and running. For each listed job the slot table is searched by ID. If
			// the slot holds a running backup object, StopRunningJob is called and _canHalt is
			// cleared, so one stop is made per run. A listed job with no running object is marked
			// Halted directly. Any exception is traced and the stop is dropped.
			AOMTrace.TRACE_ENTER();
			if (_canHalt && _runningJob != null) {
				try {
					// get halting jobs from the database
					Job[] jobs = Job.GetHaltingJobsFromDB(AOMTrace);
					AOMTrace.TRACE("jobs = " + jobs.Length);
					if (jobs.Length != 0) {
						// set all halting scheduled jobs to "Halted" result
						for (int i = 0; i < jobs.Length; i++) {
							Job _job = jobs[i];
							if (_job != null) {
								// halt job
								// get background Object
								object runJobObject = null;
								AOMTrace.TRACE("nb tableauJob " + tableauJob.Length);
								// When several slots hold the same ID, the last one found wins.
								foreach (ThreadJob thJob in tableauJob)
								{
									if (thJob.job != null)
									{
										if (thJob.job.JobID == _job.JobID)
										{
											runJobObject = thJob.runningJobObject;
											AOMTrace.TRACE("runJobObject = " + runJobObject);
										}
										else
										{
											AOMTrace.TRACE("thJob.job.JobID" + thJob.job.JobID);
											AOMTrace.TRACE("_job.JobID" + _job.JobID);
										}
									}
									else
										AOMTrace.TRACE("Current Thread of is null");
								}
								if (runJobObject != null) {
									AOMTrace.TRACE("(runJobObject != null");
									_canHalt = false; // dont want to kill 2 times a job
									// call all functions according to the Job's action
									switch (_runningJob.Action) {
										case JobAction.Backup: // PSTBackup Application type
											AOMTrace.TRACE("Stop request for BACKUP job");
											PSTBackup pstbm = (PSTBackup)runJobObject;
											pstbm.StopRunningJob(AOMTrace);
											break;
										default:
											AOMTrace.TRACE("Stop request ERROR !");
											break;
									}
								}
								else {
									AOMTrace.TRACE("runJobObject = null");
									// the job cannot be halted
									_job.SetJobResultHalted(AOMTrace);
									AOMTrace.TRACE("SetJobResultHalted");
								}
							}
							else
								AOMTrace.TRACE("This job is null : nothing to do with it.");
						}
						// IHM is refreshed once, after all listed jobs are handled, not once per
						// job.
						RefreshIHM(AOMTrace);
					}
					else
						AOMTrace.TRACE("NO JOBS TO BE HALTED");
				}
				catch (System.Exception e) {
					AOMTrace.TRACE("ERROR ON STOP JOB ! " + e.Message);
				}
			}
			AOMTrace.TRACE_EXIT();
		}

		/// tests if a pst file is accessible
		// the file owner MUST explicitely grant access to the file
		// File used to be disabled here for times
		private bool PSTFileAccessible(FensaVik AOMTrace, string pstPath, LogPSTTreated _log) {
			// Checks only File.Exists, which also returns false for a path the process cannot
			// reach or has no rights to read. A missing file is recorded on the log entry as KO
			// with a stop date and a comment, then reported by throwing PSTDoesNotExistException.
			// An existing file returns true, so PSTNotAccessibleException never comes from here.
			AOMTrace.TRACE_ENTER();
			if (!System.IO.File.Exists(pstPath)) {
				_log.SetPSTResultKO();
				_log.SetStopRunDate(System.DateTime.Now);
				_log.Comment = PSTStationResources.GetString(AOMTrace, "log.pstfiledoesnotexist");
				AOMTrace.TRACE_EXIT();
				throw (new PSTDoesNotExistException("PST file does not exist"));
			}
			AOMTrace.TRACE("File exists");
			AOMTrace.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// The refresh is sent only while a process named OUTLOOK is running. Each call uses a new
		/// channel object that traces to the caller's trace; otherwise nothing is sent.
		/// </summary>
		private void RefreshIHM(FensaVik AOMTrace) {
			AOMTrace.TRACE_ENTER();
			if (IsProcessRunning("OUTLOOK")) {
				PSTStationInterCommunication pstComm = new PSTStationInterCommunication();
                pstComm.InitializeAOMTrace(AOMTrace);
				pstComm.InterCommRefreshEvent();
			}
			AOMTrace.TRACE_EXIT();
		}

		/// <summary>
		/// Sends a new-job notice through a new channel object on each call.
		/// </summary>
		private void RefreshService(FensaVik AOMTrace) {
			AOMTrace.TRACE_ENTER();
			PSTStationInterCommunication pstComm = new PSTStationInterCommunication();
            pstComm.InitializeAOMTrace(AOMTrace);
			pstComm.InterCommNewJob();
			AOMTrace.TRACE_EXIT();
		}

		/// <summary>
		/// RefreshJobsPile calls this when a job with RunWithoutOutlook false finds an OUTLOOK
		/// process running. It asks through the channel for job iJobID to be run, after which the
		/// job is dropped from this service's array.
		/// </summary>
		private void RefreshBMF_OutlookIsRunning(FensaVik AOMTrace, int iJobID) {
			AOMTrace.TRACE_ENTER();
			PSTStationInterCommunication pstComm = new PSTStationInterCommunication();
            pstComm.InitializeAOMTrace(AOMTrace);
			pstComm.InterCommRunJobFromID(iJobID);
			AOMTrace.TRACE_EXIT();
		}

		/// <summary>
		/// Opens the event named szEvent, sets it once and closes the handle. The access mask is
		/// 0x000F0000 | 0x00100000 | 0x0003 = 0x001F0003, the Win32 all-access mask for events. If
		/// the event does not exist, the failure is traced when a trace is given and otherwise
		/// ignored, so a signal to a process that has not created the event is lost.
		/// </summary>
		public static void SetCustomEvent( FensaVik AOMTrace, string szEvent ) {
            uint STANDARD_RIGHTS_REQUIRED = 0x000F0000;
            uint SYNCHRONIZE = 0x00100000;
            uint EVENT_ALL_ACCESS = (STANDARD_RIGHTS_REQUIRED | SYNCHRONIZE | 0x0003);
			IntPtr hEvent = OpenEvent( EVENT_ALL_ACCESS, false, szEvent );
			if (IntPtr.Zero == hEvent) {
				if (AOMTrace != null)
					AOMTrace.TRACE_ERROR("OpenEvent for " + szEvent + " failed");
				return;
			}
			SetEvent( hEvent );
			CloseHandle( hEvent );
		}
        #endregion main program
        #region immediateJob
		/// Immediate Job function to launch a Job
	    public void ImmediateJob() {
            // Entry thread of immediate-job mode. It loads the job with ID _immediateJobID, pushes
            // a clone onto the static pile and runs the JobManager body on this thread, which
            // places the job, starts its thread and joins it. OnStop follows in every case,
            // including when the job is not found, and sets the exit event that ends
            // RefreshSchedJobs.
            Job job = Job.GetJobFromID(AOMTraceMain, this._immediateJobID);
            if (job != null) {
                // No pileMutex is taken here: GetJobsToRun does not run in this mode, so nothing
                // else writes the pile yet.
                pile = Job.push(AOMTraceMain, pile, (Job)job.Clone(AOMTraceMain)); // even if immediate job, but in doubt...
                JobManager(AOMTraceMain);
            }
            OnStop();
        }
        #endregion immediateJob
    }
}
