/*
 * A pluggable neural-network framework uses these four pieces: an input format that feeds a matrix
 * into a data unit, per-column histogram utilities for trimming and rebalancing data matrices, a
 * generic library of prototype objects, and a static registry of such libraries. MatrixInputFormat
 * stores a matrix as a Signal and flags it pending through OnNewDataPending, until FillData hands
 * it to a DataUnit. BasicLibrary keeps one prototype per type and hands out fresh copies through
 * GetNewInstance, not the stored objects. SysLib starts with empty libraries. InitLib must run
 * before they hold anything; it registers built-in types in TypeHolder.LoadedTypes and then builds
 * each library from TypeHolder.GetTypes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Learning;
using Jaltavan.Data;

namespace Jaltavan.Data
{
    /// <summary>
    /// An inputsource that accept a matrix as input
    /// </summary>
    public class MatrixInputFormat : Atom, FeatureRestrictedFormat, InputFormat, IOFormat, Jaltavan.Core.XmlSerializable
    {

        /// <summary>
        /// Used by both the Names setter and FromXml: at or above this count, names are always
        /// generated as F0, F1, … instead of being taken from the caller or from XML.
        /// </summary>
        const int MAX = 300;        // Maximum length allowed for an array of names

        /// <summary>
        /// Set by OnNewDataPending and cleared by FillData; DataPending reports it.
        /// </summary>
        bool dirty = false;
        Signal signal = null;
        int features = 0;
        string[] names = null;
        /// <summary>
        /// Chooses which InputBuffer slot FillData fills; it stays Training unless SetSignal(m,
        /// set) or FromXml changes it.
        /// </summary>
        SetType set = SetType.Training;

        event SingleEventHandler<Jaltavan.Data.InputFormat> newdatapending;

        /// <summary>
        /// Marks data as pending before raising the event, so a handler that checks DataPending
        /// already sees true. An exception from a handler is discarded; any handlers later in the
        /// invocation list are then not called.
        /// </summary>
        protected  void OnNewDataPending()
        {
            dirty = true;
            if (this.newdatapending != null)
            {
                try
                {
                    newdatapending(this);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Feeds a whole matrix. Make sure that the number of column are the
        /// same as the Features property
        /// </summary>
        /// <param name="m"></param>
        public void SetSignal(Jaltavan.Maths.Matrix m, SetType set)
        {
            // The set is stored before Data is assigned, because the Data setter raises
            // NewDataPending and a handler may call FillData, which reads this.set.
            this.set = set;
            this.Data = m;
        }

        /// <summary>
        /// Keeps whatever set was last stored, Training by default.
        /// </summary>
        public void SetSignal(Jaltavan.Maths.Matrix m)
        {
            this.Data = m;
        }
        /// <summary>
        /// Sets the data source of the input format.
        /// </summary>
        public Jaltavan.Maths.Matrix Data
        {
            set
            {
                // The width check applies only once Features is positive; with Features at 0 a
                // matrix of any width is accepted. Example: Features = 3 and a 5×4 matrix throws,
                // a 5×3 matrix passes.
                if (this.features > 0 && value.Columns != this.features)
                {
                    throw new ArgumentOutOfRangeException("Signal or Data", "Matrix must have " + this.features + " features. The one supplied had " + value.Columns + " features.");
                }
                // Names are attached only when they exist, which after Features has been set is
                // always, since that setter generates them.
                if (names != null) signal = new NamedSignal(value, names);
                else signal = new Signal(value);
                OnNewDataPending();
            }
        }

        public event SingleEventHandler<InputFormat> NewDataPending
        {
            // Synchronized makes add and remove lock on this instance, so concurrent subscriptions
            // don't lose each other.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                newdatapending += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                newdatapending -= value;
            }
        }
        /// <summary>
        /// Is true if any data is pending.
        /// </summary>
        public bool DataPending
        {
            get
            {
                return dirty;
            }
        }

        /// <summary>
        /// Sends the matrix to the specified DataUnit
        /// </summary>
        /// <param name="d">Dataunit to with data should be sent.</param>
        public void FillData(DataUnit d)
        {
            // Calling FillData before any Data has been set throws.
            if (signal == null) throw new InvalidOperationException("No Data Pressent.");
            // Slot 0 gets the signal for Training and slot 1 for any other set type; slot 2 is
            // always null. Example: after SetSignal(m, SetType.Training) the buffer is {signal,
            // null, null}.
            d.InputBuffer = new Signal[] { set == SetType.Training ? signal : null, set == SetType.Training ? null : signal, null };
            // Clearing the flag only after the buffer is assigned leaves DataPending true if the
            // assignment throws.
            this.dirty = false;
        }
        /// <summary>
        /// Unused
        /// </summary>
        public bool Autoload
        {
            get
            {
                // Always returns false after writing a line to standard error; the setter discards
                // its value.
                Console.Error.WriteLine("Say what! Is this in use?");
                return false;
            }
            set
            {

            }
        }
        /// <summary>
        /// Gets or sets the number of features that the matrix should have.
        /// </summary>
        public int Features
        {
            get
            {
                return this.features;
            }
            set
            {
                features = value;
                // Names are regenerated only when none exist or the count differs. Setting
                // Features to its current value keeps custom names.
                if (names == null || features != names.Length)
                {
                    // Example: Features = 3 yields names F0, F1, F2.
                    names = new string[features];
                    for (int i = 0; i < features; ++i)
                    {
                        names[i] = "F" + i;
                    }
                }
            }
        }

        /// <summary>
        /// Get or sets the names of the features.
        /// </summary>
        public string[] Names
        {
            get
            {
                // Returns the stored array itself, so changes a caller makes to it change this
                // format's names.
                if (names != null) return names;
                else return null;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                // Features must be set before Names, since the length is checked against it.
                if (value.Length != this.features)
                {
                    throw new ArgumentOutOfRangeException();
                }

                // At or above MAX the supplied names are replaced by generated ones; the array
                // still has to pass the length check above.
                if (features >= MAX)
                {
                    names = new string[features];
                    for (int i = 0; i < features; ++i)
                    {
                        names[i] = "F" + i;
                    }
                }
                else
                {
                    // Cloning stops later edits to the caller's array from reaching the stored
                    // names.
                    names = (string[])value.Clone();
                }
            }
        }
        /// <summary>
        /// Not used yet.
        /// </summary>
        public bool Active
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }
        public String Description
        {
            get
            {
                return "A format that taks a Matrix - good for deployment.";
            }
        }
        /// <summary>
        /// Not used yet.
        /// </summary>
        public IEnumerable<DataUnit> Dependencies
        {
            get
            {
                // Returns null rather than an empty sequence.
                return null;
            }
        }

        public string Name
        {
            get
            {
                return "Matrix Input Format";
            }
        }
        /// <summary>
        /// Loads a MatrixInputFormat from xml
        /// </summary>
        public override void FromXml(XmlDocument xml)
        {
            // If the base XML fails to load, a console message is written and loading goes on with
            // this class's own fields.
            try
            {
                base.FromXml(XMLProducer.ExtractBaseXML(xml));
            }
            catch
            {
                Console.WriteLine("Can't load base class XML. Sorry.");
            }

            try
            {
                // The element name "Fetures" must match the one ToXml writes, or the feature count
                // is not read.
                XmlNode n = XMLProducer.RootNode(xml);
                // features is overwritten directly, without the Features setter, so names are not
                // regenerated here; the branch below rebuilds them.
                Maths.Integer.TryParse(n.SelectSingleNode("Fetures").InnerText, out this.features);
                // A missing or unparsable SetType leaves the current set unchanged.
                try
                {
                    this.set = XMLProducer.ParseEnum<SetType>(n.SelectSingleNode("SetType").InnerText);
                }
                catch
                {
                }
                // Mirrors the Names setter: at or above MAX, stored names are ignored and F0…Fn-1
                // are generated.
                if (features >= MAX)
                {
                    names = new string[features];
                    for (int i = 0; i < features; ++i)
                    {
                        names[i] = "F" + i;
                    }
                }
                else
                {
                    // Slots with no matching Names element stay null.
                    names = new string[features];
                    int c;
                    foreach (XmlNode node in n.SelectNodes("Names"))
                    {
                        // Each Names element's "no" attribute is its array index. An index outside
                        // 0..features-1 throws into the outer catch, which ends loading with only
                        // the earlier names filled in.
                        if (Maths.Integer.TryParse(node.Attributes["no"].Value, out c))
                            names[c] = node.InnerText;
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Builds an Xml doc of this input format.
        /// </summary>
        public override System.Xml.XmlDocument ToXml()
        {
            // The XML is keyed by this object's guid and type, so FromXml on the same document
            // restores the same kind of object.
            XMLProducer xml = new XMLProducer(guid, typeof(MatrixInputFormat), true);
            xml.EncloseBaseXML(base.ToXml());
            xml.WriteElementString("Fetures", this.features.ToString());
            xml.WriteElementString("SetType", this.set.ToString());

            // Every name is written, including those generated above MAX, though FromXml
            // regenerates those instead of reading them.
            if (this.names != null)
                for (int i = 0; i < names.Length; ++i)
                {
                    // The "no" attribute records the index that FromXml uses to put each name back
                    // in place.
                    xml.WriteElementStringWithAtrib("Names", names[i], "no", "" + i);
                }
            return xml.Close();
        }
    }
}
//iLibrary

namespace Jaltavan.Maths
{
    /// <summary>
    /// Handles histogram for a matrix on a feature by feature basis.
    /// </summary>
    public class MatrixHistogram
    {
        /// <summary>
        /// One generator is shared by all calls to Equalize for its random row choices.
        /// </summary>
        static Random rand = new Random();
        private Matrix m;
        private SingleHistogram[] histograms;
        /// <summary>
        /// CalcHistogram uses the value current at the time it runs; changing Bins later doesn't
        /// rebuild existing histograms.
        /// </summary>
        private int bins = 1024;

        public MatrixHistogram(Matrix m)
        {
            this.m = m;
        }

        public int Bins
        {
            get { return bins; }
            set { bins = value; }
        }

        public SingleHistogram[] Histograms
        {
            get { return histograms; }
            set { histograms = value; }
        }

        public void CalcHistogram()
        {
            // Replaces any earlier histograms with one per column of the matrix given to the
            // constructor.
            histograms = new SingleHistogram[this.m.Columns];
            for (int i = 0; i < this.m.Columns; ++i)
            {
                histograms[i] = new SingleHistogram(bins, this.m[false, i].Data);
            }
        }

        /// <summary>
        /// scans through every elment and find those with a bin population that
        /// is lower then input "limit"
        /// <param name="data">A data-matrix</param>
        /// <param name="limit">Bin population limit</param>
        public static Matrix Limit(Matrix data, int limit, int bins)
        {
            // A fresh histogram of the data is built on each call, with the requested bin count.
            MatrixHistogram mh = new MatrixHistogram(data);
            mh.bins = bins;
            mh.CalcHistogram();
            List<int> removelist = new List<int>();
            for (int x = 0; x < data.Columns; ++x)
            {
                for (int y = 0; y < data.Rows; ++y)
                {
                    // A row is marked when its value in this column falls in a bin holding fewer
                    // than limit values. One sparse column is enough to drop the whole row.
                    if (mh.Histograms[x].Count(mh.Histograms[x].FindBin(data[y, x])) < limit)
                    {
                        removelist.Add(y);
                    }
                }
            }
            // A row can be marked once per column, so duplicates are removed before dropping.
            // Example: removelist {4, 7, 4} becomes filter {4, 7}.
            List<int> filter = new List<int>();
            for (int x = 0; x < removelist.Count; ++x)
            {
                if (filter.IndexOf(removelist[x]) == -1)
                {
                    filter.Add(removelist[x]);
                }
            }
            // The remaining rows are returned as a new matrix from Matrix.DropRows.
            return Matrix.DropRows(data, filter.ToArray());
        }


        /// <summary>
        /// Equalizes a single feature in a dataset.
        /// </summary>
        /// <param name="data">A dataset</param>
        /// <param name="feature">The feature it equalize.</param>
        /// <param name="bins">Number of bins</param>
        /// <param name="constantSize">True is every bin should have the same size</param>
        /// <returns></returns>
        public static Matrix Equalize(Matrix data, int feature, int bins, bool constantSize)
        {
            MatrixHistogram mh = new MatrixHistogram(data);
            mh.bins = bins;
            mh.CalcHistogram();
            SingleHistogram sh = mh.Histograms[feature];
            // Row indexes are grouped by the bin their value in the chosen feature falls into;
            // only that feature's histogram is used.
            List<int>[] binnedRowIdx = new List<int>[bins];
            for (int i = 0; i < data.Rows; ++i)
            {
                int whichBin = sh.FindBin(data[i, feature]);
                if (binnedRowIdx[whichBin] == null)
                {
                    binnedRowIdx[whichBin] = new List<int>();
                }
                binnedRowIdx[whichBin].Add(i);
            }
            // Bins that received no rows get empty lists so the loops below can treat every slot
            // alike, and the largest bin size is found along the way.
            int max = 0;
            for (int i = 0; i < binnedRowIdx.Length; ++i)
            {
                if (binnedRowIdx[i] == null)
                {
                    binnedRowIdx[i] = new List<int>();
                }
                if (binnedRowIdx[i].Count > max)
                {
                    max = binnedRowIdx[i].Count;
                }
            }
            // By default every bin that has rows is brought to the size of the largest bin. With
            // constantSize the target is the row count divided by the number of non-empty bins,
            // with the remainder dropped. Example: bin sizes 5, 2, 0 give 5, 5, 0 (10 rows) by
            // default, or 7 / 2 = 3, so 3, 3, 0 (6 rows) with constantSize.
            int limit = max;
            if (constantSize)
            {
                limit = data.Rows / sh.NumNonZeroBins();
            }
            for (int i = 0; i < binnedRowIdx.Length; ++i)
            {
                // Empty bins stay empty, because there is no row to duplicate.
                if (binnedRowIdx[i].Count > 0)
                {
                    // Oversized bins lose randomly chosen row indexes until they reach the target.
                    while (binnedRowIdx[i].Count > limit)
                    {
                        binnedRowIdx[i].RemoveAt(rand.Next(0, binnedRowIdx[i].Count));
                    }
                    // Undersized bins gain copies of randomly chosen indexes already in the bin,
                    // so the same row can appear several times in the result.
                    while (binnedRowIdx[i].Count < limit)
                    {
                        binnedRowIdx[i].Add(binnedRowIdx[i][rand.Next(0, binnedRowIdx[i].Count)]);
                    }
                }
            }
            // Starts from an empty matrix with the source's column count so each bin's rows can be
            // appended.
            Matrix re = new Matrix(0, data.Columns);
            for (int i = 0; i < binnedRowIdx.Length; ++i)
            {
                // Rows come out grouped by bin in bin order, not in their original order.
                re = re.Concat(false, data[true, binnedRowIdx[i].ToArray()]);
            }
            return re;
        }

        private static Matrix Scale(Matrix data, double min, double max)
        {
            for (int i = 0; i < data.Columns; ++i)
            {

                Matrix f = data[false, i];
                double fmin = f.Min();
                double fmax = f.Max();
                // Each column is mapped linearly so its minimum becomes min and its maximum
                // becomes max. Example: column [2, 4, 6] with min 0 and max 1 becomes [0, 0.5, 1].
                if (fmax != fmin)
                {
                    f = (f - fmin) * ((max - min) / (fmax - fmin)) + min;
                }
                else
                {
                    // A constant column has no range to stretch, so every value is set to the
                    // midpoint of min and max.
                    f = f.Fill((min + max) / 2);
                }
                // The scaled column is written back into the matrix that was passed in, and that
                // same matrix is returned.
                data[false, i] = f;
            }
            return data;
        }
    }
}
//iLibrary

namespace Jaltavan.Core
{

    /// <summary>
    /// Very generic library class 
    /// </summary>
    /// <typeparam name="T">Anything that logically beomes one library. Will
    /// usually be an interface, but it doesn't have to be.</typeparam>
    public class BasicLibrary<T> : IEnumerable<T> where T : NamedItem
    {

        #region Fields

        /// <summary>
        /// Holds prototype items; lookup methods return copies made by GetNewInstance, while the
        /// indexers and enumerators return the stored objects themselves.
        /// </summary>
        protected List<T> library = new List<T>();
        /// <summary>
        /// Compared with each item's Type.FullName in GetDefault.
        /// </summary>
        protected String defaultclass = "";

        #endregion

        #region Constructors

        /// <summary>
        /// Construcor
        /// </summary>
        public BasicLibrary()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="types">List of types. These will be instanciated 
        /// and added to the library</param>
        public BasicLibrary(Type[] types)
            : this(types, "")
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="types">List of types. These will be instanciated 
        /// and added to the library</param>
        /// <param name="defaultClassName">Class name of the default ruleset</param>
        public BasicLibrary(Type[] types, String defaultClassName)
        {
            LoadItems(types, defaultClassName);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="types">List of types. These will be instanciated 
        /// and added to the library</param>
        /// <param name="defaultType">The default type</param>
        public BasicLibrary(Type[] types, Type defaultType)
        {
            // The default type is instantiated separately only when TypeHolder.LoadedTypes does
            // not already list it. This constructor does not add it to that list.
            this.LoadItems(types, defaultType.FullName);
            if (!TypeHolder.LoadedTypes.Contains(defaultType))
            {
                this.library.Add(this.GetInstance(defaultType));
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="instances">Our new library will have these items.</param>
        public BasicLibrary(T[] instances) : this(instances, "") { }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="instances">Our new library will have these items.</param>
        /// <param name="defaultClassName">Class name of the default ruleset</param>
        public BasicLibrary(T[] instances, String defaultClassName)
        {
            LoadItems(instances, defaultClassName);
        }


        #endregion

        #region Methods

        /// <summary>
        /// Loads items into the library.
        /// </summary>
        /// <param name="types">List of types.</param>
        /// <param name="defaultClassName">Name of the default type</param>
        public void LoadItems(Type[] types, String defaultClassName)
        {
            // Replaces the whole contents and the default class name.
            this.library.Clear();
            this.defaultclass = defaultClassName;
            for (int i = 0; i < types.Length; ++i)
            {
                this.library.Add(GetInstance(types[i]));
            }
        }

        /// <summary>
        /// Loads items into the library
        /// </summary>
        /// <param name="types">List of types.</param>
        public void LoadItems(Type[] types)
        {
            // Replaces the contents but keeps the current default class name.
            this.library.Clear();
            for (int i = 0; i < types.Length; ++i)
            {
                this.library.Add(GetInstance(types[i]));
            }
        }

        public T[] ToArray()
        {
            return library.ToArray();
        }

        /// <summary>
        /// Loads items into the library.
        /// </summary>
        /// <param name="instances">Array of instances.</param>
        /// <param name="defaultClassName">Name of the default type</param>
        public void LoadItems(T[] instances, String defaultClassName)
        {
            this.library.Clear();
            this.defaultclass = defaultClassName;
            for (int i = 0; i < instances.Length; ++i)
            {
                // Stores copies, so later changes to the caller's instances don't reach the
                // library.
                this.library.Add(this.GetNewInstance(instances[i]));
            }
        }

        public void LoadItems<S>(S[] instances, string defaultClassName) where S : T
        {
            // Unlike the other overloads this does not clear first: the copies are appended to
            // what is already stored.
            for (int i = 0; i < instances.Length; ++i)
            {
                this.library.Add(this.GetNewInstance(instances[i]));
            }
            // Afterwards only items of type S remain, both earlier ones and the new copies.
            this.Clear<S>();
        }

        public void Clear<S>() where S : T
        {
            // Items are gathered first and removed afterwards because removing from a List while a
            // foreach walks it throws InvalidOperationException.
            List<T> removelist = new List<T>();
            foreach (T item in library)
            {
                if (!(item is S))
                {
                    removelist.Add(item);
                }
            }
            for (int i = 0; i < removelist.Count; ++i) library.Remove(removelist[i]);
            removelist.Clear();
        }

        /// <summary>
        /// Adds an instance of the class type to the library.
        /// </summary>
        /// <param name="type">System.Type</param>
        public void Add(Type type)
        {
            this.library.Add(GetInstance(type));
            // Besides storing an instance, the type is registered in TypeHolder.LoadedTypes if it
            // isn't there yet, so TypeHolder lookups can find it.
            if (!TypeHolder.LoadedTypes.Contains(type))
            {
                TypeHolder.LoadedTypes.Add(type);
            }
        }

        /// <summary>
        /// Adds an array of instance of the class types to the library.
        /// </summary>
        /// <param name="types">System.Type[]</param>
        public void Add(Type[] types)
        {
            for (int i = 0; i < types.Length; ++i)
            {
                this.library.Add(GetInstance(types[i]));
                if (!TypeHolder.LoadedTypes.Contains(types[i]))
                {
                    TypeHolder.LoadedTypes.Add(types[i]);
                }
            }
        }

        /// <summary>
        /// Clears Library.
        /// </summary>
        public void Clear()
        {
            this.library.Clear();
        }

        /// <summary>
        /// Creates a new instance of the type
        /// </summary>
        public T GetInstance(Type objType)
        {
            // If creation fails, for example because the type has no public parameterless
            // constructor, the exception is written to the console and default(T) is returned.
            T instance = default(T);

            try
            {
                instance = (T)Activator.CreateInstance(objType);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return instance;
        }

        public Type[] GetLibTypes()
        {
            List<Type> re = new List<Type>();
            foreach (T item in library)
            {
                re.Add(item.GetType());
            }
            return re.ToArray();
        }

        public T GetNewInstance(T oldinstance)
        {
            // Items that implement GClonable<T> copy their own state through GClone. Any other
            // item is replaced by a new instance of its type made with its parameterless
            // constructor, so its current state is not carried over.
            if (oldinstance is GClonable<T>)
            {
                return (oldinstance as GClonable<T>).GClone();
            }
            else
                return GetInstance(oldinstance.GetType());
        }

        /// <summary>
        /// Gets an object from the library. If the library does not contain an 
        /// object of type matching objType, a null object is returned.
        /// </summary>
        /// <param name="classname">Full classname of the object. 
        /// e.g. "Jaltavan.Nodis.KohonenLearning"</param>
        public T GetInstance(String classname)
        {
            if (library.Count == 0)
            {
                return default(T);
            }

            // The class name is resolved through TypeHolder, so a type unknown there yields
            // default(T) even when a matching item is stored.
            Type type = TypeHolder.GetType(classname);
            if (type == null)
            {
                return default(T);
            }

            // An exact type match is searched first, then the first stored subclass. Example: with
            // [Derived, Base] stored, asking for Base returns a copy of Base, even though Derived
            // comes first.
            for (int i = 0; i < library.Count; ++i)
            {
                if (this.library[i].GetType() == type)
                {
                    return this.GetNewInstance(library[i]);
                }
            }
            for (int i = 0; i < library.Count; ++i)
            {
                if (this.library[i].GetType().IsSubclassOf(type))
                {
                    return this.GetNewInstance(library[i]);
                }
            }
            return default(T);
        }

        /// <summary>
        /// Gets a clone of an item with a certain name. 
        /// </summary>
        /// <param name="name">Name of the type.</param>
        public T GetInstanceByName(String name)
        {
            if (library.Count == 0)
            {
                return default(T);
            }
            // Name matching uses string.Equals, which is exact and case-sensitive.
            for (int i = 0; i < library.Count; ++i)
            {
                if (this.library[i].Name.Equals(name))
                {
                    return this.GetNewInstance(library[i]);
                }
            }
            return default(T);
        }

        /// <summary>
        /// Returns the object declared as default in this library.
        /// </summary>
        public T GetDefault()
        {
            if (library.Count == 0)
            {
                return default(T);
            }

            foreach (T nmd in library)
            {
                // The default is matched by full type name, such as "Namespace.Class", not by the
                // item's Name.
                if (nmd.GetType().FullName == defaultclass)
                {
                    return this.GetNewInstance(nmd);
                }
            }
            // With no match, a copy of the first stored item is returned; only an empty library
            // yields default(T).
            return this.GetNewInstance(library[0]);
        }

        public String GetName(Type t)
        {
            // Only an exact type match counts here, and a type not in the library yields an empty
            // string.
            foreach (T nmd in library)
            {
                if (nmd.GetType() == t)
                {
                    return nmd.Name;
                }
            }
            return "";
        }
        #endregion

        #region Properties

        public String DefaultClassName
        {
            get { return defaultclass; }
            set { defaultclass = value; }
        }
        #endregion
        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            // Count is read again on each step, so items added during enumeration are also
            // yielded, unlike the non-generic enumerator below.
            for (int i = 0; i < library.Count; ++i)
            {
                yield return library[i];
            }
        }

        #endregion

        #region indexer
        public T this[int index]
        {
            // Returns or replaces the stored prototype itself, not a copy.
            get { return this.library[index]; }
            set { library[index] = value; }
        }
        public T this[String name]
        {
            get
            {
                // Uses == on the names and returns the first stored item with that name, not a
                // copy.
                for (int i = 0; i < library.Count; ++i)
                {
                    if (this.library[i].Name == name)
                        return library[i];
                }
                return default(T);
            
            }
        }
        #endregion

        #region IEnumerable Members
        public int Length { get { return library.Count; } }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
 	        // List's own enumerator throws if the library changes during enumeration.
 	        return library.GetEnumerator();
        }

        #endregion
    }
    //BasicLibrary

    public static class SysLib
    {

        #region "Library Declarations"
        /// <summary>
        /// Each library starts empty, so GetLibrary returns an empty library, not null, before
        /// InitLib has run.
        /// </summary>
        public static CompatiblesqueLibrary<UpdateRule> UpdateRuleLib = new CompatiblesqueLibrary<UpdateRule>();
        public static CompatiblesqueLibrary<Propagator> PropagatorLib = new CompatiblesqueLibrary<Propagator>();
        public static BasicLibrary<Function> FunctionLib = new BasicLibrary<Function>();
        public static BasicLibrary<ErrorMetric> ErrorMetricLib = new BasicLibrary<ErrorMetric>();
        public static BasicLibrary<ControlSystem> ControlSystemLib = new BasicLibrary<ControlSystem>();
        public static BasicLibrary<IOFormat> IOFormatLib = new BasicLibrary<IOFormat>();
        public static BasicLibrary<InputFormat> InputFormatLib = new BasicLibrary<InputFormat>();
        public static BasicLibrary<OutputFormat> OutputFormatLib = new BasicLibrary<OutputFormat>();
        public static BasicLibrary<NeighborhoodFunction> NFLib = new BasicLibrary<NeighborhoodFunction>();
        public static BasicLibrary<UnitFilter> UnitFilterLib = new BasicLibrary<UnitFilter>();
        #endregion

        /// <summary>
        /// Set by InitLib, and writable from outside through IsLoaded; InitLib does not check it
        /// before running.
        /// </summary>
        static bool isLoaded = false;



        static SysLib()
        {
            try
            {
                // The "$SOLUTIONDIR$" key is given the directory of the calling assembly and then
                // that of this assembly. Any failure, such as a module without a file path, is
                // ignored.
                PathConverter.SetPath(
                    "$SOLUTIONDIR$",
                    System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetCallingAssembly().ManifestModule.FullyQualifiedName));
                PathConverter.SetPath(
                    "$SOLUTIONDIR$",
                    System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.FullyQualifiedName));
            }
            catch
            {
            }
        }

        public static void InitLib()
        {
            // Built-in types are registered before the libraries are built, so that the
            // TypeHolder.GetTypes calls below include them.
            TypeHolder.LoadedTypes.Add(typeof(BlockPropagator));
            TypeHolder.LoadedTypes.Add(typeof(NoUpdateRule));
            TypeHolder.LoadedTypes.Add(typeof(NoInterpolator));
            TypeHolder.LoadedTypes.Add(typeof(Interpolator));
            TypeHolder.LoadedTypes.Add(typeof(NoInterpolatorPropagator));
            TypeHolder.LoadedTypes.Add(typeof(InterpolatorPropagator));
            TypeHolder.LoadedTypes.Add(typeof(SentinellFormat));
            TypeHolder.LoadedTypes.Add(typeof(DataUnitRefFormat));
            TypeHolder.LoadedTypes.Add(typeof(MatrixInputFormat));
            TypeHolder.LoadedTypes.Add(typeof(FilterFrame));

            // Update rules and propagators get a default type, NoUpdateRule and BlockPropagator;
            // the other libraries are built without one.
            UpdateRuleLib = new CompatiblesqueLibrary<UpdateRule>(TypeHolder.GetTypes(typeof(UpdateRule)), new NoUpdateRule().GetType());
            PropagatorLib = new CompatiblesqueLibrary<Propagator>(TypeHolder.GetTypes(typeof(Propagator)), new BlockPropagator().GetType());
            FunctionLib = new BasicLibrary<Function>(TypeHolder.GetTypes(typeof(Function)));
            ErrorMetricLib = new BasicLibrary<ErrorMetric>(TypeHolder.GetTypes(typeof(ErrorMetric)));
            ControlSystemLib = new BasicLibrary<ControlSystem>(TypeHolder.GetTypes(typeof(ControlSystem)));
            IOFormatLib = new BasicLibrary<IOFormat>(TypeHolder.GetTypes(typeof(IOFormat)));
            InputFormatLib = new BasicLibrary<InputFormat>(TypeHolder.GetTypes(typeof(InputFormat)));
            OutputFormatLib = new BasicLibrary<OutputFormat>(TypeHolder.GetTypes(typeof(OutputFormat)));
            NFLib = new BasicLibrary<NeighborhoodFunction>(TypeHolder.GetTypes(typeof(NeighborhoodFunction)));
            UnitFilterLib = new BasicLibrary<UnitFilter>(TypeHolder.GetTypes(typeof(UnitFilter)));

            // IsLoaded becomes true before SignalArrayFormat is added, so it is already true while
            // that addition runs.
            isLoaded = true;

            // SignalArrayFormat is added only to IOFormatLib, after that library has been built,
            // and is registered in TypeHolder.LoadedTypes by Add.
            IOFormatLib.Add(typeof(Jaltavan.Data.SignalArrayFormat));

        }
        /// <summary>
        /// Gets the library with objects of type T. Such a library must be defined in SysLib.
        /// </summary>
        public static BasicLibrary<T> GetLibrary<T>() where T : NamedItem
        {
            // Only these ten types are mapped. Any other T yields null.
            if (typeof(T) == typeof(UpdateRule))
                return UpdateRuleLib as BasicLibrary<T>;
            // The "as" cast returns null if the stored library is not a BasicLibrary<T>.
            if (typeof(T) == typeof(Propagator))
                return PropagatorLib as BasicLibrary<T>;
            if (typeof(T) == typeof(Function))
                return FunctionLib as BasicLibrary<T>;
            if (typeof(T) == typeof(ErrorMetric))
                return ErrorMetricLib as BasicLibrary<T>;
            if (typeof(T) == typeof(ControlSystem))
                return ControlSystemLib as BasicLibrary<T>;
            if (typeof(T) == typeof(IOFormat))
                return IOFormatLib as BasicLibrary<T>;
            if (typeof(T) == typeof(NeighborhoodFunction))
                return NFLib as BasicLibrary<T>;
            if (typeof(T) == typeof(UnitFilter))
                return UnitFilterLib as BasicLibrary<T>;
            if (typeof(T) == typeof(InputFormat))
                return InputFormatLib as BasicLibrary<T>;
            if (typeof(T) == typeof(OutputFormat))
                return OutputFormatLib as BasicLibrary<T>;
            return null;
        }

        /// <summary>
        /// Returns true if the libraries in SysLib are loaded.
        /// </summary>
        public static bool IsLoaded
        {
            // Reports only the flag; it does not check that the libraries hold anything.
            get { return SysLib.isLoaded; }
            set { SysLib.isLoaded = value; }
        }
    }
}
//iLibrary
