/*
 * A user control picks an XML file, lists the data units in it that are not already loaded, and
 * hands the user's choice to the SXMLFormatGUI held in d. A change to the file name text makes d
 * load previews of the units in the file. Preloads whose Guid matches a loaded data unit are
 * dropped, and the rest are shown as list items. Selecting an item stores it in d.Selected and
 * enables Finish. Finish or a double-click tells d that loading has finished, then hides and
 * disposes the parent control.
 */
namespace Jaltavan.Plugins.Data
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class SXMLControl : System.Windows.Forms.UserControl
    {
        private IContainer components;
        private Button browseButton;
        private TextBox fnameTbox;
        private Label fnameL;
        private GroupBox groupBox1;
        private ListView unitList;
        private Button finishButton;
        private Button cancelButton;
        private ImageList ico;
        /// <summary>
        /// Shared with the owner: it parses the file in LoadSXML and receives FileName and Selected
        /// from this control, and is notified in OnFinishedLoading.
        /// </summary>
        private SXMLFormatGUI d;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources =  new System.ComponentModel.ComponentResourceManager(typeof(SXMLControl));
            this.browseButton = new System.Windows.Forms.Button();
            this.fnameTbox = new System.Windows.Forms.TextBox();
            this.fnameL = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.unitList = new System.Windows.Forms.ListView();
            this.finishButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.ico = new System.Windows.Forms.ImageList(this.components);
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();

            // browseButton
            //
            this.browseButton.Location = new System.Drawing.Point(373, 20);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(75, 23);
            this.browseButton.TabIndex = 16;
            this.browseButton.Text = "Browse...";
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);

            // fnameTbox
            //
            this.fnameTbox.Location = new System.Drawing.Point(96, 23);
            this.fnameTbox.Name = "fnameTbox";
            this.fnameTbox.Size = new System.Drawing.Size(256, 20);
            this.fnameTbox.TabIndex = 15;
            this.fnameTbox.TextChanged += new System.EventHandler(this.fnameTbox_TextChanged);

            // fnameL
            //
            this.fnameL.Location = new System.Drawing.Point(26, 26);
            this.fnameL.Name = "fnameL";
            this.fnameL.Size = new System.Drawing.Size(64, 16);
            this.fnameL.TabIndex = 14;
            this.fnameL.Text = "File name:";

            // groupBox1
            //
            this.groupBox1.Controls.Add(this.unitList);
            this.groupBox1.Location = new System.Drawing.Point(27, 63);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(432, 208);
            this.groupBox1.TabIndex = 18;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Select Data Unit to import";

            // unitList
            //
            this.unitList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.unitList.Location = new System.Drawing.Point(3, 16);
            this.unitList.Name = "unitList";
            this.unitList.Size = new System.Drawing.Size(426, 189);
            this.unitList.TabIndex = 18;
            this.unitList.SelectedIndexChanged += new System.EventHandler(this.unitList_SelectedIndexChanged);
            this.unitList.DoubleClick += new System.EventHandler(this.unitList_DoubleClick);

            // finishButton
            //
            this.finishButton.Enabled = false;
            this.finishButton.Location = new System.Drawing.Point(384, 296);
            this.finishButton.Name = "finishButton";
            this.finishButton.Size = new System.Drawing.Size(75, 23);
            this.finishButton.TabIndex = 20;
            this.finishButton.Text = "&Finish";
            this.finishButton.Click += new System.EventHandler(this.finishButton_Click);

            // cancelButton
            //
            this.cancelButton.Location = new System.Drawing.Point(120, 296);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 19;
            this.cancelButton.Text = "Can&cel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);

            // ico
            //
            this.ico.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ico.ImageStream")));
            this.ico.Images.SetKeyName(0, "sxml32.png");

            // SXMLControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.finishButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.browseButton);
            this.Controls.Add(this.fnameTbox);
            this.Controls.Add(this.fnameL);
            this.Name = "SXMLControl";
            this.Size = new System.Drawing.Size(488, 336);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public SXMLControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The parameterless constructor leaves d null, and the text-change, selection and finish
        /// handlers all dereference d, so a working control needs this overload.
        /// </summary>
        public SXMLControl(SXMLFormatGUI d)
        {
            this.d = d;
            this.InitializeComponent();
        }

        private void OpenXMLFile()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.CheckFileExists = true;
            dialog.DefaultExt = "xml";
            dialog.Title = "Open XML File";

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                this.fnameTbox.Text = dialog.FileName;
            }
        }

        private void finishButton_Click(object sender, EventArgs e)
        {
            this.EndStory();
        }

        /// <summary>
        /// d is notified before the parent is hidden, so the owner still sees the stored selection.
        /// Any exception from disposing the parent is swallowed.
        /// </summary>
        private void EndStory()
        {
            this.d.OnFinishedLoading(true);
            this.Parent.Hide();

            try
            {
                this.Parent.Dispose();
            }
            catch
            {
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Parent.Hide();

            try
            {
                this.Parent.Dispose();
            }
            catch
            {
            }
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            this.OpenXMLFile();
        }

        private void fnameTbox_TextChanged(object sender, EventArgs e)
        {
            // The text stays red unless the path exists and its data units load without an
            // exception.
            this.fnameTbox.ForeColor = Color.Red;

            if (System.IO.File.Exists(this.fnameTbox.Text))
            {
                this.fnameTbox.ForeColor = Color.Black;
                this.unitList.Enabled = true;
                this.unitList.LargeImageList = this.ico;
                this.d.FileName = this.fnameTbox.Text;
                System.Collections.Generic.List<DUPreload> duList;

                // If LoadSXML throws, the list is disabled and the method returns before the list
                // is cleared, so items from an earlier file stay visible but cannot be used.
                try
                {
                    duList = this.d.LoadSXML(this.d.FileName);
                }
                catch
                {
                    this.unitList.Enabled = false;
                    this.fnameTbox.ForeColor = Color.Red;
                    return;
                }

                System.Collections.Generic.List<DUPreload> deleteList = new System.Collections.Generic.List<DUPreload>();

                // Each preload whose Guid equals the GUID of any loaded data unit is dropped. For
                // example, a file with three units, one of them already loaded, lists two.
                foreach (DUPreload preload in duList)
                {
                    for (int i = 0; i < Jaltavan.Core.GSysLib.Context.DataUnits.Count; i++)
                    {
                        if (preload.Guid == Jaltavan.Core.GSysLib.Context.DataUnits[i].GUID)
                        {
                            deleteList.Add(preload);
                        }
                    }
                }

                for (int i = 0; i < deleteList.Count; i++)
                {
                    duList.Remove(deleteList[i]);
                }

                deleteList.Clear();
                deleteList = null;

                this.unitList.Items.Clear();

                // When nothing is left, a placeholder item explains why and the list is disabled,
                // so Finish cannot be enabled.
                if (duList.Count < 1)
                {
                    ListViewItem info = new ListViewItem("No importable Data Units found in file.");
                    this.unitList.Items.Add(info);
                    this.unitList.Enabled = false;
                    return;
                }

                foreach (DUPreload preload in duList)
                {
                    ListViewItem item = new ListViewItem();
                    item.Text = preload.Name;
                    // Index 0 is the only image in ico, added as sxml32.png.
                    item.ImageIndex = 0;
                    item.Tag = preload;
                    this.unitList.Items.Add(item);
                }
            }
            else
            {
                this.unitList.Enabled = false;
            }
        }

        private void unitList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The first selected item's Tag holds its DUPreload. Finish stays enabled only while
            // an item is selected.
            if (this.unitList.SelectedItems.Count > 0)
            {
                this.finishButton.Enabled = true;
                this.d.Selected = (DUPreload)this.unitList.SelectedItems[0].Tag;
            }
            else
            {
                this.finishButton.Enabled = false;
            }
        }

        private void unitList_DoubleClick(object sender, EventArgs e)
        {
            // A double-click acts as Finish only when an item is selected.
            if (this.unitList.SelectedItems.Count > 0)
            {
                this.EndStory();
            }
        }
    }
}
