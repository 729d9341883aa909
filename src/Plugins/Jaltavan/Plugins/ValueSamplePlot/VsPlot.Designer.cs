using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Extras;
using Jaltavan.GLib;
using Jaltavan.Visualizers;
using Jaltavan.Maths;
using Jaltavan.Plugins.VisualizerFilters;

using NPlot;
using NPlot.Windows;
using NPlotExtensions;

namespace Jaltavan.Plugins.ValueSamplePlot
{
	public class VsPlot : BasicUnitVisualizer, DeSynced
	{
		#region Designer
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ToolStripContainer toolStripContainer1;
		private NPlot.Windows.PlotSurface2D surface;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton saveToolStripButton;
		private System.Windows.Forms.ToolStripButton printToolStripButton;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator;
		private System.Windows.Forms.ToolStripButton cutToolStripButton;
		private System.Windows.Forms.ToolStripButton copyToolStripButton;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripButton helpToolStripButton;

		private System.Collections.Generic.List<PlotInfo> dataRetrieve;
		private Jaltavan.Core.GuiInteractionKeys GuiKeys;
		private NPlotExtensions.HorizontalSelection horizontalSelect;
		private NPlot.Windows.PlotSurface2D.Interactions.HorizontalDrag horDrag;
		private NPlot.Windows.PlotSurface2D.Interactions.VerticalDrag verDrag;
		private NPlot.Windows.PlotSurface2D.Interactions.RubberBandSelection rubberSelect;
		private NPlot.Windows.PlotSurface2D.Interactions.AxisDrag axisDrag;
		private NPlot.Grid grid;
		private System.Windows.Forms.ToolStrip hedStrip;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripButton selectAll;
		private ToolStripButton deselect;
		private ToolStrip actionTools;
		private ToolStripButton pan;
		private ToolStripButton zoom;
		private ToolStripButton select;
		private ToolStripDropDownButton options;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripMenuItem XAxisButton;
		private ToolStripMenuItem YAxisButton;
		private ToolStripMenuItem plotMode;
		private ToolStripMenuItem linePlotMode;
		private ToolStripMenuItem scatterPlotMode;
		private ToolStripMenuItem linearX;
		private ToolStripMenuItem logarithmicX;
		private ToolStripMenuItem linearY;
		private ToolStripMenuItem logarithmicY;
		private ToolStripMenuItem selectionOnly;
		private ToolStripDropDownButton setTool;
		private ToolStripMenuItem training;
		private ToolStripMenuItem validation;
		private ToolStripMenuItem test;
		private ToolStripMenuItem makeFilterToolStripMenuItem;
		private ToolStripMenuItem removeSelectedFilter;
		private ToolStripMenuItem keepSelectedFilter;
		private ToolStripDropDownButton FeatureDropList;
		#endregion

		Jaltavan.Data.SetType set;
		bool dirtyData = false;
		bool dirtySelection = false;
		Matrix dataCache = default(Matrix);
		Matrix[] delivery = new Matrix[0];
		System.Collections.Generic.List<Jaltavan.Visualizers.Info> displayed = new System.Collections.Generic.List<Jaltavan.Visualizers.Info>();
		System.Collections.Generic.List<PointPlot> selectionPlots = new System.Collections.Generic.List<PointPlot>();
		int markerSize = 3;
		Marker.MarkerType markerType = Marker.MarkerType.FilledTriangle;
		int selectMarkerSize = 5;
		Marker.MarkerType selectMarkerType = Marker.MarkerType.Circle;
		bool setNotSet = true;

		private struct PlotInfo
		{
			///<summary>
			/// One plot per investigated selection
			///</summary>
			public NPlot.BaseSequencePlot Plot;

			///<summary>
			/// An information object, what the parent unit believes the data to represent.
			///</summary>
			public Jaltavan.Visualizers.Info Info;

			///<summary>
			/// index into the actual unit's data.
			///</summary>
			public int[] Index;

			public PlotInfo(NPlot.BaseSequencePlot plot, Jaltavan.Visualizers.Info info, int[] index)
			{
				this.Plot = plot;
				this.Info = info;
				this.Index = index;
			}
		}

