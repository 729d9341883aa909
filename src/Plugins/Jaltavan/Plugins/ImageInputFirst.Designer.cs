using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using System.Drawing;
using Jaltavan.Maths;
using System.IO;

namespace Jaltavan.Plugins
{
    public class ImageInputFirst : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components = null;
        #region Designer Generated Code
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) { components.Dispose(); }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImageInputFirst));
            finnishButton = new System.Windows.Forms.Button();
            cancelButton = new System.Windows.Forms.Button();
            nextButton = new System.Windows.Forms.Button();
            groupBox2 = new System.Windows.Forms.GroupBox();
            filterTB = new System.Windows.Forms.TextBox();
            label6 = new System.Windows.Forms.Label();
            numFiles = new System.Windows.Forms.Label();
            browseButton = new System.Windows.Forms.Button();
            label4 = new System.Windows.Forms.Label();
            fileTypeCB = new System.Windows.Forms.ComboBox();
            label1 = new System.Windows.Forms.Label();
            directoryTB = new System.Windows.Forms.TextBox();
            label3 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            assignCheck = new System.Windows.Forms.CheckBox();
            fBrowse = new System.Windows.Forms.FolderBrowserDialog();
            groupBox2.SuspendLayout();
            SuspendLayout();
            // 
            // finnishButton
            // 
            finnishButton.Enabled = false;
            finnishButton.Location = new System.Drawing.Point(384, 296);
            finnishButton.Name = "finnishButton";
            finnishButton.Size = new System.Drawing.Size(75, 23);
            finnishButton.TabIndex = 29;
            finnishButton.Text = "&Finish";
            // 
            // cancelButton
            // 
            cancelButton.Location = new System.Drawing.Point(120, 296);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 28;
            cancelButton.Text = "Can&cel";
            cancelButton.Click += new System.EventHandler(cancelButton_Click);
            // 
            // nextButton
            // 
            nextButton.Location = new System.Drawing.Point(296, 296);
            nextButton.Name = "nextButton";
            nextButton.Size = new System.Drawing.Size(75, 23);
            nextButton.TabIndex = 27;
            nextButton.Text = "&Next >";
            nextButton.Click += new System.EventHandler(nextButton_Click);
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(filterTB);
            groupBox2.Controls.Add(label6);
            groupBox2.Controls.Add(numFiles);
            groupBox2.Controls.Add(browseButton);
            groupBox2.Controls.Add(label4);
            groupBox2.Controls.Add(fileTypeCB);
            groupBox2.Controls.Add(label1);
            groupBox2.Controls.Add(directoryTB);
            groupBox2.Controls.Add(label3);
            groupBox2.Location = new System.Drawing.Point(17, 67);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new System.Drawing.Size(442, 161);
            groupBox2.TabIndex = 34;
            groupBox2.TabStop = false;
            groupBox2.Text = "Open Image Array";
            // 
            // filterTB
            // 
            filterTB.Location = new System.Drawing.Point(234, 74);
            filterTB.Name = "filterTB";
            filterTB.Size = new System.Drawing.Size(60, 20);
            filterTB.TabIndex = 39;
            filterTB.TextChanged += new System.EventHandler(filterTB_TextChanged);
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(195, 77);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(32, 13);
            label6.TabIndex = 38;
            label6.Text = "Filter:";
            // 
            // numFiles
            // 
            numFiles.AutoSize = true;
            numFiles.Location = new System.Drawing.Point(100, 120);
            numFiles.Name = "numFiles";
            numFiles.Size = new System.Drawing.Size(13, 13);
            numFiles.TabIndex = 37;
            numFiles.Text = "0";
            // 
            // browseButton
            // 
            browseButton.Location = new System.Drawing.Point(361, 36);
            browseButton.Name = "browseButton";
            browseButton.Size = new System.Drawing.Size(75, 23);
            browseButton.TabIndex = 5;
            browseButton.Text = "Browse";
            browseButton.UseVisualStyleBackColor = true;
            browseButton.Click += new System.EventHandler(browseButton_Click);
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(14, 120);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(76, 13);
            label4.TabIndex = 36;
            label4.Text = "Found images:";
            // 
            // fileTypeCB
            // 
            fileTypeCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            fileTypeCB.FormattingEnabled = true;
            fileTypeCB.Location = new System.Drawing.Point(84, 73);
            fileTypeCB.Name = "fileTypeCB";
            fileTypeCB.Size = new System.Drawing.Size(86, 21);
            fileTypeCB.TabIndex = 4;
            fileTypeCB.SelectedIndexChanged += new System.EventHandler(fileTypeCB_SelectedIndexChanged);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(14, 76);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(53, 13);
            label1.TabIndex = 3;
            label1.Text = "File Type:";
            // 
            // directoryTB
            // 
            directoryTB.Location = new System.Drawing.Point(84, 38);
            directoryTB.Name = "directoryTB";
            directoryTB.Size = new System.Drawing.Size(270, 20);
            directoryTB.TabIndex = 2;
            directoryTB.TextChanged += new System.EventHandler(directoryTB_TextChanged);
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(14, 41);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(52, 13);
            label3.TabIndex = 0;
            label3.Text = "Directory:";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(17, 16);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(446, 39);
            label2.TabIndex = 35;
            label2.Text = resources.GetString("label2.Text");
            // 
            // assignCheck
            // 
            assignCheck.AutoSize = true;
            assignCheck.Checked = true;
            assignCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            assignCheck.Location = new System.Drawing.Point(20, 251);
            assignCheck.Name = "assignCheck";
            assignCheck.Size = new System.Drawing.Size(143, 17);
            assignCheck.TabIndex = 36;
            assignCheck.Text = "Assign classes to images";
            assignCheck.UseVisualStyleBackColor = true;
            // 
            // ImageInputFirst
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(assignCheck);
            Controls.Add(label2);
            Controls.Add(groupBox2);
            Controls.Add(finnishButton);
            Controls.Add(cancelButton);
            Controls.Add(nextButton);
            Name = "ImageInputFirst";
            Size = new System.Drawing.Size(488, 336);
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            ResumeLayout(false);
            PerformLayout();

        }
        #endregion
        private System.Windows.Forms.Button finnishButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button nextButton;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox directoryTB;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button browseButton;
        private System.Windows.Forms.ComboBox fileTypeCB;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label numFiles;
        private System.Windows.Forms.CheckBox assignCheck;
        private System.Windows.Forms.FolderBrowserDialog fBrowse;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox filterTB;
        private ImageInputFormatGUI target;
        /// <summary>
        /// Constructor
        /// </summary>
        public ImageInputFirst()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Telescope
        /// </summary>
        /// <param name="target"></param>

        internal ImageInputFirst(ImageInputFormatGUI target) :
            this()
        {
            this.target = target;
            InitFields();
        }

        private void InitFields()
        {
            PopulateList();
            directoryTB.Text = target.Path;
            assignCheck.Checked = target.ClassAss;
            filterTB.Text = target.Filter;
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Parent.Hide();
            Parent.Dispose();
        }

        private void directoryTB_TextChanged(object sender, EventArgs e)
        {
            VerifyPath();
        }
        private void VerifyPath() {
            string[] paths = GetFiles(directoryTB.Text);
            if (paths == null)
            {
                numFiles.Text = "0";
                nextButton.Enabled = false;
            }
            else
            {
                numFiles.Text = "" + paths.Length;
                nextButton.Enabled = true;
                target.FilePaths = paths;
            }
        }
        private string[] GetFiles(string p)
        {
            try
            {
                if (!Directory.Exists(p))
                    return null;
                string format = filterTB.Text;
                string[] paths = Directory.GetFiles(p, format);
                if (paths.Length > 0)
                    return paths;
            }
            catch
            {
                List<string> paths = new List<string>(target.FilePaths);
                paths.Remove(p);
                target.FilePaths = paths.ToArray();
            }
            return null;
        }
 
        private void PopulateList()
        {
            fileTypeCB.Items.Clear();
            fileTypeCB.Items.Add("jpg");
            fileTypeCB.Items.Add("gif");
            fileTypeCB.Items.Add("tiff");
            fileTypeCB.Items.Add("bmp");
            fileTypeCB.Items.Add("png");
            fileTypeCB.Items.Add("wmf");
            fileTypeCB.Text = target.Format;
        }

        private void fileTypeCB_SelectedIndexChanged(object sender, EventArgs e)
        {
            filterTB.Text = "*." + (string)fileTypeCB.SelectedItem;
            target.Format = (string)fileTypeCB.SelectedItem;
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            DialogResult result = fBrowse.ShowDialog(Parent as Form);
            if (result == DialogResult.OK)
            {
                directoryTB.Text = fBrowse.SelectedPath;
            }
        }

        private void filterTB_TextChanged(object sender, EventArgs e)
        {
            VerifyPath();
        }

        private void nextButton_Click(object sender, EventArgs e)
        {
            target.ClassAss = assignCheck.Checked;
            target.Path = directoryTB.Text;
            target.Filter = filterTB.Text;
            Control tempParent = Parent;
            Parent.Controls.Remove(this);

            ImageInputPreprocess pageP = new
                ImageInputPreprocess(target, this);
            tempParent.Controls.Add(pageP);
        }

    }
}
