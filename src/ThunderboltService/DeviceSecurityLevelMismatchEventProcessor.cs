/*
 * Reacts to a driver event by scanning every Thunderbolt driver proxy's topology for endpoints
 * whose reported security level is something other than SecureConnect. For each such endpoint that
 * also reports a vendor and model name, it launches the "DeviceSecurityLevelMismatch" handler with
 * a combined device name.
 */
using ThunderboltDesktopDeviceAdapter;

namespace ThunderboltService
{
    class DeviceSecurityLevelMismatchEventProcessor : DriverEventProcessor
    {
        public DeviceSecurityLevelMismatchEventProcessor(string driverEvent, 
            ControlCenterEventLauncher launcher,
            TbtServiceUtilities.Logger logger) : base(driverEvent, launcher, logger)
        {
        }

        protected override void ProcessEvent()
        {
            // Base processing runs before the scan, so anything it does happens before any launch.
            base.ProcessEvent();

            //Retrieve all Tbt Driver proxies
            var driverProxies =
                ThunderboltUwdProxy.ThunderboltDriverProxiesFactory.CreateProxies(
                    new DesktopDeviceAdaptersFactory(ThunderboltUwdProxy.ThunderboltDriverProxy.ThunderboltDriverInterfaceGuid));

            // One event can trigger several launches, one per qualifying endpoint across all
            // proxies, or none.
            foreach (var driverProxy in driverProxies)
            {
                var topology = driverProxy.GetTopology();
                // A proxy that returns no topology is skipped.
                if (topology != null)
                {
                    foreach (var endnode in topology.endPoints)
                    {
                        // Endpoints whose security level is not valid are skipped, as are those
                        // already at SecureConnect.
                        if (endnode.securityLevel.Valid && endnode.securityLevel.Value != ThunderboltUwdProxy.SecurityLevel.SecureConnect)
                        {
                            // Both names are needed to build the label; an endpoint missing either
                            // gets no launch.
                            if (endnode.modelName.Valid && endnode.vendorName.Valid)
                            {
                                // Vendor Acme and model Dock give "Acme, Dock"; the launcher
                                // quotes it as one argument.
                                var deviceName = endnode.vendorName.Value + ", " + endnode.modelName.Value;
                                            
                                //Launch ControlHost event handler.
                                m_launcher.Launch("DeviceSecurityLevelMismatch", deviceName);
                            }
                        }
                    }
                }
            }
        }
    }
}
