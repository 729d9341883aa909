/*
 * Wraps the ScNrFilterII filter with what a host UI needs: a category, icons, a description, a
 * settings table, and XML persistence that adds the adaptation mode and a deploy-as-fixed flag to
 * the base class XML. The DeployAsFixed flag is read from configuration in the constructor. When
 * it is true, the filter deploys in Fixed adaptation mode. Settings2 is created on the first
 * GetSettings call and keeps a reference back to the filter, so most edits in its table write
 * straight to the filter through delegates. Its table holds operators, settings, range options and
 * a paged list of features, and the rows shown for each feature depend on that feature's current
 * action.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Collections.Generic;

using Jaltavan.Data;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using Jaltavan.Core;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Data {

	public class ScNrFilterIIGui : ScNrFilterII, GUnitFilter, UnitFilter, NamedItem, XmlSerializable, Fallible<string>, Attachable<DataUnit>, IconProvider, DescribedItem, SettingProvider {
		
		#region private data

		private bool deployAsFixed = true;

		private Settings2 setting;

		#endregion

		
		public ScNrFilterIIGui() {
			// The field's initial value of true is passed along with the configuration key.
			deployAsFixed = ConfigManager.GetParam("Jaltavan.Plugins.Data.ScNrFilterIIGui_DeployAsFixed", deployAsFixed);
		}
		
		public override Type GetBaseType() {
			return typeof(ScNrFilterII);
		}

		/// <summary>
		/// allways fix adaptation mode when deployed.
		/// </summary>
		public bool DeployAsFixed {
			get { return deployAsFixed; }
			set { deployAsFixed = value; }
		}

		/// <summary>
		/// When DeployAsFixed is true, Fixed is returned whatever the base class would choose;
		/// otherwise the base class decides.
		/// </summary>
		protected override AdaptationMode DeployMode {
			get {
				if (DeployAsFixed)
					return AdaptationMode.Fixed;
				else
					return base.DeployMode;
			}
		}
		
		#region NamedItem implementation

        public System.String Category {
			get { return "Basic"; }
		}

		#endregion

		#region our icon implementation

        public System.Drawing.Image GetSmallIcon() {
			return GNormalize.Resources.norm16;
		}
        public System.Drawing.Image GetMediumIcon() {
			return GNormalize.Resources.norm32;
		}
        public System.Drawing.Image GetLargeIcon() {
			return GNormalize.Resources.norm64;
		}

		#endregion

		#region DescribedItem implementation

        public System.String Description {
			get { return "Normalizes or scales the data. Individualy or by range"; }
		}

		#endregion
		
		#region SettingProvider Members

		public SettingTable GetSettings() {
			// The Settings2 instance is created once and cached, so its paging state (wStart,
			// wSize) carries over between calls.
			return (setting != null ? setting : (setting = new Settings2(this))).GetSettings();
		}

		#endregion
		
		#region XmlSerializable nu

		public override XmlDocument ToXml() {
			XMLProducer prod = new XMLProducer(guid, typeof(ScNrFilterIIGui), false);
			// The base XML is enclosed first so that FromXml can recover it with ExtractBaseXML.
			prod.EncloseBaseXML( base.ToXml() );

			prod.WriteElementString("Adaptation", Adaptation.ToString());
			prod.WriteElementString("DeployAsFixed", DeployAsFixed.ToString());

			return prod.Close();
		}

		/// <summary>
		/// If the base load fails, a message is printed and loading goes on. If the Adaptation node
		/// is missing or does not parse, the inner catch skips the DeployAsFixed line too, so both
		/// values keep their current settings.
		/// </summary>
		public override void FromXml(XmlDocument xml) {
			// handle a possible base class xml.
			try {
				base.FromXml( XMLProducer.ExtractBaseXML(xml) );
			} catch {
				Console.WriteLine("Can't load base class XML. Sorry.");
			}

			// handle us
			try {
				XmlNode node = XMLProducer.RootNode(xml);

				try {
					Adaptation = XMLProducer.ParseEnum<AdaptationMode>(node.SelectSingleNode("Adaptation").InnerText);
					DeployAsFixed = bool.Parse(node.SelectSingleNode("DeployAsFixed").InnerText);
				} catch {
				}
			} catch {
			}
		}

		#endregion
	}

	class Settings2: SettingProvider {

		/// <summary>
		/// The op indices match the cases in HandleApply. Index 0 is a placeholder that does
		/// nothing, and "Clear" at index 3 sets every action to Preserve.
		/// </summary>
		static string[] op;
		static List<string> acts;

		static Settings2() {
			op = new string[] {" < choose > ", "Scale", "Normalize", "Clear", "Range"};
			// acts is indexed by casting an Action to int and read back through IndexOf. Its order
			// must therefore match the Action values: preserve, Scale, Normalize, Range.
			acts = new List<string>(new string[] { " < preserve > ", "Scale", "Normalize", "Range" });
		}

		#region members

        /// <summary>
        /// Paging window over the features: by default the first 50 are listed, starting at index
        /// 0.
        /// </summary>
        private System.Int32	 wStart = 0;
        private System.Int32 wSize = 50;
		private ScNrFilterIIGui target;

		#endregion
		
		public Settings2(ScNrFilterIIGui target) {
			this.target = target;
		}

        /// <summary>
        /// i is the index chosen in the op list. Index 0 and any unknown index leave the actions
        /// unchanged.
        /// </summary>
        private void HandleApply(System.Int32 i) {
			switch(i) {
				case 1: target.SetAllActions(ScNrFilterII.Action.Scale); break;
				case 2: target.SetAllActions(ScNrFilterII.Action.Normalize); break;
				case 3: target.SetAllActions(ScNrFilterII.Action.Preserve); break;
				case 4: target.SetAllActions(ScNrFilterII.Action.Range); break;
			}
		}

		public SettingTable GetSettings() {
			SettingTable ret = new SettingTable();
			// When info is null, the Features section is left out entirely.
			FilterInfo info = target.IncommingInfo;

			// operators table
				ret["Operators", 1, "Apply to all"] = new SettingIndexedStringList(0, op, "Apply operation to all features.", HandleApply);
				ret["Operators", "Global Min"]      = new SettingDouble(target.Min, "Set a global min for all features scaled", delegate(System.Double d){target.Min = d;});
				ret["Operators", "Global Max"]      = new SettingDouble(target.Max, "Set a global max for all features scaled", delegate(System.Double d){target.Max = d;});
				ret["Operators", "Global X"]        = new SettingDouble(target.N, "Set a global X for all normalized features, X controls the spread of the distribution by N(0,1/x). (X = 1 yields the classic N(0,1) while X = 2.5 moreless fits all values between [-1, 1]).", delegate(System.Double d){target.N = d;});

			// settings table
				ret["Settings", 2, "Adaptation"]  = new SettingEnum<ScNrFilterII.AdaptationMode>(target.Adaptation, "How to respond to new data.", delegate(ScNrFilterII.AdaptationMode m){target.Adaptation = m;});
				ret["Settings", "Range Mode"]     = new SettingEnum<ScNrFilterII.WorkMode>(target.RangeMode, "The use of ranges can be handy when dealing large feature sets.", delegate(ScNrFilterII.WorkMode m){target.RangeMode = m;});
				ret["Settings", "Deploy Fixed"]   = new SettingBool(target.DeployAsFixed, "Deploy with Fixed Mode.", delegate(System.Boolean m){target.DeployAsFixed = m;});

			// range table
				ret["Range", 1.1, "Threshold"] = new SettingInt(target.RangeThreshold, "When to start using ranges.", delegate(System.Int32 a){target.RangeThreshold = a;});
				ret["Range", "Action"]         = new SettingEnum<ScNrFilterII.RAction>(target.RangeAction, "What action to apply to all features within the range.", delegate(ScNrFilterII.RAction a){target.RangeAction = a;});

				// Only Scale and Normalize get extra range rows. Which rows appear depends on
				// RangeAction at the time the table is built.
				switch(target.RangeAction) {
					case ScNrFilterII.RAction.Scale:
						ret["Range", "   Min   (Range)"] = new SettingDouble(target.RangeScaleMin, "The minimum output.", delegate(String str, Setting<double> d){target.RangeScaleMin = d.Value;});
						ret["Range", "   Max   (Range)"] = new SettingDouble(target.RangeScaleMax, "The maximum output.", delegate(String str, Setting<double> d){target.RangeScaleMax = d.Value;});
						break;
					case ScNrFilterII.RAction.Normalize:
						ret["Range", "   X   (Range)"] = new SettingDouble(target.RangeNormalN, "Control the Normal distribution N(0, 1/x). (X = 1 yields the classic N(0,1) while X = 2.5 moreless fits all values between [-1, 1].)", delegate(String str, Setting<double> d){target.RangeNormalN = d.Value;});
						break;
				}

			// features table
			if(info != null) {
				// pagination
					Int32 row = 0;
					// "Show From" is offered only when there are more features than fit in one
					// window.
					if(info.Count > wSize)
						ret["Features", "Show From", -2.0] = new SettingInt(wStart, "Specify what features to show in the list. There are a total of "+info.Count+"features.", delegate(System.Int32 a){wStart = a;});
					ret["Features", 1.3, "Show Count", -1] = new SettingInt(wSize, "Specify what features to show in the list. There are a total of "+info.Count+"features.", delegate(System.Int32 a){wSize = a;});
				
				// the features
					int start = (info.Count > wSize ? wStart : 0);
					// With 120 features, wSize 50 and wStart 100, i runs from 100 to 119, because
					// Math.Min stops the loop at the count. With 40 features, start is 0 and
					// wStart is ignored.
					for(int i = start; i < Math.Min(info.Count, start+wSize); i++) {
						ColumnInfo c = info[i];
						ScNrFilterII.Action action = target.GetAction(c);
						
						// One delegate pattern serves every feature, so the column is stored in
						// Tag to tell the handler which feature changed.
						SettingString op; {
							String s = acts[(int)action];
							op = new SettingString(s, acts, "Scale, normalize, include in range or leave alone", 
								delegate(String str, Setting<string> d){
									// IndexOf turns the chosen string back into its Action value,
									// relying on the acts order.
									target.SetAction((ColumnInfo)d.Tag, (ScNrFilterII.Action)acts.IndexOf(d.Value));
								});
							op.Tag = c;
						}
						// row increases for each added entry, which keeps a feature's detail rows
						// directly below its action row.
						ret["Features", c.Name, row++] = op;

						switch(action) {
							case ScNrFilterII.Action.Scale: {
								SettingDouble sd;

								// The delegates call GetScale again on the tagged column instead
								// of capturing s, so edits go to whatever ScaleInfo the filter
								// holds for that column at that time.
								ScaleInfo s = target.GetScale(c);
								sd = new SettingDouble(s.MinOut, "The minimum output.", delegate(String str, Setting<double> d){target.GetScale((ColumnInfo)d.Tag).MinOut = d.Value;});
								sd.Tag = c;
								ret["Features", "   Min   ("+c.Name+")", row++] = sd;

								sd = new SettingDouble(s.MaxOut, "The maximum output.", delegate(String str, Setting<double> d){target.GetScale((ColumnInfo)d.Tag).MaxOut = d.Value;});
								sd.Tag = c;
								ret["Features", "   Max   ("+c.Name+")", row++] = sd;

								break;
							}
							case ScNrFilterII.Action.Normalize: {
								SettingDouble sd;
								// Only the N value is shown here. The handler writes it back
								// through GetNormal on the tagged column, just as the Scale rows
								// do.
								System.Double n = target.GetNormal(c).N;
								sd = new SettingDouble(n, "Control the Normal distribution N(0, 1/x). (X = 1 yields the classic N(0,1) while X = 2.5 moreless fits all values between [-1, 1].)", delegate(String str, Setting<double> d){target.GetNormal((ColumnInfo)d.Tag).N = d.Value;});
								sd.Tag = c;
								ret["Features", "   X   ("+c.Name+")", row++] = sd;
								break;
							}
						}
					}
			}

			// The table is built fresh on every call, so it reflects any changes made to the
			// filter or to the paging fields since the last call.
			return ret;
		}
	}

}
