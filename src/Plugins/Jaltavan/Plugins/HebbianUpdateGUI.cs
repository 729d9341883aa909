/*
 * Adapts the HebbianUpdate rule for editing and automatic tuning. HebbianUpdateSettings turns
 * LearningOn and Step into setting entries whose delegates assign back to the rule.
 * HebbianUpdateOptim offers Step as the single optimizable double and writes chosen values back by
 * matching names. Each helper keeps a reference to the one rule instance, and new tables are built
 * per request, so no stale copy of the values is kept.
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
	///<summary>The GUI version of HebbianUpdate.</summary>
	public class HebbianUpdateGUI : HebbianUpdate, GUpdateRule, SettingProvider, Optimizable
	{
		/// <summary>
		/// Built in the constructor with this object as its target.
		/// </summary>
		protected HebbianUpdateSettings settings;

		public HebbianUpdateGUI() : base()
		{
			settings = new HebbianUpdateSettings(this);
		}
		
		/// <summary>
		/// Returns the non-GUI HebbianUpdate type, not the runtime type of this subclass.
		/// </summary>
		public override Type GetBaseType()
		{
			return typeof(HebbianUpdate);
		}

		public SettingTable GetSettings()
        {
            return settings.GetSettings();
		}

		public OptimizationTable OptTable
		{
			get
			{
				// A fresh optimization table is made on every read, and assignments to this
				// property are dropped.
				return new HebbianUpdateOptim(this);
			}
			set
			{
			}
		}
	}

	//==========================================================================
	///<summary>SettingProvider for the GUI version of HebbianUpdate.</summary>
	public class HebbianUpdateSettings : SettingProvider
	{
		private SettingTable settings = null;
		private HebbianUpdateGUI target = null;

		public HebbianUpdateSettings(HebbianUpdateGUI target)
		{
			this.target = target;
		}

		public SettingTable GetSettings()
		{
			// A new table per call means the initial values shown are those the rule held when the
			// table was requested.
			settings = new SettingTable();

			settings["Learning", "LearningOn"] =
				new SettingBool(target.LearningOn, "Learning Enabled",
				delegate(bool a) { target.LearningOn = a; });

			// The setter delegate writes Step on the same rule object, so a change in the table
			// takes effect on the rule directly.
			settings["Learning", "Step"] =
				new SettingDouble(target.Step, "Step Size",
				delegate(double a) { target.Step = a; });
			return settings;
		}
	}

	public class HebbianUpdateOptim : OptimizationTable
	{
		private HebbianUpdateGUI target = null;

		public HebbianUpdateOptim(HebbianUpdateGUI target)
		{
			this.target = target;
		}

		public OptimizationSetting[] OptSettings
		{
			get
			{
				List<OptimizationSetting> ret = new List<OptimizationSetting>();

					// Only Step is offered for tuning, with its current value, the pair -0.9 and
					// 0.9, a false flag and the rule as owner.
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
				// Names other than "Step" fall through the switch unchanged. A matching entry must
				// be an OptSetting<double> or the cast throws.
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
			// No child optimizables exist here, and assigned arrays are ignored.
			get { return new Optimizable[0]; }
			set { }
		}
        }
}
