/*
 * Lets a user push chosen input values through one data source of a hosted structure and read what
 * a named component emits in response. Probe resolves the source and component by name. InfuseData
 * pauses the structure, freezes updates and pins one epoch as Validate. It overrides the chosen
 * source with the given row and every other source with a placeholder or a remembered row, steps
 * that epoch, and then clears every override. ReadProbe reads the component's signal and, when the
 * component feeds a terminator, tries to undo the source's scaling. AttachTo must run first,
 * because every helper reads the host field.
 */
using System;
using System.Collections.Generic;
using Jaltavan.Core;
using System.Windows.Forms;
using Jaltavan.Maths;
using System.Drawing;
using Jaltavan.Learning;
using System.ComponentModel;

namespace Jaltavan.Plugins.PostProcessing
{
    /// <summary>
    /// Plugin that runs single pinned epochs on the attached structure with overridden inputs; its
    /// GUI is built lazily through Control and calls back into the internal members.
    /// </summary>
    public class ProbeBase : Atom, PostProcessor, IconProvider, IPlugin
    {
        /// <summary>
        /// Built on the first read of Control; Probe reloads it after a failed probe.
        /// </summary>
        private ProbeGUI gui;
        /// <summary>
        /// Null until AttachTo stores the structure that every search and lookup below works on.
        /// </summary>
        private Structure host;
        /// <summary>
        /// Last row infused into each data source, keyed by GUID. OverrideRest replays these rows
        /// for the sources not being probed, so earlier choices carry over from one probe to the
        /// next.
        /// </summary>
        internal Dictionary<string, NamedSignal> overrideData;
        /// <summary>
        /// True while a failed probe is reloading the GUI, so a nested failure does not start
        /// another reload.
        /// </summary>
        private bool insider;

        internal DataSource[] FindSources(Structure s)
        {
            return StructureProcessor.Search<DataSource>(s);
        }

        private void InfuseData(DataSource d, NamedSignal data, Structure st)
        {
            // The update flag is saved so the finally block can restore it whether or not the
            // epoch succeeds.
            bool tmpDynamicFrozen = ((ControlSystem)st.ControlSystem).NoUpdate;
            ((ControlSystem)st.ControlSystem).NoUpdate = true;
            try
            {
                // Epochs are stepped by hand here, so the structure is paused first; an already
                // paused one is left alone.
                if (!((ControlSystem)st.ControlSystem).Paused)
                {
                    st.Pause();
                }

                // An unfinished epoch is completed first, so the pinned Validate epoch starts at
                // an epoch boundary and runs entirely on the overridden data.
                if (!((ControlSystem)st.ControlSystem).EpochCompleted)
                {
                    ((Helmsman)st.ControlSystem).StepEpoch();
                }

                ((ControlSystem)st.ControlSystem).PinnNextEpochAs(Jaltavan.Data.SetType.Validate);
                // The chosen source gets the caller's row.
                d.Override(data);

                if (overrideData == null)
                {
                    overrideData = new Dictionary<string, NamedSignal>();
                }

                // The row is stored only after Override is called, so a row that makes Override
                // throw is not replayed for later probes.
                overrideData[d.GUID] = data;

                // All other sources are overridden before the pinned epoch is stepped, so every
                // input of the structure is fixed for this one epoch.
                OverrideRest(d);
                ((Helmsman)st.ControlSystem).StepEpoch();
            }
            finally
            {
                // Overrides are removed right after the single epoch, or a failed step, so that
                // normal data returns.
                d.TurnOffOverride();
                // Clears overrides on every source in the host, including those set by
                // OverrideRest.
                TurnOffOverride();
                // The structure is left paused after the probe.
                st.Pause();
                ((ControlSystem)st.ControlSystem).NoUpdate = tmpDynamicFrozen; 
            }
        }

