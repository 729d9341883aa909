/*
 * Supplies a depot that creates GDataUnit objects, and a data unit that keeps a second, deployment
 * input format beside its own, chosen by DepInputFormat through the UseDeployFormat flag. ToXml
 * wraps the base XML with the flag and one format; FromXml restores these only from XML in that
 * wrapped form.
 */
using System;
using Jaltavan.Core;
using System.Xml;

namespace Jaltavan.Data {
	public class GDataUnitDepot : DataUnitDepot {
		protected override DataUnit GetNewUnit() {
			return new GDataUnit();
		}
	}

	public class GDataUnit : DataUnit {
		protected const string confKey = "DefaultDeploymentInputFormat";

		public GDataUnit(InputFormat format) : base(format) {			
			
		}
		public GDataUnit() : base() {
			
		}
		
		/// <summary>
		/// Reads the configured class name, falling back to the matrix format's full name, which is
		/// also written to the configuration when the key is missing or empty.
		/// </summary>
		InputFormat depInFo = (InputFormat)SysLib.IOFormatLib.GetInstance(ConfigManager.GetParam(confKey, typeof(MatrixInputFormat).FullName));
		public InputFormat DeployedInputFormat {
			get {return depInFo;}
			set {depInFo = value;}
		}

		bool useDPF = true;
		public bool UseDeployFormat {
			get {return useDPF;}
			set {useDPF = value;}
		}

		protected override InputFormat DepInputFormat {
			get {
				return (useDPF) ? depInFo : InputFormat;
			}
		}

		public override XmlDocument ToXml() {
            return ToXml(false);
		}
        public override XmlDocument ToXml(bool noData)
        {
            XMLProducer xmlp = new XMLProducer(guid, typeof(GDataUnit), false);
            xmlp.EncloseBaseXML(base.ToXml(noData));
            xmlp.WriteElementString( "UseDeployFormat", useDPF.ToString() );
            // Only one extra format is stored: the deployed one when the flag is off, the unit's
            // own one when it is on.
            if (depInFo != null && !(useDPF))
                xmlp.EnclosePlugin(depInFo, "DeployInputFormat");
            if (InputFormat != null && (useDPF==true))
                xmlp.EnclosePlugin(InputFormat, "InputFormat");
            return xmlp.Close();
        }

        protected override void OnNewDataPending()
        {
            base.OnNewDataPending();
            if (InputFormat is DataUnitCollection) ReCalc();
        }

        public override void FromXml(XmlDocument xml) {
            bool oldstyle = false;
            try {
                XmlNode pn = xml.SelectSingleNode("Object");
                // Wrapped XML is recognized by the root Object node's DeclaringType equaling this
                // class; anything else is loaded as plain base XML.
                oldstyle = (pn.Attributes.GetNamedItem("DeclaringType").Value == GetType().FullName);
                if (oldstyle)
                    base.FromXml(XMLProducer.ExtractBaseXML(xml));
                else
                    base.FromXml(xml);
            } catch {
                base.OnErrorDetected( this, new ReportErrorEventArgs( "XML Error","Can't load mainpart of XML.", ErrorAlert.Critical, ErrorReportStyle.Auto ) );
            }
            if (oldstyle == false) {
                useDPF = false;
                depInFo = (InputFormat)SysLib.IOFormatLib.GetInstance(ConfigManager.GetParam(confKey, typeof(MatrixInputFormat).FullName));
                return;
            }
            try {
                XmlNode root = XMLProducer.RootNode(xml);
                try {
					useDPF = bool.Parse(root.SelectSingleNode("UseDeployFormat").InnerText);
				} catch {}
				try {
					if (useDPF) {
						// With the flag on, the format the base restored becomes the deployed one
						// and the stored InputFormat element replaces the unit's own.
						depInFo = InputFormat;
						InputFormat = XMLProducer.GetLoadedPlugin<InputFormat>(root.SelectSingleNode("InputFormat"));
					} else {
						depInFo = XMLProducer.GetLoadedPlugin<InputFormat>(root.SelectSingleNode("DeployInputFormat"));
					}
				} catch { }

			} catch  { }
		}
	}
}