		public VsPlot()
		{
			// Kick off C# automated init
			InitializeComponent();

			// Set up inits the designer does not control well or handle well.
			// First fix if the presence of the new skin breaks things
			hedStrip.PerformLayout();
			actionTools.PerformLayout();
			toolStrip1.PerformLayout();

			// init displays
			linePlotMode.Checked = true;
			scatterPlotMode.Checked = true;
			surface.ShowCoordinates = false;
			surface.RightMenu = NPlot.Windows.PlotSurface2D.DefaultContextMenu;
			surface.RightMenu.MenuItems.RemoveAt(5);
			surface.RightMenu.SetMenuItems(surface.RightMenu.MenuItems);
			surface.CopyDataToClipboardEvent += new MethodInvoker(CopyDataToClipboardListener);

			// remove what's not needed, or that the mother Vis promisses to take care of
			options.DropDownItems.Remove(XAxisButton);
			options.DropDownItems.Remove(YAxisButton);
			toolStrip1.Items.Remove(cutToolStripButton);
			toolStrip1.Items.Remove(helpToolStripButton);

			// Grid is the only plot that won't ever changed live. Add once.
			grid = new Grid();
			grid.HorizontalGridType = Grid.GridType.Coarse;
			grid.VerticalGridType = Grid.GridType.Coarse;
			grid.MajorGridPen.Color = Color.LightGray;

			GuiKeys = new Core.GuiInteractionKeys();
			if ((GuiKeys.IncrementalSelect & Keys.Modifiers) == 0 || (GuiKeys.DecrementalSelect & Keys.Modifiers) == 0)
			{
				GuiKeys.IncrementalSelect = Keys.Shift;
				GuiKeys.DecrementalSelect = Keys.Alt;
			}
			// Set up Marker type for unselected- items
			try { markerType = (Marker.MarkerType)Enum.Parse(typeof(Marker.MarkerType), ConfigManager.GetParam("PreprocVSPlot_MarkerType", markerType.ToString())); }
			catch { ConfigManager.SetParam("PreprocVSPlot_MarkerType", markerType.ToString()); }
			markerSize = ConfigManager.GetParam("PreprocVSPlot_MarkerSize", markerSize);

			// Set up Marker type for selected- items
			try { selectMarkerType = (Marker.MarkerType)Enum.Parse(typeof(Marker.MarkerType), ConfigManager.GetParam("PreprocVSPlot_SelectMarkerType", selectMarkerType.ToString())); }
			catch { ConfigManager.SetParam("PreprocVSPlot_SelectMarkerType", selectMarkerType.ToString()); }
			selectMarkerSize = ConfigManager.GetParam("PreprocVSPlot_SelectMarkerSize", selectMarkerSize);

			if (ConfigManager.Contains("PreprocVSPlot_ColorMap")) { colorMap = ConfigManager.GetParam<ColorMap>("PreprocVSPlot_ColorMap", null); }

			linearX.Checked = true;
			logarithmicX.Checked = ConfigManager.GetParam("PreprocVSPlot_LogXAxis", false);
			linearY.Checked = true;
			logarithmicY.Checked = ConfigManager.GetParam("PreprocVSPlot_LogYAxis", false);

			MouseButtons defaultSelection = MouseButtons.Left | MouseButtons.Middle | MouseButtons.XButton1 | MouseButtons.XButton2;
			horizontalSelect = new HorizontalSelection();
			horizontalSelect.AcceptedButtons = (MouseButtons)ConfigManager.GetParam("PreprocVSPlot_SelectionButtons", (Enum)defaultSelection);
			horizontalSelect.SelectionEvent += new SpacialSelectEventHandler(dataSelectListener);

			horDrag = new NPlot.Windows.PlotSurface2D.Interactions.HorizontalDrag();
			verDrag = new NPlot.Windows.PlotSurface2D.Interactions.VerticalDrag();
			rubberSelect = new NPlot.Windows.PlotSurface2D.Interactions.RubberBandSelection();
			axisDrag = new NPlot.Windows.PlotSurface2D.Interactions.AxisDrag(false); // bool All

			AttachEvent += new SingleEventHandler<bool>(AttachListener);
			Name = "Value vs Sample";
			Description = "A 1½D Plot where sample values are plotted versus their sample index";
            RequiredVersion = new System.Version(3, 0);
		}

		public bool SelectionOnly
		{
			get { return selectionOnly.Checked; }
			set { selectionOnly.Checked = value; }
		}

		void AttachListener(bool attached)
		{
			if (attached)
			{
				foreach (Jaltavan.Visualizers.Info[] col in base.IncommingColumns)
				{
					if (col.Length > 0)
					{
						displayed = new System.Collections.Generic.List<Jaltavan.Visualizers.Info>(col);
						break;
					}
				}
			}
		}

		protected override void OnDataChanged(IndexedDataUnit unit, DataUnitChangedEventArgs e)
		{
			if (e.HasErrors) return;

			if (setNotSet)
			{
				setNotSet = false;
				set = unit.PreferedSet;
			}
			this.training.Enabled = unit.GetSelection(Jaltavan.Data.SetType.Training) != null && IncommingColumns[(int)Jaltavan.Data.SetType.Training].Length > 0;
			this.validation.Enabled = unit.GetSelection(Jaltavan.Data.SetType.Validation) != null && IncommingColumns[(int)Jaltavan.Data.SetType.Validation].Length > 0;
			this.test.Enabled = unit.GetSelection(Jaltavan.Data.SetType.Testing) != null && IncommingColumns[(int)Jaltavan.Data.SetType.Testing].Length > 0;

			bool wasVisible = false;
			switch(set)
			{
				case SetType.Training:
					wasVisible = training.Checked;
					training.Checked = true;
					break;
				case SetType.Validation:
					wasVisible = validation.Checked;
					validation.Checked = true;
					break;
				case SetType.Testing:
					wasVisible = test.Checked;
					test.Checked = true;
					break;
			}
			
			// if view was changed because the old one was no longer available, update view
			if(wasVisible)
				UpdateFetureDrop();

			base.OnDataChanged(unit, e);
			dirtySelection = dirtyData = true;
		}

		void UpdateFetureDrop()
		{
            	// try to find new info object
            List<ToolStripMenuItem> newDropDown = new List<ToolStripMenuItem>();
            List<Info> newDisplayed = new List<Info>();
            foreach (Info item in IncommingColumns[(int)set])
            {
                bool found = false;
                foreach (ToolStripMenuItem dropDown in FeatureDropList.DropDownItems)
                {
                    if ((found = dropDown.Text == item.Name))
                    {
                        newDropDown.Add(dropDown);
                        dropDown.Tag = item;
                        if (!dropDown.Checked) break; // if not checked even if it was last time, then go to next above.
                        newDisplayed.Add(item);
                        break;
                    }
                }
                if (!found)
                {
                    ToolStripMenuItem newSelect = new ToolStripMenuItem();
                    newSelect.Checked = false;
                    newSelect.CheckOnClick = true;
                    newSelect.Text = item.Name;
                    newSelect.Tag = item;
                    newDropDown.Add(newSelect);
                    newSelect.CheckedChanged += new EventHandler(FeatureSelectionChanged);
                }
            }
            if (newDisplayed.Count == 0)
                foreach (Info item in IncommingColumns[(int)set])
                    if (item.Name == newDropDown[0].Text)
                    {
                        newDisplayed.Add(item);
                        newDropDown[0].Checked = true;
                        break;
                    }
            FeatureDropList.DropDownItems.Clear();
            FeatureDropList.DropDownItems.AddRange(newDropDown.ToArray());
            displayed = newDisplayed;
            colorizeFeatures();
      	}

