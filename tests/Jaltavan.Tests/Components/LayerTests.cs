/*
 * Checks layers together with the propagators and rules that train them. A weight layer feeding a
 * tanh function layer is checked forward against the closed form and backward against central
 * differences. An RBF layer's answers and its competitive training are checked too, as are XML
 * round trips of layers and a function source. Each propagator is attached to its layer and given
 * that layer's forward input through BufferedSignal before an error is set. The backward pass
 * works from that stored input, not from anything it recomputes.
 */
using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Plugins;
using Jaltavan.Plugins.ErrorMetrics;
using Jaltavan.Plugins.Functions;
using Xunit;

namespace Jaltavan.Tests.Components
{
    public class LayerTests
    {
        static Matrix M(int rows, int cols, params double[] v)
        {
            return new Matrix(rows, cols, v, true);
        }

        /// <summary>
        /// y = tanh(x * W + b) through a weight layer and a tanh function layer.
        /// </summary>
        static double Forward(WeightLayer wl, FunctionLayer fl, Matrix x)
        {
            wl.SetSignal(new Signal(x));
            fl.SetSignal(wl.GetSignal()[0]);
            return fl.GetSignal()[0].Data.data[0];
        }

        [Fact]
        public void WeightAndTanhLayersPassTheSignalForwardAndTheGradientBack()
        {
            WeightLayer wl = new WeightLayer(2, 1);
            wl.DataMatrix = M(2, 1, 0.5, -0.25);
            FunctionLayer fl = new FunctionLayer();
            fl.Function = new Tanh();
            fl.Inputs = new[] { 1 };
            fl.DataMatrix = M(1, 1, 0.25);
            Matrix x = M(1, 2, 2, 1);

            // 2 * 0.5 + 1 * -0.25 + 0.25 = 1
            Assert.Equal(System.Math.Tanh(1), Forward(wl, fl, x), 12);

            FunctionLayerPropagator fp = new FunctionLayerPropagator();
            fp.AttachTo(fl);
            // The function propagator gets the tanh input, which is the weight layer's output. The
            // weight propagator gets x. With an error of 1, the gradients it gives are the plain
            // derivatives of y.
            fp.BufferedSignal = wl.GetSignal();
            fp.SetSignal(new Signal(M(1, 1, 1)));
            WeightLayerPropagator wp = new WeightLayerPropagator();
            wp.AttachTo(wl);
            wp.BufferedSignal = new[] { new Signal(x) };
            wp.SetSignal(fp.GetSignal()[0]);

            // dy/dW (JacobianTErr), dy/db (Gradient) and dy/dx (the signal passed back) against
            // central differences.
            const double h = 1e-6;
            for (int i = 0; i < 2; i++)
            {
                double w = wl.DataMatrix.data[i];
                // Each weight is nudged by ±h and put back before the next is tried, because
                // Forward reads wl.DataMatrix directly.
                wl.DataMatrix.data[i] = w + h;
                double up = Forward(wl, fl, x);
                wl.DataMatrix.data[i] = w - h;
                double down = Forward(wl, fl, x);
                wl.DataMatrix.data[i] = w;
                Assert.Equal((up - down) / (2 * h), wp.JacobianTErr.data[i], 6);

                // The inputs are nudged on clones, so x stays unchanged for the weight checks in
                // the next pass.
                Matrix xu = x.MClone(), xd = x.MClone();
                xu.data[i] += h;
                xd.data[i] -= h;
                Assert.Equal((Forward(wl, fl, xu) - Forward(wl, fl, xd)) / (2 * h), wp.GetSignal()[0].Data.data[i], 6);
            }
            // The bias is changed by replacing the function layer's DataMatrix. The expected slope
            // is 1 − tanh²(1), about 0.42.
            fl.DataMatrix = M(1, 1, 0.25 + h);
            double bu = Forward(wl, fl, x);
            fl.DataMatrix = M(1, 1, 0.25 - h);
            double bd = Forward(wl, fl, x);
            Assert.Equal((bu - bd) / (2 * h), fp.Gradient.Data.data[0], 6);
        }

