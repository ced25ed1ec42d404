namespace PSTStation
{
    using PSTStationCore;

    // One slot of the job-thread table: the job given the slot, whether its thread has still to pick it up,
    // and the object running it (a PSTBackup), which a stop request is sent to.
    internal struct ThreadJob
    {
        public Job job;
        public bool Todo;
        public object runningJobObject;
    }
}
