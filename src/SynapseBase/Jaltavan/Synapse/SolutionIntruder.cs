/*
 * Shows a solution as a tree: a root node for the solution, one child per work area with its
 * groups beneath, and a resources branch listing data units with their training and validation
 * sizes. Tree selections are pushed into the active work area's structure, and structure selection
 * events are mirrored back into the tree; the pipeselect flag keeps the two directions from
 * feeding each other. Only group nodes can be renamed, and the new name is written to the group.
 * Dragging data units hands out an array of them, while dragging groups hands out a snippet formed
 * by the active structure. The tree is rebuilt in full on solution changes and on structure
 * changes that carry none of the listed group-level changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Jaltavan.Data;
using Jaltavan.GLib;
using Jaltavan.GLib.Gui;
using Jaltavan.Core;

namespace Jaltavan.Synapse
{
    public class SolutionIntruder : UserControl
    {
        private Jaltavan.Core.Solution sol;
       
        private Nexus n;

        private System.ComponentModel.IContainer components;
        public ImageList treecon2;
        private TreeViewRedux sTree;

		/// <summary>
		/// pipeselect is false while this control changes the tree selection itself, so the
		/// selection handlers don't echo it back to the structure; pipedit is false while a label
		/// edit is being written to a group, so structure change events during it don't rebuild the
		/// tree.
		/// </summary>
		bool pipeselect = true, pipedit = true;

        public SolutionIntruder(Nexus nexus)
        {
            n = nexus;

            InitializeComponent();
            
            sol = nexus.Solution;

            // Wired after InitializeComponent because sTree must exist first; LoadTree runs last
            // so the tree starts filled.
            sol.SolutionChanged += new SomeEventHandler<Solution,SolutionChangedEventArgs>(sol_SolutionChanged);
			sTree.ItemDrag += new ItemDragEventHandler(sTree_ItemDrag);
            sTree.KeyDown+=new KeyEventHandler(sTree_KeyDown);

            sol = nexus.Solution;

            LoadTree();
        }

        /// <summary>
        /// Delete removes what the active work area has selected, but only when the tree has
        /// selected nodes and the structure has at least one selected group; any exception, such as
        /// a missing active work area, is swallowed.
        /// </summary>
        void sTree_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                try
                {
                    if (sTree.SelNodes.Count > 0)
                    {
                        if (n.Synapse.ActiveWorkArea.Structure.Selected.Groups.Length > 0)
                        {
                            n.Synapse.ActiveWorkArea.Commander.RemoveSelected();
                        }
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Skipped when the tree is hidden. pipeselect is cleared before nodes are cleared and
        /// reselected so the resulting tree events don't select again in the structure, and it is
        /// restored on both exit paths; a non-group selection leaves the tree with nothing
        /// selected.
        /// </summary>
        public void Structure_SelectionEvent(Structure sender, StructureSelection e)
        {
            if (!sTree.Visible)
            {
                return;
            }

            pipeselect = false;

            sTree.SuspendLayout();

            sTree.ClearSelNodes();
            
            if (!e.IsGroupSelection)
            {
                pipeselect = true;
                sTree.ResumeLayout();
                return;
            }
	          
            foreach (Group g in e.Groups)
            {
                    sTree.SelectByTag(g);
            }

	            pipeselect = true;
              
            sTree.ResumeLayout();
        }

        /// <summary>
        /// For data units, all selected data unit nodes are gathered, falling back to the dragged
        /// node when none are found. For groups the fallback applies only when no nodes at all are
        /// selected, so with only non-group nodes selected nothing is dragged.
        /// </summary>
        private void sTree_ItemDrag(object sender, ItemDragEventArgs e)
        {
            TreeNode tni = e.Item as TreeNode;
            if (tni == null)
            {
                return;
            }

            if (tni.Tag is DataUnit)
            {
                List<DataUnit> dus = new List<DataUnit>();

                foreach (object o in sTree.SelNodes.Values)
                {
                    TreeNode tn = (o as TreeNodeWrapper).Node;
                    if (tn.Tag is DataUnit)
                    {
                        DataUnit du = tn.Tag as DataUnit;
                        if (du != null)
                        {
                            dus.Add(du);
                        }
                    }
                }

                if (dus.Count == 0)
                {
                    dus.Add(tni.Tag as DataUnit);
                }

                if (dus.Count > 0)
                {
                    DoDragDrop(dus.ToArray(), DragDropEffects.Copy);
                }
            }

            if(tni.Tag is Group)
            {
                List<Group> bqbs = new List<Group>();

                foreach (object o in sTree.SelNodes.Values)
                {
                    TreeNode tn = (o as TreeNodeWrapper).Node;
                    if (tn.Tag is Group)
                    {
                        Group bqb = tn.Tag as Group;
                        if (bqb != null)
                        {
                            bqbs.Add(bqb);
                        }
                    }
                }

                if (sTree.SelNodes.Count == 0)
                {
                    bqbs.Add(tni.Tag as Group);
                }

                if (bqbs.Count > 0)
                {
                    Structure s = n.Synapse.ActiveWorkArea.Structure;

                    Snippet ss = s.FormSnippet(bqbs.ToArray());

                    this.DoDragDrop(ss, DragDropEffects.Copy);
                }
            }
        }

        /// <summary>
        /// Clears Tag on a node and all its descendants, dropping the tree's references to solution
        /// objects before the nodes are cleared.
        /// </summary>
        private void KillBill(TreeNode bill)
        {
            bill.Tag = null;

            foreach (TreeNode tn in bill.Nodes)
            {
                KillBill(tn);
            }

            bill = null;
        }

        /// <summary>
        /// Image indices follow treecon2: 0 solution, 1 work area, 2 group, 3 resources and data
        /// units.
        /// </summary>
        private void LoadTree()
        {
            if (sTree.Nodes.Count > 0)
            {
                KillBill(sTree.Nodes[0]);
            }

            sTree.Nodes.Clear();

	        TreeNode mto = new TreeNode(sol.Name, 0,0);
	        mto.ImageIndex = 0;
	        mto.SelectedImageIndex = 0;
	        mto.Tag = sol;

            foreach (WorkArea wa in sol.WorkAreas)
            {
                TreeNode st = new TreeNode(wa.Structure.Name, 1, 1);
                st.Tag = wa;

                foreach (Jaltavan.Core.Group g in wa.Structure.Groups)
                {
                    TreeNode ngroup = new TreeNode(g.Name, 2, 2);
                    st.Nodes.Add(ngroup);
                    ngroup.Tag = g;
                }

                mto.Nodes.Add(st);
            }

            // The resources branch is added only when the solution has at least one resource.
            if (sol.Resources.Count > 0)
            {
	            TreeNode anon = new TreeNode("Resources", 3, 3);
                // A string tag matches none of the Group, DataUnit, WorkArea or Solution checks in
                // the handlers, so this node is never dragged, renamed or selected into the
                // structure.
                anon.Tag = "MyAss";
	            foreach (DataUnit du in sol.Resources)
	            {
	                // A data unit with a 100x4 training set and no validation set gets the label
	                // "Name T: (100x4) ".
	                string other = "";
		            if (du.TrainingSet != null)
		            {
		                other += "T: (" + du.TrainingSet.Rows + "x" + du.TrainingSet.Columns + ") ";
		            }
                    if(du.ValidationSet != null)
                    {
                        other += "V: (" + du.ValidationSet.Rows + "x" + du.ValidationSet.Columns + ") ";
                    }

                    TreeNode node = new TreeNode(du.Name + " " + other, 3, 3);
                    node.Tag = du;
		            anon.Nodes.Add(node);
	            }
	            mto.Nodes.Add(anon);
            }

            sTree.Nodes.Add(mto);
	        sTree.ExpandAll();

        }
        
		/// <summary>
		/// Rebuilds only when the event carries none of these changes, and never while pipedit is
		/// false, that is, while a rename from the tree is being written.
		/// </summary>
		public void Structure_ChangedEvent(Structure sender, StructureChangedEventArgs e)
		{
		    Structure.Change[] forbidden = new List<Structure.Change>(new Structure.Change[]
            {
                Structure.Change.MinorGroupChange,
                Structure.Change.UpdateExistingUnit,
                Structure.Change.UpdateGroup,
                Structure.Change.GroupAdded,
                Structure.Change.GroupRemoved
            }).ToArray();

		    if (!e.Contains(forbidden)&& pipedit)
		    {
	            LoadTree();
		    }
        
        }

        void sol_SolutionChanged(Jaltavan.Core.Solution sender, SolutionChangedEventArgs e)
        {
            LoadTree();
        }

        /// <summary>
        /// Every selected group node is passed to the active structure in one Select call, with
        /// errors swallowed. Then the focused node decides the rest: a work area node calls
        /// Commander.Select(false), and the solution node shows the solution in the property
        /// viewer.
        /// </summary>
        private void sTree_AfterSelNodesChanged(object sender, EventArgs e)
        {
            if (!pipeselect)
            {
                return;
            }

            List<Group> groups = new List<Group>();

            foreach (TreeNodeWrapper tnw in sTree.SelNodes.Values)
            {
                TreeNode tn = tnw.Node;
                if (tn.Tag is Group)
                {
                    groups.Add(tn.Tag as Group);
                }
            }

            try
            {
                if (groups.Count > 0)
                {
                    n.Synapse.ActiveWorkArea.Structure.Select(groups.ToArray());
                }
            }
            catch
            { }


            if (sTree.SelectedNode.Tag is WorkArea)
            {
                n.Synapse.ActiveWorkArea.Commander.Select(false);
            }

            if (sTree.SelectedNode.Tag is Core.Solution)
            {
                n.PropertyViewer.SetSettings(new PropertyFormatted[] { sol });
            }
        }

        /// <summary>
        /// Forwards single-node selection to the same handler as multi-selection changes, unless
        /// this control is setting the selection itself.
        /// </summary>
        private void sTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (pipeselect)
                sTree_AfterSelNodesChanged(sender, e);
        }

        /// <summary>
        /// Labels of other nodes are built from model data in LoadTree, so editing is cancelled for
        /// them.
        /// </summary>
        private void sTree_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (!(e.Node.Tag is Group))
            {
                e.CancelEdit = true;
            }
        }

        /// <summary>
        /// The edit is cancelled so the tree keeps its own text; after the group is renamed, the
        /// node text is set from the group's Name, so it shows whatever name the group holds. A
        /// null label, from an edit with no change, leaves the name as it was.
        /// </summary>
        private void sTree_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            pipeselect = false;

            if (e.Node.Tag is Group && pipedit)
            {
                Group g = (Group)e.Node.Tag;

                e.Node.BeginEdit();
                e.CancelEdit = true;

                pipedit = false;
                
                if (e.Label != null)
                {
                    (e.Node.Tag as Core.Group).Name = e.Label;
                }

                e.Node.EndEdit(true);

                e.Node.Tag = g;

                e.Node.Text = (e.Node.Tag as Core.Group).Name;
                
                 pipedit = true;
            }

            pipeselect = true;
        }

        /// <summary>
        /// Depth-first search by reference: sets Text on a node whose Tag is the same object and
        /// does not descend below a match.
        /// </summary>
        private void Rename(TreeNode root, string name, object tag)
        {
            if (root.Tag == tag)
            {
                root.Text = name;
            }
            else
            {
                foreach (TreeNode rt in root.Nodes)
                {
                    Rename(rt, name, tag);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SolutionIntruder));
            this.treecon2 = new System.Windows.Forms.ImageList(this.components);
            this.sTree = new Jaltavan.GLib.Gui.TreeViewRedux();
            this.SuspendLayout();
            // 
            // treecon2
            // 
            this.treecon2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("treecon2.ImageStream")));
            this.treecon2.Images.SetKeyName(0, "projec.png");
            this.treecon2.Images.SetKeyName(1, "workarea.jpg");
            this.treecon2.Images.SetKeyName(2, "component.jpg");
            this.treecon2.Images.SetKeyName(3, "resource.jpg");
            this.treecon2.Images.SetKeyName(4, "optsetting.jpg");
            this.treecon2.Images.SetKeyName(5, "enable.gif");
            // 
            // sTree
            // 
            this.sTree.AllowRubberbandSelect = false;
            this.sTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sTree.ImageKey = "component.jpg";
            this.sTree.ImageList = this.treecon2;
            this.sTree.LabelEdit = true;
            this.sTree.Location = new System.Drawing.Point(0, 0);
            this.sTree.Name = "sTree";
            this.sTree.SelectedImageIndex = 0;
            this.sTree.Size = new System.Drawing.Size(221, 273);
            this.sTree.TabIndex = 0;
            this.sTree.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.sTree_BeforeLabelEdit);
            this.sTree.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.sTree_AfterLabelEdit);
            this.sTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.sTree_AfterSelect);
            this.sTree.AfterSelNodesChanged += new System.EventHandler(this.sTree_AfterSelNodesChanged);
            // 
            // SolutionIntruder
            // 
            this.AllowDrop = true;
            this.Controls.Add(this.sTree);
            this.DoubleBuffered = true;
            this.Name = "SolutionIntruder";
            this.Size = new System.Drawing.Size(221, 273);
            this.ResumeLayout(false);
        }
    }
}
