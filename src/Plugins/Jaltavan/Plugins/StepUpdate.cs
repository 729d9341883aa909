using System;
using System.Xml;

using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Learning;

namespace Jaltavan.Plugins
{
    /// <summary>
    /// Gradient descent for a back-propagating component. The gradient is the filtered input
    /// buffer transposed times the gradient signal of the propagator over the batch's rows, which
    /// has the shape of its weights; each update moves the weights by Step times the gradient
    /// against its direction, plus Momentum times the previous move when UseMomentum is on.
    /// </summary>
    public class StepUpdate : Atom, UpdateRule, IPlugin
    {
        private double step = 0.1;
        private double momentum = 0.05;
        private bool useMomentum = false;
        private bool learnon = true;
        private Atom host;
        private Matrix lastChange;

        public StepUpdate()
        {
        }

        public bool LearningOn
        {
            get { return learnon; }
            set { learnon = value; }
        }

        public double Step
        {
            get { return step; }
            set { step = value; }
        }

        public double Momentum
        {
            get { return momentum; }
            set { momentum = value; }
        }

        public bool UseMomentum
        {
            get { return useMomentum; }
            set { useMomentum = value; }
        }

        public virtual string Name
        {
            get { return "Step"; }
        }

        public Version RequiredVersion
        {
            get { return new Version(2, 2); }
        }

        /// <summary>
        /// Fits a propagator that gives a gradient, its filtered input buffer and its weights.
        /// </summary>
        public bool IsCompatible(Atom atom, ControlSystem cs)
        {
            return IsGradientHost(atom);
        }

        public void AttachTo(Atom atom)
        {
            host = IsGradientHost(atom) ? atom : null;
            lastChange = new Matrix();
        }

        public void Detach()
        {
            host = null;
        }

        public override void Reset()
        {
            base.Reset();
            lastChange = new Matrix();
        }

        /// <summary>
        /// Returns the move Step times the gradient; with update it is applied at once.
        /// </summary>
        public object Update(bool update)
        {
            if (!learnon || host == null) return null;
            Matrix change = step * GradientOf(host);
            if (update) Apply(change);
            return change;
        }

        /// <summary>
        /// Applies the mean of the moves that Update(false) returned over a batch.
        /// </summary>
        public void Update(object[] updates)
        {
            if (!learnon || host == null) return;
            Matrix mean = MeanOf(updates);
            if (mean.data != null) Apply(mean);
        }

        internal static Matrix MeanOf(object[] updates)
        {
            Matrix sum = new Matrix();
            int n = 0;
            foreach (object o in updates)
                if (o is Matrix)
                    sum = (n++ == 0) ? ((Matrix)o).MClone() : sum + (Matrix)o;
            return n == 0 ? sum : (1.0 / n) * sum;
        }

        private void Apply(Matrix change)
        {
            if (useMomentum && lastChange.data != null
                && lastChange.Rows == change.Rows && lastChange.Columns == change.Columns)
                change = change + momentum * lastChange;
            SetWeights(host, WeightsOf(host) - change);
            lastChange = change;
        }

        internal static bool IsGradientHost(Atom atom)
        {
            return atom is GradientProvider && atom is FilteredInputBufferProvider
                && (atom is WheightArrayProvider || atom is SignalCapacitor);
        }

        /// <summary>
        /// The gradient of the error over the weights of a propagator, the mean of its batch's rows.
        /// </summary>
        internal static Matrix GradientOf(Atom host)
        {
            // The wavelet layer's propagator keeps no filtered input buffer: it gives the gradient
            // of its translations and scales summed over the batch's rows.
            if (host is WaveletLayerProp) return (1.0 / ((WaveletLayerProp)host).BatchSize) * ((WaveletLayerProp)host).JacobianTErr;
            Matrix x = ((FilteredInputBufferProvider)host).FilteredInputBuffer.Data;
            return (1.0 / x.Rows) * (Matrix.TransposeOf(x) * ((GradientProvider)host).Gradient.Data);
        }

        internal static Matrix WeightsOf(Atom host)
        {
            return (host is WheightArrayProvider) ? ((WheightArrayProvider)host).WheightArray : ((SignalCapacitor)host).DataMatrix;
        }

        internal static void SetWeights(Atom host, Matrix weights)
        {
            if (host is WheightArrayProvider) ((WheightArrayProvider)host).WheightArray = weights;
            else ((SignalCapacitor)host).DataMatrix = weights;
        }

        public override XmlDocument ToXml()
        {
            XMLProducer xp = new XMLProducer(guid, typeof(StepUpdate), true);
            xp.WriteElementString("LearningOn", XmlConvert.ToString(learnon));
            xp.WriteElementString("Step", XmlConvert.ToString(step));
            xp.WriteElementString("Momentum", XmlConvert.ToString(momentum));
            xp.WriteElementString("UseMomentum", XmlConvert.ToString(useMomentum));
            xp.EncloseBaseXML(base.ToXml());
            return xp.Close();
        }

        public override void FromXml(XmlDocument xml)
        {
            XmlNode rt = XMLProducer.RootNode(xml);
            try { learnon = XmlConvert.ToBoolean(rt.SelectSingleNode("LearningOn").InnerText); }
            catch { Console.Error.WriteLine("Can't find Learning On in XML. using default: " + learnon); }
            try { step = XmlConvert.ToDouble(rt.SelectSingleNode("Step").InnerText); }
            catch { Console.Error.WriteLine("Can't find Step in XML. using default: " + step); }
            try
            {
                momentum = XmlConvert.ToDouble(rt.SelectSingleNode("Momentum").InnerText);
                useMomentum = XmlConvert.ToBoolean(rt.SelectSingleNode("UseMomentum").InnerText);
            }
            catch { Console.Error.WriteLine("Can't find Momentum in XML. using default: " + momentum); }
            try { XmlDocument basexml = XMLProducer.ExtractBaseXML(xml); if (basexml != null) base.FromXml(basexml); }
            catch { Console.Error.WriteLine("Can't extract Base-XML. Sorry."); }
        }
    }
}
