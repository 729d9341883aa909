/*
 * xUnit tests that build plugin components one at a time, feed them `Signal`s made from small
 * matrices, and check the numbers they give back. They cover transfer functions and their slopes,
 * port merging and its gradient split, soft and hard max, a gamma tap memory, and weight decay.
 * They also cover a naive Bayes atom trained through its rule, epoch buffering in a sink, and the
 * colours of a SOM U-matrix. The tests share no state; each builds its own components through the
 * helper `M`.
 */
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Maths;
using Jaltavan.Plugins;
using Jaltavan.Plugins.Functions;
using Xunit;

namespace Jaltavan.Tests.Components
{
    public class ComponentTests
    {
        /// <summary>
        /// Values are given row by row, as the merger test shows: its inputs 1,2 and 3,4,5,6 merge
        /// to rows 1,3,4 and 2,5,6.
        /// </summary>
        static Matrix M(int rows, int cols, params double[] v)
        {
            return new Matrix(rows, cols, v, true);
        }

        [Fact]
        public void TransferFunctionsGiveTheirValuesAndDerivatives()
        {
            Tanh tanh = new Tanh();
            tanh.Amplitude = 2; tanh.Slope = 0.5; tanh.Bias = 0.1; tanh.Offset = -1;
            Logistic logistic = new Logistic();
            GaussBell bell = new GaussBell();
            bell.Amplitude = 3; bell.Mean = 1; bell.Variance = 0.5;
            Sine sine = new Sine();
            sine.Period = 4; sine.Phase = 0.3; sine.Amplitude = 1.5;
            Exponential exp = new Exponential();
            exp.Slope = -0.5; exp.Bias = 0.2; exp.Offset = 1;
            Logistic general = new Logistic();
            general.Compression = 2; general.Convexion = 0.5; general.Slope = 3;
            Linear line = new Linear();
            line.Slope = -2; line.Offset = 1;

            // Logistic at 0 is 1/(1+e^0) = 0.5, and the bell peaks at its amplitude 3 when x
            // equals its mean.
            Assert.Equal(0.5, logistic.Evaluate(M(1, 1, 0)).data[0], 12);
            Assert.Equal(3, bell.Evaluate(M(1, 1, 1)).data[0], 12);
            // The angular velocity is 2π/Period = 2π/4 = π/2, and the frequency is 1/Period =
            // 0.25.
            Assert.Equal(System.Math.PI / 2, sine.AngularVelocity, 12);
            Assert.Equal(0.25, sine.Frequency, 12);
            // A constant gives 1 for every element, whatever the input.
            Assert.Equal(new double[] { 1, 1 }, new Constant().Evaluate(M(1, 2, 5, -5)).data);

            // A central difference has error of order h², so with h = 1e-6 it matches an exact
            // slope to six places.
            const double h = 1e-6;
            Matrix x = M(1, 4, -1.3, -0.2, 0.4, 1.7);
            // Each function is checked at four points on both sides of zero; `Differ` must return
            // the elementwise derivative in the same layout as its input.
            foreach (Jaltavan.Functions.DifferentiableFunction f in new Jaltavan.Functions.DifferentiableFunction[] { tanh, logistic, bell, sine, exp, general, line, new Constant() })
            {
                Matrix d = f.Differ(x);
                for (int i = 0; i < x.data.Length; i++)
                {
                    double fd = (f.Evaluate(M(1, 1, x.data[i] + h)).data[0] - f.Evaluate(M(1, 1, x.data[i] - h)).data[0]) / (2 * h);
                    Assert.Equal(fd, d.data[i], 6);
                }
            }

            UniformRandom noise = new UniformRandom();
            noise.Amplitude = 0.5;
            // Every noise element must lie within ±Amplitude.
            foreach (double v in noise.Evaluate(new Matrix(10, 10)).data)
                Assert.InRange(v, -0.5, 0.5);
        }

        [Fact]
        public void LogisticSlopeFarBelowItsStepIsZero()
        {
            // A saturated output layer (QuickProp drives the Classification wizard's there) asks
            // for the slope where e^-x overflows: it is 0, not infinity times 0.
            Assert.Equal(new double[] { 0, 0 }, new Logistic().Differ(M(1, 2, -710, -1000)).data);
        }

