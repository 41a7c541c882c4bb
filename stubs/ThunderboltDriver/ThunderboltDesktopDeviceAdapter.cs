// Stand-in for the desktop device adapter library, which finds the driver's devices. The driver
// here is a plain text file, named by the environment variable THUNDERBOLT_CONTROLLERS.
using System;
using System.IO;

namespace ThunderboltDesktopDeviceAdapter
{
    /// <summary>
    /// Reaches the driver's host controllers.
    /// </summary>
    public class DesktopDeviceAdaptersFactory
    {
        /// <summary>
        /// The environment variable that names the controllers file.
        /// </summary>
        public const string ControllersFileVariable = "THUNDERBOLT_CONTROLLERS";

        /// <summary>
        /// Constructor for the DesktopDeviceAdaptersFactory class.
        /// </summary>
        /// <param name="interfaceGuid">The driver's device interface; the stand-in has only the one driver.</param>
        public DesktopDeviceAdaptersFactory(Guid interfaceGuid)
        {
        }

        /// <summary>
        /// Reads the controllers file afresh. No file gives no lines.
        /// </summary>
        public string[] ReadControllers()
        {
            string path = Environment.GetEnvironmentVariable(ControllersFileVariable);
            return string.IsNullOrEmpty(path) || !File.Exists(path) ? new string[0] : File.ReadAllLines(path);
        }
    }
}
