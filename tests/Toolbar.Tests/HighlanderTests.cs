/*
 * Each test starts the program in its own ShellHost and watches the task host through host
 * commands and the host's output. The first test listens on the task host's event node and waits
 * for the final value, then checks that the value 100 was also heard and that no errors were
 * logged. The second holds the component manifest open with no sharing, so the start has to report
 * an IOException; a 20-second timer releases the lock if the error never comes. The third raises a
 * platform-update event and expects it relayed to the toolbar's node and stored in the profile.
 */
using System.IO;
using System.Threading;
using Xunit;

namespace Toolbar.Tests
{
    /// <summary>The task host (Highlander) as the host starts it.</summary>
    public class HighlanderTests
    {
        [Fact]
        public void StartLoadsAndConfiguresTheTaskComponents()
        {
            using ShellHost shell = new ShellHost();
            shell.Start("listen HighlanderEventNode HighlanderEventNamespace 1");

            // The first run installs the manifest's task components; the reload round configures them (100 %), then completes.
            Assert.True(shell.Until(() => shell.Output.Contains("heard HighlanderEventNode HighlanderEventNamespace 1: 1000")));
            // Removing carriage returns lets the trailing "\n" mark the end of the value, because
            // "1: 100" is also the start of "1: 1000", the completion value awaited above.
            Assert.Contains("heard HighlanderEventNode HighlanderEventNamespace 1: 100\n", shell.Output.Replace("\r", ""));
            Assert.Contains("no errors", shell.Host.Execute("errors"));
        }

        [Fact]
        public void ManifestThatStaysLockedFailsTheStartInsteadOfHangingIt()
        {
            using ShellHost shell = new ShellHost();
            FileStream locked = new FileStream(Path.Combine(shell.Profile, "AppManager", "CM.xml"), FileMode.Open, FileAccess.Read, FileShare.None);
            using Timer release = new Timer(_ => locked.Dispose(), null, 20000, Timeout.Infinite);
            shell.Start();
            Assert.True(shell.Until(() => shell.Host.Execute("errors").Contains("IOException: Failed on open file: \\AppManager\\CM.xml")));
            locked.Dispose();
        }

        [Fact]
        public void PlatformUpdateIsStoredAndPassedToTheToolbar()
        {
            using ShellHost shell = new ShellHost();
            shell.Start("listen ChameleonEventNode ChameleonEventNameSpace 202");

            shell.Host.Execute("event AppManagerEventNode AppManagerEventNamespace 101 2 http://download.example/setup.exe");
            Assert.True(shell.Until(() => shell.Output.Contains("heard ChameleonEventNode ChameleonEventNameSpace 202: 2, http://download.example/setup.exe")));
            string stored = shell.ProfileFile("IsolatedStorage/Chameleon/VersionIndependent/Update/Update.xml");
            Assert.Contains("<PlatformUpdate>2</PlatformUpdate>", stored);
            Assert.Contains("<DownloadLink>http://download.example/setup.exe</DownloadLink>", stored);
            Assert.Contains("\"ChameleonHasUpdate\" Type=\"double\">1<", shell.ProfileFile("usersysinfo.xml"));
        }
    }
}
