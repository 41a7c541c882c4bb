/*
 * Runs the service under HostedService and checks what it printed: status reports, toasts for
 * driver signals, session changes and controllers-file contents, and one test runs installutil on
 * the service program.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Xunit;

namespace ThunderboltService.Tests
{
    public class ServiceJobsTests
    {
        [Fact]
        public void StartReportsPendingThenRunningAndStopEndsTheProcess()
        {
            var service = new HostedService();
            var lines = service.Stop();
            // Pending (2) must come before running (4), the ServiceState values, and no other
            // status line may appear.
            Assert.Equal(new[] { "SetServiceStatus 2", "SetServiceStatus 4" }, lines.Where(l => l.StartsWith("SetServiceStatus")));
        }

        [Fact]
        public void EachDriverEventLaunchesItsToastOnce()
        {
            var service = new HostedService();
            service.Send("signal TBT_EVT_DEV_CONNECTED");
            service.Send("signal TBT_EVT_CONTROLLER_IN_SAFE_MODE");
            service.Send("signal TBT_EVT_DEV_REJECTED_SL4");
            service.WaitForToasts(3);
            service.Stop();
            // Toasts are sorted so the test does not depend on which signal is handled first.
            Assert.Equal(new[] { "Content DeviceConnected", "Content DeviceRejectedSL4", "Content HostControllerInSafeMode" },
                service.Toasts.OrderBy(t => t));
        }

        [Fact]
        public void SecurityLevelMismatchNamesOnlyMismatchedDevicesWithBothNames()
        {
            // Only the last two endpoints have security 1 with both vendor and model valid; the
            // SecureConnect one, those missing a name or the level, and the controller without
            // topology give no toast.
            var service = new HostedService(
                "controller name=No topology; topology=none",
                "controller name=Host",
                "endpoint security=SecureConnect; vendor=Acme; model=Hub",
                "endpoint security=1; vendor=Acme",
                "endpoint vendor=Acme; model=Drive",
                "endpoint security=1; vendor=Acme; model=Dock",
                "endpoint security=1; vendor=Acme \"Pro\"; model=Dock 2");
            service.Send("signal TBT_EVT_END_POINT_SECURITY_LEVEL_MISMATCH");
            service.WaitForToasts(2);
            service.Stop();
            // Vendor and model are joined with a comma and quoted, with quotes inside a name
            // escaped by a backslash.
            Assert.Equal(new[] { "DeviceSecurityLevelMismatch \"Acme, Dock\"", "DeviceSecurityLevelMismatch \"Acme \\\"Pro\\\", Dock 2\"" },
                service.Toasts);
        }

        [Fact]
        public void LogonResendsWaitingDevicesAndSafeModeOnlyOnce()
        {
            var service = new HostedService(
                "controller name=Host 1; safemode=true",
                "endpoint route=1; state=WaitingForUserApproval",
                "endpoint route=3; state=2",
                "endpoint route=1-3; state=WaitingForUserApproval",
                "controller name=Host 2; safemode=false; topology=none");
            service.Send("session SessionUnlock");
            service.Send("session SessionLogon");
            service.Send("session SessionLogon");
            service.Send("signal TBT_EVT_CONTROLLER_IN_SAFE_MODE");
            service.Send("signal TBT_EVT_DEV_CONNECTED");
            service.WaitForToasts(6);
            service.Stop();
            // Of Host 1's endpoints only routes 1 and 1-3 wait for approval: unlock gives nothing,
            // each logon resends those two, the safe-mode toast comes only at the first logon, and
            // the later safe-mode signal adds none.
            Assert.Equal(new[]
            {
                "Content DeviceConnected", "Content DeviceConnected", "Content HostControllerInSafeMode",
                "Content DeviceConnected", "Content DeviceConnected",
                "Content DeviceConnected",
            }, service.Toasts);
        }

        [Fact]
        public void InstallUtilRunsTheProjectInstaller()
        {
            var startInfo = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe ThunderboltService.exe")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var installUtil = Process.Start(startInfo))
            {
                // Output is read to its end before waiting, so a full pipe cannot block the child
                // process.
                string output = installUtil.StandardOutput.ReadToEnd();
                installUtil.WaitForExit();
                Assert.Equal(0, installUtil.ExitCode);
                Assert.Contains("OnAfterInstall", output);
            }
        }
    }
}