        [Fact]
        public void RbfLayerOfMoreUnitsThanInputsAnswersForEachUnitAndTrainsItsCentresOntoTheClusters()
        {
            // Three units on two inputs, the weight columns at (0, 0), (3, 1) and (5, 5).
            RBFLayer rbf = new RBFLayer { Metric = new L2Metric() };
            rbf.Inputs = new[] { 2 };
            rbf.Outputs = new[] { 3 };
            rbf.DataMatrix = M(2, 3, 0, 3, 5, 0, 1, 5);
            rbf.SetSignal(new Signal(M(1, 2, 1, 1)));
            // Unit j's L2 errors to (1, 1) sum to s = 1, 2 and 16 and average s / 2: exp(-(s / 2) / (2 s²)).
            double[] s = { 1, 2, 16 };
            for (int j = 0; j < 3; j++)
                Assert.Equal(System.Math.Exp(-1 / (4 * s[j])), rbf.GetSignal()[0].Data.data[j], 12);

            // The competitive rule, after the layer took the samples, moves each centre to a cluster.
            rbf.DataMatrix = M(2, 3, 1, 3, 1, 1, 1, 3);
            rbf.SetSignal(new Signal(M(6, 2, -0.2, 0, 0.2, 0, 3.8, 0, 4.2, 0, 0, 3.8, 0, 4.2)));
            CompetitiveUpdate rule = new CompetitiveUpdate();
            rule.AttachTo(rbf);
            for (int i = 0; i < 100; i++)
                rule.Update(true);
            // The centres are read row by row: x values 0, 4, 0 then y values 0, 0, 4, checked to
            // one decimal.
            double[] centres = { 0, 4, 0, 0, 0, 4 };
            for (int i = 0; i < 6; i++)
                Assert.Equal(centres[i], rbf.DataMatrix.data[i], 1);
        }

        [Fact]
        public void SavedLayersLoadWithTheirFunctionAndWeights()
        {
            // Tanh and Sine are registered once, with no duplicates on later runs, before the
            // round trips below rebuild a Tanh and a Sine from XML.
            foreach (System.Type t in new[] { typeof(Tanh), typeof(Sine) })
                if (!TypeHolder.LoadedTypes.Contains(t))
                    TypeHolder.LoadedTypes.Add(t);
            FunctionLayer fl = new FunctionLayer();
            Tanh tanh = new Tanh();
            tanh.Slope = 3;
            fl.Function = tanh;
            fl.Inputs = new[] { 2 };
            fl.DataMatrix = M(1, 2, 0.5, -0.5);
            WeightLayer wl = new WeightLayer(2, 1);
            wl.DataMatrix = M(2, 1, 1.5, -2);
            wl.Locked = true;

            FunctionLayer fl2 = new FunctionLayer();
            fl2.FromXml(fl.ToXml());
            WeightLayer wl2 = new WeightLayer();
            wl2.FromXml(wl.ToXml());
            Jaltavan.Plugins.FunctionSource.FunctionSource source = new Jaltavan.Plugins.FunctionSource.FunctionSource();
            Sine sine = new Sine();
            sine.Period = 4;
            source.Function = sine;
            source.Samples = 20;
            source.Max = 2;
            Jaltavan.Plugins.FunctionSource.FunctionSource source2 = new Jaltavan.Plugins.FunctionSource.FunctionSource();
            source2.FromXml(source.ToXml());

            // A slope of 3 gives tanh(0.6), which shows the function's settings survive the round
            // trip along with its type.
            Assert.Equal(System.Math.Tanh(3 * 0.2), fl2.Function.Evaluate(M(1, 1, 0.2)).data[0], 12);
            Assert.Equal(new double[] { 0.5, -0.5 }, fl2.DataMatrix.data);
            Assert.Equal(new double[] { 1.5, -2 }, wl2.DataMatrix.data);
            // wl2 is built with no sizes, so its input width of 2 and its Locked flag both come
            // from the XML of wl.
            Assert.Equal(new[] { 2 }, wl2.Inputs);
            Assert.True(wl2.Locked);
            // A sine's default range is one period.
            Assert.Equal(4, source2.Function.DefaultMax, 12);
            Assert.Equal(20, source2.Samples);
            Assert.Equal(2, source2.Max);
        }
    }
}
