/*
 * A Windows Forms control that shows one DataUnit's filter stack as a checkable list, and edits
 * it. Filters can be dropped in from toolbar buttons, dragged to a new order, removed with Delete
 * and switched on or off, and the selected filter's settings appear in a settings browser below
 * the list. ActiveDataUnit links the control to a unit's events and rebuilds the rows through
 * RefreshList; HandleSelectionChange feeds it from an outside selection. Depending on the Auto
 * Apply box, each edit either recalculates at once or only re-evaluates until Apply is pressed.
 * Filters with errors are drawn in red, and a popup appears at the first failing row.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jaltavan.GLib.Gui;
using Jaltavan.Data;
using Jaltavan.Core;

namespace Jaltavan.Preprocess
{
    /// <summary>
    /// Interaction objects for ChiefFilterStackViewer.
    /// </summary>	
    public class FilterStackManager : UserControl
    {
        //member data
        protected DataUnit adu;

        /// <summary>
        /// Starts false, matching the unchecked Auto Apply box, so by default edits only call
        /// ReEval and the full ReCalc waits for the Apply button.
        /// </summary>
        protected bool autocalc;
        // Does the stack calculate at each new value, or does the user tell it to
        // (performance vs stability on weak systems).

        //events
        public event SomeEventHandler<FilterStackManager, bool> FiltersChanged;



		/// <summary>
		/// Designer component container; Dispose releases it only when it is non-null.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private Button applyButton;
        private CheckBox autoCheck;
        /// <summary>
        /// Each filter row's Tag holds its UnitFilter, and the handlers read the filter back from
        /// the Tag of the selected or checked row.
        /// </summary>
        private DropListView filterStackList;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private SplitContainer splitContainer1;
        private SplitContainer splitContainer2;

        /// <summary>
        /// Shows the settings of the selected filter, wrapped in a FilterSetting by SelectEtwas.
        /// </summary>
        private Jaltavan.Settings.SettingBrowserRetro settingsBrowser;
        //----------------------------------------------------------------------
        // Constructors:
        //----------------------------------------------------------------------
        // Constructor

        public FilterStackManager()
            : base()
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();


            // With ActualInsert off, drops and row moves arrive through
            // ItemNotReallyInsertedEvent, and that handler applies them to adu.Filters itself.
            filterStackList.ActualInsert = false;
            // Toolbar ButtonItems are the only drag source accepted here; their Tag carries the
            // filter Type that the drop handler instantiates.
            filterStackList.AllowedTypes.Add(typeof(DevComponents.DotNetBar.ButtonItem));
            filterStackList.ItemNotReallyInsertedEvent += new SomeEventHandler<DropListView, ItemNotReallyInsertedEventArgs>(filterStackList_ItemNotReallyInsertedEvent);

            settingsBrowser.SettingChanged += new SingleEventHandler<Jaltavan.Settings.Setting>(settingsBrowser_SettingChanged);

            // No unit is set yet, so this leaves the list empty and the control disabled.
            RefreshList(null);
        }

        /// <summary>
        /// A setting edit recalculates or only re-evaluates, following autocalc. FiltersChanged is
        /// raised either way. The rows are then recoloured and the settings view reloaded.
        /// </summary>
        void settingsBrowser_SettingChanged(Jaltavan.Settings.Setting p)
        {
            if (autocalc)
            {
                adu.ReCalc(false);
            }
            else
            {
                adu.ReEval();
            }
            OnFiltersChanged();
            Colourize();
            SelectEtwas();
        }

        /// <summary>
        /// Updates row colours from each filter's current HasErrors without rebuilding the rows, so
        /// selection is kept. Rows whose Tag is not a UnitFilter, such as the empty-stack
        /// placeholder, are skipped. Each call raises at most one popup.
        /// </summary>
        void Colourize()
        {
            bool first = false;
            foreach (ListViewItem i in filterStackList.Items)
            {
                if (i.Tag is UnitFilter)
                {
                    UnitFilter f = i.Tag as UnitFilter;
                    if (f.HasErrors)
                    {
                        i.ForeColor = System.Drawing.Color.Red;

                        if (!first)
                        {
                            first = true;

                            // An unparented zero-size control marks the row centre for the popup;
                            // for row bounds X=0, W=194, Y=40, H=17 the point is (97, 48) before
                            // PointToScreen, since integer division gives 17/2 = 8.
                            Control c = new Control();
                            c.Size = new System.Drawing.Size(0, 0);
                            c.Location =
                                PointToScreen
                                (new System.Drawing.Point
                                    (i.Bounds.X + i.Bounds.Width / 2, i.Bounds.Y + i.Bounds.Height / 2)
                                );

                            Jaltavan.Core.ErrorManagement.ErrorGUI.DisplayError
                                (c, "Filter Error:" + f.Name, f.Errors, Jaltavan.Properties.Resources.CloseTool);

                        }
                    }
                    else
                    {
                        i.ForeColor = System.Drawing.Color.Black;
                    }
                }
            }
        }

        public DataUnit ActiveDataUnit
        {
            get
            {
                return adu;
            }
            set
            {
                // Setting the same unit again returns here, so its handlers are never attached
                // twice.
                if (value == adu)
                {
                    return;
                }

                if (adu != null)
                {
                    adu.FiltersChanged -= new EmptyEventHandler(adu_FiltersChanged);
                    adu.DataUnitChangedEvent -= new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(adu_DataUnitChangedEvent);
                }


                // Assigns and tests in one step; a null unit skips subscription, and RefreshList
                // then disables the control.
                if ((adu = value) != null)
                {
                    adu.FiltersChanged += new EmptyEventHandler(adu_FiltersChanged);
                    adu.DataUnitChangedEvent += new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(adu_DataUnitChangedEvent);
                }
                RefreshList(null);
            }
        }

        void adu_DataUnitChangedEvent(DataUnit sender, DataUnitChangedEventArgs e)
        {
            // The unit's change event may arrive off the UI thread, so Colourize is marshalled
            // onto it with a blocking Invoke.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(Colourize));
                return;
            }

            Colourize();
        }

        void adu_FiltersChanged()
        {
            // Any change to the filter collection rebuilds every row, which moves the selection to
            // the last row.
            RefreshList(null);
        }


        protected void OnFiltersChanged()
        {
            // Copying to a local keeps the null check and the call on the same delegate.
            // Exceptions from subscribers are caught here so they do not reach the caller.
            SomeEventHandler<FilterStackManager, bool> filterChanged = FiltersChanged;

            if (filterChanged != null)
            {
                try
                {
                    filterChanged(this, true);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Rebuilds every row from adu.Filters. The row whose filter is selected, by reference, is
        /// selected again, otherwise the last row is.
        /// </summary>
        protected void RefreshList(UnitFilter selected)
        {
            filterStackList.Items.Clear();

            ListViewItem selectedItem = null;

            Enabled = adu != null;
            if (!Enabled)
            {
                return;
            }
            // Re-evaluated before the loop reads HasErrors and Errors.
            adu.ReEval();


            // A fresh image list per rebuild. Exactly one image is added per filter, in order, so
            // ImageIndex i always points at filter i's icon.
            ImageList imglist = new ImageList();
            imglist.ColorDepth = ColorDepth.Depth24Bit;
            imglist.ImageSize = new System.Drawing.Size(16, 16);

            //Handle errors
            bool first = false;

            for (int i = 0; i < adu.Filters.Count; i++)
            {
                if (adu.Filters[i] is GUnitFilter)
                {
                    System.Drawing.Image im = (adu.Filters[i] as GUnitFilter).GetSmallIcon();
                    imglist.Images.Add(im);
                }
                else
                {
                    // A blank bitmap stands in for filters without an icon, keeping the indices
                    // aligned.
                    imglist.Images.Add(new System.Drawing.Bitmap(16, 16));
                }
                filterStackList.SmallImageList = imglist;

                ListViewItem item = new ListViewItem();
                item.ImageIndex = i;
                item.Tag = adu.Filters[i];
                item.SubItems.Clear();
                // The name goes into a subitem, while the first column carries only the icon from
                // ImageIndex.
                item.SubItems.Add(adu.Filters[i].Name);
                item.Checked = adu.Filters[i].Active;

                if (adu.Filters[i].HasErrors)
                {
                    item.ForeColor = System.Drawing.Color.Red;
                    item.ToolTipText = adu.Filters[i].Errors;
                    item.UseItemStyleForSubItems = true;
                }

                filterStackList.Items.Add(item);

                // Comes after the Add so the row has bounds in the list. Only the first failing
                // filter of a rebuild gets a popup; later ones show only red text and a tooltip.
                if (adu.Filters[i].HasErrors && !first)
                {
                    first = true;

                    Control c = new Control();
                    c.Size = new System.Drawing.Size(0, 0);
                    c.Location =
                        PointToScreen
                        (new System.Drawing.Point
                            (item.Bounds.X + item.Bounds.Width / 2, item.Bounds.Y + item.Bounds.Height / 2)
                        );

                    Jaltavan.Core.ErrorManagement.ErrorGUI.DisplayError
                        (c, "Filter Error:" + adu.Filters[i].Name, item.ToolTipText, Jaltavan.Properties.Resources.CloseTool);

                }




                //Select filter
                if (selected == adu.Filters[i])
                {
                    selectedItem = item;
                } 
               
            }



            // An empty stack gets a single placeholder row with a null Tag. The delete and
            // selection handlers check Tag for null, so this row can be neither removed nor
            // edited.
            if (adu.Filters.Count == 0)
            {
                ListViewItem item = new ListViewItem();
                item.SubItems.Add("<Drag Drop Filter Here>");
                filterStackList.Items.Add(item);
                filterStackList.AllowRowReorder = false;
                filterStackList.CheckBoxes = false;
            }
            else
            {
          
                // Selecting a row raises SelectedIndexChanged, which loads that filter's settings
                // through SelectEtwas.
                filterStackList.CheckBoxes = true;
                filterStackList.AllowRowReorder = true;
                if (selectedItem != null)
                    selectedItem.Selected = true;
                else
                    filterStackList.Items[filterStackList.Items.Count - 1].Selected = true;
            }


        }

        public void HandleSelectionChange(object sender, DataUnitChangedEventArgs e)
        {
            // A null unit also clears the settings browser, which the ActiveDataUnit setter never
            // does.
            ActiveDataUnit = e.SelectedDataUnit;

            if (e.SelectedDataUnit == null)
            {
                settingsBrowser.SetObjects(null);
            }
        }

        private void filterStackList_DragDrop(object sender, DragEventArgs e)
        {

        }


        private void filterStackList_DragEnter(object sender, DragEventArgs e)
        {
            // Other drag data keeps the default effect, so it cannot be dropped.
            if (e.Data.GetData(typeof(DevComponents.DotNetBar.ButtonItem)) != null)
            {
                e.Effect = DragDropEffects.Copy;
            }
        }










        private void filterStackList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            SelectEtwas();
        }

        /// <summary>
        /// Turning Auto Apply on disables Apply and recalculates at once, so edits made while it
        /// was off take effect. Turning it off only re-enables Apply.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, System.EventArgs e)
        {
            if (autoCheck.Checked)
            {
				applyButton.Enabled = false;
                autocalc = true;
                if (adu != null)
                {
                    adu.ReEval();
                    adu.ReCalc(false);
                    OnFiltersChanged();
                }
            }
            else
            {
                applyButton.Enabled = true;
                autocalc = false;
            }
            
        }

        private void propGrid_DirectPropertyChanged(object sender, AnyEventArgs e)
        {
            // Same as a settings change, but without raising FiltersChanged or recolouring rows.
            if (autocalc)
            {
                adu.ReCalc(false);
            }
            else
            {
                adu.ReEval();
            }
            SelectEtwas();
        }

        /// <summary>
        /// Re-evaluates the unit and loads the selected row's filter into the settings browser. The
        /// Tag is cast with as, so a filter that is not a GUnitFilter is passed on as null. Any
        /// exception from the browser is swallowed.
        /// </summary>
        private void SelectEtwas()
        {
            if (adu != null)
            {
                adu.ReEval();
            }

            if (filterStackList.SelectedItems.Count > 0 && filterStackList.SelectedItems[0].Tag != null)
            {

                Jaltavan.Data.GUnitFilter filter = filterStackList.SelectedItems[0].Tag as Jaltavan.Data.GUnitFilter;
                try
                {

                    settingsBrowser.Reset();
                    settingsBrowser.SetObjects(new Jaltavan.Settings.SettingProvider[] { new FilterSetting(filter) });
                }
                catch
                {
                    //filter window *just* opened, no worries
                }
            }
        }

        private void applyButton_Click(object sender, System.EventArgs e)
        {
            // Manual counterpart of Auto Apply; with no unit it does nothing.
            if (adu != null)
            {
                adu.ReCalc(false);
                OnFiltersChanged();
            }
        }










        private void filterStackList_DragOver(object sender, DragEventArgs e)
        {

        }



        private void filterStackList_KeyDown(object sender, KeyEventArgs e)
        {
            // The Tag check keeps Delete from acting on the placeholder row.
            if (e.KeyCode == Keys.Delete &&
                filterStackList.SelectedItems.Count > 0
                && filterStackList.SelectedItems[0].Tag != null)
            {
                adu.Filters.Remove((UnitFilter)filterStackList.SelectedItems[0].Tag);

                // Cleared so the browser no longer shows settings of the removed filter.
                settingsBrowser.SetObjects(null);

                RefreshList(null);
                // Only auto mode recalculates, but listeners are told of the removal either way.
                if (autocalc)
                {
                    adu.ReEval();
                    adu.ReCalc(false);
                }
                OnFiltersChanged();
            }
        }

        private void splitContainer1_Panel2_Paint(object sender, PaintEventArgs e)
        {

        }

        private void propGrid_Click(object sender, System.EventArgs e)
        {

        }

        private void propGrid_ResizeBegin(object sender, System.EventArgs e)
        {

        }

        private void FilterStack_Load(object sender, System.EventArgs e)
        {

        }

        private void FilterStack_Resize(object sender, System.EventArgs e)
        {
        }

        void filterStackList_ItemNotReallyInsertedEvent(DropListView sender, ItemNotReallyInsertedEventArgs e)
        {
            // A DragIndex of -1 means the item came from outside the list, so a new filter is
            // added; any other value is a row being moved.
            if (e.DragIndex != -1)
            {
                if (e.Data == null)
                {
                    return;
                }
                UnitFilter mover = adu.Filters[e.DragIndex];

                adu.Filters.Remove(mover);

                // The list counts a move down past the row still in place, so once it is removed
                // the drop index is one lower. With 3 filters, dragging row 0 onto row 1 (drop
                // index 2) inserts at 1; onto row 2 (drop index 3) leaves index 2 = count, so the
                // filter is appended.
                int to = e.DropIndex > e.DragIndex ? e.DropIndex - 1 : e.DropIndex;
                if (to >= adu.Filters.Count)
                {
                    adu.Filters.Add(mover);
                }
                else
                {
                    adu.Filters.Insert(to, mover);
                }


            }
            else
            {
                // New filters are built from the Type in the button's Tag by
                // TypeHolder.GetInstance and inserted at the drop index. The rows are not rebuilt
                // in this handler.
                DevComponents.DotNetBar.ButtonItem bi = e.Data as DevComponents.DotNetBar.ButtonItem;

                if (bi == null)
                {
                    return;
                }

                GUnitFilter f = TypeHolder.GetInstance((Type)bi.Tag) as GUnitFilter;
                adu.Filters.Insert(e.DropIndex, f);
            }

            // Recalculation happens only in auto mode; ReEval always runs so error states are
            // current.
            if (autocalc)
            {
                adu.ReCalc(false);
            }
            adu.ReEval();
        }

        private void filterStackList_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // Only toggles the filter's Active flag; the next recalculation picks it up.
            if (e.Item.Tag is UnitFilter)
            {
                (e.Item.Tag as UnitFilter).Active = e.Item.Checked;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Releases designer components before the base class disposes the control.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FilterStackManager));
            this.autoCheck = new System.Windows.Forms.CheckBox();
            this.applyButton = new System.Windows.Forms.Button();
            this.filterStackList = new Jaltavan.GLib.Gui.DropListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.settingsBrowser = new Jaltavan.Settings.SettingBrowserRetro();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.SuspendLayout();
            this.autoCheck.Anchor = AnchorStyles.None;
            this.autoCheck.AutoSize = true;
            this.autoCheck.Location = new System.Drawing.Point(101, 11);
            this.autoCheck.Name = "autoCheck";
            this.autoCheck.Size = new System.Drawing.Size(77, 17);
            this.autoCheck.TabIndex = 9;
            this.autoCheck.Text = "Auto Apply";
            this.autoCheck.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            this.applyButton.Anchor = AnchorStyles.None;
            this.applyButton.Location = new System.Drawing.Point(10, 7);
            this.applyButton.Name = "applyButton";
            this.applyButton.Size = new System.Drawing.Size(75, 23);
            this.applyButton.TabIndex = 7;
            this.applyButton.Text = "Apply";
            this.applyButton.Click += new System.EventHandler(this.applyButton_Click);
            this.filterStackList.ActualInsert = false;
            this.filterStackList.AllowDrop = true;
            this.filterStackList.AllowedTypes = (System.Collections.Generic.List<System.Type>)resources.GetObject("filterStackList.AllowedTypes");
            this.filterStackList.AllowRowReorder = true;
            this.filterStackList.BackColor = System.Drawing.Color.White;
            this.filterStackList.Columns.AddRange(new ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.filterStackList.Dock = DockStyle.Fill;
            this.filterStackList.FullRowSelect = true;
            this.filterStackList.GridLines = true;
            this.filterStackList.HideSelection = false;
            this.filterStackList.Location = new System.Drawing.Point(0, 0);
            this.filterStackList.MultiSelect = false;
            this.filterStackList.Name = "filterStackList";
            this.filterStackList.ShowItemToolTips = true;
            this.filterStackList.Size = new System.Drawing.Size(194, 173);
            this.filterStackList.TabIndex = 1;
            this.filterStackList.UseCompatibleStateImageBehavior = false;
            this.filterStackList.View = View.Details;
            this.filterStackList.DragEnter += new DragEventHandler(this.filterStackList_DragEnter);
            this.filterStackList.DragDrop += new DragEventHandler(this.filterStackList_DragDrop);
            this.filterStackList.ItemChecked += new ItemCheckedEventHandler(this.filterStackList_ItemChecked);
            this.filterStackList.DragOver += new DragEventHandler(this.filterStackList_DragOver);
            this.filterStackList.SelectedIndexChanged += new System.EventHandler(this.filterStackList_SelectedIndexChanged);
            this.filterStackList.KeyDown += new KeyEventHandler(this.filterStackList_KeyDown);
            this.columnHeader1.Text = "";
            this.columnHeader2.Text = "Filter";
            this.columnHeader2.Width = 200;
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.filterStackList);
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Size = new System.Drawing.Size(194, 494);
            this.splitContainer1.SplitterDistance = 173;
            this.splitContainer1.TabIndex = 12;
            this.splitContainer1.Text = "splitContainer1";
            this.splitContainer2.Dock = DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = Orientation.Horizontal;
            this.splitContainer2.Panel1.Controls.Add(this.settingsBrowser);
            this.splitContainer2.Panel2.Controls.Add(this.autoCheck);
            this.splitContainer2.Panel2.Controls.Add(this.applyButton);
            this.splitContainer2.Size = new System.Drawing.Size(194, 317);
            this.splitContainer2.SplitterDistance = 271;
            this.splitContainer2.TabIndex = 12;
            this.splitContainer2.Text = "splitContainer2";
            this.settingsBrowser.Dock = DockStyle.Fill;
            this.settingsBrowser.Location = new System.Drawing.Point(0, 0);
            this.settingsBrowser.Name = "settingsBrowser";
            this.settingsBrowser.Size = new System.Drawing.Size(194, 271);
            this.settingsBrowser.TabIndex = 0;
            this.Controls.Add(this.splitContainer1);
            this.Name = "FilterStackManager";
            this.Size = new System.Drawing.Size(194, 494);
            this.Load += new System.EventHandler(this.FilterStack_Load);
            this.Resize += new System.EventHandler(this.FilterStack_Resize);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.Panel2.PerformLayout();
            this.splitContainer2.ResumeLayout(false);
            this.ResumeLayout(false);
		}
		#endregion
                }
}
