/*
 * Runs as a Windows service that turns named driver events into control-center launches. The
 * constructor builds one event processor per driver event, and all of them share a single launcher
 * and logger. OnStart starts their listener threads and OnStop stops them, both in list order. On
 * each user logon the service also queries every Thunderbolt driver directly and replays state
 * those events would have reported: endpoints waiting for user approval, and a host controller in
 * safe mode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Pipes;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;

using ThunderboltDesktopDeviceAdapter;
using ThunderboltUwdProxy;

namespace ThunderboltService
{
    public partial class ControlCenterLauncherService : ServiceBase
    {
        private readonly ControlCenterEventLauncher m_controlCenterEventLauncher;
        private const string _deviceConnectedEventName = "DeviceConnected";
        private const string _hostControllerInSafeModeEventName = "HostControllerInSafeMode";
        private const string _deviceSecurityLevelMismatch = "DeviceSecurityLevelMismatch";
        private const string _deviceRejectedSL4EventName = "DeviceRejectedSL4";
        /// <summary>
        /// Logs at Info level under the name "ToastLauncherService". The same instance is passed to
        /// the launcher and to every processor.
        /// </summary>
        private TbtServiceUtilities.Logger log = new TbtServiceUtilities.Logger(TraceLevel.Info, "ToastLauncherService");
        /// <summary>
        /// Start and stop follow list order. _SendMissedEvents can remove an entry, so the list may
        /// shrink while the service runs.
        /// </summary>
        private List<DriverEventProcessor> m_eventRedirectors = new List<DriverEventProcessor>();

        public ControlCenterLauncherService()
        {
            // Sets up the designer container and a placeholder ServiceName.
            InitializeComponent();
            // Without this flag the service base never calls OnSessionChange, so missed events
            // would not be replayed at logon.
            this.CanHandleSessionChangeEvent = true;
            m_controlCenterEventLauncher = new ControlCenterEventLauncher(log);

            // Each named driver event maps to one control-center event name, but the mismatch
            // event names each mismatched device. All four share one launcher.
            m_eventRedirectors.Add(new DriverEventToControlCenterEvent(@"Global\TBT_EVT_DEV_CONNECTED", m_controlCenterEventLauncher,
                 _deviceConnectedEventName, log));
            m_eventRedirectors.Add(new DriverEventToControlCenterEvent(@"Global\TBT_EVT_CONTROLLER_IN_SAFE_MODE", m_controlCenterEventLauncher,
                 _hostControllerInSafeModeEventName, log));
            m_eventRedirectors.Add(new DeviceSecurityLevelMismatchEventProcessor(@"Global\TBT_EVT_END_POINT_SECURITY_LEVEL_MISMATCH", m_controlCenterEventLauncher,
                 log));
            m_eventRedirectors.Add(new DriverEventToControlCenterEvent(@"Global\TBT_EVT_DEV_REJECTED_SL4", m_controlCenterEventLauncher,
                 _deviceRejectedSL4EventName, log));
        }

        /// <summary>
        /// Only SessionLogon triggers a replay; other reasons are just logged. Exceptions are
        /// logged and not rethrown, so a failed replay leaves the service running.
        /// </summary>
        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            log.LogInfo(string.Format("OnSessionChange, reason - : {0}", changeDescription.Reason));
            if (changeDescription.Reason == SessionChangeReason.SessionLogon)
            {
                try
                {
                    _SendMissedEvents();
                }
                catch (Exception e)
                {
                    log.LogErr("Failed to handle session log-on with exception " + e.ToString());
                }
            }
        }

        private void _SendMissedEvents()
        {
            log.LogInfo("Sending missed events");
            // Builds one proxy for each device interface exposing the Thunderbolt driver interface
            // GUID.
            var driverProxies = ThunderboltDriverProxiesFactory.CreateProxies(new DesktopDeviceAdaptersFactory(
               ThunderboltDriverProxy.ThunderboltDriverInterfaceGuid));
            foreach (ThunderboltDriverProxy proxy in driverProxies)
            {
                HostControllerInfo hostControllerInfo = proxy.GetHostControllerInfo();
                log.LogInfo(string.Format("Found driver - {0}", hostControllerInfo.hostControllerName));
                Topology topology = proxy.GetTopology();
                if (topology != null)
                {
                    log.LogInfo(string.Format("got topology with {0} endpoints", topology.endPoints.Count));
                    foreach (var ep in topology.endPoints)
                    {
                        // Valid is checked before Value is read. Each waiting endpoint produces
                        // its own launch, so two unapproved devices give two DeviceConnected
                        // launches.
                        if ((ep.state.Valid) && (ep.state.Value == EndPointState.WaitingForUserApproval))
                        {
                            log.LogInfo("endpoint in RS - " + string.Join<byte>("-", ep.routeString.Value) + " requires approval, sending toast");
                            m_controlCenterEventLauncher.Launch("Content", _deviceConnectedEventName);
                        }
                    }
                }
                if (hostControllerInfo.inSafeMode.Value)
                {
                    log.LogInfo("Host is in safe mode");
                    // Finds the safe-mode processor by type and event name rather than by
                    // position, because earlier removals can shift positions.
                    var safeModeEventRedirector = m_eventRedirectors.FirstOrDefault(er => (er is DriverEventToControlCenterEvent) && ((DriverEventToControlCenterEvent)er).ControlCenterEvent == _hostControllerInSafeModeEventName);
                    if (safeModeEventRedirector != null)
                    {
                        m_controlCenterEventLauncher.Launch("Content", _hostControllerInSafeModeEventName);
                        // Stopping before removal joins the listener thread and releases its
                        // handle. After removal, neither later driver signals nor later logons
                        // launch the safe-mode event again in this service instance.
                        safeModeEventRedirector.Stop();
                        m_eventRedirectors.Remove(safeModeEventRedirector);
                    }
                }
            }
        }

        protected override void OnStart(string[] args)
        {
            // Reports start-pending to the service control manager through the service handle
            // before any processor starts.
            SafeNativeMethods.SetServiceState(this.ServiceHandle, ServiceState.SERVICE_START_PENDING);
            log.LogInfo("Starting service");
            
            try
            {
                // If one Start throws, the processors after it are not started, but the service
                // still reports running below.
                foreach(var er in m_eventRedirectors)
                {
                    er.Start();
                }
            }
            catch(Exception e)
            {
                log.LogErr("Failed to start with exception " + e.ToString());
            }

            SafeNativeMethods.SetServiceState(base.ServiceHandle, ServiceState.SERVICE_RUNNING);
        }
        /// <summary>
        /// Each Stop blocks until that processor's thread exits. Entries removed by
        /// _SendMissedEvents are already stopped.
        /// </summary>
        protected override void OnStop()
        {
            foreach (var er in m_eventRedirectors)
            {
                er.Stop();
            }
        }
    }
}
