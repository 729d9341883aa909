/*
 * Builds a property-grid style settings table for an OutlierFilterGUI and writes edits back into
 * that filter. GetSettings makes a new table on every call from the filter's current state. It
 * adds sigma or histogram entries only for the modes that use them, and one checkbox per incoming
 * column when a selection exists. Ordinary entries are wired to Update, which dispatches on the
 * changed item's label. Column checkboxes are wired to Flipp, which finds the column by name. A
 * Mode change made through Update only shows the other mode's entries once GetSettings is called
 * again.
 */
namespace Jaltavan.Plugins.Data {
    using System;
    using System.Windows.Forms;

    using Jaltavan.Core;
    using Jaltavan.Data;
    using Jaltavan.GLib.Gui;

    public class OutlierFilterSettings : SettingsFormatted {
	private OutlierFilterGUI target;
	/// <summary>
	/// Replaced on every GetSettings call; Update and Flipp never read it.
	/// </summary>
	private SettingsTable settings;


	public OutlierFilterSettings(OutlierFilterGUI target) {
	    this.target = target;
	}

	public SettingsTable GetSettings() {
	    settings = new		SettingsTable();
	    EventHandler	updateEvent = new		EventHandler(Update);
	    EventHandler	flipEvent = new		EventHandler(Flipp);
	    // Update has no "Atom" case, so an edit to this entry falls through to default and changes
	    // nothing on the filter.
	    settings["Atom"] = new FusingPropertySetting(target.Name, "Type of component", "General", updateEvent, false);
	    settings["Mode"] = new FusingPropertySetting(target.Mode, "Outlier removal mode. Sigma mode is statistical removal, i.e removing data that falls outside a gaussian normal distribution. Histogram mode removes the samples from a histogram bin that contains fewer samples than a specified limit. Full mode uses both statistical and histogram removal.", "General", updateEvent);
	    settings["Training"] = new FusingPropertySetting(target.Training, "Apply on Training.", "General", updateEvent);
	    settings["Validation"] = new FusingPropertySetting(target.Validation, "Apply on Validation.", "General", updateEvent);
	    if (target.Mode == OutlierFilterMode.Full || target.Mode == OutlierFilterMode.Sigma) {
		settings["xSigma"] = new FusingPropertySetting(target.Sigma, "Sigma multiplier for normal distributions. Beyond X Sigma the data is cut off. 2xSigma ^= 96%", "General", updateEvent);
	    }
	    if (target.Mode == OutlierFilterMode.Full || target.Mode == OutlierFilterMode.Histogram) {
		settings["Cutoff"] = new FusingPropertySetting(target.Cutoff, "Minimum cutoff level (samples). Bins with less than [cutoff] samples get discarded.", "General", updateEvent);
		settings["Bins"] = new FusingPropertySetting(target.Bins, "Number of bins in histogram. More bins means higher resolution but comes with the risk of spreading the data too thin.", "General", updateEvent);
	    }

	    ColumnSelection selected = target.Selected;
	    // Invert and Clear are one-shot flags that start false and are not stored on the filter;
	    // their final argument is the same selected != null test that decides below whether
	    // columns are listed.
	    settings["Invert"] = new FusingPropertySetting(false, "Invert the selection.", "Operator", updateEvent, selected != null);
	    settings["Clear"] = new FusingPropertySetting(false, "Clear the selection.", "Operator", updateEvent, selected != null);

	    FilterInfo incomming = target.IncommingInfo;
	    // With no selection, a single informational row stands in for the column list. Otherwise
	    // each incoming column is keyed by its name, and Flipp later matches that name against the
	    // changed label.
	    if (selected == null) {
		settings["Not Active"] = new FusingPropertySetting("Check the box.", "Selected Features is only meaningful, and can only be shown for Active Filters", "Selected");
	    } else {
		foreach (ColumnInfo info in incomming) {
		    settings[info.Name] = new FusingPropertySetting(selected[info], "Indicates if this feature is to be used.", "Selected", flipEvent);
		}
	    }
	    return settings;
	}
	/**
	* This function takes the new values from the GUI and puts them in target.
	*/
	public void Update(Object sender, EventArgs args) {
	    // Each case string matches an entry name used in GetSettings. Labels with no case, such as
	    // Atom or a column name, reach default and are ignored here.
	    PropertyValueChangedEventArgs arg = (PropertyValueChangedEventArgs) args;
	    switch (arg.ChangedItem.Label) {
	    case "Mode":
		target.Mode = (OutlierFilterMode)arg.ChangedItem.Value;
		break;
	    case "Training":
		target.Training = (bool)arg.ChangedItem.Value;
		break;
	    case "Validation":
		target.Validation = (bool)arg.ChangedItem.Value;
		break;
	    case "xSigma":
		target.Sigma = (double)arg.ChangedItem.Value;
		break;
	    case "Cutoff":
		target.Cutoff = (int)arg.ChangedItem.Value;
		break;
	    case "Bins":
		target.Bins = (int)arg.ChangedItem.Value;
		break;
	    case "Invert":
		// Only a change to true runs the operator; unticking the box does nothing. If the
		// selection has become null, an error box is shown instead.
		if ((bool)arg.ChangedItem.Value) {
		    if (target.Selected != null) {
			target.Selected.Invert(false);
		    } else {
			MessageBox.Show("If this Error persists, please contact Jaltavan. (support@vendor.example)", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
		    }
		}
		break;
	    case "Clear":
		if ((bool)arg.ChangedItem.Value) {
		    if (target.Selected != null) {
			target.Selected.Clear();
		    } else {
			MessageBox.Show("If this Error persists, please contact Jaltavan. (support@vendor.example)", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
		    }
		}
		break;
	    default:
		break;
	    }
	}

	/// <summary>
	/// Runs a linear search over the incoming columns for the first one whose name equals the
	/// changed label. With duplicate names only the first match is set, and if no name matches,
	/// nothing changes.
	/// </summary>
	private void Flipp(Object sender, EventArgs args) {
	    PropertyValueChangedEventArgs arg = (PropertyValueChangedEventArgs) args;
	    foreach (ColumnInfo info in target.IncommingInfo) {
		if (info.Name == arg.ChangedItem.Label) {
		    target.Selected[info] = (bool)arg.ChangedItem.Value;
		    break;
		}
	    }
	}
    }
}
