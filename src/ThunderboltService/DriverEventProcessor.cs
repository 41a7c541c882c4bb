/*
 * Waits on a named manual-reset event on a dedicated thread and runs a per-event action each time
 * the event is signalled. Start creates or opens the event and launches the thread; Stop wakes and
 * joins the thread, then releases the handle. The two share the m_threadRunning flag.
 * DriverEventToControlCenterEvent supplies the action by forwarding a fixed control-center event
 * name to the shared launcher.
 */
using System;
using System.IO.Pipes;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace ThunderboltService
{
    abstract class DriverEventProcessor : IDisposable
    {
        private Thread m_thread;
        private bool m_threadRunning;
        private EventWaitHandle m_driverEventHandle;
        protected ControlCenterEventLauncher m_launcher;
        private string m_driverEvent;
        protected readonly TbtServiceUtilities.Logger log;

        public DriverEventProcessor(string driverEvent, ControlCenterEventLauncher launcher, TbtServiceUtilities.Logger logger)
        {
            m_launcher = launcher;
            m_driverEvent = driverEvent;
            log = logger;
        }
        public void Dispose()
        {
            Stop();
        }
        /// <summary>
        /// Does nothing while a thread is already running. After a Stop it creates a fresh handle
        /// and thread.
        /// </summary>
        public void Start()
        {
            if (!m_threadRunning)
            {
                log.LogInfo("Starting the " + m_driverEvent + " event processor");
                var administratorsSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                var administratorsRule = new EventWaitHandleAccessRule(administratorsSid, EventWaitHandleRights.FullControl, AccessControlType.Allow);
                var administratorsSecurity = new EventWaitHandleSecurity();
                administratorsSecurity.AddAccessRule(administratorsRule);
                bool wasEventHandleCreated;
                // Creates the named event, or opens it if it exists. The Administrators
                // full-control rule applies only when this call creates the event.
                m_driverEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, m_driverEvent, out wasEventHandleCreated, administratorsSecurity);
                // Set before the thread starts so the loop is entered on its first check.
                m_threadRunning = true;
                m_thread = new Thread(() =>
                {
                    while (m_threadRunning)
                    {
                        m_driverEventHandle.WaitOne();
                        // The event is manual-reset, so it must be reset here or the next WaitOne
                        // would return at once and repeat the action.
                        m_driverEventHandle.Reset();
                        // Rechecked because Stop wakes the thread with Set; without this check the
                        // stop signal would run ProcessEvent once.
                        if (m_threadRunning)
                        {
                            ProcessEvent();
                        }
                    }
                });
                m_thread.Start();
            }
        }

        /// <summary>
        /// Calling Stop when nothing is running is a no-op, so Dispose may follow Stop.
        /// </summary>
        public void Stop()
        {
            if (m_threadRunning)
            {
                log.LogInfo("Stopping " + m_driverEvent + " event processor");
                // Must be cleared before Set. Otherwise the woken thread would loop back to
                // WaitOne and Join would never return.
                m_threadRunning = false;
                m_driverEventHandle.Set();
                m_thread.Join();
                m_driverEventHandle.Reset();
                m_driverEventHandle.Close();
                m_driverEventHandle.Dispose();
                m_driverEventHandle = null;
                m_thread = null;
            }
        }
        protected virtual void ProcessEvent()
        {
            log.LogInfo("Processing " + m_driverEvent);
        }
    }

    class DriverEventToControlCenterEvent : DriverEventProcessor
    {
        private readonly string m_controlCenterEvent;
        public string ControlCenterEvent
        {
            get
            {
                return m_controlCenterEvent;
            }
        }

        public DriverEventToControlCenterEvent(string driverEvent, ControlCenterEventLauncher launcher, string controlCenterEvent, TbtServiceUtilities.Logger logger)
            : base(driverEvent, launcher, logger)
        {
            m_controlCenterEvent = controlCenterEvent;
        }

        protected override void ProcessEvent()
        {
            base.ProcessEvent();
            // Every signal sends the same control-center event name with the "Content" argument.
            m_launcher.Launch("Content", m_controlCenterEvent);

        }
    }
}
