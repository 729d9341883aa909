using System.Windows.Forms;

namespace Jaltavan.GLib.Gui
{
    /// <summary>
    /// Multi-selection modes for tree views.
    /// </summary>
    public enum TreeViewMultiSelect
    {
        Classic,
        //Shift, Ctrl...
        NoMulti,
        //All nodes visible, regardless of paths
        Multi,
        //All visible nodes that are selected and have the same parent status (in-branch)
        //and level
        MultiSameBranchAndLevel,
        //All visible nodes that are selected and have the same parent status (in-branch)
        MultiSameBranch,
        //All visible nodes that are selected and have the same level
        //and path to same parent
        MultiSameLevel,
        /// <summary>
        /// The path variants restrict selection to a path towards one parent or several parents.
        /// </summary>
        MultiPathToParent,
        MultiPathToParents,
        SinglePathToParent,
        SinglePathToParents,
    }

    public delegate void TreeCancelEventHandler(object sender, TreeCancelEventArgs e);
}
