/*
 * Checks the wavelet components against central differences and a training step. Each mother
 * wavelet's Differ at 0.7 must match the slope of its own Evaluate there. For a plain layer and
 * two SimulateMultiDimentional layers, a WaveletLayerProp is attached, the input is buffered and
 * an error signal is set. The signal it passes back and its JacobianTErr must then equal central
 * differences of Weighted, the error-weighted output, taken over each input entry and each data
 * matrix entry. The second test resets a layer, checks where its scales and translations start,
 * and requires one StepUpdate to lower an L2 terminator's error.
 */
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Maths;
using Jaltavan.Plugins;
using Jaltavan.Plugins.ErrorMetrics;
using Jaltavan.Plugins.Functions;
using Xunit;

namespace Jaltavan.Tests.Components
{
    public class WaveletTests
    {
        /// <summary>
        /// Every matrix in this file is built through this helper, so the order of v is the order
        /// of the data array that the loops below index on both sides of each comparison.
        /// </summary>
        static Matrix M(int rows, int cols, params double[] v)
        {
            return new Matrix(rows, cols, v, true);
        }

        /// <summary>
        /// The outputs of the layer for x, weighted by the error e and summed.
        /// </summary>
        static double Weighted(WaveletLayer wl, Matrix x, Matrix e)
        {
            // Sets the input, then reads the output at once, so the output is recomputed for every
            // perturbed input or data matrix. For example, an output (a, b) with e = (0.8, -0.6)
            // gives 0.8a - 0.6b, the scalar whose derivative the propagator must return.
            wl.SetSignal(new Signal(x));
            double s = 0;
            // The loop runs over e's length, so e must have the exact shape of the layer output: 2
            // by 2 for the plain layer and 1 by 2 for the exploded ones.
            for (int i = 0; i < e.data.Length; i++)
                s += wl.GetSignal()[0].Data.data[i] * e.data[i];
            return s;
        }

        [Fact]
        public void WaveletLayerPassesBackTheGradientOfItsOutput()
        {
            // Step for (f(x+h) - f(x-h)) / 2h. The error of this difference is of order h squared,
            // well inside the six decimal places the asserts compare.
            const double h = 1e-6;
            foreach (Wavelet f in new Wavelet[] { new DofGauss(), new Morlet(), new PolyWog1(), new PolyWog2(),
                new PolyWog3(), new RASP1(), new SLOG1(), new SLOG2() })
                Assert.Equal((f.Evaluate(M(1, 1, 0.7 + h)).data[0] - f.Evaluate(M(1, 1, 0.7 - h)).data[0]) / (2 * h),
                    f.Differ(M(1, 1, 0.7)).data[0], 6);

            // A layer of two inputs on a batch of two samples, and exploded ones of one and of two
            // inputs, two outputs each; the data matrix holds the translations, then the scales.
            WaveletLayer plain = new WaveletLayer();
            plain.MotherWavelet = new PolyWog1();
            plain.Inputs = new[] { 2 };
            plain.DataMatrix = M(2, 2, 0.3, -0.2, 1.2, 0.9);
            WaveletLayer exploded = new WaveletLayer();
            exploded.MotherWavelet = new Morlet();
            exploded.SimulateMultiDimentional = true;
            exploded.Inputs = new[] { 1 };
            exploded.Outputs = new[] { 2 };
            exploded.DataMatrix = M(4, 1, 0.3, -0.4, 1.2, 1.1);
            WaveletLayer exploded2 = new WaveletLayer();
            exploded2.MotherWavelet = new PolyWog2();
            exploded2.SimulateMultiDimentional = true;
            exploded2.Inputs = new[] { 2 };
            exploded2.Outputs = new[] { 2 };
            exploded2.DataMatrix = M(4, 2, 0.3, -0.4, 0.1, 0.2, 1.2, 1.1, 0.9, 1.3);
            foreach (WaveletLayer wl in new[] { plain, exploded, exploded2 })
            {
                // The plain layer gets a batch of two samples of two inputs. The exploded layers
                // get one sample of their one or two inputs, and each must give a 1 by 2 output to
                // match e.
                Matrix x = wl == plain ? M(2, 2, 0.5, 1.1, -0.3, 0.2) : wl == exploded ? M(1, 1, 0.5) : M(1, 2, 0.5, -0.1);
                Matrix e = wl == plain ? M(2, 2, 0.8, -0.6, 0.1, 0.4) : M(1, 2, 0.8, -0.6);
                // The buffered signal is the forward input the propagator differentiates at, and
                // it is set before the error. The results are read right after SetSignal with no
                // further call.
                WaveletLayerProp wp = new WaveletLayerProp();
                wp.AttachTo(wl);
                wp.BufferedSignal = new[] { new Signal(x) };
                // The error is passed as a clone, so anything the propagator does to its input can
                // not reach e, which Weighted still reads in every check below.
                wp.SetSignal(new Signal(e.MClone()));

                // The signal passed back and JacobianTErr (translations, then scales) against
                // central differences of the weighted output.
                for (int i = 0; i < x.data.Length; i++)
                {
                    // Only entry i moves, up by h and down by h. The difference of the two
                    // weighted outputs over 2h is what the passed-back signal must hold at index
                    // i.
                    Matrix xu = x.MClone(), xd = x.MClone();
                    xu.data[i] += h;
                    xd.data[i] -= h;
                    Assert.Equal((Weighted(wl, xu, e) - Weighted(wl, xd, e)) / (2 * h), wp.GetSignal()[0].Data.data[i], 6);
                }
                // Each round swaps a perturbed clone into DataMatrix and runs the layer forward
                // again. JacobianTErr is read from the one backward pass already made at the
                // unperturbed values.
                Matrix w = wl.DataMatrix;
                for (int i = 0; i < w.data.Length; i++)
                {
                    Matrix wu = w.MClone(), wd = w.MClone();
                    wu.data[i] += h;
                    wd.data[i] -= h;
                    wl.DataMatrix = wu;
                    double up = Weighted(wl, x, e);
                    wl.DataMatrix = wd;
                    // JacobianTErr is indexed like the data matrix, so entry i is the derivative
                    // of the weighted output with respect to entry i of w.
                    Assert.Equal((up - Weighted(wl, x, e)) / (2 * h), wp.JacobianTErr.data[i], 6);
                }
            }
        }

