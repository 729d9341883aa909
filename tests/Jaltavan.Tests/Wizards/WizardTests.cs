using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.GLib;
using Jaltavan.Plugins.Data;
using Jaltavan.ProtoWizard;
using Xunit;

namespace Jaltavan.Tests.Wizards
{
    // Starts the program in its own folders as StartTests does, so not beside it: the working
    // directory is the process's.
    [Collection("Program start")]
    public class WizardTests : IDisposable
    {
        // The libraries are built once a process, from the types loaded so far: each start here
        // builds them anew and leaves the types as it found them.
        readonly List<Type> loaded = new List<Type>(TypeHolder.LoadedTypes);

        public void Dispose()
        {
            TypeHolder.LoadedTypes.Clear();
            TypeHolder.LoadedTypes.AddRange(loaded);
            SysLib.IsLoaded = false;
        }

        // The layout the program runs in, with the built plug-ins: the start page takes its
        // wizards from there.
        internal static Jaltavan.Synapse.Synapse Start(out string root)
        {
            root = Path.Combine(Path.GetTempPath(), "SynapseWizard" + Guid.NewGuid().ToString("N"));
            string bin = Path.Combine(root, "bin"), plugins = Path.Combine(root, "plugins");
            Directory.CreateDirectory(bin);
            Directory.CreateDirectory(plugins);
            Link(typeof(TypeHolder).Assembly.Location, bin);
            Link(typeof(DevComponents.DotNetBar.Bar).Assembly.Location, bin);
            foreach (string dll in new[] { "NPlot.dll", "Hexagonal.dll" })
                Link(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dll), bin);
            Link(typeof(Jaltavan.Plugins.Wizards.StaticWizard).Assembly.Location, plugins);
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = bin;
            SysLib.IsLoaded = false;
            try
            {
                return new Jaltavan.Synapse.Synapse(null);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        static void Link(string file, string dir)
        {
            System.Diagnostics.Process.Start("ln", "-s \"" + file + "\" \"" + dir + "\"").WaitForExit();
        }

        // A small CSV file: two inputs and a target.
        static DataUnit Csv()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllText(path, "a,b,t\n0,1,1\n1,0,1\n1,1,0\n0,0,0\n0.5,1,0.5\n1,0.5,0.5\n");
            CVSFileGUI csv = new CVSFileGUI();
            csv.Filename = path;
            csv.RegxRow = "[^\\r|^\\n]+";
            csv.RegxCol = "[^,^\\r^\\n*]+";
            csv.PercentAsValidation = 0;
            DataUnit unit = new DataUnit(csv);
            unit.ReCalc(true);
            return unit;
        }

        // What BasicWizard does for the start page's "function modelling" and the other two: the
        // data stage on the unit, the target t as output, then the wizard's panes and Finish.
        static void RunWizard(Jaltavan.Synapse.Synapse main, string name, Structure structure, DataUnit unit)
        {
            EndStage wizard = (EndStage)GSysLib.WizardLib.GetInstance(name);
            wizard.Structure = structure;
            LoadDataStage data = new LoadDataStage(main.nexus);
            Panel area = new Panel();
            data.StageArea = wizard.StageArea = area;
            data.StageBackExit += (s, e) => wizard.EnterFront(s);

            data.EnterFront(null);
            // Input data, the input features less the target, the same unit as output data.
            data.InData = unit;
            data.HandleNext(null, null);
            data.SelectedInputFeatures.Remove("t");
            data.HandleNext(null, null);
            data.OutData = unit;
            data.HandleNext(null, null);
            Assert.Equal(new[] { "t" }, data.SelectedOutputFeatures);
            data.HandleNext(null, null);

            // The wizard's own panes: the detected data size, then the problem.
            Assert.Equal("DataSizePane", area.Controls[0].GetType().Name);
            wizard.HandleNext(null, null);
            Assert.Equal("ProblemConfigurePane", area.Controls[0].GetType().Name);
            wizard.HandleFinish(null, null);
        }

