/*
 * Last page of the image import. It shows the loaded images with their classes and takes the
 * validation share as a percentage. On Finish it turns each image into one matrix row with
 * BitmapToDoubleRow, concatenates the rows into the target's Buffer and signals OnFinishedLoading.
 * With ClassAss set, only images in ImageClass are shown and converted; otherwise every image is,
 * labelled by index. The target is the same ImageInputFormatGUI the earlier pages edit, so ValPart
 * and Buffer are written there directly.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jaltavan.Maths;
using System.Drawing;

namespace Jaltavan.Plugins
{
    public class ImageInputEndStage : UserControl    
    {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) { components.Dispose(); }
        base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// vPercent's TextChanged handler is wired here, so any later Text assignment, including the
    /// one in the constructor, runs vPercent_TextChanged.
    /// </summary>
    private void InitializeComponent()
    {
        backButton = new System.Windows.Forms.Button();
        finnishButton = new System.Windows.Forms.Button();
        cancelButton = new System.Windows.Forms.Button();
        imagePreview = new System.Windows.Forms.ListView();
        label1 = new System.Windows.Forms.Label();
        groupBox1 = new System.Windows.Forms.GroupBox();
        label5 = new System.Windows.Forms.Label();
        label4 = new System.Windows.Forms.Label();
        vPercent = new System.Windows.Forms.TextBox();
        groupBox2 = new System.Windows.Forms.GroupBox();
        previewBox = new System.Windows.Forms.PictureBox();
        convProgress = new System.Windows.Forms.ProgressBar();
        groupBox1.SuspendLayout();
        groupBox2.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(previewBox)).BeginInit();
        SuspendLayout();
        //
        // backButton
        //
        backButton.Location = new System.Drawing.Point(208, 296);
        backButton.Name = "backButton";
        backButton.Size = new System.Drawing.Size(75, 23);
        backButton.TabIndex = 38;
        backButton.Text = "< &Back";
        backButton.Click += new System.EventHandler(backButton_Click);
        //
        // finnishButton
        //
        finnishButton.Location = new System.Drawing.Point(384, 296);
        finnishButton.Name = "finnishButton";
        finnishButton.Size = new System.Drawing.Size(75, 23);
        finnishButton.TabIndex = 37;
        finnishButton.Text = "&Finish";
        finnishButton.Click += new System.EventHandler(finnishButton_Click);
        //
        // cancelButton
        //
        cancelButton.Location = new System.Drawing.Point(120, 296);
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new System.Drawing.Size(75, 23);
        cancelButton.TabIndex = 36;
        cancelButton.Text = "Can&cel";
        cancelButton.Click += new System.EventHandler(cancelButton_Click);
        //
        // imagePreview
        //
        imagePreview.GridLines = true;
        imagePreview.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
        imagePreview.Location = new System.Drawing.Point(18, 31);
        imagePreview.MultiSelect = false;
        imagePreview.Name = "imagePreview";
        imagePreview.Size = new System.Drawing.Size(441, 89);
        imagePreview.TabIndex = 39;
        imagePreview.TileSize = new System.Drawing.Size(50, 50);
        imagePreview.UseCompatibleStateImageBehavior = false;
        imagePreview.View = System.Windows.Forms.View.Tile;
        //
        // label1
        //
        label1.AutoSize = true;
        label1.Location = new System.Drawing.Point(15, 10);
        label1.Name = "label1";
        label1.Size = new System.Drawing.Size(83, 13);
        label1.TabIndex = 40;
        label1.Text = "Loaded Images:";
        //
        // groupBox1
        //
        groupBox1.Controls.Add(label5);
        groupBox1.Controls.Add(label4);
        groupBox1.Controls.Add(vPercent);
        groupBox1.Location = new System.Drawing.Point(18, 136);
        groupBox1.Name = "groupBox1";
        groupBox1.Size = new System.Drawing.Size(287, 35);
        groupBox1.TabIndex = 41;
        groupBox1.TabStop = false;
        groupBox1.Text = "Validation";
        //
        // label5
        //
        label5.AutoSize = true;
        label5.Location = new System.Drawing.Point(28, 16);
        label5.Name = "label5";
        label5.Size = new System.Drawing.Size(26, 13);
        label5.TabIndex = 2;
        label5.Text = "Use";
        //
        // label4
        //
        label4.AutoSize = true;
        label4.Location = new System.Drawing.Point(99, 16);
        label4.Name = "label4";
        label4.Size = new System.Drawing.Size(117, 13);
        label4.TabIndex = 1;
        label4.Text = "% of data for validation.";
        //
        // vPercent
        //
        vPercent.Location = new System.Drawing.Point(59, 13);
        vPercent.Name = "vPercent";
        vPercent.Size = new System.Drawing.Size(33, 20);
        vPercent.TabIndex = 0;
        vPercent.TextChanged += new System.EventHandler(vPercent_TextChanged);
        //
        // groupBox2
        //
        groupBox2.Controls.Add(previewBox);
        groupBox2.Controls.Add(convProgress);
        groupBox2.Location = new System.Drawing.Point(18, 190);
        groupBox2.Name = "groupBox2";
        groupBox2.Size = new System.Drawing.Size(455, 89);
        groupBox2.TabIndex = 42;
        groupBox2.TabStop = false;
        groupBox2.Text = "Colorspace projection and data conversion";
        //
        // previewBox
        //
        previewBox.Location = new System.Drawing.Point(399, 25);
        previewBox.Name = "previewBox";
        previewBox.Size = new System.Drawing.Size(50, 50);
        previewBox.TabIndex = 1;
        previewBox.TabStop = false;
        //
        // convProgress
        //
        convProgress.Location = new System.Drawing.Point(7, 39);
        convProgress.Name = "convProgress";
        convProgress.Size = new System.Drawing.Size(374, 23);
        convProgress.TabIndex = 0;
        //
        // ImageInputEndStage
        //
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        Controls.Add(groupBox2);
        Controls.Add(groupBox1);
        Controls.Add(label1);
        Controls.Add(imagePreview);
        Controls.Add(backButton);
        Controls.Add(finnishButton);
        Controls.Add(cancelButton);
        Name = "ImageInputEndStage";
        Size = new System.Drawing.Size(488, 336);
        groupBox1.ResumeLayout(false);
        groupBox1.PerformLayout();
        groupBox2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(previewBox)).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
    #endregion
    private System.Windows.Forms.Button backButton;
    private System.Windows.Forms.Button finnishButton;
    private System.Windows.Forms.Button cancelButton;
    private System.Windows.Forms.ListView imagePreview;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.TextBox vPercent;
    private System.Windows.Forms.GroupBox groupBox2;
    private System.Windows.Forms.PictureBox previewBox;
    private System.Windows.Forms.ProgressBar convProgress;
    /// <summary>
    /// Shared with the earlier pages. This page reads FilePaths, ImageHash, ImageClass and
    /// ClassAss, and writes ValPart and Buffer.
    /// </summary>
    ImageInputFormatGUI target;
    /// <summary>
    /// The page that Back shows again in this page's container.
    /// </summary>
    Control previous;

    /// <summary>
    /// Constructor
    /// </summary>
    public ImageInputEndStage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Chains to the parameterless constructor so the controls exist before vPercent.Text is set.
    /// target must be assigned first, because setting the text fires vPercent_TextChanged, which
    /// writes the parsed percent back into target.ValPart. A ValPart of 0.257 therefore comes back
    /// as 0.25.
    /// </summary>
    public ImageInputEndStage(ImageInputFormatGUI target, Control previous)
        : this()
    {
        this.target = target;
        this.previous = previous;
        // ValPart is a fraction, shown as a whole percent with the remainder dropped: 0.257
        // becomes "25", and 0.29 (28.999... in doubles) "29".
        vPercent.Text = "" + (int)Math.Round(100 * target.ValPart, 9);
        
        FillListView();
    }
    private void FillListView()
    {
        
        ImageList lrgImageList = new ImageList();
        lrgImageList.ImageSize = new Size(50, 50);
        lrgImageList.ColorDepth = ColorDepth.Depth32Bit;
        foreach (string str in target.FilePaths)
        {
            // Images are added in FilePaths order, so image index i matches FilePaths[i] below.
            // Every path in FilePaths must be a key of ImageHash.
            lrgImageList.Images.Add(target.ImageHash[str]);
        }
        
        imagePreview.LargeImageList = lrgImageList;
        for (int i = 0; i < target.FilePaths.Length; i++)
        {
            if (target.ImageClass.ContainsKey(target.FilePaths[i]))
            {
                // The label is the image's class, and icon index i matches FilePaths[i].
                imagePreview.Items.Add(new ListViewItem
                    (target.ImageClass[target.FilePaths[i]], i));
            }
            else
            {
                // When classes are assigned, images without a class are left out of the preview.
                // Otherwise they are labelled by their index.
                if (!target.ClassAss)
                {
                    imagePreview.Items.Add(new ListViewItem
                        ("" + i, i));
                }
            }
        }
        imagePreview.Refresh();
    }

    private void vPercent_TextChanged(object sender, EventArgs e)
    {
        int p;
        // Only whole numbers from 0 to 100 count. Any other text disables Finish and leaves
        // ValPart at its last valid value.
        if (int.TryParse(vPercent.Text, out p) && p >= 0 && p <= 100)
        {
            // Black text marks a valid percentage and red an invalid one.
            vPercent.ForeColor = Color.Black;
            finnishButton.Enabled = true;
            // 25 becomes 0.25.
            target.ValPart = p / 100.0d;
        }
        else
        {
            vPercent.ForeColor = Color.Red;
            finnishButton.Enabled = false;
        }
        
    }

    /// <summary>
    /// Runs on the UI thread in one pass. The Refresh calls repaint the bar and the preview during
    /// the loop, because no messages are processed until the loop ends.
    /// </summary>
    private void finnishButton_Click(object sender, EventArgs e)
    {

        convProgress.Minimum = 0;
        // With classes assigned, only classed images are converted, so the bar counts ImageClass
        // keys.
        convProgress.Maximum = target.ImageClass.Keys.Count;
        List<Matrix> matrices = new List<Matrix>();
        int i = 0;

        if (target.ClassAss)
        {
            foreach (string str in target.ImageClass.Keys)
            {
                // Every ImageClass key must also be a key of ImageHash.
                Bitmap img = target.ImageHash[str];
                double[] row = target.BitmapToDoubleRow(img);
                // Each image becomes a one-row matrix, and these are joined into Buffer below.
                matrices.Add(new Matrix(1, row.Length, row, false));
                // Pre-increment makes the last image set Value to Maximum.
                convProgress.Value = ++i;
                convProgress.Refresh();
                previewBox.BackgroundImageLayout = ImageLayout.Stretch;
                // The preview shows the image just converted, stretched into its 50 by 50 box.
                previewBox.BackgroundImage = img;
                previewBox.Refresh();

            }
        }
        else {
            // Without classes every loaded image is converted, so the maximum is reset to match.
            convProgress.Maximum = target.ImageHash.Values.Count;
            // Rows are added in the order ImageHash yields its values.
            foreach (Bitmap img in target.ImageHash.Values)
            {
                
                 double[] row = target.BitmapToDoubleRow(img);
                matrices.Add(new Matrix(1, row.Length, row, false));
                convProgress.Value = ++i;
                convProgress.Refresh();
                previewBox.BackgroundImageLayout = ImageLayout.Stretch;
                previewBox.BackgroundImage = img;
                previewBox.Refresh();

            }
        }
        // Buffer is set before OnFinishedLoading so the host sees the finished matrix.
        target.Buffer = Matrix.Concat(false, matrices.ToArray());
        target.OnFinishedLoading();
        Parent.Hide();
        // Disposing the host disposes this page with it.
        Parent.Dispose();
    }

    /// <summary>
    /// No Buffer is written and OnFinishedLoading isn't called. A ValPart already set by editing
    /// the percentage stays in the target.
    /// </summary>
    private void cancelButton_Click(object sender, EventArgs e)
    {
        Parent.Hide();
        Parent.Dispose();
    }

    private void backButton_Click(object sender, EventArgs e)
    {
        // The wait cursor is shown only while the pages swap.
        Cursor.Current = Cursors.WaitCursor;
        Hide();
        // This page is only hidden, not removed, so the previous page shares the same container.
        previous.Parent = this.Parent;
        previous.Show();
        Cursor.Current = Cursors.Default;
    }
    }
}