        private void TurnOffOverride()
        {
            DataSource[] sources = StructureProcessor.Search<DataSource>(host);

            foreach (DataSource s in sources)
            {
                s.TurnOffOverride();
            }
        }

        /// <summary>
        /// Gives each source other than d an override. A source with a row stored in overrideData
        /// gets that row; any other source gets a new 1 by n matrix named with its n kept features,
        /// so a source with 3 kept features gets a 1 by 3 row. This method reads overrideData,
        /// which InfuseData creates before calling it.
        /// </summary>
        private void OverrideRest(DataSource d)
        {
            DataSource[] sources = StructureProcessor.Search<DataSource>(host);
            foreach (DataSource s in sources)
            {
                if (s != d)
                {
                    int features = s.KeeptFeatures.Count;
                    Matrix data = new Matrix(1, features);
                    NamedSignal ns = new NamedSignal(data, s.KeeptFeatures.GetNames());

                    if (overrideData.ContainsKey(s.GUID))
                    {
                        ns = overrideData[s.GUID];
                    }

                    s.Override(ns);
                }
            }
        }

        private Signal[] ReadProbe(string probe)
        {
            GPlugBox box = host.GetPlugBox(probe);
            // The named component has to be a SignalEmitter; otherwise lastly is null, the next
            // call throws, and Probe's catch handles it.
            SignalEmitter lastly = box.Component as SignalEmitter;
            Signal[] ret = lastly.GetSignal();
            ret = TryAutoUnstage(ret, box);
            return ret;
        }

        /// <summary>
        /// For each output port i, when the probe reaches a terminator, this finds the data source
        /// wired to the same terminator on port i and applies InvertOperation with that source's
        /// stored column operators to data[i].Data. If several sources match, the last one found is
        /// used. Any exception stops the loop and leaves the data as it stood at that point.
        /// </summary>
        private Signal[] TryAutoUnstage(Signal[] data, GPlugBox probe)
        {
            try
            {
                for (int i = 0; i < data.Length; i++)
                {
                    // check if probe is connected to a terminator, if so check if any of the stagers...
                    if (StructureProcessor.IsConnected(probe, typeof(Jaltavan.Learning.Terminator), host))
                    {
                        // Every terminator in the host is tried, because the probe may reach
                        // different terminators on different ports.
                        List<GPlugBox> terminators = new List<GPlugBox>(StructureProcessor.Search(host, typeof(Jaltavan.Learning.Terminator)));

                        DataSource theDataSource = null;

                        foreach (GPlugBox f in terminators)
                        {
                            if (StructureProcessor.IsConnected(probe, f, i))
                            {
                                List<GPlugBox> ds = new List<GPlugBox>(StructureProcessor.Search(host, typeof(DataSource)));
                                foreach (GPlugBox s in ds)
                                {
                                    if (StructureProcessor.IsConnected(s, f, i))
                                    {
                                        theDataSource = s.Component as DataSource;
                                    }
                                }
                            }
                        }

                        if (theDataSource != null)
                        {
                            // Only the first operator set stored under the source GUID is used.
                            InvertableColumnOperatorInfo[] infos = Context.ScaleDepot[theDataSource.GUID][0];
                            MatrixOperator.InvertOperation(data[i].Data, infos);
                        }

                    }
                }
            }
            catch
            {
            }

            // Returned even if unstaging failed part way, so the caller still gets the raw signal.
            return data;
        }

        /// <summary>
        /// Main call from the GUI. It infuses data into the named source, runs one epoch and reads
        /// the named component. On any failure the GUI is reloaded once and an empty array is
        /// returned.
        /// </summary>
        internal Signal[] Probe(string dataSource, string component, NamedSignal data)
        {
            try
            {
                GPlugBox compBox = host.GetPlugBox(component);
                object ocomp = compBox.Component;
                DataSource dsrc = host.GetPlugBox(dataSource).Component as DataSource;

                InfuseData(dsrc, data, host);
                return ReadProbe(component);
                
            }
            catch
            {
                if (!insider)
                {
                    insider = true;
                    gui.Reload();
                    insider = false;
                }
                return new Signal[0];

            }
        }

