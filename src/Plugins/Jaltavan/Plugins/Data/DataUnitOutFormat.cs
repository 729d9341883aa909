/*
 * Pushes signal arrays into a DataUnit whose input format is a SignalArrayFormat. When no target
 * is set, or the target has another input format, it builds a new unit named after TargetName,
 * fills it, recalculates it and adds it to the context's depot. It follows the depot through
 * DepotChanged so that a removed target is dropped, and on a context switch it moves that
 * subscription to the new depot and finds the target again by GUID. Settings come from a
 * DataUnitOutFormatSettings bound to this instance and built on first request. ToXml and FromXml
 * persist ForceRecalc, TargetName, Mode and the target's GUID.
 */
using System;
using System.Xml;
using System.Collections.Generic;

using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Data;
using Jaltavan.Settings;
using Jaltavan.Plugins.Data;

namespace Jaltavan.Plugins.Data {
  /// <summary>
  /// An outputformat object that transfers its data to a DataUnit. If a DataUnit isn't supplied, it will generate one.
  /// </summary>
  public class DataUnitOutFormat : Atom, IPlugin, GOutputFormat, FeatureCountCraver, SettingProvider {
    #region Fields
    private string targetName = "Output";
    private DataUnit target;
    private SignalArrayFormat.Mode mode = SignalArrayFormat.Mode.Continous;
    private bool forceReCalc;
    private readonly static Version version = new Version(1, 5);
    private string[][] colNames;
    private DataUnitOutFormatSettings set;
    #endregion
    #region Properties
    public string TargetName {
      get { return targetName; }
      set { targetName = value; }
    }
    public DataUnit Traget { get { return target; } set { target = value; } }
    public bool ForceReCalc { get { return forceReCalc; } set { forceReCalc = value; } }
    public SignalArrayFormat.Mode Mode { get { return mode; } set { mode = value; } }

    public Version RequiredVersion { get { return version; } }
    #endregion

    /// <summary>
    /// The depot is hooked here only when a global context already exists.
    /// </summary>
    public DataUnitOutFormat() {
      if (GSysLib.Context != null) {
        GSysLib.Context.DataUnits.DepotChanged += new SomeEventHandler<DataUnitDepot, DataUnitDepot.Way>(DataUnitDepotChanged);
      }
    }

    public string Name { get { return "DataUnit Output Format."; } }

    /// <summary>
    /// Clears the target only when the change carries the Remove flag and the depot no longer holds
    /// the target's GUID, so removing other units leaves the target in place.
    /// </summary>
    void DataUnitDepotChanged(DataUnitDepot sender, DataUnitDepot.Way e) {
      if (target != null && ((e & DataUnitDepot.Way.Remove) > 0) && (!sender.ContainsGuid(target.GUID))) {
        target = null;
      }
    }


    #region Methods
    /// <summary>
    /// Detaching from the old depot before the switch stops that depot's later changes from
    /// clearing this object's target.
    /// </summary>
    protected override void OnContextAboutToChange() {
      base.OnContextAboutToChange();
      if (Context != null) {
        Context.DataUnits.DepotChanged -= new SomeEventHandler<DataUnitDepot, DataUnitDepot.Way>(DataUnitDepotChanged);
      }
    }

    /// <summary>
    /// The target is looked up again by GUID so that it refers to the new context's depot entry
    /// rather than the old context's object.
    /// </summary>
    protected override void OnContextChanged() {
      base.OnContextChanged();
      Context.DataUnits.DepotChanged += new SomeEventHandler<DataUnitDepot, DataUnitDepot.Way>(DataUnitDepotChanged);
      if (target != null)
        target = Context.DataUnits[target.GUID];
    }

    public bool Write(params Matrix[] data) {
      throw new Exception("The method or operation is not implemented.");
    }

