/*
 * Exposes a StaticXPropGUI's control-system options as rows of a settings table and writes edits
 * back to that object. The constructor copies each host value into a row under a category, and
 * most rows share one change handler. Update later sends a changed row, by its label, to the
 * matching host property. Two booleans are shown as the OnOff enum, and the Learning row is
 * inverted against NoUpdate.
 */
using System;
using Jaltavan.Plugins.ControlSystems;
using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.Learning;
using Jaltavan.GLib.Gui;

namespace Jaltavan.Plugins.ControlSystems
{
	class Settings : SettingsTable, SettingsFormatted
	{
		/// <summary>
		/// Some rows show OnOff instead of bool, and Update turns the value back into a bool by
		/// comparing it with Off or On.
		/// </summary>
		enum Method { Online, Batch, Custom };
		enum OnOff { Off, On };

		/// <summary>
		/// Held so that Update writes edited values back to the same object the rows were read
		/// from.
		/// </summary>
		StaticXPropGUI host;

		public Settings(StaticXPropGUI host)
			: base()
		{
			this.host = host;

			// One delegate serves every editable row; the Type row gets none, so edits to it never
			// reach Update.
			EventHandler updateHandler = new EventHandler(Update);

			// Control System Settings
			Add("Type", host.Name, "Type of control system", "Control");
			Add("MaxEpochs", host.MaxEpochs, "Max number of epochs. Set to negative for infinity.", "Control", updateHandler);
			// Inverted: NoUpdate true shows as Off, and Update sets NoUpdate when the value is
			// Off.
			Add("Learning", host.NoUpdate ? Settings.OnOff.Off : Settings.OnOff.On, "False only runs the forward pass (and without learning).",
				"Learning", updateHandler);
			Add("No Backprop", host.DisableBackPass, "False only runs the forward pass.", "Learning", updateHandler);
			Add("Batch Length", host.BatchLength, "Accumulate all updates and apply them after \"Batch Length\" samples.", "Learning", updateHandler);
			Add("Reset Memories", host.ResetMemories ? Settings.OnOff.On : Settings.OnOff.Off, "Reset Memories after each epoch", "Learning", updateHandler);
			Add("Boot Strap", (host.BootStrap ? Settings.OnOff.On : Settings.OnOff.Off), "Boot strap sample the source input.", "Control", updateHandler);

			// Cross Validation Settings.
			Add("Mode", host.Mode, "This setting refers to the data sets delivered by the sources. TrainingAndValidation is Training with one epoch of Validation every Cross Interval epoch.",
				"Control", updateHandler);
			Add("Validation Interval", host.CrossValidationIntervall, "The interval for Validation.", "Control", updateHandler);

			//Validation settings.
			Add("Repair Policy", host.RepairPolicy, "How to respond to an invalid system.", "Validation", updateHandler);
			Add("Match Channels", host.ChannelPolicy, "How to treat channels on mapped ports on adjacent components.", "Validation", updateHandler);
		}

		public void Update(object sender, EventArgs args)
		{
			// Assumes the args are PropertyValueChangedEventArgs; any other type throws
			// InvalidCastException here.
			PropertyValueChangedEventArgs pvcea = (PropertyValueChangedEventArgs)args;
			// Labels must match the names given to Add exactly; an unmatched label falls through
			// and changes nothing.
			switch (pvcea.ChangedItem.Label)
			{
				case "MaxEpochs":	host.MaxEpochs = (int)pvcea.ChangedItem.Value; break;
				case "Learning":	host.NoUpdate = ((Settings.OnOff)pvcea.ChangedItem.Value == Settings.OnOff.Off); break;
				case "No Backprop":	host.DisableBackPass = (bool)pvcea.ChangedItem.Value; break;
				case "Batch Length":	host.BatchLength = (int)pvcea.ChangedItem.Value; break;
				case "Reset Memories":	host.ResetMemories = ((Settings.OnOff)pvcea.ChangedItem.Value == Settings.OnOff.On); break;
				case "Boot Strap": host.BootStrap = ((OnOff)pvcea.ChangedItem.Value == OnOff.On); break;
				case "Mode":	host.Mode = (ModusOperandi)pvcea.ChangedItem.Value; break;
				case "Validation Interval": host.CrossValidationIntervall = (int)pvcea.ChangedItem.Value; break;
				case "Repair Policy": host.RepairPolicy = (RepairPolicy)pvcea.ChangedItem.Value; break;
				case "Match Channels": host.ChannelPolicy = (ChannelPolicy)pvcea.ChangedItem.Value; break;
			}
		}

		#region SettingsFormatted Members

		public SettingsTable GetSettings()
		{
			// The instance is itself the table, so its own rows are returned.
			return this;
		}

		#endregion
	}
}
