using System;
using System.Xml;

using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Learning;

namespace Jaltavan.Plugins.Learning
{
    /// <summary>
    /// Levenberg-Marquardt for a back-propagating component: the weights move by
    /// (JᵀJ + Lambda·I)⁻¹ Jᵀe. The error of the network (the fitness served by the control
    /// system from a delta terminator) decides on Lambda: when the last step lowered the error
    /// Lambda is divided by Correction, towards Gauss-Newton; when it did not, the step is taken
    /// back and Lambda is multiplied by Correction, towards gradient descent.
    /// </summary>
    public class LMUpdate : Atom, UpdateRule, RequireFitness, IPlugin
    {
        private double lambda = 0.01;
        private double correction = 10;
        private bool learnon = true;
        protected WheightArrayProvider host;
        private double fitness = double.NaN;
        private double lastError = double.NaN;
        private Matrix lastStep;

        public LMUpdate()
        {
        }

        public bool LearningOn
        {
            get { return learnon; }
            set { learnon = value; }
        }

        public double Lambda
        {
            get { return lambda; }
            set { lambda = value; }
        }

        public double Correction
        {
            get { return correction; }
            set { correction = value; }
        }

        /// <summary>
        /// The error of the network at the present weights.
        /// </summary>
        public double Fitness
        {
            set { fitness = value; }
        }

        public virtual string Name
        {
            get { return "Levenberg-Marquardt"; }
        }

        public Version RequiredVersion
        {
            get { return new Version(2, 2); }
        }

        /// <summary>
        /// True when the propagator gives JᵀJ and Jᵀe itself, so the Jacobian need not be formed.
        /// </summary>
        public static bool CanAccelerate(Atom atom)
        {
            return atom is JacobianTJacobianProvider && atom is JacobianTErrProvider;
        }

        public bool IsCompatible(Atom atom, ControlSystem cs)
        {
            return atom is WheightArrayProvider
                && (CanAccelerate(atom) || (atom is JacobianProvider && atom is ErrorSensitivityProvider));
        }

        public void AttachTo(Atom atom)
        {
            host = IsCompatible(atom, null) ? (WheightArrayProvider)atom : null;
            lastStep = new Matrix();
            lastError = double.NaN;
        }

        public void Detach()
        {
            host = null;
        }

        public override void Reset()
        {
            base.Reset();
            lastStep = new Matrix();
            lastError = double.NaN;
        }

        /// <summary>
        /// Returns JᵀJ and Jᵀe (as a column) of this pass; with update the step is taken at once.
        /// </summary>
        public object Update(bool update)
        {
            if (!learnon || host == null) return null;
            Matrix[] p = Products();
            if (update) Apply(p[0], p[1]);
            return p;
        }

        /// <summary>
        /// Takes one step on the sums of the products that Update(false) returned over a batch.
        /// </summary>
        public void Update(object[] updates)
        {
            if (!learnon || host == null) return;
            Matrix jtj = new Matrix(), jte = new Matrix();
            foreach (object o in updates)
            {
                Matrix[] p = o as Matrix[];
                if (p == null) continue;
                jtj = (jtj.data == null) ? p[0].MClone() : jtj + p[0];
                jte = (jte.data == null) ? p[1].MClone() : jte + p[1];
            }
            if (jtj.data != null) Apply(jtj, jte);
        }

        private Matrix[] Products()
        {
            Atom atom = (Atom)host;
            if (CanAccelerate(atom))
                return new Matrix[] {
                    ((JacobianTJacobianProvider)atom).JacobianTJacobian.MClone(),
                    ((JacobianTErrProvider)atom).JacobianTErr.ReshapeToCol() };
            Matrix jt = Matrix.TransposeOf(((JacobianProvider)atom).Jacobian);
            Matrix e = ((ErrorSensitivityProvider)atom).ErrorSensitivity.ReshapeToCol();
            return new Matrix[] { jt * Matrix.TransposeOf(jt), jt * e };
        }

        private void Apply(Matrix jtj, Matrix jte)
        {
            Matrix w = host.WheightArray;
            if (lastStep.data != null && !double.IsNaN(fitness) && !double.IsNaN(lastError))
            {
                if (fitness < lastError)
                    lambda /= correction;
                else
                {
                    // The products were taken at the weights of the failed step: take it back and
                    // step from there on the next pass.
                    host.WheightArray = w + lastStep;
                    lambda *= correction;
                    lastStep = new Matrix();
                    return;
                }
            }
            Matrix d = (jtj + new Matrix(jtj.Rows, 1, lambda).Diagonal()).Solve(jte);
            Matrix step = new Matrix(w.Rows, w.Columns, d.data, false);
            host.WheightArray = w - step;
            lastStep = step;
            lastError = fitness;
        }

        public override XmlDocument ToXml()
        {
            XMLProducer xp = new XMLProducer(guid, typeof(LMUpdate), true);
            xp.WriteElementString("LearningOn", XmlConvert.ToString(learnon));
            xp.WriteElementString("Lambda", XmlConvert.ToString(lambda));
            xp.WriteElementString("Correction", XmlConvert.ToString(correction));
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
                lambda = XmlConvert.ToDouble(rt.SelectSingleNode("Lambda").InnerText);
                correction = XmlConvert.ToDouble(rt.SelectSingleNode("Correction").InnerText);
            }
            catch { Console.Error.WriteLine("Can't find Lambda and Correction in XML. using defaults."); }
            try { XmlDocument basexml = XMLProducer.ExtractBaseXML(xml); if (basexml != null) base.FromXml(basexml); }
            catch { Console.Error.WriteLine("Can't extract Base-XML. Sorry."); }
        }
    }
}
