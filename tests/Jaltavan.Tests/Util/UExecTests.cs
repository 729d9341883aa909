/*
 * Tests the update run started by UExec's Clone. Each test points XDG_CONFIG_HOME at a fresh temp
 * folder, writes an update.xml of Add and Remove entries, puts downloads in the shared temp
 * Updates/Plugins folder, then checks the boolean result and the files left behind. The
 * constructor builds the folder layout and Dispose undoes it, so every test starts empty.
 */
using System;
using System.IO;
using System.Xml;
using Jaltavan.Util;
using Xunit;

namespace Jaltavan.Tests.Util
{
    // The update run reads update.xml under the application-data folder (XDG_CONFIG_HOME under
    // Mono) and copies the downloads of the temp folder next to the program folder.
    [Collection("AppData")]
    public class UExecTests : IDisposable
    {
        readonly string home = Path.Combine(Path.GetTempPath(), "uexec-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved so Dispose can restore it; the AppData collection keeps tests that change this
        /// process-wide variable from running at the same time.
        /// </summary>
        readonly string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        readonly string updateDir, downloads, bin, plugins;
        /// <summary>
        /// A GUID name is needed because the downloads folder lies outside home and is not deleted
        /// as a whole.
        /// </summary>
        readonly string name = "plug-" + Guid.NewGuid().ToString("N") + ".dll";

        public UExecTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            updateDir = Path.Combine(home, "Jaltavan", "Synapse", "Update");
            downloads = Path.Combine(Path.GetTempPath(), "Jaltavan", "Synapse", "Updates", "Plugins");
            bin = Path.Combine(home, "Synapse", "Bin");
            plugins = Path.Combine(home, "Synapse", "Plugins");
            Directory.CreateDirectory(updateDir);
            Directory.CreateDirectory(downloads);
            Directory.CreateDirectory(bin);
            Directory.CreateDirectory(plugins);
            // The location file names the Bin folder, and the tests expect the Plugins target to
            // resolve to the Plugins folder beside it.
            File.WriteAllText(Path.Combine(home, "Jaltavan", "Synapse", "Synapse.location"), bin + "\n");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
            Directory.Delete(home, true);
            // Only this test's download is removed from the shared folder; File.Delete does not
            // throw when the file is already gone.
            File.Delete(Path.Combine(downloads, name));
        }

        void WriteUpdate(string entries)
        {
            File.WriteAllText(Path.Combine(updateDir, "update.xml"), "<Updates>" + entries + "</Updates>");
        }

        [Fact]
        public void AddCopiesTheDownloadIntoPluginsAndCleansUp()
        {
            File.WriteAllText(Path.Combine(downloads, name), "new plug-in");
            File.WriteAllText(Path.Combine(plugins, "old.dll"), "old");
            WriteUpdate("<File op=\"Add\" target=\"Plugins\" file=\"" + name + "\" version=\"2.0\"/>" +
                        "<File op=\"Remove\" target=\"Plugins\" file=\"old.dll\" version=\"1.0\"/>");

            Assert.True((bool)new UExec().Clone());

            Assert.Equal("new plug-in", File.ReadAllText(Path.Combine(plugins, name)));
            Assert.False(File.Exists(Path.Combine(plugins, "old.dll")));
            // On success both the download and update.xml are expected to be consumed.
            Assert.False(File.Exists(Path.Combine(downloads, name)));
            Assert.False(File.Exists(Path.Combine(updateDir, "update.xml")));
            XmlDocument added = new XmlDocument();
            added.Load(Path.Combine(updateDir, "addedFiles.xml"));
            XmlNode file = added.SelectSingleNode("//Added/File");
            Assert.Equal("2.0", file.Attributes["version"].Value);
            // Only the suffix is checked, so the recorded name may carry a folder.
            Assert.EndsWith(name, file.Attributes["name"].Value);
        }

        [Fact]
        public void RefusesMissingDownloadsEscapesUnknownTargetsAndDamagedXml()
        {
            WriteUpdate("<File op=\"Add\" target=\"Plugins\" file=\"" + name + "\" version=\"1\"/>");
            Assert.False((bool)new UExec().Clone());
            // A failed run must leave update.xml for a later attempt.
            Assert.True(File.Exists(Path.Combine(updateDir, "update.xml")));

            File.WriteAllText(Path.Combine(downloads, name), "x");
            // The download exists, so only the path climbing out of Plugins can cause this
            // refusal.
            WriteUpdate("<File op=\"Add\" target=\"Plugins\" file=\"../../" + name + "\" version=\"1\"/>");
            Assert.False((bool)new UExec().Clone());
            WriteUpdate("<File op=\"Add\" target=\"Desktop\" file=\"" + name + "\" version=\"1\"/>");
            Assert.False((bool)new UExec().Clone());
            // Truncated XML must give false rather than an exception.
            File.WriteAllText(Path.Combine(updateDir, "update.xml"), "<Updates><File op=");
            Assert.False((bool)new UExec().Clone());
            Assert.False(File.Exists(Path.Combine(plugins, name)));
        }
    }
}
