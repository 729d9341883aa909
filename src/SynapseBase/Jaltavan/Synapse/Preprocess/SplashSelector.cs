/*
 * Lets the user pick a visualizer for a dropped data unit and hands the choice to a callback. The
 * constructor fills a list view with every registered visualizer that accepts the unit. Go then
 * switches between two steps, tracked in state. In step 0 the list is shown; picking an entry
 * makes and attaches a visualizer instance and moves to step 1. Step 1 shows that visualizer's
 * splash panel, or reports the visualizer at once and closes if it has none.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Management;

using Jaltavan.Data;
using Jaltavan.Core;

#endregion

namespace Jaltavan.Synapse.Preprocess
{
	public class SplashSelector : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button    Cancel;
		private System.Windows.Forms.Label     instuctions;
		private System.Windows.Forms.Label     info;
		private System.Windows.Forms.Panel     canvas;
		private System.Windows.Forms.ListView  visualizerStock;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// The unit every chosen visualizer is attached to, and the callback that receives the
		/// finished visualizer.
		/// </summary>
		private DataUnit unit;
		private SplashCallBack place;

		/// <summary>
		/// item is the entry chosen in the current pass through step 0; oldItem is the entry whose
		/// visualizer is held in uv.
		/// </summary>
		private System.Windows.Forms.ListViewItem item;
		private System.Windows.Forms.ListViewItem oldItem;

		private UnitVisualizer uv;
		private System.Windows.Forms.Button back;

		/// <summary>
		/// Starts at 0; the selection handler raises it and Back lowers it.
		/// </summary>
		private int state;

        public SplashSelector(DataUnit unit, SplashCallBack setMethode)
		{
			this.unit = unit;
			this.place = setMethode;

			UnitVisualizer[] list = GSysLib.UnitVisualizerLib.ToArray();

			this.visualizerStock = new System.Windows.Forms.ListView();
			this.visualizerStock.Activation = System.Windows.Forms.ItemActivation.OneClick;
			this.visualizerStock.BackColor = System.Drawing.Color.WhiteSmoke;
			this.visualizerStock.Dock = System.Windows.Forms.DockStyle.Fill;
			this.visualizerStock.Location = new System.Drawing.Point(0, 0);
			this.visualizerStock.MultiSelect = false;
			this.visualizerStock.Size = new System.Drawing.Size(412, 290);
			this.visualizerStock.TabIndex = 2;


			this.visualizerStock.ItemMouseHover += new System.Windows.Forms.ListViewItemMouseHoverEventHandler(this.visualizerStock_ItemMouseHover);
			this.visualizerStock.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.visualizerStock_ItemSelectionChanged);
			this.visualizerStock.MouseDown += new System.Windows.Forms.MouseEventHandler(StockMouseDown);

			ImageList il = new ImageList();
			il.ImageSize = new Size(80, 80);
			ListViewItem item;

			// l counts only accepted entries, so image indexes match the images added; with three
			// visualizers where the second is rejected, the items get indexes 0 and 1.
			for (int i = 0, l = 0; i < list.Length; i++)
			{
				bool accept = true;

				if (list[i] is UnitVisualizerLimiter)
				{
					accept = (list[i] as UnitVisualizerLimiter).Accept(unit);
				}
				
				if (accept)
				{
					item = new ListViewItem(list[i].Name, l++);
					item.Tag  = list[i];
					// Name holds the description so the hover handler can show it in info.
					item.Name = list[i].Description;

					il.Images.Add(list[i].Image);
					visualizerStock.Items.Add(item);
				}
			}

			this.visualizerStock.LargeImageList = il;

			// Must run before Go, which uses canvas, back and the labels created here.
			InitializeComponent();

			Go(state);
		}
		
		private void Cancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Raised by the splash panel's Done event; Cancel closes without calling the callback.
		/// </summary>
		private void done_Click()
		{
			if (uv != null) place(uv);
			this.Close();
		}

		private void back_Click(object sender, System.EventArgs e)
		{
			Go(--state);
		}

		protected void StockMouseDown(object sender, MouseEventArgs e)
		{
				// Clearing on every press lets a click on the already selected entry raise a new
				// selection change.
				visualizerStock.SelectedItems.Clear();
		}

		private void visualizerStock_ItemMouseHover(object sender, System.Windows.Forms.ListViewItemMouseHoverEventArgs e)
		{
			this.info.Text = e.Item.Name;
		}

		private void visualizerStock_ItemSelectionChanged(object sender, System.Windows.Forms.ListViewItemSelectionChangedEventArgs e)
		{
			ListView.SelectedListViewItemCollection selection = visualizerStock.SelectedItems;

			// Deselection events have an empty selection and are ignored.
			if (selection.Count > 0 && item != selection[0])
			{
				item = selection[0];

				// Picking the same entry again after Back keeps the attached instance instead of
				// making a new one.
				if (oldItem != item)
				{
					if (uv != null)		uv.Detach();

					uv = GSysLib.UnitVisualizerLib.GetNewInstance((UnitVisualizer)item.Tag);
					uv.AttachTo(this.unit);
				} 
				oldItem = item;
				
				Go(++state);
			}
		}

		private void Go(int p)
		{
			switch (p)
			{
				case 0:
					if (canvas.Controls.Count > 0) 
					{
						Control c = canvas.Controls[0];
						canvas.Controls.Clear();

						// The splash panel is disposed when leaving step 1, but the list view is
						// kept for reuse.
						if (c != visualizerStock)	c.Dispose();
					}
					canvas.Controls.Add(visualizerStock);

					// Reset so the next selection is not ignored as a repeat.
					item = null;
					back.Enabled = false;

					instuctions.Text = "You droped a Data Unit on to a visualizer area.\r\n\r\nPick the Visualizer you wish to use by selecting it.";

					break;
				case 1:
					canvas.Controls.Clear();
					VisualizerSplashPanel p1 = uv.SplashPanel;

					// Without a splash panel there is nothing to configure, so the choice is
					// final.
					if (p1 == null)
					{
						place.Invoke(uv);
						Close();
						break;
					}

					p1.Done += new EmptyEventHandler(this.done_Click);
					
					canvas.Controls.Add((Control)p1);
					instuctions.Text = uv.Name;
					info.Text = uv.Description;

					back.Enabled = true;

					break;

			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
	
				// Disposed by hand because in step 1 it is not among the form's controls.
				if (this.visualizerStock != null)
				{
					this.visualizerStock.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
            this.Cancel = new System.Windows.Forms.Button();
            this.instuctions = new System.Windows.Forms.Label();
            this.info = new System.Windows.Forms.Label();
            this.canvas = new System.Windows.Forms.Panel();
            this.back = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // Cancel
            // 
            this.Cancel.Location = new System.Drawing.Point(656, 409);
            this.Cancel.Name = "Cancel";
            this.Cancel.Size = new System.Drawing.Size(54, 23);
            this.Cancel.TabIndex = 0;
            this.Cancel.Text = "Cancel";
            this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // instuctions
            // 
            this.instuctions.Location = new System.Drawing.Point(557, 32);
            this.instuctions.Name = "instuctions";
            this.instuctions.Size = new System.Drawing.Size(153, 86);
            this.instuctions.TabIndex = 2;
            // 
            // info
            // 
            this.info.Location = new System.Drawing.Point(557, 146);
            this.info.Name = "info";
            this.info.Size = new System.Drawing.Size(153, 247);
            this.info.TabIndex = 3;
            // 
            // canvas
            // 
            this.canvas.AutoScroll = true;
            this.canvas.Location = new System.Drawing.Point(29, 32);
            this.canvas.Name = "canvas";
            this.canvas.Size = new System.Drawing.Size(500, 400);
            this.canvas.TabIndex = 5;
            // 
            // back
            // 
            this.back.Enabled = false;
            this.back.Location = new System.Drawing.Point(557, 409);
            this.back.Name = "back";
            this.back.Size = new System.Drawing.Size(50, 23);
            this.back.TabIndex = 4;
            this.back.Text = "Back";
            this.back.Click += new System.EventHandler(this.back_Click);
            // 
            // SplashSelector
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(750, 500);
            this.Controls.Add(this.canvas);
            this.Controls.Add(this.back);
            this.Controls.Add(this.info);
            this.Controls.Add(this.instuctions);
            this.Controls.Add(this.Cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SplashSelector";
            this.Opacity = 0.9;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Visualizer selector";
            this.TopMost = true;
            this.ResumeLayout(false);

		}

		#endregion
    }
}
