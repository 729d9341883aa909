/*
 * Presents the outlier filter to the host GUI: it supplies the icons, category and description,
 * and reports OutlierFilter as the base type. Settings requests go to an OutlierSettings instance
 * that is created on the first request and reused after that.
 */
namespace Jaltavan.Plugins.Data {
    using System;
    using System.Drawing;

    using Jaltavan.Core;
    using Jaltavan.Data;
    using Jaltavan.GLib.Gui;
    using Jaltavan.Plugins.Data.GOutlier;
    using Jaltavan.Settings;

    public class OutlierFilterGUI : OutlierFilter, GUnitFilter, SettingProvider {

	private OutlierSettings set;

	public OutlierFilterGUI() {
	}

	public Image GetSmallIcon() {
	    return Resources.outlier16;
	}

	public Image GetMediumIcon() {
	    return Resources.outlier32;
	}

	public Image GetLargeIcon() {
	    return Resources.outlier64;
	}

	public override Type GetBaseType() {
	    return typeof(OutlierFilter);
	}

	public string Category {
	    get {
		return "Basic";
	    }
	}

	public string Description {
	    get {
		return "Removes outliers from data by statistical and/or frequency analysis.";
	    }
	}

	public SettingTable GetSettings() {
	    // One OutlierSettings is kept per filter, so its feature-window position and size carry
	    // over between calls, although each call still builds a new table.
	    if (set == null) {
		return (set = new OutlierSettings(this)).GetSettings();
	    } else {
		return set.GetSettings();
	    }
	}
    }
}
