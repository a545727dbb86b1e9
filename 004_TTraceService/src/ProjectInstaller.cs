using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace TTraceService
{
    /// <summary>
    /// Run by InstallUtil for -i and -u: installs TTraceService as a service of its own process.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();
            processInstaller.Account = ServiceAccount.LocalSystem;

            ServiceInstaller serviceInstaller = new ServiceInstaller();
            serviceInstaller.ServiceName = "TTraceService";
            serviceInstaller.StartType = ServiceStartMode.Automatic;

            Installers.AddRange(new Installer[] { processInstaller, serviceInstaller });
        }
    }
}
