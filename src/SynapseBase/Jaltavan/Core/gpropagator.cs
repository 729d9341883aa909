using System;
using Jaltavan.Learning;
using Jaltavan.Settings;
using System.Xml;

namespace Jaltavan.Core {
	/// <summary>
	/// Designer wrapper over Interpolator that adds an XML envelope and editable settings.
	/// </summary>
	public class GInterpolator : Interpolator, SettingProvider {
		
		#region ConstructorsAndStuff
		public GInterpolator():base(){}
		public GInterpolator(InPortRef host):base(host){}


		/// <summary>
		/// Exports this Component to xml data.
		/// </summary>
		public override XmlDocument ToXml() {
			// The envelope is tagged with this type and wraps the base XML. FromXml strips the
			// same envelope, so the two must stay in step.
			XMLProducer Xml = new XMLProducer(guid, typeof(GInterpolator));
			Xml.EncloseBaseXML( base.ToXml() );
			return Xml.Close();
		}

		/// <summary>
		/// Imports this object from xml
		/// </summary>
		/// <param name="xml">The xmldocument to read this object from</param>
		public override void FromXml(XmlDocument xml) {
			base.FromXml( XMLProducer.ExtractBaseXML(xml) );
		}

		#endregion


		#region Settings
		public SettingTable GetSettings() {
			Settings s = new Settings(this);
			return s.GetSettings();
		}

		private class Settings : SettingProvider {			
			Interpolator interpol;
			public Settings(Interpolator i) {
				interpol = i;
			}

			public SettingTable GetSettings() {
				SettingTable items = new SettingTable();
				// Toggling writes straight through to the interpolator.
				items["Interpolation", "Interpolate"] = new Jaltavan.Settings.Common.SettingBool(interpol.Interpolate,
					"Interpolate between regular input and feedback. The signal is built from µ*Input + (1-µ)*Feedback if ON. If OFF, the signal is built from Input + (1-µ)*Feedback.",
					delegate (bool b) {
					interpol.Interpolate = b;
				}
				);
				// The field starts blank. An entered number fills every µ entry with that value,
				// text that does not parse is ignored, and Double.TryParse follows the current
				// culture.
				items["Interpolation", "Set µ"] = new Jaltavan.Settings.Common.SettingString("", "µ is the Feedback weight. The signal is built from µ*Input + (1-µ)*Feedback if Interpolation  is ON otherwise the Input will not be scaled by µ.",
					delegate(string s) {
					double a;
					if(Double.TryParse(s, out a))
						((NoInterpolator)interpol).DataMatrix.Fill(a);
				});
				// The settings cast the interpolator to NoInterpolator, so the instance must be
				// one at runtime or the cast throws.
				Maths.Matrix m = ((NoInterpolator)interpol).DataMatrix;

				// One entry per column, labelled from 1 while the description counts from 0. For
				// example, column 0 is shown as "µ (1)" and described as "feature 0".
				for(int i=0; i < m.Columns; i++)
					items["Interpolation", "µ ("+(i+1)+")"] =
						new Jaltavan.Settings.Common.SettingDouble(m[i], "µ value for feature "+i);

				return items;
			}
		}
		#endregion
	}

	/// <summary>
	/// Designer wrapper over NoInterpolator that adds an XML envelope and µ settings.
	/// </summary>
	public class GNoInterpolator : NoInterpolator, SettingProvider {

		#region ConstructorsAndStuff
		public GNoInterpolator():base(){}
		public GNoInterpolator(InPortRef host):base(host){}


		/// <summary>
		/// Exports this Component to xml data.
		/// </summary>
		public override XmlDocument ToXml() {
			// The envelope is tagged with this type. FromXml must strip the same envelope.
			XMLProducer Xml = new XMLProducer(guid, typeof(GNoInterpolator));
			Xml.EncloseBaseXML( base.ToXml() );
			return Xml.Close();
		}

		/// <summary>
		/// Imports this object from xml
		/// </summary>
		/// <param name="xml">The xmldocument to read this object from</param>
		public override void FromXml(XmlDocument xml) {
			base.FromXml( XMLProducer.ExtractBaseXML(xml) );
		}

		#endregion

		#region Settings
		public SettingTable GetSettings() {
			Settings s = new Settings(this);
			return s.GetSettings();
		}

		private class Settings : SettingProvider {			
			NoInterpolator interpol;			
			public Settings(NoInterpolator noi) {
				interpol = noi;
			}

