using System;
using Microsoft.Win32;   // registry
using System.IO;    // file
using System.Reflection;    // assembly
using System.Text; // string builder

using WeltaLio;

namespace PSTStationCore
{
    /// <summary>
    /// Source type of PST file
    /// </summary>
    public enum SourceType
    {
        /// <summary>
        /// Bool for profile
        /// </summary>
        Profile, 
        /// <summary>
        /// Bool for file
        /// </summary>
        File, 
        /// <summary>
        /// Bool for folder
        /// </summary>
        Folder, 
        /// <summary>
        /// End of enumeration
        /// </summary>
        Last = 2
    };
    /// <summary>
    /// Various possible actions of PSTStation
    /// </summary>
    public enum JobAction
    {
        /// <summary>
        /// Scan pst file for corruption
        /// </summary>
        Scan, 
        /// <summary>
        /// Repair pst file for defaults
        /// </summary>
        Repair, 
        /// <summary>
        /// Backup pst in safe directory
        /// </summary>
        Backup,
        /// <summary>
        /// Migrate mail
        /// </summary>
        Migrate, 
        /// <summary>
        /// Same as scan/repair twice
        /// </summary>
        AdvancedRepair, 
        /// <summary>
        /// Change the archive size setting which is unable on profile
        /// </summary>
        Compress, 
        /// <summary>
        /// End of enumeration
        /// </summary>
        Last = 5,
        /// <summary>
        /// Export mail (the service does not run it)
        /// </summary>
        Export,
        /// <summary>
        /// Import mail (the service does not run it)
        /// </summary>
        Import
    };
    /// <summary>
    /// Result of actions
    /// </summary>
    public enum JobResult
    {
        /// <summary>
        /// Action scheduled
        /// </summary>
        Scheduled, 
        /// <summary>
        /// action is running
        /// </summary>
        Running, 
        /// <summary>
        /// Result is good 
        /// </summary>
        OK,
        /// <summary>
        /// Result is bad
        /// </summary>
        KO,
        /// <summary>
        /// Action stopped either for halting or by user
        /// </summary>
        Halted, 
        /// <summary>
        /// Action not scheduled
        /// </summary>
        NonScheduled, 
        /// <summary>
        /// Halting action...
        /// </summary>
        Halting,
        /// <summary>
        /// End of enumeration
        /// </summary>
        Last = 8,
        /// <summary>
        /// folder being backed up now
        /// </summary>
        Processing = 7,
        /// <summary>
        /// PST waiting for its turn in a running job
        /// </summary>
        Waiting = 8,
        /// <summary>
        /// states of the folder view only, never stored
        /// </summary>
        NOTSTARTED = 9,
        UNKNOWN = 10
    };
    /// <summary>
    /// Status type of job
    /// </summary>
    public enum JobStatus
    {
        /// <summary>
        /// scheduled status
        /// </summary>
        Scheduled,
        /// <summary>
        /// halted status
        /// </summary>
        Halted = 1,
        /// <summary>
        /// non scheduled status
        /// </summary>
        NonScheduled = 2,
        /// <summary>
        /// Endof enumeration
        /// </summary>
        Last = 2
    };
    /// <summary>
    /// Interval between two actions, when action are scheduled
    /// </summary>
    public enum ScheduleType
    {
        /// <summary>
        /// Immediate start
        /// </summary>
        Immediately, 
        /// <summary>
        /// every hour
        /// </summary>
        EveryHour, 
        /// <summary>
        /// everyday
        /// </summary>
        EveryDay,
        /// <summary>
        /// everyweek
        /// </summary>
        EveryWeek, 
        /// <summary>
        /// everymonth
        /// </summary>
        EveryMonth,

        /// <summary>
        /// just once
        /// </summary>
        JustOnce,
        /// <summary>
        /// schedule removed: the job is not planned again
        /// </summary>
        ScheduleDeleted
    };
    /// <summary>
    /// Start types for service
    /// </summary>
    public enum StartTypes
    {
        /// <summary>
        /// Start as service
        /// </summary>
        service,
        /// <summary>
        /// Start as resident
        /// </summary>
        resident,
        /// <summary>
        /// Start as debug
        /// </summary>
        debug,
        /// <summary>
        /// Start as normal
        /// </summary>
        normal,
        /// <summary>
        /// Start immediate job
        /// </summary>
        immediateJob,
    };
    /// <summary>
    /// Variables max accepted size per action
    /// </summary>
    public enum nJobmax
    {
        /// <summary>
        /// Scan max
        /// </summary>
        Scan = 2,
        /// <summary>
        /// Repair max
        /// </summary>
        Repair = 1,
        /// <summary>
        /// Backup max
        /// </summary>
        Backup = 2,
        /// <summary>
        /// Migrate max
        /// </summary>
        Migrate = 2,
        /// <summary>
        /// End of enumeration
        /// </summary>
        Last = 2
    };
    // **************************************************************
    /// <summary>
    /// This interface lets the service class to communicate with PST Station UI
    /// </summary>
    public interface InterCommunicationPSTStation
    {
        /// <summary>
        /// Refresh events (logging messages from services)
        /// </summary>
        void InterCommRefreshEvent();
        /// <summary>
        /// Validation of remoting connection from the service, the service must be launch before the ui...
        /// </summary>
        void InterCommRemotingValidated();
        /// <summary>
        /// Run job from ID, called from windows scheduler tho activate synchronuous jobs
        /// </summary>
        /// <param name="iJobID">Id of the job in schedule list</param>
        void InterCommRunJobFromID(int iJobID);
    }
    /// <summary>
    /// Interface to know what to do when recieve a command from a service
    /// </summary>
    public interface InterCommunicationPSTStationService
    {
        /// <summary>
        /// New job arrival
        /// </summary>
        void InterCommNewJob();
        /// <summary>
        /// Request for stopping a job
        /// </summary>
        void InterCommStopJob();
        /// <summary>
        /// What if someone decides to stop the service ? stop the service
        /// </summary>
        void InterCommExit();
        /// <summary>
        /// Just use to see if the inter process connection is valid. For security reasons
        /// </summary>
        void InterCommValidateRemoting();
    }
    // **************************************************************
}