        /// <summary>
        /// Builds one signal per entry of compOut, each with data.Rows rows and compOut[i] columns.
        /// For each row, acc is the sum over input columns c of cosh(x / (c + 1)), and output
        /// column c gets acc times sin(c + 1). For example, the row [0, 0] gives acc = 1 + 1 = 2,
        /// so output column 0 is 2·sin 1.
        /// </summary>
        private Signal[] GetFakeSignal(NamedSignal data, int[] dsOut, int[] compOut)
        {
            Signal[] retval = new Signal[compOut.Length];

            for (int i = 0; i < compOut.Length; i++)
            {
                retval[i] = new Signal(data.Rows, compOut[i]);
                for (int r = 0; r < data.Rows; r++)
                {
                    double acc = 0;
                    for (int c = 0; c < data.Columns; c++)
                    {
                        acc += Math.Cosh(data.Data[r, c] / (c + 1));
                    }
                    for (int c = 0; c < compOut[i]; c++)
                    {
                        Matrix matr = retval[i].Data;
                        matr[r, c] = acc * Math.Sin(c + 1);
                        // The signal is rebuilt from the same matrix after each cell is written.
                        retval[i] = new Signal(matr);
                    }
                }
            }

            return retval;
        }


        internal string[] GetInputFeatures(string dataSource)
        {
            return GetInputFeatures(GetDataSource(dataSource));
        }

        /// <summary>
        /// Returns null when the named component is not a DataSource.
        /// </summary>
        private DataSource GetDataSource(string dataSource)
        {
            GPlugBox dataSourceBox = host.GetPlugBox(dataSource);
            DataSource dSource = dataSourceBox.Component as DataSource;
            return dSource;
        }

        internal Matrix GetFeatureLimits(string dataSource)
        {
            return GetFeatureLimits(GetDataSource(dataSource));
        }

        /// <summary>
        /// Builds a two-row column of limits for each kept feature. A normalized feature gets mean
        /// ± 3 stdv, so mean 10 and stdv 2 give [4, 16]. A scaled feature gets its input minimum
        /// and maximum. A feature with any other action keeps the values of a new Matrix. The
        /// columns are then joined with Matrix.Concat in kept-feature order.
        /// </summary>
        internal Matrix GetFeatureLimits(DataSource source)
        {
            List<Matrix> limits = new List<Matrix>();

            foreach (Jaltavan.Data.ColumnInfo f in source.KeeptFeatures)
            {
                Matrix m = new Matrix(2, 1);
                if (source.GetAction(f) == DataSource.Action.Normalize)
                {
                    Jaltavan.Maths.NormalizeInfo ni = source.GetNormal(f);
                    double stdv = ni.Stdv;
                    double mean = ni.Mean;
                    m[0, 0] = mean - 3 * stdv;
                    m[1, 0] = mean + 3 * stdv;
                }

                if (source.GetAction(f) == DataSource.Action.Scale)
                {
                    Jaltavan.Maths.ScaleInfo si = source.GetScale(f);
                    m[0, 0] = si.MinIn;
                    m[1, 0] = si.MaxIn;
                }

                limits.Add(m);
            }

            return Matrix.Concat(true, limits.ToArray());
        }


        /// <summary>
        /// Kept features are empty until an epoch has run, so one epoch is stepped when they are
        /// null. That step uses whatever pinning and update state the caller set, as InitSystem
        /// does.
        /// </summary>
        internal string[] GetInputFeatures(DataSource src)
        {
            // this should only be called when the helmsman is available
            List<string> ins = new List<string>();

            if (src.KeeptFeatures == null)
            {
                ((Helmsman)host.ControlSystem).StepEpoch();
            }

            foreach (Jaltavan.Data.ColumnInfo ci in src.KeeptFeatures)
            {
                ins.Add(ci.Name);
            }

            return ins.ToArray();
        }

