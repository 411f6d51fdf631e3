/*
 * Checks that Logger.Write appends each message with its exception's type and text to
 * Jalsalix.Setup.log, reading the file back through an external cat process.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Jalsalix.Setup.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void WriteAppendsMessageAndExceptionToTheLogFile()
        {
            // Fresh GUIDs make this run's lines unique, so lines left in the log by earlier runs
            // cannot satisfy the assertions.
            var first = Guid.NewGuid().ToString();
            var second = Guid.NewGuid().ToString();

            Logger.Write(new InvalidOperationException("fault " + first), "message " + first);
            // Both entries must be found, so the second write adds to the file instead of
            // replacing the first.
            Logger.Write(new IOException("fault " + second), "message " + second);

            // Mono keeps the open log unshared, so another process reads it
            var cat = Process.Start(new ProcessStartInfo("cat", "\"" + Logger.LogFile + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            var text = cat.StandardOutput.ReadToEnd();
            Assert.Equal("Jalsalix.Setup.log", Path.GetFileName(Logger.LogFile));
            Assert.Contains("message " + first, text);
            Assert.Contains("System.InvalidOperationException: fault " + first, text);
            Assert.Contains("message " + second, text);
            Assert.Contains("System.IO.IOException: fault " + second, text);
        }
    }
}
