/*
 * Builds a settings table for a StaticXPropGUI in which each entry pairs the current value with a
 * callback that writes a new value straight back to the target. Entries are keyed by section and
 * name, which places them in control-system, validation and verification groups. Unlike the
 * Settings class, NoUpdate is offered as a plain boolean rather than inverted, and a Verify button
 * runs validation on demand.
 */
using Jaltavan.Plugins.ControlSystems;
using Jaltavan.Settings;
using Jaltavan.Plugins;
using Jaltavan.Core;
using Jaltavan.Settings.Common;
using Jaltavan.GLib.Gui;
using System.Windows.Forms;
using Jaltavan.Learning;

namespace Jaltavan.Plugins.ControlSystems
{
	class SettingsRedux : SettingProvider
	{
		/// <summary>
		/// Captured by every delegate, so edits apply to this object for as long as the returned
		/// table is in use.
		/// </summary>
		StaticXPropGUI target;

		public SettingsRedux(StaticXPropGUI target)
		{
			this.target = target;
		}

		public SettingTable GetSettings()
		{
			// A new table is built on each call, so its values are snapshots taken now; changes
			// made to the target elsewhere show only when GetSettings runs again.
			SettingTable settings = new SettingTable();

			// Control system common settings.
			settings["Control System", "MaxEpochs"] = new SettingInt(target.MaxEpochs, "Maximum number of epochs. Set to negative for unlimited.",
						new SingleEventHandler<int>
						(delegate(int a) { target.MaxEpochs = a; }));
			settings["Control System", "Batch Length"] = new SettingInt(target.BatchLength, "Accumulate all updates and apply them after \"Batch Length\" samples.",
						new SingleEventHandler<int>
						(delegate(int a) { target.BatchLength = a; }));
			// Stored as-is: true means updates are disabled, the reverse of the Learning row in
			// Settings.
			settings["Control System", "NoUpdate"] = new SettingBool(target.NoUpdate, "Enables or disables update for all adaptive components.",
						new SingleEventHandler<bool>
						(delegate(bool a) { target.NoUpdate = a; }));
			settings["Control System", "NoBackpass"] = new SettingBool(target.DisableBackPass, "Enables or disables the backwards pass flow.",
						new SingleEventHandler<bool>
						(delegate(bool a) { target.DisableBackPass = a; }));
			settings["Control System", "Bootstrap"] = new SettingBool(target.BootStrap, "Bootstrap sample the data sources (shuffles sample order).",
						new SingleEventHandler<bool>
						(delegate(bool a) { target.BootStrap = a; }));
			settings["Control System", "Reset Memories"] = new SettingBool(target.ResetMemories, "Reset Memories after each epoch.",
						new SingleEventHandler<bool>
						(delegate(bool a) { target.ResetMemories = a; }));

			// Validation settings
			settings["Control System - Validation", "Mode"] = new SettingEnum<ModusOperandi>(target.Mode, "This setting refers to the data sets delivered by the sources."
						+ " TrainingAndValidation is Training with one epoch of Validation every Cross Interval epoch.",
						new SingleEventHandler<ModusOperandi>
						(delegate(ModusOperandi a) { target.Mode = a; }));
			// Reads and writes CrossValidationIntervall, the same property that the Settings class
			// edits as Validation Interval.
			settings["Control System - Validation", "Validation Interval"] = new SettingInt(target.CrossValidationIntervall, "The interval between validation epochs.",
						new SingleEventHandler<int>
						(delegate(int a) { target.CrossValidationIntervall = a; }));

			// Verification settings
			settings["Verification", "Repair Policy"] = new SettingEnum<RepairPolicy>(target.RepairPolicy, "Determines how to respond to an invalid system.",
						new SingleEventHandler<RepairPolicy>(
						delegate(RepairPolicy a) { target.RepairPolicy = a; }));
			settings["Verification", "Channel Policy"] = new SettingEnum<ChannelPolicy>(target.ChannelPolicy, "Determines how to treat channels on mapped ports on adjacent components.",
						new SingleEventHandler<ChannelPolicy>(
						delegate(ChannelPolicy a) { target.ChannelPolicy = a; }));
			// This button entry holds no value; each press calls target.Validate directly.
			settings["Verification", "Verify"] = new SettingButton("Verify", "Invoke explicit verification of system",
						delegate { target.Validate(); });

			return settings;
		}
	}
}
