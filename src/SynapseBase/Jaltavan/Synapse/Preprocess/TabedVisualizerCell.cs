using System;
using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.Data;

namespace Jaltavan.Synapse.Preprocess
{
    /// <summary>
    /// Dropped data units raise DropableDataDropt instead of adding a tab here. Dragging a tab
    /// offers its visualizer's DataUnit, not the TabPage.
    /// </summary>
    public class TabedVisualizerCell : Jaltavan.GLib.Gui.TabedCell
    {
        /// <summary>
        /// Sends droped data.
        /// </summary>
        public event SomeEventHandler<TabedVisualizerCell,DataUnit>
            DropableDataDropt;

        /// <summary>
        /// Constructs a tabed graph cell with visualizers.
        /// </summary>
        public TabedVisualizerCell()
            : base()
        {

        }       

        /// <summary>
        /// Adds a visualizer, with it's correct name. 
        /// Note that the tab is selected and that visualizer is
        /// now the only tab visible.
        /// </summary>
        /// <param name="v">The visualizer to add</param>
        public void Add(UnitVisualizer v)
        {
            // The visualizer's Name becomes the tab title.
            base.Add(v as Control, v.Name);
        }

        /// <summary>
        /// The visualizer currently selectet
        /// </summary>
        public UnitVisualizer SelectedVisualizer
        {
            get
            {
                if (SelectedTab != empty)
                {
                    // Every filled tab must hold a UnitVisualizer at index 0, or this cast throws.
                    return (UnitVisualizer)SelectedTab.Controls[0];
                }
                return null;
            }
        }

        #region GUI

        /// <summary>
        /// Listens so we can see if dropable data exists 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void empty_DragEnter(object sender, DragEventArgs e)
        {
            // If Effect is not set, it stays None and the drop is refused.
            if (e.Data.GetDataPresent(typeof(IndexedDataUnit))
                || e.Data.GetDataPresent(typeof(DataUnit)) 
                || e.Data.GetDataPresent(typeof(GDataUnit)))
            {
                e.Effect = DragDropEffects.Copy;
            }

        }

        /// <summary>
        /// Listens so the drop event is valid and sendes a data object.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void empty_DragDrop(object sender, DragEventArgs e)
        {
            // Formats are tried in order: DataUnit, then IndexedDataUnit, then GDataUnit. Each
            // result is cast to DataUnit.
            DataUnit d = (DataUnit)e.Data.GetData(typeof(DataUnit));
            if (d == null)
            {
                d = (DataUnit)e.Data.GetData(typeof(IndexedDataUnit));
            }
            if (d == null)
            {
                d = (DataUnit)e.Data.GetData(typeof(GDataUnit));
            }
            if (d != null && DropableDataDropt != null)
            {
                try
                {
                    // A throwing subscriber is ignored so the drop still completes.
                    DropableDataDropt.Invoke(this,d);
                }
                catch (Exception)
                {
                }
                
            }
        }

        /// <summary>
        /// Starts a drag action if there are some visualizers left in the graphCell.
        /// </summary>
        protected override void DoTheDrag()
        {
            // The empty tab, or a tab without a UnitVisualizer, starts no drag. Action then stays
            // Ready, so every later move past the threshold calls this again.
            if (TabPages[drag.TabNr].Controls.Count > 0)
            {
                UnitVisualizer v =
                    TabPages[drag.TabNr].Controls[0] as UnitVisualizer;

                if (v != null)
                {
                    drag.Action = GLib.Gui.TabedCell.DragAction.Active;
                    // Only Copy is offered, so the tab and its visualizer stay in this cell.
                    this.DoDragDrop(v.DataUnit, DragDropEffects.Copy);   
                }
            }

        }

        /// <summary>
        /// Update the draw when the cell is resized.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // The close icon's x position depends on Width, so a resize must repaint the cell.
            // False leaves child controls unpainted.
            this.Invalidate(false);
            
        }

        #endregion

        #region IO + Initialize

        /// <summary>
        /// Make sure the background is correct.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.empty.UseVisualStyleBackColor = true;
            this.ResumeLayout(false);

        }

        #endregion


    }
}
