namespace ThunderboltService
{
    using System;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Control center calls this class to launch predefined events 
    /// </summary>
    internal class ControlCenterEventLauncher
    {
        /// <summary>
        /// Reference to TBT service standard logging mechanism.
        /// </summary>
        private readonly TbtServiceUtilities.Logger log;

        /// <summary>
        /// Constructor for the ControlCenterEventLauncher class.
        /// </summary>
        /// <param name="logger">A reference to the service's log.</param>
        public ControlCenterEventLauncher(TbtServiceUtilities.Logger logger)
        {
            this.log = logger;
        }

        /// <summary>
        /// Launches the control center toast launcher with the passed notification.
        /// </summary>
        /// <returns>
        /// Void
        /// </returns>
        /// <param name="key">
        /// Name of the notification
        /// </param>
        /// <param name="value">
        /// Details of the notification.
        /// </param>
        public void Launch(string key, string value)
        {
            // Any failure here is logged and swallowed, so a notification that cannot be shown
            // never stops the caller.
            try
            {
                string controlCenterExec = Environment.GetFolderPath(Environment.SpecialFolder.Windows)
                                           + @"\TbtControlCenterToastLauncher.exe";
                string launcherArguments = @"SendToastService AppUp.ThunderboltControlCenter_8j3eq9eme6ctt " + QuoteArgument(key) + " " + QuoteArgument(value);

                string cmd = controlCenterExec + " " + launcherArguments;
                // The command is logged before the launch, so it appears in the log even when the
                // launch fails.
                this.log.LogInfo("sending command - " + cmd);
                // No separate application name is passed; the executable path goes in as the first
                // part of cmd.
                SafeNativeMethods.LaunchCommandLineProcess(null, cmd, this.log);
            }
            catch (Exception ex)
            {
                this.log.LogErr("Failed to launch command line process with exception " + ex.ToString());
            }
        }

        /// <summary>
        /// Quotes an argument that is empty or holds white space or quote marks, so that the launched
        /// process reads it back whole by the Windows command line rules; any other argument is left
        /// as it is.
        /// </summary>
        /// <param name="argument">The argument to pass.</param>
        /// <returns>The argument as it goes into the command line.</returns>
        private static string QuoteArgument(string argument)
        {
            if (argument.Length > 0 && argument.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
            {
                return argument;
            }
            // Backslashes before a quote mark, or before the closing quote, are doubled.
            string escaped = Regex.Replace(argument, @"(\\*)""", @"$1$1\""");
            return "\"" + Regex.Replace(escaped, @"(\\+)\z", "$1$1") + "\"";
        }
    }
}
