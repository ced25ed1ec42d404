// Stand-in for the Windows service installers (System.ServiceProcess.ServiceInstaller and
// ServiceProcessInstaller), which need the Service Control Manager. Installing records the service in the
// services database, the registry key HKLM\System\CurrentControlSet\Services\<name>
// (ImagePath, DisplayName, Start), as on Windows; uninstalling removes the key.
namespace System.ServiceProcess
{
    using System;
    using System.Collections;
    using System.Configuration.Install;
    using Microsoft.Win32;

    internal class ServiceInstaller : Installer
    {
        public string DisplayName = "";
        public string ServiceName = "";
        public ServiceStartMode StartType = ServiceStartMode.Manual;

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            string keyName = ServiceController.ServicesKey + @"\" + ServiceName;
            using (RegistryKey existing = Registry.LocalMachine.OpenSubKey(keyName))
                if (existing != null && existing.GetValue("ImagePath") != null)
                    throw new InvalidOperationException("The specified service already exists: " + ServiceName);
            string path = Context != null ? Context.Parameters["assemblypath"] : null;
            if (string.IsNullOrEmpty(path))
                path = (Parent ?? this).GetType().Assembly.Location;
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyName))
            {
                key.SetValue("ImagePath", "\"" + path + "\"");
                key.SetValue("DisplayName", DisplayName.Length > 0 ? DisplayName : ServiceName);
                key.SetValue("Start", (int)StartType);
            }
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            Registry.LocalMachine.DeleteSubKeyTree(ServiceController.ServicesKey + @"\" + ServiceName, false);
        }
    }

    // The account a service runs under: here every service runs as the user who starts its host.
    internal class ServiceProcessInstaller : Installer
    {
        public ServiceAccount Account = ServiceAccount.User;
        public string Password;
        public string Username;
    }
}
