/*
 * Implements the KMOD kernel for the SVM plugin. Evalute turns the squared Euclidean distance
 * between two samples into a similarity shaped by Gamma and Sigma, and ToXml and FromXml store
 * those two parameters beside the base Atom XML.
 */
using System;
using System.Xml;

namespace Jaltavan.Plugins.SVM
{
	/// <summary>
	/// Summary description for KMODKernel.
	/// </summary>
	public class KMODKernel : Jaltavan.Core.Atom, SVMKernel, Jaltavan.Core.IPlugin
	{
		private float gamma = 1.0f, sigma = 0.25f;
        #region Access
		public float Gamma
		{
			get { return gamma; }
			set { gamma = value; }
		}
		public float Sigma
		{
			get { return sigma; }
			set { sigma = value; }
		}

        #endregion

        #region Kernel Methods

        public float Evalute(SVMSample inst1, SVMSample inst2)
		{
			float dist = 0;
			float[] v1 =(float [])inst1.Data;
			float[] v2 =(float []) inst2.Data;

			// The loop length comes from the second sample, so the first sample must have at least
			// as many entries.
			int length = v2.Length;
			
			// prod makes identical samples score 1. With gamma 1 and sigma 0.25, gamma/sigma² is
			// 16 and prod is 1/(e^16−1), so at dist 0 the result is prod·(e^16−1) = 1. As dist
			// grows, the exponent tends to 0 and so does the result.
			float prod = (float)(1.0/(Math.Exp(gamma/(sigma*sigma)) - 1.0));
			
			for(int i=0;i<length;i++) dist+= (v1[i]-v2[i])*(v1[i]-v2[i]);

			return (float) (prod * (Math.Exp(gamma/(dist + sigma*sigma)) - 1.0));
		}
		#endregion


        #region NameItem implementation
		public string Name
		{
			get
			{
				return "KMOD Kernel";
			}
		}
        #endregion

        #region IPlugin implementation
		public Version RequiredVersion
		{
			get
			{
				return new Version(3,3);
			}
		}
        #endregion

        #region Serialization
		public override XmlDocument ToXml()
		{
			Jaltavan.Core.XMLProducer xml= new Jaltavan.Core.XMLProducer(this.guid, typeof(KMODKernel), true);
			xml.EncloseBaseXML(base.ToXml());
			xml.WriteElementString("Gamma", XmlConvert.ToString(this.Gamma));
			xml.WriteElementString("Sigma", XmlConvert.ToString(this.Sigma));
			return xml.Close();
		}

		public override void FromXml(XmlDocument xml)
		{
			try
			{
				XmlNode node = Jaltavan.Core.XMLProducer.RootNode(xml);
				// A missing element or a parse failure is swallowed by the empty catch. If only
				// Sigma fails, the new Gamma is still kept.
				this.Gamma = XmlConvert.ToSingle(node.SelectSingleNode("Gamma").InnerText);
				this.Sigma = XmlConvert.ToSingle(node.SelectSingleNode("Sigma").InnerText);
			}
			catch
			{
			}
		}
        #endregion
	}
}
