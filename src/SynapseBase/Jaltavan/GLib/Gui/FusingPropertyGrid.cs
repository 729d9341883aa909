/*
 * Shows one or more settings tables in a PropertyGrid by fusing them into display objects, and
 * pushes each edit back to the matching setting in every table. After an edit it first raises
 * UndoablePropertyChanged with all objects from the tables' reference lists, then copies the
 * value, and with InstantUpdate on calls each setting's OnUpdate and raises DirectPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Jaltavan.Core;

namespace Jaltavan.GLib.Gui {
	public class FusingPropertyGrid : PropertyGrid {
		public FusingPropertyGrid() {

		}

		bool instantUpdate = true;
		[DefaultValue(true)]
		[Description("If true, the Setting.Update() event will be called when a property changes")]
		public bool InstantUpdate { get{ return instantUpdate; } set { instantUpdate = value; } }

		SettingsTable[] settings;
		SettingsFuser sf = new SettingsFuser();

		public event AnyEventHandler DirectPropertyChanged;
		public event SomeEventHandler<FusingPropertyGrid, XmlSerializable[]> UndoablePropertyChanged;
		
		
		
		#region Manage Events
		protected void OnDirectPropertyChanged() 
		{
			try {
				if (DirectPropertyChanged != null)
					DirectPropertyChanged(this, null);
			} catch (Exception err) {
				Console.WriteLine(err);
			}
		}

		// Raised when a setting is changed. Calls back to PersistSettingsWindow that holds
		// the settings state until we let go of the property log grid.
		protected void OnUndoablePropertyChanged() 
		{
			try {
				List<XmlSerializable> settingarray = new List<XmlSerializable>();
				for (int i = 0; i < settings.Length; i++)
					settingarray.AddRange(settings[i].ReferenceList.ToArray());
				if (UndoablePropertyChanged != null)
					UndoablePropertyChanged(this, settingarray.ToArray());
			} catch (Exception err) {
				Console.WriteLine(err);
			}
		}
		#endregion

		protected override void OnPropertyValueChanged(PropertyValueChangedEventArgs e) 
		{
			try {
			base.OnPropertyValueChanged(e);
			if (settings == null)
				return;
			// Raised before the new value is copied into the settings.
			OnUndoablePropertyChanged();

			int settingcount = settings.Length;
			string settingname = e.ChangedItem.PropertyDescriptor.DisplayName;

			ArrayList settingindexes = new ArrayList();

			// A setting matches when its trimmed name equals the edited property's trimmed display
			// name and its category is the same.
			foreach (SettingsTable sett in settings)
				foreach (int key in sett.Keys)
					if (sett[key].Name.Trim() == e.ChangedItem.PropertyDescriptor.DisplayName.Trim() &&
						sett[key].Category == e.ChangedItem.PropertyDescriptor.Category)
						settingindexes.Add(sett[key].GUID);

			// Assigns the value from our settings wrapper to the setting.
			for (int i = 0; i < settings.Length; i++) {
				// Index i pairs table i with the i-th match, so each table must yield exactly one
				// match, in table order; otherwise an exception ends the handler and the outer
				// catch drops it.
				if (settings[i][(int)settingindexes[i]] != null)
					settings[i][(int)settingindexes[i]].Value = e.ChangedItem.Value;
			}

			if (instantUpdate) {
				for (int i = 0; i < settings.Length; i++) {
					if (settings[i][(int)settingindexes[i]] != null) {
						// The wrapper reports the setting's SortKey as label and its current,
						// already updated value.
						HackGridItem hgi = new HackGridItem(settings[i][(int)settingindexes[i]]);			
						PropertyValueChangedEventArgs pvcea = new PropertyValueChangedEventArgs(hgi, e.OldValue);
						settings[i][(int)settingindexes[i]].OnUpdate(pvcea);
					}
				}
				OnDirectPropertyChanged();
			}
			}catch {}
		}

		[Browsable(false)]
		public SettingsTable SelectedSetting {
			set {
				settings = new SettingsTable[1];
				settings[0] = value;
				// A single table is fused on its own and shown through SelectedObject.
				SelectedObject = new SettingsFuser().FuseSettings(settings[0]);
			}
		}

		[Browsable(false)]
		public SettingsTable[] SelectedSettings {
			set {
				settings = value;
				object[] lsts = sf.FuseSettings(settings);
				SelectedObjects = lsts;
			}
		}
	}
}