        [Fact]
        public void StaticWizardWalksItsStagesOnACsvFileAndBuildsTheNetwork()
        {
            string root;
            using (Jaltavan.Synapse.Synapse main = Start(out root))
            {
                Structure structure = main.nexus.Solution.GetWorkAreas()[0].Structure;
                DataUnit unit = Csv();
                RunWizard(main, "Jaltavan.Plugins.Wizards.StaticWizard", structure, unit);

                string[] kinds = StructureProcessor.GetGPlugs(structure).Select(b => b.Component.GetType().Name).ToArray();
                Assert.Equal(2, kinds.Count(k => k == "DataSourceGui"));
                Assert.Equal(2, kinds.Count(k => k == "FunctionLayerGui"));
                Assert.Single(kinds, "DeltaTermGUI");
                Assert.Equal("Jaltavan.Plugins.ControlSystems.StaticXPropGUI", structure.ControlSystem.GetType().FullName);
                // The data sources hold the unit, and the network's widths follow the chosen
                // features: two inputs, a hidden layer of four, one target.
                Assert.All(StructureProcessor.Search(structure, typeof(ColumnRemover)),
                    b => Assert.Contains(unit, (DataUnitCollection)b.Component));
                Assert.True(structure.Validate());
                int[][] weights = StructureProcessor.GetGPlugs(structure).Where(b => b.Component.GetType().Name == "WeightLayerGUI")
                    .Select(b => new[] { ((SignalReciever)b.Component).Inputs[0], ((SignalEmitter)b.Component).Outputs[0] }).ToArray();
                Assert.Equal(new[] { new[] { 2, 4 }, new[] { 4, 1 } }, weights);
            }
            Directory.Delete(root, true);
        }

        // A work area that already holds a weight layer and a delta terminator: the wizard's data
        // sources are found among its own parts, so every link of its network is valid.
        [Fact]
        public void WizardBuildsAValidNetworkBesideOtherParts()
        {
            string root;
            using (Jaltavan.Synapse.Synapse main = Start(out root))
            {
                Structure structure = main.nexus.Solution.GetWorkAreas()[0].Structure;
                Jaltavan.Tests.PostProcess.ProbeTests.Box(structure, new Jaltavan.Plugins.WeightLayerGUI());
                Jaltavan.Tests.PostProcess.ProbeTests.Box(structure, new Jaltavan.Plugins.DeltaTermGUI());
                RunWizard(main, "Jaltavan.Plugins.Wizards.StaticWizard", structure, Csv());

                Assert.NotEmpty(structure.GLinks);
                Assert.All(structure.GLinks, l => Assert.True(l.Valid, l.ToString()));
            }
            Directory.Delete(root, true);
        }

        [Fact]
        public void WizardStagesLeftEmptyAreRefused()
        {
            string root;
            using (Jaltavan.Synapse.Synapse main = Start(out root))
            {
                LoadDataStage data = new LoadDataStage(main.nexus);
                data.StageArea = new Panel();
                data.EnterFront(null);
                // No input data: Next is off.
                Assert.False(data.WButtonState[2]);
                data.InData = data.OutData = Csv();
                data.HandleNext(null, null);
                data.HandleNext(null, null);
                data.HandleNext(null, null);
                // Every feature is an input, so no target is left: Next is off.
                Assert.Empty(data.SelectedOutputFeatures);
                Assert.False(data.WButtonState[2]);

                // The wizard follows only a stage that chose the data.
                WizardStage wizard = GSysLib.WizardLib.GetInstance("Jaltavan.Plugins.Wizards.TimeWizard");
                wizard.StageArea = new Panel();
                Assert.Throws<ArgumentException>(() => wizard.EnterFront(new Jaltavan.Plugins.Wizards.ClassWizard()));
            }
            Directory.Delete(root, true);
        }
    }
}
