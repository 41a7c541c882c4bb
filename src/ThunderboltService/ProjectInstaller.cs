/*
 * Registers the service to run as LocalSystem with automatic start; the after-install handler does
 * nothing.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace ThunderboltService
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        private void serviceInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {

        }
    }
}
