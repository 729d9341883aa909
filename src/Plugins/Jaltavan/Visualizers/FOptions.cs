/*
 * Shows each feature with its current multiplier in a two-column grid and writes the edits back
 * only when every cell parses as a number. Closing by OK clears the cancel flag and replaces the
 * multiplier dictionary with a fresh one; closing any other way leaves both as they were. Callers
 * read Cancel and FeatureMultipliers after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using Jaltavan.Data;

namespace Jaltavan.Visualizers
{
    /// <summary>
    /// Lets the user set a multiplier for each feature, the weight it gets when the SOM is
    /// trained. Features with no multiplier stand at 1.
    /// </summary>
    public class FOptions : Form
    {
        private DataGridView grid;
        private Button okButton;
        private Button cancelButton;
        private ColumnInfo[] features;
        private Dictionary<Guid, double> multipliers;

        /// <summary>
        /// Starts true so that closing by Cancel, Escape or the window frame reports a cancel.
        /// </summary>
        private bool cancel = true;

        public FOptions(ColumnInfo[] features, Dictionary<Guid, double> multipliers)
        {
            this.features = features;
            // Works on a copy, so a cancelled dialog leaves the caller's dictionary unchanged.
            this.multipliers = new Dictionary<Guid, double>(multipliers);

            Text = "Feature Configuration";
            Width = 320;
            Height = 360;
            StartPosition = FormStartPosition.CenterParent;

            grid = new DataGridView();
            grid.Dock = DockStyle.Fill;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.RowHeadersVisible = false;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            grid.Columns.Add("Feature", "Feature");
            grid.Columns.Add("Multiplier", "Multiplier");
            grid.Columns[0].ReadOnly = true;
            foreach (ColumnInfo f in features)
            {
                double m;
                // A feature with no stored multiplier is shown as 1.0.
                if (!this.multipliers.TryGetValue(f.Id, out m))
                    m = 1.0;
                // Written in invariant culture so the parse on OK reads the same text back, for
                // instance "0.5" rather than "0,5".
                grid.Rows.Add(f.Name, m.ToString(CultureInfo.InvariantCulture));
            }

            okButton = new Button();
            okButton.Text = "Ok";
            okButton.Dock = DockStyle.Right;
            okButton.Click += new EventHandler(okButton_Click);
            cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Dock = DockStyle.Right;
            cancelButton.DialogResult = DialogResult.Cancel;

            Panel buttons = new Panel();
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 28;
            buttons.Controls.Add(okButton);
            buttons.Controls.Add(cancelButton);

            Controls.Add(grid);
            Controls.Add(buttons);
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// Takes the multipliers from the grid; one that is not a number keeps the dialog open.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            Dictionary<Guid, double> read = new Dictionary<Guid, double>();
            // Row i belongs to features[i] because rows are added in that order and the user
            // cannot add or delete rows.
            for (int i = 0; i < features.Length; i++)
            {
                double m;
                // An empty cell fails the parse like any other non-number; the bad cell is
                // selected and the dialog stays open.
                if (!double.TryParse(Convert.ToString(grid.Rows[i].Cells[1].Value), NumberStyles.Float, CultureInfo.InvariantCulture, out m))
                {
                    grid.CurrentCell = grid.Rows[i].Cells[1];
                    return;
                }
                read[features[i].Id] = m;
            }
            // The dictionary is rebuilt from the listed features only, so a multiplier passed in
            // for any other Id is dropped.
            multipliers = read;
            cancel = false;
            Close();
        }

        public bool Cancel
        {
            get { return cancel; }
        }

        /// <summary>
        /// The multiplier of each feature, by its Id.
        /// </summary>
        public Dictionary<Guid, double> FeatureMultipliers
        {
            get { return multipliers; }
        }
    }
}
