/*
 * Exposes a mixer to the GUI as a filter unit that has a category, a description, icons and
 * editable settings. MixerGui builds its setting table by passing itself to MixerSettings, whose
 * setter delegates write edits straight back into the mixer. MixedSettings builds a property-style
 * table instead, and edits come back through Update, which picks the field by the item's label.
 * Both tables copy the mixer's values when they are built, so a table built earlier keeps showing
 * the old values.
 */
namespace Jaltavan.Plugins.Data {
	using System;
 	using System.Drawing;
		using System.Windows.Forms;
		
		using Jaltavan.GLib;
		using Jaltavan.GLib.Gui;
		
		using Jaltavan.Core;
		using Jaltavan.Data;
		using Jaltavan.Settings;
		using Jaltavan.Settings.Common;
		
			/// <summary> Class MixerGui </summary>
			public class MixerGui : Mixer, GUnitFilter, SettingProvider {
				public string Category { get { return "Basic"; } }
				
				public string Description { get { 
						return "Mixes data between training and validation channels."; 
				}}
				
				
				public Image GetSmallIcon() { return MProperties.Resources.mixer16; }
				public Image GetMediumIcon() { return MProperties.Resources.mixer32; }
				public Image GetLargeIcon() { return MProperties.Resources.mixer64; }
				
				
				public SettingTable GetSettings() {
					// A new MixerSettings is built on each call, so the table holds the mixer's
					// values at the time of the call.
					return new MixerSettings(this).GetSettings();
				}
				
				
			}
			
			/// <summary>Class MixerSettings</summary>
			public class MixerSettings : SettingProvider {
				private MixerGui target;
				
				public MixerSettings(MixerGui target) {
					this.target = target;
				}
				
				public SettingTable GetSettings() {
					SettingTable settings = new SettingTable();
					
					settings["Mode", 2.0, "Mode"] = new SettingEnum<Mixer.MixMode>(
						target.Mode, "Mix Mode. Continuous removes the end of the training channel and uses it as validation. Shuffle randomly picks samples for both channels.",
						delegate(Mixer.MixMode m) { target.Mode = m;	});
					
					settings["Mode", "Split"] = new SettingEnum<Mixer.ChopMode>(
						target.SplitMode, "Split options. Fixed size or percentage.", 
						delegate(Mixer.ChopMode m) { target.SplitMode = m;	});
					
					// Only the entry for the current SplitMode is added, so after Split changes
					// the table must be rebuilt before the other entry appears. Both fixed modes
					// use the same "Fixed" key and FixedShare field and differ only in their
					// description.
					switch(target.SplitMode) {
					case Mixer.ChopMode.Percentage:
						// The share is stored as a fraction and shown as a percent. For example,
						// 0.25 is shown as 25, and entering 40 stores 0.4.
						settings["Mode", "Percent"] = new SettingDouble(100.0 * target.ValidationShare, "Percentage of total data as validation. Must be between 0 and 100", 
							delegate(double p) { target.ValidationShare = p / 100.0;	});
						break;
					case Mixer.ChopMode.FixedTraining:
						settings["Mode", "Fixed"] = new SettingInt(target.FixedShare, "Number of samples in the training set.", 
							delegate(int p) { target.FixedShare = p;	});
						break;
						case Mixer.ChopMode.FixedValidation:
						settings["Mode", "Fixed"] = new SettingInt(target.FixedShare, "Number of samples in the validation set.", 
							delegate(int p) { target.FixedShare = p;	});
						break;
					}
					
					settings["Mode", "Seed"] = new SettingInt(target.Seed, "The seed used to generate randoms when shuffling", 
						delegate(int s) { target.Seed = s;	});
					
					return settings;
				}
				
			}
			
			/// <summary>Class MixedSettings</summary>
			public class MixedSettings : SettingsFormatted {
				private MixerGui target;
				
				public MixedSettings(MixerGui target) {
					this.target = target;
				}
				
				public SettingsTable GetSettings() {
					SettingsTable settings = new SettingsTable();
					
					// One handler serves every entry, and Update tells the entries apart by their
					// label.
					EventHandler Handler = new EventHandler(Update);
					//Settings (name, value, description, category, handler, level)
					settings["Atom"] = new FusingPropertySetting(
						((CoreUnitFilter)target).Name, "Type of component", "General", Handler, false );
					
					settings["Mode"] = new FusingPropertySetting(
						target.Mode, "Mix Mode. Continuous removes the end of the training channel and uses it as validation. Shuffle randomly picks samples for both channels.", "Mode", Handler, true);
					
					settings["Percent"] = new FusingPropertySetting(
						100.0 * target.ValidationShare, "Percentage of total data as validation. Must be between 0 and 100", "Mode", Handler, true);
					
					settings["Seed"] = new FusingPropertySetting(
						target.Seed, "The seed used to generate randoms when shuffling", "Mode", Handler, true);
					
					return settings;
				}
				
				
				public void Update(object sender, EventArgs args) {
					// The cast throws if any other kind of EventArgs is passed in.
					PropertyValueChangedEventArgs a = (PropertyValueChangedEventArgs)(object)args;
					
					switch(a.ChangedItem.Label) {
					case "Mode":
						target.Mode = (Mixer.MixMode)a.ChangedItem.Value;
						break;
					case "Percent":
						// This unboxing cast needs a boxed double. An int value here would throw
						// an InvalidCastException.
						target.ValidationShare = (double)a.ChangedItem.Value / 100.0;
						break;
					case "Seed":
						target.Seed = (int)a.ChangedItem.Value;
						break;
					}
				}
			}
}
