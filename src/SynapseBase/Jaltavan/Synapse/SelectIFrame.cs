using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Properties;

namespace Jaltavan.Synapse
{
    /// <summary>
    /// A form that is shown when the user wants to choose a data source. It lets the user choose a format
    /// to import from.
    /// </summary>
    public class SelectIFrame : UserControl
    {
        private Button cancelButton;
        private Button button1;
        private ListView formatList;
        private ColumnHeader formatName;
        private ColumnHeader formatDescription;
        private ImageList largeList;
        private ImageList smallList;
        private Button button2;
        private IContainer components = null;
        /// <summary>
        /// When true, units created on a fresh import are added to the context's data units.
        /// </summary>
        private bool global = true;
        private InputManager iman = null;
        private ColumnHeader iconH;
        private Label label1;
        private Label label2;
        private TextBox descriptBox;
        private ImageList iml;
        /// <summary>
        /// The unit being re-imported, or null for a fresh import. When set, loading replaces its
        /// input format instead of creating a new unit.
        /// </summary>
        private Jaltavan.Data.DataUnit selected = null;
        private bool avantgarde = false;
        private DataUnit loadedUnit = null;

        /// <summary>
        /// Initializes the control and shows a list of available input format types.
        /// </summary>
        public SelectIFrame(InputManager dad, bool global)
        {
            // InitializeComponent() is required for designers to work.
            InitializeComponent();
            // GetAvailableTypes fills formatList, so it must follow InitializeComponent.
            // SetSomething then needs the filled list.
            GetAvailableTypes();
            iman = dad;
            this.SetSomething();
            // Global is read only when loading finishes, so setting it last is enough.
            this.global = global;
        }

        /// <summary>
        /// Initializes the control and lets the user choose which input format to import from. The user
        /// has normally already chosen a previous import format and is now getting another try.
        /// </summary>
        /// <param name="dad">An input manager.</param>
        /// <param name="selected">A DataUnit to be initialized with a new input format.</param>
        /// <param name="global">Should the DataUnit be stored in the Context or should it be specific for a parent?</param>
        public SelectIFrame(InputManager dad, DataUnit selected, bool global)
        {
            InitializeComponent();
            // Selected must not be null. Only a unit whose format is a GInputFormat is kept.
            // Otherwise the frame acts as a fresh import and creates a new unit.
            if (selected.InputFormat is Jaltavan.Data.GInputFormat)
            {
                this.selected = selected;
                this.avantgarde = true;
            }
            // Runs after selected is set, so the list can preselect the unit's current format.
            GetAvailableTypes();
            iman = dad;
            this.global = global;
        }

        /// <summary>
        /// Selects the first format in the list and shows its description, if nothing is selected yet.
        /// </summary>
        private void SetSomething()
        {
            if (this.formatList.Items.Count > 0 && this.formatList.SelectedItems.Count == 0)
            {
                this.formatList.Items[0].Selected = true;
                if (this.formatList.Items[0].Tag is Type)
                {
                    this.SetDesc(this.formatList.Items[0].Tag as Type);
                }
            }
        }

