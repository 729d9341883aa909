/*
 * Exposes a DeltaTermGUI's user-adjustable options as a SettingTable keyed by group and name. Each
 * entry is created with the target's current value and a description. Each entry also carries a
 * delegate that writes the edited value back through the target's property, so the table reads and
 * changes the live object rather than a copy.
 */
using System;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using Jaltavan.Settings.Controls;
using Jaltavan.Core;
using Jaltavan.Learning;
using static Jaltavan.Core.SysLib;

namespace Jaltavan.Plugins
{
	/// <summary>
	/// User controlled settings.
	/// </summary>
	public class DeltaSettings : SettingProvider
	{
		public DeltaSettings(DeltaTermGUI target)
		{
			this.target = target;
		}

		/// <summary>
		/// The settings of target.
		/// </summary>
		public SettingTable GetSettings()
		{
			SettingTable settings = new SettingTable();

      #region  Layout.Inputs
			settings["Layout", "Inputs"]
				= new SettingInt(target.Inputs[0], "Number of inputs (which is equal to the number of outputs)",
				delegate(string n, Setting<int> s) {
					// Output and target ports must have the same width, so one value is written to
					// both entries; for example 3 becomes {3, 3}.
					target.Inputs = new int[]{s.Value, s.Value};
				});
      #endregion
			
      #region  Layout.Metric
			// The converter is static and built once, then shared by every settings table; it
			// shows each metric by its Name.
			if( metricConverter == null )
				metricConverter = new StringConverter<ErrorMetric>(OfferMetricNames);
			settings["Layout", "Metric"] = new Setting<ErrorMetric>(
				target.Metric, ErrorMetricLib.ToArray(), "Error Metric",
				delegate(string name, Setting<ErrorMetric> em) {
					// A fresh metric is obtained from the chosen value's runtime type instead of
					// assigning the listed instance itself.
					target.Metric = ErrorMetricLib.GetInstance(em.Value.GetType());
				},
				new StringListCombo<ErrorMetric>(metricConverter)
			);
      #endregion
			
      #region  Settings.Buffer
			settings["Settings", "Buffer"]
				= new SettingInt(target.PlotWindowLength, "Number of epochs displayed in the plot",
				delegate(string n, Setting<int> s) {
					target.PlotWindowLength = s.Value;
				});
      #endregion
			
      #region  Settings.Sum Features
			settings["Settings", "Sum Features"]
				= new SettingBool(target.SumErrorOverFeatures, "Show the combined error for all features",
				delegate(string name, Setting<bool> s) {
					target.SumErrorOverFeatures = s.Value;
				});
      #endregion
			
      #region  Display.Visualization
			settings["Display", "Visualization"]
				= new SettingEnum<DeltaTermGUI.DiplayType>(target.Disply, "Visualization type",
				delegate(string name, Setting<DeltaTermGUI.DiplayType> s) {
					target.Disply = s.Value;
				});
      #endregion
			
      #region  Display.Flood Limit
			settings["Display", "Flood Limit"]
				= new SettingInt(target.FloodLimit, "Maximum number of points to plot",
				delegate(string n, Setting<int> s) {
					target.FloodLimit = s.Value;
				});
      #endregion
			return settings;
		}
		
    #region Private methods
    private static StringConverter<ErrorMetric> metricConverter;
		private static string OfferMetricNames(ErrorMetric em)
		{
			return em.Name;
		}
    #endregion
    #region Private fields
    private DeltaTermGUI target;
    #endregion
  }
}
