/*
 * Runs one page of an image-import wizard, where the user sets a target image size and resize
 * options and then loads and resizes every listed file. Each control handler writes its setting
 * straight into the shared `ImageInputFormatGUI` object passed to the constructor, so later wizard
 * pages read those settings from that object. Processing is done by `LoadImages`, which loads,
 * resizes and previews each file in turn and stores the results in `target.ImageHash`. Next is
 * enabled only after processing runs once, and it replaces this page with either a
 * class-assignment page or an end page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

using Jaltavan.Core;
using Jaltavan.Maths;

namespace Jaltavan.Plugins
{
    public class ImageInputPreprocess : UserControl
    {
        /// <summary>
        /// Validation test applied to a parsed integer by `ParseIntTextBox`.
        /// </summary>
        private delegate bool IntCondition(int value);

        /// <summary>
        /// Settings and image data shared by every page of the wizard; each handler here writes
        /// through to it.
        /// </summary>
        private ImageInputFormatGUI target;
        /// <summary>
        /// Page shown again by the Back button.
        /// </summary>
        private Control previous;

        /// <summary>
        /// Pad color used only by `ResampleImages`; the load path reads `target.BgColor` instead.
        /// </summary>
        private System.Drawing.Color selColor;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button backButton;
        private System.Windows.Forms.Button finnishButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button nextButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox imWidthTB;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox imHeightTB;
        private System.Windows.Forms.GroupBox progressGroup;
        private System.Windows.Forms.Button processBtn;
        private System.Windows.Forms.PictureBox previewPicture;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ProgressBar resampleProgress;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ProgressBar loadProgress;
        private System.Windows.Forms.Label fileNameLoad;
        private System.Windows.Forms.Label resampleFile;
        private System.Windows.Forms.CheckBox forceAspect;
        private System.Windows.Forms.GroupBox modeGroup;
        private System.Windows.Forms.RadioButton cropRadio;
        private System.Windows.Forms.RadioButton scaleRadio;
        private System.Windows.Forms.CheckBox compBox;
        private System.Windows.Forms.Button colorButton;
        private System.Windows.Forms.ColorDialog colorPicker;
        private System.Windows.Forms.PictureBox colorSample;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox interpCombo;

        public ImageInputPreprocess()
        {
            InitializeComponent();
            this.selColor = System.Drawing.Color.Red;
        }

        /// <summary>
        /// Copies the stored settings into the controls. The Mode group is enabled only when a
        /// fixed aspect is forced and compatibility mode is off, the same rule the check-box
        /// handlers keep.
        /// </summary>
        public ImageInputPreprocess(ImageInputFormatGUI target, Control previous) : this()
        {
            this.target = target;
            this.previous = previous;

            imWidthTB.Text = target.ImageSize.Width + "";
            imHeightTB.Text = target.ImageSize.Height + "";
            forceAspect.Checked = target.ForceAspect;
            compBox.Checked = target.Compatibility;
            scaleRadio.Checked = target.Scale;
            colorSample.BackColor = target.BgColor; 
            modeGroup.Enabled = forceAspect.Checked && !compBox.Checked;
            interpCombo.SelectedIndex = target.InterpMode;
        }

        private void featureTB_TextChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Colors the box black or red and enables or disables Process to match. When parsing
        /// fails, `TryParse` leaves the value at 0. A value that fails the condition is still
        /// returned unchanged, so callers get 0 or the out-of-range number along with the red
        /// marking.
        /// </summary>
        int ParseIntTextBox(TextBox t, IntCondition condition)
        {
            int value;
            bool valid = int.TryParse(t.Text, out value) && condition(value);

            if (valid)
            {
                t.ForeColor = System.Drawing.Color.Black;
                processBtn.Enabled = true;
            }
            else
            {
                t.ForeColor = System.Drawing.Color.Red;
                processBtn.Enabled = false;
            }
            return value;
        }

        /// <summary>
        /// Range is 1 to 199. Parsing this box re-enables Process whenever it is valid, so the
        /// other box's red state is checked again afterwards. For example, if height is "300" (red)
        /// and width changes to "50", Process is first enabled and then disabled again.
        /// </summary>
        private void imWidthTB_TextChanged(object sender, EventArgs e)
        {
            int h = target.ImageSize.Height;
            int w = ParseIntTextBox(imWidthTB, q => q >= 1 && q < 200);
            target.ImageSize = new System.Drawing.Size(w, h);

            if (imHeightTB.ForeColor == System.Drawing.Color.Red)
                processBtn.Enabled = false;
        }

        private void imHeightTB_TextChanged(object sender, EventArgs e)
        {
            int w = target.ImageSize.Width;
            int h = ParseIntTextBox(imHeightTB, q => q >= 1 && q < 200);
            target.ImageSize = new System.Drawing.Size(w, h);

            if (imWidthTB.ForeColor == System.Drawing.Color.Red)
                processBtn.Enabled = false;
        }

        /// <summary>
        /// The returned list is discarded; later pages get the resized images through
        /// `target.ImageHash`.
        /// </summary>
        private void processBtn_Click(object sender, EventArgs e)
        {
            LoadImages();
            nextButton.Enabled = true;
        }

        private List<Bitmap> ResampleImages(List<Bitmap> bmps)
        {
            List<Bitmap> bmpList = new List<Bitmap>();

            int i = 0;
            foreach (Bitmap bmp in bmps)
            {
                Bitmap newBmp = null;
                if (compBox.Checked)
                    target.FixedSize(bmp, target.ImageSize.Width, target.ImageSize.Height, true, false, true);
                else
                    target.FixedSize(bmp, target.ImageSize.Width, target.ImageSize.Height, true, forceAspect.Checked, scaleRadio.Checked, selColor);

                resampleProgress.Value = i++;

                previewPicture.BackgroundImageLayout = ImageLayout.Stretch;
                previewPicture.BackgroundImage = newBmp;
                previewPicture.Refresh();

                string s = PathConverter.EvaluateRelativePath(target.Path, (string)bmp.Tag);
                s = s.StartsWith(@".\") ? s.Replace(@".\", "") : s;
                resampleFile.Text = s;
                resampleFile.Refresh();

            }
            return null;

        }

        /// <summary>
        /// Both bars are sized to the path count before the loop starts. They are not shrunk when a
        /// failing file is dropped, so the value is clamped at the maximum.
        /// </summary>
        List<Bitmap> LoadImages() 
        {
            List<Bitmap> retList = new List<Bitmap>();

            loadProgress.Minimum = 0;
            loadProgress.Maximum = target.FilePaths.Length;

            resampleProgress.Minimum = 0;
            resampleProgress.Maximum = target.FilePaths.Length;


            // First find out if the image list have changed.
            // Remove any classifications for imagefiles that are not in the imageSet anymore.
            var removeKeys = SetLogic<string>.Complement(target.ImageClass.Keys, target.FilePaths);
            for (int i = 0; i < removeKeys.Length; i++)
                target.ImageClass.Remove(removeKeys[i]);

            // A new dictionary each run, so images from an earlier run are not kept.
            target.ImageHash = new Dictionary<string, Bitmap>();

            for (int i = 0; i < target.FilePaths.Length; i++)
            {
                try
                {
                    Bitmap bmp = target.LoadImage(target.FilePaths[i]);
                    bmp.Tag = target.FilePaths[i];
                    loadProgress.Value = i < loadProgress.Maximum ? i + 1 : loadProgress.Maximum;
                    string s = PathConverter.EvaluateRelativePath(target.Path, target.FilePaths[i]);
                    s = s.StartsWith(@".\") ? s.Replace(@".\","") : s;
                    fileNameLoad.Text = s;
                    fileNameLoad.Refresh();

                    // In compatibility mode the pad color is forced to red before each resize,
                    // overwriting any color picked earlier.
                    target.BgColor = target.Compatibility == true ? System.Drawing.Color.Red : target.BgColor;
                    Bitmap newBmp = target.FixedSize(bmp, target.ImageSize.Width, target.ImageSize.Height, target.ForceAspect, compBox.Checked, scaleRadio.Checked, target.BgColor);
                    // The source bitmap is released once the resized copy exists. Only the copy is
                    // kept, in the list, the preview and `ImageHash`.
                    bmp.Dispose();

                    resampleProgress.Value = i < resampleProgress.Maximum ? i + 1 : resampleProgress.Maximum;

                    previewPicture.BackgroundImageLayout = ImageLayout.Stretch;
                    previewPicture.BackgroundImage = newBmp;
                    previewPicture.Refresh();

                    s = PathConverter.EvaluateRelativePath(target.Path, target.FilePaths[i]);
                    s = s.StartsWith(@".\") ? s.Replace(@".\", "") : s;
                    resampleFile.Text = s;
                    resampleFile.Refresh();

                    retList.Add(newBmp);
                    target.ImageHash[target.FilePaths[i]] = newBmp;
                }
                catch
                {
                    var filePaths = new List<string>(target.FilePaths);
                    filePaths.RemoveAt(i);
                    target.FilePaths = filePaths.ToArray();
                    i--;
                }
            }
            return retList;
        }

        /// <summary>
        /// The Mode group follows the checkbox only outside compatibility mode; in that mode it
        /// stays disabled.
        /// </summary>
        private void forceAspect_CheckedChanged(object sender, EventArgs e)
        {
            target.ForceAspect = forceAspect.Checked;
            if (!target.Compatibility)
            {
                modeGroup.Enabled = forceAspect.Checked;
            }
        }

        private void nextButton_Click(object sender, System.EventArgs e)
        {
            // Parent is captured first because it becomes null once this control is removed from
            // it.
            Control parent = Parent; 

            // Remove old tab from the tab view.
            Parent.Controls.Remove(this);
            // The next page depends on `target.ClassAss`; either page receives this control as its
            // Back target.
            if (target.ClassAss)
            {
                ImageInputAssignClass assClass = new ImageInputAssignClass(target, this);
                parent.Controls.Add(assClass);
            }
            else
            {
                ImageInputEndStage endStep = new ImageInputEndStage(target, this);
                parent.Controls.Add(endStep);
            }
        }

        private void backButton_Click(object sender, System.EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            
            // Hide this page and put the previous page back again.
            Hide();
            // The previous page is re-attached to this page's container, since it may have been
            // removed from it when this page was shown.
            previous.Parent = Parent;
            previous.Show();
            
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Closes the whole wizard by disposing the container that holds this page.
        /// </summary>
        private void cancelButton_Click(object sender, System.EventArgs e)
        {
            Hide();
            Parent.Dispose();
        }

        /// <summary>
        /// Compatibility mode disables both the Mode group and the interpolation choice, and resets
        /// the sample swatch to red, the color the load path forces in that mode.
        /// </summary>
        private void compBox_CheckedChanged(object sender, EventArgs e)
        {
            target.Compatibility = compBox.Checked;
            modeGroup.Enabled = !compBox.Checked && target.ForceAspect;

            colorSample.BackColor = System.Drawing.Color.Red;

            interpCombo.Enabled = (!compBox.Checked);
        }

        /// <summary>
        /// A pad color only applies when scaling, so the color button follows the Scale radio.
        /// </summary>
        private void scaleRadio_CheckedChanged(object sender, EventArgs e)
        {
            target.Scale = scaleRadio.Checked;
            colorButton.Enabled = scaleRadio.Checked;
        }

        /// <summary>
        /// Cancelling the dialog leaves `target.BgColor` as it was; the swatch is refreshed either
        /// way.
        /// </summary>
        private void colorButton_Click(object sender, EventArgs e)
        {
            colorPicker.Color = target.BgColor;
            DialogResult dr = colorPicker.ShowDialog();

            if (dr == DialogResult.OK)
            {
                target.BgColor = colorPicker.Color;
            }

            colorSample.BackColor = target.BgColor;
        }

        private void cropRadio_CheckedChanged(object sender, EventArgs e)
        {
            if (cropRadio.Enabled)
            {
                colorButton.Enabled = false;
            }
            else
            {
                colorButton.Enabled = true;
            }
        }

        private void interpCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The index maps to the list order: 0 Bi-Cubic, 1 Bi-Linear, 2 Nearest Neighbour.
            target.InterpMode = interpCombo.SelectedIndex;
        }

        /// <summary>
        /// Disposes the designer component container, then the base control and its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out all controls and wires their event handlers. It must run before the
        /// second constructor touches any control.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImageInputPreprocess));
            this.backButton = new System.Windows.Forms.Button();
            this.finnishButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.nextButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.imWidthTB = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.imHeightTB = new System.Windows.Forms.TextBox();
            this.progressGroup = new System.Windows.Forms.GroupBox();
            this.modeGroup = new System.Windows.Forms.GroupBox();
            this.colorButton = new System.Windows.Forms.Button();
            this.cropRadio = new System.Windows.Forms.RadioButton();
            this.scaleRadio = new System.Windows.Forms.RadioButton();
            this.compBox = new System.Windows.Forms.CheckBox();
            this.forceAspect = new System.Windows.Forms.CheckBox();
            this.resampleFile = new System.Windows.Forms.Label();
            this.fileNameLoad = new System.Windows.Forms.Label();
            this.processBtn = new System.Windows.Forms.Button();
            this.previewPicture = new System.Windows.Forms.PictureBox();
            this.label5 = new System.Windows.Forms.Label();
            this.resampleProgress = new System.Windows.Forms.ProgressBar();
            this.label4 = new System.Windows.Forms.Label();
            this.loadProgress = new System.Windows.Forms.ProgressBar();
            this.colorPicker = new System.Windows.Forms.ColorDialog();
            this.colorSample = new System.Windows.Forms.PictureBox();
            this.label6 = new System.Windows.Forms.Label();
            this.interpCombo = new System.Windows.Forms.ComboBox();
            this.progressGroup.SuspendLayout();
            this.modeGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.previewPicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.colorSample)).BeginInit();
            this.SuspendLayout();
            // 
            // backButton
            // 
            this.backButton.Location = new System.Drawing.Point(208, 296);
            this.backButton.Name = "backButton";
            this.backButton.Size = new System.Drawing.Size(75, 23);
            this.backButton.TabIndex = 4;
            this.backButton.Text = "< &Back";
            this.backButton.Click += new System.EventHandler(this.backButton_Click);
            // 
            // finnishButton
            // 
            this.finnishButton.Enabled = false;
            this.finnishButton.Location = new System.Drawing.Point(384, 296);
            this.finnishButton.Name = "finnishButton";
            this.finnishButton.Size = new System.Drawing.Size(75, 23);
            this.finnishButton.TabIndex = 37;
            this.finnishButton.Text = "&Finish";
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(120, 296);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 100;
            this.cancelButton.Text = "Can&cel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // nextButton
            // 
            this.nextButton.Enabled = false;
            this.nextButton.Location = new System.Drawing.Point(296, 296);
            this.nextButton.Name = "nextButton";
            this.nextButton.Size = new System.Drawing.Size(75, 23);
            this.nextButton.TabIndex = 3;
            this.nextButton.Text = "&Next >";
            this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(458, 52);
            this.label1.TabIndex = 39;
            this.label1.Text = resources.GetString("label1.Text");
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(10, 82);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(70, 13);
            this.label2.TabIndex = 40;
            this.label2.Text = "Image Width:";
            // 
            // imWidthTB
            // 
            this.imWidthTB.Location = new System.Drawing.Point(89, 79);
            this.imWidthTB.Name = "imWidthTB";
            this.imWidthTB.Size = new System.Drawing.Size(61, 20);
            this.imWidthTB.TabIndex = 0;
            this.imWidthTB.TextChanged += new System.EventHandler(this.imWidthTB_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(167, 82);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(73, 13);
            this.label3.TabIndex = 40;
            this.label3.Text = "Image Height:";
            // 
            // imHeightTB
            // 
            this.imHeightTB.Location = new System.Drawing.Point(246, 79);
            this.imHeightTB.Name = "imHeightTB";
            this.imHeightTB.Size = new System.Drawing.Size(61, 20);
            this.imHeightTB.TabIndex = 1;
            this.imHeightTB.TextChanged += new System.EventHandler(this.imHeightTB_TextChanged);
            // 
            // progressGroup
            // 
            this.progressGroup.Controls.Add(this.interpCombo);
            this.progressGroup.Controls.Add(this.label6);
            this.progressGroup.Controls.Add(this.modeGroup);
            this.progressGroup.Controls.Add(this.forceAspect);
            this.progressGroup.Controls.Add(this.processBtn);
            this.progressGroup.Controls.Add(this.resampleFile);
            this.progressGroup.Controls.Add(this.fileNameLoad);
            this.progressGroup.Controls.Add(this.previewPicture);
            this.progressGroup.Controls.Add(this.label5);
            this.progressGroup.Controls.Add(this.resampleProgress);
            this.progressGroup.Controls.Add(this.label4);
            this.progressGroup.Controls.Add(this.loadProgress);
            this.progressGroup.Location = new System.Drawing.Point(3, 105);
            this.progressGroup.Name = "progressGroup";
            this.progressGroup.Size = new System.Drawing.Size(482, 185);
            this.progressGroup.TabIndex = 42;
            this.progressGroup.TabStop = false;
            this.progressGroup.Text = "Image Loading and Processing";
            // 
            // modeGroup
            // 
            this.modeGroup.Controls.Add(this.colorSample);
            this.modeGroup.Controls.Add(this.colorButton);
            this.modeGroup.Controls.Add(this.cropRadio);
            this.modeGroup.Controls.Add(this.scaleRadio);
            this.modeGroup.Location = new System.Drawing.Point(307, 13);
            this.modeGroup.Name = "modeGroup";
            this.modeGroup.Size = new System.Drawing.Size(161, 63);
            this.modeGroup.TabIndex = 104;
            this.modeGroup.TabStop = false;
            this.modeGroup.Text = "Mode";
            // 
            // colorButton
            // 
            this.colorButton.Location = new System.Drawing.Point(64, 9);
            this.colorButton.Name = "colorButton";
            this.colorButton.Size = new System.Drawing.Size(85, 23);
            this.colorButton.TabIndex = 106;
            this.colorButton.Text = "Pad Color...";
            this.colorButton.UseVisualStyleBackColor = true;
            this.colorButton.Click += new System.EventHandler(this.colorButton_Click);
            // 
            // cropRadio
            // 
            this.cropRadio.AutoSize = true;
            this.cropRadio.Location = new System.Drawing.Point(6, 39);
            this.cropRadio.Name = "cropRadio";
            this.cropRadio.Size = new System.Drawing.Size(47, 17);
            this.cropRadio.TabIndex = 105;
            this.cropRadio.Text = "Crop";
            this.cropRadio.UseVisualStyleBackColor = true;
            this.cropRadio.CheckedChanged += new System.EventHandler(this.cropRadio_CheckedChanged);
            // 
            // scaleRadio
            // 
            this.scaleRadio.AutoSize = true;
            this.scaleRadio.Checked = true;
            this.scaleRadio.Location = new System.Drawing.Point(6, 15);
            this.scaleRadio.Name = "scaleRadio";
            this.scaleRadio.Size = new System.Drawing.Size(52, 17);
            this.scaleRadio.TabIndex = 104;
            this.scaleRadio.TabStop = true;
            this.scaleRadio.Text = "Scale";
            this.scaleRadio.UseVisualStyleBackColor = true;
            this.scaleRadio.CheckedChanged += new System.EventHandler(this.scaleRadio_CheckedChanged);
            // 
            // compBox
            // 
            this.compBox.AutoSize = true;
            this.compBox.Location = new System.Drawing.Point(346, 82);
            this.compBox.Name = "compBox";
            this.compBox.Size = new System.Drawing.Size(113, 17);
            this.compBox.TabIndex = 101;
            this.compBox.Text = "Compatibility mode";
            this.compBox.UseVisualStyleBackColor = true;
            this.compBox.CheckedChanged += new System.EventHandler(this.compBox_CheckedChanged);
            // 
            // forceAspect
            // 
            this.forceAspect.AutoSize = true;
            this.forceAspect.Location = new System.Drawing.Point(156, 47);
            this.forceAspect.Name = "forceAspect";
            this.forceAspect.Size = new System.Drawing.Size(136, 17);
            this.forceAspect.TabIndex = 101;
            this.forceAspect.Text = "Force fixed aspect ratio";
            this.forceAspect.UseVisualStyleBackColor = true;
            this.forceAspect.CheckedChanged += new System.EventHandler(this.forceAspect_CheckedChanged);
            // 
            // resampleFile
            // 
            this.resampleFile.AutoEllipsis = true;
            this.resampleFile.Location = new System.Drawing.Point(123, 137);
            this.resampleFile.Name = "resampleFile";
            this.resampleFile.Size = new System.Drawing.Size(222, 13);
            this.resampleFile.TabIndex = 53;
            this.resampleFile.Text = "                   ";
            // 
            // fileNameLoad
            // 
            this.fileNameLoad.AutoEllipsis = true;
            this.fileNameLoad.Location = new System.Drawing.Point(105, 74);
            this.fileNameLoad.Name = "fileNameLoad";
            this.fileNameLoad.Size = new System.Drawing.Size(289, 16);
            this.fileNameLoad.TabIndex = 52;
            this.fileNameLoad.Text = "                        ";
            // 
            // processBtn
            // 
            this.processBtn.Location = new System.Drawing.Point(371, 156);
            this.processBtn.Name = "processBtn";
            this.processBtn.Size = new System.Drawing.Size(96, 23);
            this.processBtn.TabIndex = 2;
            this.processBtn.Text = "Process Images";
            this.processBtn.UseVisualStyleBackColor = true;
            this.processBtn.Click += new System.EventHandler(this.processBtn_Click);
            // 
            // previewPicture
            // 
            this.previewPicture.Location = new System.Drawing.Point(395, 91);
            this.previewPicture.Name = "previewPicture";
            this.previewPicture.Size = new System.Drawing.Size(50, 50);
            this.previewPicture.TabIndex = 51;
            this.previewPicture.TabStop = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(15, 137);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(101, 13);
            this.label5.TabIndex = 50;
            this.label5.Text = "Resampling images:";
            // 
            // resampleProgress
            // 
            this.resampleProgress.Location = new System.Drawing.Point(13, 156);
            this.resampleProgress.Name = "resampleProgress";
            this.resampleProgress.Size = new System.Drawing.Size(332, 23);
            this.resampleProgress.TabIndex = 49;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(10, 77);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(84, 13);
            this.label4.TabIndex = 48;
            this.label4.Text = "Loading images:";
            // 
            // loadProgress
            // 
            this.loadProgress.Location = new System.Drawing.Point(13, 96);
            this.loadProgress.Name = "loadProgress";
            this.loadProgress.Size = new System.Drawing.Size(332, 23);
            this.loadProgress.TabIndex = 47;
            // 
            // colorSample
            // 
            this.colorSample.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.colorSample.Location = new System.Drawing.Point(64, 39);
            this.colorSample.Name = "colorSample";
            this.colorSample.Size = new System.Drawing.Size(85, 18);
            this.colorSample.TabIndex = 107;
            this.colorSample.TabStop = false;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(10, 27);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(68, 13);
            this.label6.TabIndex = 105;
            this.label6.Text = "Interpolation:";
            // 
            // interpCombo
            // 
            this.interpCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.interpCombo.FormattingEnabled = true;
            this.interpCombo.Items.AddRange(new object[] {
            "Bi-Cubic",
            "Bi-Linear",
            "Nearest Neighbour"});
            this.interpCombo.Location = new System.Drawing.Point(13, 43);
            this.interpCombo.Name = "interpCombo";
            this.interpCombo.Size = new System.Drawing.Size(121, 21);
            this.interpCombo.TabIndex = 106;
            this.interpCombo.SelectedIndexChanged += new System.EventHandler(this.interpCombo_SelectedIndexChanged);
            // 
            // ImageInputPreprocess
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.progressGroup);
            this.Controls.Add(this.imHeightTB);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.compBox);
            this.Controls.Add(this.imWidthTB);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.backButton);
            this.Controls.Add(this.finnishButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.nextButton);
            this.Name = "ImageInputPreprocess";
            this.Size = new System.Drawing.Size(488, 336);
            this.progressGroup.ResumeLayout(false);
            this.progressGroup.PerformLayout();
            this.modeGroup.ResumeLayout(false);
            this.modeGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.previewPicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.colorSample)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
