/*
 * Builds the settings table for an OutlierFilterGUI, and every entry carries a delegate that
 * writes its new value straight into the filter. Mode-specific entries are chosen from the
 * filter's mode at build time. When a column selection exists, checkboxes are shown for a window
 * of at most wSize columns starting at wStart. Both window fields live in this instance, so
 * changes to them take effect on the next GetSettings call.
 */
namespace Jaltavan.Plugins.Data {
    using System;
    using Jaltavan.Core;
    using Jaltavan.Settings;
    using Jaltavan.Settings.Common;
    using Jaltavan.Data;

    public class OutlierSettings : SettingProvider {

	private OutlierFilterGUI target;
	private SettingTable settings;
	/// <summary>
	/// Index of the first listed column; it starts at 0 and is only used when there are more
	/// incoming columns than wSize.
	/// </summary>
	private int wStart;
	/// <summary>
	/// Window size, read per instance from ConfigManager's Filter_ShowFeatureLimit parameter, with
	/// 50 passed to the call.
	/// </summary>
	private int wSize = ConfigManager.GetParam("Filter_ShowFeatureLimit", 50);

	public OutlierSettings(OutlierFilterGUI target) {
	    this.target = target;
	}

	public SettingTable GetSettings() {
	    settings = new SettingTable();
	    settings["Mode", "Mode"] = new SettingEnum<OutlierFilterMode>(target.Mode, "Outlier removal mode. Sigma mode is statistical removal, i.e removing data that falls outside a gaussian normal distribution. Histogram mode removes the samples from a histogram bin that contains fewer samples than a specified limit. Full mode uses both statistical and histogram removal.",
	        delegate(OutlierFilterMode m) {
		    target.Mode = m;
		}
	    );
	    settings["Operation", "Training"] = new SettingBool(target.Training, "Apply to training",
	        delegate(bool t) {
		    target.Training = t;
		}
	    );
	    settings["Operation", "Validation"] = new SettingBool(target.Validation, "Apply to validation",
	        delegate(bool t) {
		    target.Validation = t;
		}
	    );

	    if (target.Mode == OutlierFilterMode.Full || target.Mode == OutlierFilterMode.Sigma) {
		settings["Settings", "xSigma"] = new SettingDouble(target.Sigma, "Sigma multiplier for normal distributions. Beyond X Sigma the data is cut off. 2xSigma ^= 96%",
		    delegate(double s) {
			target.Sigma = s;
		    }
		);
	    }

	    if (target.Mode == OutlierFilterMode.Full || target.Mode == OutlierFilterMode.Histogram) {
		settings["Settings", "Cutoff"] = new SettingInt(target.Cutoff, "Minimum cutoff level (samples). Bins with less than [cutoff] samples get discarded",
		    delegate(int c) {
			target.Cutoff = c;
		    }
		);

		settings["Settings", "Bins"] = new SettingInt(target.Bins, "Number of bins in histogram. More bins means higher resolution but comes with the risk of spreading the data too thin",
		    delegate(int b) {
			target.Bins = b;
		    }
		);
	    }

	    FilterInfo incomming = target.IncommingInfo;
	    FilterInfo outgoing = target.OutgoingInfo;
	    ColumnSelection selected = target.Selected;

	    if (selected != null) {
		if (incomming.Count > wSize) {
		    // Show From is offered only when the columns do not all fit in the window.
		    settings["Selected", "Show From", -2] = new SettingInt(wStart, "Specify what features to show in the list. There are a total of " + incomming.Count + " features.",
		        delegate(int a) {
			    wStart = a;
			}
		    );
		}
		settings["Selected", 4, "Show Count", -1] = new SettingInt(wSize, "Specify what features to show in the list. There are a total of " + incomming.Count + " features.",
		    delegate(int a) {
			wSize = a;
		    }
		);
		// Invert and Clear act on the whole selection, so the description warns about this
		// whenever some columns are hidden.
		string addInfo = (incomming.Count > wSize) ? " This affects all features not just the ones displayed." : "";
		settings["Operator", 3, "Invert"] = new SettingButton("Invert", "Invert the selection." + addInfo,
		    delegate {
			target.Selected.Invert(false);
		    }
		);
		settings["Operator", "Clear"] = new SettingButton("Clear", "Clear the selection." + addInfo,
		    delegate {
			target.Selected.Clear();
		    }
		);
		// Example: with 120 columns, wSize 50 and wStart 100, start is 100 and end is min(120,
		// 150) = 120, so columns 100 to 119 are listed. With 30 columns, start is 0 and end is 30,
		// and wStart is ignored. A wStart of 200 with 120 columns makes the loop list nothing.
		int start = (incomming.Count > wSize) ? wStart : 0;
		int end = Math.Min(incomming.Count, start + wSize);
		for (int i = start;  i < end; i++) {
		    Setting added = new SettingBool(selected[incomming[i]], "Selects if this feature is to be operated upon",
		        delegate(string name, Setting< bool > setting) {
			    target.Selected[((ColumnInfo)(setting.Tag))] = setting.Value;
			}
		    );
		    // The column is stored in Tag so that the delegate reads its column from the setting
		    // it receives, not from the loop variable.
		    added.Tag = incomming[i];
		    settings["Selected", incomming[i].Name, i] = added;
		}
	    } else {
		// Without a selection, a read-only-style text row replaces the window, operator and column
		// entries.
		settings["Selected", "Active"] = new SettingString("Inactive", "This filter is inactive. Check the box next to the filter in the filter stack to activate.");
	    }

	    return settings;
	}
    }
}
