using System.Collections.Generic;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Learning;
using Jaltavan.Maths;
using Jaltavan.Plugins;
using Jaltavan.Plugins.ControlSystems;
using Jaltavan.Plugins.PostProcessing;
using Xunit;

namespace Jaltavan.Tests.PostProcess
{
    public class ProbeTests
    {
        internal static GPlugBox Box(Structure s, GuiPlug plug)
        {
            GPlugBox box = new GPlugBox(plug, s);
            box.Defaultify();
            s.Add(box);
            return box;
        }

        // The libraries the designer fills from the plug-ins at its start, put back after.
        internal static void WithPlugins(System.Action run)
        {
            List<System.Type> loaded = new List<System.Type>(TypeHolder.LoadedTypes);
            bool wasLoaded = SysLib.IsLoaded;
            try
            {
                // Only the plug-ins, in their own order, whatever other tests left loaded.
                TypeHolder.LoadedTypes.Clear();
                foreach (System.Type t in typeof(ProbeBase).Assembly.GetTypes())
                    if (typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && !TypeHolder.LoadedTypes.Contains(t))
                        TypeHolder.LoadedTypes.Add(t);
                SysLib.InitLib();
                GSysLib.InitSys();
                run();
            }
            finally
            {
                TypeHolder.LoadedTypes.Clear();
                TypeHolder.LoadedTypes.AddRange(loaded);
                SysLib.InitLib();
                GSysLib.InitSys();
                SysLib.IsLoaded = wasLoaded;
            }
        }

        // Ten rows of x0 and x1 in 0..10, two of them for validation and none for test, as the
        // CSV file and the wizards give them.
        internal static DataUnit Unit()
        {
            UnitGenerationFormatGUI gen = new UnitGenerationFormatGUI();
            gen.Rows = 10;
            gen.ValPerc = 0.2;
            gen.Custom = true;
            FeatureCapsule a = new FeatureCapsule(), b = new FeatureCapsule();
            a.Name = "x0";
            b.Name = "x1";
            a.Min = b.Min = 0;
            a.Max = b.Max = 10;
            a.RandomMode = b.RandomMode = RandomMode.flat_distribution;
            gen.FeatureCapsules = new[] { a, b };
            DataUnit unit = new DataUnit(gen);
            unit.ReCalc(true);
            return unit;
        }

        /// <summary>
        /// The probe takes the inputs of a data source by name and runs one row of typed values
        /// through the network to the probed layer.
        /// </summary>
        [Fact]
        public void ProbeRunsTypedInputsThroughTheNetwork()
        {
            WithPlugins(delegate
            {
                DataUnit unit = Unit();

                // The unit is one of the solution's, in the work area's context.
                Context ctx = new Context();
                ctx.DataUnits.Add(unit);
                Structure s = new Structure(ctx);
                DataSourceGui ds = new DataSourceGui();
                ds.Add(unit);
                WeightLayerGUI layer = new WeightLayerGUI();
                GPlugBox source = Box(s, ds), probed = Box(s, layer), sink = Box(s, new Jaltavan.Plugins.Sink.SinkG());
                s.Add(new GLink(source, 0, probed, 0));
                s.Add(new GLink(probed, 0, sink, 0));
                layer.DataMatrix = new Matrix(2, 1, new double[] { 1, 2 }, true);
                s.ControlSystem = new StaticXPropGUI();

                ProbeBase probe = new ProbeBase();
                probe.AttachTo(s);
                probe.InitSystem(source.Name, probed.Name);
                string[] names = probe.InputFeatures;
                Assert.Equal(new[] { "x0", "x1" }, names);
                // The typed values are scaled as the source learned from its data, then weighed.
                double want = 0;
                for (int i = 0; i < 2; i++)
                {
                    ScaleInfo si = ds.GetScale(ds.KeeptFeatures[i]);
                    want += (i + 1) * ((i + 3 - si.MinIn) * si.Scale + si.MinOut);
                }
                // One row of typed inputs gives one row of the layer's output.
                Signal[] got = probe.Probe(source.Name, probed.Name, new NamedSignal(new Matrix(1, 2, new double[] { 3, 4 }, true), names));
                Assert.Single(got);
                Assert.Equal(1, got[0].Rows);
                Assert.Equal(1, got[0].Columns);
                Assert.Equal(want, got[0].Data[0, 0], 9);
            });
        }

        // Two data sources on the unit, the first through a weight layer to the terminator and the
        // second as its desired values, trained for three epochs: the boxes x, y, layer, term.
        internal static GPlugBox[] Trained()
        {
            DataUnit unit = Unit();
            Context ctx = new Context();
            ctx.DataUnits.Add(unit);
            Structure s = new Structure(ctx);
            StaticXPropGUI cs = new StaticXPropGUI();
            s.ControlSystem = cs;
            DataSourceGui x = new DataSourceGui(), y = new DataSourceGui();
            x.Add(unit);
            y.Add(unit);
            WeightLayerGUI layer = new WeightLayerGUI();
            DeltaTermGUI term = new DeltaTermGUI();
            term.Inputs = new[] { 2, 2 };
            GPlugBox[] b = { Box(s, x), Box(s, y), Box(s, layer), Box(s, term) };
            s.Add(new GLink(b[0], 0, b[2], 0));
            s.Add(new GLink(b[1], 0, b[3], 0));
            s.Add(new GLink(b[2], 0, b[3], 1));
            layer.DataMatrix = new Matrix(2, 2, 0.3);
            cs.MaxEpochs = 3;
            cs.Run();
            return b;
        }

        /// <summary>
        /// A trained network probed with learning on, as the probe's Refresh does it: the weights
        /// and the epoch stay as they were, so the same input gives the same output each time.
        /// </summary>
        [Fact]
        public void ProbeLeavesTheTrainedNetworkAsItWas()
        {
            WithPlugins(delegate
            {
                GPlugBox[] b = Trained();
                WeightLayerGUI layer = (WeightLayerGUI)b[2].Component;
                ControlSystem cs = b[0].Structure.ControlSystem;
                Assert.NotEqual(0.3, layer.DataMatrix[0, 0]);
                double[] weights = layer.DataMatrix.MClone().data;
                int epoch = cs.CurrentEpoch;

                ProbeBase probe = new ProbeBase();
                probe.AttachTo(b[0].Structure);
                NamedSignal input = new NamedSignal(new Matrix(1, 2, new double[] { 3, 4 }, true), new[] { "x0", "x1" });
                double[] got = new double[2];
                for (int i = 0; i < 2; i++)
                {
                    probe.InitSystem(b[0].Name, b[2].Name);
                    got[i] = probe.Probe(b[0].Name, b[2].Name, input)[0].Data[0, 0];
                }
                Assert.Equal(weights, layer.DataMatrix.data);
                Assert.Equal(epoch, cs.CurrentEpoch);
                Assert.Equal(got[0], got[1]);

                // A probe refused for too many outputs keeps its panel off when shown again.
                ConfigManager.SetParam("Probe_MaxOutFeatures", 0);
                ProbeGUI gui = (ProbeGUI)probe.Control;
                try { gui.Reload(); }
                finally { ConfigManager.Remove("Probe_MaxOutFeatures"); }
                gui.Activate(null);
                System.Windows.Forms.Control split = (System.Windows.Forms.Control)typeof(ProbeGUI)
                    .GetField("mainSplit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(gui);
                Assert.False(split.Enabled);
            });
        }
    }
}