        [Fact]
        public void MergerJoinsPortsAndItsPropagatorSplitsTheGradientBack()
        {
            Merger merger = new Merger();
            merger.Inputs = new[] { 1, 2 };
            // Port widths 1 and 2 come from `Inputs`; the output joins them row by row into one
            // port of width 3.
            merger.SetSignal(new Signal(M(2, 1, 1, 2)), new Signal(M(2, 2, 3, 4, 5, 6)));
            Assert.Equal(new double[] { 1, 3, 4, 2, 5, 6 }, merger.GetSignal()[0].Data.data);
            Assert.Equal(new[] { 3 }, merger.Outputs);

            MergerPropagator prop = new MergerPropagator();
            prop.AttachTo(merger);
            // The propagator splits the width-3 gradient by the merger's input widths: column 0
            // goes to port 0, columns 1 and 2 go to port 1.
            prop.SetSignal(new Signal(M(1, 3, 7, 8, 9)));
            Assert.Equal(new double[] { 7 }, prop.GetSignal()[0].Data.data);
            Assert.Equal(new double[] { 8, 9 }, prop.GetSignal()[1].Data.data);
        }

        [Fact]
        public void LimiterSoftAndHardMax()
        {
            Limiter limiter = new Limiter();
            limiter.Inputs = new[] { 2 };
            // Softmax of 0 and ln 3 is 1/(1+3) and 3/(1+3), that is 0.25 and 0.75.
            limiter.SetSignal(new Signal(M(1, 2, 0, System.Math.Log(3))));
            Assert.Equal(0.25, limiter.GetSignal()[0].Data.data[0], 12);
            Assert.Equal(0.75, limiter.GetSignal()[0].Data.data[1], 12);

            limiter.Inputs = new[] { 3 };
            limiter.LimitType = LimitTypes.HardMax;
            // In hard max every element equal to the row maximum becomes 1, so the tied 5s both
            // give 1 and the 2 gives 0.
            limiter.SetSignal(new Signal(M(1, 3, 2, 5, 5)));
            Assert.Equal(new double[] { 0, 1, 1 }, limiter.GetSignal()[0].Data.data);
            limiter.LimitMode = LimitModes.Min;
            limiter.SetSignal(new Signal(M(1, 3, 2, 5, 5)));
            // In Min mode the smallest element, 2, becomes -1 and the rest become 0.
            Assert.Equal(new double[] { -1, 0, 0 }, limiter.GetSignal()[0].Data.data);
        }

        [Fact]
        public void GammaMemoryMixesEachTapWithTheOneBefore()
        {
            GFFMem mem = new GFFMem();
            mem.Taps = 2;
            mem.SetSignal(new Signal(M(1, 1, 2)));
            mem.SetSignal(new Signal(M(1, 1, 4)));
            // tap 1 = (1 - 0.5) * 0 + 0.5 * 2
            Assert.Equal(new double[] { 4, 1 }, mem.GetSignal()[0].Data.data);
            // With a one-wide input the output width equals `Taps`.
            Assert.Equal(new[] { 2 }, mem.Outputs);
        }

        [Fact]
        public void WeightDecayShrinksLargeWeightsMost()
        {
            WeightLayer wl = new WeightLayer(2, 1);
            wl.DataMatrix = M(2, 1, 2, 0.02);
            Wdk wdk = new Wdk();
            // Decay attaches to a weight layer but not to a propagator.
            Assert.True(wdk.IsCompatible(wl, null));
            Assert.False(wdk.IsCompatible(new WeightLayerPropagator(), null));
            wdk.AttachTo(wl);
            wdk.Update(true);
            // mu * w^3 / (w^2 + c^2): 1e-4 * 8 / 8 for w = 2
            Assert.Equal(2 - 1e-4, wl.DataMatrix.data[0], 12);
            // A small weight barely moves: the term is about mu·w³/c², here about 2e-10.
            Assert.Equal(0.02 - 1e-4 * 8e-6 / (4e-4 + 4), wl.DataMatrix.data[1], 15);
        }

