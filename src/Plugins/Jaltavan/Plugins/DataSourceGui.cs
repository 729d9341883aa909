/*
 * Adds a GUI, events and saved settings to DataSource. DataSourceGui subscribes to four events of
 * finalUnit and raises its own events with itself as sender. It also adds XML fields for
 * DeployAsFixed and the true adaptation mode, and gives summary queries over the per-column scale
 * and normalize actions in scalen. Sett builds the settings table from category sections. Most
 * edits reach the target at once through setting delegates. Unit removals wait in looserTracker
 * until the Apply button runs Sett.Apply, which removes the marked units and then calls
 * target.Apply.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Windows.Forms;
using Jaltavan.Maths;
using Jaltavan.Core;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using scf2 = Jaltavan.Plugins.Data.ScNrFilterII;
using Jaltavan.Data;
using Jaltavan.Learning;

namespace Jaltavan.Plugins
{
    /// <summary>
    /// * Creates DataSource unit containing DataUnits.
    /// * DataSource widget to configure everything.
    /// * Simple/Advanced setting.
    /// </summary>
    public class DataSourceGui : DataSource, GuiPlug, SettingProvider, Optimizable
    {
        /// <summary>
        /// A parameter such as a row is removed, ReEval and possible runtime filtering
        /// changes should take place.
        /// </summary>
        public event SingleEventHandler<DataSourceGui> FiltersChanged;

        /// <summary>
        /// Occur when the Filter Object is modified, such as <code>DataUnit.Resample()</code>.
        /// </summary>
        public event SingleEventHandler<DataSourceGui> FiltersModified;

        /// <summary>
        /// Occurs though the different setups for advanced unexpected stuff may happen
        /// concerning what columns does things.
        /// </summary>
        public event SingleEventHandler<DataSourceGui> UnitChanged;

        /// <summary>
        /// This is the sameas <code>UnitChanged</code>. The name is changed to
        /// reflect the method on the unit caught by the event.
        /// </summary>
        public event SingleEventHandler<DataSourceGui> NewDataPending;

        /// <summary>
        /// When true the unit will function more like a real 'trained' system and keep
        /// previously derived scale and normalize settings.
        /// </summary>
        private bool deployAsFixed = true;

        /// <summary>
        /// The a <code>WForm</code> GUI to control settings and things.
        /// </summary>
        private DataSourceControl control;

        /// <summary>
        /// Created on the first GetSettings call and then reused. This keeps Sett's state between
        /// rebuilt tables: pending removals, the feature window and the Simple/Advanced choice.
        /// </summary>
        private Sett settings;

        /// <summary>
        /// Sets up the control and adds a few listeners based on the internal Data Unit.
        /// </summary>
        public DataSourceGui()
        {
            // Setup control
            control = new DataSourceControl(this);

            // Override fixed setting
            deployAsFixed = ConfigManager.GetParam("Jaltavan.Plugins.DataSourceGui_DeployAsFixed", deployAsFixed);

            // Listeners
            ((DataUnit)finalUnit).NewDataPending += NewDataPendingListener;
            ((DataUnit)finalUnit).FiltersChanged += FiltersChangedListener;
            ((DataUnit)finalUnit).FiltersModified += FiltersModifiedListener;
            ((DataUnit)finalUnit).DataUnitChangedEvent += DataUnitChanged;
        }

        /// <summary>
        /// When true the scaling and normalization is enforced. In most cases you want to
        /// do so (Browse further in GetComonScale etc.) Otherwise strange things may happen
        /// with your trained system since it expects a certain range when it gets
        /// deployed.
        /// </summary>
        public bool DeployAsFixed
        {
            set { deployAsFixed = value; }
            get { return deployAsFixed; }
        }

        /// <summary>
        /// Stores FIXED when DeployAsFixed is set.
        /// </summary>
        protected override scf2.AdaptationMode ScNrAdaptation2Store
        {
            get
            {
                // While deployAsFixed is true this reports Fixed whatever ScNrAdaptation holds.
                // ToXml writes ScNrAdaptation separately as TrueMode so the real mode is not lost.
                return deployAsFixed ? scf2.AdaptationMode.Fixed : base.ScNrAdaptation2Store;
            }
        }

        // -- Here follows very very similar things ScNrAdaptation

        /// <summary>
        /// Combines all the scales for features that are scaled and returnes the apended Info. However,
        /// if there is a conflict the corresponding field will be marked as conflicting by setting the
        /// value to NaN.
        /// </summary>
        /// <returns></returns>
        public ScaleInfo GetComonScale()
        {
            // Stays null, and null is returned, when no incoming column has the Scale action,
            // including when IncommingInfo is empty.
            ScaleInfo general = null;
            foreach (ColumnInfo info in scalen.IncommingInfo)
            {
                if (scalen.GetAction(info) == scf2.Action.Scale)
                {
                    // The first scaled column's ScaleInfo becomes the accumulator that later
                    // columns are compared against.
                    if (general == null) general = scalen.GetScale(info);
                    else
                    {
                        ScaleInfo si = scalen.GetScale(info);
                        // Because NaN != x is always true, a field stays NaN once it is marked.
                        // Example: two columns with MinIn 0 and 0 and MaxIn 10 and 20 give MinIn 0
                        // and MaxIn NaN.
                        if (general.MaxIn != si.MaxIn) general.MaxIn = double.NaN;
                        if (general.MaxOut != si.MaxOut) general.MaxOut = double.NaN;
                        if (general.MinIn != si.MinIn) general.MinIn = double.NaN;
                        if (general.MinOut != si.MinOut) general.MinOut = double.NaN;
                    }
                }
            }
            return general;

        }

        /// <summary>
        /// Same as for Scale.
        /// </summary>
        /// <returns></returns>
        public NormalizeInfo GetComonNorm()
        {
            NormalizeInfo general = null;
            foreach (ColumnInfo info in scalen.IncommingInfo)
            {
                if (scalen.GetAction(info) == scf2.Action.Normalize)
                {
                    // Same merge as GetComonScale, with NormalizeInfo objects from the Normalize
                    // columns. The result is null if no column is normalized.
                    if (general == null) general = scalen.GetNormal(info);
                    else
                    {
                        NormalizeInfo ni = scalen.GetNormal(info);
                        if (general.Mean != ni.Mean) general.Mean = double.NaN;
                        if (general.Variance != ni.Variance) general.Variance = double.NaN;
                        // Example: columns with Mean 0 and 0, Variance 1 and 1, but N 100 and 250,
                        // give Mean 0, Variance 1 and N NaN.
                        if (general.N != ni.N) general.N = double.NaN;
                    }
                }
            }
            return general;

        }

        /// <summary>
        /// Returnes true if and only if all inputs is to be scaled. False indicates nothing
        /// scaled or combination with normalization.
        /// </summary>
        /// <returns></returns>
        public bool AreAllScaled()
        {
            // An empty column list counts as neither all scaled nor all normalized. For a
            // non-empty list, at most one of AreAllScaled and AreAllNormalized can be true.
            if (scalen.IncommingInfo.Count == 0) return false;
            foreach (ColumnInfo info in scalen.IncommingInfo)
                if (scalen.GetAction(info) != scf2.Action.Scale) return false;
            return true;
        }

        /// <summary>
        /// Analogous with AreAllScaled.
        /// </summary>
        /// <returns></returns>
        public bool AreAllNormalized()
        {
            if (scalen.IncommingInfo.Count == 0) return false;
            foreach (ColumnInfo info in scalen.IncommingInfo)
                if (scalen.GetAction(info) != scf2.Action.Normalize) return false;
            return true;
        }

        // -- End

        /// <summary>
        /// Base Add + Reload
        /// </summary>
        /// <param name="item"></param>
        public override void Add(DataUnit item)
        {
            // Reload(false) runs after every membership change so the source's signals match the
            // new unit set at once, without waiting for Apply.
            base.Add(item);
            base.Reload(false);
        }

        /// <summary>
        /// Base AddRange + Reload
        /// </summary>
        /// <param name="collection"></param>
        public override void AddRange(IEnumerable<DataUnit> collection)
        {
            base.AddRange(collection);
            base.Reload(false);
        }

        /// <summary>
        /// Base Remove + Reload
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override bool Remove(DataUnit item)
        {
            // Reload runs even when the unit was not in the collection and Remove returns false.
            bool res = base.Remove(item);
            base.Reload(false);
            return res;
        }

        /// <summary>
        /// Base Clear + Reload
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            base.Reload(false);
        }

        // -- EventHandling Stuff

        /// <summary>
        /// Fire
        /// </summary>
        protected void OnFiltersChanged()
        {
            // The null check skips the call when there are no subscribers. The empty catch
            // swallows any handler exception. A multicast call stops at the first handler that
            // throws, so later subscribers then get nothing.
            if (FiltersChanged != null)
            {
                try
                {
                    FiltersChanged(this);
                }
                catch { }
            }
        }

        /// <summary>
        /// Same guarded raise pattern as OnFiltersChanged, for FiltersModified.
        /// </summary>
        protected void OnFiltersModified()
        {
            if (FiltersModified != null)
            {
                try
                {
                    FiltersModified(this);
                }
                catch { }
            }
        }

        /// <summary>
        /// Same guarded raise pattern, for UnitChanged.
        /// </summary>
        protected void OnUnitChanged()
        {
            if (UnitChanged != null)
            {
                try
                {
                    UnitChanged(this);
                }
                catch { }
            }
        }

        /// <summary>
        /// Same guarded raise pattern, for NewDataPending.
        /// </summary>
        protected void OnNewDataPending()
        {
            if (NewDataPending != null)
            {
                try
                {
                    NewDataPending(this);
                }
                catch { }
            }
        }

        /// <summary>
        /// These four listeners connect finalUnit's events to this class's events. They drop the
        /// unit or event arguments and report this DataSourceGui as the sender.
        /// </summary>
        private void NewDataPendingListener(DataUnit unit)
        {
            OnNewDataPending();
        }

        private void FiltersModifiedListener(DataUnit unit)
        {
            OnFiltersModified();
        }

        /// <summary>
        /// The unit's FiltersChanged event passes no arguments, so this listener takes none.
        /// </summary>
        private void FiltersChangedListener()
        {
            OnFiltersChanged();
        }

        /// <summary>
        /// The DataUnitChangedEventArgs are ignored; subscribers only learn that something changed.
        /// </summary>
        private void DataUnitChanged(DataUnit sender, DataUnitChangedEventArgs e)
        {
            OnUnitChanged();
        }

        // --- NamedItem

        /// <summary>
        /// Widget associated.
        /// </summary>
        public IControl Control { get { return control; } }

        /// <summary>
        /// Guess where we belong.
        /// </summary>
        public string[] Category { get { return new string[] { "Basic", "Signal Flow" }; } }

        /// <summary>
        /// equals DataSource.
        /// </summary>
        /// <returns></returns>
        public override Type GetBaseType()
        {
            // Reports DataSource instead of DataSourceGui as the type this plug stands for.
            return typeof(DataSource);
        }

        // --- SettingProvider

        /// <summary>
        /// Extends DataSource::ToXml.
        /// </summary>
        /// <returns></returns>
        public override XmlDocument ToXml()
        {
            // The base record is enclosed first. DeployAsFixed and TrueMode follow, and FromXml
            // reads them back under the root node. TrueMode holds ScNrAdaptation itself, not the
            // Fixed value reported by ScNrAdaptation2Store.
            XMLProducer xp = new XMLProducer(guid, typeof(DataSourceGui), false);
            xp.EncloseBaseXML(base.ToXml());
            xp.WriteElementString("DeployAsFixed",deployAsFixed.ToString());
            xp.WriteElementString("TrueMode", ScNrAdaptation.ToString());
            return xp.Close();
        }

        /// <summary>
        /// Extends DataSource::FromXml.
        /// </summary>
        /// <param name="xml"></param>
        public override void FromXml(XmlDocument xml)
        {
            // A base load failure is only logged, and loading goes on with this class's own
            // fields.
            try { base.FromXml(XMLProducer.ExtractBaseXML(xml)); }
            catch { Console.WriteLine("Can't load base class XML. Sorry."); }
            try
            {
                // A missing element makes SelectSingleNode return null, and the resulting
                // exception is swallowed. If DeployAsFixed is missing, TrueMode is not read
                // either, and both values stay as they were.
                XmlNode node = XMLProducer.RootNode(xml);
                try
                {
                    DeployAsFixed = Boolean.Parse(
                        node.SelectSingleNode("DeployAsFixed").InnerText);
                    // TrueMode is restored only when DeployAsFixed is true. Otherwise the mode
                    // loaded by the base record is left in place.
                    if (DeployAsFixed) // Otherwise we wee the true ScNrAdaptation state
                    ScNrAdaptation = XMLProducer.ParseEnum<scf2.AdaptationMode>(
                        node.SelectSingleNode("TrueMode").InnerText);
                }
                catch { }
            }
            catch { }
            // Apply runs even if part or all of the XML failed to parse, so the current state is
            // applied in every case.
            Apply();
        }

        /// <summary>
        /// Descriptions and stuff.
        /// </summary>
        public string Description { get { return "The Data Source reads Data Units and\noutputs them as signals to the system."; } }

        /// <summary>
        /// Simple what you except. Stuff is located further into another class somewhere.
        /// </summary>
        /// <returns></returns>
        public SettingTable GetSettings()
        {
            // The single Sett is created here on the first request, and every later call reuses
            // it.
            if (settings == null)
                return (settings = new Sett(this)).GetSettings();
            return settings.GetSettings();
        }

        /// <summary>
        /// OptTable simplified.
        /// </summary>
        public OptimizationTable OptTable
        {
            // Each read returns a new DSOptim over this source. Assignments are ignored.
            get { return new DSOptim(this); }
            set { }
        }
    }

    /// <summary>
    /// Inline settings.
    /// </summary>
    internal class Sett : SettingProvider
    {
        /// <summary>
        /// The source that all setting delegates and Apply act on.
        /// </summary>
        private DataSourceGui target;

        /// <summary>
        /// The pending choice per DataUnit. Remove takes effect only when Apply runs.
        /// </summary>
        private enum Looser : byte { Keep, Remove };
        private enum What : byte { Nothing, Scale, Normalize };
        /// <summary>
        /// LeaveAsIs stands for a mix of actions that no single choice describes. snAll ignores it.
        /// </summary>
        private enum WhatII : byte { Preserve, Scale, Normalize, LeaveAsIs }

        /// <summary>
        /// Simple.
        /// </summary>
        /// <param name="target"></param>
        public Sett(DataSourceGui target) { this.target = target; actions.Insert(0, "Remove"); }

        /// <summary>
        /// Units are gathered into removeMe first and removed afterwards, because removing from
        /// target while enumerating it would break the enumeration. Each target.Remove also reloads
        /// the source.
        /// </summary>
        private void Apply()
        {
            List<DataUnit> removeMe = new List<DataUnit>();
            foreach (DataUnit unit in target)
                if (looserTracker.ContainsKey(unit.GUID) &&
                    looserTracker[unit.GUID] == Looser.Remove)
                    removeMe.Add(unit);
            foreach (DataUnit unit in removeMe) target.Remove(unit);
            removeMe.Clear();

            // Unit removals are done before target.Apply, so Apply works on the reduced unit set.
            target.Apply();
        }

        /// <summary>
        /// One shared placeholder item. It is shown and preselected in the Add Data list so that
        /// picking a real unit counts as a change.
        /// </summary>
        private static Pick pickMe = new Pick();
        private class Pick : NamedItem
        {
            #region NamedItem Members

            public string Name { get { return "Pick a DataUnit"; } }

            #endregion
        }

        /// <summary>
        /// Should contains DataUnits.
        /// </summary>
        public SettingTable UnitSettings
        {
            get
            {
                // The choices are the placeholder followed by every DataUnit in GSysLib.Context,
                // including units already in this source.
                List<NamedItem> oi = new List<NamedItem>();
                oi.Add(pickMe);
                foreach (DataUnit unit in GSysLib.Context.DataUnits)
                    oi.Add(unit);

                SettingTable t = new SettingTable();
                t["Data", "Add Data"] = new SettingNamedItem(pickMe, oi,
                    "Add an existing dataunit to the source.",
                    (NamedItem n) =>
                    {
                        // Adding happens at once through DataSourceGui.Add, which reloads. It does
                        // not wait for Apply.
                        target.Add((DataUnit)n);
                    }
                    );

                // One Keep/Remove setting per current unit. The index k is passed as the third key
                // of the entry.
                for(int k=0;k<target.Count;k++)
                {
                    // Units with no tracker entry default to Keep.
                    Looser q = (looserTracker.ContainsKey(target[k].GUID)) ?
                        looserTracker[target[k].GUID] : Looser.Keep;
                    string desc = "If this setting is switched to false the DataUnit " +
                    "will be removed when 'Apply' is clicked.";
                    SomeEventHandler<string, Setting<Looser>> method = null;
                    if (method == null)
                    {
                        method = delegate(string str, Setting<Looser> loSet)
                        {
                            // The GUID from Tag keys the choice, so it survives rebuilds of the
                            // table until Apply reads it.
                            looserTracker[(string)loSet.Tag] = loSet.Value;
                        };
                    }
                    SettingEnum<Looser> clist = new SettingEnum<Looser>(q, desc, method);
                    // The handler uses this Tag to know which unit the setting belongs to.
                    clist.Tag = target[k].GUID;
                    t["Data", target[k].Name, k] = clist;
                }

                return t;
            }
        }

        /// <summary>
        /// Looser tracker. Helper.
        /// </summary>
        private Dictionary<string, Looser> looserTracker = new Dictionary<string, Looser>();

        /// <summary>
        /// Info category,
        /// </summary>
        protected SettingTable InfoCat
        {
            get
            {
                SettingTable t = new SettingTable();
                // Only the first element of Outputs is shown as the feature count.
                t["Info", "Outputs"] = new SettingInt(target.Outputs[0],
                    "Number of features in the the output signal");
                // Epoch lengths for the training and validation sets, taken from the source as
                // aggregated sizes.
                t["Info", "Training Size"] = new SettingInt(
                    target.GetEpochLength(SetType.Train),
                    "Aggregated size**");
                t["Info", "Validation Size"] = new SettingInt(
                    target.GetEpochLength(SetType.Validate),
                    "Aggregated size**");
                return t;
            }
        }

        /// <summary>
        /// Operators.
        /// </summary>
        protected SettingTable Ops
        {
            get
            {
                SettingTable t = new SettingTable();
                // Runs Sett.Apply: pending unit removals first, then target.Apply.
                t["Operators", "Apply"] = new SettingButton("", "Apply pending changes.", delegate { Apply(); });
                t["Operators", "Select all"] = new SettingButton("", "Clear the feature selection. "+
                    "This will remove all output features.",
                    delegate
                    {
                        target.RemovedFeatures.Clear();
                        target.RemovedFeatures.Invert(false);
                    });
                t["Operators", "Invert"] = new SettingButton("", "Invert the feature selection.",
                    delegate
                    {
                        target.RemovedFeatures.Invert(false);
                    });
                return t;
            }
        }

        private enum Complexity : byte { Simple, Advanced };
        private Complexity cplx;
        /// <summary>
        /// wStart and wSize define the window of features listed. By default the first 50 are
        /// shown.
        /// </summary>
        private int wStart = 0;
        private int wSize = 50;
        private List<string> actions = new List<string>(
            Enum.GetNames(typeof(scf2.Action)));

        /// <summary>
        /// And then... it's organized. You know, by category and subcategory.
        /// </summary>
        /// <returns></returns>
        public SettingTable GetSettings()
        {
            // When IncommingFeatures is null, only the Info, unit and Operators sections are
            // built, and every Features and Scale/Normalize entry is left out.
            FilterInfo iF =
                target.IncommingFeatures;
            ColumnSelection oF = target.RemovedFeatures;

            SettingTable t = new SettingTable();
            t += InfoCat;
            // The kept set (the inverse of RemovedFeatures) intersected with the incoming features
            // gives the count after Apply.
            if (iF != null)
                t["Info", "New Output"] = new SettingInt(
                    oF.GetInverse(false).IntersectionCount(
                    iF), "Resulting feature count after 'Apply'.");
            t += UnitSettings;
            t += Ops;
            if (iF != null)
            {
                // Show From is offered only when there are more features than the window holds.
                // Otherwise the list starts at 0.
                if (iF.Count > wSize)
                    t["Features", "Show From", -2] =
                        new SettingInt(wStart,
                        "Specify what features to show in the list. There are a total of "+
                        iF.Count + "features.",
                        (int a) => { wStart = a; });
                t["Features", 4, "Show Count", -1] =
                    new SettingInt(wSize,
                    "Specify what features to show in the list. There are a total of " +
                    iF.Count + "features.",
                    (int a) => { wSize = a; });

                // Example: 120 features, wSize 50 and wStart 100 give k from 100 to 119. With 30
                // features, start is 0 and k runs from 0 to 29. A wStart past the end gives an
                // empty list.
                int start = (iF.Count > wSize) ? wStart : 0;
                for (int k = start; k < Math.Min(iF.Count, start +wSize); k++)
                {
                    ColumnInfo info = iF[k];
                    Setting sItem;
                    // Advanced mode edits each feature's action. Simple mode only toggles whether
                    // the feature is kept.
                    if (cplx == Complexity.Advanced)
                        sItem = new SettingEnum<DataSource.Action>(target.GetAction(info),
                            "",
                            delegate(string strVal, Setting<DataSource.Action> sting)
                            {
                                target.SetAction((ColumnInfo)sting.Tag, sting.Value);
                            }
                        );
                    else
                        sItem = new SettingBool(target.Kept(info),
                            "Indicates if this feature is to be used.",
                            delegate(string str, Setting<bool> b)
                            {
                                // The checkbox means kept, so RemovedFeatures stores its negation.
                                target.RemovedFeatures[(ColumnInfo)b.Tag] = !b.Value;
                            });
                    // Both delegates read the column from Tag, so it must be set before the table
                    // is used.
                    sItem.Tag = info;
                    t["Features",info.Name,k]=sItem;
                }
                
                // Changing the mode only stores cplx. The next GetSettings call builds the other
                // form of the feature list.
                t["Features","Show Mode",100000] =
                    new SettingEnum<Complexity>(cplx, "Simple lets you add and remove columns, "+
                        "while Advanced lets you specify what to do with each feature in more detail.", delegate(Complexity a)
                        {
                            cplx = a;
                        });

                // Edits the real ScNrAdaptation. With Deploy Fixed on, ScNrAdaptation2Store still
                // reports Fixed.
                t["Scale/Normalize", "Mode",0] =
                    new SettingEnum<scf2.AdaptationMode>(target.ScNrAdaptation,
                    "How to adjust if new data lies outside current range.",
                    delegate(scf2.AdaptationMode m)
                    { target.ScNrAdaptation = m; });
                t["Scale/Normalize", "Deploy Fixed", 1] =
                    new SettingBool(target.DeployAsFixed,
                    "Deploy as Fixed. This should moust likely be True since most trained "+
                    "system would respond odd to changes in input ranges.",
                    delegate(bool b) { target.DeployAsFixed = b; });

                // -- Scale Normalize Setting
                
                bool anyScaled = false, allScaled = true;
                bool anyNormalized = false, allNormalized = true;
                // Actions are tallied over kept features only. Example: Scale, Scale, Normalize
                // gives allScaled false, allNormalized false and anyScaled true, so the result is
                // LeaveAsIs. With no kept features, allScaled stays true and Scale is shown.
                foreach (ColumnInfo info in target.KeeptFeatures)
                {
                    switch (target.GetAction(info))
                    {
                        case DataSource.Action.Preserve:
                            allScaled = allNormalized = false;
                            break;
                        case DataSource.Action.Scale:
                            allNormalized = false;
                            anyScaled = true;
                            break;
                        case DataSource.Action.Normalize:
                            allScaled = false;
                            anyNormalized = true;
                            break;
                    }
                }
                // The order matters. All Scale wins first, then all Normalize, then any mix with
                // Scale or Normalize shows LeaveAsIs, and only all Preserve gives Preserve.
                WhatII what =
                    allScaled ? WhatII.Scale :
                    allNormalized ? WhatII.Normalize :
                    (anyScaled || anyNormalized) ? WhatII.LeaveAsIs :
                    WhatII.Preserve;

                // snAll applies the chosen value to every kept feature.
                t["Scale/Normalize","Scale/Normalize"] =
                    new SettingEnum<WhatII>(what,
                    "Scale or normalise the output. All features are set.",
                    snAll);

                // Force limits appear only in Advanced mode, and only for the kind of action at
                // least one kept feature uses.
                if (anyScaled && cplx == Complexity.Advanced)
                {
                    t["Scale/Normalize", "Force Min"] =
                        new SettingDouble(target.DefaultMin,
                        "Force lower output scale limit and set as default value.",
                        delegate(double d) { target.ForceMin(d); });
                    t["Scale/Normalize", "Force Max"] =
                        new SettingDouble(target.DefaultMax,
                        "Force upper output scale limit and set as default value.",
                        delegate(double d) { target.ForceMax(d); });
                }
                if (anyNormalized && cplx == Complexity.Advanced)
                {
                    t["Scale/Normalize", "Force Spread"] =
                        new SettingDouble(target.DefaultX,
                        "Force spread distribution spread, N(0,1/x), and set as default value.",
                        delegate(double d) { target.ForceX(d); });
                }
            }
            return t;
        }

        /// <summary>
        /// Sets the chosen action on all kept features.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="st"></param>
        private void snAll(string str, Setting<WhatII> st)
        {
            // An unchanged value does nothing. LeaveAsIs only reports a mixed state and assigns no
            // action.
            if (st.OldValue == st.Value) return;
            if (st.Value == WhatII.LeaveAsIs) return;
            // ReEval runs before the loops, so KeeptFeatures reflects the current state when the
            // actions are set.
            target.ReEval(); // So all are updated...
            switch (st.Value)
            {
                case WhatII.Preserve:
                    foreach (ColumnInfo info in target.KeeptFeatures)
                        target.SetAction(info, DataSource.Action.Preserve);
                    break;
                case WhatII.Scale:
                    foreach (ColumnInfo info in target.KeeptFeatures)
                        target.SetAction(info, DataSource.Action.Scale);
                    break;
                case WhatII.Normalize:
                    foreach (ColumnInfo info in target.KeeptFeatures)
                        target.SetAction(info, DataSource.Action.Normalize);
                    break;
                case WhatII.LeaveAsIs:
                    return;
            }
        }
    }
}
