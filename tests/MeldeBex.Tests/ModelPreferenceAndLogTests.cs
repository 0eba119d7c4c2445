/*
 * Checks that a hidden-dialog flag written to the current user's registry is read by a new
 * UserPreferenceSvc after Dispose, and that log lines reach the day's log file only while
 * DRADATIA_LOG is set.
 */
using System;
using System.IO;
using MeldeBex.Model;
using Microsoft.Win32;
using SmartStartInterfaces;
using Xunit;

namespace MeldeBex.Tests
{
    public class ModelPreferenceAndLogTests
    {
        [Fact]
        public void DoNotShowAgainIsKeptInTheRegistryForTheNextRun()
        {
            var s = ModelServices.Create(loadManifest: false);
            // A Guid in the name means no value from an earlier run can make the first check pass.
            string dialog = "ModelTest-" + Guid.NewGuid().ToString("N");
            Assert.False(s.Svc.UserPreference.IsDialogHidden(dialog));

            s.Svc.UserPreference.SetDialogAsHidden(dialog);
            // Dispose runs before the new instance reads, and the flag is expected to be in the
            // registry by then.
            s.Svc.UserPreference.Dispose();

            Assert.True(new UserPreferenceSvc(s.Svc.OperatingSystem).IsDialogHidden(dialog));
            // The value is removed so the test leaves no entry behind.
            using (var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Obrefen\PrinterDriver\V6.0\UserPreferences\DRADATIA", true))
                key.DeleteValue(dialog);
        }

        [Fact]
        public void LogFileIsWrittenWhenLoggingIsOn()
        {
            var s = ModelServices.Create(loadManifest: false);
            var log = (ILogEvent)s.Provider.GetService(typeof(ILogEvent));
            string marker = "ModelTest-" + Guid.NewGuid().ToString("N");
            var now = DateTime.Now;
            // Month and day are plain integers with no leading zeros, matching the log's dated
            // file name.
            string file = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                + $"\\Obrefen\\DRADATIA\\log\\DradatiaLog-{now.Year}-{now.Month}-{now.Day}.log";

            // This line is logged before the setting is on, so it must not appear in the file.
            log.LogEvent(marker + "-off");
            Environment.SetEnvironmentVariable("DRADATIA_LOG", "log");
            try
            {
                log.LogEvent(marker);
            }
            finally
            {
                Environment.SetEnvironmentVariable("DRADATIA_LOG", null);
            }

            string text = File.ReadAllText(file);
            // The marker must end a line after a space.
            Assert.Contains(" " + marker + Environment.NewLine, text);
            Assert.DoesNotContain(marker + "-off", text);
        }
    }
}