        /// <summary>
        /// Based on what is available in the library, it creates a sorted list of available input formats. The
        /// list is in alphabetical order.
        /// </summary>
        protected void GetAvailableTypes()
        {
            // Sorting a copy leaves the library's own order untouched.
            List<GInputFormat> tmp = new List<GInputFormat>(GSysLib.GInputFormatLib.ToArray());
            tmp.Sort(delegate(GInputFormat a, GInputFormat b) {
                return a.Name.CompareTo(b.Name);
            });
            this.iml = new ImageList();
            this.iml.ColorDepth = ColorDepth.Depth32Bit;
            this.iml.ImageSize = new System.Drawing.Size(32, 32);
            this.iml.Images.Clear();
            Dictionary<GInputFormat, int> index = new Dictionary<GInputFormat, int>();
            // Image 0 is the fallback for formats without an icon. For formats A (icon), B (none)
            // and C (icon), the indices are 1, 0 and 2.
            this.iml.Images.Add(Resources.unknown32);
            for (int i = 0; i < tmp.Count; i++)
            {
                GInputFormat o = tmp[i];
                // Read before the icon is added, the count equals the index the icon will get.
                int inum = o.Icon == null ? 0 : this.iml.Images.Count;
                index[o] = inum;
                if (o.Icon != null)
                {
                    this.iml.Images.Add(o.Icon);
                }
            }
            this.formatList.Items.Clear();
            this.formatList.LargeImageList = this.iml;
            for (int i = 0; i < tmp.Count; i++)
            {
                ListViewItem tissue = new ListViewItem(tmp[i].Name);
                tissue.SubItems.Add(tmp[i].Description);
                // The tag holds the format's Type, and GoToNext and SetDesc look formats up by it.
                tissue.Tag = tmp[i].GetType();
                tissue.ImageIndex = index[tmp[i]];
                this.formatList.Items.Add(tissue);
                if (this.selected == null && i == 0)
                {
                    tissue.Selected = true;
                }
                // Preselects the format the unit already uses and shows its description.
                if (this.selected != null && this.selected.InputFormat.GetType() == (System.Type)tissue.Tag)
                {
                    tissue.Selected = true;
                    this.descriptBox.Text = tmp[i].Description;
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectIFrame));
            this.cancelButton = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.formatList = new System.Windows.Forms.ListView();
            this.iconH = new System.Windows.Forms.ColumnHeader();
            this.formatName = new System.Windows.Forms.ColumnHeader();
            this.formatDescription = new System.Windows.Forms.ColumnHeader();
            this.largeList = new System.Windows.Forms.ImageList(this.components);
            this.smallList = new System.Windows.Forms.ImageList(this.components);
            this.button2 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.descriptBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(120, 296);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Can&cel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(296, 296);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 4;
            this.button1.Text = "&Next >";
            this.button1.Click += new System.EventHandler(this.Button1_Click);
            // 
            // formatList
            // 
            this.formatList.AllowDrop = true;
            this.formatList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.formatList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.iconH,
            this.formatName,
            this.formatDescription});
            this.formatList.FullRowSelect = true;
            this.formatList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.formatList.HideSelection = false;
            this.formatList.Location = new System.Drawing.Point(0, 32);
            this.formatList.Name = "formatList";
            this.formatList.ShowItemToolTips = true;
            this.formatList.Size = new System.Drawing.Size(488, 148);
            this.formatList.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.formatList.TabIndex = 7;
            this.formatList.SelectedIndexChanged += new System.EventHandler(this.FormatList_SelectedIndexChanged);
            this.formatList.DoubleClick += new EventHandler(formatList_DoubleClick);
            // 
            // iconH
            // 
            this.iconH.Text = "";
            this.iconH.Width = 17;
            // 
            // formatName
            // 
            this.formatName.Text = "Format";
            this.formatName.Width = 181;
            // 
            // formatDescription
            // 
            this.formatDescription.Text = "Description";
            this.formatDescription.Width = 181;
            // 
            // largeList
            // 
            this.largeList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("largeList.ImageStream")));
            this.largeList.Images.SetKeyName(0, "");
            // 
            // smallList
            // 
            this.smallList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("smallList.ImageStream")));
            this.smallList.Images.SetKeyName(0, "");
            this.smallList.Images.SetKeyName(1, "");
            this.smallList.Images.SetKeyName(2, "");
            // 
            // button2
            // 
            this.button2.Enabled = false;
            this.button2.Location = new System.Drawing.Point(384, 296);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 9;
            this.button2.Text = "&Finish";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(238, 13);
            this.label1.TabIndex = 10;
            this.label1.Text = "Please choose a format from which to import data:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 183);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(59, 13);
            this.label2.TabIndex = 12;
            this.label2.Text = "Description:";
            // 
            // descriptBox
            // 
            this.descriptBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.descriptBox.BackColor = System.Drawing.Color.White;
            this.descriptBox.Location = new System.Drawing.Point(0, 200);
            this.descriptBox.Multiline = true;
            this.descriptBox.Name = "descriptBox";
            this.descriptBox.ReadOnly = true;
            this.descriptBox.Size = new System.Drawing.Size(488, 90);
            this.descriptBox.TabIndex = 11;
            // 
            // SelectIFrame
            // 
            this.Controls.Add(this.label2);
            this.Controls.Add(this.descriptBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.formatList);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.cancelButton);
            this.Name = "SelectIFrame";
            this.Size = new System.Drawing.Size(488, 336);
            this.Load += SelectIFrame_Load;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

        private void SelectIFrame_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Called when the user pressed the "Next button". It locates the selected input format and shows it.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button1_Click(object sender, EventArgs e)
        {
            this.GoToNext();
        }

        /// <summary>
        /// Shows the dedicated wizard for the selected input format, if there is one.
        /// </summary>
        private void GoToNext()
        {
            // Nothing happens without a selection, for example on a double-click in empty space.
            if (this.formatList.SelectedItems.Count == 0)
            {
                return;
            }
            ListViewItem item = this.formatList.SelectedItems[0];
            System.Type cls = (System.Type)item.Tag;
            
            GInputFormat dillydong;
            // The unit's own format instance is reused when its type is chosen again. Any other
            // choice gets an instance from the library.
            if (selected != null)
            {
                if (cls == selected.InputFormat.GetType())
                {
                    dillydong = (GInputFormat)(selected.InputFormat);
                }
                else
                {
                    dillydong = GSysLib.GInputFormatLib.GetInstance(cls);
                }
            }
            else
            {
                dillydong = GSysLib.GInputFormatLib.GetInstance(cls);
            }
            // Subscribe before the wizard is shown. HandleLoadingDone unsubscribes once loading
            // finishes.
            dillydong.FinishedLoading += HandleLoadingDone;
            // The format's wizard takes this frame's place in the same parent.
            this.Hide();
            dillydong.Wizard.Parent = this.Parent;
            dillydong.Wizard.Show();
        }

        /// <summary>
        /// Changes the input format description box as the user changes the selected input format.
        /// This event is generated by the listBox itself.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormatList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.formatList.SelectedItems.Count > 0)
            {
                this.SetDesc((System.Type)this.formatList.SelectedItems[0].Tag);
                // Next is enabled only while a format is selected.
                this.button1.Enabled = true;
            }
            else
            {
                this.descriptBox.Text = "";
                this.button1.Enabled = false;
            }
        }

        /// <summary>
        /// Finds the description of the input format of the given type and lists it in the description box.
        /// </summary>
        /// <param name="t">The type of the input format.</param>
        private void SetDesc(System.Type t)
        {
            // Linear scan by exact type. If no format matches, the description is left as it was.
            using (IEnumerator<GInputFormat> e = GSysLib.GInputFormatLib.GetEnumerator())
            {
                while (e.MoveNext())
                {
                    GInputFormat f = e.Current;
                    if (f.GetType() == t)
                    {
                        this.descriptBox.Text = f.Description;
                    }
                }
            }
        }

        /// <summary>
        /// The loaded unit. It may be <code>null</code> (if the user cancelled or the load failed).
        /// </summary>
        public DataUnit LoadedUnit
        {
            get
            {
                return loadedUnit;
            }
        }

        /// <summary>
        /// Called when an input format has finished loading. It creates or updates the loaded unit.
        /// </summary>
        /// <param name="sender">Should be an input format.</param>
        /// <param name="e">The event arguments.</param>
        private void HandleLoadingDone(object sender, AnyEventArgs e)
        {
            // Other senders are ignored and leave LoadedUnit unchanged.
            if (!(sender is InputFormat)) return;
            InputFormat input = sender as InputFormat;
            if (this.selected == null)
            {
                // Fresh import: the new unit joins the context's data units only when global is
                // true.
                DataUnit du = new GDataUnit(input);
                if (global)
                {
                    GSysLib.Context.DataUnits.Add(du);
                }
                loadedUnit = du;
                du.ReCalc(true);
            }
            else
            {
                // Re-import: the existing unit keeps its identity, and only its input format is
                // replaced, so holders of the unit see the change.
                selected.InputFormat = input;
                selected.ReCalc(true);
                loadedUnit = selected;
            }
            // Mirrors the subscription made in GoToNext.
            if (sender is GInputFormat)
            {
                (sender as GInputFormat).FinishedLoading -= this.HandleLoadingDone;
            }
            // Lets the input manager show the new or changed unit.
            this.iman.RefreshList();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Hiding the host form ends a modal ShowDialog, and LoadedUnit stays null. Failures
            // while disposing the host are ignored.
            this.Parent.Hide();
            try
            {
                this.Parent.Dispose();
            }
            catch
            { }
        }

        private void formatList_DoubleClick(object sender, EventArgs e)
        {
            this.GoToNext();
        }
    }
}
