using System;
using Jaltavan.Core;
using System.Xml.Serialization;
using System.Xml;
using Jaltavan.Maths;
using System.Collections.Generic;

namespace Jaltavan.Data {
    /// <summary>
    /// A general purpose DataUnit.
    /// The DataUnit class is a "monolithical" data-handler. It has one inputformat and several buffers for data results.
    /// These buffers are always created and we should think them as routers.
    /// Basicly the data from InputFormat goes through a chain of filters. 
    /// </summary>
    public class DataUnit:
        XmlSerializable,
        UniqueItem,
        NamedItem,
        Validatable,
        ErrorReportHub,
        ErrorReportProvider
    {
        #region Variables
        //
        // Protected class variables
        //

        protected Signal[] outputBuffer;

        /// <summary>
        /// Three slots indexed by SetType as a byte: 0 training, 1 validation, 2 test. ToXml and
        /// CreateInitialInfo read slots 0 to 2 directly, so the array needs at least three slots.
        /// </summary>
        protected Signal[] inputBuffer = new Signal[3];

        /// <summary>
        /// The last filter that finished ReCalc without errors, or null while none has. The catch
        /// in ReCalc uses it to decide which filter receives the error text.
        /// </summary>
        protected UnitFilter lastApplied;

        /// <summary>
        /// A reference to the InputFormat used by this DataUnit 
        /// </summary>
        protected InputFormat inFormat;

        /// <summary>
        /// Filter list
        /// </summary>
        protected FilterCollection filters = new FilterCollection();

        protected bool @partial = false;
        protected bool Ocupied = false;
        protected bool byRef = true;
        /// <summary>
        /// Set by filter changes, new input and enabling ByRef. Cleared only by a ReCalc that takes
        /// the full path.
        /// </summary>
        protected bool dirty = false;
        protected bool hasErrors = false;
        protected List<DataUnit> dep = new List<DataUnit>();
        protected string  name = "Some Data Unit";
        protected string guid = Guid.NewGuid().ToString();
        protected FilterInfo InitialInfo, FinalInfo;
        #endregion
        #region Events

        private SingleEventHandler<DataUnit> newdataeventhandler;
        public event SingleEventHandler<DataUnit> NewDataPending {
            add {
                newdataeventhandler += value;
            }
            remove {
                newdataeventhandler -= value;
            }
        }

        private SomeEventHandler<DataUnit, DataUnitChangedEventArgs> changetriggered;
        public event SomeEventHandler<DataUnit, DataUnitChangedEventArgs> DataUnitChangedEvent {
            add {
                changetriggered += value;
            }
            remove {
                changetriggered -= value;
            }
        }

        private EmptyEventHandler filterschanged;
        public event EmptyEventHandler FiltersChanged {
            add {
                filterschanged += value;
            }
            remove {
                filterschanged -= value;
            }
        }

        private SingleEventHandler<DataUnit> filtermodified;
        public event SingleEventHandler<DataUnit> FiltersModified {
            add {
                filtermodified += value;
            }
            remove {
                filtermodified -= value;
            }
        }

        private CancelableChangeableChangeEvent<DataUnit, string> nameChanged;
        public event CancelableChangeableChangeEvent<DataUnit, string> NameChanged {
            add {
                nameChanged += value;
            }
            remove {
                nameChanged -= value;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Standard DataUnit constructor
        /// </summary>
        public DataUnit()
            : base()
        {
            ByRef = false;
            // Output and input start as the same array. ReCalc checks this reference identity to
            // tell whether filtered copies exist.
            outputBuffer  = inputBuffer;
            Attachfilters();
            // InitialInfo is still null and there are no filters, so FinalInfo stays null and Info
            // returns null until data arrives.
            ReCalc(false);
        }

        /// <summary>
        /// Constructor that will assume the data in this unit,
        /// possibly before flattening the unit.
        /// </summary>
        /// <param name="clone">Clone or refer, cloning will cause duplication of the data.</param>
        public DataUnit(DataUnit source, bool clone) {
            // Slots are written through the InputBuffer getter, so a source with more than three
            // slots throws IndexOutOfRangeException. Writing this way skips the setter, which is
            // why CreateInitialInfo is called explicitly below.
            for (int i = 0; i < source.OutputBuffer.Length; i++)
                if (source.outputBuffer[i] != null) {
                    if (clone)
                        InputBuffer[i] = source.OutputBuffer[i].SClone();
                    else
                        InputBuffer[i] = source.OutputBuffer[i];
                    // Only reached for a non-null slot. If every slot is null, byRef keeps its
                    // default of true. inFormat is null here, so the setter only stores the value.
                    ByRef = false;
                }
            outputBuffer = inputBuffer;
            CreateInitialInfo();
            Attachfilters();
        }

        /// <summary>
        /// Same as the above but takes assumes the input of the DataUnit
        /// that is fed into the filters.
        /// </summary>
        public DataUnit(Signal[] signals, bool clone) {
            // Same three-slot limit as the copying constructor above.
            for (int i = 0; i < signals.Length; i++)
                if (signals[i] != null) {
                    if (clone)
                        InputBuffer[i] = signals[i].SClone();
                    else
                        InputBuffer[i] = signals[i];
                    ByRef = false;
                }
            outputBuffer = inputBuffer;
            CreateInitialInfo();
            Attachfilters();
        }
        /// <summary>
        /// The DataUnit maintains a reference to the inputFormat used.
        /// </summary>
        /// <exception cref="System.ArgumentException"/>
        public DataUnit(InputFormat format) {
            if (format == null)
                throw new ArgumentException("Use parameterless constructor instead");
            // The setter hooks the format's events and passes it this unit's Context, which is
            // still null here. No NewDataPending subscribers exist yet, so a pending notification
            // raised now reaches nobody.
            this.InputFormat = format;
            // Throws InvalidCastException if the format is not an Atom.
            name = ((Atom)inFormat).IDTag;
            outputBuffer = inputBuffer;
            Attachfilters();
        }

        /// <summary>
        /// Gives the unit and every filter new identifiers. Every filter must be a CoreUnitFilter
        /// or the cast in the loop throws.
        /// </summary>
        public void ReID() {
            guid = Guid.NewGuid().ToString();
            foreach(CoreUnitFilter f in filters)
            {
                f.GUID = Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Each constructor calls this once. A second call would subscribe the listeners twice and
        /// raise every change event twice.
        /// </summary>
        private void Attachfilters() {
            filters.AttachTo(this);
            filters.CollectionChanged += new SingleEventHandler<FilterCollection>(FilterCollectionChangedListener);
            filters.FilterModified += new SomeEventHandler<FilterCollection, UnitFilter>(FilterModifiedListener);
        }
        #endregion

        protected void FilterCollectionChangedListener(FilterCollection f) {
            OnFiltersChanged();
        }

        protected void FilterModifiedListener(FilterCollection sender, UnitFilter e) {
            OnFiltersModified();
        }

        protected void NewDataPendingListener(InputFormat format) {
            OnNewDataPending();
        }

        #region DataUnitEvenMethods
        /// <summary>
        /// This method object is cleared to be called after an addition of new data has been made.
        /// </summary>
        protected virtual void OnNewDataPending() {
            if (newdataeventhandler != null) {
                // Unlike the other notifiers, this one rethrows a handler exception to whoever
                // raised the pending data.
                try {
                    newdataeventhandler(this);
                } catch {
                    throw;
                }
            }
        }

        /// <summary>
        /// This method is called when when the DataUnit undergoes a drastic change. Eg.
        /// when a new sets of data have been attached, or the filter chain has been modified.
        /// </summary>
        public virtual void OnDataUnitChange(bool haserrors) {
            this.hasErrors = haserrors;
            if (changetriggered != null) {
                // Handler exceptions are swallowed so a failing listener cannot stop the change
                // from being recorded.
                try {
                    changetriggered(this, new DataUnitChangedEventArgs(this, haserrors));
                } catch (Exception) {
                }
            }
        }

        protected virtual void OnFiltersChanged() {
            // Dirty is set before notifying, so listeners already see the unit as needing a
            // recalc.
            this.Dirty = true;
            if (filterschanged != null) {
                try {
                    filterschanged();
                } catch {
                }
            }
        }

        protected virtual void OnFiltersModified() {
            this.Dirty = true;
            if (filtermodified != null) {
                try {
                    filtermodified(this);
                } catch {
                }
            }
        }

        /// <summary>
        /// Handlers may set Cancel or replace NewName on args. The Name setter applies whatever is
        /// left.
        /// </summary>
        protected virtual void OnNameChanged(string newName, string oldName, out ChangeArgs<string> args) {
            args = new ChangeArgs<string>(newName, oldName);
            if (nameChanged != null) {
                try {
                    nameChanged(this, args);
                } catch {
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds a new list on every read: filter dependencies first, then the input format's.
        /// Duplicates are not removed.
        /// </summary>
        public System.Collections.Generic.IEnumerable<DataUnit> Dependencies {
            get {
                List<DataUnit> dependencies = new List<DataUnit>();
                IEnumerable<DataUnit> subdep;
                foreach(CoreUnitFilter filter in filters)
                    if ((subdep = filter.Dependencies) != null)
                        dependencies.AddRange(subdep);
                if (inFormat != null)
                    if ((subdep = inFormat.Dependencies) != null)
                        dependencies.AddRange(subdep);
                return dependencies;
            }
        }

        protected void CreateInitialInfo() {
            // Column information comes from the training set, or else the validation set. When
            // only the test slot holds data, the result is the empty FilterInfo(0, 0, 0, 0). Row
            // counts are taken per slot, with 0 for an empty one.
            Signal firstsignal = inputBuffer[0] != null ? inputBuffer[0] : inputBuffer[1];
            if (firstsignal == null) {
                InitialInfo = new FilterInfo(0, 0, 0, 0);
            } else {
                if (firstsignal is NamedSignal) {
                    InitialInfo = new FilterInfo(((NamedSignal)firstsignal).ColumnDescriptors,
                        inputBuffer[0] != null ? inputBuffer[0].Rows : 0,
                        inputBuffer[1] != null ? inputBuffer[1].Rows : 0,
                        inputBuffer[2] != null ? inputBuffer[2].Rows : 0);
                } else {
                    InitialInfo = new FilterInfo(firstsignal.Columns,
                        inputBuffer[0] != null ? inputBuffer[0].Rows : 0,
                        inputBuffer[1] != null ? inputBuffer[1].Rows : 0,
                        inputBuffer[2] != null ? inputBuffer[2].Rows : 0);
                }
            }
        }

        /// <summary>
        /// Gets a Quantifier containing the quantified information about all the filters.
        /// null if there aren't any. When implementing your filter you should simulate
        /// the operation and count it's names, and meanvalues.
        /// </summary>
        public FilterInfo Info {
            get {
                // Returns a copy so callers cannot alter FinalInfo. Stays null until a ReCalc
                // reaches the point where FinalInfo is assigned.
                if (FinalInfo != null)
                    return FinalInfo.GClone();
                return null;
            }
        }

        #region Flow methods
        /// <summary>
        /// Called when the chain of filters need a re-eval because of upstream parameter changes
        /// </summary>
        public virtual void ReEval() {
           filters.Eval(InitialInfo);
        }

        /// <summary>
        /// Do this once, this should trigger a recalc
        /// </summary>
        protected virtual void Fill() {
            if (inFormat == null)
                return;
            // If FillData throws, InitialInfo stays null rather than describing the data from
            // before the fill.
            InitialInfo = null;
            inFormat.FillData(this); // this is the method for minimizing reads from the input format
            // The new data comes with new columns: the filters the next ReEval passes it through
            // turn their per-column settings into positions, to be bound to the new columns.
            foreach (CoreUnitFilter f in filters)
                if (f.Active)
                    f.LockDown();
            CreateInitialInfo();
            // Freshly filled input is also the output until the filter chain produces copies.
            outputBuffer = inputBuffer;
            ReEval();
        }

        public virtual void ReCalc() {
            ReCalc(DataPending);
        }

        /// <summary>
        /// Recalculate the unit.
        /// Both a full unit and a half unit must apply their filters according to their information. It's not easy to tell
        /// which of the units that will change so for simplicity we always recalculate *both* units.
        /// </summary>
        /// <param name="full">Should a full recalc be triggered?</param>
        public virtual void ReCalc(bool full) {
            // Only a unit that follows its input format can refill from it. Other units just
            // re-evaluate the filters over the data they hold.
            full = full && byRef;
            if (full) {
                Fill();
            } else {
                // This is important, it makes it possible to do repeat preprocessing withouth
                // feedback. If the filterchain is empty it needs to refer to the input as output
                full = outputBuffer != inputBuffer || hasErrors;
                // Here full means the output had diverged from the input, or the last recalc
                // failed, so the naming block and change event below still run with no filters.
                if (full)
                    outputBuffer = inputBuffer;
                ReEval();
            }
            // we have to copy these in order to pass them to our filters later.
            FilterInfo info = InitialInfo;
            // Any filter forces the full path, so names are rewritten and a change event is
            // raised.
            if (filters.Count > 0) {
                full = true;
                // Evaluation errors stop the recalc before anything is copied, and the previous
                // output is left in place.
                if (filters.HasErrors) {
                    OnDataUnitChange(true);
                    return;
                }
                // because of "eval" and preapply we create a clone of the inputBuffer
                outputBuffer = new Signal[inputBuffer.Length];
                for (int i = 0; i < inputBuffer.Length; i++)
                    if (inputBuffer[i] != null)
                        outputBuffer[i] = inputBuffer[i].SClone();
                lastApplied = null;
                try {
                        foreach (CoreUnitFilter f in filters) {
                            if (f.Active) {
                                // - We could have instead triggered the Eval here by instead of 
                                // passing the info, preprocess may call eval itself.
                                // - We can always assume that the InitialInfo contains
                                // proper information
                                f.Info = info;
                                // Apply is expected to work on this unit's output buffer. Matches
                                // then checks the result against the info the filter predicted.
                                f.Apply(this);
                                if (f.HasErrors || !f.Info.Matches(outputBuffer)) {
                                    // the filter said it was ok with the filters evaluation or newly 
                                    // set errors, but the filterchain says no or the filter produced
                                    // something not predicted by it's eval.
                                    if (!f.HasErrors)
                                        f.Errors = "Unidentified features.";
                                    OnDataUnitChange(true);
                                    return;
                                }
                                lastApplied = f;
                                info = f.Info;
                            }
                        }
                } catch (Exception e) {
                    // The error text goes to the last filter that completed, or to the first
                    // filter in the list when none completed. This is not necessarily the filter
                    // that threw.
                    for (int i = 0; i < filters.Count; i++) {
                        if (lastApplied == null || filters[i] == lastApplied) {
                            filters[i].Errors = "An error was encountered. " + e.Message;
                            break;
                        }
                    }
                    OnDataUnitChange(true);
                    return;
                }
            }
            // With no active filters, this is InitialInfo unchanged.
            FinalInfo = info;
            // When not full, no names are reassigned, Dirty keeps its value and no change event is
            // raised.
            if (full) {
                // this means that if we don't have to recalc the full unit we use the last
                // info and shallow set the signals with last set of names.
                Dirty = false;
                for (int i = 0; i < outputBuffer.Length; i++)
                    if (outputBuffer[i] != null) {
                        if (outputBuffer[i] is NamedSignal) {
                            // While output and input are the same array, existing names are left
                            // as they are so the input is not renamed.
                            if (inputBuffer != outputBuffer) {
                                ((NamedSignal)outputBuffer[i]).ColumnDescriptors = FinalInfo.GetNames();
                            }
                        } else {
                            // Plain signals are always wrapped. When the output shares the input
                            // array, this also replaces the input slot.
                            outputBuffer[i] = new NamedSignal(outputBuffer[i].Data, FinalInfo.GetNames());
                        }
                    }

                OnDataUnitChange(false);
            }
        }
        #endregion

        /// <summary>
        /// Does the same as filters.Add, but doesn't require a cast
        /// </summary>
        /// <param name="filter"></param>
        public virtual void AddFilter(UnitFilter filter) {
            filters.Add(filter);
        }

        /// <summary>
        /// Makes the current output the new input, drops the filters and deactivates the input format.
        /// </summary>
        public virtual void Flatten() {
            // After this, input and output are the same array, as after a fill, and the filter
            // results become the data later recalcs start from.
            inputBuffer = outputBuffer;
            filters.Clear();
            byRef = false;
            // The format is marked inactive rather than detached, so the unit still refers to it.
            if (inFormat != null)
                inFormat.Active = false;
        }

        /// <summary>
        /// Reads and writes the output. While the output shares the input array, a write here also
        /// changes the input.
        /// </summary>
        public Signal this[SetType type] {
            get {
                return outputBuffer[(byte)type];
            }
            set {
                outputBuffer[(byte)type] = value;
            }
        }

        /// <summary>
        /// A signal with zero rows or zero columns counts as no data.
        /// </summary>
        public virtual bool HasData(SetType type) {
            if (this[type] == null)
                return false;
            if (this[type].Rows < 1 || this[type].Columns < 1)
                return false;
            return true;
        }

        public bool HasErrors {
            get { return hasErrors; }
        }

        #region Parameters and properties
        /// <summary>
        /// Returns whether the input format has new data pending.
        /// </summary>
        public bool DataPending {
            get {
                if (inFormat == null)
                    return false;
                return inFormat.DataPending;
            }
        }

        public virtual System.Collections.Generic.IList<UnitFilter> Filters {
            get {
                return filters;
            }
            protected set {
                filters = (FilterCollection)value;
            }
        }

        public virtual InputFormat InputFormat {
            get {
                return inFormat;
            }
            set {
                // The old format must be Atomic, since its Context is cleared through that cast.
                if (inFormat != null) {
                    inFormat.NewDataPending -= NewDataPendingListener;
                    if (inFormat is ErrorReportProvider)
                        ((ErrorReportProvider)inFormat).ErrorDetected -= OnErrorDetected;
                    ((Atomic)inFormat).Context = null;
                }
                inFormat = value;
                if (inFormat is ErrorReportProvider)
                    ((ErrorReportProvider)inFormat).ErrorDetected += OnErrorDetected;
                if (inFormat != null)
                    ((Atomic)inFormat).Context = Context;
                // Only a unit that follows its format listens for new data. If data is already
                // pending, listeners are told at once instead of waiting for the next
                // notification.
                if (inFormat != null && byRef) {
                    inFormat.NewDataPending += NewDataPendingListener;
                    if (inFormat.DataPending)
                        OnNewDataPending();
                }
            }
        }

        protected virtual InputFormat DepInputFormat {
            get {
                return this.inFormat;
            }
        }

        /// <summary>
        /// Returns true if the unit is a reference to a DataFormat and those changes alter this units data.
        /// </summary>
        public virtual bool ByRef {
            get {
                return byRef;
            }
            set {
                // Compares the old value with the new one while assigning it. Nothing else happens
                // when the value is unchanged or no format is set; the InputFormat setter
                // subscribes later if byRef is then true.
                if (byRef == (byRef = value) || inFormat == null)
                    return;
                else if (byRef) {
                    inFormat.NewDataPending += NewDataPendingListener;
                    dirty = true;
                    if (inFormat.DataPending)
                        OnNewDataPending();
                } else
                    inFormat.NewDataPending -= NewDataPendingListener;
            }
        }

        public virtual Signal TrainingSet {
            get {
                return outputBuffer[0];
            }
            set {
                outputBuffer[0] = value;
            }
        }

        public virtual Signal ValidationSet {
            get {
                return outputBuffer[1];
            }
            set {
                outputBuffer[1] = value;
            }
        }

        public virtual Signal TestSet {
            get {
                return outputBuffer[2];
            }
            set {
                outputBuffer[2] = value;
            }
        }

        public Signal[] InputBuffer {
            get {
                return inputBuffer;
            }
            // Rebuilds InitialInfo and marks the unit dirty but leaves outputBuffer alone. The
            // output may still hold the previous array until the next ReCalc.
            set {
                inputBuffer = value;
                CreateInitialInfo();
                dirty = true;
            }
        }

        public Signal[] OutputBuffer {
            get { return outputBuffer; }
            set { outputBuffer = value; }
        }

        public bool Dirty {
            get {
                return dirty;
            }
            set {
                dirty = value;
            }
        }

        public bool Partial {
            get {
                return @partial;
            }
            set {
                @partial = value;
            }
        }

        /// <summary>
        /// Returns the column count of the first non-null set, in training, validation, test order,
        /// or 0 when all are empty.
        /// </summary>
        public int Channels {
            get {
                if (TrainingSet != null)
                    return TrainingSet.Columns;
                if (ValidationSet != null)
                    return ValidationSet.Columns;
                if (TestSet != null)
                    return TestSet.Columns;
                return 0;
            }
        }

        public int[] Size {
            get {
                // One entry per slot, with 0 for an empty slot. For example, training with 100
                // rows, no validation and test with 20 rows gives {100, 0, 20}.
                int[] size = new int[outputBuffer.Length];
                for (int i = 0; i < size.Length; i++) {
                    if (outputBuffer[i] != null)
                        size[i] = outputBuffer[i].Rows;
                }
                return size;
            }
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Converts the DataUnit into an XML structure.
        /// </summary>
        /// <returns>The Xml result</returns>
        public virtual XmlDocument ToXml() {
            return ToXml(false);
        }
        /// <summary>
        /// Converts the DataUnit into an XML structure.
        /// </summary>
        /// <returns>The Xml result</returns>
        public virtual XmlDocument ToXml(bool noData) {
            XMLProducer xml = new XMLProducer(guid, typeof(DataUnit), true);
            xml.WriteElementString("Name", Name);
            xml.WriteElementString("ByRef", XmlConvert.ToString(byRef));
            int sum, i;
            for (sum = 0, i = 0; sum == 0 && i < 3; i++)
                if (inputBuffer[i] != null)
                    sum = inputBuffer[i].Columns;
            InputFormat inFormatDep = DepInputFormat;
            // Before saving, a feature-restricted format is given the column count and names the
            // unit received, so it reloads with the same columns.
            if (inFormatDep is FeatureRestrictedFormat && InitialInfo != null && InitialInfo.Count > 0) {
                ((FeatureRestrictedFormat)inFormatDep).Features = InitialInfo.Count;
                ((FeatureRestrictedFormat)inFormatDep).Names = InitialInfo.GetNames();
            }
            xml.EnclosePlugin(inFormatDep, "InputFormat");
            // Only data not tied to the format is embedded; a ByRef unit reloads from its input
            // format. noData omits the data even then.
            if (!byRef && !noData) {
                xml.WriteStartElement("Enbeded_Data");
                // The input slots are written, which is the data before filtering. The filters are
                // saved below and reapplied after loading.
                if (inputBuffer[0] != null)
                    RawSerialize(xml, SetType.Training, inputBuffer[0]);
                if (inputBuffer[1] != null)
                    RawSerialize(xml, SetType.Validation, inputBuffer[1]);
                if (inputBuffer[2] != null)
                    RawSerialize(xml, SetType.Testing, inputBuffer[2]);
                xml.WriteEndElement();
            }
            xml.WriteStartElement("Filters");
            foreach (UnitFilter filter in filters)
                xml.EnclosePlugin(filter, "Filter");
            xml.WriteEndElement();
            return xml.Close();
        }

        private void RawSerialize(XmlTextWriter x, SetType set, Signal data) {
            // Element names follow the SetType names, for example TrainingData. RawDeserialize
            // looks them up the same way.
            x.WriteStartElement(set.ToString() + "Data");
            bool compression = true;
            byte[] bytes = data.Data.ToByteArray();
            if (compression) {
                bytes = Jaltavan.Util.Compressor.Compress(bytes);
            }
            System.String base64 = System.Convert.ToBase64String(bytes, 0, bytes.Length);
            // attributes
            x.WriteAttributeString("compressed",XmlConvert.ToString(compression) );
            x.WriteAttributeString("type", "double[]");
            x.WriteAttributeString("rows", XmlConvert.ToString(data.Rows));
            x.WriteAttributeString("cols", XmlConvert.ToString(data.Columns));
            x.WriteAttributeString("bytes", XmlConvert.ToString(bytes.Length));
            if (data is NamedSignal) {
                // Descriptors are joined with a leading ':', so {"a","b"} becomes ":a:b", and the
                // result is then wrapped in quotes. The reader splits on ':', '"' and '^', so a
                // descriptor containing any of these will not round-trip.
                string colprop = "";
                for (int i = 0; i < ((NamedSignal)data).ColumnDescriptors.Length; i++)
                    colprop = colprop + ":" + ((NamedSignal)data).ColumnDescriptors[i];
                x.WriteAttributeString("columndescriptors", "\"" + colprop + "\"");
            }
            // Base64 is written in 20-character lines. 45 characters give lines of 20, 20 and a
            // last line of 5 with no newline, while a length that is a multiple of 20 ends with a
            // newline. Convert.FromBase64String ignores these line breaks.
            for (int i = 0; i < base64.Length; i += 20) {
                if (i + 19 < base64.Length)
                    x.WriteRaw(base64.Substring(i, 20) + "\n");
                else
                    x.WriteRaw(base64.Substring(i, base64.Length - i));
            }
            x.WriteEndElement();
        }

        private void RawDeserialize(XmlNode root, SetType type) {
            XmlNode o = root.SelectSingleNode(type.ToString() + "Data");
            if (o != null) {
                // A missing or unparsable "compressed" attribute means the data is treated as
                // uncompressed.
                bool compression = false;
                XmlNode tcomp;
                try {
                    tcomp = o.Attributes.GetNamedItem("compressed");
                    if (tcomp != null)
                        compression = bool.Parse(tcomp.Value);
                } catch {
                    compression = false;
                }
                int.Parse(o.Attributes.GetNamedItem("bytes").Value);
                int rows = int.Parse(o.Attributes.GetNamedItem("rows").Value);
                int cols = int.Parse(o.Attributes.GetNamedItem("cols").Value);
                string[] colnames = new string[cols];
                for (int i = 0; i < cols; i++)
                    colnames[i] = "Column" + i;
                string[] coldescriptors = null;
                if (o.Attributes.GetNamedItem("columndescriptors") != null) {
                    System.Text.RegularExpressions.Regex dsplit = new System.Text.RegularExpressions.Regex("[^:^\"]+");
                    System.Text.RegularExpressions.MatchCollection matches = dsplit.Matches(o.Attributes.GetNamedItem("columndescriptors").Value);
                    // There must be at least cols descriptors. With fewer, matches[i] throws, and
                    // since this is outside the try below, the exception leaves FromXml.
                    coldescriptors = new string[cols];
                    for (int i = 0; i < coldescriptors.Length; i++)
                        coldescriptors[i] = matches[i].Value;
                }

                string raw = o.InnerXml;
                try {
                    byte[] b = System.Convert.FromBase64String(raw);
                    if (compression) {
                        b = Jaltavan.Util.Compressor.Decompress(b);
                    }
                    // Eight bytes per double, so 24 bytes give 3 values. A byte count that is not
                    // a multiple of 8 makes BlockCopy overrun the array and throw, and the catch
                    // below absorbs that.
                    double[] bigd = new double[b.Length / 8];
                    System.Buffer.BlockCopy(b, 0, bigd, 0, b.Length);
                    Matrix mx = new Matrix(rows, cols, bigd, false);
                    Signal signal;
                    if (coldescriptors != null)
                        signal = new NamedSignal(mx, coldescriptors);
                    else
                        signal = new Signal(mx);
                    // Written through the indexer into the output. FromXml made input and output
                    // the same array, so this fills the input as well.
                    this[(SetType)type] = signal;
                    // Embedded data overrides the ByRef flag read from the XML.
                    byRef = false;
                } catch (Exception er) {
                    // A slot that fails to decode is logged and left null, and loading continues
                    // with the other sets.
                    Console.WriteLine(er);
                }
                
            }

        }

        public virtual void FromXml(XmlDocument xml) {
            // Stays null until the InputBuffer assignment near the end rebuilds it from the loaded
            // data.
            InitialInfo = null;
            XmlNode root = XMLProducer.RootNode(xml, out guid);

            // A single shared array, so RawDeserialize, which writes the output, also fills the
            // input.
            inputBuffer = outputBuffer = new Signal[3];
            name = root.SelectSingleNode("Name").InnerText;
            // Set on the field so no subscriptions change yet; the loaded format is hooked at the
            // end.
            byRef = bool.Parse(root.SelectSingleNode("ByRef").InnerText);
            if (inFormat != null) {
                inFormat.NewDataPending -= NewDataPendingListener;
                if (inFormat is ErrorReportProvider)
                    ((ErrorReportProvider)inFormat).ErrorDetected -= OnErrorDetected;
                if (inFormat is Atomic)
                    ((Atomic)inFormat).Context = null;
            }
            // The loader receives this unit's current Context. The new format is not subscribed to
            // NewDataPending until the end of this method.
            inFormat = XMLProducer.GetLoadedPlugin<InputFormat>(root.SelectSingleNode("InputFormat"), Context, OnErrorDetected);
            XmlNode embeded = root.SelectSingleNode("Enbeded_Data");
            if (embeded != null) {
                RawDeserialize(embeded, SetType.Training);
                RawDeserialize(embeded, SetType.Validation);
                RawDeserialize(embeded, SetType.Testing);
            }
            // Loaded filters are appended to the existing collection, which is not cleared first.
            foreach (XmlNode reader in root.SelectNodes("Filters/Filter")) {
                filters.Add(XMLProducer.GetLoadedPlugin<UnitFilter>(reader));
            }
            // Assigns the shared array to itself only to run the setter, which rebuilds
            // InitialInfo and sets Dirty.
            InputBuffer = OutputBuffer;
            // Decided after the embedded data is read, since that may have cleared byRef.
            if (inFormat != null && byRef) {
                inFormat.NewDataPending += NewDataPendingListener;
                if (inFormat.DataPending)
                    OnNewDataPending();
            }
        }

        public string GUID {
            get{
                return this.guid;
            }
            set {
                this.guid = value;
            }
            
        }
        #endregion

        public virtual string Name {
            get {
                return name;
            }
            set {
                ChangeArgs<string> changeargs;
                // A subscriber can veto the rename or substitute another name.
                OnNameChanged(value, name, out changeargs);
                if (!changeargs.Cancel)
                    name = changeargs.NewName;
            }
        }

        public bool Validate() {
            // -1 means no signal has been seen yet. A slot with 0 columns is replaced by the next
            // slot as the reference, so 0 then 5 then 5 is valid, while 5 then 0 and 5 then 4 are
            // not. If all slots are empty the result is false.
            int columns = -1;
            foreach (Signal si in outputBuffer) {
                if (si != null) {
                    if (columns == 0 || columns == -1)
                        columns = si.Columns;
                    else if (columns != si.Columns)
                        return false;
                }
            }
            return (columns != -1);
        }

        #region Context & IO
        private Context ctx = null;
        public Context Context {
            get {
                return ctx;
            }
            set {
                ctx = value;
                // Filters are told first, then the format receives the context if it is Atomic.
                filters.ContextChanged();
                if (inFormat != null && inFormat is Atomic)
                    ((Atomic)inFormat).Context = ctx;
            }
        }
        #endregion

        public bool DependsOn(DataUnit u) {
            throw new NotImplementedException("Congratz! You've been apointed to implement DependsOn");
        }

        #region ErrorReportHub
        private ReportErrorEventHandler reporttriggered;
        /// <summary>
        /// Hands out OnErrorDetected as a delegate, so reports pushed into it reach this unit's
        /// ErrorDetected subscribers.
        /// </summary>
        public ReportErrorEventHandler ErrorHub {
            get {
                return OnErrorDetected;
            }
        }

        #region ErrorReportHub Members
        /// <summary>
        /// Forwards each report with the original sender. A failing subscriber is logged to
        /// standard error and does not affect the reporter.
        /// </summary>
        public void OnErrorDetected(object sender, ReportErrorEventArgs arg) {
            if (reporttriggered != null) {
                try {
                    reporttriggered(sender, arg);
                } catch (Exception e) {
                    Console.Error.WriteLine("Error ocurred while delivering message." + arg.ToString() + "\n" + e.ToString());
                }
            }
        }

        public event ReportErrorEventHandler ErrorDetected {
            add { reporttriggered += value; }
            remove { reporttriggered -= value; }
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// Uses the parameterless constructor, so it has no format, empty buffers and a null Info.
    /// </summary>
    public class NoDataUnit : DataUnit
    {
        public NoDataUnit(){}
    }

    /// <summary>
    /// The class containing DataUnit event data.
    /// </summary>
    public class DataUnitChangedEventArgs : System.EventArgs {
        private DataUnit du;
        private bool haserrors;
        public DataUnitChangedEventArgs(DataUnit selected, bool haserrors) {
            du = selected;
            this.haserrors = haserrors;
        }

        public bool HasErrors {
            get { return haserrors; }
            set { haserrors = value; }
        }

        public DataUnit SelectedDataUnit {
            get { return du; }
            set { du = value; }
        }
    }
}
