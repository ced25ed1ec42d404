namespace PSTStationCore
{
	using System;
	using System.Collections;

	/// <summary>
	/// Job Object.
	/// </summary>
	/// <remarks>
	/// This object handles one PST Station job.
	/// </remarks>
	public class Job
	{
		/// <summary>
		/// The run queue is one doubly linked list shared by the whole process. Next and Previous
		/// are the links. HeadJob is the shared start of that list.
		/// </summary>
		public static Job HeadJob = null;
		public Job Next = null;
		public Job Previous = null;
		/// <summary>
		/// These sources are kept only in memory until one of the DB write methods stores them
		/// under _jobID.
		/// </summary>
		protected ArrayList _sourceList = new ArrayList(10);

		// Job attributes
		int _jobID;                     // ID of the job
		string _jobName;		        // Name of the job
		JobAction _jobAction;			// The job action : Scan, Clean, Defrag
		JobStatus _jobStatus;			// The last status of the job : Scheduled, non scheduled ...
		JobResult _jobResult;			// The last result of job : Running, Halted, OK, KO
		DateTime _jobLastRun;			// Last job execution
		string _jobWorkingDir;			// Job working Directory
		bool _jobRepairBackupFile;
		bool _jobBackupOverwrite;
		bool _jobConstructPath;
		int  _jobRepairSplitSize = 0;
		DateTime _jobNextRun;
		string _jobMigrateTargetDir;
		bool _jobMigrateAutoReplacePST;
		bool _jobMigrateBackupOriginalPST;
		bool _jobMigrateAddNewPST;
		Schedule _jobSchedule;
		DateTime _jobStartTime;
		bool _jobRunWithoutOutlook = false;
		WeltaLio.FensaVik AOMTrace;

		// needed for the SetTime
		int[] _tabnJobmax;

		/// <summary>
		/// Job constructor.
		/// </summary>
		/// <param name="traces">AOMTrace parent object</param>
		/// <param name="jobID">Job ID</param>
		/// <param name="jobName">Job Name</param>
		/// <param name="jobAction">Job Action</param>
		/// <param name="jobStatus">Job Status</param>
		/// <param name="jobResult">Job Result</param>
		/// <param name="jobLastRun">Job Last Run Date in ticks</param>
		/// <param name="workingDir">Job Working directory</param>
		/// <param name="repairBackupFile">Flag to decide of the behaviour of a repair job for never existing PST</param>
		public Job(WeltaLio.FensaVik traces, int jobID, string jobName, JobAction jobAction,
			JobStatus jobStatus, JobResult jobResult, long jobLastRun, string workingDir, 
			bool repairBackupFile, bool backupOverwrite)
			: this(traces, jobID, jobName, jobAction, jobStatus, jobResult, jobLastRun, DateTime.MinValue.Ticks, workingDir, 
				   repairBackupFile, backupOverwrite, "", false, false, false, "", true, 0, false) {}
		/// <summary>
		/// Job constructor.
		/// </summary>
		/// <param name="traces">AOMTrace parent object</param>
		/// <param name="jobID">Job ID</param>
		/// <param name="jobName">Job Name</param>
		/// <param name="jobAction">Job Action</param>
		/// <param name="jobStatus">Job Status</param>
		/// <param name="jobResult">Job Result</param>
		/// <param name="jobLastRun">Job Last Run Date in ticks</param>
		/// <param name="workingDir">Job Working directory</param>
		/// <param name="repairBackupFile">Flag to decide of the behaviour of a repair job for never existing PST</param>
		/// <param name="jobSchedule">String containing schedule</param>
		public Job(WeltaLio.FensaVik traces, int jobID, string jobName, JobAction jobAction,
			JobStatus jobStatus, JobResult jobResult, long jobLastRun, string workingDir, 
			bool repairBackupFile, bool backupOverwrite, string jobSchedule)
			: this(traces, jobID, jobName, jobAction, jobStatus, jobResult, jobLastRun, DateTime.MinValue.Ticks, workingDir, 
				   repairBackupFile, backupOverwrite, "", false, false, false, 
				   jobSchedule, true, 0, false) {}
		/// <summary>
		/// Job constructor.
		/// </summary>
		/// <param name="traces">AOMTrace parent object</param>
		/// <param name="jobID">Job ID</param>
		/// <param name="jobName">Job Name</param>
		/// <param name="jobAction">Job Action</param>
		/// <param name="jobStatus">Job Status</param>
		/// <param name="jobResult">Job Result</param>
		/// <param name="jobLastRun">Job Last Run Date in ticks</param>
		/// <param name="workingDir">Job Working directory</param>
		/// <param name="repairBackupFile">Flag to decide of the behaviour of a repair job for never existing PST</param>
		/// <param name="jobSchedule">String containing schedule</param>
		public Job(WeltaLio.FensaVik traces, int jobID, string jobName, JobAction jobAction,
			JobStatus jobStatus, JobResult jobResult, long jobLastRun, string workingDir, 
			bool repairBackupFile, bool backupOverwrite, string jobSchedule, 
			bool jobConstructPath) :
			this(traces, jobID, jobName, jobAction, jobStatus, jobResult, jobLastRun, DateTime.MinValue.Ticks, workingDir, 
			repairBackupFile, backupOverwrite, "", false, false, false,
			jobSchedule, jobConstructPath, 0, false) {}

		/// <summary>
		/// Job constructor for REPAIR Jobs.
		/// </summary>
		/// <param name="traces">AOMTrace parent object</param>
		/// <param name="jobID">Job ID</param>
		/// <param name="jobName">Job Name</param>
		/// <param name="jobAction">Job Action</param>
		/// <param name="jobStatus">Job Status</param>
		/// <param name="jobResult">Job Result</param>
		/// <param name="jobLastRun">Job Last Run Date in ticks</param>
		/// <param name="workingDir">Job Working directory</param>
		/// <param name="repairBackupFile">Flag to decide of the behaviour of a repair job for never existing PST</param>
		/// <param name="jobSchedule">String containing schedule</param>
		public Job(WeltaLio.FensaVik traces, int jobID, string jobName, JobAction jobAction,
			JobStatus jobStatus, JobResult jobResult, long jobLastRun, string workingDir, 
			bool repairBackupFile, bool backupOverwrite, 
			string jobSchedule, bool jobConstructPath, int jobRepairSplitSize)
			: this(traces, jobID, jobName, jobAction, jobStatus, jobResult, jobLastRun, DateTime.MinValue.Ticks, workingDir, 
			repairBackupFile, backupOverwrite, "", false, false, false, 
			jobSchedule, jobConstructPath, jobRepairSplitSize, false) {}

		/// <summary>
		/// Job constructor.
		/// </summary>
		/// <param name="traces">AOMTrace parent object</param>
		/// <param name="jobName">Job Name</param>
		/// <param name="jobAction">Job Action</param>
		/// <param name="workingDir">Job Working directory</param>
		public Job(WeltaLio.FensaVik traces, string jobName, JobAction jobAction,
			string workingDir, bool repairBackupFile, bool backupOverwrite)
			: this(traces, -1, jobName, jobAction, JobStatus.Scheduled, JobResult.Scheduled, 
			DateTime.MinValue.Ticks, DateTime.MinValue.Ticks, workingDir, repairBackupFile, backupOverwrite,
			"", false, false, false, 
			"", true, 0, false) {}
		/// <summary>
		/// Job constructor.
		/// </summary>
		/// <param name="traces">AOMTrace parent object</param>
		/// <param name="jobName">Job Name</param>
		/// <param name="jobAction">Job Action</param>
		/// <param name="workingDir">Job Working directory</param>
		public Job(WeltaLio.FensaVik traces, string jobName, JobAction jobAction,
			string workingDir, bool repairBackupFile, bool backupOverwrite, string jobSchedule)
			: this(traces, -1, jobName, jobAction, JobStatus.Scheduled, JobResult.Scheduled, 
			DateTime.MinValue.Ticks, DateTime.MinValue.Ticks, workingDir, repairBackupFile, backupOverwrite,
			"", false, false, false,
			jobSchedule, true, 0, false) {}
		/// <summary>
		/// Job constructor.
		/// </summary>
		/// <param name="traces">AOMTrace parent object</param>
		/// <param name="jobName">Job Name</param>
		/// <param name="jobAction">Job Action</param>
		/// <param name="workingDir">Job Working directory</param>
		public Job(WeltaLio.FensaVik traces, string jobName, JobAction jobAction,
			string workingDir, bool repairBackupFile, bool backupOverwrite, 
			string jobSchedule, bool jobConstructPath)
			: this(traces, -1, jobName, jobAction, JobStatus.Scheduled, JobResult.Scheduled, 
			DateTime.MinValue.Ticks, DateTime.MinValue.Ticks, workingDir, repairBackupFile, backupOverwrite,
			"", false, false, false,
			jobSchedule, jobConstructPath, 0, false) {}

		/// <summary>
		/// Job constructor for REPAIR Jobs.
		/// </summary>
		/// <param name="traces">AOMTrace parent object</param>
		/// <param name="jobName">Job Name</param>
		/// <param name="jobAction">Job Action</param>
		/// <param name="workingDir">Job Working directory</param>
		public Job(WeltaLio.FensaVik traces, string jobName, JobAction jobAction,
			string workingDir, bool repairBackupFile, bool backupOverwrite,
			string jobSchedule, bool jobConstructPath, int jobRepairSplitSize)
			: this(traces, -1, jobName, jobAction, JobStatus.Scheduled, JobResult.Scheduled, 
			DateTime.MinValue.Ticks, DateTime.MinValue.Ticks, workingDir,  repairBackupFile, backupOverwrite,
			"", false, false, false, 
			jobSchedule, jobConstructPath, jobRepairSplitSize, false) {}

		/// <summary>
		/// Job constructor for MIGRATE Jobs.
		/// </summary>
		/// <param name="traces">AOMTrace parent object</param>
		/// <param name="jobName">Job Name</param>
		/// <param name="jobAction">Job Action</param>
		/// <param name="workingDir">Job Working directory</param>
		public Job(WeltaLio.FensaVik traces, string jobName, JobAction jobAction,
			string workingDir, string jobMigrateTargetDir, bool jobMigrateAutoReplacePST,
			bool jobMigrateBackupOriginalPST, bool jobMigrateAddNewPST, string jobSchedule)
			: this(traces, -1, jobName, jobAction, JobStatus.Scheduled, JobResult.Scheduled, 
			DateTime.MinValue.Ticks, DateTime.MinValue.Ticks, workingDir, false, false, jobMigrateTargetDir, jobMigrateAutoReplacePST,
			jobMigrateBackupOriginalPST, jobMigrateAddNewPST, jobSchedule, true, 0, false) {}

		/// <summary>
		/// Job constructor for MIGRATE Jobs.
		/// </summary>
		/// <param name="traces">AOMTrace parent object</param>
		/// <param name="jobName">Job Name</param>
		/// <param name="jobAction">Job Action</param>
		/// <param name="workingDir">Job Working directory</param>
		public Job(WeltaLio.FensaVik traces, string jobName, JobAction jobAction,
			string workingDir, string jobMigrateTargetDir, bool jobMigrateAutoReplacePST,
			bool jobMigrateBackupOriginalPST, bool jobMigrateAddNewPST, 
			string jobSchedule, bool jobConstructPath)
			: this(traces, -1, jobName, jobAction, JobStatus.Scheduled, JobResult.Scheduled, 
			DateTime.MinValue.Ticks, DateTime.MinValue.Ticks, workingDir, false, false, jobMigrateTargetDir, jobMigrateAutoReplacePST,
			jobMigrateBackupOriginalPST, jobMigrateAddNewPST, jobSchedule, jobConstructPath, 0, false) {}

		/// <summary>
		/// Job constructor for MIGRATE Jobs.
		/// </summary>
		/// <param name="traces">AOMTrace parent object</param>
		/// <param name="jobName">Job Name</param>
		/// <param name="jobAction">Job Action</param>
		/// <param name="workingDir">Job Working directory</param>
		public Job(WeltaLio.FensaVik traces, string jobName, JobAction jobAction,
			string workingDir, string jobMigrateTargetDir, bool jobMigrateAutoReplacePST,
			bool jobMigrateBackupOriginalPST, bool jobMigrateAddNewPST, 
			string jobSchedule, bool jobConstructPath, int jobRepairSplitSize)
			: this(traces, -1, jobName, jobAction, JobStatus.Scheduled, JobResult.Scheduled, 
			DateTime.MinValue.Ticks, DateTime.MinValue.Ticks, workingDir, false, false, jobMigrateTargetDir, jobMigrateAutoReplacePST,
			jobMigrateBackupOriginalPST, jobMigrateAddNewPST, jobSchedule, jobConstructPath, jobRepairSplitSize, false) {}

		/// <summary>
		/// Job constructor.
		/// </summary>
		/// <param name="traces">AOMTrace parent object</param>
		/// <param name="jobID">Job ID</param>
		/// <param name="jobName">Job Name</param>
		/// <param name="jobAction">Job Action</param>
		/// <param name="jobStatus">Job Status</param>
		/// <param name="jobResult">Job Result</param>
		/// <param name="jobLastRun">Job Last Run Date in ticks</param>
		/// <param name="workingDir">Job Working directory</param>
		/// <param name="jobMigrateTargetDir">Job migrate directory</param>
		/// <param name="jobMigrateAutoReplacePST">In case of migration, should the PST be replaced</param>
		/// <param name="jobMigrateBackupOriginalPST">In case of migration, should the PST be backuped</param>
		/// <param name="jobMigrateAddNewPST">In case of migration, should the PST be added to outlook</param>
		public Job(WeltaLio.FensaVik traces, int jobID, string jobName, JobAction jobAction,
			JobStatus jobStatus, JobResult jobResult, long jobLastRun, long jobNextRun, 
			string workingDir, bool repairBackupFile, bool backupOverwrite, string jobMigrateTargetDir, 
			bool jobMigrateAutoReplacePST, bool jobMigrateBackupOriginalPST, bool jobMigrateAddNewPST, 
			string jobSchedule)
		{
			// This constructor keeps the default of constructing paths, uses no split size, and
			// runs with Outlook.
			Initialize(traces, jobID, jobName, jobAction, jobStatus, jobResult, jobLastRun, jobNextRun, workingDir, 
				   repairBackupFile, backupOverwrite, jobMigrateTargetDir, 
				   jobMigrateAutoReplacePST, jobMigrateBackupOriginalPST,
				   jobMigrateAddNewPST, jobSchedule, true, 0, false);
		}

		/// <summary>
		/// Job constructor.
		/// </summary>
		/// <param name="traces">AOMTrace parent object</param>
		/// <param name="jobID">Job ID</param>
		/// <param name="jobName">Job Name</param>
		/// <param name="jobAction">Job Action</param>
		/// <param name="jobStatus">Job Status</param>
		/// <param name="jobResult">Job Result</param>
		/// <param name="jobLastRun">Job Last Run Date in ticks</param>
		/// <param name="workingDir">Job Working directory</param>
		/// <param name="jobMigrateTargetDir">Job migrate directory</param>
		/// <param name="jobMigrateAutoReplacePST">In case of migration, should the PST be replaced</param>
		/// <param name="jobMigrateBackupOriginalPST">In case of migration, should the PST be backuped</param>
		/// <param name="jobMigrateAddNewPST">In case of migration, should the PST be added to outlook</param>
		public Job(WeltaLio.FensaVik traces, int jobID, string jobName, JobAction jobAction,
			JobStatus jobStatus, JobResult jobResult, long jobLastRun, long jobNextRun, 
			string workingDir, bool repairBackupFile, bool backupOverwrite, string jobMigrateTargetDir, 
			bool jobMigrateAutoReplacePST, bool jobMigrateBackupOriginalPST, bool jobMigrateAddNewPST, 
			string jobSchedule, bool jobConstructPath)
		{
			// Same as above, but the caller chooses whether paths are constructed.
			Initialize(traces, jobID, jobName, jobAction, jobStatus, jobResult, jobLastRun, jobNextRun, workingDir, 
				repairBackupFile, backupOverwrite, jobMigrateTargetDir, 
				jobMigrateAutoReplacePST, jobMigrateBackupOriginalPST,
				jobMigrateAddNewPST, jobSchedule, jobConstructPath, 0, false);
		}

		/// <summary>
		/// Job constructor for REPAIR Jobs.
		/// </summary>
		/// <param name="traces">AOMTrace parent object</param>
		/// <param name="jobID">Job ID</param>
		/// <param name="jobName">Job Name</param>
		/// <param name="jobAction">Job Action</param>
		/// <param name="jobStatus">Job Status</param>
		/// <param name="jobResult">Job Result</param>
		/// <param name="jobLastRun">Job Last Run Date in ticks</param>
		/// <param name="workingDir">Job Working directory</param>
		/// <param name="jobMigrateTargetDir">Job migrate directory</param>
		/// <param name="jobMigrateAutoReplacePST">In case of migration, should the PST be replaced</param>
		/// <param name="jobMigrateBackupOriginalPST">In case of migration, should the PST be backuped</param>
		/// <param name="jobMigrateAddNewPST">In case of migration, should the PST be added to outlook</param>
		public Job(WeltaLio.FensaVik traces, int jobID, string jobName, JobAction jobAction,
			JobStatus jobStatus, JobResult jobResult, long jobLastRun, long jobNextRun, 
			string workingDir, bool repairBackupFile, bool backupOverwrite, string jobMigrateTargetDir, 
			bool jobMigrateAutoReplacePST, bool jobMigrateBackupOriginalPST, bool jobMigrateAddNewPST, 
			string jobSchedule, bool jobConstructPath, int jobRepairSplitSize)
		{
			// The caller also supplies the repair split size. Running without Outlook stays false.
			Initialize(traces, jobID, jobName, jobAction, jobStatus, jobResult, jobLastRun, jobNextRun, workingDir, 
				repairBackupFile, backupOverwrite, jobMigrateTargetDir, 
				jobMigrateAutoReplacePST, jobMigrateBackupOriginalPST,
				jobMigrateAddNewPST, jobSchedule, jobConstructPath, jobRepairSplitSize, false);
		}

		/// <summary>
		/// Job constructor for REPAIR Jobs, Run without outlook.
		/// </summary>
		/// <param name="traces">AOMTrace parent object</param>
		/// <param name="jobID">Job ID</param>
		/// <param name="jobName">Job Name</param>
		/// <param name="jobAction">Job Action</param>
		/// <param name="jobStatus">Job Status</param>
		/// <param name="jobResult">Job Result</param>
		/// <param name="jobLastRun">Job Last Run Date in ticks</param>
		/// <param name="workingDir">Job Working directory</param>
		/// <param name="jobMigrateTargetDir">Job migrate directory</param>
		/// <param name="jobMigrateAutoReplacePST">In case of migration, should the PST be replaced</param>
		/// <param name="jobMigrateBackupOriginalPST">In case of migration, should the PST be backuped</param>
		/// <param name="jobMigrateAddNewPST">In case of migration, should the PST be added to outlook</param>
		public Job(WeltaLio.FensaVik traces, int jobID, string jobName, JobAction jobAction,
			JobStatus jobStatus, JobResult jobResult, long jobLastRun, long jobNextRun, 
			string workingDir, bool repairBackupFile, bool backupOverwrite, string jobMigrateTargetDir, 
			bool jobMigrateAutoReplacePST, bool jobMigrateBackupOriginalPST, bool jobMigrateAddNewPST, 
			string jobSchedule, bool jobConstructPath, int jobRepairSplitSize, bool runWithoutOutlook)
		{
			// This is the full constructor. Every other constructor ends up here or in Initialize
			// with defaults filled in.
			Initialize(traces, jobID, jobName, jobAction, jobStatus, jobResult, jobLastRun, jobNextRun, workingDir, 
				repairBackupFile, backupOverwrite, jobMigrateTargetDir, 
				jobMigrateAutoReplacePST, jobMigrateBackupOriginalPST,
				jobMigrateAddNewPST, jobSchedule, jobConstructPath, jobRepairSplitSize, runWithoutOutlook);
		}

		/// <summary>
		/// This is the single place where the fields are set, so that every constructor produces
		/// the same state. Constructors that take no next run pass DateTime.MinValue.Ticks, which
		/// reads back as "never".
		/// </summary>
		private void Initialize(WeltaLio.FensaVik traces, int jobID, string jobName, JobAction jobAction,
			JobStatus jobStatus, JobResult jobResult, long jobLastRun, long jobNextRun, 
			string workingDir, bool jobRepairBackupFile, bool jobBackupOverwrite, string jobMigrateTargetDir, 
			bool jobMigrateAutoReplacePST, bool jobMigrateBackupOriginalPST, bool jobMigrateAddNewPST, 
			string jobSchedule, bool jobConstructPath, int jobRepairSplitSize, bool runWithoutOutlook)
		{
			// The trace object must be stored first, because the TRACE calls below go through it.
			// A null traces object fails here.
			AOMTrace = traces;
			AOMTrace.TRACE_ENTER(WeltaLio.TRACELVL.COMMENT, "Initialize Job");

			_jobID		      = jobID;
			_jobName          = jobName;
			_jobAction        = jobAction;
			_jobStatus        = jobStatus;
			_jobResult        = jobResult;
			// Tick counts outside the DateTime range are clamped rather than passed to new
			// DateTime, which would throw. A stored value below zero becomes MinValue. A value at
			// or above MaxValue.Ticks becomes MaxValue.
			_jobLastRun       = (jobLastRun < DateTime.MinValue.Ticks) ?
				DateTime.MinValue : ((jobLastRun < DateTime.MaxValue.Ticks) ?
				new DateTime(jobLastRun) : DateTime.MaxValue);
			_jobWorkingDir    = workingDir;
			_jobRepairBackupFile = jobRepairBackupFile;
			_jobBackupOverwrite  = jobBackupOverwrite;
			_jobConstructPath    = jobConstructPath;
			_jobRepairSplitSize  = jobRepairSplitSize;
			// The next run date uses the same clamping as the last run date, so a corrupt or
			// out-of-range DB value cannot make job loading fail.
			_jobNextRun          = (jobNextRun < DateTime.MinValue.Ticks) ?
				DateTime.MinValue : ((jobNextRun < DateTime.MaxValue.Ticks) ?
				new DateTime(jobNextRun) : DateTime.MaxValue);
			_jobMigrateTargetDir = jobMigrateTargetDir;
			_jobMigrateAutoReplacePST = jobMigrateAutoReplacePST;
			_jobMigrateBackupOriginalPST = jobMigrateBackupOriginalPST;
			_jobMigrateAddNewPST = jobMigrateAddNewPST;
			// The stored string is parsed into a Schedule object once here. Later code reads
			// ScheduleString back from this object when writing to the DB.
			_jobSchedule      = Schedule.GetScheduleFromString(AOMTrace, jobSchedule);
			// The start time is not stored in the DB. Every new instance starts at MinValue until
			// a caller sets jobStartTime.
			_jobStartTime     = DateTime.MinValue;
			_jobRunWithoutOutlook = runWithoutOutlook;

			// needed for the SetTime
			// Each Job gets its own array instance, so changing one job's values through
			// TabnJobmax does not affect other jobs.
			_tabnJobmax = new int[]{2, 1, 2, 2, 3};

			AOMTrace.TRACE_EXIT(WeltaLio.TRACELVL.COMMENT, "Initialize Job");
		}

		/// <summary>
		/// The tracelvl argument is not used by the TRACE calls below; they trace at the default
		/// level. The _tabnJobmax line prints the array type, not its contents.
		/// </summary>
		public void Trace_Job(WeltaLio.TRACELVL tracelvl)
		{
			AOMTrace.TRACE("_jobID = "+_jobID);
			AOMTrace.TRACE("_jobName = "+_jobName);
			AOMTrace.TRACE("_jobAction = "+_jobAction);
			AOMTrace.TRACE("_jobStatus = "+_jobStatus);
			AOMTrace.TRACE("_jobResult =  "+_jobResult);
			AOMTrace.TRACE("_jobLastRun =  "+_jobLastRun);
			AOMTrace.TRACE("_tabnJobmax =  "+_tabnJobmax);
			AOMTrace.TRACE("_logRepairBackupFile = "+_jobRepairBackupFile);
			AOMTrace.TRACE("_logBackupOverwrite = "+_jobBackupOverwrite);
			AOMTrace.TRACE("_logConstructPath = "+_jobConstructPath);
			AOMTrace.TRACE("_logSplitRepairSize = "+_jobRepairSplitSize);
		}
		public void Trace_Job()
		{
			Trace_Job(AOMTrace.CurrentTracelvl);
		}

		/// <summary>
		/// Job last run date
		/// </summary>
		/// <remarks>
		/// Getter returns the last run attr, 
		/// Setter sets the last run attr but not in DB.
		/// For an update in db, cf SetJobLastRun
		/// </remarks>
		public long LastRun
		{
			// The getter returns ticks so they can be written straight into the numeric JobLastRun
			// column.
			get { return _jobLastRun.Ticks; }
			// Out-of-range ticks are clamped the same way as in Initialize. Only memory is
			// changed; SetJobLastRun is the method that writes to the DB.
			set { _jobLastRun = (value < DateTime.MinValue.Ticks) ?
					  DateTime.MinValue : ((value < DateTime.MaxValue.Ticks) ?
					  new DateTime(value) : DateTime.MaxValue); }
		}

		/// <summary>
		/// Job Result
		/// </summary>
		/// <remarks>
		/// Getter returns the result attr, 
		/// Setter sets the result attr but not in DB.
		/// For an update in db, cf SetJobResultXXX
		/// </remarks>
		public JobResult Result
		{
			get { return _jobResult; }
			set { _jobResult = value; }
		}
		/// <summary>
		/// Job Status
		/// </summary>
		/// <remarks>
		/// Getter returns the status attr, 
		/// Setter sets the status attr but not in DB.
		/// For an update in db, cf SetJobStatus
		/// </remarks>
		public JobStatus Status
		{
			get { return _jobStatus; }
			set { _jobStatus = value; }
		}
		/// <summary>
		/// Job ID
		/// </summary>
		/// <remarks>
		/// Only used by jobs building the Job list
		/// Should not be accessible as it could result in a DB disconnection
		/// ! This ID is the DB pointer, managed only by DB
		/// </remarks>
		public int JobID
		{
			get { return _jobID; }
			// The DB sets this value. Changing it by hand makes later UPDATE and DELETE statements
			// target a different row.
			set { _jobID = value; }
		}
		/// <summary>
		/// Integer Table containing respective SetTime Maximum
		/// </summary>
		/// <remarks>A property is needed to avoid runtime weird exception</remarks>
		public int[] TabnJobmax
		{
			get { return _tabnJobmax; }
			set { _tabnJobmax = value; }
		}
		/// <summary>
		/// Job Action
		/// </summary>
		/// <remarks>
		/// Getter returns the action attr, 
		/// Setter sets the action attr but not in DB.
		/// </remarks>
		public JobAction Action
		{
			get { return _jobAction; }
			set { _jobAction = value; }
		}
		/// <summary>
		/// Job Name
		/// </summary>
		/// <remarks>
		/// Getter returns the Name attr, 
		/// Setter sets the Name attr but not in DB.
		/// </remarks>
		public string Name
		{
			get { return _jobName; }
			set { _jobName = value; }
		}
		/// <summary>
		/// Job Working Directory
		/// </summary>
		/// <remarks>
		/// Getter returns the Working Directory attr, 
		/// Setter sets the Working Directory attr but not in DB.
		/// For an update in db, cf SetWorkingDir
		/// </remarks>
		public string WorkingDir
		{
			get { return _jobWorkingDir; }
			set { _jobWorkingDir = value; }
		}
		/// <summary>
		/// Job Repair Backup File
		/// </summary>
		/// <remarks>
		/// Getter returns the backup repair file behaviour, 
		/// Setter sets the backup repair file behaviour.
		/// </remarks>
		public bool RepairBackupFile
		{
			get { return _jobRepairBackupFile; }
			set { _jobRepairBackupFile = value; }
		}
		/// <summary>
		/// Job Backup Overwrite
		/// </summary>
		/// <remarks>
		/// Getter returns the backup behaviour, 
		/// Setter sets the backup behaviour.
		/// </remarks>
		public bool BackupOverwrite
		{
			get { return _jobBackupOverwrite; }
			set { _jobBackupOverwrite = value; }
		}
		/// <summary>
		/// Job Construct Path
		/// </summary>
		/// <remarks>
		/// Getter returns the construct path setting, 
		/// Setter sets the construct path setting.
		/// </remarks>
		public bool ConstructPath
		{
			get { return _jobConstructPath; }
			set { _jobConstructPath = value; }
		}
		/// <summary>
		/// Job Repair Splitting Size
		/// </summary>
		/// <remarks>
		/// Getter returns the repair splitting limit size setting, 
		/// Setter sets the repair spliting size setting.
		/// </remarks>
		public int SplitRepairSize
		{
			get { return _jobRepairSplitSize; }
			set { _jobRepairSplitSize = value; }
		}
		/// <summary>
		/// Job Next Run Date
		/// </summary>
		/// <remarks>
		/// Getter returns the Next run attr, 
		/// Setter sets the Next run attr but not in DB.
		/// For an update in db, cf SetJobNextRun
		/// </remarks>
		public long NextRun
		{
			get { return _jobNextRun.Ticks; }
			// Ticks are clamped as in Initialize. Only memory is changed; use SetJobNextRun to
			// persist the value.
			set { _jobNextRun =  (value < DateTime.MinValue.Ticks) ?
					  DateTime.MinValue : ((value < DateTime.MaxValue.Ticks) ?
					  new DateTime(value) : DateTime.MaxValue); }
		}
		/// <summary>
		/// Job Destination directory in case of migration
		/// </summary>
		/// <remarks>
		/// Getter returns the MigrateDir attr, 
		/// Setter sets the MigrtaeDir attr but not in DB.
		/// </remarks>
		public string MigrateTargetDir
		{
			get { return _jobMigrateTargetDir; }
			set { _jobMigrateTargetDir = value; }
		}
		/// <summary>
		/// Auto replace or not PST
		/// </summary>
		/// <remarks>
		/// Getter returns the status of this parameter, 
		/// Setter sets the status of this parameter but not in DB.
		/// </remarks>
		public bool MigrateAutoReplacePST
		{
			get { return _jobMigrateAutoReplacePST; }
			set { _jobMigrateAutoReplacePST = value; }
		}
		/// <summary>
		/// Backup original PST
		/// </summary>
		/// <remarks>
		/// Getter returns the status of this parameter, 
		/// Setter sets the status of this parameter but not in DB.
		/// </remarks>
		public bool MigrateBackupOriginalPST
		{
			get { return _jobMigrateBackupOriginalPST; }
			set { _jobMigrateBackupOriginalPST = value; }
		}
		/// <summary>
		/// Add the PST to outlook pane
		/// </summary>
		/// <remarks>
		/// Getter returns the status of this parameter, 
		/// Setter sets the status of this parameter but not in DB.
		/// </remarks>
		public bool MigrateAddNewPST
		{
			get { return _jobMigrateAddNewPST; }
			set { _jobMigrateAddNewPST = value; }
		}
		/// <summary>
		/// Schedule for the job
		/// </summary>
		/// <remarks>
		/// Getter returns the Schedule. 
		/// Setter sets the Schedule but does *not* update DB.
		/// For an update in db, cf SetJobScheduleString
		/// </remarks>
		public Schedule Schedule
		{
			get { return _jobSchedule; }
			set { _jobSchedule = value; }
		}
		/// <summary>
		/// RunWithout outlook
		/// </summary>
		/// <remarks>
		/// Getter returns whether the job runs without outlook. 
		/// Setter sets whether the job runs without outlook but not in DB.
		/// </remarks>
		public bool RunWithoutOutlook
		{
			get { return _jobRunWithoutOutlook; }
			set { _jobRunWithoutOutlook = value; }
		}
		/// <summary>
		/// Job StartTime
		/// </summary>
		/// <remarks>
		/// Read and write starting time of jobs.
		/// </remarks>
		public DateTime jobStartTime
		{
			get { return _jobStartTime; }
			set { _jobStartTime = value; }
		}

		/// <summary>
		/// Job Status
		/// </summary>
		/// <returns>if the job is scheduled</returns>
		public bool IsScheduled()
		{
			// This reflects the status in memory, which can differ from the DB if the setters were
			// used without a DB write.
			return _jobStatus == JobStatus.Scheduled;
		}

		/// <summary>
		/// Helper
		/// </summary>
		/// <param name="jobID">The job ID</param>
		/// <param name="AOMHaltTrace">The AOMTrace oject</param>
		/// <returns>if the job is halted</returns>
		public static bool IsJobHalted(WeltaLio.FensaVik AOMHaltTrace, int jobID)
		{
			// This reads the DB, not the in-memory _jobResult, so it sees a halt request written
			// by another Job instance or process.
			AOMHaltTrace.TRACE_ENTER(WeltaLio.TRACELVL.COMMENT);

			// Open DB
			OleDbMgr.OleDBMgr _oleDBMgr = new OleDbMgr.OleDBMgr(AOMHaltTrace);
			if (!_oleDBMgr.Open(DBMgr.DatabasePath, AOMHaltTrace))
			{
				AOMHaltTrace.TRACE_ERROR("Database cannot be openned : "+_oleDBMgr.GetLastError()) ;
				AOMHaltTrace.TRACE_EXIT(WeltaLio.TRACELVL.COMMENT);
				// If the DB cannot be opened, the method answers "not halted", so a running job
				// keeps going.
				return false;
			}
				
			AOMHaltTrace.TRACE(WeltaLio.TRACELVL.COMMENT, "Database "+DBMgr.DatabasePath+" opened");

			// Query
			string SQLString = "SELECT JobResult FROM Jobs WHERE JobId="+jobID+";";
			if(!_oleDBMgr.ExecuteQuery(SQLString))
			{
				_oleDBMgr.Close(AOMHaltTrace); 
				AOMHaltTrace.TRACE_ERROR("SQL Query did not succeed : "+SQLString+" -- "+_oleDBMgr.GetLastError());
				AOMHaltTrace.TRACE_EXIT(WeltaLio.TRACELVL.COMMENT);
				return false;
			}

			// Read
			if(!(_oleDBMgr.Read()))
			{
				_oleDBMgr.Close(AOMHaltTrace);
				AOMHaltTrace.TRACE_EXIT(WeltaLio.TRACELVL.COMMENT, "No value returned : first job, JobPSTSourceID = 1");
				// A job ID that is not in the table also counts as not halted.
				return false;
			}

			JobResult jobResult = (JobResult) _oleDBMgr.GetInt32("JobResult");

			// Close DB
			_oleDBMgr.Close(AOMHaltTrace);

			AOMHaltTrace.TRACE_EXIT(WeltaLio.TRACELVL.COMMENT, "JobPSTSourceID = "+jobResult);

			// Only the Halting state counts, which is the request to stop. Halted, the state after
			// stopping, returns false.
			return (jobResult == JobResult.Halting);
		}

		/// <summary>
		/// Helper function. Retrieve if a job is running in DB
		/// </summary>
		/// <param name="traces">
		/// FensaVik Object
		/// </param>
		/// <returns>
		/// True if a job is running
		/// </returns>
		public static bool HasRunningJob(WeltaLio.FensaVik traces)
		{
			// Parameters checking
			if (traces == null)
				return false;
			// A null trace object returns false before any DB access. Callers cannot tell this
			// apart from "no job running".
			traces.TRACE_ENTER();

			int nbJobRunning = 0;
			string SQLString;

			// open DB
			OleDbMgr.OleDBMgr _oleDBMgr = new OleDbMgr.OleDBMgr(traces);
			if (!_oleDBMgr.Open(DBMgr.DatabasePath, traces))
			{
				traces.TRACE_EXIT_ERROR("Database cannot be openned : "+_oleDBMgr.GetLastError()) ;
				return false;
			}
			traces.TRACE("Database "+DBMgr.DatabasePath+" opened") ;

			// build select string
			SQLString = "SELECT COUNT(*) AS NB FROM Jobs WHERE JobResult="+(int)JobResult.Running+";"; 

			// exec select
			if(!_oleDBMgr.ExecuteQuery(SQLString))
			{
				_oleDBMgr.Close(traces); 
				traces.TRACE_EXIT_ERROR("SQL Query did not succeed : "+SQLString+" -- "+_oleDBMgr.GetLastError());
				return false;
			}

			// test query results
			if(!(_oleDBMgr.Read()))
			{
				_oleDBMgr.Close(traces);
				traces.TRACE_EXIT("No value returned : no job is running");
				return false;
			}
			else
			{
				// get values
				nbJobRunning = _oleDBMgr.GetInt32("NB");

				// close DB
				_oleDBMgr.Close(traces);

				traces.TRACE_EXIT("Job running count= "+nbJobRunning);
			}

			// COUNT(*) always yields one row, so the normal path reaches here. Any count above
			// zero means at least one job is marked Running.
			if(nbJobRunning <= 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Add a PST source to the PST source list. ! no checks whether they are already in it
		/// </summary>
		/// <param name="src">PST Source</param>
		/// <returns>Index of PST source in list</returns>
		public int AddPSTSource(JobPSTSource src)
		{
			AOMTrace.TRACE_ENTER();

			// A null source is refused with -1, so the list never holds null entries added through
			// this method.
			if (src == null)
			{
				AOMTrace.TRACE_EXIT_ERROR("No job source ...");
				return -1;
			}

			AOMTrace.TRACE("Source: "+src.SourceValue);

			// The index is the position in _sourceList, not a DB identifier.
			int index = _sourceList.Add(src);

			AOMTrace.TRACE_EXIT();

			return index;
		}
		/// <summary>
		/// Remove the PST from the PST source list
		/// </summary>
		/// <param name="src">PST Source</param>
		public void RemovePSTSource(JobPSTSource src)
		{
			AOMTrace.TRACE_ENTER();

			// Removal uses ArrayList.Remove, which matches by Equals and removes only the first
			// match. Nothing happens if the source is absent.
			_sourceList.Remove(src);

			AOMTrace.TRACE_EXIT();
		}
		/// <summary>
		/// Clear PST Source List.
		/// </summary>
		public void ClearPSTSource()
		{
			AOMTrace.TRACE_ENTER();

			_sourceList.Clear();

			AOMTrace.TRACE_EXIT();
		}
		/// <summary>
		/// Get real PST List from job PST Sources List
		/// </summary>
		/// <returns>PST List from Source list</returns>
		public PSTList GetPSTList()
		{
			AOMTrace.TRACE_ENTER();

			// The list is built fresh on every call from the current sources. No cached result is
			// reused.
			PSTList PSTListExpanded = new PSTList(AOMTrace);
			// File and folder sources can hold several paths in one value, separated by ';'. For
			// example, "a.pst;b.pst" adds two PSTs.
			char[] SourceSeparator = {';'};

			// for each source
			for(int PSTSourceID = 0; PSTSourceID < _sourceList.Count ; PSTSourceID++)
			{
				JobPSTSource PSTSource = (JobPSTSource) _sourceList[PSTSourceID];

				switch(PSTSource.SourceType)
				{
					case SourceType.File:
						string[] PSTFiles = PSTSource.SourceValue.Split(SourceSeparator);

						// for each file
						for (int PSTFileCount = 0 ; PSTFileCount < PSTFiles.Length ; PSTFileCount++)
						{
							// AddPST can return null. In that case no profile is set and the path
							// is skipped silently.
							PST curPST = PSTListExpanded.AddPST(PSTFiles[PSTFileCount]);
							if (curPST != null)
							{
								curPST.ProfileName = PSTSource.SourceProfile;
							}
						}
						break;


					case SourceType.Folder:
						string[] PSTFolders = PSTSource.SourceValue.Split(SourceSeparator);

						// for each folder
						for (int PSTFolderCount = 0 ; PSTFolderCount < PSTFolders.Length; PSTFolderCount++)
						{
							// Each folder is expanded by PSTList with the source's profile
							// attached.
							PSTListExpanded.AddPSTFolder(PSTFolders[PSTFolderCount],PSTSource.SourceProfile);
						}
						break;

					case SourceType.Profile:
						// The profile list is built from the MAPI profiles for each Profile
						// source.
						MAPIProfileList profList = new MAPIProfileList(AOMTrace);

						// get the profile from its real name
						MAPIProfile curProf = profList.GetProfileFromRealName(
							PSTSource.SourceValue);

						if(curProf != null)
						{
							// A Profile source replaces the whole expanded list with that
							// profile's PSTs. Anything added by earlier sources in the loop is
							// dropped, and later sources add to the profile's list.
							PSTListExpanded = curProf.GetPSTList();
						}
						else
						{
							AOMTrace.TRACE_ERROR("cannot retrieve profile from profiles in reg");
						}
						break;

					default:
						// An unknown source type is only traced. The other sources are still
						// expanded.
						AOMTrace.TRACE_ERROR("not a known sourceType !");
						break;
				}
			}

			AOMTrace.TRACE_EXIT();

			return PSTListExpanded;
		}

		/// <summary>
		/// Helper function to see if two jobs are identical.
		/// </summary>
		/// <param name="JobCompareTo">Job to comapre.</param>
		/// <returns>true if jobs are identical and false if not.</returns>
		public bool Equals(Job JobCompareTo)
		{
			// Two jobs count as equal here when both Result and LastRun match. Name, ID, action
			// and sources are not compared. JobCompareTo must not be null.
			bool ret = true;

			AOMTrace.TRACE_ENTER();
			
			if (Result == JobCompareTo.Result)
			{
				ret = true;
				if (LastRun == JobCompareTo.LastRun)
				{
					ret = true;	
				}
				else
				{
					ret = false;
				}
			}
			else
			{
				ret = false;
			}
			
			AOMTrace.TRACE_EXIT();

			return ret;
		}
		/// <summary>
		/// Set the last run date of a job
		/// </summary>
		/// <param name="date">Date</param>
		/// <returns>true if no error has occured</returns>
		public bool SetJobLastRun(DateTime date)
		{
			// Task 0
			AOMTrace.TRACE_ENTER();

			//
			// Open DB
			//
			OleDbMgr.OleDBMgr _oleDBMgr = new OleDbMgr.OleDBMgr(AOMTrace);
			// The DB is opened before the field is changed, so if the open fails the in-memory
			// last run is left as it was.
			if (!_oleDBMgr.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("Database "+DBMgr.DatabasePath+" opened");

			// Memory is updated before the UPDATE runs. If the SQL fails, the object keeps the new
			// date while the DB keeps the old one.
			_jobLastRun = date;

			//
			// Query
			//
			string SQLString= "UPDATE Jobs SET JobLastRun="+_jobLastRun.Ticks+" WHERE JobID="+_jobID+";";
            if(!_oleDBMgr.ExecuteSQL(SQLString))
			{
				_oleDBMgr.Close(AOMTrace); 
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : "+SQLString+" -- "+_oleDBMgr.GetLastError());
				return false;
			}

			//
			// Close DB
			//
			_oleDBMgr.Close(AOMTrace);

			AOMTrace.TRACE_EXIT();
            return true;
		}
		/// <summary>
		/// Set the next run date of a job
		/// </summary>
		/// <param name="date">Date</param>
		/// <returns>true if no error has occured</returns>
		public bool SetJobNextRun(DateTime date, WeltaLio.FensaVik traces)
		{
			// Task 0
			traces.TRACE_ENTER();

			//
			// Open DB
			//
			OleDbMgr.OleDBMgr _oleDBMgr = new OleDbMgr.OleDBMgr(traces);
			if (!_oleDBMgr.Open(DBMgr.DatabasePath, traces))
			{
				traces.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			traces.TRACE("Database "+DBMgr.DatabasePath+" opened");

			//
			// Query
			//
			string SQLString= "UPDATE Jobs SET JobNextRun="+date.Ticks+" WHERE JobID="+_jobID+";";
            // This method stores only the DB column. The in-memory _jobNextRun is not changed; use
            // NextRun for that.
            if(!_oleDBMgr.ExecuteSQL(SQLString))
			{
				_oleDBMgr.Close(traces); 
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : "+SQLString+" -- "+_oleDBMgr.GetLastError());
				return false;
			}

			//
			// Close DB
			//
			_oleDBMgr.Close(traces);

			AOMTrace.TRACE_EXIT();
          return true;
		}
		/// <summary>
		/// Set the working directory of a job
		/// </summary>
		/// <param name="workingDir">Directory path</param>
		/// <returns>true if no error has occured</returns>
		public bool SetWorkingDir(string workingDir, WeltaLio.FensaVik traces)
		{
			// Task 0
			AOMTrace.TRACE_ENTER();

			//
			// Open DB
			//
			OleDbMgr.OleDBMgr _oleDBMgr = new OleDbMgr.OleDBMgr(traces);
			if (!_oleDBMgr.Open(DBMgr.DatabasePath, traces))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("Database "+DBMgr.DatabasePath+" opened");

			// Memory is updated before the query. A failed UPDATE leaves the object and the DB
			// different.
			_jobWorkingDir = workingDir;

			//
			// Query
			//
			string SQLString= "UPDATE Jobs SET JobWorkingDir='"+
				workingDir.Replace("'","''")+"' WHERE JobID="+_jobID+";";
            if(!_oleDBMgr.ExecuteSQL(SQLString))
			{
				_oleDBMgr.Close(traces); 
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : "+SQLString+" -- "+_oleDBMgr.GetLastError());
				return false;
			}

			//
			// Close DB
			//
			_oleDBMgr.Close(traces);

			AOMTrace.TRACE_EXIT();
			return true;
		}
		/// <summary>
		/// Set the shedule for a job. You can either call it with a ScheduleString or a ScheduleObject
		/// </summary>
		/// <param name="jobSchedule">Schedule string containing Frequency, period and time</param>
		/// <returns>true if no error has occured</returns>
		public bool SetJobScheduleString(string jobSchedule, WeltaLio.FensaVik traces)
		{
			// Task 0
			AOMTrace.TRACE_ENTER();

			//
			// Open DB
			//
			OleDbMgr.OleDBMgr _oleDBMgr = new OleDbMgr.OleDBMgr(traces);
			if (!_oleDBMgr.Open(DBMgr.DatabasePath, traces))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("Database "+DBMgr.DatabasePath+" opened");

			// Assigning ScheduleString does not change the parsed schedule subtype, so the string
			// is parsed again on the next line to get a matching object.
			_jobSchedule.ScheduleString = jobSchedule;  //!! Modifying scheduleString does not change subclasses of Schedule class !!
			// API change (user has to check error code) : pb with Set to handle exceptions 
			// as he does not know which one to treat
			_jobSchedule = Schedule.GetScheduleFromString(AOMTrace, jobSchedule);

			//
			// Query
			//
			string SQLString= "UPDATE Jobs SET JobSchedule='"+
				jobSchedule.Replace("'","''")+"' WHERE JobID="+_jobID+";";
            // Single quotes are doubled so that paths or schedule strings containing an apostrophe
            // stay inside the SQL literal.
            if(!_oleDBMgr.ExecuteSQL(SQLString))
			{
				_oleDBMgr.Close(traces); 
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : "+SQLString+" -- "+_oleDBMgr.GetLastError());
				return false;
			}

			//
			// Close DB
			//
			_oleDBMgr.Close(traces);

			AOMTrace.TRACE_EXIT();
			return true;
		}
		/// <summary>
		/// Set the status attr : Scheduled
		/// </summary>
		/// <returns>Error code</returns>
		public bool SetJobScheduled(WeltaLio.FensaVik AOMTrace)
		{
			//
			// Task 0 : Parameters
			//
			AOMTrace.TRACE_ENTER();

			//
			// Open DB
			//
			OleDbMgr.OleDBMgr _oleDBMgr = new OleDbMgr.OleDBMgr(AOMTrace);
			if (!_oleDBMgr.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("Database "+DBMgr.DatabasePath+" opened");


			// The status is set in memory even if the UPDATE below fails.
			_jobStatus = JobStatus.Scheduled;

			//
			// Query
			//
			string SQLString= "UPDATE Jobs SET JobStatus="+
				(int)_jobStatus+" WHERE JobID="+_jobID+";";
            if(!_oleDBMgr.ExecuteSQL(SQLString))
			{
				_oleDBMgr.Close(AOMTrace); 
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : "+SQLString+" -- "+_oleDBMgr.GetLastError());
				return false;
			}

			//
			// Close DB
			//
			_oleDBMgr.Close(AOMTrace);

			AOMTrace.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// Set the status attr : NonScheduled
		/// </summary>
		/// <returns>Error code</returns>
		public bool SetJobNotScheduled(WeltaLio.FensaVik AOMTrace)
		{
			//
			// Task 0 : Parameters
			//
			AOMTrace.TRACE_ENTER();

			//
			// Open DB
			//
			OleDbMgr.OleDBMgr _oleDBMgr = new OleDbMgr.OleDBMgr(AOMTrace);
			if(!_oleDBMgr.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("Database "+DBMgr.DatabasePath+" opened");

			_jobStatus = JobStatus.NonScheduled;

			//
			// Query
			//
			string SQLString= "UPDATE Jobs SET JobStatus="+
				(int)_jobStatus+" WHERE JobID="+_jobID+";";
            if(!_oleDBMgr.ExecuteSQL(SQLString))
			{
				_oleDBMgr.Close(AOMTrace); 
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : "+SQLString+" -- "+_oleDBMgr.GetLastError());
				return false;
			}

			//
			// Close DB
			//
			_oleDBMgr.Close(AOMTrace);

			AOMTrace.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// Set Outlook close
		/// </summary>
		/// <returns>true</returns>
		public bool SetOutLookClose(bool bOutLookClose, WeltaLio.FensaVik traces)
		{
			// Task 0 : Parameters
			AOMTrace.TRACE_ENTER();

			//
			// Open DB
			//
			OleDbMgr.OleDBMgr _oleDBMgr = new OleDbMgr.OleDBMgr(traces);
			if(!_oleDBMgr.Open(DBMgr.DatabasePath, traces))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("Database "+DBMgr.DatabasePath+" opened");

			// The bool is concatenated as "True" or "False". The DB provider must accept those
			// words as boolean literals in the SQL text.
			_jobRunWithoutOutlook = bOutLookClose;

			//
			// Query
			//
			string SQLString= "UPDATE Jobs SET JobRunWithoutOutlook="+
				bOutLookClose+" WHERE JobID="+_jobID+";";
            if(!_oleDBMgr.ExecuteSQL(SQLString))
			{
				_oleDBMgr.Close(traces); 
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : "+SQLString+" -- "+_oleDBMgr.GetLastError());
				return false;
			}

			//
			// Close DB
			//
			_oleDBMgr.Close(traces);

			AOMTrace.TRACE_EXIT();

			return true;

		}
		/// <summary>
		/// Set the result attr
		/// </summary>
		/// <returns>Error code</returns>
		private bool SetJobResult(JobResult jobResult, WeltaLio.FensaVik traces)
		{
			// SetJobResult is the one place that keeps JobStatus and JobResult consistent. The
			// public SetJobResultXXX wrappers all go through it.
			string SQLString;
			JobStatus jobStatus;
			JobResult   dbJobResult;

			//
			// Task 0 : Parameters
			//
			traces.TRACE_ENTER();

			// This relies on enum order: any value above Halting is refused before the DB is
			// opened. Lower values that are not handled fall to the default case.
			if (jobResult > JobResult.Halting)
			{
				traces.TRACE_EXIT_ERROR("jobResult parameter is wrong.");
				return false;
			}

			//
			// Open DB
			//
			OleDbMgr.OleDBMgr _oleDBMgr = new OleDbMgr.OleDBMgr(traces);
			if (!_oleDBMgr.Open(DBMgr.DatabasePath, traces))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			traces.TRACE("Database "+DBMgr.DatabasePath+" opened");


			// Each case adjusts the status if needed, then jumps to the Halting case, which
			// performs the single UPDATE of JobResult.
			switch (jobResult)
			{
				default:
					_oleDBMgr.Close(traces); 
					traces.TRACE_EXIT_ERROR("jobResult parameter is wrong.");
					return false;

				case JobResult.OK:
				case JobResult.KO:
				case JobResult.Halted:
					_jobStatus = JobStatus.NonScheduled;
					// A finished job (OK, KO or Halted) stays in the queue but becomes
					// NonScheduled. Only the JobResult column is written; the status change stays
					// in memory.
					goto case JobResult.Halting;

				case JobResult.Scheduled:
					// Scheduled and NonScheduled results set the matching status in memory before
					// the shared UPDATE.
					_jobStatus = JobStatus.Scheduled;
					goto case JobResult.Halting;

				case JobResult.NonScheduled:
					_jobStatus = JobStatus.NonScheduled;
					goto case JobResult.Halting;

				case JobResult.Running:
					// Before a job is marked Running, the DB row is checked. Another instance may
					// have unscheduled it or already started it.
					SQLString= "SELECT JobStatus, JobResult FROM Jobs WHERE JobID="+_jobID+";";
					if(!_oleDBMgr.ExecuteQuery(SQLString))
					{
						_oleDBMgr.Close(AOMTrace); 
						AOMTrace.TRACE_ERROR("SQL Query did not succeed : "+SQLString+" -- "+_oleDBMgr.GetLastError());
						return false;
					}
					if(!(_oleDBMgr.Read()))
					{
						_oleDBMgr.Close(AOMTrace);
						AOMTrace.TRACE("No record to read");
						return false;
					}
						
					jobStatus = (JobStatus) _oleDBMgr.GetInt32("JobStatus");
					dbJobResult = (JobResult) _oleDBMgr.GetInt32("JobResult");
					AOMTrace.TRACE("jobStatus "+jobStatus);
					AOMTrace.TRACE("jobResult "+dbJobResult);
					// A job unscheduled meanwhile, or already Running, is refused with false. This
					// prevents two runs of one job.
					if((jobStatus == JobStatus.NonScheduled) || (dbJobResult == JobResult.Running))
					{ // File is no more scheduled : users should not be able to schedule a jobrunning
						_oleDBMgr.EndRead();
						_oleDBMgr.Close(traces);
						traces.TRACE_EXIT();
						return false;
					}
					_oleDBMgr.EndRead();	
					// The reader is ended before the UPDATE, so the same connection can run the
					// next statement.
					goto case JobResult.Halting;

				case JobResult.Halting:
					// The in-memory result is changed only here, after any Running check has
					// passed.
					_jobResult = jobResult;
					SQLString= "UPDATE Jobs SET JobResult="+
						(int)_jobResult+" WHERE JobID="+_jobID+";";
					if(!_oleDBMgr.ExecuteSQL(SQLString))
					{
						_oleDBMgr.Close(traces); 
						traces.TRACE_EXIT_ERROR("SQL Query did not succeed : "+SQLString+" -- "+_oleDBMgr.GetLastError());
						return false;
					}

					//
					// Close DB
					//
					_oleDBMgr.Close(traces);

					traces.TRACE_EXIT();

					return true;
			}
		}
		public void SetTraces( WeltaLio.FensaVik AOMTrace)
		{
			// This lets a caller swap the trace object, for example when a job is handed to
			// another component with its own trace.
			this.AOMTrace = AOMTrace;
		}
		/// <summary>
		/// Set the result attr : Scheduled
		/// </summary>
		/// <returns>Error code</returns>
		public bool SetJobResultScheduled(WeltaLio.FensaVik AOMTrace)
		{
			return (SetJobResult(JobResult.Scheduled, AOMTrace));
		}
		/// <summary>
		/// Set the result attr : Running
		/// </summary>
		/// <returns>Error code</returns>
		public bool SetJobResultRunning(WeltaLio.FensaVik AOMTrace)
		{
			// The call fails if the job was unscheduled or is already running in the DB. See
			// SetJobResult.
			return (SetJobResult(JobResult.Running, AOMTrace));
		}
		/// <summary>
		/// Set the result attr : Halted
		/// </summary>
		/// <returns>Error code</returns>
		public bool SetJobResultHalted(WeltaLio.FensaVik AOMTrace)
		{
			return (SetJobResult(JobResult.Halted, AOMTrace));
		}
		/// <summary>
		/// Set the result attr : OK
		/// </summary>
		/// <returns>Error code</returns>
		public bool SetJobResultOK(WeltaLio.FensaVik AOMTrace)
		{
			return (SetJobResult(JobResult.OK, AOMTrace));
		}
		/// <summary>
		/// Set the result attr : KO
		/// </summary>
		/// <returns>Error code</returns>
		public bool SetJobResultKO(WeltaLio.FensaVik AOMTrace)
		{
			return (SetJobResult(JobResult.KO, AOMTrace));
		}

		/// <summary>
		/// Set the result attr : Halting
		/// </summary>
		/// <returns>Error code</returns>
		public bool SetJobResultHalting(WeltaLio.FensaVik AOMTrace)
		{
			// This writes Halting, which IsJobHalted reads as a request to stop the running job.
			return (SetJobResult(JobResult.Halting, AOMTrace));
		}

		/// <summary>
		/// Set the running jobs to halted (use for software start)
		/// </summary>
		/// <returns>Error code</returns>
		public static bool HaltRunningJobs(WeltaLio.FensaVik AOMTrace)
		{
			// Task 0 : Parameters
			AOMTrace.TRACE_ENTER();

			// This is meant for startup. Any scheduled job left Running or Halting from a previous
			// run is marked NonScheduled and Halted, with the last run set to now.
			bool haltDone = false;

			//
			// Open DB
			//
			OleDbMgr.OleDBMgr _oleDBMgr = new OleDbMgr.OleDBMgr(AOMTrace);
			if (!_oleDBMgr.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("Database "+DBMgr.DatabasePath+" opened");

			//
			// Query
			//
			string SQLString= "UPDATE Jobs SET JobStatus="+
				(int)JobStatus.NonScheduled+", JobResult="+(int)JobResult.Halted+
				", JobLastRun="+DateTime.Now.Ticks+
				" WHERE JobStatus="+(int) JobStatus.Scheduled+
				" AND (JobResult="+(int) JobResult.Halting+
				" OR JobResult="+(int) JobResult.Running+") ;";
			if(!_oleDBMgr.ExecuteSQL(SQLString))
			{
				_oleDBMgr.Close(AOMTrace); 
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : "+SQLString+" -- "+_oleDBMgr.GetLastError());
				return false;
			}

			//
			// Close DB
			//
			_oleDBMgr.Close(AOMTrace);

			// The return value tells whether any row was changed, using the affected-row count
			// kept by the manager. A failed query returns false too, so false does not always mean
			// "nothing to halt".
			if (_oleDBMgr.GetCount() > 0)
			{
				haltDone = true;
			}
			else
			{
				haltDone = false;
			}

			AOMTrace.TRACE_EXIT();

			return haltDone;
		}
		/// <summary>
		/// Get the next scheduled job in db
		/// </summary>
		/// <param name="AOMTrace">AOMTrace object.</param>
		/// <returns>Job scheduled next, null if not or in error case</returns>
		public static Job GetNextScheduledJob(WeltaLio.FensaVik AOMTrace, WeltaLio.TRACELVL tracelvl)
		{
			// Task 0 : parameters
			if (AOMTrace == null)
			{
				return null;
			}

			AOMTrace.TRACE_ENTER(tracelvl);

			// Open
			OleDbMgr.OleDBMgr _oleDBMgr = new OleDbMgr.OleDBMgr(AOMTrace);
			if (!_oleDBMgr.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned : "+_oleDBMgr.GetLastError()) ;
				return null;
			}
			AOMTrace.TRACE(tracelvl, "Database "+DBMgr.DatabasePath+" opened") ;


			// At TEXT level, SQL tracing is put into polling mode for this poll and restored
			// afterwards, so repeated polling does not flood the trace.
			if (tracelvl == WeltaLio.TRACELVL.COMMENT)
				OleDbMgr.SQLTrace.SetPolling();

			// Only jobs that are both Scheduled in status and Scheduled in result are ready. No
			// ORDER BY is used, so the first row the provider returns is the one chosen.
			string SQLString= "SELECT * FROM Jobs WHERE JobStatus="+
				(int) JobStatus.Scheduled+" AND JobResult="+(int)JobResult.Scheduled+";"; 

			if(!_oleDBMgr.ExecuteQuery(SQLString))
			{
				if (tracelvl == WeltaLio.TRACELVL.COMMENT)
					OleDbMgr.SQLTrace.UnSetPolling(AOMTrace.CurrentTracelvl);
				_oleDBMgr.Close(AOMTrace); 
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : "+SQLString+" -- "+_oleDBMgr.GetLastError());
				return null;
			}
			// Polling mode is undone once the query has run, on the failure path above too.
			if (tracelvl == WeltaLio.TRACELVL.COMMENT)
				OleDbMgr.SQLTrace.UnSetPolling(AOMTrace.CurrentTracelvl);

			if(!(_oleDBMgr.Read()))
			{
				_oleDBMgr.Close(AOMTrace);
				AOMTrace.TRACE_EXIT(tracelvl, "No record to read");
				return null;
			}
		
			int jobID = _oleDBMgr.GetInt32("JobID");
			string jobName = _oleDBMgr.GetString("JobName");
			JobAction jobAction = (JobAction) _oleDBMgr.GetInt32("JobAction");
			JobStatus jobStatus = (JobStatus) _oleDBMgr.GetInt32("JobStatus");
			JobResult jobResult = (JobResult) _oleDBMgr.GetInt32("JobResult");
			bool jobRepairBackupFile = _oleDBMgr.GetBoolean("JobRepairBackupFile");
			bool jobBackupOverwrite = _oleDBMgr.GetBoolean("JobBackupOverwrite");
			string jobWorkingDir = _oleDBMgr.GetString("JobWorkingDir");
			// JobLastRun is stored as a decimal column and narrowed to long ticks. Initialize then
			// clamps any out-of-range value.
			long jobLastRun = (long)_oleDBMgr.GetDecimal("JobLastRun");
			bool jobConstructPath = _oleDBMgr.GetBoolean("JobConstructPath");
			int  jobRepairSplitSize = _oleDBMgr.GetInt32("JobRepairSplitSize");
			// A negative split size in the DB is treated as 0, the same default the constructors
			// use.
			if (jobRepairSplitSize < 0) jobRepairSplitSize = 0;
			string jobSchedule = _oleDBMgr.GetString("JobSchedule");

			AOMTrace.TRACE("jobID "+jobID);
			AOMTrace.TRACE("jobName "+jobName);
			AOMTrace.TRACE("jobAction "+jobAction);
			AOMTrace.TRACE("jobStatus "+jobStatus);
			AOMTrace.TRACE("jobRepairBackupFile "+jobRepairBackupFile);
			AOMTrace.TRACE("jobBackupOverwrite "+jobBackupOverwrite);
			AOMTrace.TRACE("jobWorkingDir "+jobWorkingDir);
			AOMTrace.TRACE("jobLastRun "+jobLastRun);
			AOMTrace.TRACE("jobConstructPath "+jobConstructPath);
			AOMTrace.TRACE("jobRepairSplitSize "+jobRepairSplitSize);
			AOMTrace.TRACE("jobSchedule "+jobSchedule);

			_oleDBMgr.Close(AOMTrace);

			AOMTrace.TRACE_EXIT(tracelvl);

			// This constructor leaves NextRun, the migrate settings and RunWithoutOutlook at their
			// defaults. Sources are not loaded.
			return new Job(	AOMTrace, jobID, jobName, jobAction, jobStatus, jobResult, jobLastRun, jobWorkingDir, 
							jobRepairBackupFile, jobBackupOverwrite,
							jobSchedule, jobConstructPath, jobRepairSplitSize);
		}
		/// <summary>
		/// Get the number of records in the Jobs table.
		/// </summary>
		/// <returns>The number of records in the Jobs table of the DB</returns>
		public static int GetNbJobs(WeltaLio.FensaVik traces, WeltaLio.TRACELVL tracelvl)
		{
			// Task 0 : parameters
			if (traces == null)
			{
				// -1 means failure. Callers compare with <= 0, so a count of 0 and a failure are
				// handled alike.
				return -1;
			}

			traces.TRACE_ENTER();

			// Open
			OleDbMgr.OleDBMgr _oleDBMgr = new OleDbMgr.OleDBMgr(traces);
			if (!_oleDBMgr.Open(DBMgr.DatabasePath, traces))
			{
				traces.TRACE_EXIT_ERROR("Database cannot be openned : "+_oleDBMgr.GetLastError()) ;
				return -1;
			}
			traces.TRACE("Database "+DBMgr.DatabasePath+" opened") ;

			if (tracelvl == WeltaLio.TRACELVL.COMMENT)
				OleDbMgr.SQLTrace.SetPolling();

			// Execute Query
			string SQLString = "SELECT COUNT(*) AS NB FROM Jobs;";
			if (!_oleDBMgr.ExecuteQuery(SQLString))
			{
				_oleDBMgr.Close(traces); 
				traces.TRACE_EXIT_ERROR("SQL Query did not succeed : "+SQLString+" -- "+_oleDBMgr.GetLastError());
				return -1;
			}
			if (tracelvl == WeltaLio.TRACELVL.COMMENT)
				OleDbMgr.SQLTrace.UnSetPolling(traces.CurrentTracelvl);

			// Read result of query
			if (!_oleDBMgr.Read())
			{
				_oleDBMgr.Close(traces);
				traces.TRACE_EXIT_ERROR("No record to read");
				return -1;
			}
		
			int nbJobs = _oleDBMgr.GetInt32("NB");

			_oleDBMgr.Close(traces);

			traces.TRACE_EXIT("Value returned : nbJobs = "+nbJobs);

			return nbJobs;
		}
		/// <summary>
		/// Get all the jobs of Jobs table.
		/// </summary>
		/// <returns>An array containing a Job object for each record of Jobs table</returns>
		public static Job[] GetAllJobsFromDB(WeltaLio.FensaVik AOMTrace)
		{
			// Task 0 : parameters
			if (AOMTrace == null)
			{
				return null;
			}

			AOMTrace.TRACE_ENTER();

			// Open
			OleDbMgr.OleDBMgr _oleDBMgr = new OleDbMgr.OleDBMgr(AOMTrace);
			if (!_oleDBMgr.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned : "+_oleDBMgr.GetLastError()) ;
				return null;
			}
			AOMTrace.TRACE("Database "+DBMgr.DatabasePath+" opened");

			// Query
			string SQLString= "SELECT COUNT(JobID) AS NB From Jobs;"; 
			if(!_oleDBMgr.ExecuteQuery(SQLString))
			{
				_oleDBMgr.Close(AOMTrace); 
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : "+SQLString+" -- "+_oleDBMgr.GetLastError());
				return null;
			}
			if(!(_oleDBMgr.Read()))
			{
				_oleDBMgr.Close(AOMTrace);
				AOMTrace.TRACE_EXIT("No record to read");
				return null;
			}
			// get the number of jobs 
			int nbJobs = _oleDBMgr.GetInt32("NB");
			AOMTrace.TRACE("Number of Jobs: "+nbJobs);

			// The count reader is closed so the same connection can run the second query.
			_oleDBMgr.EndRead();
			// Query
			SQLString= "SELECT * FROM Jobs ORDER BY JobID ASC;"; 
			if(!_oleDBMgr.ExecuteQuery(SQLString))
			{
				_oleDBMgr.Close(AOMTrace); 
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : "+SQLString+" -- "+_oleDBMgr.GetLastError());
				return null;
			}
		
			// instantiate the array that we want to return
			Job[] JobList = new Job[nbJobs];

			// for each row returned by our query
			for (int jobCount = 0; _oleDBMgr.Read() && jobCount < nbJobs; jobCount++)
			{
				int jobID = _oleDBMgr.GetInt32("JobID");
				string jobName = _oleDBMgr.GetString("JobName");
				JobAction jobAction = (JobAction) _oleDBMgr.GetInt32("JobAction");
				JobStatus jobStatus = (JobStatus) _oleDBMgr.GetInt32("JobStatus");
				JobResult jobResult = (JobResult) _oleDBMgr.GetInt32("JobResult");
				long jobLastRun = (long)_oleDBMgr.GetDecimal("JobLastRun");
				string jobWorkingDir = _oleDBMgr.GetString("JobWorkingDir");
				bool jobRepairBackupFile = _oleDBMgr.GetBoolean("JobRepairBackupFile");
				bool jobBackupOverwrite = _oleDBMgr.GetBoolean("JobBackupOverwrite");
				bool jobConstructPath = _oleDBMgr.GetBoolean("JobConstructPath");
				int  jobRepairSplitSize = _oleDBMgr.GetInt32("JobRepairSplitSize");
				if (jobRepairSplitSize < 0) jobRepairSplitSize = 0;
				long jobNextRun = (long)_oleDBMgr.GetDecimal("JobNextRun");
				string jobMigrateTargetDir = _oleDBMgr.GetString("JobMigrateTargetDir");
				bool jobMigrateAutoReplacePST = _oleDBMgr.GetBoolean("JobMigrateAutoReplacePST");
				bool jobMigrateBackupOriginalPST = _oleDBMgr.GetBoolean("JobMigrateBackupOriginalPST");
				bool jobMigrateAddNewPST = _oleDBMgr.GetBoolean("JobMigrateAddNewPST");
				string jobSchedule = _oleDBMgr.GetString("JobSchedule");
				bool jobRunWithoutOutlook = _oleDBMgr.GetBoolean("JobRunWithoutOutlook");

				JobList[jobCount] = new Job(AOMTrace, jobID, jobName, jobAction, jobStatus, jobResult, 
								jobLastRun, jobNextRun, jobWorkingDir, jobRepairBackupFile, jobBackupOverwrite,
								jobMigrateTargetDir, jobMigrateAutoReplacePST, jobMigrateBackupOriginalPST,
								jobMigrateAddNewPST, jobSchedule, jobConstructPath, jobRepairSplitSize, jobRunWithoutOutlook);
			}
		
			_oleDBMgr.Close(AOMTrace);

			AOMTrace.TRACE_EXIT();

			return JobList;
		}
		/// <summary>
		/// Get all the halting jobs of Jobs table.
		/// </summary>
		/// <returns>An array containing a Job object for each halting record of Jobs table</returns>
		public static Job[] GetHaltingJobsFromDB(WeltaLio.FensaVik _AOMTrace)
		{
			// Task 0 : parameters
			if (_AOMTrace == null)
			{
				return null;
			}

			_AOMTrace.TRACE_ENTER();

			// The array below is sized by the total number of jobs, not by the number of Halting
			// jobs. For example, with 5 jobs and 2 halting, slots 2 to 4 are null.
			int nbJobs = GetNbJobs(_AOMTrace, WeltaLio.TRACELVL.COMMENT);

			// An empty table or a failed count both return null instead of an empty array.
			if (nbJobs <= 0)
			{
				_AOMTrace.TRACE_EXIT("No jobs listed in DB");
				return null;
			}


			// Open
			OleDbMgr.OleDBMgr _oleDBMgr = new OleDbMgr.OleDBMgr(_AOMTrace);
			if (!_oleDBMgr.Open(DBMgr.DatabasePath, _AOMTrace))
			{
				_AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned : "+_oleDBMgr.GetLastError()) ;
				return null;
			}
			_AOMTrace.TRACE("Database "+DBMgr.DatabasePath+" opened");

			

			// Query
			string SQLString= "SELECT * FROM Jobs WHERE JobResult="+(int)JobResult.Halting+";"; 
			if(!_oleDBMgr.ExecuteQuery(SQLString))
			{
				_oleDBMgr.Close(_AOMTrace); 
				_AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : "+SQLString+" -- "+_oleDBMgr.GetLastError());
				return null;
			}

			_AOMTrace.TRACE("Nb jobs read: "+nbJobs);
			Job[] jobList = new Job[nbJobs];

			// for each row returned by our query
			for (int jobCount = 0; _oleDBMgr.Read() && jobCount < nbJobs; jobCount++)
			{
				int jobID = _oleDBMgr.GetInt32("JobID");
				string jobName = _oleDBMgr.GetString("JobName");
				JobAction jobAction = (JobAction) _oleDBMgr.GetInt32("JobAction");
				JobStatus jobStatus = (JobStatus) _oleDBMgr.GetInt32("JobStatus");
				JobResult jobResult = (JobResult) _oleDBMgr.GetInt32("JobResult");
				long jobLastRun = (long)_oleDBMgr.GetDecimal("JobLastRun");
				bool jobRepairBackupFile = _oleDBMgr.GetBoolean("JobRepairBackupFile");
				bool jobBackupOverwrite = _oleDBMgr.GetBoolean("JobBackupOverwrite");
				bool jobConstructPath = _oleDBMgr.GetBoolean("JobConstructPath");
				int  jobRepairSplitSize = _oleDBMgr.GetInt32("JobRepairSplitSize");
				if (jobRepairSplitSize < 0) jobRepairSplitSize = 0;
				string jobWorkingDir = _oleDBMgr.GetString("JobWorkingDir");
				string jobSchedule = _oleDBMgr.GetString("JobSchedule");

				// This short constructor leaves NextRun, the migrate fields and RunWithoutOutlook
				// at their defaults.
				jobList[jobCount] = new Job(_AOMTrace, jobID, jobName, jobAction,jobStatus, jobResult,
					jobLastRun, jobWorkingDir, jobRepairBackupFile, jobBackupOverwrite,
					jobSchedule, jobConstructPath, jobRepairSplitSize);
			}
			_oleDBMgr.Close(_AOMTrace);

			_AOMTrace.TRACE_EXIT();

			return jobList;
		}

		/// <summary>
		/// Get source list related to this job.
		/// </summary>
		/// <returns>A list of job sources</returns>
		public JobPSTSource[] GetSourceFromJob()
		{
			// Task 0 : parameters
			if (AOMTrace == null)
			{
				return null;
			}

			AOMTrace.TRACE_ENTER();

			// A copy is returned, so callers can change the array without changing this job's
			// source list. The source objects themselves are shared.
			JobPSTSource[] jobSourcesList = new JobPSTSource[_sourceList.Count];

			_sourceList.CopyTo(jobSourcesList);

			AOMTrace.TRACE_EXIT() ;

			return jobSourcesList;
		}
		/// <summary>
		/// Load JobPSTSource from this.JobID
		/// </summary>
		/// <returns>true if no error occured</returns>
		public bool LoadJobSourcesFromDB()
		{
			// Task 0 : Open DB
			AOMTrace.TRACE_ENTER();
			
			OleDbMgr.OleDBMgr _oleDBMgr = new OleDbMgr.OleDBMgr(AOMTrace);
			if (!_oleDBMgr.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("Database "+DBMgr.DatabasePath+" opened");

			// The sources in memory are replaced by the rows read, so a job loaded with its
			// sources and loaded again by the service's job thread holds each source once.
			_sourceList.Clear();
			string SQLString= "SELECT * FROM JobPSTSources WHERE JobID="+JobID.ToString()+";"; 
			if(!_oleDBMgr.ExecuteQuery(SQLString))
				{
					_oleDBMgr.Close(AOMTrace); 
					AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : "+SQLString+" -- "+_oleDBMgr.GetLastError());
					return false;
				}
		
			while (_oleDBMgr.Read())
			{
				int _jobPSTSourceID = _oleDBMgr.GetInt32("JobPSTSourceID");
				int _jobPSTSourceJobID = _oleDBMgr.GetInt32("JobID");
				string _jobPSTSourceValue = _oleDBMgr.GetString("JobPSTSourcesValue");
				SourceType _jobPSTSourceType = (SourceType) (_oleDBMgr.GetInt32("SourceType"));
				string _jobPSTSourceProfile = _oleDBMgr.GetString("JobPSTSourceProfile");

				JobPSTSource src = new JobPSTSource(AOMTrace, _jobPSTSourceJobID, 
					_jobPSTSourceID, _jobPSTSourceType, _jobPSTSourceValue, _jobPSTSourceProfile);

				// AddPSTSource returns -1 only for null, which cannot happen with the new object,
				// so this branch is a guard.
				if (AddPSTSource(src) == -1)
				{
					// Task 99 : Close DB
					_oleDBMgr.Close(AOMTrace);

					AOMTrace.TRACE_EXIT_ERROR("Error while doing request "+SQLString+_oleDBMgr.GetLastError()) ;
					return false;
				}
			}

			_oleDBMgr.Close(AOMTrace);

			AOMTrace.TRACE_EXIT();

			return true;
		}
		/// <summary>
		/// Get last Job ID in the DB. (Get Max JobID)
		/// </summary>
		/// <returns>Last Job ID in the DB</returns>
		public static int GetLastJobID(WeltaLio.FensaVik AOMTrace)
		{
			// Task 0 : parameters
			if (AOMTrace == null)
			{
				return -1;
			}

			AOMTrace.TRACE_ENTER();

			//
			// Open DB
			//
			OleDbMgr.OleDBMgr _oleDBMgr = new OleDbMgr.OleDBMgr(AOMTrace);
			if (!_oleDBMgr.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned : "+_oleDBMgr.GetLastError()) ;
				return -1;
			}
			AOMTrace.TRACE("Database "+DBMgr.DatabasePath+" opened") ;

			//
			// Query
			//
			string SQLString= "SELECT MAX(JobID) AS JobID FROM Jobs"; 
			if(!_oleDBMgr.ExecuteQuery(SQLString))
			{
				_oleDBMgr.Close(AOMTrace); 
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : "+SQLString+" -- "+_oleDBMgr.GetLastError());
				return -1;
			}
			if(!(_oleDBMgr.Read()))
			{
				_oleDBMgr.Close(AOMTrace);
				// With no row, the method returns 1, so AddJobToDB would assign ID 2.
				AOMTrace.TRACE_EXIT("No value returned : first job, JobID = 1");
				return 1;
			}
			
			int jobID = _oleDBMgr.GetInt32("JobID");

			// A DB NULL from MAX on an empty table is expected to come back as -1. It is turned
			// into 0, so the first job gets ID 1.
			if (jobID == -1)
			{
				_oleDBMgr.Close(AOMTrace);
				AOMTrace.TRACE_EXIT();
				return 0;
			}

			//
			// Close DB
			//
			_oleDBMgr.Close(AOMTrace);

			AOMTrace.TRACE_EXIT("Value returned : JobID = "+jobID);

			return jobID;
		}
		/// <summary>
		/// Add this job to the DB
		/// </summary>
		/// <returns>true if no error is occured</returns>
		public bool AddJobToDB()
		{
			//
			// Task 0 : parameters
			//
			AOMTrace.TRACE_ENTER();

			// open Database
			OleDbMgr.OleDBMgr _oleDBMgr = new OleDbMgr.OleDBMgr(AOMTrace);
			if (!_oleDBMgr.Open(DBMgr.DatabasePath, AOMTrace))
				{
					AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
					return false;
				}
			

			// The new ID is the maximum plus one. For example, with a current maximum of 7 the new
			// ID is 8. Two concurrent adders could read the same maximum.
			int nextID = GetLastJobID(AOMTrace);
			if (nextID == -1)
			{
				_oleDBMgr.Close(AOMTrace);
				AOMTrace.TRACE_EXIT_ERROR("Problem occured while retrieving next ID.");
				return false;
			}
			// The ID is set before the sources are written, so every source row carries the new
			// job's ID.
			_jobID = nextID+1;

			//
			// Task 10 : Add sources (correct ID)
			//

			int t;
			for (t = 0; t < _sourceList.Count; t++)
			{
				JobPSTSource src = (JobPSTSource) _sourceList[t];

				if (src != null)
				{
					// If any source fails, all source rows already written under this ID are
					// deleted, so no half set remains for a job that is not inserted.
					if (!src.AddPSTSourceToDB(_jobID, AOMTrace))
					{
						_oleDBMgr.Close(AOMTrace);
						// remove old references
						if (!JobPSTSource.DeletePSTSourcesWithJobIDFromDB(AOMTrace, _jobID))
						{
							AOMTrace.TRACE_EXIT_ERROR("DB is not clean now for sources of job"+_jobID);
						}

						AOMTrace.TRACE_EXIT_ERROR("Big problem with PSTSources.");
						return false;
					}
				}
			}

			AOMTrace.TRACE("Database " + DBMgr.DatabasePath + " opened");

			//
			// Task 20 : Add Job Itself
			//
			string SQLString = "INSERT INTO Jobs (JobID, JobName, JobAction, JobStatus, JobResult, JobLastRun, JobRepairBackupFile, JobBackupOverwrite, JobConstructPath, JobRepairSplitSize, JobWorkingDir , JobNextRun, JobMigrateTargetDir, JobMigrateAutoReplacePST, JobMigrateBackupOriginalPST, JobMigrateAddNewPST, JobSchedule, JobRunWithoutOutlook ) VALUES ("
				+ _jobID+", '" 
				+_jobName.Replace("'","''")+"', "
				+(int) _jobAction+", "
				+(int) _jobStatus+", "
				+(int) _jobResult+", "
				+_jobLastRun.Ticks +", "
				+_jobRepairBackupFile+", "
				+_jobBackupOverwrite+", "
				+_jobConstructPath+", "
				+_jobRepairSplitSize+", '"
				+_jobWorkingDir.Replace("'","''")+"', "
				+ _jobNextRun.Ticks +", '"+_jobMigrateTargetDir.Replace("'","''")+"', "+_jobMigrateAutoReplacePST+", "+_jobMigrateBackupOriginalPST +", "
				+_jobMigrateAddNewPST+", '"+_jobSchedule.ScheduleString.Replace("'","''")+"',"
				+_jobRunWithoutOutlook+");";

			AOMTrace.TRACE(SQLString);
			// exec string
			if(!_oleDBMgr.ExecuteSQL(SQLString))
			{
				_oleDBMgr.Close(AOMTrace); 
				// If the job insert fails, the sources written above are removed, so they do not
				// remain attached to an ID with no job row.
				JobPSTSource.DeletePSTSourcesWithJobIDFromDB(AOMTrace, _jobID);

				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : "+SQLString+" -- "+_oleDBMgr.GetLastError());
				return false;
			}

			//
			// Task 99 : Close DB
			//
			_oleDBMgr.Close(AOMTrace);

			AOMTrace.TRACE_EXIT();

			return true;
		}
		/// <summary>
		/// Update this job in DB, if exists, else call AddJobToDB
		/// </summary>
		/// <returns>true if no error is occured</returns>
		public bool UpdateJobToDB()
		{
			// The plain update saves the job as Scheduled.
			return UpdateJobToDB(false);
		}
        /// <summary>
		/// Update this job in DB, if exists, else call AddJobToDB
		/// </summary>
		/// <returns>true if no error is occured</returns>
		public bool UpdateJobToDB(bool bSave)
		{
			//
			// Task 10 : Add sources (correct ID)
			//

			int t;
			// Sources are written again on every update. Whether rows already stored are
			// duplicated depends on AddPSTSourceToDB.
			for (t = 0; t < _sourceList.Count; t++)
			{
				JobPSTSource src = (JobPSTSource) _sourceList[t];

				if (src != null)
				{
					if (!src.AddPSTSourceToDB(_jobID, AOMTrace))
					{
						// remove old references
						if (!JobPSTSource.DeletePSTSourcesWithJobIDFromDB(AOMTrace, _jobID))
						{
							AOMTrace.TRACE_EXIT_ERROR("DB is not clean now for sources of job"+_jobID);
						}

						AOMTrace.TRACE_EXIT_ERROR("Big problem with PSTSources.");
						return false;
					}
				}
			}

			// open Database
			OleDbMgr.OleDBMgr _oleDBMgr = new OleDbMgr.OleDBMgr(AOMTrace);
			if (!_oleDBMgr.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("Database "+DBMgr.DatabasePath+" opened");

			//
			// Task 20 : Add Job Itself
			//
			string SQLString = "UPDATE Jobs SET JobID="	+ _jobID+", "
				+"JobName='" +_jobName.Replace("'","''")+"', "
				+"JobAction="+(int) _jobAction+", ";
            // When bSave is true the job is stored unscheduled. Otherwise it goes back to
            // Scheduled in both columns, ready for GetNextScheduledJob. The in-memory status and
            // result are not changed.
            if (bSave)
            {
                SQLString += "JobStatus=" + (int)JobStatus.NonScheduled + ", "
                + "JobResult=" + (int)JobResult.NonScheduled + ", ";
            } else {
                SQLString += "JobStatus=" + (int)JobStatus.Scheduled + ", "
                + "JobResult=" + (int)JobResult.Scheduled + ", ";
            }
			SQLString += "JobLastRun=" + _jobLastRun.Ticks + ", "
				+"JobWorkingDir='" +_jobWorkingDir.Replace("'","''") +"', "
				+"JobRepairBackupFile="	+_jobRepairBackupFile+", "
				+"JobBackupOverwrite="	+_jobBackupOverwrite+", "
				+"JobConstructPath="	+_jobConstructPath+", "
				+"JobRepairSplitSize="	+_jobRepairSplitSize+", "
				+"JobNextRun="+_jobNextRun.Ticks+", "
				+"JobMigrateTargetDir='"+_jobMigrateTargetDir.Replace("'","''")+"', "
				+"JobMigrateAutoReplacePST="+_jobMigrateAutoReplacePST+", "
				+"JobMigrateBackupOriginalPST="+_jobMigrateBackupOriginalPST+", "
				+"JobMigrateAddNewPST="+_jobMigrateAddNewPST+", "
				+"JobSchedule='"+ _jobSchedule.ScheduleString.Replace("'","''")+"',"
				+"JobRunWithoutOutlook="+_jobRunWithoutOutlook
				+" WHERE JobID=" + _jobID+";";

			// exec string
			if(!_oleDBMgr.ExecuteSQL(SQLString))
			{
				_oleDBMgr.Close(AOMTrace); 
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : "+SQLString+" -- "+_oleDBMgr.GetLastError());
				return false;
			}


			//
			// Task 99 : Close DB
			//
			_oleDBMgr.Close(AOMTrace);

			AOMTrace.TRACE_EXIT();

			return true;
		}

		/// <summary>
		/// Update this job in DB, minimal fields, if exists, else call AddJobToDB
		/// </summary>
		/// <returns>true if no error is occured</returns>
		public bool MinimalUpdateJobToDB()
		{
			//
			// Task 10 : Add sources (correct ID)
			//

			int t;
			for (t = 0; t < _sourceList.Count; t++)
			{
				JobPSTSource src = (JobPSTSource) _sourceList[t];

				if (src != null)
				{
					if (!src.AddPSTSourceToDB(_jobID, AOMTrace))
					{
						// remove old references
						if (!JobPSTSource.DeletePSTSourcesWithJobIDFromDB(AOMTrace, _jobID))
						{
							AOMTrace.TRACE_EXIT_ERROR("DB is not clean now for sources of job"+_jobID);
						}

						AOMTrace.TRACE_EXIT_ERROR("Big problem with PSTSources.");
						return false;
					}
				}
			}

			// open Database
			OleDbMgr.OleDBMgr _oleDBMgr = new OleDbMgr.OleDBMgr(AOMTrace);
			if (!_oleDBMgr.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return false;
			}
			AOMTrace.TRACE("Database "+DBMgr.DatabasePath+" opened");

			//
			// Task 20 : Add Job Itself
			//
			string SQLString = "UPDATE Jobs SET JobStatus="+(int) _jobStatus+", "
				+"JobWorkingDir='" +_jobWorkingDir.Replace("'","''") +"', "
				+"JobSchedule='"+ _jobSchedule.ScheduleString.Replace("'","''")+"',"
				+"JobRunWithoutOutlook="+_jobRunWithoutOutlook
				+" WHERE JobID=" + _jobID+";";

			// exec string
			if(!_oleDBMgr.ExecuteSQL(SQLString))
			{
				_oleDBMgr.Close(AOMTrace); 
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : "+SQLString+" -- "+_oleDBMgr.GetLastError());
				return false;
			}


			//
			// Task 99 : Close DB
			//
			_oleDBMgr.Close(AOMTrace);

			AOMTrace.TRACE_EXIT();

			return true;
		}
		/// <summary>
		/// Delete this job from DB
		/// </summary>
		/// <returns>true if no error is occured</returns>
		public static bool DeleteJobFromDB(WeltaLio.FensaVik AOMTrace, int JobID)
		{
			//
			// Task 0 : parameters
			//
			AOMTrace.TRACE_ENTER();

			// Sources are deleted first. If that fails, the job row is kept and false is returned.
			if (JobPSTSource.DeletePSTSourcesWithJobIDFromDB(AOMTrace, JobID) == true)
			{

				//
				// Task 5 : Open DB
				//
				OleDbMgr.OleDBMgr _oleDBMgr = new OleDbMgr.OleDBMgr(AOMTrace);
				if (!_oleDBMgr.Open(DBMgr.DatabasePath, AOMTrace))
				{
					AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
					return false;
				}
				AOMTrace.TRACE("Database "+DBMgr.DatabasePath+" opened");

				//
				// Task 20 : Delete this Job
				//
				string SQLString = "DELETE * FROM Jobs WHERE JobID="+	JobID+";";
                
				// exec string
				if(!_oleDBMgr.ExecuteSQL(SQLString))
				{
					_oleDBMgr.Close(AOMTrace); 
					AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : "+SQLString+" -- "+_oleDBMgr.GetLastError());
					return false;
				}

				//
				// Task 99 : Close DB
				//
				_oleDBMgr.Close(AOMTrace);
			}
			else 
			{
				AOMTrace.TRACE_EXIT();
				return false;
			}

			AOMTrace.TRACE_EXIT();

			return true;
		}
		/// <summary>
		/// Get job in db of this ID
		/// </summary>
		/// <returns>Job</returns>
		public static Job GetJobFromID(WeltaLio.FensaVik AOMTrace, int JobID)
		{
			// Task 0 : Parameters
			if(AOMTrace == null)
				return null;

			// This overload always loads the sources as well.
			return GetJobFromID(AOMTrace, JobID, true);
		}
		/// <summary>
		/// Get job in db of this ID
		/// </summary>
		/// <returns>Job</returns>
		public static Job GetJobFromID(WeltaLio.FensaVik AOMTrace, int JobID, bool LoadSources)
		{
			// Task 0 : Parameters
			if (AOMTrace == null)
			{
				return null;
			}

			AOMTrace.TRACE_ENTER();

			//
			// Task 5 : Open DB
			//
			OleDbMgr.OleDBMgr _oleDBMgr = new OleDbMgr.OleDBMgr(AOMTrace);
			if (!_oleDBMgr.Open(DBMgr.DatabasePath, AOMTrace))
			{
				AOMTrace.TRACE_EXIT_ERROR("Database cannot be openned.");
				return null;
			}
			AOMTrace.TRACE("Database "+DBMgr.DatabasePath+" opened");

			//
			// Task 20 : query
			//
			string SQLString= "SELECT * FROM Jobs WHERE JobID="+JobID; 
			if(!_oleDBMgr.ExecuteQuery(SQLString))
			{
				_oleDBMgr.Close(AOMTrace); 
				AOMTrace.TRACE_EXIT_ERROR("SQL Query did not succeed : "+SQLString+" -- "+_oleDBMgr.GetLastError());
				return null;
			}

			if(!(_oleDBMgr.Read()))
			{
				_oleDBMgr.Close(AOMTrace);
				// A missing ID returns null.
				AOMTrace.TRACE_EXIT("No value returned : first job, JobID = 1");
				return null;
			}

		
			string jobName = _oleDBMgr.GetString("JobName");
			JobAction jobAction = (JobAction) _oleDBMgr.GetInt32("JobAction");
			JobStatus jobStatus = (JobStatus) _oleDBMgr.GetInt32("JobStatus");
			JobResult jobResult = (JobResult) _oleDBMgr.GetInt32("JobResult");
			long jobLastRun = (long)_oleDBMgr.GetDecimal("JobLastRun");
			string jobWorkingDir = _oleDBMgr.GetString("JobWorkingDir");
			bool jobRepairBackupFile = _oleDBMgr.GetBoolean("JobRepairBackupFile");
			bool jobBackupOverwrite = _oleDBMgr.GetBoolean("JobBackupOverwrite");
			bool jobConstructPath = _oleDBMgr.GetBoolean("JobConstructPath");
			int  jobRepairSplitSize = _oleDBMgr.GetInt32("JobRepairSplitSize");
			if (jobRepairSplitSize < 0) jobRepairSplitSize = 0;
			long jobNextRun = (long)_oleDBMgr.GetDecimal("JobNextRun");
			string jobMigrateTargetDir = _oleDBMgr.GetString("JobMigrateTargetDir");
			bool jobMigrateAutoReplacePST = _oleDBMgr.GetBoolean("JobMigrateAutoReplacePST");
			bool jobMigrateBackupOriginalPST = _oleDBMgr.GetBoolean("JobMigrateBackupOriginalPST");
			bool jobMigrateAddNewPST = _oleDBMgr.GetBoolean("JobMigrateAddNewPST");
			string jobSchedule = _oleDBMgr.GetString("JobSchedule");
			bool jobRunWithoutOutlook = _oleDBMgr.GetBoolean("JobRunWithoutOutlook");

			Job dbJob = new Job(AOMTrace, JobID, jobName, jobAction,	jobStatus, jobResult, jobLastRun, jobNextRun, 
								jobWorkingDir, jobRepairBackupFile, jobBackupOverwrite,
								jobMigrateTargetDir, jobMigrateAutoReplacePST, jobMigrateBackupOriginalPST,
								jobMigrateAddNewPST, jobSchedule, jobConstructPath, jobRepairSplitSize, jobRunWithoutOutlook);

			// The connection is closed before the sources are loaded, because LoadJobSourcesFromDB
			// opens its own connection.
			_oleDBMgr.Close(AOMTrace);

			// The result of the source load is ignored. On failure the job is returned with the
			// sources read so far.
			if (LoadSources == true) dbJob.LoadJobSourcesFromDB();

			AOMTrace.TRACE_EXIT();

			return dbJob;
		}
		/// <summary>
		/// Clone this job
		/// </summary>
		/// <returns>new object</returns>
		public object Clone(WeltaLio.FensaVik TmpAOMTrace)
		{
			//
			// Task 0 : Param
			//
			TmpAOMTrace.TRACE_ENTER();

			// The copy gets the same JobID, so it writes to the same DB row. The schedule is
			// parsed again from its string, so the copy holds its own Schedule object.
			Job j = new Job(TmpAOMTrace, 
				_jobID, _jobName, _jobAction, _jobStatus, _jobResult, _jobLastRun.Ticks, _jobNextRun.Ticks,
				_jobWorkingDir, _jobRepairBackupFile, _jobBackupOverwrite,
				_jobMigrateTargetDir, _jobMigrateAutoReplacePST, _jobMigrateBackupOriginalPST,
				_jobMigrateAddNewPST, this.Schedule.ScheduleString, _jobConstructPath, _jobRepairSplitSize,
				this._jobRunWithoutOutlook);

			// ArrayList.Clone is shallow. The copy has its own list, but the JobPSTSource objects
			// are shared with the original.
			j._sourceList = (ArrayList) _sourceList.Clone();

			TmpAOMTrace.TRACE_EXIT();

			return j;
		}

		/// <summary>
		/// Function to remove a job in the list.
		/// </summary>
		/// <param name="head">A Job object acting as head of the list to start removing jobID</param>
		/// <param name="jobID">The Job ID we want to remove</param>
		/// <returns>true if removing was ok and false if not.</returns>
		public static bool removeID(Job head, int jobID)
		{
			bool ret = false;

			// Only the first job with a matching ID is unlinked.
			for (Job tmp = head; tmp != null; tmp = tmp.Next)
			{
				if (tmp.JobID == jobID)
				{
					if (tmp == head)
					{
						// head is a value parameter, so this assignment does not reach the caller.
						// The caller's head still points to the removed job.
						head = tmp.Next;
						if (tmp.Next != null)
							tmp.Next.Previous = null;
					}
					else
					{
						// The removed job keeps its own Next and Previous links. Only its
						// neighbours are changed.
						if (tmp.Previous != null)
							tmp.Previous.Next = tmp.Next;
						if (tmp.Next != null)
							tmp.Next.Previous = tmp.Previous;
					}

					return true;
				}
			}

			return ret;
		}
		/// <summary>
		/// A helper function for debugging to display job list.
		/// </summary>
		/// <param name="head">A Job object acting as head of the list to dump</param>
		public static void DumpPile(WeltaLio.FensaVik TmpAOMTrace, Job head)
		{
			TmpAOMTrace.TRACE_ENTER();

			Job jobtemp = head;

			if (head != null)
			{
				TmpAOMTrace.TRACE("---------------");
				TmpAOMTrace.TRACE("jobtemp :"+ jobtemp.Name);
				TmpAOMTrace.TRACE("jobtempID :"+ jobtemp._jobID);
				if (jobtemp.Next == null)
				{
					TmpAOMTrace.TRACE("jobtempNext : null");
				}
				else
				{
					TmpAOMTrace.TRACE("jobtempNext :"+ jobtemp.Next.JobID);
				}
				if (jobtemp.Previous == null)
				{
					TmpAOMTrace.TRACE("jobtempPrevious :null");
				}
				else
				{
					TmpAOMTrace.TRACE("jobtempPrevious :"+ jobtemp.Previous.JobID);
				}

				// The walk follows Next only, so a cycle in the links would never end.
				while (jobtemp.Next != null)
				{
					TmpAOMTrace.TRACE("---------------");
					jobtemp = jobtemp.Next;
					TmpAOMTrace.TRACE("jobtemp :"+ jobtemp.Name);
					TmpAOMTrace.TRACE("jobtempID :"+ jobtemp._jobID);
					if (jobtemp.Next == null)
					{
						TmpAOMTrace.TRACE("jobtempNext : null");
					}
					else
					{
						TmpAOMTrace.TRACE("jobtempNext :"+ jobtemp.Next.JobID);
					}
					if (jobtemp.Previous == null)
					{
						TmpAOMTrace.TRACE("jobtempPrevious :null");
					}
					else
					{
						TmpAOMTrace.TRACE("jobtempPrevious :"+ jobtemp.Previous.JobID);
					}
				}
				TmpAOMTrace.TRACE("---------------");
			}

			TmpAOMTrace.TRACE_EXIT();
		}

		/// <summary>
		/// head is passed by ref, so removing the first job moves the caller's head to the next
		/// job.
		/// </summary>
		public static Job RemoveJobAndGetNext(WeltaLio.FensaVik TmpAOMTrace, ref Job head, Job job)
		{
			TmpAOMTrace.TRACE_ENTER();
			// The whole queue is dumped only at DATA level or above, because this walks every
			// element.
			if ((int) TmpAOMTrace.CurrentTracelvl >= (int) WeltaLio.TRACELVL.POLL)
				DumpPile(TmpAOMTrace, head);

			Job nextJob = null;
			if (job != null && head != null)
			{
				TmpAOMTrace.TRACE("Current job : " + job.JobID);
				// if only one element
				if (job.Previous == null && job.Next == null)
				{
					head = null;
					job = null;
					nextJob = null;
					TmpAOMTrace.TRACE("Job is alone on the Stack");
					TmpAOMTrace.TRACE("Job is removed");
				}
				else
				{
					// first element
					if (job.JobID == head.JobID)
					{
						head = head.Next;
					}

					if (job.Previous != null) job.Previous.Next = job.Next;

					// not last element
					if (job.Next != null)
					{
						// The next job is returned so the caller can keep iterating after the
						// removal. At the tail, null is returned.
						nextJob = job.Next;
						
						job.Next.Previous = job.Previous;
						
						TmpAOMTrace.TRACE("next    : " + nextJob.JobID);
					}
					// This clears only the local parameter. The removed object's own links stay as
					// they were.
					job = null;
				}
			}
			TmpAOMTrace.TRACE_EXIT();
			return nextJob;
		}
		/// <summary>
		/// This does not change the queue. It returns job.Next, or null for a null job or the tail.
		/// </summary>
		public static Job GetNext(WeltaLio.FensaVik TmpAOMTrace, Job job)
		{
			TmpAOMTrace.TRACE_ENTER();

			Job nextJob = null;
			if (job != null)
			{
				TmpAOMTrace.TRACE("Current job : " + job.JobID);
				// not last element
				if (job.Next != null)
				{
					nextJob = job.Next;

					TmpAOMTrace.TRACE("job.next    : " + nextJob.JobID);
				}
				else
				{
					TmpAOMTrace.TRACE("Next is null");
					nextJob = null;
				}
			}
			TmpAOMTrace.TRACE_EXIT();
			return nextJob;
		}
		

		/// <summary>
		/// Function to push the head of the list forward.
		/// </summary>
		/// <param name="head">A Job object acting as head of the list then push</param>
		/// <param name="job">The Job to push forward</param>
		/// <returns>A Job object to be the new head.</returns>
		public static Job push(WeltaLio.FensaVik TmpAOMTrace, Job head, Job job)
		{
			TmpAOMTrace.TRACE_ENTER();

			// push adds at the tail, not the front. The walk is O(n), and the head returned is
			// unchanged.
			if (head != null)
			{
				if ((int) TmpAOMTrace.CurrentTracelvl >= (int) WeltaLio.TRACELVL.POLL)
					DumpPile(TmpAOMTrace, head);

				TmpAOMTrace.TRACE("Not empty");
				
				Job jobtemp = head;

				TmpAOMTrace.TRACE("First JobID: "+ jobtemp.JobID);

				// Push forward
				while (jobtemp.Next != null)
				{
					jobtemp = jobtemp.Next;

					TmpAOMTrace.TRACE("Next JobID: "+ jobtemp.JobID);
				}
				// The new job's Next link is not reset. It must be unlinked before it is pushed,
				// or it brings its old successors along.
				jobtemp.Next = job;

				TmpAOMTrace.TRACE("New JobId: "+ job.JobID);
				job.Previous = jobtemp;

				if ((int) TmpAOMTrace.CurrentTracelvl >= (int) WeltaLio.TRACELVL.POLL)
					DumpPile(TmpAOMTrace, head);
				TmpAOMTrace.TRACE_EXIT();
				return head;
			}
			else
			{
				TmpAOMTrace.TRACE("Empty : JobID of the head :"+ job.JobID);
				
				// In an empty queue, the job becomes the only element and its stale links are
				// cleared.
				job.Previous = null;
				job.Next = null;
				
				if ((int) TmpAOMTrace.CurrentTracelvl >= (int) WeltaLio.TRACELVL.POLL)
					DumpPile(TmpAOMTrace, head);
				TmpAOMTrace.TRACE_EXIT();
				return job;
			}
		}

		/// <summary>
		/// The lookup is by JobID. It returns the queued instance, which may be a different object
		/// from the one passed in. job must not be null when head is non-null.
		/// </summary>
		public static Job search(Job head, Job job)
		{
			// Task 1 : Parameters checking
			if (head == null) return null;

			// Task 1:
			Job jobtemp = head;
			while (jobtemp != null)
			{
				if (jobtemp.JobID == job.JobID) return jobtemp;
				jobtemp = jobtemp.Next;
			}

			return null;
		}
	}
}
