/*
 * Sigmoid kernel for the SVM plugin. Evalute takes the dot product of two samples' feature arrays
 * and passes it through tanh scaled by Kappa, and Kappa is saved and restored alongside the base
 * Atom XML.
 */
using System;
using System.Xml;

namespace Jaltavan.Plugins.SVM
{
	/// <summary>
	/// Summary description for SigmoidKernel.
	/// </summary>
	public class SigmoidKernel : Jaltavan.Core.Atom, SVMKernel, Jaltavan.Core.IPlugin
	{
		private float kappa = 1.0f;
        #region Access
		public float Kappa
		{
			get { return kappa; }
			set { kappa = value; }
		}

        #endregion

        #region Kernel Methods

        public float Evalute(SVMSample inst1, SVMSample inst2)
		{
			float dot = 0;
			float[] v1 = (float[])inst1.Data;
			float[] v2 = (float[])inst2.Data;

			// The length comes from the first sample, so the second must have at least as many
			// entries. Two empty arrays give dot 0 and a result of 0.
			int length = v1.Length;
			for(int i=0;i<length;i++) dot+= v1[i] * v2[i];

			// This is kappa * tanh(dot); it stays within plus or minus kappa, even for large dot.
			return (float)(kappa * Math.Tanh(dot));
		}
		#endregion


        #region NameItem implementation
		public string Name
		{
			get
			{
				return "Sigmoid Kernel";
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
			Jaltavan.Core.XMLProducer xml= new Jaltavan.Core.XMLProducer(this.guid, typeof(SigmoidKernel), true);
			xml.EncloseBaseXML(base.ToXml());
			// The Kappa element follows the enclosed base Atom XML, and FromXml finds it again
			// under the root node.
			xml.WriteElementString("Kappa", XmlConvert.ToString(this.Kappa));
			return xml.Close();
		}

		public override void FromXml(XmlDocument xml)
		{
			try
			{
				XmlNode node = Jaltavan.Core.XMLProducer.RootNode(xml);
				// A missing or unparsable Kappa element is silently ignored, leaving the current
				// Kappa in place.
				this.Kappa = XmlConvert.ToSingle(node.SelectSingleNode("Kappa").InnerText);
			}
			catch
			{
			}
		}
        #endregion
	}
}
