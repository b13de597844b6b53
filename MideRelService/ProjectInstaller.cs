using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace MideRelService
{
    /// <summary>
    /// Found by ManagedInstallerClass.InstallHelper for /i and /u: installs the MideRel service,
    /// running as LocalSystem and started automatically.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(new ServiceInstaller { ServiceName = "MideRel", StartType = ServiceStartMode.Automatic });
        }
    }
}
