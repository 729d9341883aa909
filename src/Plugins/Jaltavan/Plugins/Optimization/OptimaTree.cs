/*
 * A WinForms control that lists the optimization settings found in a Structure as a checkable tree
 * and remembers which ones the user enables, keyed by each setting's hash key. Activate resets the
 * filter, binds the structure and calls LoadSettings, which gathers compatible settings from the
 * lowest-level boxes of every group, seeds the filter and redraws. The tree is drawn in one of two
 * views: grouped by box, or grouped by setting name and origin. Ticking nodes writes back into the
 * settingFilter dictionary and the settings' Enabled flags, and Inculde and PimpFilterCount read
 * that same dictionary. Structure changes and rule or propagator switches on a box trigger
 * LoadSettings again.
 */
namespace Jaltavan.Plugins.Optimization
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Jaltavan.Learning;
    using Jaltavan.Core;

    /// <summary>
    /// A tree containing all optimizationsettings
    /// </summary>
    public class OptimaTree : UserControl, Activatable<Structure>, Resettable, PimpFilter
    {
        /// <summary>
        /// Owns the image list and both context menus created in InitializeComponent, so Dispose
        /// releases them through this container.
        /// </summary>
        private IContainer components;
        private ImageList trimg;
        private ContextMenuStrip compCtx;
        private ToolStripMenuItem selectAllToolStripMenuItem;
        private ToolStripMenuItem unselectAllToolStripMenuItem;
        private ToolStripMenuItem inverseToolStripMenuItem;
        private ToolStripMenuItem selectallofthistypeToolStripMenuItem;
        private ToolStripMenuItem unselectallofthistypeToolStripMenuItem;
        private ToolStripMenuItem inverseallofthistypeToolStripMenuItem;
        private ContextMenuStrip optsetCtx;
        private ToolStripMenuItem selectAllToolStripMenuItem1;
        private ToolStripMenuItem unselectAllToolStripMenuItem1;
        private ToolStripMenuItem inverseSelectionToolStripMenuItem;
        private ToolStripMenuItem selectalllikethisToolStripMenuItem;
        private ToolStripMenuItem unselectalllikethisToolStripMenuItem;
        private ToolStrip viewStrip;
        private ToolStripButton viewByStructure;
        private ToolStripButton viewBySetting;
        private TreeView optTree;
        /// <summary>
        /// Name of this control, from pim
        /// </summary>
        private String name = null;

        /// <summary>
        /// Reference to the structure
        /// </summary>
        private Structure structure;

        /// <summary>
        /// Reference to the BatchProcessor
        /// </summary>
        private BatchProcessor optm;

        /// <summary>
        /// Dictionary that holds information about whether a certain optimization should be used or not
        /// </summary>
        private Dictionary<String, bool> settingFilter;

        /// <summary>
        /// List of available optimizaiton settings
        /// </summary>
        private List<OptimBox> settings;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Components are only disposed on an explicit Dispose call, not from a finalizer; the
            // base call always runs so the control's own handle is released as well.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptimaTree));
            this.trimg = new System.Windows.Forms.ImageList(this.components);
            this.compCtx = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.selectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.unselectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.inverseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectallofthistypeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.unselectallofthistypeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.inverseallofthistypeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optsetCtx = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.selectAllToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.unselectAllToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.inverseSelectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectalllikethisToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.unselectalllikethisToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewStrip = new System.Windows.Forms.ToolStrip();
            this.viewByStructure = new System.Windows.Forms.ToolStripButton();
            this.viewBySetting = new System.Windows.Forms.ToolStripButton();
            this.optTree = new System.Windows.Forms.TreeView();
            this.compCtx.SuspendLayout();
            this.optsetCtx.SuspendLayout();
            this.viewStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // trimg
            // 
            this.trimg.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("trimg.ImageStream")));
            this.trimg.TransparentColor = System.Drawing.Color.Transparent;
            this.trimg.Images.SetKeyName(0, "component.jpg");
            this.trimg.Images.SetKeyName(1, "propagator.jpg");
            this.trimg.Images.SetKeyName(2, "uforw.jpg");
            this.trimg.Images.SetKeyName(3, "uback.jpg");
            this.trimg.Images.SetKeyName(4, "optsetting.jpg");
            // 
            // compCtx
            // 
            this.compCtx.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectAllToolStripMenuItem,
            this.unselectAllToolStripMenuItem,
            this.inverseToolStripMenuItem,
            this.selectallofthistypeToolStripMenuItem,
            this.unselectallofthistypeToolStripMenuItem,
            this.inverseallofthistypeToolStripMenuItem});
            this.compCtx.Name = "compCtx";
            this.compCtx.Size = new System.Drawing.Size(197, 136);
            // 
            // selectAllToolStripMenuItem
            // 
            this.selectAllToolStripMenuItem.Name = "selectAllToolStripMenuItem";
            this.selectAllToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.selectAllToolStripMenuItem.Text = "Select All";
            // 
            // unselectAllToolStripMenuItem
            // 
            this.unselectAllToolStripMenuItem.Name = "unselectAllToolStripMenuItem";
            this.unselectAllToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.unselectAllToolStripMenuItem.Text = "Unselect All";
            // 
            // inverseToolStripMenuItem
            // 
            this.inverseToolStripMenuItem.Name = "inverseToolStripMenuItem";
            this.inverseToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.inverseToolStripMenuItem.Text = "Inverse";
            // 
            // selectallofthistypeToolStripMenuItem
            // 
            this.selectallofthistypeToolStripMenuItem.Name = "selectallofthistypeToolStripMenuItem";
            this.selectallofthistypeToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.selectallofthistypeToolStripMenuItem.Text = "Select all of this type";
            // 
            // unselectallofthistypeToolStripMenuItem
            // 
            this.unselectallofthistypeToolStripMenuItem.Name = "unselectallofthistypeToolStripMenuItem";
            this.unselectallofthistypeToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.unselectallofthistypeToolStripMenuItem.Text = "Unselect all of this type";
            // 
            // inverseallofthistypeToolStripMenuItem
            // 
            this.inverseallofthistypeToolStripMenuItem.Name = "inverseallofthistypeToolStripMenuItem";
            this.inverseallofthistypeToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.inverseallofthistypeToolStripMenuItem.Text = "Inverse all of this type";
            // 
            // optsetCtx
            // 
            this.optsetCtx.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectAllToolStripMenuItem1,
            this.unselectAllToolStripMenuItem1,
            this.inverseSelectionToolStripMenuItem,
            this.selectalllikethisToolStripMenuItem,
            this.unselectalllikethisToolStripMenuItem});
            this.optsetCtx.Name = "optsetCtx";
            this.optsetCtx.Size = new System.Drawing.Size(178, 114);
            // 
            // selectAllToolStripMenuItem1
            // 
            this.selectAllToolStripMenuItem1.Name = "selectAllToolStripMenuItem1";
            this.selectAllToolStripMenuItem1.Size = new System.Drawing.Size(177, 22);
            this.selectAllToolStripMenuItem1.Text = "Select All";
            // 
            // unselectAllToolStripMenuItem1
            // 
            this.unselectAllToolStripMenuItem1.Name = "unselectAllToolStripMenuItem1";
            this.unselectAllToolStripMenuItem1.Size = new System.Drawing.Size(177, 22);
            this.unselectAllToolStripMenuItem1.Text = "Unselect All";
            // 
            // inverseSelectionToolStripMenuItem
            // 
            this.inverseSelectionToolStripMenuItem.Name = "inverseSelectionToolStripMenuItem";
            this.inverseSelectionToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
            this.inverseSelectionToolStripMenuItem.Text = "Inverse Selection";
            // 
            // selectalllikethisToolStripMenuItem
            // 
            this.selectalllikethisToolStripMenuItem.Name = "selectalllikethisToolStripMenuItem";
            this.selectalllikethisToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
            this.selectalllikethisToolStripMenuItem.Text = "Select all like this";
            // 
            // unselectalllikethisToolStripMenuItem
            // 
            this.unselectalllikethisToolStripMenuItem.Name = "unselectalllikethisToolStripMenuItem";
            this.unselectalllikethisToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
            this.unselectalllikethisToolStripMenuItem.Text = "Unselect all like this";
            // 
            // viewStrip
            // 
            this.viewStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.viewByStructure,
            this.viewBySetting});
            this.viewStrip.Location = new System.Drawing.Point(0, 0);
            this.viewStrip.Name = "viewStrip";
            this.viewStrip.Size = new System.Drawing.Size(244, 25);
            this.viewStrip.TabIndex = 3;
            this.viewStrip.Text = "toolStrip1";
            // 
            // viewByStructure
            // 
            this.viewByStructure.Checked = true;
            this.viewByStructure.CheckOnClick = true;
            this.viewByStructure.CheckState = System.Windows.Forms.CheckState.Checked;
            this.viewByStructure.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.viewByStructure.Image = Properties.Resources.bystruct;
            this.viewByStructure.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.viewByStructure.Name = "viewByStructure";
            this.viewByStructure.Size = new System.Drawing.Size(23, 22);
            this.viewByStructure.Text = "View By Structure";
            this.viewByStructure.Click += new System.EventHandler(this.viewByStructure_Click);
            // 
            // viewBySetting
            // 
            this.viewBySetting.CheckOnClick = true;
            this.viewBySetting.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.viewBySetting.Image = Properties.Resources.byset;
            this.viewBySetting.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.viewBySetting.Name = "viewBySetting";
            this.viewBySetting.Size = new System.Drawing.Size(23, 22);
            this.viewBySetting.Text = "View By Setting";
            this.viewBySetting.Click += new System.EventHandler(this.viewBySetting_Click);
            // 
            // optTree
            // 
            this.optTree.CheckBoxes = true;
            this.optTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.optTree.Location = new System.Drawing.Point(0, 25);
            this.optTree.Name = "optTree";
            this.optTree.Size = new System.Drawing.Size(244, 294);
            this.optTree.TabIndex = 4;
            this.optTree.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.optTree_AfterCheck);
            this.optTree.Enter += new System.EventHandler(this.optTree_Enter);
            this.optTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.optTree_AfterSelect);
            // 
            // OptimaTree
            // 
            this.Controls.Add(this.optTree);
            this.Controls.Add(this.viewStrip);
            this.Name = "OptimaTree";
            this.Size = new System.Drawing.Size(244, 319);
            this.compCtx.ResumeLayout(false);
            this.optsetCtx.ResumeLayout(false);
            this.viewStrip.ResumeLayout(false);
            this.viewStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Picks which view LoadSettings redraws; it starts true to match viewByStructure, which
        /// the designer creates already checked.
        /// </summary>
        private bool bystruct = true;

        public OptimaTree()
        {
            // Builds the child controls only; the tree gets its image list from the BatchProcessor
            // constructor, so a control built by this overload alone shows no node images.
            InitializeComponent();
        }

        /// <summary>
        /// Constructor for a new TreeView
        /// </summary>
        /// <param name="optm">BatchManager which is using this tree</param>
        public OptimaTree(BatchProcessor optm)
            : this()
        {
            // Every other method reads optm, so the control is expected to be built through this
            // overload.
            this.optm = optm;
            // The designer names five images at indices 0 to 4, and this icon is appended after
            // them; the root nodes of both views use image index 5.
            this.trimg.Images.Add(optm.GetSmallIcon());
            this.optTree.ImageList = trimg;
        }

        /// <summary>
        /// Name of this control, from pim
        /// </summary>
        public String Name
        {
            // Declared without override, this hides Control.Name, so the Name assignment in
            // InitializeComponent and any caller holding an OptimaTree reference use the name
            // field, while code holding a Control reference sees the base name.
            [System.Diagnostics.DebuggerStepThrough()]
            get { return name; }
            [System.Diagnostics.DebuggerStepThrough()]
            set { name = value; }
        }
        /// <summary>
        /// Type of OptimizationSetting holder
        /// </summary>
        private enum OriginType { Component, Propagator, ForwardUpdate, BackwardUpdate };

        /// <summary>
        /// Helpclass: stores information about what OptimizationSettings the Optimizable has
        /// </summary>
        private class OptimBox
        {
            /// <summary>
            /// The setting this entry wraps; its hash key is the one used in settingFilter.
            /// </summary>
            public OptimizationSetting optimizationSetting;
            public Optimizable origin;
            /// <summary>
            /// Starts as the setting's Enabled value and follows the leaf's check box in the
            /// by-setting view.
            /// </summary>
            public bool active;
            public OriginType originType;
            /// <summary>
            /// The box the origin was taken from; the by-setting view labels leaves with its
            /// component's IDTag, and the by-structure view uses these boxes, without duplicates,
            /// as its rows.
            /// </summary>
            public GPlugBox dad;
        }

        /// <summary>
        /// Wraps every setting of opt that the BatchProcessor accepts as compatible into an
        /// OptimBox tagged with its origin type and box; settings it rejects are skipped, so an
        /// empty list comes back when none pass.
        /// </summary>
        private List<OptimBox> GS(Optimizable opt, OriginType tp, GPlugBox dad)
        {
            List<OptimBox> framgångsfack = new List<OptimBox>();
            OptimBox temp;
            foreach (OptimizationSetting optim in opt.OptTable.OptSettings)
            {
                if (optm.IsCompatible(optim))
                {
                    temp = new OptimBox();
                    temp.optimizationSetting = optim;
                    temp.origin = opt;
                    temp.active = optim.Enabled;
                    temp.originType = tp;
                    temp.dad = dad;
                    framgångsfack.Add(temp);                    
                }
            }
            return framgångsfack;
        }
        
        /// <summary>
        /// Browse the structure and collect all the optimizations available
        /// </summary>
        public void LoadSettings()
        {
            // Rebuilt from scratch on every call, so entries from boxes that have since left the
            // structure disappear.
            settings = new List<OptimBox>();
            GPlugBox[] bxs;
            foreach (Group g in structure.Groups)
            {
                bxs = g.GetLowestLevel();
                foreach (GPlugBox bx in bxs)
                {
                    // Each of the four box parts is checked on its own, so one box can add
                    // settings from several parts, in the order component, propagator, forward
                    // update, backward update.
                    if (bx.Component is Optimizable || bx.BackUpdate is Optimizable ||
                        bx.ForwardUpdate is Optimizable || bx.Propagator is Optimizable)
                    {
                        if (bx.Component is Optimizable)
                        {
                            settings.AddRange(GS(bx.Component as Optimizable, OriginType.Component, bx));
                        }
                        if (bx.Propagator is Optimizable)
                        {
                            settings.AddRange(GS(bx.Propagator as Optimizable, OriginType.Propagator, bx));
                        }                        
                        if (bx.ForwardUpdate is Optimizable)
                        {
                            settings.AddRange(GS(bx.ForwardUpdate as Optimizable, OriginType.ForwardUpdate, bx));
                        }
                        if (bx.BackUpdate is Optimizable)
                        {
                            settings.AddRange(GS(bx.BackUpdate as Optimizable, OriginType.BackwardUpdate, bx));
                        }
                    }
                }
            }
            for (int i = 0; i < settings.Count; i++)
            {
                // Only keys not seen before are seeded, so the user's check state survives
                // reloads; a setting whose Enabled later changes elsewhere keeps its stored filter
                // value.
                if (!settingFilter.ContainsKey(settings[i].optimizationSetting.GetHashKey()))
                {
                    // Settings that share a hash key share one filter entry, so ticking one
                    // affects every setting with that key.
                    this.settingFilter[settings[i].optimizationSetting.GetHashKey()] = settings[i].optimizationSetting.Enabled;
                }
            }
            // The views index settingFilter directly, so they are redrawn only after every key has
            // been seeded above.
            if(this.bystruct)
            {
                DisplayByStructure();
                return;
            }
            DisplayBySetting();

        }

        /// <summary>
        /// Counts the number of optimizations that are applied to the networ
        /// </summary>
        public int PimpFilterCount
        {
            get
            {
                // Counts true entries in the filter, not tree nodes; for a filter holding true,
                // false and true the result is 2, and 0 right after Reset.
                int cnt = 0;
                foreach (Boolean act in settingFilter.Values)
                {
                    cnt = act ? cnt + 1 : cnt;
                }
                return cnt;
            }
        }

        /// <summary>
        /// Sorts the optimize by the optimizationsetting: displays sorts by optimize
        /// </summary>
        protected void DisplayBySetting()
        {
            viewByStructure.CheckState = CheckState.Unchecked;
            viewBySetting.CheckState = CheckState.Checked;
            viewBySetting.BackColor = System.Drawing.Color.Orange;
            // A fresh ToolStripButton gives the default back color, which clears the orange
            // highlight from the other view's button.
            viewByStructure.BackColor = new ToolStripButton().BackColor;
            optTree.Nodes.Clear();
            Dictionary<String, TreeNode> settingNodes = new Dictionary<String, TreeNode>();
            TreeNode root = new TreeNode(optm.Name, 5, 5);
            string key;
            for (int i = 0; i < settings.Count; i++)
            {
                // Construct separation key: setting name and name of the origin
                string comp = "";
                // Origins that are not a NamedItem contribute an empty name, so their key ends in
                // a bare dot, e.g. "Rate." for a setting named Rate.
                if (settings[i].origin is NamedItem)
                {
                    comp = (settings[i].origin as NamedItem).Name;
                }
                // Settings with the same name on origins with the same name share a key, so they
                // end up under one group node with one leaf per box.
                string oAction = this.settings[i].optimizationSetting.Name + "." + comp;
                key = oAction;
                // New separation, new node
                if (!SiT(key, root))
                {
                    List<OptimBox> obs = new List<OptimBox>();
                    obs.Add(settings[i]);
                    TreeNode orId = new TreeNode(key, (int)Provider.ImageIndex.OptSettings, (int)Provider.ImageIndex.OptSettings);
                    // The group node carries the list of its OptimBoxes, which makes
                    // optTree_AfterCheck cascade a group tick down to its leaves.
                    orId.Tag = obs;
                    settingNodes[key] = orId;
                    TreeNode main = new TreeNode(settings[i].dad.Component.IDTag, (int)Provider.ImageIndex.Component, (int)Provider.ImageIndex.Component);
                    main.Tag = settings[i];
                    // The indexer throws if the key is absent; LoadSettings seeds every key before
                    // calling this view.
                    main.Checked = settingFilter[settings[i].optimizationSetting.GetHashKey()];
                    orId.Nodes.Add(main);
                    root.Nodes.Add(orId);
                }
                else
                {
                    TreeNode main = new TreeNode(settings[i].dad.Component.IDTag, (int)Provider.ImageIndex.Component, (int)Provider.ImageIndex.Component);
                    main.Tag = settings[i];
                    main.Checked = settingFilter[settings[i].optimizationSetting.GetHashKey()];
                    settingNodes[key].Nodes.Add(main);
                    (settingNodes[key].Tag as List<OptimBox>).Add(settings[i]);
                }
            }
            optTree.Nodes.Add(root);
            root.ExpandAll();
        }

        /// <summary>
        /// Has Dictionary containes a key
        /// </summary>
        /// <param name="name"></param>
        /// <param name="root"></param>
        /// <returns></returns>
        private Boolean SiT(string name, TreeNode root)
        {
            // Linear search over the root's direct children comparing node text with name exactly;
            // deeper levels are not searched.
            for (int i = 0; i < root.Nodes.Count; i++)
            {
                if (root.Nodes[i].Text == name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sorts the optimizables in the OptimaTree by the structure
        /// </summary>
        protected void DisplayByStructure()
        {
            viewByStructure.CheckState = CheckState.Checked;
            viewBySetting.CheckState = CheckState.Unchecked;
            viewByStructure.BackColor = System.Drawing.Color.Orange;
            viewBySetting.BackColor = new ToolStripButton().BackColor;
            optTree.Nodes.Clear();
            // This root is replaced by the one BuildTree returns.
            TreeNode root = new TreeNode(optm.Name, 5, 5);
            List<GPlugBox> opts = new List<GPlugBox>();
            foreach (OptimBox opt in settings)
            {
                // Several settings usually share a box, so boxes are kept once each in first-seen
                // order.
                if (!opts.Contains(opt.dad))
                {
                    opts.Add(opt.dad);
                }
            }
            root = BuildTree(opts.ToArray());
            optTree.Nodes.Add(root);
            root.ExpandAll();
        }

        /// <summary>
        /// Builds the tree for a displayment relative to the layers in the MainViewer
        /// </summary>
        /// <param name="bxs">GroupBoxes selected in the MainViewer</param>
        /// <returns>TreeNode with children refering to related optimizables</returns>
        public TreeNode BuildTree(GPlugBox[] bxs)
        {
            // The tree's root carries no Tag, so ticking it makes optTree_AfterCheck cascade to
            // the whole tree.
            TreeNode root = new TreeNode(optm.Name);
            root.ImageIndex = 5;
            root.SelectedImageIndex = 5;
            TreeNode child;
            TreeNode key;
            TreeNode val;
            TreeNode spk;
            foreach (GPlugBox bx in bxs)
            {
                // Boxes with no optimizable part get no row.
                if (bx.Component is Optimizable || bx.BackUpdate is Optimizable ||
                    bx.ForwardUpdate is Optimizable || bx.Propagator is Optimizable)
                {
                    // This plain node stays the row only when the component is not optimizable; in
                    // that case its Tag is null, and ticking it still cascades to the part nodes
                    // below.
                    child = new TreeNode(bx.Component.IDTag);
                    // Removing the handler before adding it keeps one subscription per box however
                    // many times the tree is rebuilt, so a single switch does not trigger
                    // LoadSettings several times.
                    bx.RuleOrPropSwitch -= new SomeEventHandler<Box, BoxPart>(p_RuleOrPropSwitch);
                    bx.RuleOrPropSwitch += new SomeEventHandler<Box, BoxPart>(p_RuleOrPropSwitch);
                    if (bx.Component is Optimizable)
                    {
                        // The image index follows the designer's list: 0 component, 1 propagator,
                        // 2 forward update, 3 backward update.
                        child = PlantSetting((bx.Component as Optimizable), bx.Component.IDTag, 0);                 // Attach settings for component
                        child.Tag = (bx.Component as Optimizable);
                    }
                    if (bx.Propagator is Optimizable)
                    {
                        spk = PlantSetting((bx.Propagator as Optimizable), bx.Propagator.Name, 1);
                        child.Nodes.Add(spk);
                    }                    
                    if (bx.ForwardUpdate is Optimizable)
                    {
                        val = PlantSetting((bx.ForwardUpdate as Optimizable), bx.ForwardUpdate.Name, 2);
                        child.Nodes.Add(val);
                    }
                    
                    if (bx.BackUpdate is Optimizable)
                    {
                        key = PlantSetting((bx.BackUpdate as Optimizable), bx.BackUpdate.Name, 3);
                        child.Nodes.Add(key);
                    }
                    child.Checked = false;
                    root.Nodes.Add(child);
                }
            }
            return root;
            
        }

        /// <summary>
        /// A box switching its rule or propagator changes which settings exist, so the settings are
        /// gathered again and the current view is redrawn.
        /// </summary>
        void p_RuleOrPropSwitch(Box sender, BoxPart e)
        {
            // Update settings as a change in the structure has been shot
            LoadSettings();
        }


        /// <summary>
        /// Build the leaves of the OptimaTree
        /// </summary>
        /// <param name="opt">Optimizable holding the leaves</param>
        /// <param name="label">Greater name of the leaves</param>
        /// <param name="imgidx">Image to be displayed in the root</param>
        /// <returns></returns>
        private TreeNode PlantSetting(Optimizable opt, String label, int imgidx)
        {
            // Tagged with its Optimizable so that a tick on this node cascades to its settings.
            TreeNode root = new TreeNode(label);
            root.ImageIndex = imgidx;
            root.SelectedImageIndex = imgidx;
            root.Tag = opt;
            TreeNode current;
            foreach (OptimizationSetting s in opt.OptTable.OptSettings)
            {
                if (optm.IsCompatible(s))
                {
                    current = new TreeNode(s.Name);
                    current.Tag = s;
                    current.ImageIndex = (int)Provider.ImageIndex.OptSettings;
                    current.SelectedImageIndex = current.ImageIndex;
                    root.Nodes.Add(current);
                    // Requires the setting's key to be in settingFilter, which LoadSettings
                    // ensures for every compatible setting of the boxes it scanned; calling
                    // BuildTree with other boxes can throw here.
                    current.Checked = settingFilter[s.GetHashKey()];
                }
            }
            return root;
        }


        /// <summary>
        /// Notifies the binded controls that the selection of the tree has been changed.
        /// </summary>
        protected void OnSettingsShoot()
        {
            // Only BatchProcessors that also implement SettingsDischarger are notified; others
            // ignore selection and focus changes.
            if (optm is SettingsDischarger)
            {
                (optm as SettingsDischarger).OnSettingsShot();
            }
        }

        private void optTree_AfterSelect(object sender, TreeViewEventArgs e)
        {           
            OnSettingsShoot();
        }

        /// <summary>
        /// Method to activate the control, bind it to a structure, load the optimizables.
        /// </summary>
        /// <param name="activator">The structure holing the optimizables</param>
        public void Activate(Structure activator)
        {
            // Reset runs first so the filter exists and starts empty for the new structure before
            // LoadSettings seeds it.
            Reset();
            structure = activator;
            activator.ChangedEvent += new SomeEventHandler<Structure, StructureChangedEventArgs>(activator_ChangedEvent);
            // The BatchProcessor is activated before the settings are loaded, since LoadSettings
            // asks it which settings are compatible.
            if (optm is Activatable<Object>)
            {
                (optm as Activatable<Object>).Activate(activator);
            }
            LoadSettings();
        }

        /// <summary>
        /// Update trees relative to the structure
        /// </summary>
        private void activator_ChangedEvent(Structure sender, StructureChangedEventArgs e)
        {
            // Only changes that StructureProcessor judges permanent trigger a reload.
            if (StructureProcessor.PermanentChange(e))
            {
                LoadSettings();
            }
        }

        private void optTree_Leave(object sender, EventArgs e)
        {
            optTree.SelectedNode = null;
        }

        private void viewByStructure_Click(object sender, EventArgs e)
        {
            DisplayByStructure();
            // The flag is stored after redrawing so that later reloads keep the view the user
            // picked.
            bystruct = true;
        }

        private void viewBySetting_Click(object sender, EventArgs e)
        {
            DisplayBySetting();
            bystruct = false;
        }

        private void optTree_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // Leaves of the by-structure view write the new state to both the setting's Enabled
            // flag and the filter in one chained assignment.
            if (e.Node.Tag is OptimizationSetting)
            {
                (e.Node.Tag as OptimizationSetting).Enabled = this.settingFilter[(e.Node.Tag as OptimizationSetting).GetHashKey()] = e.Node.Checked;
            }
            if (e.Node.Tag is OptimBox)
            {
                OptimBox currentBox = e.Node.Tag as OptimBox;
                // Leaves of the by-setting view keep their OptimBox, the setting and the filter in
                // step with the check box.
                currentBox.active = e.Node.Checked;
                currentBox.optimizationSetting.Enabled = e.Node.Checked;
                this.settingFilter[currentBox.optimizationSetting.GetHashKey()] = e.Node.Checked;
                OptimizationTable tbl = currentBox.origin.OptTable;
                tbl.OptSettings = new OptimizationSetting[] { currentBox.optimizationSetting };
            }
            // Group, part, row and root nodes pass their state down; each child's Checked change
            // raises this handler again, so the leaves update the filter.
            if (e.Node.Tag is List<OptimBox>)
            {
                CheckAllInBranch(e.Node, e.Node.Checked);
            }
            if (e.Node.Tag is Optimizable)
            {
                CheckAllInBranch(e.Node, e.Node.Checked);
            }
            if (e.Node.Tag == null)
            {
                CheckAllInBranch(e.Node, e.Node.Checked);
            }
        }

        /// <summary>
        /// Checks nodes in tree
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="check"></param>
        private void CheckAllInBranch(TreeNode branch, bool check)
        {
            // Recurses depth-first through all descendants, setting each to the same state
            // whatever it held before.
            foreach (TreeNode n in branch.Nodes)
            {
                n.Checked = check;
                CheckAllInBranch(n, check);
            }
        }

        /// <summary>
        /// Reset
        /// </summary>
        public void Reset()
        {
            // Gives a new empty filter, so PimpFilterCount becomes 0 and Inculde rejects
            // everything until LoadSettings seeds keys again.
            settingFilter = new Dictionary<String, bool>();
        }

        /// <summary>
        /// Predicate filer
        /// </summary>
        /// <param name="setting">Setting</param>
        /// <returns>Use it?</returns>
        public bool Inculde(OptimizationSetting setting)
        {
            // A setting whose key was never seeded counts as excluded, as does one the user
            // unticked.
            if ((settingFilter.ContainsKey(setting.GetHashKey())) && (settingFilter[setting.GetHashKey()] == true))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Catch selection change from another view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void optTree_Enter(object sender, EventArgs e)
        {
            // Entering the tree notifies the BatchProcessor the same way a selection change does.
            OnSettingsShoot();
        }
    }
}