		protected override void OnSelectionChanged(IndexedDataUnit unit, bool[] e)
		{
			if (e[(int)this.set]) dirtyData = true;
		}

		protected void FeatureSelectionChanged(object sender, EventArgs e)
		{
			surface.ShowCoordinates = false;
			ToolStripMenuItem senderItem = (ToolStripMenuItem)sender;
			Info senderInfo = (Info)senderItem.Tag;
			if (senderItem.Checked)
			{
				displayed.Add(senderInfo);
				displayed.Sort();
			}
			else
			{
				displayed.Remove(senderInfo);
				if (displayed.Count <= 0)
				{
					senderItem.Checked = true;
					return;
				}
			}
			dirtyData = true;
			colorizeFeatures();
		}

		protected void colorizeFeatures()
		{
			foreach (ToolStripMenuItem dropItem in FeatureDropList.DropDownItems)
			{
				int index = displayed.IndexOf((Info)dropItem.Tag);
				if (index < 0)
				{
					if (dropItem.Image != null)
						dropItem.Image.Dispose();
					dropItem.Image = null;
					continue;
				}
				Bitmap image = (Bitmap)dropItem.Image;
				if (image == null) image = new Bitmap(1, 1);
				image.SetPixel(0, 0, this.colorMap[index]);
				dropItem.Image = image;
			}
		}

        #region Options

		ColorMap colorMap = ColorMap.Default;

		#endregion

		public override System.Drawing.Image Image
		{
			get { return Jaltavan.Plugins.ValueSamplePlot.Properties.Resources.SimplePlot; }
		}

		public void ReDrawSelections()
		{
			dirtySelection = false;
			if (this.SelectionOnly && (dataRetrieve == null || dataRetrieve.Count == 0))
				return;
			Selection collection = DataUnit.GetSelection(this.set);
			int[] filteredSamples = this.SelectionOnly ? dataRetrieve[0].Index : null;

			int o = 0;
			for (int i = 0; i < this.displayed.Count; i++)
			{
				int selectIndex = 0;
				foreach (RowRange set in collection.Rows)
				{
					PointPlot selectPlot = o < this.selectionPlots.Count ? this.selectionPlots[o] : new PointPlot();
					selectPlot.Marker = new Marker(selectMarkerType, selectMarkerSize, ColorMap.Invert(colorMap[i]));
					selectPlot.OrdinateData = dataCache[set.Row, set.Count, displayed[i].Nr, 1].data;
					int index;
					if(!this.SelectionOnly)
						index = set.Row;
					else
						index = System.Array.BinarySearch(filteredSamples, selectIndex, filteredSamples.Length - selectIndex, set.Row);
					selectIndex = index;
					int[] abcissa = Jaltavan.Maths.Integer.Array(index, set.Count);
					selectIndex += set.Count;
					selectPlot.AbscissaData = abcissa;
					selectPlot.Label = displayed[i].Name;
					if (o++ >= selectionPlots.Count)
					{
						selectionPlots.Add(selectPlot);
						surface.Add(selectPlot);
					}
				}
			}

			while (o < selectionPlots.Count)
			{
				surface.Remove(selectionPlots[o], false);
				selectionPlots.RemoveAt(o);
			}

			surface.Invalidate(false);
		}

