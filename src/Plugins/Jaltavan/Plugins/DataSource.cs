using System;
using System.Collections.Generic;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Plugins.Data;
using Jaltavan.Maths;
using Jaltavan.Util;

namespace Jaltavan.Plugins
{
    /// <summary>Mapping data to the Synapse environment should be done
    /// by adding appropriate data units to this data source which
    /// transform real data to maps of bytes or floats.</summary>
    public class DataSource : Atom, DataUnitCollection, OutputStage, Ditherer,
        Source, InputOverride, ColumnRemover, FeatureManager, IPlugin
    {
        #region DataMembers
        protected DU finalUnit;
        protected UnitAgregateFormat aggForm;
        // If you want to change the number of outputs (and the interpretation
        // of the values) in derived classes then you'll probably want to
        // change these types.
        protected ExtractFilter extra;
        protected ScNrFilterII scalen;

        /// <summary>A subset of the available data units. If this array is
        /// not set to null then only the units governed by these indexes
        /// will be available.</summary>
        private int[] playList;
        private int[] playListV;
        private int[] pos;
        private int[] posV;
        private Signal[] outSig;
        private int[] outputs = new int[1];
        private bool fake;
        private bool aggregate;
        private int ditherFeature = -1;
        private double ditherLevel;
        private bool inOverride;
        /// <summary>
        /// Original mode storage, so we can retrieve it after
        /// the override.
        /// </summary>
        private ScNrFilterII.AdaptationMode origmode;
        private SortedList<int, string> unitOrder = new SortedList<int, string>();
        private Signal[] originalBuffy;
        private FilterInfo originalInfo;
        private bool noExtractOnOverride = true;
        #endregion

        public DataSource() {
            aggForm = new UnitAgregateFormat();
            finalUnit = new DU(aggForm);
            finalUnit.Name = IDTag;
            extra = new ExtractFilter();
            scalen = new ScNrFilterII();
            scalen.GUID = guid;
            extra.Mode = ExtractMode.Remove;
            finalUnit.AddFilter(extra);
            finalUnit.AddFilter(scalen);
            finalUnit.NewDataPending += new SingleEventHandler<DataUnit>(NewDataPending);
            finalUnit.FiltersChanged += new EmptyEventHandler(FiltersChanged);
            finalUnit.DataUnitChangedEvent += new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(DataUnitChanged);
            this.ContextChanged += new SingleEventHandler<Context>(AsContextChanged);
            GuidChanged += new SingleEventHandler<string>(AsGuidChanged);
            pos = new int[] { -1, -1, -1 };
        }
        private void AsGuidChanged(string oldGuid) {
            if (scalen != null) scalen.GUID = guid;
        }
        private void AsContextChanged(Context p) {
            // When no stored order exists yet, the current units are recorded by index so they can
            // be reloaded against the new context.
            if (unitOrder.Count == 0) {
                for (int i = 0; i < Count; ++i) {
                    unitOrder.Add(i, this[i].GUID);
                }
            }
            finalUnit.Context = Context;
            if (unitOrder.Count > 0)
                TryLoadUnits(unitOrder, true);
        }

        #region Properties
        public int[] PlayList {
            get { return playList; }
            set {
                // An empty playlist is stored as null, which means every unit is played in order.
                if (value != null && value.Length == 0) playList = null;
                else playList = value;
            }
        }
        /// <summary>This should be set before loading data. Otherwise
        /// certain data desings could fail to load due to input mismatches.</summary>
        public bool Aggregate {
            get { return aggregate; }
            set { aggregate = value; }
        }

        /// <summary>How should the ScNrFilter adapt itself to incoming
        /// features?</summary>
        public ScNrFilterII.AdaptationMode ScNrAdaptation {
            get { return scalen.Mode; }
            set { scalen.Mode = value; }
        }
        protected virtual ScNrFilterII.AdaptationMode ScNrAdaptation2Store {
            get { return ScNrAdaptation; }
        }
        #region ColumnRemover and Feature Manager Stuff
        public ColumnSelection RemovedFeatures {
            get { return extra.Selected; }
        }
        public FilterInfo IncommingFeatures {
            get { return extra.IncommingInfo; }
        }
        public FilterInfo KeeptFeatures {
            get { return scalen.IncommingInfo; }
        }
        #endregion

        #region Implementation of FeatureManager
        public Jaltavan.Maths.InvertableColumnOperatorInfo[] Operantion {
            get { return scalen.Operation; }
        }
        public double DefaultMin { get { return scalen.Min; } }
        public void ForceMin(double min) { scalen.Min = min; }
        public double DefaultMax { get { return scalen.Max; } }
        public void ForceMax(double max) { scalen.Max = max; }
        public double DefaultX { get { return scalen.N; } }
        public void ForceX(double x) { scalen.N = x; }
        #endregion

        /// <summary>Remove a features/input from the incomming data.</summary>
        /// <param name="column">The label of the column that should be removed.</param>
        public void RemoveColumn(string column) {
            foreach (ColumnInfo i in IncommingFeatures) {
                if (i.Name == column) { Keep(i, false); return; }
            }
            // Only names present in the incoming features can be removed.
            throw new IndexOutOfRangeException("column '" + column + "' not found.");
        }

        /// <summary>Informs the extractor that a feature should be kept.</summary>
        /// <param name="column">The label of the column that should be kept.</param>
        public void KeepColumn(string column) {
            foreach (ColumnInfo i in IncommingFeatures) {
                if (i.Name == column) { Keep(i, true); return; }
            }
            throw new IndexOutOfRangeException("column '" + column + "' not found.");
        }

        /// <summary>Informs the extractor if a feature should be removed
        /// or not.</summary>
        /// <param name="info">The info of the column that should be removed.</param>
        public void Keep(ColumnInfo info, bool keep) {
            extra.Selected[info] = !keep;
        }

        /// <summary>Check if a feature should be removed or not.</summary>
        /// <param name="info">The info of the column to check.</param>
        public bool Kept(ColumnInfo info) {
            return !extra.Selected[info];
        }

        public enum Action : sbyte { Remove = -1, Preserve, Scale, Normalize, Range }
        public Action GetAction(ColumnInfo info) {
            try {
                // While extraction is inactive, removed columns are reported by their scaling
                // action instead of Remove.
                if (!extra.Active) return (Action)scalen.GetAction(info);
                else if (extra.Selected[info]) return Action.Remove;
                else return (Action)scalen.GetAction(info);
            } catch (Exception e) {
                System.Console.Error.WriteLine(e);
                return (Action)scalen.GetAction(info);
            }
        }
        public void SetAction(ColumnInfo info, Action a) {
            bool remove = a == Action.Remove;
            this.extra.Selected[info] = remove;
            // Action values line up with the filter's actions from Preserve onward. Remove (-1) is
            // never passed on and only marks the column in the extractor.
            if (!remove) scalen.SetAction(info, (ScNrFilterII.Action)(byte)a);
        }
        public ScNrFilterII.RAction RangeAction {
            get { return scalen.RangeAction; }
            set { scalen.RangeAction = value; }
        }
        public void SetScale(ColumnInfo info, ScaleInfo scInfo) {
            scalen.SetScale(info, scInfo);
        }
        public void SetNormal(ColumnInfo info, NormalizeInfo nInfo) {
            scalen.SetNormal(info, nInfo);
        }
        public ScaleInfo GetScale(ColumnInfo info) { return scalen.GetScale(info); }
        public NormalizeInfo GetNormal(ColumnInfo info) { return scalen.GetNormal(info); }
        #endregion

        #region Private Methods

        private int[] Rows(SetType set) {
            // With aggregated input the break points give the per-unit row counts for the set. Any
            // other input format is treated as one unit.
            if (finalUnit.InputFormat == aggForm) return aggForm.BreakPoints[(int)set];
            int[] ret = new int[] { finalUnit[set] != null ? finalUnit[set].Rows : 0 };
            return ret;
        }

        /// <summary>Reloads all signal data from units.
        /// This is usually done some time after the NewDataPending event
        /// has been fired off.
        /// It sill also be called whenever the active range is
        /// changed from within.
        /// Set forceValid to true in cases (such as the start of the
        /// validation process) in case the correct dimensions to train with
        /// has not yet been settled.
        /// </summary>
        /// <param name="forceValid">Should the data be reloaded if it
        /// is still active, in validation mode?</param>
        protected void Reload(bool forceValid) {
            // During an override only filter changes are recomputed, so pending data from the
            // underlying units is not pulled in over the injected signal.
            if (inOverride) {
                if (finalUnit.Dirty) finalUnit.ReCalc(false);
            } else {
                if (finalUnit.DataPending || finalUnit.Dirty) {
                    finalUnit.ReCalc(finalUnit.DataPending || fake);
                }
            }
            // Any forced full recalculation happens only once.
            fake = false;
            if (forceValid && !finalUnit.Validate())
                throw new Exception("Neeej");

            // outputs[0] follows the channel count after each reload.
            outputs[0] = finalUnit.Channels;
        }

        /// <summary>Reapply the filters to the same underlying set</summary>
        public void ReEval() {
            finalUnit.ReEval();
        }

        /// <summary>Reload data in current set</summary>
        public void Apply() {
            Reload(false);
        }

        /// <summary>Drop and recompute all signals on the next
        /// get.</summary>
        public void Slander() {
            finalUnit.Dirty = true;
        }
        public override void Reset() {
            for (int i = 0; i < pos.Length; ++i)
                pos[i] = -1;
        }
        /// <summary>Mark the area of the data set that should
        /// be used when the set type is queried.</summary>
        /// <param name="set">The type of set to change</param>
        /// <param name="index">Offset</param>
        /// <param name="count">Number of elements</param>
        public void SetActiveRange(SetType set, int index, int count) {
            SetType st = set;
            // An empty or absent validation or test set falls back to the training set, while pos
            // is still indexed by the requested set.
            if (set != SetType.Training && (finalUnit[set] == null || finalUnit[set].Rows == 0))
                st = SetType.Training;

            // Works on a shallow clone so that narrowing Data to the requested rows never alters
            // the stored set held by finalUnit.
            Signal finalSignal = finalUnit[st].ShallowClone();
            bool modded = true;
            // An aggregated or overridden source is treated as one block, so index is an absolute
            // row offset into the whole signal.
            if (aggregate || inOverride) {
                if (index + count > finalSignal.Rows) throw new IndexOutOfRangeException();
                // Slicing happens only when the range differs from the full signal. modded records
                // whether Data is already a new matrix.
                if (modded = (index != 0 || count != finalSignal.Rows))
                    finalSignal.Data = finalSignal.Data[index, count, 0];
            } else {
                int[] rows = Rows(st);
                // With a playlist, the current slot is mapped to a unit index modulo the number of
                // units. For example, entry 5 with 3 units selects unit 2.
                int usedPos = playList == null ? pos[(int)set] : playList[pos[(int)set]] % rows.Length;
                if (count > rows[usedPos]) throw new IndexOutOfRangeException();
                int off = index;
                // Turns the local index into an absolute row offset by adding the row counts of
                // all units before the current one. For example, rows {10,20,30} with usedPos 2
                // and index 4 give an offset of 34.
                for (int i = 0; i < usedPos; ++i) off += rows[i];

                if (modded = (off != 0 || count != finalSignal.Rows)) {
                    finalSignal.Data = finalSignal.Data[off, count, 0];
                }
            }
            if (ditherFeature == -1) {
                outSig = new Signal[] { finalSignal };
            } else {
                // An unsliced signal still shares its matrix with the stored data, so it is copied
                // before noise is added in place.
                Matrix datam = modded ? finalSignal.Data : finalSignal.Data.MClone();
                if (ditherFeature > (datam.Columns - 1)) throw new ArgumentOutOfRangeException("Dither Feature", "Feature out of range");
                // The noise is proportional to the feature value. Each entry becomes
                // x*(1+ditherLevel), so a level of 0.1 turns 5 into 5.5.
                Matrix dit = ((datam[false, ditherFeature]) * ditherLevel);
                datam[false, ditherFeature] = datam[false, ditherFeature] + dit;
                // Assumes the signal is a NamedSignal, so that its column descriptors can be
                // carried over to the dithered copy.
                finalSignal = new NamedSignal(datam, ((NamedSignal)finalSignal).ColumnDescriptors);
                outSig = new Signal[] { finalSignal };
            }
        }

        /// <summary>Signal the data source that the last
        /// epoch has been processed. Will make data source
        /// ready for next set of signals.
        /// </summary>
        public int StepToNextEpoch(SetType set) {
            // Reloads with validation first, so the row counts used below match the current data.
            Reload(true);
            SetType rset = set;
            if (set != SetType.Training && (finalUnit[set] == null || finalUnit[set].Rows == 0))
                rset = SetType.Training;

            // Aggregated or overridden data is a single block, so the epoch covers the whole set
            // and pos does not move.
            if (aggregate || inOverride) {
                return finalUnit[rset] != null ? finalUnit[rset].Rows : 0;
            }
            int[] rows = Rows(rset);
            int pi = (int)set;
            int max = playList != null ? playList.Length : rows.Length;
            // Advances pos[pi] cyclically through max entries and skips entries whose row count is
            // zero. The loop stops when a non-empty entry is found or when it comes back to the
            // starting position. Starting from -1, the first step lands on index 0.
            for (int oldPos = pos[pi] < 0 ? max - 1 : pos[pi]; oldPos != (pos[pi] = ((pos[pi] + 1) % max));) {
                int[] ref_rows = rows;
                int use = playList == null ? pos[pi] : playList[pos[pi]] % rows.Length;
                if (ref_rows[use] >= 1) break;
            }
            return rows[playList == null ? pos[(int)set] : playList[pos[(int)set]] % rows.Length];
        }

        /// <summary>Used to query the datasource about the remaining number of
        /// epochs during the current phase.
        /// </summary>
        public int GetEpochLength(SetType set) {
            SetType st = set;
            if (set != SetType.Training && (finalUnit[set] == null || finalUnit[set].Rows == 0))
                st = SetType.Training;
            if (aggregate || inOverride) {
                return finalUnit[st] != null ? finalUnit[st].Rows : 0;
            }
            int[] rows = Rows(st);

            int thisset = pos[(int)set];
            // Before the first epoch (pos -1) the whole set's row count is returned instead of a
            // single unit's count.
            if (thisset < 0) return finalUnit[st] != null ? finalUnit[st].Rows : 0;
            return rows != null ? rows[playList == null ? thisset : playList[thisset] % rows.Length] : 0;
        }

        public Signal[] GetSignal() { return outSig; }

        public int[] Outputs { get { return outputs; } set { } }
        #endregion

        #region Implementation of Core.Plugin

        public string Name { get { return "Data Source"; } }

        public override string IDTag {
            set {
                base.IDTag = value;
                finalUnit.Name = value;
            }
        }

        public override string GUID {
            get { return base.GUID; } set { base.GUID = value; scalen.GUID = value; }
        }
        #endregion
        #region Implementation of Jaltavan.Core.Plugin
        public Version RequiredVersion { get { return new Version("2.3"); } }
        #endregion
        #region Event Forwarders
        private void NewDataPending(DataUnit unit) {
        }
        private void FiltersChanged() {
        }
        private void DataUnitChanged(DataUnit sender, DataUnitChangedEventArgs e) {
        }
        #endregion

        #region Implementation of Jaltavan.Data.DataUnitCollection
        public virtual void Add(DataUnit item) {
            if (finalUnit.InputFormat == aggForm) aggForm.Add(item);
        }

        public virtual void Clear() {
            if (finalUnit.InputFormat == aggForm) aggForm.Clear();
        }

        public bool Contains(DataUnit item) {
            return finalUnit.InputFormat == aggForm && aggForm.Contains(item);
        }

        public void CopyTo(DataUnit[] array, int arrayIndex) {
            if (finalUnit.InputFormat == aggForm) aggForm.CopyTo(array, arrayIndex);
        }

        public int Count { get { return finalUnit.InputFormat == aggForm ? aggForm.Count : 0; } }

        public bool IsReadOnly { get { return false; } }

        /// <summary>
        /// The units the source draws on.
        /// </summary>
        IEnumerable<DataUnit> DataUnitCollection.Dependencies {
            get { return finalUnit.InputFormat == aggForm ? aggForm : null; }
        }

        public virtual bool Remove(DataUnit item) {
            return finalUnit.InputFormat == aggForm && aggForm.Remove(item);
        }

        public virtual void AddRange(IEnumerable<DataUnit> collection) {
            if (finalUnit.InputFormat == aggForm) aggForm.AddRange(collection);
        }

        public DataUnit this[int index] {
            get { return finalUnit.InputFormat == aggForm ? aggForm[index] : null; }
            set { if (finalUnit.InputFormat == aggForm) aggForm[index] = value; }
        }
        public IEnumerator<DataUnit> GetEnumerator() {
            return finalUnit.InputFormat == aggForm ? aggForm.GetEnumerator() : null;
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return finalUnit.InputFormat == aggForm ? ((System.Collections.IEnumerable)aggForm).GetEnumerator() : null;
        }
        #endregion

        public bool Validate() {
            return finalUnit.Validate();
        }

        public InvertableColumnOperatorInfo[] StageInfo { get { return null; } }
        public string StageDataName { get { return "olla"; } }

        /// <summary>Dither given featue with given level</summary>
        /// <param name="level">Noise level (Defaults to NONE / 0)</param>
        /// <param name="feature">Which feauture to dither on (Defaults to NONE / -1)</param>
        public void Dither(double level, int feature) {
            this.ditherFeature = feature;
            this.ditherLevel = level;
        }

        /// <summary>Reset all dithering back to defaults</summary>
        public void ResetDither() {
            ditherLevel = 0.0;
            ditherFeature = -1;
        }

        #region Implementation of Atom
        public override XmlDocument ToXml() {
            XMLProducer xp = new XMLProducer(guid, typeof(DataSource), true);
            xp.WriteElementString("Outputs", outputs[0].ToString());
            xp.WriteStartElement("Data");
            // When the units could not yet be resolved in the context, the pending order is
            // written back so that it is not lost on save.
            if (Count == 0 && unitOrder.Count > 0) {
                foreach (KeyValuePair<int, string> kv in unitOrder) {
                    xp.WriteStartElement("Unit");
                    xp.WriteAttributeString("Pos", kv.Key.ToString());
                    xp.WriteString(kv.Value);
                    xp.WriteEndElement();
                }
            } else {
                for (int i = 0; i < this.Count; ++i) {
                    xp.WriteStartElement("Unit");
                    xp.WriteAttributeString("Pos", i.ToString());
                    xp.WriteString(this[i].GUID);
                    xp.WriteEndElement();
                }
            }
            xp.WriteEndElement();
            xp.EnclosePlugin(extra, "Extract");
            xp.EnclosePlugin(scalen, "Scale");
            // The virtual getter lets derived classes store a mode that differs from the live one,
            // for example during an override.
            xp.WriteElementString("Mode", ScNrAdaptation2Store.ToString());
            xp.WriteElementString("Playlist", StringEncoder<int>.Encode(playList, "[", "]", " "));
            xp.WriteElementString("Pos", StringEncoder<int>.Encode(pos, "[", "]", " "));

            return xp.Close();
        }

        void TryLoadUnits(SortedList<int, string> units, bool unbind) {
            // Without a context the GUIDs cannot be resolved, so unitOrder is kept for a later
            // attempt.
            if (Context == null) return;
            if (unbind) {
                finalUnit.NewDataPending -= new SingleEventHandler<DataUnit>(NewDataPending);
                finalUnit.FiltersChanged -= new EmptyEventHandler(FiltersChanged);
                finalUnit.DataUnitChangedEvent -= new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(DataUnitChanged);
            }
            aggForm.Clear();
            foreach (KeyValuePair<int, string> kv in units) {
                DataUnit u = Context.DataUnits.FindByGuid(kv.Value);
                if (u == null) {
                    OnErrorDetected("Load Error", "Can't find DataUnit with ID = " + kv.Value,
                        ErrorAlert.ReportToUser, ErrorReportStyle.ClassicAlert);
                } else if (!(u is NoDataUnit)) aggForm.Add(u);
            }
            // The pending order is cleared only when at least one unit loaded. Otherwise it is
            // kept for a retry when the context changes.
            if (Count > 0) unitOrder.Clear();

            if (unbind) {
                finalUnit.NewDataPending += new SingleEventHandler<DataUnit>(NewDataPending);
                finalUnit.FiltersChanged += new EmptyEventHandler(FiltersChanged);
                finalUnit.DataUnitChangedEvent += new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(DataUnitChanged);
            }
        }
        public override void FromXml(XmlDocument xml) {
            XmlNode root = XMLProducer.RootNode(xml);
            XmlNode node; //temporary node
            node = root.SelectSingleNode("Outputs");
            if (node != null) outputs[0] = Int32.Parse(node.InnerText);
            XmlNodeList list = root.SelectNodes("Data/Unit");
            // Have to store internally, since pos value => unit order mapping might not be in sequence.
            // Example: (4, UnitX), (3, UnitY).
            // Also since multiple calls to this function might need to be happen if the DataUnits are not available
            // in the context at the time of FromXml, we will just store the new units to load (since the DataUnits
            // might already be loaded from an earlier succesful FromXml call, resulting in invalid unit order of stored format)
            unitOrder.Clear();

            foreach (XmlNode n in list) {
                int index = Int32.Parse(n.Attributes.GetNamedItem("Pos").Value);
                unitOrder.Add(index, n.InnerText);
            }
            // Handlers are detached while filters are replaced, so rebuilding the filter chain
            // does not fire events halfway through.
            finalUnit.NewDataPending -= new SingleEventHandler<DataUnit>(NewDataPending);
            finalUnit.FiltersChanged -= new EmptyEventHandler(FiltersChanged);
            finalUnit.DataUnitChangedEvent -= new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(DataUnitChanged);
            finalUnit.Filters.Clear();
            TryLoadUnits(unitOrder, false);

            // The filters are replaced with loaded instances, and then re-added to finalUnit in
            // the same order, extract before scale.
            extra = XMLProducer.GetLoadedPlugin<ExtractFilter>(root.SelectSingleNode("Extract"), Context, OnErrorDetected);
            //Let the extractFilter do whatever it wants
            extra.Mode = Data.ExtractMode.Remove;
            scalen = XMLProducer.GetLoadedPlugin<ScNrFilterII>(root.SelectSingleNode("Scale"), Context, OnErrorDetected);


            node = root.SelectSingleNode("Mode");
            if (node != null)
                scalen.Mode = XMLProducer.ParseEnum<ScNrFilterII.AdaptationMode>(node.InnerText);
            else {
                scalen.Mode = ScNrFilterII.AdaptationMode.Fluid;
                OnErrorDetected("XML", "Mode not found in XML. Using Fluid. Check if you need to change this to Fixed.",
                ErrorAlert.Warning, ErrorReportStyle.QuicklyFading);
            }
            finalUnit.AddFilter(extra);
            finalUnit.AddFilter(scalen);
            finalUnit.NewDataPending += new SingleEventHandler<DataUnit>(NewDataPending);
            finalUnit.FiltersChanged += new EmptyEventHandler(FiltersChanged);
            finalUnit.DataUnitChangedEvent += new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(DataUnitChanged);
            // A missing or unparsable Pos falls back to all zeros. Reset sets -1 instead.
            string sPos = root.SelectSingleNode("Pos").InnerText;
            if (!StringEncoder<int>.TryParse(sPos, Maths.Integer.TryParse, out pos, "[", "]", " "))
                pos = new int[] { 0, 0, 0 };
            string sPlaylist = root.SelectSingleNode("Playlist").InnerText;
            // An empty playlist is normalised to null, matching the PlayList setter.
            if (!StringEncoder<int>.TryParse(sPlaylist, Maths.Integer.TryParse, out playList, "[", "]", " ") || playList.Length == 0)
                playList = null;
        }
        #endregion

        #region Implementation of Core.InputOverride
        public bool NoExtractOnOverride {
            get { return noExtractOnOverride; }
            set {
                noExtractOnOverride = value;
                if (inOverride) extra.Active = !value;
            }
        }
        public void Override(params Maths.Matrix[] m) {
            // Unused.
        }

        /// <summary>
        /// Overloaded Override method that takes a Matrix signal
        /// instead of a set of matrices for input.
        /// </summary>
        /// <param name="s"></param>
        public void Override(Signal s) {
            // Extraction is disabled during an override unless NoExtractOnOverride is false, so
            // injected input must already carry only the kept columns.
            extra.Active = !noExtractOnOverride;
            // The original state is saved only on the first override. Repeated calls just swap the
            // input and keep the first saved state.
            if (!inOverride) {
                // Save original data and set up provisory data.
                origmode = scalen.Mode;
                // Fixed mode scales the injected input with the bounds learned from the data. The
                // previous mode is restored when the override is turned off.
                scalen.Mode = ScNrFilterII.AdaptationMode.Fixed;
                originalBuffy = finalUnit.InputBuffer;
                originalInfo = finalUnit.InInfo;
                inOverride = true;
            }
            // Inject the provisory data in our DataUnit, under the columns it stands for, so that
            // the scaler finds what it learned for them.
            finalUnit.InputBuffer = new Signal[] { s, null, null };
            finalUnit.InInfo = noExtractOnOverride ? new FilterInfo(scalen.IncommingInfo) : originalInfo;
        }
        /// <summary>
        /// Turn off Override and set DataSource back to normal.
        /// Can be called before an Override or twice in a row
        /// without problems. Will just return since no override
        /// is active then.
        /// </summary>
        public void TurnOffOverride() {
            if (!inOverride) return;
            // Extraction is always re-enabled when the override ends, whatever its state was
            // before.
            extra.Active = true;
            scalen.Mode = origmode;
            finalUnit.InputBuffer = originalBuffy;
            // Assigning InInfo triggers ReEval in DU, so the restored buffer is filtered again
            // with the original layout.
            finalUnit.InInfo = originalInfo;
            inOverride = false;
        }
        #endregion

        #region Helper Tricks
        /// <summary>Class that let's us load ConverterDataUnits without
        /// loosing their dependencies.</summary>
        protected class DU : DataUnit {
            public DU(InputFormat f) : base(f) { }

            public FilterInfo InInfo {
                get { return InitialInfo; }
                set { InitialInfo = value; ReEval(); }
            }
        }
        protected struct UnitSorter : IComparer<DataUnit> {
            #region IComparer<DataUnit> Members

            /// <summary>
            /// Units whose dependencies lead to y are ordered after it. When that is not decided,
            /// the reverse trace is used.
            /// </summary>
            public int Compare(DataUnit x, DataUnit y) {
                int r = trace(x, y);
                if (r == 0 && y.Dependencies != null) r = -trace(y, x);
                return r;
            }

            private int trace(DataUnit x, DataUnit y) {
                if (x.Dependencies == null) {
                    return y.Dependencies != null ? -1 : 0;
                }
                // Recurses through x's dependencies. A cyclic dependency graph would not
                // terminate.
                foreach (DataUnit del in x.Dependencies) if (object.ReferenceEquals(del, y) || trace(del, y) > 0) return 1;
                return y.Dependencies != null ? 0 : 1;
            }

            #endregion
        }

        #endregion Helper Tricks
    }
}
