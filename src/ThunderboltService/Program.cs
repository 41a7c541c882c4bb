using System.ServiceProcess;

namespace ThunderboltService
{
    static class Program
    {
        /// <summary>
        /// The main entry point: hands the service to the service control manager.
        /// </summary>
        static void Main()
        {
            ServiceBase.Run(new ControlCenterLauncherService());
        }
    }
}
