/*
 * Draws one numeric feature against another for the chosen data set (Training, Validation or Test)
 * on an NPlot surface, and lets the user pan, zoom, box-select points and turn the selection into
 * row filters. Data and selection events, together with toolbar and menu handlers, only set the
 * dirtyData and dirtySelection flags. SyncGui later turns those flags into work: ReDraw rebuilds
 * every plot, and ReDrawSelections refreshes only the overlay of selected points. ReDraw also
 * stores dataCache and selectionCache, and the box-selection and clipboard handlers read both of
 * them, so those handlers rely on at least one ReDraw having run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Jaltavan.Maths;
using Jaltavan.Data;
using Jaltavan.Plugins.VisualizerFilters;
using Jaltavan.Extras;
using Jaltavan.Visualizers;
using Jaltavan.Core;
using Jaltavan.GLib;
using IO = System.IO;
using Jaltavan.Plugins.XYPlot.Properties;
using NPlotExtensions;
using NPlot;

namespace Jaltavan.Plugins.XY
{
    public partial class XY : FundamentalVisualizer, DeSynced
    {
        private System.ComponentModel.IContainer components;
        
        /// <summary>
        /// Set chosen most recently, kept across data changes so the same set stays chosen.
        /// OnDataChanged fills it from the unit's PreferedSet while it is still null.
        /// </summary>
        private object setCache = null;
        /// <summary>
        /// Box-selection interaction for the Select tool. Its SelectionEvent is handled by
        /// dataSelectListener.
        /// </summary>
        RubberBoxSelection boxSelection;
        NPlot.Windows.PlotSurface2D.Interactions.HorizontalDrag horDrag;
        NPlot.Windows.PlotSurface2D.Interactions.VerticalDrag verDrag;
        NPlot.Windows.PlotSurface2D.Interactions.RubberBandSelection rubberSelect;
        NPlot.Windows.PlotSurface2D.Interactions.AxisDrag axisDrag;

        private NPlot.Grid grid;
        
        private NPlot.Windows.PlotSurface2D surface;
        
        private ToolStrip hedStrip;        
        private ToolStripSeparator toolStripSeparator2;
        private ToolStrip actionTools;
        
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
        private ToolStripMenuItem makeFilter;
        private ToolStripMenuItem keepSelected;
        private ToolStripComboBox setTool;
        private ToolStripComboBox XFeat;
        private ToolStripComboBox YFeat;
        private ToolStripComboBox UFeat;
        private ToolStripComboBox VFeat;
        private ToolStripLabel toolStripLabel1;
        private ToolStripLabel toolStripLabel2;
        private ToolStripLabel toolStripLabel3;
        private ToolStripLabel toolStripLabel4;
        private ToolStripLabel toolStripLabel5;
        private ToolStripButton pan;
        private ToolStripButton zoom;
        private ToolStripButton select;
        private ToolStripButton selectAll;
        private ToolStripButton deselect;
        private ToolStripMenuItem removeSelected;
        
        #region State variables
        /// <summary>
        /// Set whose rows are plotted and selected. It is changed only through the set combo box,
        /// or by OnDataChanged when the cached set is gone.
        /// </summary>
        private SetType set;
        /// <summary>
        /// Becomes true when incoming data fails validation or offers no set.
        /// </summary>
        private bool noData = true;
        private Matrix[] delivery = new Matrix[] { };
       
        /// <summary>
        /// dirtyData asks for a full ReDraw and dirtySelection for an overlay-only redraw. Both are
        /// consumed by SyncGui.
        /// </summary>
        private bool dirtyData = false, dirtySelection=false;
        /// <summary>
        /// Last item chosen in the X, Y, U and V boxes, in that order. UpdateFetureDrop uses it to
        /// restore those choices after the boxes are refilled.
        /// </summary>
        private object[] featCache = new object[4];
        /// <summary>
        /// Data matrix for the current set as of the last ReDraw. It is indexed by the same row
        /// numbers that selectionCache holds.
        /// </summary>
        private Matrix dataCache;
        /// <summary>
        /// Incoming selection for the current set as of the last ReDraw. Its rows are the points
        /// that were drawn.
        /// </summary>
        private Selection selectionCache;
        #endregion

        /// <summary>
        /// Overlay plots of selected points. ReDrawSelections keeps at most one plot in this list.
        /// </summary>
        List<PointPlot> selectionPlots = new List<PointPlot>();
      
        #region Marker
        private int markerSize = 3;
        private NPlot.Marker.MarkerType markerType = NPlot.Marker.MarkerType.FilledCircle;
        private int selectMarkerSize = 3;
        private NPlot.Marker.MarkerType selectMarkerType = NPlot.Marker.MarkerType.FilledCircle;
        #endregion

        /// <summary>
        /// Index 0 colours the main lines and points, and index 2 the U/V scatter points. The
        /// inverted index 0 colour marks selected points.
        /// </summary>
        ColorMap colorMap = ColorMap.Default;

        public XY()
            : base()
        {
            
            // Subscribed before InitializeComponent runs.
            base.AttachEvent += new SingleEventHandler<bool>(this.AttachListener);
            InitializeComponent();
            
            // Plot-mode and U/V defaults come from config. Their CheckedChanged handlers are
            // already wired at this point, so they only raise dirtyData.
            this.linePlotMode.Checked = ConfigManager.GetParam("PreprocXYPlot_linePlotDefaultMode", false);
            this.scatterPlotMode.Checked = ConfigManager.GetParam("PreprocXYPlot_scatterPlotDefaultMode", true);
            this.selectionOnly.Checked = ConfigManager.GetParam("PreprocXYPlot_useUVasX2Y2", false);
            this.surface.RightMenu = NPlot.Windows.PlotSurface2D.DefaultContextMenu;
            // Drops the default context-menu entry at index 5, then reassigns the list so the menu
            // is rebuilt without it.
            this.surface.RightMenu.MenuItems.RemoveAt(5);
            this.surface.RightMenu.SetMenuItems(this.surface.RightMenu.MenuItems);
            this.surface.CopyDataToClipboardEvent += new MethodInvoker(CopyDataToClipboardListener);
           
            // The axis-scale submenus are taken out of the Options drop-down. The Linear and
            // Logarithmic check states under them are still set further down.
            options.DropDownItems.Remove(this.XAxisButton);
            options.DropDownItems.Remove(this.YAxisButton);

            //remove inherited help button
            defaultToolStrip.Items.Remove(helpToolStripButton);
            
            //
            // grid
            //
            this.grid = new NPlot.Grid();
            this.grid.HorizontalGridType = NPlot.Grid.GridType.Coarse;
            this.grid.VerticalGridType = NPlot.Grid.GridType.Coarse;
            this.grid.MajorGridPen.Color = Color.LightGray;
            //
            // Marker
            //
            try
            {
                // Enum.Parse throws on a name that is not a MarkerType. The catch then writes the
                // default name back to config, so the next start reads a valid value.
                markerType = (NPlot.Marker.MarkerType)Enum.Parse(typeof(NPlot.Marker.MarkerType), ConfigManager.GetParam("PreprocXYPlot_MarkerType", markerType.ToString()));
            }
            catch
            {
                ConfigManager.SetParam("PreprocXYPlot_MarkerType", markerType.ToString());
            }
            this.markerSize = ConfigManager.GetParam("PreprocXYPlot_MarkerSize", this.markerSize);
            //
            try
            {
                selectMarkerType = (NPlot.Marker.MarkerType)Enum.Parse(typeof(NPlot.Marker.MarkerType), ConfigManager.GetParam("PreprocXYPlot_SelectMarkerType", selectMarkerType.ToString()));
            }
            catch
            {
                ConfigManager.SetParam("PreprocXYPlot_SelectMarkerType", selectMarkerType.ToString());
            }
            this.selectMarkerSize = ConfigManager.GetParam("PreprocXYPlot_SelectMarkerSize", this.selectMarkerSize);

            // Without a stored map, the default colour map set on the field is kept.
            if (ConfigManager.Contains("PreprocXYPlot_ColorMap"))
            {
                this.colorMap = ConfigManager.GetParam("PreprocXYPlot_ColorMap", (ColorMap)null);
            }

            // Linear is checked first and Logarithmic second. If config asks for log, the log
            // handler then unchecks Linear, so the order of these lines decides the final state.
            this.linearX.Checked = true;
            this.logarithmicX.Checked = ConfigManager.GetParam("PreprocXYPlot_LogXAxis", false);
            this.linearY.Checked = true;
            this.logarithmicY.Checked = ConfigManager.GetParam("PreprocXYPlot_LogYAxis", false);

            // The default selection buttons leave out the right button, which opens the surface's
            // context menu.
            MouseButtons accepted = MouseButtons.Left | MouseButtons.Middle | MouseButtons.XButton1 | MouseButtons.XButton2;
            boxSelection = new RubberBoxSelection();
            // The config value is read as an Enum and cast back to MouseButtons through object.
            boxSelection.AcceptedButtons = (MouseButtons)(object)ConfigManager.GetParam("PreprocXYPlot_SelectionButtons", (Enum)accepted);
            boxSelection.SelectionEvent += dataSelectListener;
            
            horDrag = new NPlot.Windows.PlotSurface2D.Interactions.HorizontalDrag();
            verDrag = new NPlot.Windows.PlotSurface2D.Interactions.VerticalDrag();
            rubberSelect = new NPlot.Windows.PlotSurface2D.Interactions.RubberBandSelection();
            axisDrag = new NPlot.Windows.PlotSurface2D.Interactions.AxisDrag(false);
            

            base.Name = "Scatter";
            base.Description = "An X-Y Plot where one feature of a sample is plotted versus another";
            base.RequiredVersion = new Version(3,0);
        }
        /// <summary>
        /// Says whether the U and V features are drawn as a second X/Y pair. Changing it raises
        /// dirtyData through the menu item's handler.
        /// </summary>
        public bool SelectionOnly
        {
            get
            {
                return selectionOnly.Checked;
            }
            set
            {
                selectionOnly.Checked = value;
            }
        }

        private void AttachListener(bool attached)
        {
        }
        protected override void OnDataChanged(IndexedDataUnit unit, DataUnitChangedEventArgs e)
        {
            // The assignment records the failure in noData. A unit with errors or failed
            // validation leaves every cached state unchanged.
            if (noData = e.HasErrors || !unit.Validate())
            {
                return;
            }

            // Only the first valid unit seeds setCache. Later changes keep whatever set the user
            // picked.
            if (setCache == null)
            {
                setCache = unit.PreferedSet;
            }

            // The combo is refilled with SetType values for only those sets that Info reports as
            // present.
            this.setTool.Items.Clear();

            if (Info.Set(SetType.Training)) this.setTool.Items.Add(SetType.Training);
            if (Info.Set(SetType.Validation)) this.setTool.Items.Add(SetType.Validation);
            if (Info.Set(SetType.Test)) this.setTool.Items.Add(SetType.Test);

            bool foundSetCache = false;
            // object.Equals compares the boxed enum values, so a cached set still matches the
            // freshly added items.
            for (int i = 0; i < setTool.Items.Count; i++)
            {
                if (object.Equals(setCache, setTool.Items[i]))
                {
                    setTool.SelectedIndex = i;
                    foundSetCache = true;
                    break;
                }
            }
            
            if (foundSetCache == false)
            {
                // With no set available, the method returns before the base handler runs and
                // before any flag is raised.
                if (setTool.Items.Count < 1)
                {
                    noData = true;
                    return;
                }
                setTool.SelectedIndex = 0;
                // Falls back to the first available set. For example, if only Test exists, set
                // becomes Test.
                setCache = set = (SetType)setTool.SelectedItem;
            }

            // Feature boxes are refilled before the base handler runs, so they already match the
            // new Info.
            UpdateFetureDrop();

            base.OnDataChanged(unit, e);

            // A data change invalidates both the plots and the selection overlay.
            dirtySelection = dirtyData = true;
        }

        protected override void OnSelectionChanged(IndexedDataUnit unit, bool[] e)
        {
            // The flags array is indexed by SetType, and only a change to the displayed set
            // triggers a redraw. That redraw is a full one, because the incoming selection decides
            // which points exist at all.
            if (e[(int)this.set])
            {
                this.dirtyData = true;
            }
        }
        public override Image Image
        {
            get { return Resources.ScatterPlot; }
        }
        #region drawing
        /// <summary>
        /// Rebuilds only the highlight of the data unit's current selection, without touching the
        /// main plots.
        /// </summary>
        public void ReDrawSelections()
        {
            // Cleared first, so a later SyncGui skips the overlay even if this method throws.
            dirtySelection = false;
            Selection sel = DataUnit.GetSelection(set);
            PointPlot pp = null;
            int i = 0;
            int[] selection = sel.GetIndexes();
            if (selection.Length > 0)
            {
                // Takes the selected rows, then their X and Y feature columns, as the overlay's
                // coordinates.
                Matrix sp = DataUnit[set].Data[true, selection];
                // Reuses the existing overlay plot when there is one, so repeated selection
                // changes do not keep adding plots to the surface.
                pp = i < selectionPlots.Count ? selectionPlots[i] : new PointPlot();
                pp.Marker = new NPlot.Marker(selectMarkerType, selectMarkerSize, ColorMap.Invert(colorMap[0]));
                pp.AbscissaData = sp[false, XFeat.SelectedIndex].data;
                pp.OrdinateData = sp[false, YFeat.SelectedIndex].data;
                pp.Label = "Selected";
                // For a new plot, i is 0 and the list is empty, so the plot is added to both the
                // list and the surface. Either way, i ends at 1.
                if (i++ >= selectionPlots.Count)
                {
                    selectionPlots.Add(pp);
                    surface.Add(pp);
                }
            }
            // Removes every plot from index i onward. With an empty selection i stays 0, so any
            // previous overlay is removed.
            while (i < selectionPlots.Count)
            {
                surface.Remove(selectionPlots[i],false);
                selectionPlots.RemoveAt(i);
            }
            surface.Invalidate(false);
        }
        /// <summary>
        /// Clears the surface and adds back the grid, the axes, one plot per row range, the active
        /// interaction and the selection overlay. It then fits both axes to the plotted values.
        /// </summary>
        public void ReDraw()
        {
            try
            {
                surface.Clear();
                
                surface.Add(grid);
                // Temporary range. The real world bounds are set at the end from the data.
                surface.XAxis1 = new NPlot.LinearAxis(-1.0, 1.0);
                surface.XAxis1.TicksAngle = -surface.XAxis1.TicksAngle;
                // In U/V mode the label names both features, for example "height / width". With no
                // features the label is empty.
                surface.XAxis1.Label = Info.Count == 0 ? "" : SelectionOnly ? ((ColumnInfo)XFeat.SelectedItem).Name + " / " + ((ColumnInfo)UFeat.SelectedItem).Name : ((ColumnInfo)XFeat.SelectedItem).Name;
                surface.YAxis1 = new NPlot.LinearAxis(-1.0, 1.0);
                surface.YAxis1.Label = Info.Count == 0 ? "" : SelectionOnly ? ((ColumnInfo)YFeat.SelectedItem).Name + " / " + ((ColumnInfo)VFeat.SelectedItem).Name : ((ColumnInfo)YFeat.SelectedItem).Name;

                
                // The surface was cleared, so the old overlay plots are gone too. Emptying the
                // list makes ReDrawSelections create a fresh one.
                selectionPlots.Clear();
                // Cleared before drawing, so an exception below is not retried until some other
                // change sets the flag again.
                dirtyData = false;
                // The plotted points come from the incoming selection. The data unit's own
                // selection is only highlighted on top of them.
                selectionCache = IncommingData.GetSelection(set);

                // Nothing is plotted without features, without incoming rows, or with both plot
                // modes off. The empty axes are still shown.
                if (Info.Count == 0 || selectionCache.IsEmpty || (!linePlotMode.Checked && !scatterPlotMode.Checked))
                {
                    surface.Invalidate(false);
                    return;
                }

                dataCache = IncommingData[set].Data;

                double minX = double.NaN, maxX = double.NaN, minY = double.NaN, maxY = double.NaN;
               
                string label = ((ColumnInfo)YFeat.SelectedItem).Name + " vs. " + ((ColumnInfo)XFeat.SelectedItem).Name;
                if (linePlotMode.Checked || scatterPlotMode.Checked)
                {
                    // Each row range becomes its own plot, so in line mode a gap between ranges is
                    // never bridged by a line.
                    foreach (RowRange rr in selectionCache.Rows)
                    {
                        // Takes the values of the X feature for the rows of this range. The next
                        // line does the same for the Y feature.
                        double[] xData = dataCache[rr.Row, rr.Count, XFeat.SelectedIndex, 1].data;
                        double[] yData = dataCache[rr.Row, rr.Count, YFeat.SelectedIndex, 1].data;
                        // NaN marks bounds not yet seeded. The first value of the first range
                        // seeds them, and every later value only widens them.
                        if (double.IsNaN(minX))
                        {
                            minX = maxX = xData[0];
                            minY = maxY = yData[0];
                        }

                        foreach (double d in xData)
                        {
                            double nd = (double)d;
                            if (nd < minX) minX = nd;
                            if (nd > maxX) maxX = nd;
                        }
                        foreach (double d in yData)
                        {
                            double nd = (double)d;
                            if (nd < minY) minY = nd;
                            if (nd > maxY) maxY = nd;
                        }

                        if (linePlotMode.Checked)
                        {
                            LinePlot line = new LinePlot();
                            line.AbscissaData = xData;
                            line.OrdinateData = yData;
                            line.Label = label;
                            line.Color = colorMap[0];
                            surface.Add(line);
                        }
                        if (scatterPlotMode.Checked)
                        {
                            PointPlot plot = new PointPlot();
                            plot.Marker = new NPlot.Marker(markerType, markerSize, colorMap[0]);
                            plot.AbscissaData = xData;
                            plot.OrdinateData = yData;
                            plot.Label = label;
                            surface.Add(plot);
                        }

                    }
                }
                // The second feature pair is drawn on the same axes and widens the same bounds, so
                // both pairs stay in view.
                if(SelectionOnly)
                {
                    label = ((ColumnInfo)VFeat.SelectedItem).Name + " vs. " + ((ColumnInfo)UFeat.SelectedItem).Name;
                    if (linePlotMode.Checked || scatterPlotMode.Checked)
                    {
                            foreach (RowRange rr in selectionCache.Rows)
                            {
                                
                                    double[] xData = dataCache[rr.Row, rr.Count, UFeat.SelectedIndex, 1].data;
                                    double[] yData = dataCache[rr.Row, rr.Count, VFeat.SelectedIndex, 1].data;
                                    if (double.IsNaN(minX))
                                    {
                                        minX = maxX = xData[0];
                                        minY = maxY = yData[0];
                                    }

                                    foreach (double d in xData)
                                    {
                                        double nd = (double)d;
                                        if (nd < minX) minX = nd;
                                        if (nd > maxX) maxX = nd;
                                    }
                                    foreach (double d in yData)
                                    {
                                        double nd = (double)d;
                                        if (nd < minY) minY = nd;
                                        if (nd > maxY) maxY = nd;
                                    }

                                    if (linePlotMode.Checked)
                                    {
                                        LinePlot line = new LinePlot();
                                        line.AbscissaData = xData;
                                        line.OrdinateData = yData;
                                        line.Label = label;
                                        line.Color = colorMap[0];
                                        surface.Add(line);
                                    }
                                    if (scatterPlotMode.Checked)
                                    {
                                        PointPlot plot = new PointPlot();
                                        // U/V points use colour index 2 so they can be told apart
                                        // from the X/Y points. U/V lines keep index 0.
                                        plot.Marker = new NPlot.Marker(markerType, markerSize, colorMap[2]);
                                        plot.AbscissaData = xData;
                                        plot.OrdinateData = yData;
                                        plot.Label = label;
                                        surface.Add(plot);
                                    }
                           }
                    }
                }


                // Restores the interaction for whichever tool button is checked. The three tools
                // are exclusive, so at most one branch applies.
                if (pan.Checked)
                {
                    surface.AddInteraction(horDrag);
                    surface.AddInteraction(verDrag);
                }
                else if (select.Checked)
                {
                    surface.AddInteraction(boxSelection);
                }
                else if (zoom.Checked)
                {
                    surface.AddInteraction(rubberSelect);
                }

                // Axis dragging is added in every mode.
                surface.AddInteraction(axisDrag);

                // The overlay is added after the main plots, so it is drawn over them.
                ReDrawSelections();

                
                
                {
                    // Adds 5% of the value span on each side. For example, X from 0 to 10 gives dx
                    // = 0.5 and an axis from -0.5 to 10.5. If every value is equal, dx becomes 1.0
                    // so the axis is not zero-width.
                    double dx = (maxX - minX)*0.05;
                    if(dx==0) dx=1.0;
                    double dy = (maxY - minY) * 0.05;
                    if(dy==0) dy=1.0;
                    surface.XAxis1.WorldMin = minX-dx;
                    surface.XAxis1.WorldMax = maxX+dx;
                    surface.YAxis1.WorldMin = minY-dy;
                    surface.YAxis1.WorldMax = maxY+dy;

                }
                
            }
            catch (Exception e)
            {
                // Any failure while drawing is written to standard error and leaves the surface as
                // far as it got.
                Console.Error.WriteLine("Fanken oxå.. \nXY scatter plott -> redraw:\n"+e);
            }
        
        }
        #endregion

        #region IDeSync Members

        /// <summary>
        /// Called to bring the view up to date with the flags. ReDraw already refreshes the overlay
        /// and clears dirtySelection, so the second call then does nothing.
        /// </summary>
        public void SyncGui()
        {
            if (dirtyData) ReDraw();
            if (dirtySelection) ReDrawSelections();
        }

        #endregion

        #region events

        /// <summary>
        /// Turns a box drawn in world coordinates into row indexes, then applies them to the data
        /// unit's selection for the current set.
        /// </summary>
        protected void dataSelectListener(NPlot.IPlotSurface2D surface, WorldSpacialBoxSelection selections)
        {
            int xIndex = XFeat.SelectedIndex;
            int yIndex = YFeat.SelectedIndex;
            List<int> rows = new List<int>();

            // Tests only the rows drawn at the last ReDraw, and only against the X and Y features.
            // Points of the U/V pair are not matched by their U/V position.
            foreach (RowRange rr in selectionCache.Rows)
            {
                for (int i = rr.Row; i < rr.AfterLast; ++i)
                {
                    double x = dataCache[i, xIndex];
                    // The bounds are strict, so a point exactly on the box edge is not selected. A
                    // NaN value also fails the test.
                    if (!(x > selections.XAxis1Min && x < selections.XAxis1Max)) continue;
                    double y = dataCache[i, yIndex];
                    if (!(y > selections.YAxis1Min && y < selections.YAxis1Max)) continue;
                    rows.Add(i);
                }
            }
            Selection newSelection = DataUnit.GetSelection(set);

            // The modifier keys must equal the configured combination exactly. Any other
            // combination, such as an extra key held down, replaces the selection.
            if(Control.ModifierKeys == ConfigManager.Keys.IncrementalSelect)     
            {
                newSelection.Add(RowRange.From(rows));
            }
            else if (Control.ModifierKeys == ConfigManager.Keys.DecrementalSelect)
            {
                newSelection.Remove(RowRange.From(rows));
            }
            else
            {
                newSelection.Rows = RowRange.From(rows);
            }
            // Flags the next selection change as manual before it is applied.
            DataUnit.FlagNextSelectManual();
            DataUnit.SetSelection(set, newSelection);
            // The data unit now holds a new selection, so the overlay is redrawn at the next
            // SyncGui.
            dirtySelection = true;
        }
       
        /// <summary>
        /// Copies rows to the clipboard as CSV with the incoming feature names as headers. The data
        /// unit's selection is used first, then the rows drawn at the last ReDraw, then the whole
        /// matrix.
        /// </summary>
        protected void CopyDataToClipboardListener()
        {
            string[] headers = IncommingData.Info.GetNames();
            Selection selection = DataUnit.GetSelection(set);
            if (selection != null && !selection.IsEmpty)
            {
                // If the selection covers as many rows as the matrix, the whole matrix is copied.
                // Otherwise only the selected rows are copied, in sorted order.
                Clipboard.SetText(SimpleCsv.ToCSVString(headers, selection.Count < dataCache.Rows ? dataCache.GetSortedRows(selection.GetIndexes()) : dataCache));
            }
            else
            {
                // With no data-unit selection, every row is copied when nothing was drawn or when
                // every row was drawn. Otherwise only the drawn rows are copied.
                if (selectionCache == null || selectionCache.IsEmpty || selectionCache.Count == dataCache.Rows)
                {
                    Clipboard.SetText(SimpleCsv.ToCSVString(headers, dataCache));
                }
                else
                {
                    Clipboard.SetText(SimpleCsv.ToCSVString(headers, dataCache.GetSortedRows(selectionCache.GetIndexes())));
                }
            }
        }
        #endregion


        #region component code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the toolbars, menus and plot surface and wires their event handlers. The set
        /// combo gets placeholder strings here, which OnDataChanged replaces with SetType values.
        /// </summary>
        private void InitializeComponent()
        {
            this.surface = new NPlot.Windows.PlotSurface2D();
            this.actionTools = new System.Windows.Forms.ToolStrip();
            this.pan = new System.Windows.Forms.ToolStripButton();
            this.zoom = new System.Windows.Forms.ToolStripButton();
            this.select = new System.Windows.Forms.ToolStripButton();
            this.selectAll = new System.Windows.Forms.ToolStripButton();
            this.deselect = new System.Windows.Forms.ToolStripButton();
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
            this.makeFilter = new System.Windows.Forms.ToolStripMenuItem();
            this.removeSelected = new System.Windows.Forms.ToolStripMenuItem();
            this.keepSelected = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.setTool = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.XFeat = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripLabel3 = new System.Windows.Forms.ToolStripLabel();
            this.YFeat = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripLabel4 = new System.Windows.Forms.ToolStripLabel();
            this.UFeat = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripLabel5 = new System.Windows.Forms.ToolStripLabel();
            this.VFeat = new System.Windows.Forms.ToolStripComboBox();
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
            this.toolStripContainer1.Size = new System.Drawing.Size(908, 561);
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.hedStrip);
            // 
            // toolStripContainer1.LeftToolStripPanel
            // 
            this.toolStripContainer1.LeftToolStripPanel.Controls.Add(this.actionTools);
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
            this.surface.Size = new System.Drawing.Size(885, 536);
            this.surface.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            this.surface.TabIndex = 0;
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
            this.actionTools.Size = new System.Drawing.Size(23, 124);
            this.actionTools.TabIndex = 2;
            this.actionTools.Text = "toolStrip2";
            this.actionTools.AllowMerge = false;
            
            // 
            // pan
            // 
            this.pan.CheckOnClick = true;
            this.pan.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.pan.Image = global::Jaltavan.Plugins.XYPlot.Properties.Resources.pan;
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
            this.zoom.Image = global::Jaltavan.Plugins.XYPlot.Properties.Resources.Zoom;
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
            this.select.Image = global::Jaltavan.Plugins.XYPlot.Properties.Resources.select;
            this.select.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.select.Name = "select";
            this.select.Text = "Select";
            this.select.CheckedChanged += new System.EventHandler(this.select_CheckedChanged);
            // 
            // selectAll
            // 
            this.selectAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.selectAll.Image = global::Jaltavan.Plugins.XYPlot.Properties.Resources.SelectAll;
            this.selectAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.selectAll.Name = "selectAll";
            this.selectAll.Text = "Select all";
            this.selectAll.Click += new System.EventHandler(this.selectAll_Click);
            // 
            // deselect
            // 
            this.deselect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.deselect.Image = global::Jaltavan.Plugins.XYPlot.Properties.Resources.DeSelect;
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
            this.XFeat,
            this.toolStripLabel3,
            this.YFeat,
            this.toolStripLabel4,
            this.UFeat,
            this.toolStripLabel5,
            this.VFeat,
            this.toolStripSeparator2});
            this.hedStrip.Location = new System.Drawing.Point(this.defaultToolStrip.Right, 0);
            this.hedStrip.Name = "hedStrip";
            this.hedStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.hedStrip.Size = new System.Drawing.Size(549, 25);
            this.hedStrip.TabIndex = 1;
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
            this.makeFilter});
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
            this.selectionOnly.Text = "Use UV as X2Y2 ";
            this.selectionOnly.CheckedChanged += new System.EventHandler(this.selectionOnly_CheckedChanged);
            // 
            // makeFilter
            // 
            this.makeFilter.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.removeSelected,
            this.keepSelected});
            this.makeFilter.Name = "makeFilter";
            this.makeFilter.Text = "Make Filter";
            // 
            // removeSelected
            // 
            this.removeSelected.Name = "removeSelected";
            this.removeSelected.Text = "Remove Selected";
            this.removeSelected.Click += new System.EventHandler(this.removeSelected_Click);
            // 
            // keepSelected
            // 
            this.keepSelected.Name = "keepSelected";
            this.keepSelected.Text = "Keep Selected";
            this.keepSelected.ToolTipText = "Keep only the selected";
            this.keepSelected.Click += new System.EventHandler(this.keepSelected_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Text = "Set ";
            // 
            // setTool
            // 
            this.setTool.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.ImageAndText;
            this.setTool.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.setTool.Items.AddRange(new object[] {
            "Training",
            "Validation",
            "Test"});
            this.setTool.MaxDropDownItems = 3;
            this.setTool.Name = "setTool";
            this.setTool.Size = new System.Drawing.Size(75, 25);
            this.setTool.SelectedIndexChanged += new System.EventHandler(this.setTool_SelectedIndexChanged);
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Text = "X";
            // 
            // XFeat
            // 
            this.XFeat.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.ImageAndText;
            this.XFeat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.XFeat.Name = "XFeat";
            this.XFeat.Size = new System.Drawing.Size(75, 25);
            this.XFeat.ToolTipText = "X Feature";
            this.XFeat.SelectedIndexChanged += new System.EventHandler(this.XFeat_SelectedIndexChanged);
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Text = "Y";
            // 
            // YFeat
            // 
            this.YFeat.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.ImageAndText;
            this.YFeat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.YFeat.Name = "YFeat";
            this.YFeat.Size = new System.Drawing.Size(75, 25);
            this.YFeat.ToolTipText = "Y Feature";
            this.YFeat.SelectedIndexChanged += new System.EventHandler(this.YFeat_SelectedIndexChanged);
            // 
            // toolStripLabel4
            // 
            this.toolStripLabel4.Name = "toolStripLabel4";
            this.toolStripLabel4.Text = "U";
            // 
            // UFeat
            // 
            this.UFeat.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.ImageAndText;
            this.UFeat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.UFeat.Name = "UFeat";
            this.UFeat.Size = new System.Drawing.Size(75, 25);
            this.UFeat.ToolTipText = "U Feature";
            this.UFeat.SelectedIndexChanged += new System.EventHandler(this.UFeat_SelectedIndexChanged);
            // 
            // toolStripLabel5
            // 
            this.toolStripLabel5.Name = "toolStripLabel5";
            this.toolStripLabel5.Text = "V";
            // 
            // VFeat
            // 
            this.VFeat.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.ImageAndText;
            this.VFeat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.VFeat.Name = "VFeat";
            this.VFeat.Size = new System.Drawing.Size(75, 25);
            this.VFeat.ToolTipText = "V Feature";
            this.VFeat.SelectedIndexChanged += new System.EventHandler(this.VFeat_SelectedIndexChanged);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";

            // 
            // XY
            // 
            this.Name = "XY";
            this.Size = new System.Drawing.Size(908, 561);
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.actionTools.ResumeLayout(false);
            this.actionTools.PerformLayout();
            this.hedStrip.ResumeLayout(false);
            this.hedStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        /// <summary>
        /// The comparison is by reference, so only reselecting the very same item object is
        /// ignored.
        /// </summary>
        private void setTool_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (setCache == setTool.SelectedItem)
                return;
            this.set = (SetType)(setCache = setTool.SelectedItem);
            this.dirtyData = true;
        }

        /// <summary>
        /// Lists the features of the incoming data in the X, Y, U and V boxes. Each keeps the
        /// feature it showed while the data still has it; otherwise X and U take the first
        /// feature and Y and V the second (the first when there is only one).
        /// </summary>
        private void UpdateFetureDrop()
        {
            ToolStripComboBox[] boxes = { XFeat, YFeat, UFeat, VFeat };
            // The feature handlers write featCache whenever a box's selection changes. This copy
            // keeps the earlier choices while the boxes are cleared and refilled.
            object[] old = (object[])featCache.Clone();
            for (int b = 0; b < boxes.Length; b++)
            {
                boxes[b].Items.Clear();
                foreach (ColumnInfo ci in Info)
                    boxes[b].Items.Add(ci);
                if (boxes[b].Items.Count == 0)
                    continue;
                int i = old[b] == null ? -1 : boxes[b].Items.IndexOf(old[b]);
                // The b % 2 term gives 0 for X and U and 1 for Y and V. Math.Min caps it at the
                // last item, so with a single feature every box gets index 0.
                boxes[b].SelectedIndex = i >= 0 ? i : Math.Min(b % 2, boxes[b].Items.Count - 1);
            }
        }

        /// <summary>
        /// Remembers the chosen X feature for UpdateFetureDrop and requests a full redraw. The Y, U
        /// and V handlers below do the same for their own slot.
        /// </summary>
        private void XFeat_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (featCache[0] == XFeat.SelectedItem)
                return;
            featCache[0] = XFeat.SelectedItem;
            dirtyData = true;
        }

        private void YFeat_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (featCache[1] == YFeat.SelectedItem)
                return;
            featCache[1] = YFeat.SelectedItem;
            dirtyData = true;
        }
        private void UFeat_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (featCache[2] == UFeat.SelectedItem)
                return;
            featCache[2] = UFeat.SelectedItem;
            dirtyData = true;
        }

        private void VFeat_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (featCache[3] == VFeat.SelectedItem)
                return;
            featCache[3] = VFeat.SelectedItem;
            dirtyData = true;
        }

        protected override void copyToolStripButton_Click(object sender, EventArgs e)
        {
            // Goes through the surface's clipboard event, which CopyDataToClipboardListener
            // handles.
            surface.CopyDataToClipboard();
        }

        protected override void printToolStripButton_Click(object sender, EventArgs e)
        {   
            try
            {
                // A print failure is reported to the user instead of being thrown.
                surface.Print(true);
            }
            catch (Exception exc)
            {
                MessageBox.Show("Printing Failed!" + Environment.NewLine + exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        
        private void selectAll_Click(object sender, EventArgs e)
        {
            // Asks the data unit to clone the parent selection for the current set, then refreshes
            // only the overlay.
            this.DataUnit.CloneParentSelection(set);
            this.dirtySelection = true;
        }

        private void deselect_Click(object sender, EventArgs e)
        {
            // Clears the current set's selection in the data unit and refreshes only the overlay.
            this.DataUnit.ClearSelection(set);
            this.dirtySelection = true;
        }

        /// <summary>
        /// Pan, Zoom and Select act as exclusive tools. Checking one unchecks the other two, whose
        /// own handlers then remove their interactions from the surface.
        /// </summary>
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
                surface.AddInteraction(boxSelection);
            }
            else
            {
                surface.RemoveInteraction(boxSelection);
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

        /// <summary>
        /// Shared by both plot-mode items, so any change rebuilds the plots.
        /// </summary>
        private void PlotModeChanged(object sender, EventArgs e)
        {
            this.dirtyData = true;
        }

        /// <summary>
        /// The Linear and Logarithmic items behave like a radio pair: checking one unchecks the
        /// other. Unchecking the only checked item checks it again, so exactly one of the pair
        /// stays checked.
        /// </summary>
        private void linearXChanged(object sender, EventArgs e)
        {
            if (linearX.Checked)
            {
                this.logarithmicX.Checked = false;
                this.XAxisButton.Text = "X-Axis (Linear)";
                this.dirtyData = true;
            }
            else if (!this.logarithmicX.Checked)
            {
                this.linearX.Checked = true;
            }
        }

        private void linearYChanged(object sender, EventArgs e)
        {
            if (linearY.Checked)
            {
                this.logarithmicY.Checked = false;
                this.YAxisButton.Text = "Y-Axis (Liear)";
                this.dirtyData = true;
            }
            else if (!this.logarithmicY.Checked)
            {
                this.linearY.Checked = true;
            }
        }

        private void LogXChanged(object sender, EventArgs e)
        {
            if (logarithmicX.Checked)
            {
                this.linearX.Checked = false;
                this.XAxisButton.Text = "X-Axis (Log)";
                this.dirtyData = true;
            }
            else if (!this.linearX.Checked)
            {
                this.logarithmicX.Checked = true;
            }
        }

        private void LogYChanged(object sender, EventArgs e)
        {
            if (logarithmicY.Checked)
            {
                this.linearY.Checked = false;
                this.YAxisButton.Text = "Y-Axis (Log)";
                this.dirtyData = true;
            }
            else if (!this.linearY.Checked)
            {
                this.logarithmicY.Checked = true;
            }
        }
        /// <summary>
        /// Adding or removing the U/V pair changes the plots and axis labels, so a full redraw is
        /// needed.
        /// </summary>
        private void selectionOnly_CheckedChanged(object sender, EventArgs e)
        {
            dirtyData = true;
        }

        /// <summary>
        /// Builds a keep filter from the selected row indexes of the current set, adds it to the
        /// data unit and deploys it.
        /// </summary>
        private void keepSelected_Click(object sender, EventArgs e)
        {
            KeepRowFilter kAll = new KeepRowFilter(this);
            kAll[set] = DataUnit.GetSelection(set).GetIndexes();
            DataUnit.AddFilter(kAll);
            DataUnit.FlattenAndDeployFilters();

        }

        /// <summary>
        /// Builds a drop filter for the selected rows of the current set and deploys it in the same
        /// way as keepSelected_Click.
        /// </summary>
        private void removeSelected_Click(object sender, EventArgs e)
        {
            DropRowFilter dAll = new DropRowFilter(this);
            dAll[set] = DataUnit.GetSelection(set).GetIndexes();
            DataUnit.AddFilter(dAll);
            DataUnit.FlattenAndDeployFilters();
        }
        #endregion
    }
}
