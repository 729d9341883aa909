/*
 * Builds the control's designer-managed parts: InitializeComponent loads a one-image list from
 * embedded resources, and GetMediumIcon returns that image as the medium icon.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

using Jaltavan.Core;
using Jaltavan.GLib;
using Jaltavan.Maths;
using Jaltavan.GLib.Plot;

namespace Jaltavan.Plugins
{
	public partial class RBFLayerControl : IControl
	{
        private ImageList medImg;
        private System.ComponentModel.IContainer components;


        #region Components
        public override Image GetMediumIcon() {
            // Index 0 is the only image keyed in InitializeComponent, so that method must run
            // first.
            return medImg.Images[0];
        }

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(RBFLayerControl));

            this.medImg = new System.Windows.Forms.ImageList(this.components);

            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();

            // 
            // medImg
            // 
            this.medImg.ImageStream = ((System.Windows.Forms.ImageListStreamer)
				(resources.GetObject("medImg.ImageStream")));
            this.medImg.TransparentColor = System.Drawing.Color.Transparent;
            this.medImg.Images.SetKeyName(0, "rbf32.jpg");

            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
		}
		#endregion
	}
}
