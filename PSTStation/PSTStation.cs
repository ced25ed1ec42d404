/*
 * Declares the exception types used to signal conditions in PST handling and a static helper that
 * looks up localized strings. Both GetString overloads share one cached culture and one cached
 * ResourceManager. Whichever overload runs first creates the cache, and it is reused from then on.
 */
namespace PSTStation
{
    using System;

    //Timer misc
    using System.Timers;

    //Threads
    using System.Threading;

    //Date
    using System.Globalization;

    //Exceptions
    //PST are not available
    internal class CannotCreateDesktopException : System.Exception
    {
        public CannotCreateDesktopException(string text) : base(text) { }
    }

    //Stop all PSTs manipulations
    internal class HaltJobException : System.Exception
    {
        public HaltJobException(string text) : base(text) { }
    }

    //inexistent PST
    internal class PSTDoesNotExistException : System.Exception
    {
        public PSTDoesNotExistException(string text) : base(text) { }
    }

    //Impossible to access the PST
    internal class PSTNotAccessibleException : System.Exception
    {
        public PSTNotAccessibleException(string text) : base(text) { }
    }

    //impossible to proceed because Outlook is running
    internal class OutlookIsRunningException : System.Exception
    {
        //Constructor...
        public OutlookIsRunningException() { }
    }

    //Out of schedule time
    internal class JobNotScheduledException : System.Exception
    {
        //Constructor...
        public JobNotScheduledException() { }
    }

    internal class PSTStationResources
    {
        private static System.Globalization.CultureInfo currCult;
        private static System.Resources.ResourceManager resources;

        private PSTStationResources() { }

        public static string GetString(WeltaLio.FensaVik AOMTrace, string resourceName)
        {
            string tmpString;
            try
            {
                // The culture is captured once from the thread that makes the first call. Later
                // changes to the thread culture are not seen.
                if (currCult == null) currCult = System.Threading.Thread.CurrentThread.CurrentCulture;

                if (resources == null)
                {
                    // GetCallingAssembly returns the assembly of the method that called GetString,
                    // and the embedded string table is looked up in that assembly.
                    System.Reflection.Assembly a = System.Reflection.Assembly.GetCallingAssembly();
                    resources = new System.Resources.ResourceManager("PSTStation.PSTStation_StringTable", a);
                }

                // When the name is missing, ResourceManager.GetString returns null rather than
                // throwing, so a null can reach the caller. The empty string is returned only when
                // an exception occurs.
                tmpString = resources.GetString(resourceName, currCult);
            }
            catch (Exception e)
            {
                AOMTrace.TRACE("?? : " + e.Message);
                tmpString = "";
            }
            return tmpString;
        }

        public static string GetString(WeltaLio.FensaVik AOMTrace, string resourceName, string resourceType)
        {
            try
            {
                if (currCult == null) currCult = System.Threading.Thread.CurrentThread.CurrentCulture;

                // resourceType is used only if this call creates the shared manager. Once either
                // overload has run, later calls use the existing manager whatever base name they
                // pass.
                if (resources == null)
                {
                    System.Reflection.Assembly a = System.Reflection.Assembly.GetCallingAssembly();
                    resources = new System.Resources.ResourceManager(resourceType, a);
                }

                return resources.GetString(resourceName, currCult);
            }
            catch (Exception e)
            {
                AOMTrace.TRACE("?? : " + e.Message);
                return "";
            }
        }
    }
}
