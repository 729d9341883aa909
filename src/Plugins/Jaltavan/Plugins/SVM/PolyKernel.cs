/*
 * Polynomial kernel for the SVM plugin. Evalute takes the dot product of two samples' feature
 * arrays and, when Exponent is above 1, raises dot+1 to that power. The exponent is saved and
 * restored through the Atom XML.
 */
using System;
using System.Xml;

namespace Jaltavan.Plugins.SVM
{
	/// <summary>
	/// Summary description for PolyKernel.
	/// </summary>
	public class PolyKernel : Jaltavan.Core.Atom, SVMKernel, Jaltavan.Core.IPlugin
	{
		private float exponent = 1.0f;
        #region Access
		public float Exponent
		{
			get { return exponent; }
			set { exponent = value; }
		}

        #endregion

        #region Kernel Methods

        public float Evalute(SVMSample inst1, SVMSample inst2)
		{
			float dot = 0;
			float[] v1 =(float []) inst1.Data;
			float [] v2 =(float[]) inst2.Data;
			
			// The length comes from the first sample, so the second sample needs at least as many
			// entries.
			int length = v1.Length;

			for(int i=0; i<length; i++) dot += v1[i] * v2[i];
			
			// With the default exponent of 1 or below, the plain dot product is returned without
			// the +1. For example, dot 2 with exponent 2 gives (2+1)² = 9.
			if (exponent > 1) dot = (float)Math.Pow(dot + 1, exponent);
			
			return dot;
		}
		#endregion


        #region NameItem implementation
		public string Name
		{
			get
			{
				return "Poly Kernel";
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
			Jaltavan.Core.XMLProducer xml= new Jaltavan.Core.XMLProducer(this.guid, typeof(PolyKernel), true);
			xml.EncloseBaseXML(base.ToXml());
			xml.WriteElementString("Exponent", XmlConvert.ToString(this.Exponent));
			return xml.Close();
		}

		public override void FromXml(XmlDocument  xml)
		{
			try
			{
				XmlNode node = Jaltavan.Core.XMLProducer.RootNode(xml);
				// A missing or unparsable Exponent element is ignored, and the current value is
				// kept.
				this.Exponent = XmlConvert.ToSingle(node.SelectSingleNode("Exponent").InnerText);
			}
			catch
			{
			}
		}
        #endregion
	}
}
