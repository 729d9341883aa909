/*
 * Writes the unit to XML and reads it back: ToXml wraps the base XML, then adds a Feature element
 * and the filter's own XML, and FromXml looks for those same element names.
 */
namespace Jaltavan.Plugins {
	#region Using directives

	using System.Xml;
	using System.Xml.XPath;

	using Jaltavan.Core;
	using Jaltavan.Maths;
	using Jaltavan.Maths.Filters;
	using Jaltavan.Data;

	#endregion

	public partial class FIR : CoreUnitFilter {
		public override XmlDocument ToXml() {
			// The base settings, the filtered feature and the filter's coefficients are written.
			XMLProducer returnvalue    = new XMLProducer(guid, typeof(FIR), false);
			returnvalue.EncloseBaseXML(base.ToXml());
			returnvalue.WriteElementString("Feature", XmlConvert.ToString(selectedFeature));
			returnvalue.WriteRaw(df.ToXml().DocumentElement.OuterXml);
			return(returnvalue.Close());
		}
		/// <summary>
		/// Create the filter from XML.
		/// </summary>
		/// <param name="xml"></param>
		public override void FromXml(XmlDocument xml) {
			try {
				base.FromXml(XMLProducer.ExtractBaseXML(xml));
			}
			catch {
				// A failed base load is reported, but the feature and the filter are still read.
				this.OnErrorDetected("XML Error.", 
					"Can't load base class XML. Sorry.", ErrorAlert.Fatal, ErrorReportStyle.OnceInAWhile);
			}
			XmlNode root = XMLProducer.RootNode(xml);
			// A missing element keeps the current value, such as the default two-tap filter.
			if (root["Feature"] != null)
				selectedFeature = XmlConvert.ToInt32(root["Feature"].InnerText);
			if (root["DigitalFilter"] != null)
				df.FromXml(root["DigitalFilter"]);
		}
	}
}
