/*
 * Runs the built program under mono with a BACKUP command for folder AB12, as a user would, and
 * expects it to stop before doing any work. Its mailbox variable points at a one-folder XML file
 * and its config home at a fresh temp directory. The test then checks that the process exits with
 * code 0 within a minute and leaves no .pst or .log file under that directory. Each theory case
 * writes its own Lang registry value first, and Dispose deletes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 005's start, run as a user runs it: the licence stand-in refuses, so no command runs and nothing is logged.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        const string LangKey = @"Software\4Team\OutlookFolderBackup";
        /// <summary>
        /// The GUID suffix in "N" format is 32 hex digits without hyphens, so every test instance
        /// gets a directory of its own.
        /// </summary>
        readonly string home = Path.Combine(Path.GetTempPath(), "ofb-start-" + Guid.NewGuid().ToString("N"));

        public ProgramTests()
        {
            Directory.CreateDirectory(home);
            File.WriteAllText(Path.Combine(home, "mailbox.xml"),
                "<store name=\"Mailbox\"><folder name=\"Projects\" entryId=\"AB12\"><item class=\"IPM.Note\"><Subject>Plan</Subject></item></folder></store>");
        }

        public void Dispose()
        {
            // Passing false to DeleteValue ignores a missing value, so Dispose still works when a
            // test failed before writing Lang.
            using (var key = Registry.CurrentUser.CreateSubKey(LangKey))
                key.DeleteValue("Lang", false);
            Directory.Delete(home, true);
        }

        [Theory]
        [InlineData("DE")]
        [InlineData("nonsense")]
        public void RefusedLicenceEndsTheStartBeforeAnyCommand(string lang)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(LangKey))
                key.SetValue("Lang", lang);
            // The path climbs four levels from the test output directory to the other project's
            // Debug net48 build, so that project must be built first.
            var exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                @"../../../../005_OutlookFolderBackup/bin/Debug/net48/OutlookFolderBackup.exe"));
            // UseShellExecute has to be false for the EnvironmentVariables set on the next lines
            // to reach the child process.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" BACKUP AB12") { UseShellExecute = false };
            start.EnvironmentVariables["OUTLOOK_MAILBOX"] = Path.Combine(home, "mailbox.xml");
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = home;
            using (var process = Process.Start(start))
            {
                // WaitForExit returns false after 60 seconds, so a start that hangs fails here
                // instead of blocking the run.
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
            }
            // Backups and logs would both live under the config folder (%appdata%).
            Assert.Empty(Directory.GetFiles(home, "*.pst", SearchOption.AllDirectories));
            Assert.Empty(Directory.GetFiles(home, "*.log", SearchOption.AllDirectories));
        }
    }
}
