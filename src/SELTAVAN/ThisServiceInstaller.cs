/*
 * Registers the service with Windows when run by the installation tools, which find this class
 * through RunInstaller. The constructor sets up a process installer running under LocalSystem and
 * a service installer that starts automatically, then adds both to Installers.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

using SELTAVAN.Properties;

namespace SELTAVAN
{
    [RunInstaller(true)]
    public class ThisServiceInstaller : Installer
    {
        // Constructor
        public ThisServiceInstaller()
        {
            // Create Instances
            processInstaller = new ServiceProcessInstaller();
            serviceInstaller = new ServiceInstaller();

            // ProcessInstaller setup 
            processInstaller.Account = ServiceAccount.LocalSystem;

            // ServiceInstaller setup 
            serviceInstaller.StartType = ServiceStartMode.Automatic;
            // Comes from the same setting the service's constructor uses, so the registered name
            // matches the name the running service reports.
            serviceInstaller.ServiceName = Settings.Default.ServiceName;
            serviceInstaller.Description = Settings.Default.ServiceDescription;

            // Attach them
            Installers.Add(serviceInstaller);
            Installers.Add(processInstaller);
        }
        //-------------------------------------------------------------
        private ServiceInstaller serviceInstaller;
        private ServiceProcessInstaller processInstaller;
    }
}
