using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Learning;
using Jaltavan.Maths;

namespace Jaltavan.Plugins
{
    /// <summary>
    /// Naive Bayes classifier. Port 0 takes the features, port 1 the desired classes (one column
    /// per class, the largest value naming the class). Each class keeps the count, mean and
    /// variance of every feature over the training samples it has learnt; the output is one
    /// column per class holding the posterior probability prior * product of the features'
    /// normal densities, normalised over the classes. Learning is done by <see cref="IdiotRule"/>.
    /// </summary>
    public class IdiotBayes : Atom, IPlugin, NamedItem, SignalReciever, SignalEmitter, RequireEpochInfo
    {
        private int features = 2;
        private int classes = 2;
        private double[] count;
        private double[][] sum;
        private double[][] sumSq;
        private Signal data;
        private Signal desired;
        private Signal output;
        private SetType set = SetType.Training;
        private int epochs;

        public IdiotBayes()
        {
            Clear();
        }

        /// <summary>
        /// The number of input features.
        /// </summary>
        public int Features
        {
            get { return features; }
            set
            {
                if (value != features)
                {
                    features = value;
                    Clear();
                }
            }
        }

        /// <summary>
        /// The number of classes, which is the number of outputs.
        /// </summary>
        public int Classes
        {
            get { return classes; }
            set
            {
                if (value != classes)
                {
                    classes = value;
                    Clear();
                }
            }
        }

        /// <summary>
        /// Training epochs ended since the last reset.
        /// </summary>
        public int Epochs
        {
            get { return epochs; }
        }

        private void Clear()
        {
            count = new double[classes];
            sum = new Matrix(classes, features).ToJaggedArray();
            sumSq = new Matrix(classes, features).ToJaggedArray();
            epochs = 0;
            data = desired = null;
        }

        /// <summary>
        /// Adds the training samples seen since the last call to the class statistics.
        /// </summary>
        public void Learn()
        {
            if (data == null || desired == null)
                return;
            Matrix x = data.Data, d = desired.Data;
            for (int i = 0; i < x.Rows; i++)
            {
                int c = 0;
                for (int k = 1; k < d.Columns; k++)
                    if (d[i, k] > d[i, c])
                        c = k;
                count[c]++;
                for (int j = 0; j < features; j++)
                {
                    sum[c][j] += x[i, j];
                    sumSq[c][j] += x[i, j] * x[i, j];
                }
            }
            data = desired = null;
        }

        /// <summary>
        /// The posterior probability of each class for each row of x.
        /// </summary>
        public Matrix Classify(Matrix x)
        {
            Matrix p = new Matrix(x.Rows, classes);
            double total = 0;
            foreach (double n in count)
                total += n;
            for (int i = 0; i < x.Rows; i++)
            {
                double[] logp = new double[classes];
                double best = double.NegativeInfinity;
                for (int c = 0; c < classes; c++)
                {
                    // A class without samples is impossible, unless no class has any.
                    if (count[c] == 0)
                    {
                        logp[c] = total == 0 ? 0 : double.NegativeInfinity;
                        continue;
                    }
                    logp[c] = Math.Log(count[c] / total);
                    for (int j = 0; j < features; j++)
                    {
                        double mean = sum[c][j] / count[c];
                        // A small floor keeps a feature that never varied from dividing by zero.
                        double var = Math.Max(sumSq[c][j] / count[c] - mean * mean, 1e-9);
                        double dx = x[i, j] - mean;
                        logp[c] -= 0.5 * Math.Log(2 * Math.PI * var) + dx * dx / (2 * var);
                    }
                }
                foreach (double l in logp)
                    best = Math.Max(best, l);
                double norm = 0;
                for (int c = 0; c < classes; c++)
                    norm += p[i, c] = Math.Exp(logp[c] - best);
                for (int c = 0; c < classes; c++)
                    p[i, c] /= norm;
            }
            return p;
        }

        public void SetSignal(params Signal[] signal)
        {
            // Only training samples are kept for learning.
            if (set == SetType.Training && signal.Length > 1 && signal[1] != null)
            {
                data = signal[0];
                desired = signal[1];
            }
            output = new Signal(Classify(signal[0].Data));
        }

        public Signal[] GetSignal()
        {
            return new Signal[] { output };
        }

        /// <summary>
        /// The features and the desired classes.
        /// </summary>
        public int[] Inputs
        {
            get { return new int[] { features, classes }; }
            set
            {
                Features = value[0];
                if (value.Length > 1)
                    Classes = value[1];
            }
        }

        public int[] Outputs
        {
            get { return new int[] { classes }; }
            set { Classes = value[0]; }
        }

        public override void Reset()
        {
            base.Reset();
            Clear();
        }

        public Version RequiredVersion
        {
            get { return new Version(3, 0); }
        }

        public string Name
        {
            get { return "Naive Bayes"; }
        }

        #region RequireEpochInfo Members

        public SetType SetType
        {
            set { set = value; }
        }

        public int EpochLength { set { } }

        public int WindowLength { set { } }

        public int SampleNumber { set { } }

        public void EpochTerminated()
        {
            if (set == SetType.Training)
                epochs++;
        }

        public void WindowTerminated() { }

        #endregion

        public override XmlDocument ToXml()
        {
            XMLProducer xp = new XMLProducer(guid, typeof(IdiotBayes), true);
            xp.EncloseBaseXML(base.ToXml());
            xp.WriteElementString("Features", XmlConvert.ToString(features));
            xp.WriteElementString("Classes", XmlConvert.ToString(classes));
            xp.WriteElementMatrix("Count", new Matrix(count));
            xp.WriteElementMatrix("Sum", new Matrix(sum));
            xp.WriteElementMatrix("SumSq", new Matrix(sumSq));
            return xp.Close();
        }

        public override void FromXml(XmlDocument xml)
        {
            base.FromXml(XMLProducer.ExtractBaseXML(xml));
            XmlNode n = XMLProducer.RootNode(xml);
            features = XmlConvert.ToInt32(n["Features"].InnerText);
            classes = XmlConvert.ToInt32(n["Classes"].InnerText);
            Clear();
            XMLProducer.ParseMatrix(n["Count"]).data.CopyTo(count, 0);
            sum = XMLProducer.ParseMatrix(n["Sum"]).ToJaggedArray();
            sumSq = XMLProducer.ParseMatrix(n["SumSq"]).ToJaggedArray();
        }
    }
}
