using System;
using System.Collections.Concurrent;
using System.ServiceProcess;
using SPCommon;
using WebCamLib;
using System.Configuration.Install;
using System.Reflection;
using System.Management;

namespace MideRelService
{
    static class Program
    {
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        static void Main(string[] args)
        {
            // Started from a console, the program only installs or uninstalls. Started by the
            // service manager, it runs the service.
            bool serviceExists = false;

            // Create service class
            MSPService newService = new MSPService();

            // Check to see if we are interactive mode or not
            if (Environment.UserInteractive)
            {
                // Arguments are joined without separators, so only a lone /i or /u is recognised.
                string parameter = String.Concat(args);
                ServiceController[] services = ServiceController.GetServices(Environment.MachineName);
                foreach (ServiceController service in services)
                {
                    if (service.ServiceName == "MideRel")
                    {
                        // MideRel service already installed
                        serviceExists = true;
                    }
                }
                // Install runs only when no service named MideRel exists, and uninstall only
                // when one does.
                switch (parameter)
                {
                    case "/i":
                        {
                            // Installing
                            if (!serviceExists)
                                ManagedInstallerClass.InstallHelper(new string[] { Assembly.GetExecutingAssembly().Location});
                            break;
                        }
                    case "/u":
                        {
                            // Uninstalling
                            if (serviceExists)
                                ManagedInstallerClass.InstallHelper(new string[] { "/u", Assembly.GetExecutingAssembly().Location});
                            break;
                        }
                    // Any other argument does nothing and the process exits.
                    default:
                        {
                            // Interactive mode
                            break;
                        }
                }
            }
            else
            {
                // Start normally
                ServiceBase.Run(newService);
            }
        }

    } // end of class program

    /// <summary>
    /// The Windows service named MideRel, the name that Main looks for.
    /// </summary>
    public class MSPService : ServiceBase
    {
        public MSPService()
        {
            ServiceName = "MideRel";
        }
    }
} // end of namespace MideRelService
