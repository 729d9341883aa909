/*
 * Gives the select filter a GUI face: three icon sizes, a category and description, and two ways
 * to edit its settings. SelectSettings builds a SettingTable whose entries each carry a delegate
 * that writes an edited value straight back into the filter. SelectFilterSettings instead builds a
 * SettingsTable of property entries that all share one Update listener, which maps each changed
 * property label to the matching filter property. Both read the filter's current values when their
 * table is built, so a table shows the filter only as of that call.
 */
namespace Jaltavan.Plugins.Data {
  using System;
  using System.Drawing;
  using System.Data;
  using Jaltavan.Core;
  using Jaltavan.Settings;
  using Jaltavan.Settings.Common;
  using Jaltavan.Data;
  using Jaltavan.GLib.Gui;
  using Jaltavan.Plugins.Data.Properties;

  public class SelectFilterGUI : SelectFilter, IconProvider, GUnitFilter, SettingProvider {

    /// <summary>
    /// Bound to this filter in the constructor and kept for the filter's lifetime.
    /// </summary>
    SelectFilterSettings nfs;

    #region Public Methods

    public SelectFilterGUI() {
      this.nfs = new SelectFilterSettings(this);
    }

    public Image GetSmallIcon() {
      return Resources.select16;
    }
    public Image GetMediumIcon() {
      return Resources.select32;
    }
    public Image GetLargeIcon() {
      return Resources.select64;
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// Reports SelectFilter rather than this GUI type, so callers asking for the base type get the
    /// plain filter type.
    /// </summary>
    public override Type GetBaseType() {
      return typeof(SelectFilter);
    }

    public string Category { get { return "Basic"; } }
    public string Description { get { return "Allows data selection by criteria using a reduced SQL select subset."; } }
    /// <summary>
    /// Each call builds a new table from the current values; edits made through it reach this
    /// filter through the setter delegates.
    /// </summary>
    public SettingTable GetSettings() {
      return new SelectSettings(this).GetSettings();
    }
    #endregion

  }

  public class SelectSettings : SettingProvider {

    SelectFilterGUI target;

    public SelectSettings(SelectFilterGUI target) {
      this.target = target;
    }

    public SettingTable GetSettings() {
      SettingTable settings = new SettingTable();
      // Keys pair a group with a name, so Select and Sort fall under Operation and the other three
      // under Mode.
      settings["Operation", "Select"] = new SettingString(target.Select, "Minimal SQL select command", delegate(string s) { target.Select = s; });
      settings["Operation", "Sort"] = new SettingString(target.Sort, "Leave blank for no sort.", delegate(string s) { target.Sort = s; });
      settings["Mode", "Mode"] = new SettingEnum<SelectFilter.OpMode>(target.Mode, "Keep or remove matching data", delegate(SelectFilter.OpMode om) { target.Mode = om; });
      settings["Mode", "Training"] = new SettingBool(target.Training, "Apply on training set", delegate(bool b) { target.Training = b; });
      settings["Mode", "Validation"] = new SettingBool(target.Validation, "Apply on validation set", delegate(bool b) { target.Validation = b;  });
      return settings;
    }
  }

  public class SelectFilterSettings : SettingsFormatted {
    SelectFilterGUI target;
    SettingsTable settings;

    public SelectFilterSettings(SelectFilterGUI target) {
      this.target = target;
    }
    #region SettingsFormatted Members

    public SettingsTable GetSettings() {
      // The table is rebuilt on every call, and the field keeps only the latest one.
      settings = new SettingsTable();
      // One listener is shared by every entry, so Update has to tell changes apart by their label.
      EventHandler listener = new EventHandler(Update);
      settings["Atom"] = new FusingPropertySetting(target.Name, "Type of component", "General", listener, false);
      settings["Select"] = new FusingPropertySetting(target.Select, "Minimal SQL select command.", "General", listener, true);
      settings["Sort"] = new FusingPropertySetting(target.Sort, "Leave blank for no sorting.", "General", listener, true);
      settings["Mode"] = new FusingPropertySetting(target.Mode, "Keep or Remove matching data.", "General", listener, true);
      settings["Training"] = new FusingPropertySetting(target.Training, "Apply on Training.", "General", listener, true);
      settings["Validation"] = new FusingPropertySetting(target.Validation, "Apply on Validation.", "General", listener, true);
      return settings;
    }

    public void Update(object sender, EventArgs args) {
      // The cast expects property-grid change arguments; any other EventArgs type throws
      // InvalidCastException.
      System.Windows.Forms.PropertyValueChangedEventArgs e = (System.Windows.Forms.PropertyValueChangedEventArgs)args;
      // Labels with no case here, such as Atom, leave the filter unchanged; each handled value is
      // cast to its property's type, so a Mode change arrives boxed as an OpMode and is unboxed
      // before assignment.
      switch (e.ChangedItem.Label) {
        case "Select":
          target.Select = (string)e.ChangedItem.Value;
          break;
        case "Sort":
          target.Sort = (string)e.ChangedItem.Value;
          break;
        case "Training":
          target.Training = (bool)e.ChangedItem.Value;
          break;
        case "Validation":
          target.Validation = (bool)e.ChangedItem.Value;
          break;
        case "Mode":
          target.Mode = (SelectFilter.OpMode)e.ChangedItem.Value;
          break;
      }
    }
    #endregion
  }
}
