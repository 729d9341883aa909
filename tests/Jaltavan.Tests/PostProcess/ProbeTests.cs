using System.Collections.Generic;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Maths;
using Jaltavan.Plugins;
using Jaltavan.Plugins.ControlSystems;
using Jaltavan.Plugins.PostProcessing;
using Xunit;

namespace Jaltavan.Tests.PostProcess
{
    public class ProbeTests
    {
        static GPlugBox Box(Structure s, GuiPlug plug)
        {
            GPlugBox box = new GPlugBox(plug, s);
            box.Defaultify();
            s.Add(box);
            return box;
        }

        /// <summary>
        /// The probe takes the inputs of a data source by name and runs one row of typed values
        /// through the network to the probed layer.
        /// </summary>
        [Fact]
        public void ProbeRunsTypedInputsThroughTheNetwork()
        {
            // The libraries the designer fills from the plug-ins at its start, put back after.
            List<System.Type> loaded = new List<System.Type>(TypeHolder.LoadedTypes);
            bool wasLoaded = SysLib.IsLoaded;
            try
            {
                foreach (System.Type t in typeof(ProbeBase).Assembly.GetTypes())
                    if (typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && !TypeHolder.LoadedTypes.Contains(t))
                        TypeHolder.LoadedTypes.Add(t);
                SysLib.InitLib();
                GSysLib.InitSys();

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
    }
}
