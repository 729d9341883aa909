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
			// The producer gets only the guid and the type, so no filter settings are written into
			// this document.
			XMLProducer returnvalue    = new XMLProducer(guid, typeof(FIR), false);
			return(returnvalue.Close());
		}
		/// <summary>
		/// Create the filter from XML.
		/// </summary>
		/// <param name="xml"></param>
		public override void FromXml(XmlDocument xml) {
			// A failure loading the base settings is reported as a fatal error rather than thrown
			// to the caller.
			try {
				base.FromXml(XMLProducer.ExtractBaseXML(xml));
			}
			catch {
				this.OnErrorDetected("XML Error.", 
					"Can't load base class XML. Sorry.", ErrorAlert.Fatal, ErrorReportStyle.OnceInAWhile);
			}
		}
	}
}