    /// <summary>
    /// With no target, Write creates a unit, sets mode and buffer, calls ReCalc(true) and adds the
    /// unit to the depot. An existing SignalArrayFormat target only gets the new mode and buffer,
    /// and it is recalculated only when forceReCalc is set. The method always returns true.
    /// </summary>
    public bool Write(params Signal[] data) {
      bool createdNewUnit = target == null || (!(target.InputFormat is SignalArrayFormat));
      if (createdNewUnit) {
        target = new GDataUnit(new SignalArrayFormat());
        target.Name = targetName;
      }
      SignalArrayFormat inp = (SignalArrayFormat)target.InputFormat;
      inp.SetDataMode = mode;
      inp.Buffer = data;
      if ((createdNewUnit) || (forceReCalc)) {
        target.ReCalc(true);
      }
      // Only a newly created unit is added, after its first recalculation, so repeated writes to
      // the same target never add it again.
      if (createdNewUnit) {
        GSysLib.Context.DataUnits.Add(target);
      }
      return true;
    }

    public string LastError { get { return null; } }

    public bool Active {
      get {
        throw new Exception("The method or operation is not implemented.");
      }
      set {
        throw new Exception("The method or operation is not implemented.");
      }
    }

    public string Description {
      get { return "Transfers data to a DataUnit."; }
    }

    public IEnumerable<DataUnit> Dependencies {
      get { return null; }
    }
    public int[] FeatureCount {
      set { }
    }
    #endregion
    #region SettingProvider Members

    public SettingTable GetSettings() {
      if (set == null) {
        set = new DataUnitOutFormatSettings(this);
      }
      return set.GetSettings();
    }
    #endregion

    #region XML
    public override XmlDocument ToXml() {
      XMLProducer xml = new XMLProducer(guid, typeof(DataUnitOutFormat), false);
      xml.EncloseBaseXML(base.ToXml());
      xml.WriteElementString("ForceRecalc", forceReCalc.ToString());
      xml.WriteElementStringCD("TargetName", targetName);
      xml.WriteElementString("Mode", mode.ToString());
      if (target != null) {
        xml.WriteElementString("Target", target.GUID);
      }

      return xml.Close();
    }

    /// <summary>
    /// Every field is reset to its default before parsing, so an element that cannot be read keeps
    /// the default that its error message names. A missing Mode element is skipped without an
    /// error.
    /// </summary>
    public override void FromXml(XmlDocument xml) {
      try {
        base.FromXml(XMLProducer.ExtractBaseXML(xml));
      } catch { }
      forceReCalc = false;
      targetName = "Output";
      mode = SignalArrayFormat.Mode.Continous;
      target = null;

      // If the root cannot be extracted, root stays null; each later lookup then throws, is caught
      // and reported, and the default stays in place.
      XmlNode root = null;
      try {
        root = XMLProducer.RootNode(xml);
      } catch { OnErrorDetected("XML Error", "Could not extract xml root", ErrorAlert.Grave, ErrorReportStyle.Solo); }
      try {
        forceReCalc = Boolean.Parse(root["ForceRecalc"].InnerText);
      } catch { OnErrorDetected("XML Error", "Could not extract 'ForceRecalc', using '" + forceReCalc + "'", ErrorAlert.Grave, ErrorReportStyle.Solo); }
      try {
        targetName = root["TargetName"].InnerText;
      } catch { OnErrorDetected("XML Error", "Could not extract 'TargetName', using '" + targetName + "'", ErrorAlert.Warning, ErrorReportStyle.Solo); }
      try {
        if (root["Mode"] != null) {
          mode = XMLProducer.ParseEnum<SignalArrayFormat.Mode>(root["Mode"].InnerText);
        }
      } catch { OnErrorDetected("XML Error", "Could not extract 'Mode', using '" + mode + "'", ErrorAlert.Grave, ErrorReportStyle.Solo); }

      XmlNode tar = root != null ? root["Target"] : null;
      if (tar != null) {
        try {
          // If the lookup fails, target stays null and the next Write creates a new unit.
          target = GSysLib.Context.DataUnits[root["Target"].InnerText];
        } catch { OnErrorDetected("Missing Unit", "Could not find unit in depot, using <new>", ErrorAlert.Minor, ErrorReportStyle.Solo); }
      }
    }
    #endregion
  }
}
