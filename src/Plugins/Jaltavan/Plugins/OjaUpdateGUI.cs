/*
 * Connects the OjaUpdate rule to the settings and optimization interfaces. OjaUpdateSettings
 * creates entries for LearningOn and Step whose callbacks set those values on the rule.
 * OjanUpdateOptim presents Step as its only optimizable value and applies incoming values by name.
 * Both helper objects refer to the same rule, and each request builds new output from the rule's
 * present state.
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
	///<summary>The GUI version of OjaUpdate.</summary>
	public class OjaUpdateGUI : OjaUpdate, GUpdateRule, SettingProvider, Optimizable
	{
		/// <summary>
		/// Set once in the constructor and shared by all GetSettings calls.
		/// </summary>
		protected OjaUpdateSettings settings;

		public OjaUpdateGUI() : base()
		{
			settings = new OjaUpdateSettings(this);
		}
		
		/// <summary>
		/// Gives OjaUpdate as the base type instead of the GUI wrapper.
		/// </summary>
		public override Type GetBaseType()
		{
			return typeof(OjaUpdate);
		}

		public OptimizationTable OptTable
		{
			// Each read creates a new OjanUpdateOptim over this rule, and the setter ignores its
			// value.
			get { return new OjanUpdateOptim(this); }
			set { }
		}

		public SettingTable GetSettings()
        {
							return settings.GetSettings();
		}
	}


	public class OjaUpdateSettings : SettingProvider
	{
		private SettingTable settings = null;
		private OjaUpdateGUI target = null;

		public OjaUpdateSettings(OjaUpdateGUI target)
		{
			this.target = target;
		}

		public SettingTable GetSettings()
		{
			// Rebuilt on every call and kept in the field, replacing any earlier table.
			settings = new SettingTable();

			// Entries carry the values current at call time, and their delegates update LearningOn
			// and Step on the live rule.
			settings["Learning", "LearningOn"] =
				new SettingBool(target.LearningOn, "Learning Enabled",
				delegate(bool a) { target.LearningOn = a; });

			settings["Learning", "Step"] =
				new SettingDouble(target.Step, "Step Size",
				delegate(double a) { target.Step = a; });
			return settings;
		}
	}

	public class OjanUpdateOptim : OptimizationTable
	{
		private OjaUpdateGUI target = null;

		public OjanUpdateOptim(OjaUpdateGUI target)
		{
			this.target = target;
		}

		public OptimizationSetting[] OptSettings
		{
			get
			{
				List<OptimizationSetting> ret = new List<OptimizationSetting>();

                    // One entry only: Step with its current value, the pair -0.9 and 0.9, a false
                    // flag and the rule itself.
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
				// Matching is by Name, and other names are left unhandled. A "Step" entry of a
				// type other than OptSetting<double> throws InvalidCastException at the cast.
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
			// Always empty, because this rule has no nested optimizable children.
			get { return new Optimizable[0]; }
			set { }
		}
	}
}
