/*
 * Registers the program as a Windows service that runs under LocalSystem and starts automatically.
 * Install tolerates a failure when a service with the same display name is already listed. After
 * installation, the service's registry key gets a description and an automatic start value, and
 * the service is started, with an exception thrown if either step fails. Uninstall tries to stop
 * the service before the base class removes it.
 */
namespace PSTStation
{
    using System;
using System.Configuration.Install;
using System.ServiceProcess;

[System.ComponentModel.RunInstallerAttribute(true)]
public class PSTStationServiceInstaller : Installer
{


    private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
    private System.ServiceProcess.ServiceInstaller serviceInstaller1;

    public PSTStationServiceInstaller()
    {
         // This call is required by the Designer.
        InitializeComponent();
    }

	// Dispose overrides the base class and disposes the
	// component container.
   protected override void Dispose (bool disposing) {
    base.Dispose(disposing);
   }


    private void InitializeComponent()
    {
        this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
        this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
        
        // serviceProcessInstaller1
        // 
        this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
        this.serviceProcessInstaller1.Password = null;
        this.serviceProcessInstaller1.Username = null;

        // serviceInstaller1
        // 
        this.serviceInstaller1.DisplayName = "BackupMyFolder";
        this.serviceInstaller1.ServiceName = "BackupMyFolder";
        this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;

        // PSTStationServiceInstaller
        // 
        this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});

        base.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.PSTStationServiceInstaller_AfterInstall);
    }

    public override void Install(System.Collections.IDictionary mySavedState)
    {
        try
        {
            base.Install(mySavedState);
        }
        catch (System.Exception e)
        {
            // The error is swallowed only when the service is already listed, so installing again
            // over an existing registration does not fail. Any other failure is rethrown.
            if (!ServiceExists("BackupMyFolder"))
                throw e;
        }
    }

	private void PSTStationServiceInstaller_AfterInstall(object sender, System.Configuration.Install.InstallEventArgs e)
    {
        Microsoft.Win32.RegistryKey rKey = null;

        // The key is opened writable under the service's registry entry, and a null result means
        // the service was not registered.
        rKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("System\\CurrentControlSet\\Services\\BackupMyFolder", true);
        if (rKey != null)
        {
            rKey.SetValue("Description", "BackupMyFolder!'s service backup PST files.");
            // The value 2 matches the Automatic start type set in InitializeComponent.
            rKey.SetValue("Start", 2);
            rKey.Close();
        }
        else
            throw new System.Exception("BackupMyFolder! was not installed on your computer.\nIf the problem persists, please contact MelsaRen.");

        // Start the service
        if (!ManageService(true))
            throw new System.Exception("The PSTStation service has not been started. Please review the service configuration.");
    }

    public override void Uninstall(System.Collections.IDictionary savedState)
    {
        try
        {
            //Stop the launcher service if it exists
            this.ManageService(false);  
        }
        catch
        {
            //Throw nothing if it doesn't exist
        }
        base.Uninstall(savedState);
    }

    private bool ServiceExists(string ServiceName)
    {
        bool bRet = false;

        ServiceController[] ServicesList = ServiceController.GetServices();
        foreach (ServiceController sTested in ServicesList)
        {
            // The comparison uses DisplayName and is an exact, case-sensitive match.
            if (sTested.DisplayName.Equals(ServiceName))
            {
                bRet = true;
                break;
            }
        }
        return bRet;
    }

    /// <summary>
    /// Returns true when no exception escaped. In stop mode, exceptions from Stop are swallowed, so
    /// a stop that fails still returns true.
    /// </summary>
    private bool ManageService(bool bStart)
    {
        bool bRet = false;
        ServiceController sController = null;

        try
            {
                sController = new ServiceController("BackupMyFolder");
                if (bStart)
                {
                    sController.Start();
                }
                else
                {
                    try
                    {
                        sController.Stop();
                    }
                    catch
                    {
                        //ignore
                    }
                }

                bRet = true;
            }
        catch
        {
            bRet = false;
        }
        finally
        {
            // The controller is closed on every path, whether the start or stop succeeded or
            // failed.
            if (sController != null)
                sController.Close();
        }

        return bRet;

    }
}
}