        [Fact]
        public void NaiveBayesLearnsThroughItsRuleOnlyWhileAllowed()
        {
            IdiotBayes bayes = new IdiotBayes();
            bayes.Inputs = new[] { 1, 2 };
            IdiotRule rule = new IdiotRule();
            rule.AttachTo(bayes);
            Signal x = new Signal(M(4, 1, 0, 2, 4, 6));
            // Port 1 is a one-hot class matrix: rows 0 and 1 (x = 0, 2) are class 0, and rows 2
            // and 3 (x = 4, 6) are class 1.
            Signal classes = new Signal(M(4, 2, 1, 0, 1, 0, 0, 1, 0, 1));

            // Before learning every class is as likely.
            bayes.SetSignal(x, classes);
            Assert.Equal(new double[] { 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5 }, bayes.GetSignal()[0].Data.data);
            rule.LearningOn = false;
            rule.Update(true);
            bayes.SetSignal(new Signal(M(1, 1, 1)));
            // With learning off, `Update` leaves the model untrained, and a single-port signal
            // without classes is still evaluated.
            Assert.Equal(0.5, bayes.GetSignal()[0].Data.data[0], 12);

            rule.LearningOn = true;
            bayes.SetSignal(x, classes);
            rule.Update(true);
            bayes.EpochTerminated();
            // Class 0: mean 1, variance 1; class 1: mean 5, variance 1.
            bayes.SetSignal(new Signal(M(2, 1, 1, 3)));
            // For x = 1 the class-1 likelihood ratio is exp(-(1-5)²/2 + 0) = e^-8, so the class-0
            // posterior is 1/(1+e^-8).
            Assert.Equal(1 / (1 + System.Math.Exp(-8)), bayes.GetSignal()[0].Data.data[0], 12);
            // Element 2 is class 0 of the second row, x = 3, which lies midway between the means
            // and gives 0.5.
            Assert.Equal(0.5, bayes.GetSignal()[0].Data.data[2], 12);

            // With AutoLimit one epoch is all it learns.
            bayes.SetSignal(new Signal(M(1, 1, 100)), new Signal(M(1, 2, 1, 0)));
            rule.Update(true);
            bayes.SetSignal(new Signal(M(1, 1, 1)));
            // The far sample at 100 did not move class 0's mean, so the posterior for x = 1 is
            // unchanged.
            Assert.Equal(1 / (1 + System.Math.Exp(-8)), bayes.GetSignal()[0].Data.data[0], 12);
        }

        [Fact]
        public void SinkBuffersAnEpochOfSamples()
        {
            Jaltavan.Plugins.Sink.Sink sink = new Jaltavan.Plugins.Sink.Sink();
            sink.EpochLength = 3;
            for (int i = 0; i < 3; i++)
            {
                // `SampleNumber` selects the buffer row that the next signal fills.
                sink.SampleNumber = i;
                sink.SetSignal(new Signal(M(1, 1, 10 + i)));
            }
            sink.EpochTerminated();
            Assert.True(sink.Dirty);
            // Reading the buffer clears `Dirty`.
            Assert.Equal(new double[] { 10, 11, 12 }, sink.GetBuffer()[0].data);
            Assert.False(sink.Dirty);

            // Samples of another set are not buffered.
            sink.SetType = SetType.Validation;
            sink.SetSignal(new Signal(M(1, 1, 99)));
            // The buffer still holds the training epoch.
            Assert.Equal(new double[] { 10, 11, 12 }, sink.GetBuffer()[0].data);
        }

        [Fact]
        public void SomShadesItsUMatrixFromBlackAtTheNearestToGreenAtTheFarthestUnit()
        {
            // A 3 by 1 map at 0, 1 and 3 with neighbourhood 1: the U-values are e^-2 times 1, 3
            // and 2, so the left cell is black, the middle full green, the right half way.
            Jaltavan.Plugins.SOMGui som = new Jaltavan.Plugins.SOMGui();
            // The neighbourhood here is Gaussian with size 1.
            som.NeighborFunction = new GaussianNeighborhood { NeighborhoodSize = 1 };
            som.Inputs = new[] { 1 };
            som.Width = 3;
            som.Height = 1;
            som.DataMatrix = M(1, 3, 0, 1, 3);
            IControl c = som.Control;
            c.WorkMode = WorkModes.Train;
            // Three cells across 90 pixels are 30 pixels wide each, so their centres are at x =
            // 15, 45 and 75.
            c.Size = new System.Drawing.Size(90, 30);
            System.Drawing.Bitmap b = new System.Drawing.Bitmap(90, 30);
            c.DrawToBitmap(b, new System.Drawing.Rectangle(0, 0, 90, 30));
            Assert.Equal(0, b.GetPixel(15, 15).G);
            Assert.Equal(255, b.GetPixel(45, 15).G);
            // Green is scaled from the least to the largest U-value: (2-1)/(3-1) is half of 255,
            // about 128.
            Assert.InRange(b.GetPixel(75, 15).G, 100, 160);

            // Differences of either sign add up: of units at (0, 0), (3, -3) and (1, 1) the middle
            // one is farthest from the others.
            som.Inputs = new[] { 2 };
            // Each column is one unit, so the units are (0, 0), (3, -3) and (1, 1).
            som.DataMatrix = M(2, 3, 0, 3, 1, 0, -3, 1);
            c.DrawToBitmap(b, new System.Drawing.Rectangle(0, 0, 90, 30));
            Assert.InRange(b.GetPixel(45, 15).G, 200, 255);
            Assert.InRange(b.GetPixel(75, 15).G, 0, 50);
        }
    }
}
