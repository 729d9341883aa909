/*
 * Hosts a SOMaster control that fills the visualizer and passes it the data unit whenever the data
 * or the selection changes. In the other direction, row selections made inside the master are
 * turned into a Selection and applied to the data unit.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Jaltavan.Data;
using System.Collections.Generic;

namespace Jaltavan.Visualizers
{
    class SOMVisualizer : BasicUnitVisualizer
    {
        SOMaster master;

        public SOMVisualizer()
        {
            master = new SOMaster();
            master.Dock = DockStyle.Fill;
            Controls.Add(master);
            Description = "Clustering Visualizer";
            master.SelectionChanged += new Jaltavan.Core.SingleEventHandler<List<int>>(HandleSelection);
            Name = "SOM View";
        }

        /// <summary>
        /// Data changes and selection changes are both handled by handing the whole unit to the
        /// master again.
        /// </summary>
        protected override void OnDataChanged(IndexedDataUnit unit, DataUnitChangedEventArgs e)
        {
            master.SetData(unit);
        }

        protected override void OnSelectionChanged(IndexedDataUnit unit, bool[] e)
        {
            master.SetData(unit);
        }

        public override Image Image
        {
            get
            {
                return Properties.Resources.SomView;
            }
        }
        
        /// <summary>
        /// Wraps the selected row indices in a RowRange and applies the resulting selection to the
        /// master's DisplaySet within the attached data unit.
        /// </summary>
        public void HandleSelection(List<int> dataRows)
        {
            Selection s = new Selection();
            s.Add(RowRange.From(dataRows));
            DataUnit.SetSelection(master.DisplaySet, s);
        }

        protected override void Dispose(bool disposing)
        {
            // Detaches only while an input unit is attached, and drops the master reference before
            // the base class finishes disposing.
            if (disposing && inUnit != null)
            {
                Detach();
                this.master = null;
            }
            base.Dispose(disposing);
        }
    }
}