        /// <summary>
        /// When the component feeds a terminator, the output names are the kept feature names of
        /// the data source wired to that terminator, with the last match winning in both searches.
        /// If there is no such source, or any step throws, names are generated from the component's
        /// first signal instead.
        /// </summary>
        internal string[] GetOutputFeatures(string component, int port)
        {
            GPlugBox compBox = host.GetPlugBox(component);

            // figure out if connected to a terminator
            try
            {
                if (StructureProcessor.IsConnected(compBox, typeof(Jaltavan.Learning.Terminator), host))
                {
                    GPlugBox[] terminators = StructureProcessor.Search(host, typeof(Jaltavan.Learning.Terminator));
                    GPlugBox theTerminator = null;
                    foreach (GPlugBox f in terminators)
                    {
                        if (StructureProcessor.IsConnected(compBox, f))
                        {
                            theTerminator = f;
                        }
                    }

                    if (theTerminator != null)
                    {
                        GPlugBox[] datasources = StructureProcessor.Search(host, typeof(DataSource));
                        GPlugBox theDataSource = null;
                        foreach (GPlugBox f in datasources)
                        {
                            if (StructureProcessor.IsConnected(f, theTerminator))
                            {
                                theDataSource = f;
                            }
                        }

                        if (theDataSource != null)
                        {
                            DataSource dSource = (DataSource)((Box)theDataSource).Component;
                            List<string> ins = new List<string>();
                            
                            // Kept features are filled by one epoch if they are still missing, as
                            // in GetInputFeatures.
                            if (dSource.KeeptFeatures == null)
                            {
                                ((Helmsman)host.ControlSystem).StepEpoch();
                            }
                            
                            foreach (Jaltavan.Data.ColumnInfo ci in dSource.KeeptFeatures)
                            {
                                ins.Add(ci.Name);
                            }

                            return ins.ToArray();
                        }
                    }

                }
            }
            catch
            {

            }

            // Fallback names: one for each column of the first signal, so a 3-column signal gives
            // Feature0, Feature1 and Feature2.
            SignalEmitter lastly = ((Box)compBox).Component as SignalEmitter;

            int out1 = lastly.GetSignal()[0].Columns;

            string[] names = new string[out1];
            for (int i = 0; i < out1; i++)
            {
                names[i] = "Feature" + i;
            }

            return names;
        }

        /// <summary>
        /// An epoch is stepped first so that the source's kept features are filled before they are
        /// read. As in InfuseData it runs with updates frozen and pinned as Validate, so the weights
        /// and the epoch count stay as they were.
        /// </summary>
        internal void InitSystem(string source, string probe)
        {
            bool tmpDynamicFrozen = ((ControlSystem)host.ControlSystem).NoUpdate;
            ((ControlSystem)host.ControlSystem).NoUpdate = true;
            ((ControlSystem)host.ControlSystem).PinnNextEpochAs(Jaltavan.Data.SetType.Validate);
            ((Helmsman)host.ControlSystem).StepEpoch();
            // The names are cached for InputFeatures before the update flag is restored.
            infeatures = GetInputFeatures(source);
            ((ControlSystem)host.ControlSystem).NoUpdate = tmpDynamicFrozen;
        }

        /// <summary>
        /// Set by host_ChangedEvent on a permanent structure change; no code in this class clears
        /// it.
        /// </summary>
        internal bool dirty;


        private string[] infeatures;

        public string[] InputFeatures
        {
            get { return infeatures; }
            set { infeatures = value; }
        }

