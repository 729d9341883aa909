/*
 * A tool window for editing the variables and sets of a fuzzy system. LoadSystem builds a tree
 * with a root, one node per variable and one per set, and each node's Tag holds the model object
 * it shows. Selecting a node goes through HandleSelectionChanged, which fills the property grid
 * with a SettingsTable, enables the buttons for the selection kind and redraws the plot. Label
 * edits, grid edits and the Add, Change and Remove buttons change the model directly and then
 * report the change through OnSystemChanged. The plot draws every set of the chosen variable, each
 * sampled at 101 points.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jaltavan.GLib.Gui;
using Jaltavan.GLib;
using Jaltavan.Core;
using NPlot.Windows;
using System.Drawing;
using NPlot;

namespace Jaltavan.Fuzzy {
    /// <summary>
    /// A window for editing the membership functions of a fuzzy system.
    /// </summary>
    /// <remarks>
    /// Use SystemChangedEvent to determine if the user is manipulating the system. 
    /// </remarks>
    public class MFEditor : Form {
        /// <summary>
        /// Library of all the instances of the GUI representations of the membership functions.
        /// This is used to find matching counterparts of a single membership function object.
        /// </summary>
        public static BasicLibrary<MFunctionGui> MFLibGui=new BasicLibrary<MFunctionGui>();
        /// <summary>
        /// What GUI item is currently selected.
        /// </summary>
        private enum Selection { None, Variable, Set };

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            // Only managed components are released when called from Dispose rather than a
            // finalizer; the tree ImageList is created inside this container, so it is released
            // here too.
            if( disposing && (components != null) ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MFEditor));
            this.mainSplit = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.systemTree = new System.Windows.Forms.TreeView();
            this.propGrid = new Jaltavan.GLib.Gui.FusingPropertyGrid();
            this.plotPanel = new System.Windows.Forms.SplitContainer();
            this.plotArea = new NPlot.Windows.PlotSurface2D();
            this.btnGroup = new System.Windows.Forms.GroupBox();
            this.remBtn = new System.Windows.Forms.Button();
            this.closeBtn = new System.Windows.Forms.Button();
            this.addBtn = new System.Windows.Forms.Button();
            this.funCombo = new System.Windows.Forms.ComboBox();
            this.fusingPropertyGrid1 = new Jaltavan.GLib.Gui.FusingPropertyGrid();
            this.treecons = new System.Windows.Forms.ImageList(this.components);
            this.mainSplit.Panel1.SuspendLayout();
            this.mainSplit.Panel2.SuspendLayout();
            this.mainSplit.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.plotPanel.Panel1.SuspendLayout();
            this.plotPanel.Panel2.SuspendLayout();
            this.plotPanel.SuspendLayout();
            this.btnGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainSplit
            // 
            this.mainSplit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainSplit.Location = new System.Drawing.Point(0, 0);
            this.mainSplit.Name = "mainSplit";
            // 
            // mainSplit.Panel1
            // 
            this.mainSplit.Panel1.Controls.Add(this.splitContainer2);
            // 
            // mainSplit.Panel2
            // 
            this.mainSplit.Panel2.Controls.Add(this.plotPanel);
            this.mainSplit.Size = new System.Drawing.Size(702, 465);
            this.mainSplit.SplitterDistance = 224;
            this.mainSplit.TabIndex = 0;
            this.mainSplit.Text = "splitContainer1";
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.systemTree);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.propGrid);
            this.splitContainer2.Size = new System.Drawing.Size(224, 465);
            this.splitContainer2.SplitterDistance = 232;
            this.splitContainer2.TabIndex = 0;
            this.splitContainer2.Text = "splitContainer2";
            // 
            // systemTree
            // 
            this.systemTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.systemTree.HideSelection = false;
            this.systemTree.LabelEdit = true;
            this.systemTree.Location = new System.Drawing.Point(0, 0);
            this.systemTree.Name = "systemTree";
            this.systemTree.Size = new System.Drawing.Size(224, 232);
            this.systemTree.TabIndex = 0;
            this.systemTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.systemTree_AfterSelect);
            this.systemTree.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.systemTree_AfterLabelEdit);
            // 
            // propGrid
            // 
            this.propGrid.DirectPropertyChanged += new AnyEventHandler(this.propGrid_DirectPropertyChanged);
            this.propGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propGrid.Location = new System.Drawing.Point(0, 0);
            this.propGrid.Name = "propGrid";
            this.propGrid.Size = new System.Drawing.Size(224, 229);
            this.propGrid.TabIndex = 1;
            this.propGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propGrid_PropertyValueChanged);
            // 
            // plotPanel
            // 
            this.plotPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plotPanel.Location = new System.Drawing.Point(0, 0);
            this.plotPanel.Name = "plotPanel";
            this.plotPanel.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // plotPanel.Panel1
            // 
            this.plotPanel.Panel1.Controls.Add(this.plotArea);
            // 
            // plotPanel.Panel2
            // 
            this.plotPanel.Panel2.Controls.Add(this.btnGroup);
            this.plotPanel.Size = new System.Drawing.Size(474, 465);
            this.plotPanel.SplitterDistance = 389;
            this.plotPanel.TabIndex = 0;
            this.plotPanel.Text = "splitContainer3";
            // 
            // plotArea
            // 
            this.plotArea.AutoScaleAutoGeneratedAxes = false;
            this.plotArea.AutoScaleTitle = false;
            this.plotArea.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.plotArea.DateTimeToolTip = false;
            this.plotArea.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plotArea.Legend = null;
            this.plotArea.LegendZOrder = -1;
            this.plotArea.Location = new System.Drawing.Point(0, 0);
            this.plotArea.Name = "plotArea";
            this.plotArea.RightMenu = null;
            this.plotArea.ShowCoordinates = true;
            this.plotArea.Size = new System.Drawing.Size(474, 389);
            this.plotArea.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            this.plotArea.TabIndex = 1;
            this.plotArea.Title = "";
            this.plotArea.TitleFont = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.plotArea.XAxis1 = null;
            this.plotArea.XAxis2 = null;
            this.plotArea.YAxis1 = null;
            this.plotArea.YAxis2 = null;
            // 
            // btnGroup
            // 
            this.btnGroup.Controls.Add(this.remBtn);
            this.btnGroup.Controls.Add(this.closeBtn);
            this.btnGroup.Controls.Add(this.addBtn);
            this.btnGroup.Controls.Add(this.funCombo);
            this.btnGroup.Dock = System.Windows.Forms.DockStyle.Top;
            this.btnGroup.Location = new System.Drawing.Point(0, 0);
            this.btnGroup.Name = "btnGroup";
            this.btnGroup.Size = new System.Drawing.Size(474, 60);
            this.btnGroup.TabIndex = 0;
            this.btnGroup.TabStop = false;
            // 
            // remBtn
            // 
            this.remBtn.Location = new System.Drawing.Point(277, 19);
            this.remBtn.Name = "remBtn";
            this.remBtn.Size = new System.Drawing.Size(102, 23);
            this.remBtn.TabIndex = 3;
            this.remBtn.Text = "Remove Function";
            this.remBtn.Click += new System.EventHandler(this.remBtn_Click);
            // 
            // closeBtn
            // 
            this.closeBtn.Location = new System.Drawing.Point(385, 19);
            this.closeBtn.Name = "closeBtn";
            this.closeBtn.Size = new System.Drawing.Size(75, 23);
            this.closeBtn.TabIndex = 2;
            this.closeBtn.Text = "Close";
            this.closeBtn.Click += new System.EventHandler(this.closeBtn_Click);
            // 
            // addBtn
            // 
            this.addBtn.Location = new System.Drawing.Point(156, 19);
            this.addBtn.Name = "addBtn";
            this.addBtn.Size = new System.Drawing.Size(115, 23);
            this.addBtn.TabIndex = 1;
            this.addBtn.Text = "Add Function";
            this.addBtn.Click += new System.EventHandler(this.addBtn_Click);
            // 
            // funCombo
            // 
            this.funCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.funCombo.FormattingEnabled = true;
            this.funCombo.Location = new System.Drawing.Point(6, 21);
            this.funCombo.Name = "funCombo";
            this.funCombo.Size = new System.Drawing.Size(133, 21);
            this.funCombo.TabIndex = 0;
            // 
            // fusingPropertyGrid1
            // 
            this.fusingPropertyGrid1.Location = new System.Drawing.Point(0, 0);
            this.fusingPropertyGrid1.Name = "fusingPropertyGrid1";
            this.fusingPropertyGrid1.Size = new System.Drawing.Size(130, 130);
            this.fusingPropertyGrid1.TabIndex = 0;
            // 
            // treecons
            // 
            this.treecons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("treecons.ImageStream")));
            this.treecons.Images.SetKeyName(0, "fuzzy.gif");
            this.treecons.Images.SetKeyName(1, "inputv.gif");
            this.treecons.Images.SetKeyName(2, "outputv.gif");
            this.treecons.Images.SetKeyName(3, "mf.gif");
            // 
            // MFEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(702, 465);
            this.ControlBox = false;
            this.Controls.Add(this.mainSplit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "MFEditor";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Synapse: Mebership Function Editor";
            this.TopMost = true;
            this.mainSplit.Panel1.ResumeLayout(false);
            this.mainSplit.Panel2.ResumeLayout(false);
            this.mainSplit.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            this.plotPanel.Panel1.ResumeLayout(false);
            this.plotPanel.Panel2.ResumeLayout(false);
            this.plotPanel.ResumeLayout(false);
            this.btnGroup.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private System.ComponentModel.IContainer components;
        private SplitContainer mainSplit;
        private SplitContainer splitContainer2;
        private FusingPropertyGrid fusingPropertyGrid1;
        private FusingPropertyGrid propGrid;
        private TreeView systemTree;
        private SplitContainer plotPanel;
        private NPlot.Windows.PlotSurface2D plotArea;
        private GroupBox btnGroup;
        private Button addBtn;
        private ComboBox funCombo;
        private Button remBtn;
        private Button closeBtn;
        /// <summary>
        /// Nodes use these images by index: 0 for the root, 1 for an input variable, 2 for an
        /// output variable and 3 for a set, in the key order set in InitializeComponent.
        /// </summary>
        private ImageList treecons;

        /// <summary>
        /// Registers a callback for when the system have been changed.
        /// </summary>
        public event SomeEventHandler<FuzzySystem, Object> SystemChangedEvent;
        /// <summary>
        /// The system being edited.
        /// </summary>
        protected FuzzySystem sys;
        /// <summary>
        /// What GUI item is currently selected.
        /// </summary>
        Selection currsel;

        /// <summary>
        /// The window is empty until LoadSystem is called; with no selected node, UpdateGraph
        /// returns without drawing.
        /// </summary>
        public MFEditor() {
            InitializeComponent();
        }

        /// <summary>
        /// Loads a system to be edited into the MF editor.
        /// Updates the GUI and the MF library to the system.
        /// </summary>
        public void LoadSystem(FuzzySystem sys) {
            // Clearing first stops a second load from adding a second root beside the old one.
            systemTree.Nodes.Clear();
            systemTree.ImageList = treecons;

            this.sys = sys;

            // The static library is replaced on every load, so anything still holding the old
            // instance no longer sees the new one. It is built from the MFunctionGui types and
            // then passed with FuzzySystem.MFLib to DownCastLibrary.
            MFLibGui = new BasicLibrary<MFunctionGui>( TypeHolder.GetTypes( typeof( MFunctionGui ) ) );
            GSysLib.DownCastLibrary( MFLibGui , FuzzySystem.MFLib );

            // The root has no Tag, so selecting it gives Selection.None and disables the editing
            // buttons.
            TreeNode treeSys = new TreeNode( "System" );
            treeSys.ImageIndex = 0;
            treeSys.SelectedImageIndex = 0;

            TreeNode varn;
            TreeNode setn;
            // Each variable node's Tag is the variable itself, and the update handlers cast
            // SelectedNode.Tag back to change the model.
            foreach (FuzzyVariable var in sys.Variables)
            {
                varn = new TreeNode(var.Name);
                varn.Tag = var;
                if (var.Output)
                {
                    varn.ImageIndex = 2;
                    varn.SelectedImageIndex = 2;
                }
                else
                {
                    varn.ImageIndex = 1;
                    varn.SelectedImageIndex = 1;
                }
               
                foreach (FuzzySet set in var.Sets)
                {
                    setn = new TreeNode(set.Name);
                    setn.Tag = set;
                    setn.ImageIndex = 3;
                    setn.SelectedImageIndex = 3;
                    varn.Nodes.Add(setn);
                }
                treeSys.Nodes.Add(varn);
            }
            this.systemTree.Nodes.Add(treeSys);
            systemTree.ExpandAll();

            funCombo.Items.Clear();
            // Only library entries that are MFunctionGui are offered, and each name appears once,
            // because addBtn_Click looks the function up by the combo's text.
            foreach (MembershipFunction mf in FuzzySystem.MFLib)
            {
                if ((mf is MFunctionGui) && (!funCombo.Items.Contains(mf.Name)))
                    funCombo.Items.Add(mf.Name);
            }
            // The first name is preselected so Add works without the user choosing a function
            // first.
            if (funCombo.Items.Count > 0)
                funCombo.Text = (String)funCombo.Items[0];

            UpdateGraph();
        }

        void WaterTree(TreeNode root) {
            if (root.Tag is NamedItem) {
                String newname=(root.Tag as NamedItem).Name;
                if (newname!=root.Text)
                    root.Text=newname;
            }
            foreach(TreeNode node in root.Nodes){
                WaterTree(node);
            }
        }
        private void systemTree_AfterSelect(object sender, TreeViewEventArgs e) {
            HandleSelectionChanged(e.Node);
        }
        /// <summary>
        /// Gives the system changed callback a call if it is registered.
        /// </summary>
        protected virtual void OnSystemChanged(Object affected) {
            // Any exception a subscriber throws is caught and dropped, so the edit that raised the
            // event still completes and the tree still updates.
            if (SystemChangedEvent != null)
                try {
                    SystemChangedEvent(sys, affected);
                } catch (Exception) { }
        }

        /// <summary>
        /// The three type checks are separate. A Tag that is not null, not a variable and not a set
        /// leaves currsel at its old value, so the buttons keep their previous state.
        /// </summary>
        void HandleSelectionChanged(TreeNode selnode) {
            if (selnode.Tag is FuzzyVariable) {
                propGrid.SelectedSetting = GetVariableSettings(selnode.Tag as FuzzyVariable);
                currsel = Selection.Variable;
            }
            if (selnode.Tag is FuzzySet) {
                propGrid.SelectedSetting = GetSetSettings(selnode.Tag as FuzzySet);
                currsel = Selection.Set;
            }
            if (selnode.Tag == null) {
                propGrid.SelectedSetting = new SettingsTable();
                currsel = Selection.None;
            }

            // For a variable, Add creates a new set. For a set, the same button replaces its
            // function, and only then is Remove enabled.
            switch (currsel) {
                case Selection.None:
                    addBtn.Enabled = false;
                    remBtn.Enabled = false;
                    funCombo.Enabled = false;
                    break;
                case Selection.Variable:
                    addBtn.Enabled = true;
                    addBtn.Text = "Add Function";
                    remBtn.Enabled = false;
                    funCombo.Enabled = true;
                    break;
                case Selection.Set:
                    addBtn.Enabled = true;
                    addBtn.Text = "Change Function";
                    remBtn.Enabled = true;
                    funCombo.Enabled = true;
                    break;
            }
            UpdateGraph();
        }

        /// <summary>
        /// The grid shows the set's Class and Name. If the set's function implements
        /// SettingsFormatted, its own settings are added to the same table, so the function's
        /// parameters can be edited next to the name. The last constructor argument is false for
        /// Class and true for Name.
        /// </summary>
        SettingsTable GetSetSettings(FuzzySet set) {
            SettingsTable sets = new SettingsTable();
            EventHandler evhand =new EventHandler( UpdateSet);
            sets["Class"] = new FusingPropertySetting(
                "FuzzySet", "Class", "General", evhand, false);
            sets["Name"] = new FusingPropertySetting(
                set.Name, "Name", "General", evhand, true);
            if (set.MFunction is SettingsFormatted) {
                sets += (set.MFunction as SettingsFormatted).GetSettings();
            }

            return sets;
        }

        /// <summary>
        /// Max and Min are passed as double so the grid edits doubles, which UpdateVariable casts
        /// straight back.
        /// </summary>
        SettingsTable GetVariableSettings(FuzzyVariable var) {
            SettingsTable sets = new SettingsTable();
            EventHandler evhand = new EventHandler(UpdateVariable);
            sets["Class"] = new FusingPropertySetting(
                "FuzzyVar", "Class", "General", evhand, false);
            sets["Name"] = new FusingPropertySetting(
                var.Name, "Name", "General", evhand, true);
            sets["Max"] = new FusingPropertySetting(
                ((double)var.Max), "Maximum value", "Set", evhand, true);
            sets["Min"] = new FusingPropertySetting(
                ((double)var.Min), "Minimum value", "Set", evhand, true);
            sets["Output"] = new FusingPropertySetting(
               ((bool)var.Output), "Is output variable", "General", evhand, false);

            return sets;
        }

        /// <summary>
        /// Callback for when a fuzzy variable has been updated.
        /// </summary>
        public void UpdateVariable(Object sender, EventArgs args)
        {
            // The handler acts on the tree's current selection, not on the sender. With no
            // selection, nothing changes.
            if (systemTree.SelectedNode == null)
                return;
            // The args must be PropertyValueChangedEventArgs, and the change is routed by the grid
            // item's label.
            PropertyValueChangedEventArgs e=(PropertyValueChangedEventArgs)args;
            switch (e.ChangedItem.Label)
            {
                case "Name":
                    String newName = (String)e.ChangedItem.Value;
                    // A duplicate name leaves the model unchanged, and the text refresh below then
                    // resets the node back to the model's name.
                    if (!AlreadyExistsYouSod(systemTree.SelectedNode, newName))
                    {
                        (systemTree.SelectedNode.Tag as FuzzyVariable).Name = newName;                       
                    }
                    break;
                case "Max":
                    (systemTree.SelectedNode.Tag as FuzzyVariable).Max = (double)e.ChangedItem.Value;
                    break;
                case "Min":
                    (systemTree.SelectedNode.Tag as FuzzyVariable).Min = (double)e.ChangedItem.Value;
                    break;
            }
            // The change event fires even when a name was rejected or the label matched no case.
            OnSystemChanged(systemTree.SelectedNode.Tag);
            if (systemTree.SelectedNode.Tag is NamedItem)
                systemTree.SelectedNode.Text = (systemTree.SelectedNode.Tag as NamedItem).Name;

        }
        /// <summary>
        /// Callback for when a fuzzy set has been updated.
        /// </summary>
        public void UpdateSet(Object sender, EventArgs args)
        {
            if (systemTree.SelectedNode == null)
                return;
            // Only Name is handled for a set. A function parameter edit reaches the plot through
            // propGrid_DirectPropertyChanged instead.
            PropertyValueChangedEventArgs e = (PropertyValueChangedEventArgs)args;
            switch (e.ChangedItem.Label)
            {
                case "Name":
                    String newName = (String)e.ChangedItem.Value;
                    if (!AlreadyExistsYouSod(systemTree.SelectedNode, newName))
                    {
                        (systemTree.SelectedNode.Tag as FuzzySet).Name = newName;
                    }
                    break;
            }
            OnSystemChanged(systemTree.SelectedNode.Tag);
            if (systemTree.SelectedNode.Tag is NamedItem)
                systemTree.SelectedNode.Text = (systemTree.SelectedNode.Tag as NamedItem).Name;

        }
        private void systemTree_AfterLabelEdit(object sender, NodeLabelEditEventArgs e) {
            if (e.Node == null)
                return;
            // Label is null when the user ends the edit without changing the text, so there is
            // nothing to apply.
            if (e.Label == null)
                return;
            // A blank or whitespace-only name is refused, and CancelEdit puts the old text back on
            // the node.
            if (e.Label.Trim() == "") {
                e.CancelEdit=true;
                return;
            }
            if (AlreadyExistsYouSod(e.Node, e.Label)) {
                e.CancelEdit = true;
                return;
            }
            if (e.Node.Tag is FuzzyVariable) {
                (e.Node.Tag as FuzzyVariable).Name = e.Label;
            }
            if (e.Node.Tag is FuzzySet) {
                (e.Node.Tag as FuzzySet).Name = e.Label;
            }
            OnSystemChanged(e.Node.Tag);
            // The grid is rebuilt from the selected node so its Name field shows the new name.
            HandleSelectionChanged(systemTree.SelectedNode);
        }

        /// <summary>
        /// Names are compared without regard to case, trimming only the new label. The root and
        /// variable names are checked against every node on those two levels. A set name clashes
        /// only with sets under the same parent, so two variables may each have a set called "Low".
        /// Because the upper levels are checked too, renaming a set to "system" is refused, since
        /// it matches the root's text.
        /// </summary>
        private bool AlreadyExistsYouSod(TreeNode edited,String label) {
            String lower = label.ToLower().Trim();
            foreach (TreeNode n in systemTree.Nodes) {
                if (n.Text.ToLower() == lower && n!=edited) {
                    return true;
                }
                foreach (TreeNode m in n.Nodes) {
                    if (m.Text.ToLower() == lower && m != edited) {
                        return true;
                    }
                    foreach (TreeNode o in m.Nodes) {
                        if (o.Text.ToLower() == lower 
                            && o != edited
                            && o.Parent==edited.Parent) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private void UpdateGraph() {
            // The plot is re-enabled on every call because PlotFuzzyVar disables it for a variable
            // with no sets.
            plotArea.Enabled = true;
            if (systemTree.SelectedNode==null)
                return;

            if (systemTree.SelectedNode.Tag is FuzzyVariable) {
                PlotFuzzyVar(systemTree.SelectedNode.Tag as FuzzyVariable, null);
            }
            if (systemTree.SelectedNode.Tag is FuzzySet) {
                // When a set is selected, its parent variable is drawn with that set highlighted.
                PlotFuzzyVar(systemTree.SelectedNode.Parent.Tag as FuzzyVariable, systemTree.SelectedNode.Tag as FuzzySet);
            }

        }

        private void PlotFuzzyVar(FuzzyVariable var,FuzzySet selected) {
            
            // The old curves are removed first, otherwise they would pile up with each redraw.
            plotArea.Clear();
            if (var.Sets.Count < 1) {
                plotArea.Enabled = false;
                return;
            }
            // With 101 samples the step is 0.01, so the domain holds min, min+1% of the range, and
            // so on up to max.
            int samples = 101;
            double[] domain = MakeNplotIsStupidDatapoints(var.Min, var.Max, samples);
            for (int i = 0; i < var.Sets.Count; i++) {
                LinePlot plot = new LinePlot();
                // Each function is evaluated on [0,1] while the x values run from Min to Max, so
                // the input t is drawn at Min+t*(Max-Min). For example, with Min -10 and Max 10,
                // sample 50 evaluates t=0.5 and is drawn at x=0.
                plot.OrdinateData = Sample(var.Sets[i].MFunction, samples);
                plot.AbscissaData = domain;
                plot.Label = var.Sets[i].Name;
                // The highlight is chosen by reference equality with the selected set.
                if (selected == var.Sets[i])
                    plot.Color = Color.Blue;
                else
                    plot.Color = Color.Black;
                plotArea.Add(plot);
            }
            if (selected != null)
                plotArea.Title = var.Name + " : " + selected.Name;
            else
                plotArea.Title = var.Name;

            // The X axis is fixed to the variable's range so every curve shares the same scale.
            LinearAxis xaxis = new LinearAxis(var.Min, var.Max);
            plotArea.XAxis1 = xaxis;
            plotArea.Refresh();
        }

        double[] MakeNplotIsStupidDatapoints(double min, double max, int samples) {
            double[] points = new double[samples];
            // With samples=1 the step becomes infinite and the single point becomes NaN, so at
            // least two samples are needed.
            double step = 1.0 / (samples - 1);
            double a = min;
            double b = max;
            for (int i = 0; i < samples; i++) {
                // Example: min 2, max 4, samples 3 gives a step of 0.5 and the points 2, 3 and 4.
                points[i] = i * step * (b - a) + a;
            }
            return points;
        }

        double[] Sample(MembershipFunction fun, int samples) {
            double[] data = new double[samples];
            double step = 1.0 / (samples - 1);
            for (int i = 0; i < samples; i++) {
                data[i] = fun.Evaluate(i * step);
            }
            return data;
        }
        private void propGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e) {

        }

        /// <summary>
        /// The Remove button is enabled only for a set. The set is taken out of its parent
        /// variable's list before its node is removed, so the model and the tree stay in step.
        /// </summary>
        private void remBtn_Click(object sender, EventArgs e) {
            if (systemTree.SelectedNode == null)
                return;
            TreeNode parent=systemTree.SelectedNode.Parent;
            if (systemTree.SelectedNode.Tag is FuzzySet) {
                FuzzySet set = systemTree.SelectedNode.Tag as FuzzySet;
                FuzzyVariable var = parent.Tag as FuzzyVariable;
                var.Sets.Remove(set);
                OnSystemChanged(var);
            }
            systemTree.Nodes.Remove(systemTree.SelectedNode);
            UpdateGraph();
        }

        /// <summary>
        /// A function parameter edited in the grid changes the model directly. The plot is redrawn,
        /// and the grid is rebuilt from the current selection.
        /// </summary>
        private void propGrid_DirectPropertyChanged(object sender, AnyEventArgs e) {
            UpdateGraph();
            HandleSelectionChanged(systemTree.SelectedNode);
        }

        private void addBtn_Click(object sender, EventArgs e) {
            if (currsel == Selection.Variable) {
                MembershipFunction fun = FuzzySystem.MFLib.GetInstanceByName(funCombo.Text);
                FuzzyVariable var = systemTree.SelectedNode.Tag as FuzzyVariable;
                // The new set is named after the function plus the number of sets before it is
                // added. For example, if a variable already has two sets, the new "Triangle" set
                // is named "Triangle2".
                FuzzySet set = new FuzzySet(fun.Name + var.Sets.Count, fun);
                var.Sets.Add(set);
                TreeNode setn = new TreeNode(set.Name);
                setn.ImageIndex = 3;
                setn.SelectedImageIndex = 3;
                setn.Tag = set;
                systemTree.SelectedNode.Nodes.Add(setn);
                OnSystemChanged(var);
            }
            if (currsel == Selection.Set) {
                MembershipFunction fun = FuzzySystem.MFLib.GetInstanceByName(funCombo.Text);
                FuzzySet set = systemTree.SelectedNode.Tag as FuzzySet;
                // The set's function is replaced, so the grid is rebuilt because its parameter
                // rows come from the function.
                set.MFunction = fun;
                OnSystemChanged(set);
                HandleSelectionChanged( systemTree.SelectedNode);
            }
            UpdateGraph();
        }

        private void closeBtn_Click(object sender, EventArgs e) {
            // The window is hidden, not closed, so the form and the loaded system stay for the
            // next time it is shown; ControlBox is off, so this button is the window's way out.
            this.Visible = false;
        }


    }
}
