/*
 * Wraps a Kalman filter for the filter-stack interface, adding a category, small, medium and large
 * icons, a description and an editable settings table. GetSettings hands off to KalmanSettings,
 * which reads the filter's current gain, noise variance and column selection and attaches
 * callbacks that write edits straight back to that filter. A new table is built on each call.
 */
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using Jaltavan.Plugins.Data.Properties;
using System.Drawing;

namespace Jaltavan.Plugins.Data
{
	public class KalmanFilterGUI : KalmanFilter, GUnitFilter, UnitFilter, NamedItem, XmlSerializable, Fallible<string>, Attachable<DataUnit>, IconProvider, SettingProvider, DescribedItem
	{
		public string Category
		{
			get
			{
				return "Temporal";
			}
		}

		public Image GetSmallIcon()
		{
			return Resources.kal16;
		}

		public Image GetMediumIcon()
		{
			return Resources.kal32;
		}

		public Image GetLargeIcon()
		{
			return Resources.kal64;
		}

		public SettingTable GetSettings()
		{
			KalmanSettings ks = new KalmanSettings(this);
			return ks.GetSettings();
		}

		public string Description
		{
			get 
			{
				return "Applies a Kalman filter to a time-series.";
			}
		}
	}

	class KalmanSettings : SettingProvider
	{
		private KalmanFilterGUI target;

		internal KalmanSettings(KalmanFilterGUI target)
		{
			this.target = target;
		}

		public SettingTable GetSettings()
		{
			SettingTable settings = new SettingTable();
			// Each setting starts from the filter's current value, and its delegate assigns the
			// edited value back to the filter.
			settings["Kalman", "Gain"] = new SettingDouble(target.Gain, "The Kalman filter gain controls how agressively the data is filtered Should be between 0 and 1.",
				delegate(double g) { target.Gain = g; });
			settings["Kalman", "NoiseVar"] = new SettingDouble(target.PercentVar, "Initial noise variance estimate",
				delegate(double v) { target.PercentVar = v; });

			FilterInfo incommingInfo = (target as CoreUnitFilter).IncommingInfo;
			FilterInfo outgoingInfo = (target as CoreUnitFilter).OutgoingInfo;

			// A null selection means the filter is inactive, so only a notice is shown.
			ColumnSelection selected = target.Selected;
			if (selected != null)
			{
				// Per-column checkboxes appear only while the array the selection yields for the
				// incoming columns is shorter than Filter_ShowFeatureLimit (default 100). For
				// example, a length of 40 gives one checkbox per column, and a length of 150 gives
				// the single All checkbox.
				if (selected.ToArray(incommingInfo).Length < ConfigManager.GetParam("Filter_ShowFeatureLimit", 100))
				{
					settings["Operator", 3, "Invert"] = new SettingButton("Invert", "Invert the selection", delegate { target.Selected.Invert(false); });
					settings["Operator", "Clear"] = new SettingButton("Clear", "Clear the selection", delegate { target.Selected.Clear(); });
					foreach (ColumnInfo feature in incommingInfo)
					{
						settings["Selected", feature.Name] = new SettingBool(selected[feature], "Selects if this feature is to be operated upon",
							delegate(string name, Setting<bool> setting)
							{
								// Looks the column up by name in the incoming info current at
								// toggle time. If no name matches, the selection is unchanged.
								foreach (ColumnInfo feature2 in (target as CoreUnitFilter).IncommingInfo)
								{
									if (feature2.Name == name)
									{
										target.Selected[feature2] = setting.Value;
										break;
									}
								}
							});
					}
				}
				else
				{
					// Starts from the first incoming column's state. Toggling it sets every
					// incoming column alike.
					settings["Selected", "All"] = new SettingBool(selected[incommingInfo[0]],
						"Select if filter should be applied to all features.",
						delegate(bool apply) { foreach (ColumnInfo feature in (target as CoreUnitFilter).IncommingInfo) target.Selected[feature] = apply; });
				}
			}
			else
				settings["Selected", "Active"] = new SettingString("Inactive", "This filter is inactive. Check the box next to the filter in the filter stack to activate.");

			return settings;
		}
	}
}