        /// <summary>
        /// The default for one feature is the mean if the feature is normalized, or the midpoint of
        /// the input range if it is scaled, so a range of 2 to 8 gives 5. Any other action gives 0.
        /// If several kept features share the name, the last one wins.
        /// </summary>
        internal double GetDefaultValue(string feature, DataSource source)
        {
            Jaltavan.Data.ColumnInfo ret = new Jaltavan.Data.ColumnInfo();
            foreach (Jaltavan.Data.ColumnInfo f in source.KeeptFeatures)
            {
                if (f.Name == feature)
                {
                    ret = f;
                }
            }

            if (ret == new Jaltavan.Data.ColumnInfo())
            {
                return 0.0;
            }

            if (source.GetAction(ret) == DataSource.Action.Normalize)
            {
                Jaltavan.Maths.NormalizeInfo ni = source.GetNormal(ret);
                double dv = ni.Mean;
                return dv;
            }

            if (source.GetAction(ret) == DataSource.Action.Scale)
            {
                Jaltavan.Maths.ScaleInfo si = source.GetScale(ret);
                double dv = (si.MaxIn + si.MinIn) / 2;
                return dv;
            }

            return 0.0;
        }

        internal NamedSignal GetDefaultValues(string datasource)
        {
            return GetDefaultValues(host.GetPlugBox(datasource).Component as DataSource);
        }

        /// <summary>
        /// One-row signal holding the default of each kept feature in kept order, with column names
        /// matching the feature names. Each call to GetDefaultValue scans all kept features again.
        /// </summary>
        internal NamedSignal GetDefaultValues(DataSource src)
        {
            int n = src.KeeptFeatures.Count;
            Matrix vals = new Matrix(1, n);
            List<string> names = new List<string>();
            for (int i = 0; i < n; i++)
            {
                vals[0, i] = GetDefaultValue(src.KeeptFeatures[i].Name, src);
                names.Add(src.KeeptFeatures[i].Name);
            }
            return new NamedSignal(vals, names.ToArray());
        }

        /// <summary>
        /// The GUI is created on the first access and reused after that.
        /// </summary>
        public Control Control
        {
            get { return gui ?? (gui = new ProbeGUI(this)); }
        }

        /// <summary>
        /// A new GUID is made for each instance.
        /// </summary>
        private string guid = Guid.NewGuid().ToString();
        public string GUID
        {
            get { return guid; }
        }

        public string Description
        {
            get { return "Probe Component"; }
        }


        /// <summary>
        /// Stores the host and subscribes to its changes; call this before any method that reads
        /// host.
        /// </summary>
        public void AttachTo(Structure host)
        {
            this.host = host;
            host.ChangedEvent += new Jaltavan.Core.SomeEventHandler<Jaltavan.Core.Structure, Jaltavan.Core.StructureChangedEventArgs>(host_ChangedEvent);
        }

        /// <summary>
        /// Only changes that StructureProcessor.PermanentChange accepts mark the probe dirty.
        /// </summary>
        void host_ChangedEvent(Structure sender, StructureChangedEventArgs e)
        {
            if (StructureProcessor.PermanentChange(e))
            {
                dirty = true;
            }
        }


        public void Detach()
        {

        }

        public string Name
        {
            get { return "Probe"; }
        }

        public Image GetSmallIcon()
        {
            return Jaltavan.Plugins.PostProcessing.Properties.Resources.probe16;
        }

        public Image GetMediumIcon()
        {
            return Jaltavan.Plugins.PostProcessing.Properties.Resources.probe32;
        }

        public Image GetLargeIcon()
        {
            return Jaltavan.Plugins.PostProcessing.Properties.Resources.probe64;
        }

        /// <summary>
        /// Pairs a name with a score. CompareTo returns -1 when this score is higher, so List.Sort
        /// puts higher scores first.
        /// </summary>
        private class PointContainer : IComparable<PointContainer>
        {
            string name;
            int points;

            public PointContainer(string name, int points)
            {
                this.name = name;
                this.points = points;
            }

            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            public int Points
            {
                get { return points; }
                set { points = value; }
            }

