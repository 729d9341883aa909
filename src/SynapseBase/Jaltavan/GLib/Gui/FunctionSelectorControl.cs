/*
 * User control that shows function names in a list box on a single "All" tab, so that one can be
 * picked by name. Setting Target clears the list and refills it from the global
 * SysLib.FunctionLib. SelectedFunction maps the chosen name back to a Function by searching
 * Target's Functions, so Target must be set before SelectedFunction is read.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Resources;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms.Design;

using Jaltavan.Core;
using Jaltavan.Functions;

namespace Jaltavan.GLib.Gui
{
	public class FunctionSelectorControl : UserControl
	{

        public ListBox FList;
        private TabPage tabPage1;
        private IWindowsFormsEditorService edSvc = null;
        private FunctionContainer target = null;
        private TabControl tabList;
		private System.ComponentModel.Container components = null;

		public FunctionSelectorControl()
		{
			InitializeComponent();
		}
	

		
		
		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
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

        private void PopulateList()
        {
            if (SysLib.FunctionLib.Length <= 0)
            {
                return;
            }

            for (int i = 0; i < SysLib.FunctionLib.Length; i++)
            {
                FList.Items.Add(SysLib.FunctionLib[i].Name);
            }
        }

		public IWindowsFormsEditorService EditorService
		{
			get { return edSvc; }
			set { edSvc = value; }
		}
		
		public FunctionContainer Target
		{
			get { return target; }
			set 
			{
				if (target == value) return; //No fuss if we're already here..			

                target = value;
                // Clearing first stops names from piling up when Target is assigned several times.
                FList.Items.Clear();
                PopulateList();
			}
		}

		public Function SelectedFunction
		{
            get
            {
                // Returns the first function whose Name equals the selected text, or null when
                // nothing matches or no item is selected; a null Target throws here.
                foreach (Function a in target.Functions)
                    if (a.Name == (FList.SelectedItem as string))
                        return a;
  
                return null;
            }

			set 
			{
                // Selects by name, so value must not be null.
                FList.SelectedItem = value.Name;
			}

		}

		///<remarks>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		///</remarks>
		private void InitializeComponent()
		{
            this.tabList = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.FList = new System.Windows.Forms.ListBox();
            this.tabList.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabList
            // 
            this.tabList.Appearance = System.Windows.Forms.TabAppearance.Buttons;
            this.tabList.Controls.Add(this.tabPage1);
            this.tabList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabList.Location = new System.Drawing.Point(0, 0);
            this.tabList.Name = "tabList";
            this.tabList.Padding = new System.Drawing.Point(0, 0);
            this.tabList.SelectedIndex = 0;
            this.tabList.Size = new System.Drawing.Size(168, 192);
            this.tabList.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.FList);
            this.tabPage1.Location = new System.Drawing.Point(4, 25);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(160, 163);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "All";
            // 
            // FList
            // 
            this.FList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.FList.Location = new System.Drawing.Point(0, 0);
            this.FList.Name = "fList";
            this.FList.Size = new System.Drawing.Size(160, 160);
            this.FList.TabIndex = 0;
            // 
            // FunctionSelectorControl
            // 
            this.Controls.Add(this.tabList);
            this.Name = "FunctionSelectorControl";
            this.Size = new System.Drawing.Size(168, 192);
            this.tabList.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

	}
}
