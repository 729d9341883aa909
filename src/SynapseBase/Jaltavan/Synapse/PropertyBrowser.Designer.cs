namespace Jaltavan.Synapse
{
    partial class PropertyBrowser 
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if( disposing )
            {
                if(components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }
        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        	this.PropViewer = new Jaltavan.GLib.Gui.FusingPropertyGrid();
        	this.SuspendLayout();
        	this.PropViewer.Dock = System.Windows.Forms.DockStyle.Fill;
        	this.PropViewer.LineColor = System.Drawing.SystemColors.ScrollBar;
        	this.PropViewer.Location = new System.Drawing.Point(0, 0);
        	this.PropViewer.Name = "PropViewer";
        	this.PropViewer.Size = new System.Drawing.Size(192, 408);
        	this.PropViewer.TabIndex = 0;
        	this.PropViewer.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.PropViewer_PropertyValueChanged);
        	// 
        	// PropertyBrowser
        	// 
        	this.Controls.Add(this.PropViewer);
        	this.Name = "PropertyBrowser";
        	this.Size = new System.Drawing.Size(192, 408);
        	this.Resize += new System.EventHandler(this.PropertyBrowser_Resize);
        	this.ResumeLayout(false);
        }
        public Jaltavan.GLib.Gui.FusingPropertyGrid PropViewer;
        #endregion
    }
}
