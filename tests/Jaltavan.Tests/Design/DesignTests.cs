using System;
using System.IO;
using System.Linq;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Settings;
using Jaltavan.Synapse;
using Xunit;

namespace Jaltavan.Tests.Design
{
    /// <summary>The designer window with the real plug-ins, as the program lays them out.</summary>
    public sealed class DesignWindow : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "SynapseDesign" + Guid.NewGuid().ToString("N"));
        public readonly Jaltavan.Synapse.Synapse Main;
        readonly System.Collections.Generic.List<Type> before = new System.Collections.Generic.List<Type>(TypeHolder.LoadedTypes);

        public DesignWindow()
        {
            string bin = Path.Combine(Root, "bin"), plugins = Path.Combine(Root, "plugins");
            Directory.CreateDirectory(bin);
            Directory.CreateDirectory(plugins);
            // Plugins.dll in plugins, and beside SynapseBase what the plug-ins need (NPlot and the other stand-ins).
            System.Reflection.Assembly plug = typeof(Jaltavan.Plugins.Sink.SinkG).Assembly;
            Link(plug.Location, plugins);
            Link(typeof(DevComponents.DotNetBar.Bar).Assembly.Location, bin);
            foreach (System.Reflection.AssemblyName a in plug.GetReferencedAssemblies())
                if (!System.Reflection.Assembly.Load(a).GlobalAssemblyCache)
                    Link(System.Reflection.Assembly.Load(a).Location, bin);
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = bin;
            try { Main = new Jaltavan.Synapse.Synapse(null); }
            finally { Environment.CurrentDirectory = cwd; }
        }

        private static void Link(string file, string dir)
        {
            System.Diagnostics.Process.Start("ln", "-s \"" + file + "\" \"" + dir + "\"").WaitForExit();
        }

        public WorkArea Area { get { return Main.nexus.Solution.GetWorkAreas()[0]; } }

        /// <summary>What a drop from the component sidebar does: a new box for the plug-in at p.</summary>
        public GPlugBox Drop(string type, double x)
        {
            Area.Commander.AddPlug(GSysLib.GuiPlugLib.GetInstance(type), new Vector(x, 100));
            return Area.Structure.Groups.Last().GetLowestLevel()[0];
        }

        /// <summary>A function source, two layers and a sink, linked in a row.</summary>
        public GPlugBox[] Network()
        {
            GPlugBox[] b =
            {
                Drop("Jaltavan.Plugins.FunctionSource.FunctionSourceGui", 60), Drop("Jaltavan.Plugins.WeightLayerGUI", 200),
                Drop("Jaltavan.Plugins.FunctionLayerGui", 340), Drop("Jaltavan.Plugins.Sink.SinkG", 480),
            };
            for (int i = 0; i < 3; i++)
                Area.Commander.GLink(b[i], 0, b[i + 1], 0);
            return b;
        }

        public void Dispose()
        {
            TypeHolder.LoadedTypes.Clear();
            TypeHolder.LoadedTypes.AddRange(before);
            Main.Dispose();
            Directory.Delete(Root, true);
        }
    }

    /// <summary>The window's tests run alone: the window changes the working folder and the loaded types.</summary>
    [CollectionDefinition("Window", DisableParallelization = true)]
    public class WindowCollection : ICollectionFixture<DesignWindow> { }

    [Collection("Window")]
    public class DesignTests
    {
        readonly DesignWindow w;

        public DesignTests(DesignWindow w)
        {
            this.w = w;
            w.Main.nexus.Solution.Filthy = false;
            w.Main.NewProject();
        }

        private static string Ends(Structure s)
        {
            return string.Join(" ", s.GLinks.Select(l => l.From.Name + ">" + l.To.Name).OrderBy(x => x));
        }

        [Fact]
        public void NetworkSavedAsSolutionOpensAgainWithItsComponentsLinksAndSettings()
        {
            GPlugBox[] b = w.Network();
            b[1].Name = "Hidden";
            Setting<int> samples = (Setting<int>)b[0].GetSettings().First(s => s.Name == "Samples");
            samples.Value = 13;
            samples.OnValueChanged();
            string names = string.Join(",", w.Area.Structure.Groups.Select(g => g.Name)), ends = Ends(w.Area.Structure);
            string file = Path.Combine(w.Root, "net.synx");
            w.Main.nexus.Solution.FileName = file;
            typeof(Jaltavan.Synapse.Synapse).GetMethod("SaveProject", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(w.Main, new object[] { false });

            w.Main.NewProject();
            Assert.Empty(w.Area.Structure.Groups);
            w.Main.LoadProject(file);

            Structure s2 = w.Area.Structure;
            Assert.Equal(names, string.Join(",", s2.Groups.Select(g => g.Name)));
            Assert.Equal("FunctionLayer>Sink FunctionSource>Hidden Hidden>FunctionLayer", Ends(s2));
            Assert.Equal(ends, Ends(s2));
            Assert.Equal(13, ((Jaltavan.Plugins.FunctionSource.FunctionSource)s2.GetPlugBox("FunctionSource").GuiPlug).Samples);
            Assert.Contains(w.Main.RecentFiles.ToArray(), r => r.Path == file);
        }

        [Fact]
        public void EditsUndoAndRedoAndTheClipboardAndSnippetsCopyTheSelection()
        {
            GPlugBox[] b = w.Network();
            Commander c = w.Area.Commander;
            Structure s = w.Area.Structure;
            c.Undo();
            Assert.Equal(2, s.GLinks.Length);
            c.Redo();
            c.Undo();
            c.Redo();
            Assert.Equal(3, s.GLinks.Length);

            Group[] tops = s.Groups;
            c.Select(false, tops[1], tops[2]);
            c.GroupSelected();
            Assert.Equal(3, s.Groups.Length);
            c.Undo();
            Assert.Equal(4, s.Groups.Length);

            c.Select(false, tops[0]);
            c.CutSelected();
            Assert.Equal(2, s.GLinks.Length);
            c.Paste(PasteStyle.Relative);
            Assert.Equal(4, s.Groups.Length);
            c.Undo();
            c.Undo();
            Assert.Equal("FunctionLayer>Sink FunctionSource>WeightLayer WeightLayer>FunctionLayer", Ends(s));

            // A snippet of the two layers, saved to its file and dropped back: two boxes and their link.
            c.Select(false, tops[1], tops[2]);
            string file = Path.Combine(w.Root, "layers.synsnip");
            new NetSnippet(s.FormSnippet(s.Selected.Groups)).ToXml().Save(file);
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            c.AddCopy(new NetSnippet(doc, s), new Vector(200, 300));
            Assert.Equal(6, s.Groups.Length);
            Assert.Equal(4, s.GLinks.Length);
        }

        [Fact]
        public void ALinkFromAPortThatEmitsNothingIsRefusedAndADamagedSolutionIsReported()
        {
            GPlugBox[] b = w.Network();
            Assert.False(b[3].CanLinkOn(0));
            Assert.Throws<InvalidCastException>(() => w.Area.Commander.GLink(b[3], 0, b[0], 0));
            Assert.Equal(3, w.Area.Structure.GLinks.Length);

            string reported = null;
            ReportErrorEventHandler h = (o, e) => reported = e.Description;
            w.Main.nexus.Solution.ErrorDetected += h;
            XmlDocument damaged = new XmlDocument();
            damaged.LoadXml("<Solution Name=\"x\" Date=\"y\"><WorkArea /></Solution>");
            w.Main.nexus.Solution.FromXml(damaged);
            w.Main.nexus.Solution.ErrorDetected -= h;
            Assert.Equal("Context not found in project file.", reported);
        }
    }
}