        [Fact]
        public void AResetWaveletLayerStartsFromTranslationsAndScalesAndAStepLowersItsError()
        {
            // The mother wavelet, the flag and the port widths are all set before Reset. The
            // asserts then read the Scale and Translatation that Reset leaves.
            WaveletLayer wl = new WaveletLayer();
            wl.MotherWavelet = new SLOG2();
            wl.SimulateMultiDimentional = true;
            wl.Inputs = new[] { 2 };
            wl.Outputs = new[] { 1 };
            wl.Reset();
            // Scales 1.2 give or take 0.1, translations random.
            foreach (double v in wl.Scale[0])
                Assert.InRange(v, 1.1, 1.3);
            Assert.DoesNotContain(0.0, wl.Translatation[0]);

            // The terminator's error on a batch, then once more after a Step update of the
            // propagator's translations and scales.
            Matrix x = M(3, 2, 0.5, -0.2, -0.4, 0.3, 0.1, 0.8);
            // Three samples of two inputs each, against a 3 by 1 target: one output per sample.
            Signal target = new Signal(M(3, 1, 0.2, -0.1, 0.4));
            DeltaTerminator term = new DeltaTerminator { Metric = new L2Metric() };
            wl.SetSignal(new Signal(x));
            // The first forward pass; Fitness is taken before any change to the layer.
            term.SetSignal(target, wl.GetSignal()[0]);
            double before = term.Fitness;
            WaveletLayerProp wp = new WaveletLayerProp();
            wp.AttachTo(wl);
            wp.BufferedSignal = new[] { new Signal(x) };
            // Element 1 of ErrorDifferential is the error handed back to the layer. It is set
            // after the buffered input, in the same order as the test above.
            wp.SetSignal(term.ErrorDifferential[1]);
            StepUpdate step = new StepUpdate();
            // With null as the second argument, the rule must accept a wavelet propagator before
            // it is attached.
            Assert.True(step.IsCompatible(wp, null));
            step.AttachTo(wp);
            // A single update; the same input is then run forward again, so the terminator
            // measures only the changed translations and scales.
            step.Update(true);
            wl.SetSignal(new Signal(x));
            term.SetSignal(target, wl.GetSignal()[0]);
            Assert.True(term.Fitness < before);
        }
    }
}