			public SettingTable GetSettings() {
				SettingTable items = new SettingTable();
				// The entered number fills every µ entry. Text that does not parse is ignored.
				items["Interpolation", "Set µ"] = new Jaltavan.Settings.Common.SettingString("", "µ is the Feedback weight. The signal is built from µ*Input + (1-µ)*Feedback if Interpolation  is ON otherwise the Input will not be scaled by µ.",
					delegate(string s) {
					double a;
					if(Double.TryParse(s, out a))
						interpol.DataMatrix.Fill(a);
				});
				Maths.Matrix m = interpol.DataMatrix;

				// Labels count from 1 and descriptions from 0, as in GInterpolator.
				for(int i=0; i < m.Columns; i++)
					items["Interpolation", "µ ("+(i+1)+")"] =
						new Jaltavan.Settings.Common.SettingDouble(m[i], "µ value for feature "+i);

				return items;
			}
		}
		#endregion

	}

	/// <summary>
	/// Designer propagator for interpolators with a display name.
	/// </summary>
	public class GInterpolatorPropagator : InterpolatorPropagator, GPropagator {
		public GInterpolatorPropagator():base() {
			name = "Interpolator Propagator";
		}

		/// <summary>
		/// Exports this Component to xml data.
		/// </summary>
		public override XmlDocument ToXml() {
			XMLProducer Xml = new XMLProducer(guid, typeof(GInterpolatorPropagator));
			Xml.EncloseBaseXML( base.ToXml() );
			return Xml.Close();
		}

		/// <summary>
		/// Get the minimum component type that is compatible with this propagator
		/// </summary>
		/// <returns></returns>
		public override Type GetBaseType()
		{
			// Reporting the base propagator type lets a type search for InterpolatorPropagator
			// also find this class.
			return typeof(InterpolatorPropagator);
		}

		/// <summary>
		/// Imports this object from xml
		/// </summary>
		/// <param name="xml">The xmldocument to read this object from</param>
		public override void FromXml(XmlDocument xml) {
			base.FromXml( XMLProducer.ExtractBaseXML(xml) );
		}

		/// <summary>
		/// Legacy property grid that always yields an empty table.
		/// </summary>
		class Settings : SettingsFormatted{
			public Jaltavan.GLib.Gui.SettingsTable GetSettings() {
				return new Jaltavan.GLib.Gui.SettingsTable();
			}
		}

		public SettingsFormatted SettingsObject {
			get { return new Settings(); }
		}

	}
	/// <summary>
	/// Designer propagator for GNoInterpolator components.
	/// </summary>
	public class GNoInterpolatorPropagator : NoInterpolatorPropagator, GPropagator {
		public GNoInterpolatorPropagator() : base() {
			name = "No Interpolator Propagator";
		}

		/// <summary>
		/// Exports this Component to xml data.
		/// </summary>
		public override XmlDocument ToXml() {
			XMLProducer Xml = new XMLProducer(guid, typeof(GNoInterpolatorPropagator));
			Xml.EncloseBaseXML( base.ToXml() );
			return Xml.Close();
		}

		/// <summary>
		/// We are compatible only with GNoInterpolator
		/// </summary>
		/// <param name="atom"></param>
		/// <param name="cs"></param>
		/// <returns></returns>
		public override bool IsCompatible(Atom atom, Learning.ControlSystem cs) {
			// Narrows the base check so that only GNoInterpolator atoms are accepted.
			return (base.IsCompatible(atom, cs) && (atom is GNoInterpolator));
		}

		/// <summary>
		/// Get the minimum component type that is compatible with this propagator
		/// </summary>
		/// <returns></returns>
		public override Type GetBaseType()
		{
			// Reporting the base type lets a search for NoInterpolatorPropagator also find this
			// class.
			return typeof(NoInterpolatorPropagator);
		}

		/// <summary>
		/// Imports this object from xml
		/// </summary>
		/// <param name="xml">The xmldocument to read this object from</param>
		public override void FromXml(XmlDocument xml) {
			base.FromXml( XMLProducer.ExtractBaseXML(xml) );
		}


		/// <summary>
		/// Legacy property grid that always yields an empty table.
		/// </summary>
		class Settings : SettingsFormatted{
			public Jaltavan.GLib.Gui.SettingsTable GetSettings() {
				return new Jaltavan.GLib.Gui.SettingsTable();
			}
		}

		public SettingsFormatted SettingsObject {
			get { return new Settings(); }
		}
	}
}
