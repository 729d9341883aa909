/*
 * Exposes the competitive update rule's LearningOn, Step, Subsample and Samples values to a
 * settings table and an optimizer, so both can read and change them on the live instance.
 * GetSettings and OptTable each build a fresh adapter around the rule, reading its current values
 * at that moment. Edits made through the settings delegates or the optimizer's OptSettings setter
 * are written straight back to the rule.
 */
using System;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using Jaltavan.Core;
using Jaltavan.Learning;
using System.Collections.Generic;

namespace Jaltavan.Plugins
{

	// Called GUI, because I want to add Settings(named resuable possibilities), Optimization(changeable properties)
	public class CompetitiveUpdateGUI : CompetitiveUpdate, GUpdateRule, SettingProvider, Optimizable
	{
	
		private CompetitiveUpdateSettings settings;
		public CompetitiveUpdateGUI()
			: base()
		{
			settings = new CompetitiveUpdateSettings(this);
		}

		public override Type GetBaseType() { return typeof(CompetitiveUpdate); }

		#region SettingsProvider
		public SettingTable GetSettings()
		{
			return new CompetitiveUpdateSettings(this).GetSettings();
		}
		#endregion

		#region Optimization
		/// <summary>
		/// Each get returns a new CompetitiveOpt bound to this instance, and assigning does
		/// nothing; tuned values reach the rule through that table's OptSettings setter.
		/// </summary>
		public OptimizationTable OptTable { get { return new CompetitiveOpt(this);  } set {} }
		#endregion

	}


	public class CompetitiveUpdateSettings : SettingProvider 
	{
		private CompetitiveUpdateGUI target;

		private SettingTable settings;

		public CompetitiveUpdateSettings(CompetitiveUpdateGUI target)
		{
			this.target = target;
		}

		#region SettingProvider Implementation
		/// <summary>
		/// Each call replaces the stored table with a new one built from the target's current
		/// values; the delegates write later edits back to the target.
		/// </summary>
		public SettingTable GetSettings()
		{
			// Arrange the Settings table
			settings = new SettingTable();

			// Add individual settings
			settings["Learning", "LearningOn"] =
				new SettingBool(target.LearningOn, "Learning Enabled", delegate(bool a) { target.LearningOn = a; });

			settings["Learning", "Step"] =
				new SettingDouble(target.Step, "Step Size", delegate(double a) { target.Step = a; });

			settings["Sampling", "Subsample"] = new SettingBool(target.Subsample, "Subsample for training", delegate(bool b) { target.Subsample = b; });
			// Samples is listed only if Subsample is already true when the table is built, so
			// switching Subsample on shows Samples only on the next call.
			if (target.Subsample)
			{
				settings["Sampling", "Samples"] = new SettingInt(target.Samples, "Number of subsamples.", delegate(int s) { target.Samples = s; });
			}

			return settings;
		}
		#endregion
	}


	public class CompetitiveOpt : OptimizationTable
	{
		private CompetitiveUpdateGUI target;

		public CompetitiveOpt(CompetitiveUpdateGUI target)
		{
			this.target = target;
		}

		#region OptimizationTable Implementation
		public OptimizationSetting[] OptSettings
		{
			get
			{
				List<OptimizationSetting> opts = new List<OptimizationSetting>();

				// Step is offered for tuning between 0.0 and 0.9, starting from its current value.
				opts.Add(new OptSetting<double>("Step", target.Step, new double[2] { 0.0, 0.9 }, false, target));

				return opts.ToArray();
			}
			set
			{
				// Only entries named Step are applied, and others are skipped; a Step entry that
				// is not an OptSetting<double> makes the cast yield null, so reading Value throws.
				foreach (OptimizationSetting set in value)
				{
					switch (set.Name)
					{
						case "Step":
							target.Step = (set as OptSetting<double>).Value;
							break;
					}
				}
			}
		}

		public Optimizable[] OptChildren
		{
			get
			{
				// There are no nested optimizable parts, so the getter returns an empty array and
				// the setter ignores its input.
				return new Optimizable[0];
			}
			set
			{

			}
		}
		#endregion
	}


}
