using Jaltavan.Plugins;

namespace Jaltavan.Plugins
{
    public class MergerControl : Jaltavan.Core.IControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.Windows.Forms.ImageList medImg;
        private System.ComponentModel.IContainer components;

        #region Component Designer generated code

        public MergerControl()
        {
            InitializeComponent();
            Jaltavan.GLib.Gui.StandardControl a = new Jaltavan.GLib.Gui.StandardControl();
            a.Label = "Merger";
            a.ShortLabel = "Merger";
            this.Controls.Add(a);

            a.Dock = System.Windows.Forms.DockStyle.Fill;
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MergerControl));
            this.medImg = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // medImg
            // 
            this.medImg.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("medImg.ImageStream")));
            this.medImg.Images.SetKeyName(0, "mer32.jpg");
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }

        public override System.Drawing.Image GetMediumIcon()
        {
            return (System.Drawing.Image) medImg.Images[0];
        }

        #endregion
    }
}
