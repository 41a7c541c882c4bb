/*
 * Checks that a logger set to Error drops an info message and writes only the error line, ending
 * with its level and text.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ThunderboltService.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void WritesOnlyMessagesAtOrAboveItsLevelWithTheirLevel()
        {
            // A fresh GUID keeps the log file new, since Logger appends to any existing file.
            string name = "LoggerTests-" + Guid.NewGuid();
            var log = new TbtServiceUtilities.Logger(TraceLevel.Error, name);
            log.LogInfo("info message");
            log.LogErr("error message");
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".log");
            string[] lines = File.ReadAllLines(path);
            File.Delete(path);
            Assert.Single(lines);
            Assert.EndsWith(" Error error message", lines[0]);
        }
    }
}
