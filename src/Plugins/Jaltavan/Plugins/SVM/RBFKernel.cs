/*
 * Gaussian kernel for the SVM plugin. Evalute maps the squared distance between two samples to
 * exp(−dist/σ²), giving 1 for identical samples and falling toward 0 as they move apart. Sigma is
 * stored with its reciprocal, which the setter keeps in step, and it is written to XML beside the
 * base Atom data.
 */
using System;
using System.Xml;

namespace Jaltavan.Plugins.SVM
{
    /// <summary>
    /// Summary description for RBFKernel.
    /// </summary>
    public class RBFKernel : Jaltavan.Core.Atom, SVMKernel, Jaltavan.Core.IPlugin
    {
        private double sigma = 0.25;
        /// <summary>
        /// Cached 1/sigma, so that Evalute multiplies instead of dividing. Any change to sigma must
        /// go through the Sigma setter, or this value goes stale.
        /// </summary>
        private double sigmaInv = 1 / 0.25;

        #region Access
        public double Sigma
        {
            get { return sigma; }
            set
            {
                sigma = value;
                sigmaInv = 1 / sigma;
            }
        }

        #endregion


        #region Kernel Methods

        public float Evalute(SVMSample inst1, SVMSample inst2)
        {
            float dist = 0;
            float[] v1 = (float[])inst1.Data;
            float[] v2 = (float[])inst2.Data;

            // The length comes from the first sample, so the second sample needs at least as many
            // entries.
            int length = v1.Length;

            for (int i = 0; i < length; i++) dist += (v1[i] - v2[i]) * (v1[i] - v2[i]);

            // With sigma 0.25, sigmaInv is 4, so a squared distance of 1 gives exp(−16).
            return (float)Math.Exp(-1 * dist * sigmaInv * sigmaInv);
        }
        #endregion


        #region NameItem implementation
        public string Name
        {
            get
            {
                return "RBF Kernel";
            }
        }
        #endregion

        #region IPlugin implementation
        public Version RequiredVersion
        {
            get
            {
                return new Version(3, 3);
            }
        }
        #endregion

        #region Serialization
        public override XmlDocument ToXml()
        {
            Jaltavan.Core.XMLProducer xml = new Jaltavan.Core.XMLProducer(this.guid, typeof(RBFKernel), true);
            xml.EncloseBaseXML(base.ToXml());
            xml.WriteElementString("Sigma", XmlConvert.ToString(this.sigma));
            return xml.Close();
        }

        public override void FromXml(XmlDocument xml)
        {
            try
            {
                XmlNode node = Jaltavan.Core.XMLProducer.RootNode(xml);
                // Assigning through the property recomputes sigmaInv. The text is parsed as a
                // single-precision float and widened to double, and a parse failure leaves Sigma
                // unchanged.
                Sigma = XmlConvert.ToSingle(node.SelectSingleNode("Sigma").InnerText);
            }
            catch
            {
            }

        }
        #endregion
    }
}
