/*
 * Trains a hexagonal self-organizing map on the data of an IndexedDataUnit and shows the result as
 * a cluster plot, a U-matrix and one component map per feature, with a click on one map echoed to
 * all the others. SetData picks the training and display matrices, feature bounds and feature
 * weights. BeginTrain queues TrainSom on the thread pool, which trains through koh, scales the
 * display data with the returned scale, maps samples to nodes and clusters the nodes. It then
 * marshals EndTrain back to the UI thread, where InitDisplay builds the maplets and DisplayResults
 * paints them. The fields weights, scale, dataMap, histogram, clusters and gas are written by that
 * worker and read later by the UI handlers, so set switching, re-clustering and Apply as Filter
 * need a finished training run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Jaltavan.Maths;
using Jaltavan.Core;
using Jaltavan.Plugins.HexKo;
using System.Threading;
using Jaltavan.Plugins.SOMaster;
using Jaltavan.Data;
using Jaltavan.GLib;
using Matrix = Jaltavan.Maths.Matrix;

namespace Jaltavan.Visualizers
{
    /// <summary>
    /// SOMaster plugin providing powerful GUI and flexible API for linking SOM visualization 
    /// and analysis to host applications.
    /// </summary>
    public class SOMaster : UserControl
    {
        /// <summary>
        /// Selection notification event - fires whenever you click on any map. If you wish to get
        /// notified when any map is clicked use this event.
        /// </summary>
        public event SingleEventHandler<List<int>> SelectionChanged;

        /// <summary>
        /// Self-organizing map trainer
        /// </summary>
        public HexKo koh;

        /// <summary>
        /// Set that is displayed
        /// </summary>
        private SetType displaySet;
        
        /// <summary>
        /// Map node size
        /// </summary>
        private Size mapletSize = new Size(180, 180);

        /// <summary>
        /// self-organizing map data
        /// </summary>
        private Matrix dataSignal;

        /// <summary>
        /// Matrix the maps report on: the same reference as dataSignal when the display set is
        /// Training, otherwise the selected validation rows; before mapping it is scaled with the
        /// training scale.
        /// </summary>
        private Matrix displaySignal;
        /// <summary>
        /// SOM width
        /// </summary>
        private int w;

        /// <summary>
        /// SOM height
        /// </summary>
        private int h;

        /// <summary>
        /// number of epochs
        /// </summary>
        protected int epochs = 20;

        /// <summary>
        /// GridPlot instance for visualising hits
        /// </summary>
        private GridPlot gridPlot;

        /// <summary>
        /// Maplet array
        /// </summary>
        private Maplet[] maplets;
        
        /// <summary>
        /// Umatrix
        /// </summary>
        private Maplet uMatrix;

        /// <summary>
        /// cluster plot
        /// </summary>
        private Maplet clusterPlot;

        /// <summary>
        /// data feature minimum
        /// </summary>
        private double[] minf;

        /// <summary>
        /// data feature maximums
        /// </summary>
        private double[] maxf;

        /// <summary>
        /// current selection
        /// </summary>
        private int[] selection;

        /// <summary>
        /// Holds the feature scaling info that is used to rescale features
        /// to same relative weights
        /// </summary>
        private ScaleInfo[] scale;

        /// <summary>
        /// Feature names
        /// </summary>
        private String[] colNames;

        /// <summary>
        /// node-to-datapoint mapping
        /// </summary>
        private Dictionary<int, List<int>> dataMap;

        /// <summary>
        /// hit histogram
        /// </summary>
        private Matrix histogram;

        /// <summary>
        /// umatrix
        /// </summary>
        private Matrix umat;

        /// <summary>
        /// SOM weight matrix
        /// </summary>
        private Matrix weights;

        /// <summary>
        /// Weighting for features when training.
        /// </summary>
        private Matrix featureWeights;

        /// <summary>
        /// Independent dataset being used when calculating clusterings..
        /// </summary>
        private IndexedDataUnit idu;

        /// <summary>
        /// Holds the current settings for the SOM
        /// </summary>
        private SomSettingsGui somSettings;

        /// <summary>
        /// Holds the clusters calculated by the GAS algorithm.
        /// </summary>
        private Matrix clusters;

        /// <summary>
        /// The last valid count typed in the clusters box, read there on the GUI thread.
        /// </summary>
        private int clusterCount = 3;

        /// <summary>
        /// Holds the feature feature multipliers customized by the user
        /// </summary>
        private Dictionary<Guid, double> featureMultipliers;

        /// <summary>
        /// Set by setCombo_SelectedIndexChanged just before it calls SetData, so that SetData
        /// leaves setCombo enabled; SetData resets it to false at the end of its data path.
        /// </summary>
        private bool switchet;

        /// <summary>
        /// Filled as an out value by both clustering calls; DrawClusters writes its column count
        /// into clustersBox as the cluster count.
        /// </summary>
        private Matrix gas;

        /// <summary>
        /// Time of the last repaint caused by scrolling; the default DateTime value means no scroll
        /// has happened yet.
        /// </summary>
        private DateTime lastScroll;

        /// <summary>
        /// While true, setCombo_SelectedIndexChanged ignores events, so that SetData can refill and
        /// select setCombo items without the handler calling SetData again.
        /// </summary>
        private bool datasetting = false;

        private IContainer components;
        /// <summary>
        /// Toolbar with the set combo, map size boxes, train button, cluster box and auto button;
        /// BeginTrain disables it until EndTrain, and NoDataError disables it.
        /// </summary>
        private ToolStrip mainToolbar;
        private ToolStripButton trainBtn;
        private ToolStripLabel widthL;
        private ToolStripDropDownButton optionsDB;
        private ToolStripSeparator toolStripSeparator1;
        /// <summary>
        /// Its text is parsed into w by BeginTrain; widthBox_TextChanged turns it red when the
        /// value is outside 2 to 30.
        /// </summary>
        private ToolStripTextBox widthBox;
        private ToolStripLabel toolStripLabel1;
        private ToolStripTextBox heightBox;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripLabel toolStripLabel2;
        /// <summary>
        /// Shows the cluster count after each clustering; pressing Enter in it re-clusters with the
        /// typed count. It is enabled by EndTrain.
        /// </summary>
        private ToolStripTextBox clustersBox;
        private ToolStripButton autoclusterBtn;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripSeparator ollseparator;
        private ToolStripLabel toolStripLabel3;
        /// <summary>
        /// Lists only the sets that hold data; its Text is compared with "Validation" to choose
        /// displaySet.
        /// </summary>
        private ToolStripComboBox setCombo;
        private TableLayoutPanel tableLayoutPanel1;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel statusLabel;
        private ToolStripProgressBar progressBar;
        /// <summary>
        /// Holds the cluster, U-matrix and component maplets in that order; InitDisplay clears and
        /// refills it.
        /// </summary>
        private FlowLayoutPanel flow;
        private ToolStripMenuItem advancedSettingsToolStripMenuItem;
        private ToolStripMenuItem featureConfigurationToolStripMenuItem;
        private ToolStripMenuItem applyAsFilterToolStripMenuItem;

        /// <summary>
        /// Constructor
        /// </summary>
        public SOMaster()
        {
            // The controls are built first. The settings start from SomSettingsGui defaults, the
            // config then overrides them, and the trainer is bound to that final settings object.
            InitializeComponent();
            featureMultipliers = new Dictionary<Guid, double>();
            somSettings = new SomSettingsGui();
            // GetDefaultSettings changes the object it receives and returns the same object.
            somSettings = GetDefaultSettings(somSettings);
            BindKoh();                        
        }

        /// <summary>
        /// Binds self organizing map
        /// </summary>
        void BindKoh()
        {
            // A new trainer is created on every call, so settings accepted in the advanced dialog
            // apply to the next training run.
            koh = new HexKo(somSettings);
            koh.WeightsUpdated += new SingleEventHandler<Matrix>(koh_WeightsUpdated);
            // The progress handler forwards each report to the UI thread with Invoke, so the
            // trainer may raise it from the worker thread.
            koh.TrainingIntervalDone += new SomeEventHandler<int, int>(koh_TrainingIntervalDone);
        }

        /// <summary>
        /// Gets default settings based on the config file
        /// </summary>
        /// <param name="settings">default settings</param>
        /// <returns>new settings</returns>
        SomSettingsGui GetDefaultSettings(SomSettingsGui settings)
        {
            // Each key is looked up with the current value of the setting passed as the fallback.
            settings.Ei = Core.ConfigManager.GetParam("SOMView_ei", settings.Ei);
            settings.Ef = Core.ConfigManager.GetParam("SOMView_ef", settings.Ef);
            settings.Tmax = Core.ConfigManager.GetParam("SOMView_Tmax", settings.Tmax);
            settings.Isf = Core.ConfigManager.GetParam("SOMVIEW_isf", settings.Isf);
            settings.Fsf = Core.ConfigManager.GetParam("SOMVIEW_fsf", settings.Fsf);
            settings.GTMax = Core.ConfigManager.GetParam("SOMView_gtmax", settings.GTMax);
            settings.Gli = Core.ConfigManager.GetParam("SOMView_gli", settings.Gli);
            settings.Glf = Core.ConfigManager.GetParam("SOMView_glf", settings.Glf);
            settings.Gei = Core.ConfigManager.GetParam("SOMVIEW_gei", settings.Gei);
            settings.Gef = Core.ConfigManager.GetParam("SOMVIEW_gef", settings.Gef);
            // Colormaps are stored by name and resolved through GetCm, which gives null for a name
            // that no colormap in the list has.
            settings.MainColormap = GetCm(Core.ConfigManager.GetParam("SOMVIEW_MCM", settings.MainColormap.Name));
            settings.UColormap = GetCm(Core.ConfigManager.GetParam("SOMVIEW_UCM", settings.UColormap.Name));
            settings.ClusterColormap = GetCm(Core.ConfigManager.GetParam("SOMVIEW_CCM", settings.ClusterColormap.Name));
            settings.InvertUC = Core.ConfigManager.GetParam("SOMVIEW_UINVERT", settings.InvertUC);
            settings.InvertMC = Core.ConfigManager.GetParam("SOMVIEW_MINVERT", settings.InvertMC);
            settings.InvertCC = Core.ConfigManager.GetParam("SOMVIEW_CINVERT", settings.InvertCC);
            settings.MapletWidth = Core.ConfigManager.GetParam("SOMVIEW_MAPLETWIDTH", settings.MapletWidth);
            settings.ComponentLimit = Core.ConfigManager.GetParam("SOMVIEW_MAPLETLIMIT", settings.ComponentLimit);
            settings.ShowClusters = Core.ConfigManager.GetParam("SOMVIEW_SHOWCL", settings.ShowClusters);
            settings.ShowUmatrix = Core.ConfigManager.GetParam("SOMVIEW_SHOWUM", settings.ShowUmatrix);
            settings.ShowComponents = Core.ConfigManager.GetParam("SOMVIEW_SHOWCO", settings.ShowComponents);
            return settings;
        }

        /// <summary>
        /// Gets colormap from name string
        /// </summary>
        /// <param name="name">the colormap's name</param>
        /// <returns>the colormap with the specified name or null</returns>
        internal static ColorMap GetCm(String name)
        {
            // Linear search with an exact, case-sensitive name match; the first match in
            // ColorMapList wins.
            for (int i = 0; i < ColorMap.ColorMapList.Length; i++)
            {
                if (ColorMap.ColorMapList[i].Name == name)
                    return ColorMap.ColorMapList[i];
            }
            return null;
        }

        /// <summary>
        /// Display set type
        /// </summary>
        public SetType DisplaySet
        {
            get { return displaySet; }
            set { displaySet = value; }
        }
        
        /// <summary>
        /// Sets the data for SOM training.
        /// </summary>
        /// <param name="du">Indexed data unit:</param>
        public void SetData(IndexedDataUnit du)
        {
            // Set before setCombo is refilled below, so that the SelectedIndexChanged events
            // raised by the refill are ignored.
            datasetting = true;
            int[] inds = null;
            idu = du;

            // With neither set present only idu is replaced; every other field keeps its previous
            // value and the toolbar is disabled.
            if (!du.HasData(SetType.Training) && !du.HasData(SetType.Validation))
            {
                NoDataError();
                return;
            }
            else
            {

                // Training data, limited to the indexes of the current training selection, always
                // drives training when present. Otherwise the whole validation matrix is used for
                // training and the display set is forced to Validation.
                if (du.HasData(SetType.Training))
                {
                    var sel = du.GetSelection(SetType.Training);
                    inds = sel.GetIndexes();
                    dataSignal = du[SetType.Training].Data[true, inds];
                }
                else
                {
                    dataSignal = du[SetType.Validation].Data;
                    displaySet = SetType.Validation;
                }

                // For Training the display matrix is the training matrix itself. For Validation it
                // is the selected validation rows, and inds is replaced by the validation
                // selection. Any other SetType leaves displaySignal as it was.
                switch (displaySet)
                {
                    case SetType.Training:
                        displaySignal = dataSignal;
                        break;
                    case SetType.Validation:
                        var sel = du.GetSelection(SetType.Validation);
                        inds = sel.GetIndexes();
                        displaySignal = du[SetType.Validation].Data[true, inds];
                        break;

                }

                // Only sets that hold data are offered. For example, a unit with validation data
                // only gets a combo with the single item "Validation".
                mainToolbar.Enabled = true;
                setCombo.Items.Clear();
                if (du.HasData(SetType.Training))
                {
                    setCombo.Items.Add("Training");
                }
                if (du.HasData(SetType.Validation))
                {
                    setCombo.Items.Add("Validation");
                }

                // This selection fires SelectedIndexChanged, which returns at once because
                // datasetting is still true.
                if (displaySet == SetType.Validation)
                {
                    setCombo.SelectedItem = "Validation";
                }
                else
                {
                    setCombo.SelectedItem = "Training";
                }
                // These row indexes go to NodeSampleMap together with the display data, both here
                // and after a set switch.
                selection = inds;
                colNames = du.Info.GetNames();
                // The per-feature minimum and maximum of the training data, in raw units;
                // DisplayResults uses them to convert palette bounds back out of scaled space.
                minf = new double[dataSignal.Columns];
                maxf = new double[dataSignal.Columns];
                dataSignal.Bounds(out minf, out maxf);

                // Every data load resets the feature weights to all ones. featureMultipliers is
                // kept, but it applies again only when the Feature Configuration dialog is
                // accepted.
                featureWeights = new Matrix(1, dataSignal.Columns);
                featureWeights.Fill(1.0);

                SetInfo("New data loaded. Press play button to adapt SOM");
                // After a fresh load the combo stays disabled until EndTrain enables it; a load
                // started by the combo itself keeps it enabled.
                if (!switchet)
                {
                    setCombo.Enabled = false;
                }
                switchet = false;
                datasetting = false;
            }
        }

        /// <summary>
        /// Sets the error if no data to train/display
        /// </summary>
        private void NoDataError()
        {
            SetInfo("No Data");
            mainToolbar.Enabled = false;
        }

        /// <summary>
        /// Begins the training procedure
        /// </summary>
        public void BeginTrain()
        {
            // int.Parse throws on text that is not an integer. The 2 to 30 range is enforced only
            // by the TextChanged handlers, which gate trainBtn, not by this method.
            this.w = int.Parse(widthBox.Text);
            this.h = int.Parse(heightBox.Text);
            mainToolbar.Enabled = false;

            // eh finishes on the UI thread. rh is what the worker calls: it wraps eh in Invoke, so
            // the worker blocks until EndTrain has run on the UI thread.
            EmptyEventHandler eh = delegate()
            {
                EndTrain();
            };
            EmptyEventHandler rh = delegate()
            {
                this.Invoke(eh);
            };

            SetInfo("Training");

            WaitCallback ts = new WaitCallback(TrainSom);

            // rh is passed as the work item state, and TrainSom casts it back.
            ThreadPool.QueueUserWorkItem(ts, rh);
        }

        /// <summary>
        /// Self organizing map training
        /// </summary>
        /// <param name="eh">event hander</param>
        private void TrainSom(object eh)
        {
            // A state that is not an EmptyEventHandler does nothing, and the toolbar then stays
            // disabled.
            if (eh is EmptyEventHandler)
            {
                var ev = eh as EmptyEventHandler;
                // Training receives a copy of the data. scale comes back as out, and the following
                // lines apply that same scale to the display data so both sets share one space.
                weights = koh.Train(w, h, dataSignal.MClone(), this.epochs, featureWeights.Data, out scale);
                var mappable = displaySignal.MClone();
                MatrixOperator.Operate(mappable, scale);
                // dataMap is keyed by node index and holds lists of sample indexes. The histogram
                // has one column per node (weights.Columns), and its row 0 holds the hit counts
                // read by SOMaster_SelectionBroadcasted.
                dataMap = koh.NodeSampleMap(weights, mappable, selection);
                histogram = koh.Histmap2(dataMap, weights.Columns);
                // GManual decides whether the count typed in clustersBox is used or an automatic
                // search runs; either way clusters and gas are set before ev is called.
                FindClusters(somSettings.GManual);
                // Every result field is assigned before this call, so EndTrain, running on the UI
                // thread, reads the finished values.
                ev();
            }
        }

        /// <summary>
        /// Ends training.
        /// </summary>
        public void EndTrain()
        {
            // dataSignal is passed only for its column count, which gives the number of component
            // maplets; the painting itself uses displaySignal.
            InitDisplay(dataSignal);
            DisplayResults(weights, displaySignal);
            SetInfo("SOM sucessfully trained.");
            mainToolbar.Enabled = true;
            trainBtn.Visible = false;
            trainBtn.Visible = true;
            // Cluster controls and the set combo open only here, once weights, histogram and
            // clusters exist.
            autoclusterBtn.Enabled = true;
            clustersBox.Enabled = true;
            setCombo.Enabled = true;
        }

        /// <summary>
        /// Quantization
        /// </summary>
        /// <param name="m">double value</param>
        /// <param name="tmin">minimum quantized output</param>
        /// <param name="tmax">maximum quantized output</param>
        /// <param name="wmin">minimum table value</param>
        /// <param name="wmax">maximum table value</param>
        /// <returns>quantized value clamped to tmin and tmax</returns>
        double qs(double m, double tmin, double tmax, double wmin, double wmax)
        {
            // Linear map of m from the span wmin to wmax onto the span tmin to tmax. For example,
            // m = 0.5, wmin = 0, wmax = 1, tmin = 10 and tmax = 30 give 0.5 * 20 + 10 = 20. The
            // result is not clamped, so an m outside the input span maps outside the output span.
            if (wmax == wmin)
            {
                // Equal bounds would divide by zero, so the middle of the output span is returned
                // instead.
                return (tmin + tmax) / 2;
            }
            else
            {
                return (m - wmin) * ((tmax - tmin) / (wmax - wmin)) + tmin;
            }
        }

        /// <summary>
        /// Initializes display
        /// </summary>
        /// <param name="data">rows represent inputs.</param>
        private void InitDisplay(Matrix data)
        {
            flow.Controls.Clear();

            // A throwaway maplet, used only to measure the draw area at the current mapletSize.
            Maplet tmplet = new Maplet(w, h);
            tmplet.Size = mapletSize;
            Size drawArea = tmplet.DrawAreaSize;

            double twidth = drawArea.Width;
            // hx is the hexagon width that fits w cells plus the half-cell offset of alternate
            // rows. side is the hexagon edge, hx / sqrt(3), and longhx is half an edge. Rows
            // advance by side + longhx. With a 170 pixel draw area and w = h = 15: hx ≈ 10.97,
            // side ≈ 6.33, longhx ≈ 3.17, giving 15 * 9.50 + 3.17 ≈ 145.6, so a height of 145 + 57
            // = 202.
            double hx = twidth / (w + 0.5);
            double side = hx / (2 * Math.Cos(Math.PI / 6));
            double longhx = hx / (2 * Math.Sqrt(3));

            // Only the height of the field changes, so every maplet created below, and on later
            // calls, uses this height with the current width.
            mapletSize.Height = (int)(h * (side + longhx) + longhx) + 57;

            // Layout is suspended so that the flow panel arranges all the maplets once, when
            // ResumeLayout runs.
            flow.SuspendLayout();

            if (somSettings.ShowClusters)
            {
                clusterPlot = new Maplet(w, h);

                clusterPlot.Size = mapletSize;
                clusterPlot.BorderStyle = BorderStyle.None;
                clusterPlot.Title = "Clusters";
                // Only the cluster plot sets a selection mode here; the other maplets keep the
                // Maplet default.
                clusterPlot.SelectionMode = Maplet.MapletSelectionMode.NoneOrMany;
                clusterPlot.SelectionBroadcasted += new SomeEventHandler<Maplet, Point[]>(SOMaster_SelectionBroadcasted);
                flow.Controls.Add(clusterPlot);
            }

            if (somSettings.ShowUmatrix)
            {
                uMatrix = new Maplet(w, h);
                uMatrix.Size = mapletSize;
                uMatrix.BorderStyle = BorderStyle.None;
                uMatrix.Title = "Unified Distance Matrix";
                uMatrix.SelectionBroadcasted += new SomeEventHandler<Maplet, Point[]>(SOMaster_SelectionBroadcasted);

                flow.Controls.Add(uMatrix);
            }

            if (somSettings.ShowComponents)
            {
                int count = data.Columns;
                // The component maps are capped at ComponentLimit; features past the cap get no
                // maplet, and DisplayResults draws only maplets.Length of them.
                count = count > somSettings.ComponentLimit ? somSettings.ComponentLimit : count;
                maplets = new Maplet[count];
                for (int i = 0; i < count; i++)
                {
                    maplets[i] = new Maplet(w, h);
                    maplets[i].Size = mapletSize;
                    maplets[i].BorderStyle = BorderStyle.None;
                    maplets[i].SelectionBroadcasted += new SomeEventHandler<Maplet, Point[]>(SOMaster_SelectionBroadcasted);
                    maplets[i].PositionChanged += new SingleEventHandler<Point>(SOMaster_PositionChanged);
                    flow.Controls.Add(maplets[i]);
                }
            }

            flow.ResumeLayout();
        }

        /// <summary>
        /// Displays results
        /// </summary>
        /// <param name="weights">som found weights</param>
        /// <param name="data">the data from which to draw cluster hits, component hits, etc.</param>
        private void DisplayResults(Matrix weights, Matrix data)
        {
            // scale is set only by a finished training run, so nothing is drawn before one
            // completes.
            if (scale == null)
            {
                return;
            }

            var mappable = data.MClone();

            MatrixOperator.Operate(mappable, scale);

            // The U-matrix is computed even when hidden, because umat is kept for the later
            // re-clustering draws.
            umat = DrawUmatrix(weights);
            DrawClusters(weights, umat, histogram);

            if (somSettings.ShowComponents)
            {
                for (int j = 0; j < maplets.Length; j++)
                {
                    // An inverted palette is a new ColorMap built from the reversed colors, so the
                    // colormap in the settings is left unchanged.
                    ColorMap cm = somSettings.MainColormap;
                    if (somSettings.InvertMC)
                    {
                        List<Color> cls = new List<Color>(cm.Colors);
                        cls.Reverse();
                        cm = new ColorMap(cls.ToArray());
                    }
                    var m = CreateMap(weights, w, j, cm);
                    double tmin, tmax;
                    // These are the bounds of feature j over all nodes in scaled units. qs turns
                    // them back into raw units using the training bounds, so the palette shows
                    // original feature values while CreateMap colors the nodes by their scaled
                    // values.
                    weights[true, j].Bounds(out tmin, out tmax);
                    maplets[j].Title = colNames[j];
                    maplets[j].SetPalette(cm, qs(tmin, minf[j], maxf[j], scale[j].MinOut, scale[j].MaxOut),
                        qs(tmax, minf[j], maxf[j], scale[j].MinOut, scale[j].MaxOut));

                    maplets[j].PlotData(
                        m,
                        histogram, w, h);
                }
            }
        }

        /// <summary>
        /// Finds all clusters
        /// </summary>
        /// <param name="manual">true to manually set cluster count, false otherwise</param>
        private void FindClusters(bool manual)
        {
            // Manual clustering uses clusterCount from the cluster box; the automatic search
            // chooses the count itself and reports progress.
            Clustering c = new Clustering();
            
            if (!manual)
            {
                try
                {
                    // The handler is removed in finally even when the search throws. Removing it
                    // with a new delegate instance works because delegates compare equal by target
                    // and method.
                    c.TrainingIntervalDone += new SomeEventHandler<int, int>(koh_TrainingIntervalDone);
                    clusters = c.AutoFindClustersGas(weights, histogram, out gas, somSettings);
                }
                finally
                {
                    c.TrainingIntervalDone -= new SomeEventHandler<int, int>(koh_TrainingIntervalDone);
                }
            }
            else
            {

                // gas comes back as out, and DrawClusters reads its column count as the cluster
                // count.
                clusters = Clustering.FindClustersGas(weights, clusterCount, out gas, somSettings);
            }
        }

        /// <summary>
        /// Draws the cluster plot
        /// </summary>
        /// <param name="weights">SOM weights</param>
        /// <param name="umatrix">umatrix weights</param>
        /// <param name="histmap">node hits</param>
        private void DrawClusters(Matrix weights, Matrix umatrix, Matrix histmap)
        {
            // Writing this count raises clustersBox_TextChanged, which also stores it in
            // clusterCount when it lies between 2 and 30.
            clustersBox.Text = gas.Columns + "";
            Matrix tempclusters = clusters;
            double tmin, tmax;
            // The palette spans the minimum and maximum of the whole clusters matrix; CreateMap
            // colors each node from row 0 of it.
            tempclusters.Bounds(out tmin, out tmax);
            if (somSettings.ShowClusters)
            {
                ColorMap cm = somSettings.ClusterColormap;
                if (somSettings.InvertCC)
                {
                    List<Color> cls = new List<Color>(cm.Colors);
                    cls.Reverse();
                    cm = new ColorMap(cls.ToArray());
                }
                clusterPlot.SetPalette(cm, tmin, tmax);
                Color[,] plot = CreateMap(tempclusters, w, 0, cm);
                clusterPlot.PlotData(plot, histmap, w, h);
            }
        }

        /// <summary>
        /// Draws the umatrix
        /// </summary>
        /// <param name="weights">som weights</param>
        private Matrix DrawUmatrix(Matrix weights)
        {
            // Computed from the weights and the lattice width whether or not the U-matrix is
            // shown; the caller keeps the returned matrix.
            Matrix umatrix = HexKo.Umatrix(weights, w);
            if (somSettings.ShowUmatrix)
            {
                double tmin, tmax;
                umatrix.Bounds(out tmin, out tmax);
                ColorMap cm = somSettings.UColormap;
                if (somSettings.InvertUC)
                {
                    List<Color> cls = new List<Color>(cm.Colors);
                    cls.Reverse();
                    cm = new ColorMap(cls.ToArray());
                }
                uMatrix.SetPalette(cm, tmin, tmax);
                Color[,] plot = CreateMap(umatrix, w, 0, cm);
                uMatrix.PlotData(plot, histogram, w, h);
            }
            return umatrix;
        }

        /// <summary>
        /// Reports training progress on the UI thread
        /// </summary>
        /// <param name="epoch">current epoch</param>
        /// <param name="maxEpoch">number of epochs</param>
        private void koh_TrainingIntervalDone(int epoch, int maxEpoch)
        {
            // Invoke blocks the calling thread until ProgressUpdate has run. When the caller is
            // already the UI thread, as with Auto clustering, the delegate runs directly.
            ProgDel d = new ProgDel(ProgressUpdate);
            Invoke(d, epoch, maxEpoch);
        }

        /// <summary>
        /// Weights udpated
        /// </summary>
        /// <param name="weights">The SOM weights.</param>
        private void koh_WeightsUpdated(Matrix weights)
        {
        }

        /// <summary>
        /// Progress update
        /// </summary>
        /// <param name="epoch"></param>
        /// <param name="maxEpoch"></param>
        private void ProgressUpdate(int epoch, int maxEpoch)
        {
            // SetInfo hides the bar, so the first progress report of each run shows it again.
            if (!progressBar.Visible)
            {
                progressBar.Visible = true;
            }
            progressBar.Minimum = 0;
            progressBar.Maximum = maxEpoch;
            // The range is reset on every report; an epoch outside 0 to maxEpoch would make
            // ProgressBar.Value throw ArgumentOutOfRangeException.
            progressBar.Value = epoch;
            progressBar.Invalidate();
        }

        /// <summary>
        /// Reponds to scroll event.
        /// </summary>
        /// <param name="sender">flow</param>
        /// <param name="e">not used</param>
        private void flow_Scroll(object sender, ScrollEventArgs e)
        {
            // The first scroll only records a timestamp, and later scrolls repaint the control at
            // most once every 150 ms.
            if (lastScroll == new DateTime())
            {
                lastScroll = DateTime.Now;
            }

            DateTime now = DateTime.Now;
            if ((now - lastScroll).TotalMilliseconds > 150)
            {
                Invalidate();
                lastScroll = now;
            }
        }

        /// <summary>
        /// Receives position change event from maplets.
        /// </summary>
        /// <param name="p">The position that was changed.</param>
        private void SOMaster_PositionChanged(Point p)
        {
        }

        /// <summary>
        /// Called when selection is cahgned.
        /// </summary>
        /// <param name="idxs">node indexes</param>
        protected void OnSelectionChanged(List<int> idxs)
        {
            // Any exception from a subscriber is swallowed. Subscribers after a throwing one in
            // the invocation list are not called for that selection.
            if (SelectionChanged != null)
            {
                try
                {
                    SelectionChanged(idxs);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Selection como.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="p"></param>
        private void SOMaster_SelectionBroadcasted(Maplet sender, Point[] p)
        {
            List<int> idxs = new List<int>();
            int hits = 0;
            for (int i = 0; i < p.Length; i++)
            {
                // Node index from lattice position, matching the layout of CreateMap (row i % w,
                // column i / w). With w = 15, the point (2, 4) gives 4 + 2 * 15 = 34, and
                // CreateMap places node 34 at row 4, column 2.
                int hit = p[i].Y + (p[i].X * w);
                // A node with no samples has no key in dataMap and adds no indexes, but its
                // histogram count is still added to hits.
                if (dataMap.ContainsKey(hit))
                {
                    idxs.AddRange(dataMap[hit].ToArray());
                }
                hits += (int)histogram[0, hit];
            }
            // The merged sample indexes are sorted ascending before listeners receive them; a
            // point that appears twice adds its samples twice.
            idxs.Sort();
            OnSelectionChanged(idxs);

            SetInfo(String.Format("{0} nodes selected containing {1} samples.", p.Length, hits));

            // The selection is echoed to every other visible map; the maplet that raised it is
            // skipped.
            if (somSettings.ShowUmatrix && uMatrix != sender)
                uMatrix.ExternalSelect(p);
            if (somSettings.ShowClusters && clusterPlot != sender)
                clusterPlot.ExternalSelect(p);
            if (somSettings.ShowComponents)
            {
                foreach (Maplet m in maplets)
                {
                    if (m != sender)
                        m.ExternalSelect(p);
                }
            }
        }

        /// <summary>
        /// Creates map.
        /// </summary>
        /// <param name="weights">weight matrix</param>
        /// <param name="width">lattice width</param>
        /// <param name="feature">wanted feature</param>
        /// <param name="cm">colormap to be used</param>
        /// <returns>an array of color values</returns>
        private Color[,] CreateMap(Matrix weights, int width, int feature, ColorMap cm)
        {
            // The array is indexed width first, with Columns / width entries in the second
            // dimension; for a w by h lattice that is h.
            Color[,] c = new Color[width, weights.Columns / width];

            double tmin, tmax;
            // The color scale is stretched between the minimum and maximum of this feature row
            // across all nodes.
            weights[true, feature].Bounds(out tmin, out tmax);

            for (int i = 0; i < weights.Columns; i++)
            {
                // Scales the value onto palette indexes 0 to Count - 1. For example, with tmin =
                // 2, tmax = 6, value 4 and 64 colors: 2 * 63 / 4 = 31.5, truncated to 31. Equal
                // bounds make this quotient meaningless, so the next line replaces it with the
                // middle color.
                int idx = (int)((weights[feature, i] - tmin) * (cm.Count - 1) / Math.Abs(tmax - tmin));
                if (tmin == tmax)
                    idx = cm.Count / 2;

                int row = i % width;
                int col = i / width;
                c[row, col] = cm[idx];
            }

            return c;
        }

        /// <summary>
        /// Sets the info label
        /// </summary>
        /// <param name="txt">the string to pass to the info label</param>
        private void SetInfo(String txt)
        {
            try
            {
                // Showing a message always hides the progress bar, and exceptions from the status
                // update are swallowed.
                progressBar.Visible = false;
                statusLabel.Text = txt;
                statusLabel.Invalidate();
                // Refresh repaints the strip at once instead of waiting for the message loop.
                statusStrip1.Refresh();
            }
            catch
            {
            }
        }

        private static Random r = new Random();

        /// <summary>
        /// Signature of ProgressUpdate, used to Invoke it with the epoch and the epoch count.
        /// </summary>
        private delegate void ProgDel(int a, int b);

        /// <summary>
        /// Responds to map trainium btn click event.
        /// </summary>
        /// <param name="sender">trainBtn</param>
        /// <param name="e">not used</param>
        private void trainBtn_Click(object sender, EventArgs e)
        {
            BeginTrain();
        }

        private void setCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Events raised while SetData refills the combo are ignored.
            if (!datasetting)
            {
                if (setCombo.Text == "Validation")
                    displaySet = SetType.Validation;
                else
                    displaySet = SetType.Training;

                // switchet makes SetData keep the combo enabled. SetData also reloads every data
                // field and resets featureWeights to ones.
                switchet = true;

                SetData(idu);


                var d = displaySignal;
                d = d.MClone();

                // The display set is mapped with the weights and scale of the last run, without
                // retraining, so the samples land in the same space as the weights.
                MatrixOperator.Operate(d, scale);

                dataMap = koh.NodeSampleMap(weights, d, selection);
                histogram = koh.Histmap2(dataMap, weights.Columns);

                DisplayResults(weights, displaySignal);

                SetInfo("Showing " + displaySet + " set.");
            }
        }

        private void advancedSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The dialog is modal. Only an accepted dialog replaces the settings and rebinds koh,
            // and the new settings apply to the next training run.
            SOptions o = new SOptions(this.somSettings);
            o.ShowDialog();
            if (!o.Cancel)
            {
                this.somSettings = o.Settings;
                BindKoh();

                // The maplets are rebuilt only when the width changes or Reboot is set; in every
                // accepted case the current weights are then redrawn.
                if (somSettings.MapletWidth != mapletSize.Width || somSettings.Reboot)
                {
                    // The old height is kept, and InitDisplay recomputes it from the new width.
                    mapletSize = new Size(somSettings.MapletWidth, mapletSize.Height);
                    InitDisplay(displaySignal);
                }
                DisplayResults(weights, displaySignal);

            }

        }

        private void clustersBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Reacts only once a histogram exists, and only to Enter when the typed count is valid
            // (not red); it re-clusters with clusterCount and redraws on the UI thread.
            if (histogram.Columns > 0)
            {
                if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Return)
                {
                    if (clustersBox.ForeColor != Color.Red)
                    {
                        FindClusters(true);
                        DrawClusters(weights, umat, histogram);
                    }
                }
            }
        }

        private void widthBox_TextChanged(object sender, EventArgs e)
        {
            int n;

            bool res = int.TryParse(widthBox.Text, out n);
            // Both map dimensions must be integers from 2 to 30. Red text marks an invalid value,
            // and each box handler checks the other box's color, so trainBtn is enabled only when
            // both are valid.
            if (!res || n > 30 || n < 2)
            {
                widthBox.ForeColor = Color.Red;
                trainBtn.Enabled = false;
            }
            else
            {
                widthBox.ForeColor = Color.Black;
                trainBtn.Enabled = heightBox.ForeColor != Color.Red;
            }
        }

        private void heightBox_TextChanged(object sender, EventArgs e)
        {
            int n;

            bool res = int.TryParse(heightBox.Text, out n);
            if (!res || n > 30 || n < 2)
            {
                heightBox.ForeColor = Color.Red;
                trainBtn.Enabled = false;
            }
            else
            {
                heightBox.ForeColor = Color.Black;
                trainBtn.Enabled = widthBox.ForeColor != Color.Red;
            }
        }

        private void clustersBox_TextChanged(object sender, EventArgs e)
        {
            int n;

            bool res = int.TryParse(clustersBox.Text, out n);
            // An invalid count turns the box red and leaves clusterCount at its last valid value,
            // which the KeyUp handler then refuses to use.
            if (!res || n > 30 || n < 2)
            {
                clustersBox.ForeColor = Color.Red;
            }
            else
            {
                clustersBox.ForeColor = Color.Black;
                clusterCount = n;
            }
        }

        private void featureConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The dialog gets the feature infos and the current multipliers; an accepted result
            // replaces the whole dictionary.
            FilterInfo fi = idu.Info;
            FOptions o = new FOptions(fi.ToArray(), featureMultipliers);
            o.ShowDialog();
            if (!o.Cancel)
            {
                featureMultipliers = o.FeatureMultipliers;
                FilterInfo fis = idu.Info;
                // One weight per feature, taken from the user multipliers by feature Id; a feature
                // without one weighs 1. It takes effect on the next training run.
                featureWeights = new Matrix(1, fis.Count, 1.0);
                int n = fis.Count;
                for (int i = 0; i < n; i++)
                {
                    if (featureMultipliers.ContainsKey(fis[i].Id))
                    {
                        featureWeights[i] = featureMultipliers[fis[i].Id];
                    }
                }
            }
        }

        private void autoclusterBtn_Click(object sender, EventArgs e)
        {
            // Auto clustering runs on the UI thread, so the progress reports run directly and the
            // control waits until the search ends.
            FindClusters(false);
            DrawClusters(weights, umat, histogram);
            SetInfo("Auto-clustering complete.");
        }

        private void applyAsFilterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The filter is built from the weights, clusters and scale of the last training run,
            // added to idu and deployed at once.
            var sf = new SOMClusterFilterGUI(weights, clusters, this.scale);
            idu.AddFilter(sf);
            idu.FlattenAndDeployFilters();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only when disposing is true and it is not null; the base
            // control then releases its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the toolbar, status strip and map panel.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SOMaster));
            this.mainToolbar = new ToolStrip();
            this.optionsDB = new ToolStripDropDownButton();
            this.advancedSettingsToolStripMenuItem = new ToolStripMenuItem();
            this.featureConfigurationToolStripMenuItem = new ToolStripMenuItem();
            this.applyAsFilterToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.toolStripLabel3 = new ToolStripLabel();
            this.setCombo = new ToolStripComboBox();
            this.widthL = new ToolStripLabel();
            this.widthBox = new ToolStripTextBox();
            this.toolStripLabel1 = new ToolStripLabel();
            this.heightBox = new ToolStripTextBox();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.trainBtn = new ToolStripButton();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.toolStripLabel2 = new ToolStripLabel();
            this.clustersBox = new ToolStripTextBox();
            this.toolStripSeparator4 = new ToolStripSeparator();
            this.autoclusterBtn = new ToolStripButton();
            this.ollseparator = new ToolStripSeparator();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.statusStrip1 = new StatusStrip();
            this.statusLabel = new ToolStripStatusLabel();
            this.progressBar = new ToolStripProgressBar();
            this.flow = new FlowLayoutPanel();
            this.mainToolbar.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainToolbar
            // 
            this.mainToolbar.Items.AddRange(new ToolStripItem[] {
                this.optionsDB,
                this.toolStripSeparator1,
                this.toolStripLabel3,
                this.setCombo,
                this.widthL,
                this.widthBox,
                this.toolStripLabel1,
                this.heightBox,
                this.toolStripSeparator3,
                this.trainBtn,
                this.toolStripSeparator2,
                this.toolStripLabel2,
                this.clustersBox,
                this.toolStripSeparator4,
                this.autoclusterBtn,
                this.ollseparator});
            this.mainToolbar.Location = new Point(0, 0);
            this.mainToolbar.Name = "mainToolbar";
            this.mainToolbar.Size = new Size(488, 25);
            this.mainToolbar.TabIndex = 0;
            this.mainToolbar.Text = "toolStrip1";
            // 
            // optionsDB
            // 
            this.optionsDB.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.optionsDB.DropDownItems.AddRange(new ToolStripItem[] {
                this.advancedSettingsToolStripMenuItem,
                this.featureConfigurationToolStripMenuItem,
                this.applyAsFilterToolStripMenuItem});
            this.optionsDB.Image = ((Image)(resources.GetObject("optionsDB.Image")));
            this.optionsDB.ImageTransparentColor = Color.Magenta;
            this.optionsDB.Name = "optionsDB";
            this.optionsDB.Size = new Size(57, 22);
            this.optionsDB.Text = "Options";
            // 
            // advancedSettingsToolStripMenuItem
            // 
            this.advancedSettingsToolStripMenuItem.Name = "advancedSettingsToolStripMenuItem";
            this.advancedSettingsToolStripMenuItem.Size = new Size(203, 22);
            this.advancedSettingsToolStripMenuItem.Text = "Advanced Settings...";
            this.advancedSettingsToolStripMenuItem.Click += new EventHandler(this.advancedSettingsToolStripMenuItem_Click);
            // 
            // featureConfigurationToolStripMenuItem
            // 
            this.featureConfigurationToolStripMenuItem.Name = "featureConfigurationToolStripMenuItem";
            this.featureConfigurationToolStripMenuItem.Size = new Size(203, 22);
            this.featureConfigurationToolStripMenuItem.Text = "Feature Configuration...";
            this.featureConfigurationToolStripMenuItem.Click += new EventHandler(this.featureConfigurationToolStripMenuItem_Click);
            // 
            // applyAsFilterToolStripMenuItem
            // 
            this.applyAsFilterToolStripMenuItem.Name = "applyAsFilterToolStripMenuItem";
            this.applyAsFilterToolStripMenuItem.Size = new Size(203, 22);
            this.applyAsFilterToolStripMenuItem.Text = "Apply as Filter";
            this.applyAsFilterToolStripMenuItem.Click += new EventHandler(this.applyAsFilterToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(6, 25);
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Size = new Size(27, 22);
            this.toolStripLabel3.Text = "Set:";
            // 
            // setCombo
            // 
            this.setCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            this.setCombo.Name = "setCombo";
            this.setCombo.Size = new Size(75, 25);
            this.setCombo.SelectedIndexChanged += new EventHandler(this.setCombo_SelectedIndexChanged);
            // 
            // widthL
            // 
            this.widthL.Name = "widthL";
            this.widthL.Size = new Size(31, 22);
            this.widthL.Text = "Map:";
            // 
            // widthBox
            // 
            this.widthBox.Name = "widthBox";
            this.widthBox.Size = new Size(25, 25);
            this.widthBox.Text = "15";
            this.widthBox.TextChanged += new EventHandler(this.widthBox_TextChanged);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new Size(13, 22);
            this.toolStripLabel1.Text = "x";
            // 
            // heightBox
            // 
            this.heightBox.Name = "heightBox";
            this.heightBox.Size = new Size(25, 25);
            this.heightBox.Text = "15";
            this.heightBox.TextChanged += new EventHandler(this.heightBox_TextChanged);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new Size(6, 25);
            // 
            // trainBtn
            // 
            this.trainBtn.Image = Properties.Resources.play;
            this.trainBtn.ImageTransparentColor = Color.Magenta;
            this.trainBtn.Name = "trainBtn";
            this.trainBtn.Size = new Size(51, 22);
            this.trainBtn.Text = "Train";
            this.trainBtn.Click += new EventHandler(this.trainBtn_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(6, 25);
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new Size(50, 22);
            this.toolStripLabel2.Text = "Clusters:";
            // 
            // clustersBox
            // 
            this.clustersBox.Enabled = false;
            this.clustersBox.Name = "clustersBox";
            this.clustersBox.Size = new Size(25, 25);
            this.clustersBox.Text = "3";
            this.clustersBox.KeyUp += new KeyEventHandler(this.clustersBox_KeyUp);
            this.clustersBox.TextChanged += new EventHandler(this.clustersBox_TextChanged);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new Size(6, 25);
            // 
            // autoclusterBtn
            // 
            this.autoclusterBtn.Enabled = false;
            this.autoclusterBtn.Image = Properties.Resources.SomView;
            this.autoclusterBtn.ImageTransparentColor = Color.Magenta;
            this.autoclusterBtn.Name = "autoclusterBtn";
            this.autoclusterBtn.Size = new Size(50, 22);
            this.autoclusterBtn.Text = "Auto";
            this.autoclusterBtn.Click += new EventHandler(this.autoclusterBtn_Click);
            // 
            // ollseparator
            // 
            this.ollseparator.Name = "ollseparator";
            this.ollseparator.Size = new Size(6, 25);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.statusStrip1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.flow, 0, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 25);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new Size(488, 410);
            this.tableLayoutPanel1.TabIndex = 3;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Dock = DockStyle.Fill;
            this.statusStrip1.Items.AddRange(new ToolStripItem[] {
                this.statusLabel,
                this.progressBar});
            this.statusStrip1.Location = new Point(0, 390);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new Size(488, 20);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 3;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // statusLabel
            // 
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new Size(45, 15);
            this.statusLabel.Text = "Training";
            // 
            // progressBar
            // 
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(200, 14);
            // 
            // flow
            // 
            this.flow.AutoScroll = true;
            this.flow.BackColor = Color.White;
            this.flow.CausesValidation = false;
            this.flow.Dock = DockStyle.Fill;
            this.flow.Location = new Point(3, 3);
            this.flow.Name = "flow";
            this.flow.Padding = new Padding(3);
            this.flow.Size = new Size(482, 384);
            this.flow.TabIndex = 2;
            // 
            // SOMaster
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.mainToolbar);
            this.Name = "SOMaster";
            this.Size = new Size(488, 435);
            this.mainToolbar.ResumeLayout(false);
            this.mainToolbar.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
