// Stand-in for CDO 1.21's MAPI.Session (CDO.DLL, namespace MAPI), the members the add-in calls:
// Logon shares the running Outlook's session (its profile) unless a profile name is given, Name is
// the profile's name, Logoff ends the session.
namespace MAPI
{
    using System;
    using System.Runtime.InteropServices;
    using MapiStore;

    public class SessionClass
    {
        private string profile;

        public void Logon(object ProfileName, object ProfilePassword, object ShowDialog, object NewSession, object ParentWindow, object NoMail, object ProfileInfo)
        {
            string name = ProfileName as string;
            if (string.IsNullOrEmpty(name))
                name = Microsoft.Office.Interop.Outlook.Application.Current != null
                    ? Microsoft.Office.Interop.Outlook.Application.Current.GetNamespace("MAPI").Profile
                    : MapiProfiles.DefaultProfile;
            if (name == null || !MapiProfiles.Exists(name))
                throw new COMException("[Collaboration Data Objects - [MAPI_E_LOGON_FAILED(80040111)]]");
            profile = name;
        }

        /// <summary>The name of the profile logged on to.</summary>
        public object Name
        {
            get
            {
                if (profile == null)
                    throw new COMException("[Collaboration Data Objects - [MAPI_E_NOT_INITIALIZED(80040605)]]");
                return profile;
            }
        }

        public void Logoff()
        {
            profile = null;
        }
    }
}
