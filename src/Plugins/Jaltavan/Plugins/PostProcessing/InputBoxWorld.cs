namespace Jaltavan.Plugins.PostProcessing
{
    partial class InputBoxWorld
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose; on the finalizer path
            // (disposing false) they must not be touched.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Always runs, so the control's handle and its child controls, including the
            // runtime-built table, get released.
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // BoxWorld
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "BoxWorld";
            this.Size = new System.Drawing.Size(468, 427);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
