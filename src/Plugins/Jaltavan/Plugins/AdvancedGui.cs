/*
 * Shows two read-only tables for a DataSourceGui: its data units with their training row counts on
 * top, and its incoming features with the action taken on each below. Both tables are rebuilt from
 * the target on every call rather than patched. UnitChanged and NewDataPending refill both tables,
 * FiltersChanged refills only the feature table, and the constructor fills both once.
 */
using System.Windows.Forms;
using Jaltavan.Data;

namespace Jaltavan.Plugins
{
    /// <summary>
    /// The detailed view of a data source box: its data units with their sizes, and each
    /// incoming feature with what the source does with it (remove, preserve, scale, normalize).
    /// </summary>
    public class AdvancedGui : UserControl
    {
        private ListView units = new ListView();
        private ListView features = new ListView();

        public AdvancedGui(DataSourceGui target)
        {
            units.View = features.View = View.Details;
            units.HeaderStyle = features.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            units.Columns.Add("Data Unit", 110);
            units.Columns.Add("Rows", 60);
            features.Columns.Add("Feature", 110);
            features.Columns.Add("Action", 80);
            units.Dock = DockStyle.Top;
            units.Height = 90;
            features.Dock = DockStyle.Fill;
            Controls.Add(features);
            // Units is added after features because WinForms docks from the last-added control
            // back. That gives units its 90-pixel top strip before features fills the rest; in the
            // other order the filled list would sit under it.
            Controls.Add(units);
            UnitChanged(target);
        }

        public void UnitChanged(DataSourceGui target)
        {
            units.BeginUpdate();
            units.Items.Clear();
            // Reads units 0 to Count - 1 through the target's indexer. A unit with no training set
            // shows 0 rows.
            for (int i = 0; i < target.Count; i++)
            {
                DataUnit u = target[i];
                ListViewItem item = new ListViewItem(u.Name);
                item.SubItems.Add(u.TrainingSet != null ? u.TrainingSet.Rows.ToString() : "0");
                units.Items.Add(item);
            }
            units.EndUpdate();
            // A unit change can change the incoming features, so the feature table is rebuilt
            // after the unit table.
            FiltersChanged(target);
        }

        public void FiltersChanged(DataSourceGui target)
        {
            features.BeginUpdate();
            features.Items.Clear();
            // With no incoming features the table is left empty.
            if (target.IncommingFeatures != null)
                foreach (ColumnInfo info in target.IncommingFeatures)
                {
                    ListViewItem item = new ListViewItem(info.Name);
                    item.SubItems.Add(target.GetAction(info).ToString());
                    features.Items.Add(item);
                }
            features.EndUpdate();
        }

        public void NewDataPending(DataSourceGui target)
        {
            UnitChanged(target);
        }
    }
}
