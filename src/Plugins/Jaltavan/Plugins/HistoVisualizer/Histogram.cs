/*
 * Draws a histogram of one feature column from one data set (Train, Validation or Test) on an
 * NPlot surface, with an optional fitted Gaussian curve, and turns box selections over bins into
 * row selections sent to the data unit. Changes of data, selection, set, feature, bin count or
 * overlay only raise the dirtyData or dirtySelection flags, and SyncGui does the redrawing later.
 * ReDraw fills the caches (data matrix, incoming selection, feature column, histogram) that
 * ReDrawSelections, dataSelectListener and the clipboard copy read, so those depend on a prior
 * ReDraw. Menu items turn the current selection into drop or keep row filters.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Permissions;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Maths;
using Jaltavan.Plugins.VisualizerFilters;
using Jaltavan.Extras;
using Jaltavan.Visualizers;
using Jaltavan.GLib;
using ColorMap = Jaltavan.GLib.ColorMap;
using NPlot;
using NPlotExtensions;
using InteractionHandler = NPlot.Windows.PlotSurface2D.InteractionHandler;
using HorizontalDrag = NPlot.Windows.PlotSurface2D.Interactions.HorizontalDrag;
using VerticalDrag = NPlot.Windows.PlotSurface2D.Interactions.VerticalDrag;
using RubberBandSelection = NPlot.Windows.PlotSurface2D.Interactions.RubberBandSelection;
using AxisDrag = NPlot.Windows.PlotSurface2D.Interactions.AxisDrag;
using Res = Jaltavan.Plugins.HistoVisualizer.Properties.Resources;

namespace Jaltavan.Plugins.HistoVisualizer
{
	/// <summary>
	/// Redraws are deferred: event handlers mark state dirty and SyncGui applies it.
	/// </summary>
	public class Histogram : FundamentalVisualizer, DeSynced
	{
		/// <summary>
		/// Set by OnDataChanged; true when the change reported errors or the unit failed
		/// validation.
		/// </summary>
		private bool noData = true;

		/// <summary>
		/// One flag per bin, set by box selection; ReDrawSelections shows the counts of flagged
		/// bins in the overlay.
		/// </summary>
		private bool[] selectedBins;
		/// <summary>
		/// Caches filled by ReDraw: the whole matrix of the current set, read by absolute row index
		/// when mapping bins back to rows.
		/// </summary>
		private Matrix dataCache;
		/// <summary>
		/// The chosen feature's values for the selected rows only, which both the histogram and the
		/// Gaussian fit use.
		/// </summary>
		private double[] histDataCache;
		/// <summary>
		/// Incoming selection of the current set at the time of the last ReDraw.
		/// </summary>
		private Selection selectionCache;
		private List<NPlot.PointPlot> selectionPlots = new List<PointPlot>();
		private int bins;

		//internal state tracking
		private SetType set;
		/// <summary>
		/// Last chosen set and feature items, compared in the change handlers so that reselecting
		/// the same item does not force a redraw.
		/// </summary>
		private object setCache;
		private object featCache;
		/// <summary>
		/// dirtyData requests a full ReDraw; dirtySelection only a redraw of the selection overlay.
		/// </summary>
		private bool dirtyData;
		private bool dirtySelection;

		/// <summary>
		/// Holds BinBoundaries (indexed up to [bins], one more than the bin count) and Counts.
		/// </summary>
		private SingleHistogram histogramCache;

		//NPlot
		private ColorMap colorMap = ColorMap.Default;

		#region NPlot visualizers
		/// <summary>
		/// Main bars in steel blue; selectionHistogram draws the counts of selected bins over them
		/// in goldenrod, on the same x values.
		/// </summary>
		private HistogramPlot histogram;
		private HistogramPlot selectionHistogram;
		private LinePlot gaussOverlay;
		private Grid grid;
		#endregion

		#region NPlot interaction
		/// <summary>
		/// Mode interactions: box select, the pan pair, or rubber-band zoom, attached according to
		/// which toggle button is checked; axisDrag is always attached.
		/// </summary>
		private RubberBoxSelection boxSelect;
		private HorizontalDrag horDrag;
		private VerticalDrag verDrag;
		private RubberBandSelection rubberSelect;
		private AxisDrag axisDrag;
		#endregion

		#region controls
		private NPlot.Windows.PlotSurface2D surface;
		private System.Windows.Forms.ToolStrip actionTools;
		private System.Windows.Forms.ToolStripButton pan;
		private System.Windows.Forms.ToolStripButton zoom;
		private System.Windows.Forms.ToolStripButton select;
		private System.Windows.Forms.ToolStrip hedStrip;
		private System.Windows.Forms.ToolStripDropDownButton options;
		private System.Windows.Forms.ToolStripMenuItem overlays;
		private System.Windows.Forms.ToolStripMenuItem gaussOverlayButton;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem removeFilter;
		private System.Windows.Forms.ToolStripMenuItem keepFilter;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripLabel toolStripLabel1;
		private System.Windows.Forms.ToolStripComboBox setTool;
		private System.Windows.Forms.ToolStripLabel toolStripLabel2;
		private System.Windows.Forms.ToolStripComboBox Feature;
		private System.Windows.Forms.ToolStripLabel binLabel;
		private System.Windows.Forms.ToolStripTextBox binBox;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripButton selectAll;
		private System.Windows.Forms.ToolStripButton deselect;
		private System.ComponentModel.IContainer components;
		#endregion

		public Histogram()
		{
			this.Name = "Histogram";
			this.Description = "A histogram of the selected feature";

			this.RequiredVersion = new Version(3, 0);

			// Must run before the lines below, which use binBox, gaussOverlayButton and surface.
			InitializeComponent();

			// Defaults to 255 bins when the config has no value; selectedBins is sized to match.
			this.bins = ConfigManager.GetParam("PreprocHistogram_bins", 255);
			this.selectedBins = new bool[bins];
			this.binBox.Text = bins.ToString();
			this.gaussOverlayButton.Checked = ConfigManager.GetParam("PreprocHistogram_gaussOverlay", true);

			//NPlot init
			surface.RightMenu = NPlot.Windows.PlotSurface2D.DefaultContextMenu;
			// Drops the sixth entry of NPlot's default context menu, then sets the remaining list
			// back on the menu.
			surface.RightMenu.MenuItems.RemoveAt(5);
			surface.RightMenu.SetMenuItems(surface.RightMenu.MenuItems);

			this.defaultToolStrip.Items.Remove(this.helpToolStripButton);
			// Keeps the frequency axis from going below zero after any pan or zoom.
			this.surface.InteractionOccured += new InteractionHandler(surface_InteractionOccured);
			this.surface.CopyDataToClipboardEvent += new MethodInvoker(CopyDataToClipboardListener);

			this.histogram = new HistogramPlot();
			this.histogram.Center = false;
			this.histogram.Filled = true;
			this.histogram.RectangleBrush = new RectangleBrushes.Solid(Color.SteelBlue);
			// Single-point placeholder data so the plots have data before the first ReDraw.
			this.histogram.OrdinateData = new int[] { 0 };
			this.histogram.AbscissaData = new int[] { 0 };

			this.selectionHistogram = new HistogramPlot();
			this.selectionHistogram.Center = false;
			this.selectionHistogram.Filled = true;
			this.selectionHistogram.RectangleBrush = new RectangleBrushes.Solid(Color.Goldenrod);
			this.selectionHistogram.OrdinateData = new int[] { 0 };
			this.selectionHistogram.AbscissaData = new int[] { 0 };
			this.selectionHistogram.Label = "Selection";

			this.gaussOverlay = new LinePlot();
			this.gaussOverlay.Color = Color.IndianRed;
			this.gaussOverlay.Pen.Width = 3f;

			this.grid = new Grid();
			this.grid.HorizontalGridType = Grid.GridType.Fine;
			this.grid.VerticalGridType = Grid.GridType.Fine;
			this.grid.MajorGridPen.Color = Color.LightGray;

			// The default color map is replaced only when the config holds the key.
			if (ConfigManager.Contains("PreprocVSPlot_ColorMap"))
			{
				colorMap = ConfigManager.GetParam<ColorMap>("PreprocVSPlot_ColorMap", null);
			}

			MouseButtons mask = MouseButtons.Left | MouseButtons.Middle | MouseButtons.XButton1 | MouseButtons.XButton2;
			this.boxSelect = new RubberBoxSelection();
			// Left, middle and both extra buttons start box selections unless the config names
			// other buttons.
			this.boxSelect.AcceptedButtons = (MouseButtons)ConfigManager.GetParam("PreprocHistPlot_SelectionButtons", (Enum)mask);
			this.boxSelect.SelectionEvent += this.dataSelectListener;
			this.horDrag = new HorizontalDrag();
			this.verDrag = new VerticalDrag();
			this.rubberSelect = new RubberBandSelection();
			this.axisDrag = new AxisDrag(false);

		}

		#region outward accessors

		public ToolStrip HedStrip
		{
			get { return hedStrip; }
			set { hedStrip = value; }
		}

		public bool GaussOverlay
		{
			get { return this.gaussOverlayButton.Checked; }
			set { this.gaussOverlayButton.Checked = value; }
		}

		public int Bins
		{
			get { return this.bins; }
			set
			{
				// Setting the same count is a no-op; zero or negative throws. Array.Resize keeps
				// the flags for the indexes that remain, e.g. 255 to 300 keeps the first 255 flags
				// and adds 45 unset ones.
				if (value == this.bins)
					return;

				if (value <= 0)
					throw new ArgumentException("Cannot be less or equal to 0.");

				this.bins = value;
				Array.Resize(ref selectedBins, bins);
				// Bins are only recomputed on the next SyncGui.
				this.dirtyData = true;
			}
		}

		public override Image Image
		{
			get { return Res.histVisualizer; }
		}

		#endregion

		protected override void OnDataChanged(IndexedDataUnit unit, DataUnitChangedEventArgs e)
		{
			// Invalid data returns at once, leaving the dirty flags and the current plot as they
			// are.
			this.noData = e.HasErrors || !((DataUnit)unit).Validate();
			if (noData)
				return;

			if (setCache == null)
			{
				setCache = unit.PreferedSet;
			}

			//Setup Set
			setTool.Items.Clear();
			// Lists only the sets the data has, in the order Train, Validation, Test.
			if (this.Info.Set(SetType.Train))
				setTool.Items.Add(SetType.Train);
			if (this.Info.Set(SetType.Validation))
				setTool.Items.Add(SetType.Validation);
			if (this.Info.Set(SetType.Test))
				setTool.Items.Add(SetType.Test);

			bool setFound = false;
			for (int i = 0; i < setTool.Items.Count; i++)
			{
				// Reselects the previously shown set by value when it is still listed.
				if (object.Equals(setCache, setTool.Items[i]))
				{
					setTool.SelectedIndex = i;
					setFound = true;
					break;
				}
			}
			// Otherwise falls back to the first listed set and stores it in both set and setCache.
			if (!setFound)
			{
				setTool.SelectedIndex = 0;
				setCache = set = (SetType)setTool.SelectedItem;
			}

			//Setup Feature
			this.UpdateFetureDrop();

			base.OnDataChanged(unit, e);

			// Both flags are raised after the base call, so the next SyncGui rebuilds everything.
			this.dirtySelection = this.dirtyData = true;
		}

		protected override void OnSelectionChanged(IndexedDataUnit unit, bool[] e)
		{
			// e is indexed by set; only a change to the shown set matters, and it needs a full
			// redraw because the bars are built from the selected rows.
			if (e[(int)set])
				dirtyData = true;
		}

		public void SyncGui()
		{
			// ReDraw already calls ReDrawSelections, so a data redraw also covers a pending
			// selection redraw.
			if (dirtyData)
				this.ReDraw();
			else if (this.dirtySelection)
				this.ReDrawSelections();
		}

		public void ReDraw()
		{
			try
			{
				surface.Clear();

				surface.Add(grid);


				surface.XAxis1 = new LinearAxis(-1, 1);
				surface.XAxis1.TicksAngle = -surface.XAxis1.TicksAngle;
				// The axis label is empty while the data has no columns.
				surface.XAxis1.Label = this.Info.Count == 0 ? "" : ((ColumnInfo)this.Feature.SelectedItem).Name; ;

				surface.YAxis1 = new LinearAxis(0, 1);
				surface.YAxis1.Label = "Frequency";

				// Cleared before the work, so a failure caught below is not retried until another
				// change raises the flag again.
				this.dirtyData = false;

				selectionCache = this.IncommingData.GetSelection(this.set);

				// With no columns or an empty selection only the grid and the blank axes are
				// drawn, and the caches keep their earlier values.
				if (this.Info.Count == 0 || selectionCache.IsEmpty)
				{
					dirtySelection = false;
					this.surface.Invalidate(false);
					return;
				}

				dataCache = this.IncommingData[this.set].Data;

				// Takes only the selected rows when the selection covers fewer rows than the set;
				// a full selection uses the matrix as it is.
				Matrix dataMat = (selectionCache.Count < dataCache.Rows) ?
					dataCache[true, selectionCache.GetIndexes()] : dataCache;

				// Builds bins from the column at the feature box's index, among those rows.
				this.histogramCache = new SingleHistogram(this.bins, this.histDataCache = dataMat[false, new int[] { this.Feature.SelectedIndex }].data);

				double[] bounds = this.histogramCache.BinBoundaries;
				// Drops the last boundary so one start value remains per bin, e.g. 4 bins give 5
				// boundaries and 4 starts, matching Counts.
				Array.Resize(ref bounds, bounds.Length - 1);

				histogram.OrdinateData = this.histogramCache.Counts;
				histogram.AbscissaData = bounds;
				histogram.Label = ((ColumnInfo)this.Feature.SelectedItem).Name;
				surface.Add(histogram);

				surface.Add(selectionHistogram);

				if (this.GaussOverlay)
				{
					double µ;
					//f(x) = 1 / (sqrt(2*PI) * stdev) * e ^ ( -0.5 * ( (x - mean) / stdev ) ^ 2 )
					double[][] graph = GenerateGauss(histDataCache, this.histogramCache, 512 > bins ? 512 : bins, out µ);
					gaussOverlay.OrdinateData = graph[1];
					gaussOverlay.AbscissaData = graph[0]; graph = null;
					surface.Add(gaussOverlay);
					// Adds a line at zero and a vertical line at the mean µ returned by
					// GenerateGauss.
					surface.Add(new NPlot.HorizontalLine(0));
					surface.Add(new NPlot.VerticalLine(µ, Color.IndianRed));
				}
				surface.AddInteraction(axisDrag);

				// Reattaches the interaction of whichever mode button is checked.
				if (this.select.Checked)
				{
					surface.AddInteraction(boxSelect);
				}
				else if (this.pan.Checked)
				{
					surface.AddInteraction(horDrag);
					surface.AddInteraction(verDrag);
				}
				else if (this.zoom.Checked)
				{
					surface.AddInteraction(rubberSelect);
				}

				ReDrawSelections();

				// True when the first and last boundaries are equal, i.e. the x range has zero
				// width; the axis is then widened by 1 on each side, e.g. 3..3 becomes 2..4.
				bool hasNan = bounds[0] == this.histogramCache.BinBoundaries[this.bins];

				this.surface.XAxis1.WorldMin = hasNan ? bounds[0] - 1 : bounds[0];
				this.surface.XAxis1.WorldMax = hasNan ? this.histogramCache.BinBoundaries[this.bins] + 1 : this.histogramCache.BinBoundaries[this.bins];
				this.surface.YAxis1.WorldMin = 0;
			}
			catch (Exception e)
			{
				// Failures are only written to standard error; the surface keeps whatever was
				// added before the exception.
				Console.Error.WriteLine("Fanken oxå.. \nXY scatter plott -> redraw:\n" + e);
			}
		}

		/// <summary>
		/// Needs histogramCache from ReDraw and selectedBins of length bins; unflagged bins get a
		/// count of zero, so only flagged bars show above the main ones.
		/// </summary>
		private void ReDrawSelections()
		{
			dirtySelection = false;

			int[] histSelect = new int[bins];
			for (int i = 0; i < bins; i++)
			{
				if (selectedBins[i])
					histSelect[i] = this.histogramCache.Counts[i];
			}
			selectionHistogram.OrdinateData = histSelect;
			selectionHistogram.AbscissaData = histogram.AbscissaData;

			surface.Invalidate(false);
		}

		/// <summary>
		/// Fits a normal curve to data by its mean and standard deviation and scales it by the
		/// histogram's area so the curve and bars share a scale.
		/// </summary>
		protected double[][] GenerateGauss(double[] data, SingleHistogram hst, int count, out double µ)
		{
			//preprocessing calculations for optimization
			Matrix m = new Matrix(data.Length, 1, data, false);

			Matrix mean = Stats.Mean(m); µ = mean[0];
			Matrix stdev = Stats.Stdev(m); double σ = stdev[0];

			// Holds 2σ², so the exponent below equals -0.5·((x-µ)/σ)².
			double σ2 = 2 * σ * σ;

			double area = hst.GetHistogramArea();
			double denominator = Consts.Sqrt2PI * σ;

			double first = hst.BinBoundaries[0];
			// Spreads count points evenly from the first boundary; the last one lies one step
			// before the last boundary, e.g. 0..10 with 512 points gives a step of about 0.0195
			// and a last x of about 9.98.
			double delta = (hst.BinBoundaries[hst.NumBins] - first) / count;

			// f(x) = 1 / (sqrt(2*PI) * σ) * e^( -0.5 * ((x - µ)/σ)^2 ) * n
			double[] x = new double[count];
			double[] y = new double[count];
			for (int i = 0; i < y.Length; i++)
			{
				double temp = (x[i] = first + (i * delta)) - µ;
				y[i] = area * Math.Exp(-(temp * temp) / (σ2)) / denominator;
			}
			return new double[][] { x, y };
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: builds the toolbars and the plot surface and wires the button, combo
		/// box and text box events.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Histogram));
			this.surface = new NPlot.Windows.PlotSurface2D();
			this.actionTools = new System.Windows.Forms.ToolStrip();
			this.pan = new System.Windows.Forms.ToolStripButton();
			this.zoom = new System.Windows.Forms.ToolStripButton();
			this.select = new System.Windows.Forms.ToolStripButton();
			this.selectAll = new System.Windows.Forms.ToolStripButton();
			this.deselect = new System.Windows.Forms.ToolStripButton();
			this.hedStrip = new System.Windows.Forms.ToolStrip();
			this.options = new System.Windows.Forms.ToolStripDropDownButton();
			this.overlays = new System.Windows.Forms.ToolStripMenuItem();
			this.gaussOverlayButton = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.removeFilter = new System.Windows.Forms.ToolStripMenuItem();
			this.keepFilter = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
			this.setTool = new System.Windows.Forms.ToolStripComboBox();
			this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
			this.Feature = new System.Windows.Forms.ToolStripComboBox();
			this.binLabel = new System.Windows.Forms.ToolStripLabel();
			this.binBox = new System.Windows.Forms.ToolStripTextBox();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripContainer1.ContentPanel.SuspendLayout();
			this.toolStripContainer1.SuspendLayout();
			this.actionTools.SuspendLayout();
			this.hedStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStripContainer1
			// 
			// 
			// toolStripContainer1.ContentPanel
			// 
			this.toolStripContainer1.ContentPanel.Controls.Add(this.surface);
			this.toolStripContainer1.Size = new System.Drawing.Size(721, 317);
			this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.hedStrip);
			this.toolStripContainer1.LeftToolStripPanel.Controls.Add(this.actionTools);
			// 
			// surface
			// 
			this.surface.AutoScaleAutoGeneratedAxes = false;
			this.surface.AutoScaleTitle = false;
			this.surface.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.surface.DateTimeToolTip = false;
			this.surface.Dock = System.Windows.Forms.DockStyle.Fill;
			this.surface.Legend = null;
			this.surface.LegendZOrder = -1;
			this.surface.Location = new System.Drawing.Point(0, 0);
			this.surface.Name = "surface";
			this.surface.RightMenu = null;
			this.surface.ShowCoordinates = true;
			this.surface.Size = new System.Drawing.Size(690, 292);
			this.surface.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
			this.surface.TabIndex = 0;
			this.surface.Text = "plotSurface2D1";
			this.surface.Title = "";
			this.surface.TitleFont = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.surface.XAxis1 = null;
			this.surface.XAxis2 = null;
			this.surface.YAxis1 = null;
			this.surface.YAxis2 = null;
			// 
			// actionTools
			// 
			this.actionTools.Dock = System.Windows.Forms.DockStyle.None;
			this.actionTools.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pan,
            this.zoom,
            this.select,
            this.selectAll,
            this.deselect});
			this.actionTools.Location = new System.Drawing.Point(0, 0);
			this.actionTools.Name = "actionTools";
			this.actionTools.Size = new System.Drawing.Size(31, 143);
			this.actionTools.TabIndex = 6;
			this.actionTools.Text = "toolStrip2";
			this.actionTools.AllowMerge = false;
			// 
			// pan
			// 
			this.pan.CheckOnClick = true;
			this.pan.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.pan.Image = ((System.Drawing.Image)(resources.GetObject("pan.Image")));
			this.pan.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.pan.Name = "pan";
			this.pan.Text = "Pan";
			this.pan.ToolTipText = "Pan by dragging";
			this.pan.CheckedChanged += new System.EventHandler(this.pan_CheckedChanged);
			// 
			// zoom
			// 
			this.zoom.CheckOnClick = true;
			this.zoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.zoom.Image = ((System.Drawing.Image)(resources.GetObject("zoom.Image")));
			this.zoom.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.zoom.Name = "zoom";
			this.zoom.Text = "Zoom";
			this.zoom.ToolTipText = "Box Zoom";
			this.zoom.CheckedChanged += new System.EventHandler(this.zoom_CheckedChanged);
			// 
			// select
			// 
			this.select.CheckOnClick = true;
			this.select.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.select.Image = ((System.Drawing.Image)(resources.GetObject("select.Image")));
			this.select.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.select.Name = "select";
			this.select.Text = "Select";
			this.select.CheckedChanged += new System.EventHandler(this.select_CheckedChanged);
			// 
			// selectAll
			// 
			this.selectAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.selectAll.Image = ((System.Drawing.Image)(resources.GetObject("selectAll.Image")));
			this.selectAll.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.selectAll.Name = "selectAll";
			this.selectAll.Text = "Select all";
			this.selectAll.Click += new System.EventHandler(this.selectAll_Click);
			// 
			// deselect
			// 
			this.deselect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.deselect.Image = ((System.Drawing.Image)(resources.GetObject("deselect.Image")));
			this.deselect.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.deselect.Name = "deselect";
			this.deselect.Text = "Deselect";
			this.deselect.ToolTipText = "Clear the selection";
			this.deselect.Click += new System.EventHandler(this.deselect_Click);
			// 
			// hedStrip
			// 
			this.hedStrip.Dock = System.Windows.Forms.DockStyle.None;
			this.hedStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.options,
            this.toolStripSeparator3,
            this.toolStripLabel1,
            this.setTool,
            this.toolStripLabel2,
            this.Feature,
            this.binLabel,
            this.binBox});
			this.hedStrip.Location = new System.Drawing.Point(this.defaultToolStrip.Right, 0);
			this.hedStrip.Name = "hedStrip";
			this.hedStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.hedStrip.Size = new System.Drawing.Size(373, 25);
			this.hedStrip.TabIndex = 7;
			this.hedStrip.Text = "toolStrip2";
			this.hedStrip.AllowMerge = false;
			// 
			// options
			// 
			this.options.AutoToolTip = false;
			this.options.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.options.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.overlays,
            this.toolStripMenuItem1});
			this.options.Image = ((System.Drawing.Image)(resources.GetObject("options.Image")));
			this.options.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.options.Name = "options";
			this.options.Text = "Options";
			// 
			// overlays
			// 
			this.overlays.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.gaussOverlayButton});
			this.overlays.Name = "overlays";
			this.overlays.Text = "Distribution Overlays";
			// 
			// gaussOverlayButton
			// 
			this.gaussOverlayButton.Checked = true;
			this.gaussOverlayButton.CheckOnClick = true;
			this.gaussOverlayButton.CheckState = System.Windows.Forms.CheckState.Checked;
			this.gaussOverlayButton.Name = "gaussOverlayButton";
			this.gaussOverlayButton.Text = "Gaussian";
			this.gaussOverlayButton.Click += new System.EventHandler(this.gaussOverlayButton_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.removeFilter,
            this.keepFilter});
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Text = "Create Filters";
			// 
			// removeFilter
			// 
			this.removeFilter.Name = "removeFilter";
			this.removeFilter.Text = "Remove Selected";
			this.removeFilter.Click += new System.EventHandler(this.removeFilter_Click);
			// 
			// keepFilter
			// 
			this.keepFilter.Name = "keepFilter";
			this.keepFilter.Text = "Keep Seleced";
			this.keepFilter.Click += new System.EventHandler(this.keepFilter_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			// 
			// toolStripLabel1
			// 
			this.toolStripLabel1.Name = "toolStripLabel1";
			this.toolStripLabel1.Text = "Set";
			// 
			// setTool
			// 
			this.setTool.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.ImageAndText;
			this.setTool.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.setTool.MaxDropDownItems = 3;
			this.setTool.Name = "setTool";
			this.setTool.Size = new System.Drawing.Size(75, 25);
			this.setTool.SelectedIndexChanged += new System.EventHandler(this.setTool_SelectedIndexChanged);
			// 
			// toolStripLabel2
			// 
			this.toolStripLabel2.Name = "toolStripLabel2";
			this.toolStripLabel2.Text = "Feature";
			// 
			// Feature
			// 
			this.Feature.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.ImageAndText;
			this.Feature.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.setTool.MaxDropDownItems = 30;
			this.Feature.Name = "Feature";
			this.Feature.Size = new System.Drawing.Size(75, 25);
			this.Feature.SelectedIndexChanged += new System.EventHandler(this.Feat_SelectedIndexChanged);
			// 
			// binLabel
			// 
			this.binLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.binLabel.Image = ((System.Drawing.Image)(resources.GetObject("binLabel.Image")));
			this.binLabel.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.binLabel.Name = "binLabel";
			this.binLabel.Text = " Bins ";
			this.binLabel.ToolTipText = "Number of histogram bins.";
			// 
			// binBox
			// 
			this.binBox.AcceptsReturn = true;
			this.binBox.AutoSize = false;
			this.binBox.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.binBox.MaxLength = 4;
			this.binBox.Name = "binBox";
			this.binBox.Size = new System.Drawing.Size(30, 25);
			this.binBox.Text = "1";
			this.binBox.ToolTipText = "Number of histogram bins.";
			this.binBox.Leave += new System.EventHandler(this.binBox_Leave);
			this.binBox.DoubleClick += new System.EventHandler(this.binBox_DoubleClick);
			this.binBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.binBox_KeyDown);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			// 
			// Histogram
			// 
			this.Name = "Histogram";
			this.Size = new System.Drawing.Size(721, 317);
			this.toolStripContainer1.ContentPanel.ResumeLayout(false);
			this.toolStripContainer1.ResumeLayout(false);
			this.toolStripContainer1.PerformLayout();
			this.actionTools.ResumeLayout(true);
			this.hedStrip.ResumeLayout(true);
			this.ResumeLayout(false);

		}

		void surface_InteractionOccured(object sender)
		{
			// Clamps either Y axis at zero, since frequencies cannot be negative.
			if (surface.YAxis1 != null && surface.YAxis1.WorldMin < 0)
				surface.YAxis1.WorldMin = 0;
			if (surface.YAxis2 != null && surface.YAxis2.WorldMin < 0)
				surface.YAxis2.WorldMin = 0;
		}

		//events

		//NPlot
		protected void dataSelectListener(NPlot.IPlotSurface2D surface, WorldSpacialBoxSelection s)
		{
			// Mapping a box to rows relies on the caches from the last ReDraw, so the selection is
			// refused while they are stale.
			if (this.dirtyData)
			{
				MessageBox.Show("no!");
				return;
			}

			//Convert box selection to bin selection
			bool[] box = new bool[bins];
			double[] binBoundaries = this.histogramCache.BinBoundaries;
			int[] counts = this.histogramCache.Counts;
			// A bin is in the box when its midpoint lies within the box's x range and its count
			// exceeds the box's lower y, e.g. bin [2,4) has midpoint 3, inside 2.5..5.
			for (int i = 0; i < bins; i++)
			{
				double binMiddle = (binBoundaries[i] + binBoundaries[i + 1]) / 2;
				box[i] = binMiddle >= s.XAxis1Min && binMiddle <= s.XAxis1Max && counts[i] > s.YAxis1Min;
			}

			//Convert bin selections to row selections
			List<int> rows = new List<int>();
			int feature = this.Feature.SelectedIndex;

			// Groups runs of consecutive boxed bins; binf ends on the first unboxed bin, so the
			// run covers boundaries[i] to boundaries[binf], e.g. bins 2–4 give
			// boundaries[2]..boundaries[5] and scanning resumes at 6.
			for (int i = 0, binf = 0; i < bins; i = ++binf)
			{
				if (box[i])
				{
					while (++binf < bins && box[binf])
					{
					}
					double startBin = binBoundaries[i],
						stopBin = binBoundaries[binf];

					// Scans every row of the incoming selection once per run, keeping values
					// within the run's boundaries, both ends included.
					foreach (RowRange rr in this.selectionCache.Rows)
					{
						for (int j = rr.Row; j < rr.AfterLast; j++)
						{
							double val = this.dataCache[j, feature];
							if (val >= startBin && val <= stopBin)
								rows.Add(j);
						}
					}
				}
			}

			// Rows are appended run by run, so sorting puts them in ascending order before they
			// are packed into ranges.
			rows.Sort();

			List<RowRange> rowRanges = RowRange.From(rows);

			//Setup
			Selection sel = this.DataUnit.GetSelection(this.set);

			//Create the selection
			if (Control.ModifierKeys == ConfigManager.Keys.IncrementalSelect)
			{
				// Modifier keys must match exactly; holding any extra key falls through to
				// replacing the selection.
				for (int i = 0; i < this.bins; i++)
					this.selectedBins[i] |= box[i];
				sel.Add(rowRanges);
			}
			else if (Control.ModifierKeys == ConfigManager.Keys.DecrementalSelect)
			{
				for (int i = 0; i < this.bins; i++)
					if (box[i])
						this.selectedBins[i] = false;
				sel.Remove(rowRanges);
			}
			else
			{
				// Replaces the flags with the box array itself, which has length bins.
				this.selectedBins = box;
				sel.Rows = rowRanges;
			}

			//set the flag
			this.DataUnit.FlagNextSelectManual();

			//send the selections
			this.DataUnit.SetSelection(this.set, sel);
			this.dirtySelection = true;
		}

		protected virtual void CopyDataToClipboardListener()
		{
			// Copies the unit's own selection if it has one, otherwise the incoming selection, or
			// every cached row when that one is empty or covers all rows; dataCache must already
			// be filled by ReDraw.
			Selection incomming = this.IncommingData.GetSelection(this.set);
			Selection selection = this.DataUnit.GetSelection(this.set);
			if (selection == null || selection.IsEmpty)
			{
				if (incomming == null || incomming.IsEmpty || incomming.Count == dataCache.Rows)
					Clipboard.SetText(SimpleCsv.ToCSVString(this.IncommingData.Info.GetNames(), dataCache));
				else
					Clipboard.SetText(SimpleCsv.ToCSVString(this.IncommingData.Info.GetNames(), dataCache.GetSortedRows(incomming.GetIndexes())));
			}
			else
			{
				Clipboard.SetText(
					SimpleCsv.ToCSVString(this.IncommingData.Info.GetNames(),
					(selection.Count < dataCache.Rows) ? dataCache.GetSortedRows(selection.GetIndexes()) : dataCache)
					);
			}
		}

		private void gaussOverlayButton_Click(object sender, EventArgs e)
		{
			// CheckOnClick has already flipped the check, so GaussOverlay reads the new state on
			// the next redraw.
			this.dirtyData = true;
		}

		private void applyFiltersToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DialogResult result = MessageBox.Show("Permanent Action.", "Confirm", MessageBoxButtons.YesNo);
			if (result == DialogResult.Yes)
			{
				this.DataUnit.FlattenAndDeployFilters();
			}
		}

		private void dropLocalFiltersToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DialogResult result = MessageBox.Show("Permanent Action.", "Confirm", MessageBoxButtons.YesNo);
			if (result == DialogResult.Yes)
			{
				this.DataUnit.Filters.Clear();
				this.DataUnit.ReCalc(false);
			}
		}

		private void removeFilter_LocalClick(object sender, EventArgs e)
		{
			DropRowFilter drop = new DropRowFilter(this);
			drop[this.set] = this.DataUnit.GetSelection(this.set).GetIndexes();
			this.DataUnit.AddFilter(drop);
			this.DataUnit.ReCalc(false);
		}

		/// <summary>
		/// Drops the rows of the unit's current selection for the shown set, then flattens and
		/// deploys the filters.
		/// </summary>
		private void removeFilter_Click(object sender, EventArgs e)
		{
			DropRowFilter drop = new DropRowFilter(this);
			drop[this.set] = this.DataUnit.GetSelection(this.set).GetIndexes();
			this.DataUnit.AddFilter(drop);
			this.DataUnit.FlattenAndDeployFilters();
		}

		private void keepFilter_LocalClick(object sender, EventArgs e)
		{
			KeepRowFilter drop = new KeepRowFilter(this);
			drop[this.set] = this.DataUnit.GetSelection(this.set).GetIndexes();
			this.DataUnit.AddFilter(drop);
			this.DataUnit.ReCalc(false);
		}

		private void keepFilter_Click(object sender, EventArgs e)
		{
			// Same as removeFilter_Click but keeps only the selected rows.
			KeepRowFilter drop = new KeepRowFilter(this);
			drop[this.set] = this.DataUnit.GetSelection(this.set).GetIndexes();
			this.DataUnit.AddFilter(drop);
			this.DataUnit.FlattenAndDeployFilters();
		}

		private void selectAll_Click(object sender, EventArgs e)
		{
			// Flags every bin and copies the parent selection of the set into the unit.
			for (int i = 0; i < this.selectedBins.Length; i++)
				this.selectedBins[i] = true;
			this.DataUnit.CloneParentSelection(set);
			this.dirtySelection = true;
		}

		private void pan_CheckedChanged(object sender, EventArgs e)
		{
			// The three mode buttons are exclusive: unchecking the others fires their handlers,
			// which detach their interactions.
			if (pan.Checked)
			{
				zoom.Checked = false;
				select.Checked = false;
				surface.AddInteraction(this.horDrag);
				surface.AddInteraction(this.verDrag);
			}
			else
			{
				surface.RemoveInteraction(this.horDrag);
				surface.RemoveInteraction(this.verDrag);
			}
		}

		private void select_CheckedChanged(object sender, EventArgs e)
		{
			if (select.Checked)
			{
				pan.Checked = false;
				zoom.Checked = false;
				surface.AddInteraction(this.boxSelect);
			}
			else
			{
				surface.RemoveInteraction(this.boxSelect);
			}
		}

		private void zoom_CheckedChanged(object sender, EventArgs e)
		{
			if (zoom.Checked)
			{
				pan.Checked = false;
				select.Checked = false;
				surface.AddInteraction(this.rubberSelect);
			}
			else
			{
				surface.RemoveInteraction(this.rubberSelect);
			}
		}

		private void deselect_Click(object sender, EventArgs e)
		{
			// Clears every bin flag and the unit's selection for the shown set.
			for (int i = 0; i < this.selectedBins.Length; i++)
				this.selectedBins[i] = false;
			this.DataUnit.ClearSelection(this.set);
			this.dirtySelection = true;
		}

		private void setTool_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Compares by reference, so only a different item object updates set and forces a
			// redraw.
			if (this.setCache == setTool.SelectedItem)
				return;

			this.set = (SetType)(setCache = setTool.SelectedItem);
			this.dirtyData = true;
		}

		/// <summary>
		/// Lists the features of the incoming data in the feature box. The feature shown before
		/// stays chosen while the data still has it; otherwise the first one is.
		/// </summary>
		private void UpdateFetureDrop()
		{
			object old = featCache;
			Feature.Items.Clear();
			foreach (ColumnInfo ci in this.Info)
				Feature.Items.Add(ci);
			if (Feature.Items.Count == 0)
				return;
			int i = old == null ? -1 : Feature.Items.IndexOf(old);
			Feature.SelectedIndex = i < 0 ? 0 : i;
		}

		private void Feat_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Like setTool: a different item object marks the data dirty for the next SyncGui.
			if (this.featCache == Feature.SelectedItem)
				return;

			featCache = Feature.SelectedItem;
			this.dirtyData = true;
		}

		private void binBox_Leave(object sender, EventArgs e)
		{
			this.TrySetBins();
		}

		/// <summary>
		/// Wired to KeyUp: Return applies the typed count, Escape restores the current one.
		/// </summary>
		private void binBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				this.TrySetBins();
			}
			else if (e.KeyCode == Keys.Escape)
			{
				this.binBox.Text = this.bins.ToString();
			}
		}

		private void binBox_DoubleClick(object sender, EventArgs e)
		{
			this.TrySetBins();
		}

		private void TrySetBins()
		{
			int temp;
			// The positive check means the Bins setter never throws here; it only raises
			// dirtyData.
			if (int.TryParse(this.binBox.Text, out temp) && temp > 0)
				this.Bins = temp;
			// Always rewritten from bins, so unparsable input and counts below 1 revert to the
			// current count.
			this.binBox.Text = this.bins.ToString();
		}

		protected override void copyToolStripButton_Click(object sender, EventArgs e)
		{
			// Copies through the surface's own clipboard command.
			this.surface.CopyDataToClipboard();
		}

		protected override void printToolStripButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.surface.Print(true);
			}
			catch (Exception ex)
			{


				// Printing errors are reported in a message box and leave the view unchanged.
				MessageBox.Show("Printing Failed!" + Environment.NewLine + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
