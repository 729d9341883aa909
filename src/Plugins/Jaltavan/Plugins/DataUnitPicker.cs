using System;
using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.Data;

namespace Jaltavan.Plugins
{
    /// <summary>
    /// A dialog that lists the data units of the program's context and lets the user pick one.
    /// </summary>
    internal class DataUnitPicker : Form
    {
        private ListBox list;
        private DataUnit selected;

        public DataUnitPicker()
        {
            Text = "Pick a Data Unit";
            Width = 280;
            Height = 320;

            list = new ListBox();
            list.Dock = DockStyle.Fill;
            if (GSysLib.Context != null)
                foreach (DataUnit du in GSysLib.Context.DataUnits)
                    list.Items.Add(du);
            list.DisplayMember = "Name";
            list.DoubleClick += new EventHandler(ok_Click);

            Button ok = new Button();
            ok.Text = "Ok";
            ok.Dock = DockStyle.Bottom;
            ok.Click += new EventHandler(ok_Click);

            Controls.Add(list);
            Controls.Add(ok);
            AcceptButton = ok;
        }

        private void ok_Click(object sender, EventArgs e)
        {
            selected = list.SelectedItem as DataUnit;
            Close();
        }

        /// <summary>
        /// The data unit picked, or null when none was.
        /// </summary>
        public DataUnit Selected
        {
            get { return selected; }
        }
    }
}