            #region IComparable<PointContainer> Members

            public int CompareTo(PointContainer other)
            {
                if (other.Points < points) return -1;
                if (other.Points == points) return 0;
                return 1;
            }

            #endregion
        }

        /// <summary>
        /// Lists data source names in score order. Each connection to an InputBufferContaier lowers
        /// a source's score by one, so sources with fewer such connections come first. List.Sort is
        /// unstable, so sources with equal scores have no fixed order. Returns null when there are
        /// no sources.
        /// </summary>
        internal string[] GetSortedSourceStrings()
        {
            List<GPlugBox> sources = new List<GPlugBox>(StructureProcessor.Search(host, typeof(DataSource)));
            List<GPlugBox> outBuffer = new List<GPlugBox>(StructureProcessor.Search(host, typeof(InputBufferContaier)));

            List<PointContainer> pc = new List<PointContainer>();
            foreach (GPlugBox source in sources)
            {
                PointContainer newpoint = new PointContainer(source.Name, 0);

                foreach (GPlugBox b in outBuffer)
                {                    
                    if (StructureProcessor.IsConnected(source, b))
                    {
                        newpoint.Points -= 1;
                    }
                }
                pc.Add(newpoint);
            }

            pc.Sort();
            if (pc.Count == 0)
            {
                return null;
            }
            string[] ret = new string[pc.Count];
            for (int i = 0; i < pc.Count; i++)
            {
                ret[i] = pc[i].Name;
            }

            return ret;
        }


        /// <summary>
        /// Ranks SignalEmitter components: -1 for a terminator itself, +1 for one that leads to a
        /// terminator, +5 for one connected to a terminator, and -100 for a Source. A component
        /// both connected to and leading to a terminator scores 6 and comes before a plain
        /// component at 0. A Source with no terminator path scores -100 and is listed last. Returns
        /// null when none are found.
        /// </summary>
        internal string[] GetSortedComponentStrings()
        {
            List<GPlugBox> comps = new List<GPlugBox>(StructureProcessor.Search(host, typeof(SignalEmitter)));
            List<PointContainer> pc = new List<PointContainer>();


            foreach (GPlugBox comp in comps)
            {
                PointContainer newpoint = new PointContainer(comp.Name, 0);
                if (comp.Component is Jaltavan.Learning.Terminator)
                {
                    newpoint.Points -= 1;
                }

                if (StructureProcessor.LeadsTo(comp, typeof(Jaltavan.Learning.Terminator), host))
                {
                    newpoint.Points += 1;
                }

                if (StructureProcessor.IsConnected(comp, typeof(Jaltavan.Learning.Terminator), host))
                {
                    newpoint.Points += 5;
                }

                if (comp.Component is Jaltavan.Core.Source)
                {
                    newpoint.Points -= 100;
                }
                pc.Add(newpoint);
            }

            pc.Sort();

            if (pc.Count == 0)
            {
                return null;
            }
            string[] ret = new string[pc.Count];
            for (int i = 0; i < pc.Count; i++)
            {
                ret[i] = pc[i].Name;
            }

            return ret;
        }

        public Version RequiredVersion
        {
            get { return new Version(3, 1); }
        }

        /// <summary>
        /// Forwards to the GUI, which is created here if it does not exist yet.
        /// </summary>
        public void Activate(object activator)
        {
            (Control as ProbeGUI).Activate(activator);
        }

        /// <summary>
        /// Reports a first-in-queue error and fails when the host has no data source; otherwise the
        /// host's own validation decides the result.
        /// </summary>
        public bool Validate()
        {
            DataSource[] sources = StructureProcessor.Search<DataSource>(host);
            if (sources.Length < 1)
            {
                OnErrorDetected("Probe", "No DataSources found", ErrorAlert.Error, ErrorReportStyle.FirstInQueue);
                return false;
            }

            return host.Validate();
        }
    }

}
