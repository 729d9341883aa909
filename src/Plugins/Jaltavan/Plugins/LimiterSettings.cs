/*
 * Builds the limiter's editable settings as a table of typed entries. Each entry carries the
 * current value, a help text and a callback that writes the edited value back to the target
 * limiter. Which entries appear depends on LimitType at the time the table is built.
 */
using Jaltavan.Core;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins
{
	public class LimiterSettings : SettingProvider
	{
		public LimiterSettings( LimiterGui target )
		{
			this.target = target;
		}

		LimiterGui target;
		SettingTable settings;

		public SettingTable GetSettings()
		{
			// A new table is created on every call, so it reflects the limiter's state at that
			// moment.
			settings = new SettingTable();
			// Inputs and Outputs both start from Inputs[0] and both set Channels, so editing
			// either one changes the channel count.
			settings["Layout", "Inputs"] = new SettingInt( target.Inputs[0], "Number of inputs (which is equal to the number of outputs)", delegate( string n, Setting<int> s ) { target.Channels = s.Value; } );		
			settings["Layout", "Outputs"] = new SettingInt( target.Inputs[0], "Number of outputs (which is equal to the number of inputs)", delegate( string n, Setting<int> s ) { target.Channels = s.Value; } );
		 	settings["Layout", "Style"] = new SettingEnum<LimitTypes>( target.LimitType, "Hard or Soft Limit.", delegate( string n, Setting<LimitTypes> s ) { target.LimitType = s.Value; target.Gui.Refresh(); } );
			// HardMax gets a mode and low/high bounds, while any other type gets only Beta.
			if(target.LimitType == LimitTypes.HardMax)
			{
				settings["Settings", "LimitMode"] = new SettingEnum<LimitModes>( target.LimitMode, "Maximum or minimum wins.", delegate( string n, Setting<LimitModes> s ) { target.LimitMode = s.Value; } );
				settings["Settings", "Low"] = new SettingDouble( target.Lowhard, "Low value for hardmax.", delegate( string n, Setting<double> s ) { target.Lowhard = s.Value;} );
				settings["Settings", "High"] = new SettingDouble(target.Highhard, "High value for hardmax.", delegate(string n, Setting<double> s) { target.Highhard = s.Value; });
			}
			else
			{
			settings["Settings", "Beta"] = new SettingDouble( target.Beta, "Slope Gain.", delegate( string n, Setting<double> s ) { target.Beta = s.Value; } );
			}
			return settings;
		}
	}
}
