/*
 * Makes the GHAUpdate rule editable and tunable. GHASettings builds a table of LearningOn and Step
 * whose callbacks write straight back into the rule. GHAUpdateOptim exposes Step alone as an
 * optimizable double and copies tuned values back by name. Both helpers hold the same rule object
 * and rebuild their output on each request, so they read its values at that moment.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Jaltavan.Core;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using Jaltavan.Learning;
using VectorDataType = System.Single;


namespace Jaltavan.Plugins
{
	//==========================================================================
	///<summary>The GUI version of GHAUpdate.</summary>
	public class GHAUpdateGUI : GHAUpdate, GUpdateRule, SettingProvider, Optimizable
	{
		/// <summary>
		/// Created once in the constructor and reused by every GetSettings call.
		/// </summary>
		protected GHASettings settings;

		public GHAUpdateGUI() : base()
		{
			settings = new GHASettings(this);
		}
		
		/// <summary>
		/// Reports the plain GHAUpdate type rather than this GUI subclass.
		/// </summary>
		public override Type GetBaseType()
		{
			return typeof(GHAUpdate);
		}

		public OptimizationTable OptTable
		{
			// Each get builds a new GHAUpdateOptim bound to this object, and the setter discards
			// whatever is assigned.
			get { return new GHAUpdateOptim(this); }
			set { }
		}

		public SettingTable GetSettings()
		{
                    return settings.GetSettings();
		}
	}

	public class GHASettings : SettingProvider
	{
		/// <summary>
		/// Overwritten by each GetSettings call, so only the latest table is held.
		/// </summary>
		private SettingTable settings = null;
		private GHAUpdateGUI target = null;

		public GHASettings(GHAUpdateGUI target)
		{
			this.target = target;
		}

		public SettingTable GetSettings()
		{
			settings = new SettingTable();

			// The delegate captures target, so editing this entry sets LearningOn on the live
			// rule.
			settings["Learning", "LearningOn"] =
				new SettingBool(target.LearningOn, "Learning Enabled",
				delegate(bool a) { target.LearningOn = a; });

			settings["Learning", "Step"] =
				new SettingDouble(target.Step, "Step Size",
				delegate(double a) { target.Step = a; });
			return settings;
		}
	}

	public class GHAUpdateOptim : OptimizationTable
	{
		private GHAUpdateGUI target = null;

		public GHAUpdateOptim(GHAUpdateGUI target)
		{
			this.target = target;
		}

		public OptimizationSetting[] OptSettings
		{
			get
			{
				List<OptimizationSetting> ret = new List<OptimizationSetting>();

                    // Step is the only tunable entry. It is passed with its current value, the
                    // pair -0.9 and 0.9, a false flag and the rule itself.
                    ret.Add(new OptSetting<double>("Step"
					                                , target.Step
					                                , new double[] { -0.9 , 0.9 }
					                                , false
					                                , target)
					                                );

				return ret.ToArray();
			}
			set
			{
				// Entries are matched by Name and unknown names are skipped. A "Step" entry that
				// is not an OptSetting<double> makes the cast throw InvalidCastException.
				foreach (OptimizationSetting os in value)
					switch (os.Name)
					{
					case "Step":
                            target.Step = ((OptSetting<double>)os).Value;
						break;
					}
			}
		}

		public Optimizable[] OptChildren
		{
			// The rule has no nested optimizable parts, so an empty array is returned.
			get { return new Optimizable[0]; }
			set { }
		}
	}
}
