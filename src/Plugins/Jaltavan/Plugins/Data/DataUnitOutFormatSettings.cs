/*
 * Builds the settings table for a DataUnitOutFormat and writes every edited value back to that
 * host through the setting's delegate. The target choice lists a "<New>" placeholder plus each
 * depot unit whose input format is a SignalArrayFormat.
 */
using System;
using System.Collections.Generic;

using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins.Data {
  public class DataUnitOutFormatSettings : SettingProvider {
    private DataUnitOutFormat target;
    private class Dummy : NamedItem {
      string name;
      public Dummy(string name) { this.Name = name; }
      #region NamedItem Members

      public string Name {
        get { return name; }
        set { name = value; }
      }

      #endregion
    }

    public DataUnitOutFormatSettings(DataUnitOutFormat host) {
      target = host;
    }

    public SettingTable GetSettings() {
      SettingTable set = new SettingTable();
      // "<New>" is preselected and is replaced only if the host's current target appears among the
      // listed units. Choosing it sets Traget to null.
      NamedItem sel = new Dummy("<New>");
      List<NamedItem> conv = new List<NamedItem>();
      conv.Add(sel);
      foreach (DataUnit item in GSysLib.Context.DataUnits) {
        if (item.InputFormat is SignalArrayFormat) {
          if (item == target.Traget) {
            sel = item;
          }
          conv.Add(item);
        }
      }
      set["DataUnit", "Trget"] = new SettingNamedItem(sel, conv, "Target DataUnit. <New> will create a new dataunit.",
        delegate(NamedItem s) { target.Traget = (s is Dummy) ? null : (DataUnit)s; });
      // The name field appears only when "<New>" is selected, which also covers a set target that
      // is absent from the list.
      if (target.Traget == null || sel is Dummy) {
        set["DataUnit", "Trget Name"] = new SettingString(target.TargetName, "Target DataUnit. <New> will create a new dataunit.",
          delegate(String s) { target.TargetName = s; });
      }
      set["DataUnit", "Mode"] = new SettingEnum<SignalArrayFormat.Mode>(target.Mode, "",
        delegate(SignalArrayFormat.Mode s) { target.Mode = s; });
      set["DataUnit", "Reload Trget"] = new SettingBool(target.ForceReCalc, "Force a reload of the target dataunit with the new data.",
        delegate(bool s) { target.ForceReCalc = s; });
      return set;
    }
  }
}