		public void ReDraw()
		{
			surface.Clear();

			surface.Add(grid);
			selectionPlots.Clear();
			dirtyData = false;

			if (displayed == null || displayed.Count == 0)
			{
				surface.XAxis1 = new NPlot.LinearAxis(0, 1);
				surface.YAxis1 = new NPlot.LinearAxis(0, 1);
				surface.Invalidate(false);
				return;
			}

			LabelAxis labelAxis;
			Selection collection = IncommingData.GetSelection(this.set);
			this.dataRetrieve = new System.Collections.Generic.List<PlotInfo>();

			this.dataCache = this.DataUnit[this.set].Data;
			if (collection.IsEmpty || this.dataCache.Rows < 1 || (!linePlotMode.Checked && !scatterPlotMode.Checked))
			{ // If no selection, No reason to continue if selected plot != showing-mode
				surface.XAxis1 = new NPlot.LinearAxis(0, 1);
				surface.YAxis1 = new NPlot.LinearAxis(0, 1);
				surface.Invalidate(false);
				return;
			}

			if (logarithmicY.Checked)
				surface.YAxis1 = new NPlot.LogAxis();

			if (SelectionOnly)
			{
				int[] index = collection.GetIndexes();
				if (index.Length < 1)
				{ // Force Handle empty selection
					surface.XAxis1 = new NPlot.LinearAxis(0, 1);
					surface.YAxis1 = new NPlot.LinearAxis(0, 1);
					surface.Invalidate(false);
					return;
				}
				Matrix data = this.dataCache[true, index];
				int[] resampled = Jaltavan.Maths.Integer.Array(0, index.Length);

				for (int i = 0; i < displayed.Count; i++)
				{
					if (linePlotMode.Checked)
					{
						LinePlot added = new LinePlot();
						added.OrdinateData = data[false, displayed[i].Nr].data;
						added.AbscissaData = resampled;
						added.Label = displayed[i].Name;
						added.Color = colorMap[i];
						surface.Add(added);
						dataRetrieve.Add(new PlotInfo(added, displayed[i], index));
					}
					if (scatterPlotMode.Checked)
					{
						PointPlot added = new PointPlot();
						added.Marker = new Marker(markerType, markerSize, colorMap[i]);
						added.OrdinateData = data[false, displayed[i].Nr].data;
						added.AbscissaData = resampled;
						added.Label = displayed[i].Name;
						surface.Add(added);
						dataRetrieve.Add(new PlotInfo(added, displayed[i], index));
					}
				}
				// Setup a new label for the axis
				labelAxis = new LabelAxis(surface.XAxis1);
				for (int i = 0; i < index.Length; i++)
				{
					labelAxis.AddLabel(index[i].ToString(), i);
				}
				surface.XAxis1 = labelAxis;
			}
			else
			{
				if (logarithmicX.Checked) surface.XAxis1 = new NPlot.LogAxis();
				for (int d = 0; d < displayed.Count; d++)
				{
					foreach (RowRange selection in collection.Rows)
					{
						if (linePlotMode.Checked)
						{
							LinePlot added = new LinePlot();
							added.OrdinateData = dataCache[selection.Row, selection.Count, displayed[d].Nr, 1].data;
							int[] index = Integer.Array(selection.Row, selection.Count);
							added.AbscissaData = index;
							added.Label = displayed[d].Name;
							added.Color = colorMap[d];
							surface.Add(added);
							dataRetrieve.Add(new PlotInfo(added, displayed[d], index));
						}
						if (scatterPlotMode.Checked)
						{
							PointPlot added = new PointPlot();
							added.Marker = new Marker(markerType, markerSize, colorMap[d]);
							added.OrdinateData = dataCache[selection.Row, selection.Count, displayed[d].Nr, 1].data;
							int[] index = Integer.Array(selection.Row, selection.Count);
							added.AbscissaData = index;
							added.Label = displayed[d].Name;
							surface.Add(added);
							dataRetrieve.Add(new PlotInfo(added, displayed[d], index));
						}
					}
				}
			}

			// Add interaction
			if (pan.Checked)
			{
				surface.AddInteraction(horDrag);
				surface.AddInteraction(verDrag);
			}
			else if (select.Checked)
			{
				surface.AddInteraction(horizontalSelect);
			}
			else if (zoom.Checked)
			{
				surface.AddInteraction(rubberSelect);
			}
			surface.AddInteraction(axisDrag);

			ReDrawSelections();
		}

		public void SyncGui()
		{
			if (dirtyData)
				ReDraw();
			if (dirtySelection)
				ReDrawSelections();
		}
		
		#region listeners

		///<summary>Function listening of the selection within the surface2D</summary>
		protected void dataSelectListener(IPlotSurface2D surface, WorldSpacialBoxSelection selections)
		{
			List<RowRange> selected = new List<RowRange>();
			Selection selection = IncommingData.GetSelection(set);

			int SelectedMax;

			int rowMin = (int)System.Math.Ceiling(selections.XAxis1Min);
			int rowMax = (int)System.Math.Floor(selections.XAxis1Max) + 1;

			if (SelectionOnly)
			{
				int itr = 0;

				foreach (RowRange range in selection.Rows)
				{
					if (itr >= rowMin && itr < rowMax)
					{
						if ((itr = itr + range.Count) <= rowMax)
						{
							selected.Add(range);
						}
						else
						{

							selected.Add(new RowRange(range.Row, range.Count - (itr - rowMax)));
						}
					}
					else if (itr < rowMax)
					{
						if ((itr = itr + range.Count) > rowMin)
						{
							selected.Add(new RowRange(range.Row + (range.Count - (itr - rowMin)), ((itr <= rowMax) ? (itr) : (rowMax)) - rowMin));
						}
					}
				}
				// the origin index of a selected sample after filtering(show selected samples) or not
			}
			else
			{
				foreach (RowRange range in selection.Rows)
				{
					if (range.Row >= rowMin && range.Row < rowMax)
					{
						if ((SelectedMax = range.AfterLast) <= rowMax)
						{
							selected.Add(range);
						}
						else
						{
							selected.Add(new RowRange(range.Row, rowMax - range.Row));

						}
					}
					else if (range.Row < rowMax)
					{
						if ((SelectedMax = range.AfterLast) > rowMin)
						{
							selected.Add(new RowRange(rowMin, ((SelectedMax <= rowMax) ? (SelectedMax) : (rowMax)) - rowMin));
						}
					}
				}
			}
			Selection dataSelection = DataUnit.GetSelection(set);
			{
				if (System.Windows.Forms.Control.ModifierKeys == ConfigManager.Keys.IncrementalSelect)
				{
					dataSelection.Add(selected);
				}
				else if (System.Windows.Forms.Control.ModifierKeys == ConfigManager.Keys.DecrementalSelect)
				{
					dataSelection.Remove(selected);
				}
				else
				{
					dataSelection.Rows = selected;
				}
			}

			// Flag this select operation as manual to indicate that it was on purpose
			DataUnit.FlagNextSelectManual();
			DataUnit.SetSelection(set, dataSelection);

			// Manual redraw, even if signal has been sent.
			this.dirtySelection = true;
		}

