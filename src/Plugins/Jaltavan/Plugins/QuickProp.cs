using System;
using System.Xml;

using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Learning;

namespace Jaltavan.Plugins
{
    /// <summary>
    /// QuickProp for a back-propagating component. Each weight takes the secant step to the
    /// minimum of the parabola through its last two gradients, Δw = Δw' g / (g' - g), growing by
    /// at most 1.75 times its last step; while the gradient still points the way of the last
    /// step, Step times the gradient is added, and a weight with no last step takes that
    /// gradient step alone. No update is larger than Limit. With decay on, each weight carries
    /// the penalty decay * w²/(w² + c²).
    /// </summary>
    public class QuickProp : Atom, UpdateRule, IPlugin
    {
        private double step = 0.1;
        private double limit = 1.75;
        private const double growth = 1.75;
        private double decay = 1e-4;
        private double c = 1;
        private bool decayActive = false;
        private bool learnon = true;
        private Atom host;
        private Matrix lastGradient, lastChange;

        public QuickProp()
        {
        }

        public bool LearningOn
        {
            get { return learnon; }
            set { learnon = value; }
        }

        public bool DecayActive
        {
            get { return decayActive; }
            set { decayActive = value; }
        }

        public double C
        {
            get { return c; }
            set { c = value; }
        }

        public double Decay
        {
            get { return decay; }
            set { decay = value; }
        }

        public double Step
        {
            get { return step; }
            set { step = value; }
        }

        /// <summary>
        /// The largest update of a weight: |update| < limit.
        /// </summary>
        public double Limit
        {
            get { return limit; }
            set { limit = value; }
        }

        public virtual string Name
        {
            get { return "QuickProp"; }
        }

        public Version RequiredVersion
        {
            get { return new Version(2, 2); }
        }

        public bool IsCompatible(Atom atom, ControlSystem cs)
        {
            return StepUpdate.IsGradientHost(atom);
        }

        public void AttachTo(Atom atom)
        {
            host = StepUpdate.IsGradientHost(atom) ? atom : null;
            lastGradient = lastChange = new Matrix();
        }

        public void Detach()
        {
            host = null;
        }

        public override void Reset()
        {
            base.Reset();
            lastGradient = lastChange = new Matrix();
        }

        /// <summary>
        /// Returns the gradient; with update the step is taken at once.
        /// </summary>
        public object Update(bool update)
        {
            if (!learnon || host == null) return null;
            Matrix g = StepUpdate.GradientOf(host);
            if (update) Apply(g);
            return g;
        }

        /// <summary>
        /// Takes one step on the mean of the gradients that Update(false) returned over a batch.
        /// </summary>
        public void Update(object[] updates)
        {
            if (!learnon || host == null) return;
            Matrix mean = StepUpdate.MeanOf(updates);
            if (mean.data != null) Apply(mean);
        }

        private void Apply(Matrix g)
        {
            Matrix w = StepUpdate.WeightsOf(host);
            g = g.MClone();
            if (decayActive)
                for (int i = 0; i < g.data.Length; i++)
                {
                    double wi = w.data[i], s = wi * wi + c * c;
                    g.data[i] += decay * 2 * wi * c * c / (s * s);
                }
            bool first = lastChange.data == null || lastChange.data.Length != g.data.Length;
            Matrix d = new Matrix(g.Rows, g.Columns);
            for (int i = 0; i < g.data.Length; i++)
            {
                double gi = g.data[i];
                double dp = first ? 0 : lastChange.data[i];
                if (dp == 0)
                    d.data[i] = -step * gi;
                else
                {
                    double gp = lastGradient.data[i];
                    // A slope as steep or steeper the same way has no minimum ahead within reach:
                    // the step grows by the most it may.
                    double ratio = (gp == gi || (gi * gp > 0 && Math.Abs(gi) >= Math.Abs(gp)))
                        ? growth : Math.Min(gi / (gp - gi), growth);
                    d.data[i] = ratio * dp;
                    if (gi * dp < 0)
                        d.data[i] -= step * gi;
                }
                d.data[i] = Math.Max(-limit, Math.Min(limit, d.data[i]));
            }
            StepUpdate.SetWeights(host, w + d);
            lastChange = d;
            lastGradient = g;
        }

        public override XmlDocument ToXml()
        {
            XMLProducer xp = new XMLProducer(guid, typeof(QuickProp), true);
            xp.WriteElementString("LearningOn", XmlConvert.ToString(learnon));
            xp.WriteElementString("Step", XmlConvert.ToString(step));
            xp.WriteElementString("Limit", XmlConvert.ToString(limit));
            xp.WriteElementString("DecayActive", XmlConvert.ToString(decayActive));
            xp.WriteElementString("Decay", XmlConvert.ToString(decay));
            xp.WriteElementString("C", XmlConvert.ToString(c));
            xp.EncloseBaseXML(base.ToXml());
            return xp.Close();
        }

        public override void FromXml(XmlDocument xml)
        {
            XmlNode rt = XMLProducer.RootNode(xml);
            try { learnon = XmlConvert.ToBoolean(rt.SelectSingleNode("LearningOn").InnerText); }
            catch { Console.Error.WriteLine("Can't find Learning On in XML. using default: " + learnon); }
            try
            {
                step = XmlConvert.ToDouble(rt.SelectSingleNode("Step").InnerText);
                limit = XmlConvert.ToDouble(rt.SelectSingleNode("Limit").InnerText);
            }
            catch { Console.Error.WriteLine("Can't find Step and Limit in XML. using defaults."); }
            try
            {
                decayActive = XmlConvert.ToBoolean(rt.SelectSingleNode("DecayActive").InnerText);
                decay = XmlConvert.ToDouble(rt.SelectSingleNode("Decay").InnerText);
                c = XmlConvert.ToDouble(rt.SelectSingleNode("C").InnerText);
            }
            catch { Console.Error.WriteLine("Can't find decay in XML. using defaults."); }
            try { XmlDocument basexml = XMLProducer.ExtractBaseXML(xml); if (basexml != null) base.FromXml(basexml); }
            catch { Console.Error.WriteLine("Can't extract Base-XML. Sorry."); }
        }
    }
}
