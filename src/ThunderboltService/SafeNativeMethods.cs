using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ThunderboltService
{
    /// <summary>
    /// Win32 values of the service states that the service reports.
    /// </summary>
    internal enum ServiceState
    {
        SERVICE_START_PENDING = 0x00000002,
        SERVICE_RUNNING = 0x00000004,
    }

    /// <summary>
    /// Calls into Windows: the service control manager and process creation.
    /// </summary>
    internal static class SafeNativeMethods
    {
        private const int SERVICE_WIN32_OWN_PROCESS = 0x00000010;
        private const uint INVALID_SESSION_ID = 0xFFFFFFFF;

        [StructLayout(LayoutKind.Sequential)]
        private struct SERVICE_STATUS
        {
            public int dwServiceType;
            public ServiceState dwCurrentState;
            public int dwControlsAccepted;
            public int dwWin32ExitCode;
            public int dwServiceSpecificExitCode;
            public int dwCheckPoint;
            public int dwWaitHint;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX;
            public int dwY;
            public int dwXSize;
            public int dwYSize;
            public int dwXCountChars;
            public int dwYCountChars;
            public int dwFillAttribute;
            public int dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool SetServiceStatus(IntPtr hServiceStatus, ref SERVICE_STATUS lpServiceStatus);

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr phToken);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CreateProcessAsUserW")]
        private static extern bool CreateProcessAsUser(IntPtr hToken, string lpApplicationName, StringBuilder lpCommandLine,
            IntPtr lpProcessAttributes, IntPtr lpThreadAttributes, bool bInheritHandles, uint dwCreationFlags,
            IntPtr lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo,
            out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Reports the service's state to the service control manager.
        /// </summary>
        /// <param name="serviceHandle">The service's status handle.</param>
        /// <param name="state">The state to report.</param>
        public static void SetServiceState(IntPtr serviceHandle, ServiceState state)
        {
            var status = new SERVICE_STATUS();
            status.dwServiceType = SERVICE_WIN32_OWN_PROCESS;
            status.dwCurrentState = state;
            SetServiceStatus(serviceHandle, ref status);
        }

        /// <summary>
        /// Starts a command line in the session of the user at the console. A LocalSystem service
        /// runs in session 0, where a process it started directly could not reach the user.
        /// Each failure is logged.
        /// </summary>
        /// <param name="applicationName">The program to start, or null to take it from the command line.</param>
        /// <param name="commandLine">The command line to start.</param>
        /// <param name="log">The log that failures go to.</param>
        public static void LaunchCommandLineProcess(string applicationName, string commandLine, TbtServiceUtilities.Logger log)
        {
            uint sessionId = WTSGetActiveConsoleSessionId();
            if (sessionId == INVALID_SESSION_ID)
            {
                log.LogErr("No user session at the console, not launching " + commandLine);
                return;
            }

            IntPtr userToken;
            if (!WTSQueryUserToken(sessionId, out userToken))
            {
                log.LogErr("WTSQueryUserToken failed with error " + Marshal.GetLastWin32Error());
                return;
            }

            try
            {
                var startupInfo = new STARTUPINFO();
                startupInfo.cb = Marshal.SizeOf(typeof(STARTUPINFO));
                startupInfo.lpDesktop = @"winsta0\default";
                PROCESS_INFORMATION processInfo;
                if (!CreateProcessAsUser(userToken, applicationName, new StringBuilder(commandLine), IntPtr.Zero, IntPtr.Zero,
                    false, 0, IntPtr.Zero, null, ref startupInfo, out processInfo))
                {
                    log.LogErr("CreateProcessAsUser failed with error " + Marshal.GetLastWin32Error());
                    return;
                }
                CloseHandle(processInfo.hThread);
                CloseHandle(processInfo.hProcess);
            }
            finally
            {
                CloseHandle(userToken);
            }
        }
    }
}
