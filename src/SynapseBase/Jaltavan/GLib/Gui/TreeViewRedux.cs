using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Jaltavan.GLib.Gui
{
	/// <summary>
	/// A tree view in which several nodes can be selected: a click selects one node, a click with
	/// Control held adds or removes a node. Selected nodes are drawn highlighted and kept in
	/// SelNodes; every change raises AfterSelNodesChanged.
	/// </summary>
	public class TreeViewRedux : TreeView
	{
		private Dictionary<TreeNode, TreeNodeWrapper> selNodes = new Dictionary<TreeNode, TreeNodeWrapper>();
		private bool allowRubberbandSelect;

		public event EventHandler AfterSelNodesChanged;

		/// <summary>
		/// The selected nodes, each wrapped with the colours it had before it was selected.
		/// </summary>
		public Dictionary<TreeNode, TreeNodeWrapper> SelNodes
		{
			get { return selNodes; }
		}

		public bool AllowRubberbandSelect
		{
			get { return allowRubberbandSelect; }
			set { allowRubberbandSelect = value; }
		}

		public void ClearSelNodes()
		{
			foreach (TreeNodeWrapper w in selNodes.Values)
				w.Restore();
			selNodes.Clear();
			OnAfterSelNodesChanged();
		}

		/// <summary>
		/// Adds every node whose Tag is tag to the selection.
		/// </summary>
		public void SelectByTag(object tag)
		{
			bool found = false;
			foreach (TreeNode n in Nodes)
				found |= SelectByTag(n, tag);
			if (found)
				OnAfterSelNodesChanged();
		}

		private bool SelectByTag(TreeNode node, object tag)
		{
			bool found = false;
			if (node.Tag != null && node.Tag.Equals(tag) && !selNodes.ContainsKey(node))
			{
				selNodes[node] = new TreeNodeWrapper(node);
				found = true;
			}
			foreach (TreeNode n in node.Nodes)
				found |= SelectByTag(n, tag);
			return found;
		}

		protected override void OnAfterSelect(TreeViewEventArgs e)
		{
			if (e.Node != null)
			{
				if ((ModifierKeys & Keys.Control) == Keys.Control)
				{
					TreeNodeWrapper w;
					if (selNodes.TryGetValue(e.Node, out w))
					{
						w.Restore();
						selNodes.Remove(e.Node);
					}
					else
						selNodes[e.Node] = new TreeNodeWrapper(e.Node);
				}
				else
				{
					foreach (TreeNodeWrapper w in selNodes.Values)
						w.Restore();
					selNodes.Clear();
					selNodes[e.Node] = new TreeNodeWrapper(e.Node);
				}
			}
			base.OnAfterSelect(e);
			OnAfterSelNodesChanged();
		}

		protected void OnAfterSelNodesChanged()
		{
			if (AfterSelNodesChanged != null)
				AfterSelNodesChanged(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// A selected node of a TreeViewRedux; it highlights the node and can give back its colours.
	/// </summary>
	public class TreeNodeWrapper
	{
		private TreeNode node;
		private Color back, fore;

		public TreeNodeWrapper(TreeNode node)
		{
			this.node = node;
			back = node.BackColor;
			fore = node.ForeColor;
			node.BackColor = SystemColors.Highlight;
			node.ForeColor = SystemColors.HighlightText;
		}

		public TreeNode Node
		{
			get { return node; }
		}

		public void Restore()
		{
			node.BackColor = back;
			node.ForeColor = fore;
		}
	}
}
