using System.Windows.Forms;

namespace Jaltavan.Plugins.PostProcessing
{
	/// <summary>
	/// The output side of the probe: for each port of the probed component a heading, then one row
	/// a feature with its name and the value the component gave.
	/// </summary>
	public class OutputBoxWorld : UserControl
	{
		private Label[][] names;
		private TextBox[][] values;

		/// <summary>
		/// Builds the rows: numcols[p] features under port p of the probed component.
		/// </summary>
		public void CreateOutputs(string probe, int[] numcols)
		{
			this.SuspendLayout();
			this.Controls.Clear();
			TableLayoutPanel tlp = new TableLayoutPanel();
			tlp.AutoScroll = true;
			tlp.ColumnCount = 2;
			names = new Label[numcols.Length][];
			values = new TextBox[numcols.Length][];
			int row = 0;
			for (int p = 0; p < numcols.Length; p++)
			{
				Label port = new Label();
				port.Text = probe + " - Port " + p;
				port.AutoSize = true;
				tlp.Controls.Add(port, 0, row);
				tlp.SetColumnSpan(port, 2);
				row++;
				names[p] = new Label[numcols[p]];
				values[p] = new TextBox[numcols[p]];
				for (int i = 0; i < numcols[p]; i++)
				{
					names[p][i] = new Label();
					names[p][i].AutoSize = true;
					tlp.Controls.Add(names[p][i], 0, row);
					values[p][i] = new TextBox();
					values[p][i].ReadOnly = true;
					tlp.Controls.Add(values[p][i], 1, row);
					row++;
				}
			}
			tlp.RowCount = row;
			tlp.Dock = DockStyle.Fill;
			this.Controls.Add(tlp);
			this.ResumeLayout();
		}

		/// <summary>
		/// Shows the value of feature index of port, under its name.
		/// </summary>
		public void SetValue(double value, string name, int port, int index)
		{
			names[port][index].Text = name;
			values[port][index].Text = "" + value;
		}
	}
}
