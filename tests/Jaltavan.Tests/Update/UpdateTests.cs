using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Jaltavan.Core;
using Jaltavan.Plugins;
using Jaltavan.Util.Update;
using Xunit;

namespace Jaltavan.Tests.Update
{
    // The updaters keep their files under the application-data folder (XDG_CONFIG_HOME under
    // Mono) and the temp folder; the program's folders are made under a temporary home.
    [Collection("AppData")]
    public class UpdateTests : IDisposable
    {
        readonly string home = Path.Combine(Path.GetTempPath(), "update-" + Guid.NewGuid().ToString("N"));
        readonly string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        readonly string appData, bin, plugins, served;
        readonly string name = "plug-" + Guid.NewGuid().ToString("N") + ".dll";
        Process server;
        string url;

        public UpdateTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, "config"));
            appData = Path.Combine(home, "config", "Jaltavan", "Synapse");
            bin = Path.Combine(home, "Synapse", "Bin");
            plugins = Path.Combine(home, "Synapse", "Plugins");
            served = Path.Combine(home, "server");
            Directory.CreateDirectory(bin);
            Directory.CreateDirectory(plugins);
            Directory.CreateDirectory(Path.Combine(served, "Plugins"));
            new ConfigManager(Path.Combine(home, "config"));
            ConfigManager.WriteSynapseLocation(bin);
        }

        public void Dispose()
        {
            if (server != null)
            {
                server.Kill();
                server.WaitForExit();
            }
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
            Directory.Delete(home, true);
        }

        // Starts the update server stand-in (stubs/UpdateServer) on a free port, serving the
        // folder "server", and points the settings at it.
        void StartServer()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "UpdateServer", "update_server.py")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            ProcessStartInfo start = new ProcessStartInfo("python3", "\"" + Path.Combine(root, "stubs", "UpdateServer", "update_server.py") +
                "\" --port " + port + " --dir \"" + served + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            server = Process.Start(start);
            // The stand-in prints its address once it listens.
            url = server.StandardOutput.ReadLine();
            ConfigManager.SetParam("Synapse_UpdateServer", url);
            ConfigManager.SetParam("Synapse_UpdateEngineDefs", url + "/updateEngine.xml");
        }

        [Fact]
        public void Updater2DownloadsANewPluginAndUExecPutsItIntoPlugins()
        {
            string plugin = typeof(Updater2).Assembly.Location;
            File.Copy(plugin, Path.Combine(served, "Plugins", name));
            StartServer();

            new Updater2().PreTypeLoad();

            Assert.Equal(File.ReadAllBytes(plugin), File.ReadAllBytes(Path.Combine(plugins, name)));
            // update.xml was written for UExec, which applied it and cleaned up after itself.
            Assert.False(File.Exists(Path.Combine(appData, "Update", "update.xml")));
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "Jaltavan", "Synapse", "Updates", "Plugins", name)));
        }

        [Fact]
        public void AFailedDownloadOrAStoppedServerChangesNothing()
        {
            // A file the server does not have: the download hands back fewer bytes than announced.
            StartServer();
            byte[] got = null;
            DownloadThread download = new DownloadThread();
            download.DownTarget = new DownTarget { url = url + "/files/Plugins/" + name, size = 10 };
            download.CompleteCallback += (dt, data) => got = data;
            download.Download();
            Assert.Empty(got);

            // The server stopped: the engine check fails and Updater2 writes no instructions.
            server.Kill();
            server.WaitForExit();
            server = null;
            Assert.False(new AutoUpdate(new Version(1, 2)).UpdateUpdateEngine());
            new Updater2().PreTypeLoad();
            Assert.False(File.Exists(Path.Combine(appData, "Update", "update.xml")));
        }

        [Fact]
        public void TheEngineCheckWeighsAnEngineOfABuildAndRevision()
        {
            // An engine numbered as "1.0.*" numbers it, for a newer program than this: the check
            // is made, and nothing is to be fetched.
            StartServer();
            string defs = Path.Combine(home, "engines.xml");
            File.WriteAllText(defs, "<UpdateEngine><Product name=\"Synapse\"><Version engine=\"1.0.7000.20000\" requiredProduct=\"1.3\"><URL>"
                + url + "/files/Engine/e.dll</URL></Version></Product></UpdateEngine>");
            ConfigManager.SetParam("Synapse_UpdateEngineDefs", defs);
            Assert.True(new AutoUpdate(new Version(1, 2)).UpdateUpdateEngine());
        }

        [Fact]
        public void TheCoreUpdaterIsCompiledAndCopiesWhatCoreUpdateXmlNames()
        {
            string from = Path.Combine(home, "new.txt"), to = Path.Combine(bin, "core.txt");
            File.WriteAllText(from, "new");
            File.WriteAllText(to, "old");
            Directory.CreateDirectory(Path.Combine(appData, "Update"));
            string coreUpdate = Path.Combine(appData, "Update", "coreUpdate.xml");
            File.WriteAllText(coreUpdate, "<coreUpdate><File From=\"" + from + "\" To=\"" + to + "\"/></coreUpdate>");

            // What the start does once the main window has closed: build supdate.exe and run it.
            typeof(Jaltavan.Synapse.NeuroHedron).GetMethod("UpdateCore", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Jaltavan\\Synapse\\Update\\supdate.exe" });

            for (int i = 0; i < 100 && File.Exists(coreUpdate); i++)
                Thread.Sleep(100);
            Assert.False(File.Exists(coreUpdate));
            Assert.Equal("new", File.ReadAllText(to));
        }
    }
}
