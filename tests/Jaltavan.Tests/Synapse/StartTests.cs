/*
 * Starts the whole program from a folder layout built in a temporary directory, with a plug-in
 * compiled at runtime from source, and checks that the start loads that plug-in, chooses it as the
 * default control system and builds the main window's panes. The test writes settings into the
 * user's application data folder and removes the recent-files entry afterwards. A second, plain
 * test checks PlaceHolder geometry.
 */
using System;
using System.CodeDom.Compiler;
using System.Drawing;
using System.IO;
using Jaltavan.Core;
using Jaltavan.Learning;
using Jaltavan.Maths;
using Microsoft.CSharp;
using Xunit;

namespace Jaltavan.Tests.Synapse
{
    /// <summary>
    /// Grouped with the other tests that write the configuration in the application data folder.
    /// </summary>
    [Collection("AppData")]
    public class StartTests
    {
        // A plug-in with the one thing a new work area needs: a control system.
        const string PluginSource = @"
using System.Windows.Forms; using System.Xml;
using Jaltavan.Core; using Jaltavan.Learning; using Jaltavan.Data;
namespace TestPlugins { public class StillControl : GControlSystem, IPlugin {
 public void Attach(Molecule m) {} public void Benchmark() {} public int CurrentEpoch { get { return 0; } }
 public int CurrentSample { get { return 0; } } public void Detach() {} public bool EpochCompleted { get { return true; } }
 public int MaxEpochs { get; set; } public bool NoUpdate { get; set; } public bool Paused { get { return false; } }
 public void PinnNextEpochAs(SetType s) {} public RepairPolicy RepairPolicy { get; set; }
 public string[] RequiredInterfaces { get { return new string[0]; } } public int SamplesInEpoch { get { return 0; } }
 public int Time { get { return 0; } } public event ReportErrorEventHandler ErrorDetected;
 public Control Gui { get { return new Label(); } } public void Halt() {} public void Pause() {} public void Run() {}
 public void StepEpoch() {} public void StepSample() {} public string Name { get { return ""Still""; } } public void Reset() {}
 public bool Validate() { return true; } public void FromXml(XmlDocument x) {}
 public XmlDocument ToXml() { XmlDocument d = new XmlDocument(); d.LoadXml(""<StillControl/>""); return d; } } }";

        [Fact]
        public void StartLoadsThePluginsAndBuildsTheMainWindow()
        {
            // The layout the program runs in: Bin with SynapseBase, and plugins beside it.
            string root = Path.Combine(Path.GetTempPath(), "SynapseStart" + Guid.NewGuid().ToString("N"));
            string bin = Path.Combine(root, "bin");
            string plugins = Path.Combine(root, "plugins");
            Directory.CreateDirectory(bin);
            Directory.CreateDirectory(plugins);
            // Both the compiler reference and the link into bin point at this already loaded
            // assembly.
            string synapseBase = typeof(TypeHolder).Assembly.Location;
            // Links, not copies, so that a plug-in binds to the SynapseBase already loaded.
            Link(synapseBase, bin);
            Link(typeof(DevComponents.DotNetBar.Bar).Assembly.Location, bin);

            // Built straight into the plugins folder, next to bin, and referencing only the
            // framework assemblies and the loaded base assembly.
            CompilerParameters cp = new CompilerParameters(new[] { "System.dll", "System.Xml.dll", "System.Windows.Forms.dll", synapseBase },
                Path.Combine(plugins, "TestPlugins.dll"));
            CompilerResults res = new CSharpCodeProvider().CompileAssemblyFromSource(cp, PluginSource);
            // A compile error would otherwise surface only as a plug-in missing at start.
            Assert.False(res.Errors.HasErrors);

            // No update check at this start: no test reaches the default update server.
            new ConfigManager(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            ConfigManager.SetParam("Synapse_AutoUpdate", false);
            // A stored recent entry with too few fields is dropped, not a failed start.
            ConfigManager.SetParam("RecentFiles", "{ old.synx, Old }");
            string cwd = Environment.CurrentDirectory;
            // The program is started from bin, as in the layout above; the previous directory is
            // restored in finally.
            Environment.CurrentDirectory = bin;
            try
            {
                using (Jaltavan.Synapse.Synapse main = new Jaltavan.Synapse.Synapse(null))
                {
                    Assert.Contains(TypeHolder.LoadedTypes, t => t.FullName == "TestPlugins.StillControl");
                    Assert.IsType<SynapseCoreLoader>(GSysLib.coreLoader);
                    // The compiled control is the only control system present, so it must be the
                    // default.
                    Assert.Equal("TestPlugins.StillControl", GSysLib.GControlSystemLib.GetDefault().GetType().FullName);
                    Assert.NotNull(main.nexus.ComponentSidebar);
                    Assert.NotNull(main.nexus.FilterBank);
                    Assert.NotNull(main.nexus.PostProcessBank);
                    Assert.NotNull(main.nexus.InputManager);
                    Assert.Single(main.nexus.Solution.GetWorkAreas());
                    // The malformed entry must be absent from the recent list after the start.
                    Assert.DoesNotContain(main.RecentFiles.ToArray(), r => r.Path == "old.synx");
                }
            }
            finally
            {
                ConfigManager.Remove("RecentFiles");
                Environment.CurrentDirectory = cwd;
                Directory.Delete(root, true);
            }
        }

        private static void Link(string file, string dir)
        {
            // Uses the ln tool to make a symbolic link inside dir; WaitForExit makes sure the link
            // exists before the compile and the start use it.
            System.Diagnostics.Process.Start("ln", "-s \"" + file + "\" \"" + dir + "\"").WaitForExit();
        }

        [Fact]
        public void PlaceHolderShowsItsFrameAtThePivotAndLeavesItsItems()
        {
            PlaceHolder frame = new PlaceHolder(new RectangleF(10, 20, 40, 60));
            // The default pivot is the centre of the rectangle: 10 + 40 / 2 = 30 and 20 + 60 / 2 =
            // 50.
            Assert.Equal(new PointF(30, 50), (PointF)frame.Pivot);

            frame.CustomPivot = new Vector(5, 5);
            frame.Pivot = new Vector(100, 100);
            // With the custom pivot at (5, 5), moving the pivot to (100, 100) puts the frame's
            // corner at (95, 95) with its size unchanged.
            Assert.Equal(new RectangleF(95, 95, 40, 60), frame.Contours[0]);
            Assert.Equal(new RectangleF(10, 20, 40, 60), frame.Bounds);
            // Bounds stay at the original rectangle, and the offset is the move of the corner: (95
            // - 10, 95 - 20) = (85, 75).
            Assert.Equal(new PointF(85, 75), (PointF)frame.Offset);
        }
    }
}