		protected virtual void CopyDataToClipboardListener()
		{
			string[] names = this.IncommingData.Info.GetNames();

			Selection selection = DataUnit.GetSelection(this.set);
			Selection subselection = IncommingData.GetSelection(this.set);

			if (selection == null || selection.IsEmpty)
			{
				if (subselection == null || subselection.IsEmpty || (subselection.Count == dataCache.Rows))
				{
					System.Windows.Forms.Clipboard.SetText(SimpleCsv.ToCSVString(names, new Matrix[] { dataCache }));
				}
				else
				{
					System.Windows.Forms.Clipboard.SetText(SimpleCsv.ToCSVString(names, new Matrix[] { dataCache.GetSortedRows(subselection.GetIndexes()) }));
				}
			}
			else
			{
				System.Windows.Forms.Clipboard.SetText(SimpleCsv.ToCSVString(names, new Matrix[] { selection.Count < dataCache.Rows ? dataCache.GetSortedRows(selection.GetIndexes()) : dataCache }));
			}
		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VsPlot));
			this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
			this.surface = new NPlot.Windows.PlotSurface2D();
			this.hedStrip = new System.Windows.Forms.ToolStrip();
			this.options = new System.Windows.Forms.ToolStripDropDownButton();
			this.XAxisButton = new System.Windows.Forms.ToolStripMenuItem();
			this.linearX = new System.Windows.Forms.ToolStripMenuItem();
			this.logarithmicX = new System.Windows.Forms.ToolStripMenuItem();
			this.YAxisButton = new System.Windows.Forms.ToolStripMenuItem();
			this.linearY = new System.Windows.Forms.ToolStripMenuItem();
			this.logarithmicY = new System.Windows.Forms.ToolStripMenuItem();
			this.plotMode = new System.Windows.Forms.ToolStripMenuItem();
			this.linePlotMode = new System.Windows.Forms.ToolStripMenuItem();
			this.scatterPlotMode = new System.Windows.Forms.ToolStripMenuItem();
			this.selectionOnly = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.setTool = new System.Windows.Forms.ToolStripDropDownButton();
			this.training = new System.Windows.Forms.ToolStripMenuItem();
			this.validation = new System.Windows.Forms.ToolStripMenuItem();
			this.test = new System.Windows.Forms.ToolStripMenuItem();
			this.FeatureDropList = new System.Windows.Forms.ToolStripDropDownButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.selectAll = new System.Windows.Forms.ToolStripButton();
			this.deselect = new System.Windows.Forms.ToolStripButton();
			this.actionTools = new System.Windows.Forms.ToolStrip();
			this.pan = new System.Windows.Forms.ToolStripButton();
			this.zoom = new System.Windows.Forms.ToolStripButton();
			this.select = new System.Windows.Forms.ToolStripButton();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.saveToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.printToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.cutToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.copyToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.helpToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.makeFilterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.removeSelectedFilter = new System.Windows.Forms.ToolStripMenuItem();
			this.keepSelectedFilter = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripContainer1.ContentPanel.SuspendLayout();
			this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
			this.toolStripContainer1.SuspendLayout();
			this.hedStrip.SuspendLayout();
			this.actionTools.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStripContainer1
			// 
			// 
			// toolStripContainer1.ContentPanel
			// 
			this.toolStripContainer1.ContentPanel.Controls.Add(this.surface);
			this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
			this.toolStripContainer1.Name = "toolStripContainer1";
			this.toolStripContainer1.Size = new System.Drawing.Size(504, 561);
			this.toolStripContainer1.TabIndex = 0;
			this.toolStripContainer1.Text = "toolStripContainer1";
			// 
			// toolStripContainer1.TopToolStripPanel
			// 
			this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.hedStrip);
			this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.actionTools);
			this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip1);
			// 
			// surface
			// 
			this.surface.AutoScaleAutoGeneratedAxes = false;
			this.surface.AutoScaleTitle = false;
			this.surface.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.surface.Dock = System.Windows.Forms.DockStyle.Fill;
			this.surface.Legend = null;
			this.surface.Location = new System.Drawing.Point(0, 0);
			this.surface.Name = "surface";
			this.surface.RightMenu = null;
			this.surface.ShowCoordinates = true;
			this.surface.Size = new System.Drawing.Size(504, 536);
			this.surface.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
			this.surface.TabIndex = 0;
			this.surface.Title = "";
			this.surface.TitleFont = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.surface.XAxis1 = null;
			this.surface.XAxis2 = null;
			this.surface.YAxis1 = null;
			this.surface.YAxis2 = null;
			// 
			// hedStrip
			// 
			this.hedStrip.Dock = System.Windows.Forms.DockStyle.None;
			this.hedStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.options,
            this.toolStripSeparator3,
            this.setTool,
            this.FeatureDropList,
            this.toolStripSeparator2,
            this.selectAll,
            this.deselect});
			this.hedStrip.Location = new System.Drawing.Point(262, 0);
			this.hedStrip.Name = "hedStrip";
			this.hedStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.hedStrip.Size = new System.Drawing.Size(242, 25);
			this.hedStrip.TabIndex = 2;
			this.hedStrip.Text = "toolStrip2";
			this.hedStrip.AllowMerge = false;
			// 
			// options
			// 
			this.options.AutoToolTip = false;
			this.options.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.options.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.XAxisButton,
            this.YAxisButton,
            this.plotMode,
            this.selectionOnly,
            this.makeFilterToolStripMenuItem});
			this.options.Image = ((System.Drawing.Image)(resources.GetObject("options.Image")));
			this.options.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.options.Name = "options";
			this.options.Text = "Options";
			// 
			// XAxisButton
			// 
			this.XAxisButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.linearX,
            this.logarithmicX});
			this.XAxisButton.Name = "XAxisButton";
			this.XAxisButton.Text = "X-Axis";
			// 
			// linearX
			// 
			this.linearX.CheckOnClick = true;
			this.linearX.Name = "linearX";
			this.linearX.Text = "Linear";
			this.linearX.CheckedChanged += new System.EventHandler(this.linearXChanged);
			// 
			// logarithmicX
			// 
			this.logarithmicX.CheckOnClick = true;
			this.logarithmicX.Name = "logarithmicX";
			this.logarithmicX.Text = "Logarithmic";
			this.logarithmicX.CheckedChanged += new System.EventHandler(this.LogXChanged);
			// 
			// YAxisButton
			// 
			this.YAxisButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.linearY,
            this.logarithmicY});
			this.YAxisButton.Name = "YAxisButton";
			this.YAxisButton.Text = "Y-Axis";
			// 
			// linearY
			// 
			this.linearY.CheckOnClick = true;
			this.linearY.Name = "linearY";
			this.linearY.Text = "Linear";
			this.linearY.CheckedChanged += new System.EventHandler(this.linearYChanged);
			// 
			// logarithmicY
			// 
			this.logarithmicY.CheckOnClick = true;
			this.logarithmicY.Name = "logarithmicY";
			this.logarithmicY.Text = "Logarithmic";
			this.logarithmicY.CheckedChanged += new System.EventHandler(this.LogYChanged);
			// 
			// plotMode
			// 
			this.plotMode.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.linePlotMode,
            this.scatterPlotMode});
			this.plotMode.Name = "plotMode";
			this.plotMode.Text = "Plot Mode";
			// 
			// linePlotMode
			// 
			this.linePlotMode.CheckOnClick = true;
			this.linePlotMode.Name = "linePlotMode";
			this.linePlotMode.Text = "Line";
			this.linePlotMode.CheckedChanged += new System.EventHandler(this.PlotModeChanged);
			// 
			// scatterPlotMode
			// 
			this.scatterPlotMode.CheckOnClick = true;
			this.scatterPlotMode.Name = "scatterPlotMode";
			this.scatterPlotMode.Text = "Scatter";
			this.scatterPlotMode.CheckedChanged += new System.EventHandler(this.PlotModeChanged);
			// 
			// selectionOnly
			// 
			this.selectionOnly.CheckOnClick = true;
			this.selectionOnly.Name = "selectionOnly";
			this.selectionOnly.Text = "Show only selected samples";
			this.selectionOnly.CheckedChanged += new System.EventHandler(this.selectionOnly_CheckedChanged);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			// 
			// setTool
			// 
			this.setTool.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.training,
            this.validation,
            this.test});
			this.setTool.Name = "setTool";
			this.setTool.Text = "Set";
			// 
			// training
			// 
			this.training.CheckOnClick = true;
			this.training.Name = "training";
			this.training.Text = "Training";
			this.training.CheckedChanged += new System.EventHandler(this.training_CheckedChanged);
			// 
			// validation
			// 
			this.validation.CheckOnClick = true;
			this.validation.Name = "validation";
			this.validation.Text = "Validation";
			this.validation.CheckedChanged += new System.EventHandler(this.validation_CheckedChanged);
			// 
			// test
			// 
			this.test.CheckOnClick = true;
			this.test.Name = "test";
			this.test.Text = "Testing";
			this.test.CheckedChanged += new System.EventHandler(this.test_CheckedChanged);
			// 
			// FeatureDropList
			// 
			this.FeatureDropList.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.FeatureDropList.Image = ((System.Drawing.Image)(resources.GetObject("FeatureDropList.Image")));
			this.FeatureDropList.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.FeatureDropList.Name = "FeatureDropList";
			this.FeatureDropList.Text = "Features";
			this.FeatureDropList.ToolTipText = "Select whitch features to display";
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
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
			// actionTools
			// 
			this.actionTools.Dock = System.Windows.Forms.DockStyle.None;
			this.actionTools.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pan,
            this.zoom,
            this.select});
			this.actionTools.Location = new System.Drawing.Point(153, 0);
			this.actionTools.Name = "actionTools";
			this.actionTools.Size = new System.Drawing.Size(109, 25);
			this.actionTools.TabIndex = 1;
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
			// toolStrip1
			// 
			this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveToolStripButton,
            this.printToolStripButton,
            this.toolStripSeparator,
            this.cutToolStripButton,
            this.copyToolStripButton,
            this.toolStripSeparator1,
            this.helpToolStripButton});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(153, 25);
			this.toolStrip1.TabIndex = 0;
			this.toolStrip1.Text = "toolStrip1";
			this.toolStrip1.AllowMerge = false;
			// 
			// saveToolStripButton
			// 
			this.saveToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.saveToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("saveToolStripButton.Image")));
			this.saveToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.saveToolStripButton.Name = "saveToolStripButton";
			this.saveToolStripButton.Text = "&Save";
			this.saveToolStripButton.Click += new System.EventHandler(this.saveToolStripButton_Click);
			// 
			// printToolStripButton
			// 
			this.printToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.printToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("printToolStripButton.Image")));
			this.printToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.printToolStripButton.Name = "printToolStripButton";
			this.printToolStripButton.Text = "&Print";
			this.printToolStripButton.Click += new System.EventHandler(this.printToolStripButton_Click);
			// 
			// toolStripSeparator
			// 
			this.toolStripSeparator.Name = "toolStripSeparator";
			// 
			// cutToolStripButton
			// 
			this.cutToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.cutToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("cutToolStripButton.Image")));
			this.cutToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.cutToolStripButton.Name = "cutToolStripButton";
			this.cutToolStripButton.Text = "C&ut";
			// 
			// copyToolStripButton
			// 
			this.copyToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.copyToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("copyToolStripButton.Image")));
			this.copyToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.copyToolStripButton.Name = "copyToolStripButton";
			this.copyToolStripButton.Text = "&Copy";
			this.copyToolStripButton.Click += new System.EventHandler(this.copyToolStripButton_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			// 
			// helpToolStripButton
			// 
			this.helpToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.helpToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("helpToolStripButton.Image")));
			this.helpToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.helpToolStripButton.Name = "helpToolStripButton";
			this.helpToolStripButton.Text = "He&lp";
			this.helpToolStripButton.Click += new System.EventHandler(this.helpToolStripButton_Click);
			// 
			// makeFilterToolStripMenuItem
			// 
			this.makeFilterToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.removeSelectedFilter,
            this.keepSelectedFilter});
			this.makeFilterToolStripMenuItem.Name = "makeFilterToolStripMenuItem";
			this.makeFilterToolStripMenuItem.Text = "Make Filter";
			// 
			// removeSelectedFilter
			// 
			this.removeSelectedFilter.Name = "removeSelectedFilter";
			this.removeSelectedFilter.Text = "Remove Selected";
			this.removeSelectedFilter.Click += new System.EventHandler(this.removeSelectedFilter_Click);
			// 
			// keepSelectedFilter
			// 
			this.keepSelectedFilter.Name = "keepSelectedFilter";
			this.keepSelectedFilter.Text = "Keep Selected";
			this.keepSelectedFilter.Click += new System.EventHandler(this.keepSelectedFilter_Click);
			// 
			// VsPlot
			// 
			this.Controls.Add(this.toolStripContainer1);
			this.Name = "VsPlot";
			this.Size = new System.Drawing.Size(504, 561);
			this.toolStripContainer1.ContentPanel.ResumeLayout(false);
			this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
			this.toolStripContainer1.TopToolStripPanel.PerformLayout();
			this.toolStripContainer1.ResumeLayout(false);
			this.toolStripContainer1.PerformLayout();
			this.hedStrip.ResumeLayout(false);
			this.actionTools.ResumeLayout(false);
			this.toolStrip1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Buttons
		private void copyToolStripButton_Click(object sender, EventArgs e)
		{
			this.surface.CopyDataToClipboard();
		}

		private void saveToolStripButton_Click(object sender, EventArgs e)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.CheckPathExists = true;
			saveFileDialog.DefaultExt = "png";
			saveFileDialog.OverwritePrompt = true;
			saveFileDialog.SupportMultiDottedExtensions = true;
			saveFileDialog.Title = "Save Image";
			saveFileDialog.ValidateNames = true;
			saveFileDialog.Filter = "W3C Portable Network Graphics  (png)|*.png|Joint photographic Experts Group (jpeg)|*.jpg|Graphics Interchange Format (gif)|*.gif|bmp|*.bmp|tiff|*.tiff|exif|*.exif|emf|*.emf|icon|*.ico|Mem BMP|mbmp|wmf|wmf|All files (*.*)|*.*";

			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				if (saveFileDialog.FileName != "")
				{
					Bitmap bit;
					Size s = toolStripContainer1.ContentPanel.Size;
					bit = new Bitmap(s.Width, toolStripContainer1.ContentPanel.Size.Height);
					this.toolStripContainer1.ContentPanel.DrawToBitmap(bit, new Rectangle(0, 0, bit.Width, bit.Height));
					if (saveFileDialog.FileName.EndsWith("jpg", StringComparison.InvariantCultureIgnoreCase)) { bit.Save(saveFileDialog.FileName, System.Drawing.Imaging.ImageFormat.Jpeg); }
					else if (saveFileDialog.FileName.EndsWith("gif", StringComparison.InvariantCultureIgnoreCase)) { bit.Save(saveFileDialog.FileName, System.Drawing.Imaging.ImageFormat.Gif); }
					else if (saveFileDialog.FileName.EndsWith("bmp", StringComparison.InvariantCultureIgnoreCase)) { bit.Save(saveFileDialog.FileName, System.Drawing.Imaging.ImageFormat.Bmp); }
					else if (saveFileDialog.FileName.EndsWith("tiff", StringComparison.InvariantCultureIgnoreCase)) { bit.Save(saveFileDialog.FileName, System.Drawing.Imaging.ImageFormat.Tiff); }
					else if (saveFileDialog.FileName.EndsWith("exif", StringComparison.InvariantCultureIgnoreCase)) { bit.Save(saveFileDialog.FileName, System.Drawing.Imaging.ImageFormat.Exif); }
					else if (saveFileDialog.FileName.EndsWith("emf", StringComparison.InvariantCultureIgnoreCase)) { bit.Save(saveFileDialog.FileName, System.Drawing.Imaging.ImageFormat.Emf); }
					else if (saveFileDialog.FileName.EndsWith("ico", StringComparison.InvariantCultureIgnoreCase)) { bit.Save(saveFileDialog.FileName, System.Drawing.Imaging.ImageFormat.Icon); }
					else if (saveFileDialog.FileName.EndsWith("mbmp", StringComparison.InvariantCultureIgnoreCase)) { bit.Save(saveFileDialog.FileName, System.Drawing.Imaging.ImageFormat.MemoryBmp); }
					else if (saveFileDialog.FileName.EndsWith("wmf", StringComparison.InvariantCultureIgnoreCase)) { bit.Save(saveFileDialog.FileName, System.Drawing.Imaging.ImageFormat.Wmf); }
					else { bit.Save(saveFileDialog.FileName, System.Drawing.Imaging.ImageFormat.Png); }
					bit.Dispose();
					bit = null;
				}
			}
		}

		private void helpToolStripButton_Click(object sender, EventArgs e)
		{
			MessageBox.Show("I can't listen to that much Wagner. I start getting the urge to conquer Poland.\r\n\tWoody Allen", "Help");
		}
		private void selectAll_Click(object sender, EventArgs e)
		{
			if (SelectionOnly)
				DataUnit.CloneParentSelection(set);
			else
				DataUnit.SelectAll(set);
		}

		private void deselect_Click(object sender, EventArgs e)
		{
			DataUnit.ClearSelection(set);
		}

		private void pan_CheckedChanged(object sender, EventArgs e)
		{
			if (pan.Checked)
			{
				zoom.Checked = false;
				select.Checked = false;
				surface.AddInteraction(horDrag);
				surface.AddInteraction(verDrag);
			}
			else
			{
				surface.RemoveInteraction(horDrag);
				surface.RemoveInteraction(verDrag);
			}
		}

		private void select_CheckedChanged(object sender, EventArgs e)
		{
			if (select.Checked)
			{
				pan.Checked = false;
				zoom.Checked = false;
				surface.AddInteraction(horizontalSelect);
			}
			else
			{
				surface.RemoveInteraction(horizontalSelect);
			}
		}

		private void zoom_CheckedChanged(object sender, EventArgs e)
		{
			if (zoom.Checked)
			{
				pan.Checked = false;
				select.Checked = false;
				surface.AddInteraction(rubberSelect);
			}
			else
			{
				surface.RemoveInteraction(rubberSelect);
			}
		}

		private void printToolStripButton_Click(object sender, EventArgs e)
		{
			try { this.surface.Print(true); }
			catch (Exception ex) { MessageBox.Show("Printing Failed!" + Environment.NewLine + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); }
		}

		private void PlotModeChanged(object sender, EventArgs e)
		{
			dirtyData = true;
		}

		private void linearXChanged(object sender, EventArgs e)
		{
			if (linearX.Checked)
			{
				logarithmicX.Checked = false;
				XAxisButton.Text = "X-Axis (Linear)";
				dirtyData = true;
			}
			else if (!logarithmicX.Checked)
				linearX.Checked = true;
		}

		private void linearYChanged(object sender, EventArgs e)
		{
			if (linearY.Checked)
			{
				logarithmicY.Checked = false;
				YAxisButton.Text = "Y-Axis (Liear)";
				dirtyData = true;
			}
			else if (!logarithmicY.Checked)
				linearY.Checked = true;
		}

		private void LogXChanged(object sender, EventArgs e)
		{
			if (logarithmicX.Checked)
			{
				linearX.Checked = false;
				XAxisButton.Text = "X-Axis (Log)";
				dirtyData = true;
			}
			else if (!linearX.Checked)
				logarithmicX.Checked = true;
		}
		private void LogYChanged(object sender, EventArgs e)
		{
			if (logarithmicY.Checked)
			{
				linearY.Checked = false;
				YAxisButton.Text = "Y-Axis (Log)";
				dirtyData = true;
			}
			else if (!linearY.Checked)
				logarithmicY.Checked = true;
		}

		private void selectionOnly_CheckedChanged(object sender, EventArgs e)
		{
			dirtyData = true;
		}

		private void test_CheckedChanged(object sender, EventArgs e)
		{
			if (test.Checked)
			{
				validation.Checked = false;
				training.Checked = false;
				set = Jaltavan.Data.SetType.Testing;
				setTool.Text = set.ToString();
				UpdateFetureDrop();
				dirtyData = true;
			}
			else if(!validation.Checked && !training.Checked)
				test.Checked = true;
		}

		private void validation_CheckedChanged(object sender, EventArgs e)
		{
			if (validation.Checked)
			{
				test.Checked = false;
				training.Checked = false;
				set = Jaltavan.Data.SetType.Validation;
				setTool.Text = set.ToString();
				UpdateFetureDrop();
				dirtyData = true;
			}
			else if (!test.Checked && !training.Checked)
				validation.Checked = true;
		}

		private void training_CheckedChanged(object sender, EventArgs e)
		{
			if (training.Checked)
			{
				test.Checked = false;
				validation.Checked = false;
				set = Jaltavan.Data.SetType.Training;
				setTool.Text = set.ToString();
				UpdateFetureDrop();
				dirtyData = true;
			}
			else if (!validation.Checked && !test.Checked)
				training.Checked = true;
		}

		private void removeSelectedFilter_Click(object sender, EventArgs e)
		{
			DropRowFilter dropFilter = new DropRowFilter(this);
			dropFilter[this.set] = DataUnit.GetSelection(this.set).GetIndexes();
			DataUnit.AddFilter(dropFilter);
			DataUnit.FlattenAndDeployFilters();
		}

		private void keepSelectedFilter_Click(object sender, EventArgs e)
		{
			KeepRowFilter keepFilter = new KeepRowFilter(this);
			keepFilter[this.set] = DataUnit.GetSelection(this.set).GetIndexes();
			DataUnit.AddFilter(keepFilter);
			DataUnit.FlattenAndDeployFilters();
		}
		#endregion

	}

}
