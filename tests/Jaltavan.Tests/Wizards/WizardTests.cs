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
        static DataUnit Csv(string text = "a,b,t\n0,1,1\n1,0,1\n1,1,0\n0,0,0\n0.5,1,0.5\n1,0.5,0.5\n")
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllText(path, text);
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
        // data stage on the unit, the target (t unless others are named) as output, then the
        // wizard's panes and Finish.
        static EndStage RunWizard(Jaltavan.Synapse.Synapse main, string name, Structure structure, DataUnit unit, params string[] target)
        {
            if (target.Length == 0) target = new[] { "t" };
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
            data.SelectedInputFeatures.RemoveAll(target.Contains);
            data.HandleNext(null, null);
            data.OutData = unit;
            data.HandleNext(null, null);
            Assert.Equal(target, data.SelectedOutputFeatures);
            data.HandleNext(null, null);

            // The wizard's own panes: the detected data size, then the problem.
            Assert.Equal("DataSizePane", area.Controls[0].GetType().Name);
            wizard.HandleNext(null, null);
            Assert.Equal("ProblemConfigurePane", area.Controls[0].GetType().Name);
            wizard.HandleFinish(null, null);
            return wizard;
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
                // 120 rows of two inputs: the data size counts 60 rows a column, 3 in 100.
                string rows = "a,b,t\n";
                for (int i = 0; i < 120; i++)
                    rows += i % 2 + "," + i % 3 + "," + i % 5 + "\n";
                EndStage wizard = RunWizard(main, "Jaltavan.Plugins.Wizards.StaticWizard", structure, Csv(rows));
                Assert.Equal(3, ((Jaltavan.Plugins.Wizards.StaticWizard)wizard).datasize);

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

        // A text class comes in as one column a class: the network ends in as many outputs.
        [Fact]
        public void ClassificationWizardOnATextClassBuildsAValidNetworkWithTwoOutputs()
        {
            string root;
            using (Jaltavan.Synapse.Synapse main = Start(out root))
            {
                Structure structure = main.nexus.Solution.GetWorkAreas()[0].Structure;
                DataUnit unit = Csv("a,b,cls\n0,0,lo\n1,1,hi\n0.2,0.4,lo\n0.9,0.6,hi\n");
                RunWizard(main, "Jaltavan.Plugins.Wizards.ClassWizard", structure, unit, "C_lo", "C_hi");

                Assert.True(structure.Validate());
                Assert.Equal(new[] { 2, 2 }, ((SignalReciever)StructureProcessor.Search(structure, typeof(Jaltavan.Learning.Terminator))[0].Component).Inputs);
            }
            Directory.Delete(root, true);
        }

        // The target comes scaled to -1..1, so the output layer must reach both ends.
        [Fact]
        public void ClassificationWizardLearnsSeparableClasses()
        {
            string root;
            using (Jaltavan.Synapse.Synapse main = Start(out root))
            {
                Structure structure = main.nexus.Solution.GetWorkAreas()[0].Structure;
                DataUnit unit = Csv("a,b,t\n0,0,0\n0.2,0.3,0\n0.4,0.1,0\n0.1,0.6,0\n1,1,1\n0.8,0.7,1\n0.6,0.9,1\n0.9,0.4,1\n");
                RunWizard(main, "Jaltavan.Plugins.Wizards.ClassWizard", structure, unit);

                Jaltavan.Plugins.ControlSystems.StaticXPropGUI cs = (Jaltavan.Plugins.ControlSystems.StaticXPropGUI)structure.ControlSystem;
                cs.MaxEpochs = 100;
                cs.Run();
                Assert.InRange(((Jaltavan.Plugins.DeltaTerminator)StructureProcessor.Search(structure, typeof(Jaltavan.Learning.Terminator))[0].Component).MSE, 0, 0.01);
            }
            Directory.Delete(root, true);
        }
    }
}
