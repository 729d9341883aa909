/*
 * Lists every loaded image of an ImageInputFormatGUI with its class, and lets the user set or
 * clear the class of the selected images. Changes go straight into the target's ImageClass map,
 * keyed by full path. Next is enabled only while at least one image has a class. It rebuilds the
 * map in FilePaths order and replaces this page in its container with an ImageInputEndStage, which
 * can come back here. Back only hides this page and shows the previous one in the same container.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Jaltavan.Plugins
{
    /// <summary>
    /// The wizard page where the user gives the loaded images their classes: select images, type
    /// a class and press Assign. Only classed images are read.
    /// </summary>
    public class ImageInputAssignClass : UserControl
    {
        private ListView imageList;
        private Label label1;
        private TextBox classTB;
        private Button assignButton;
        private Button backButton;
        private Button nextButton;
        private Button cancelButton;
        private ImageInputFormatGUI target;
        /// <summary>
        /// The page Back returns to. It is re-parented to this page's container.
        /// </summary>
        private Control previous;

        public ImageInputAssignClass(ImageInputFormatGUI target, Control previous)
        {
            this.target = target;
            this.previous = previous;
            InitializeComponent();
            FillList();
        }

        private void InitializeComponent()
        {
            imageList = new ListView();
            label1 = new Label();
            classTB = new TextBox();
            assignButton = new Button();
            backButton = new Button();
            nextButton = new Button();
            cancelButton = new Button();
            SuspendLayout();
            imageList.Location = new Point(18, 12);
            imageList.Size = new Size(441, 230);
            imageList.View = View.LargeIcon;
            label1.AutoSize = true;
            label1.Location = new Point(15, 257);
            label1.Text = "Class:";
            classTB.Location = new Point(60, 254);
            classTB.Size = new Size(150, 20);
            assignButton.Location = new Point(220, 252);
            assignButton.Size = new Size(75, 23);
            assignButton.Text = "&Assign";
            assignButton.Click += new EventHandler(assignButton_Click);
            cancelButton.Location = new Point(120, 296);
            cancelButton.Size = new Size(75, 23);
            cancelButton.Text = "Can&cel";
            cancelButton.Click += new EventHandler(cancelButton_Click);
            backButton.Location = new Point(208, 296);
            backButton.Size = new Size(75, 23);
            backButton.Text = "< &Back";
            backButton.Click += new EventHandler(backButton_Click);
            nextButton.Location = new Point(296, 296);
            nextButton.Size = new Size(75, 23);
            nextButton.Text = "&Next >";
            nextButton.Click += new EventHandler(nextButton_Click);
            Controls.Add(imageList);
            Controls.Add(label1);
            Controls.Add(classTB);
            Controls.Add(assignButton);
            Controls.Add(cancelButton);
            Controls.Add(backButton);
            Controls.Add(nextButton);
            Name = "ImageInputAssignClass";
            Size = new Size(488, 336);
            ResumeLayout(false);
            PerformLayout();
        }

        private void FillList()
        {
            ImageList icons = new ImageList();
            icons.ImageSize = new Size(50, 50);
            icons.ColorDepth = ColorDepth.Depth32Bit;
            imageList.LargeImageList = icons;
            foreach (string file in target.FilePaths)
            {
                icons.Images.Add(target.ImageHash[file]);
                // Right after the add the icon index is Count - 1, so each item points at its own
                // image. Tag keeps the full path, which is the key into ImageClass.
                ListViewItem item = new ListViewItem(ItemText(file), icons.Images.Count - 1);
                item.Tag = file;
                imageList.Items.Add(item);
            }
            // An image already classed from an earlier visit enables Next right away.
            nextButton.Enabled = target.ImageClass.Count > 0;
        }

        private string ItemText(string file)
        {
            string c;
            string name = System.IO.Path.GetFileName(file);
            // Shows the file name, plus the class in parentheses when one is set, e.g. cat1.png
            // (cat).
            return target.ImageClass.TryGetValue(file, out c) ? name + " (" + c + ")" : name;
        }

        private void assignButton_Click(object sender, EventArgs e)
        {
            // Trim makes a blank or spaces-only entry clear the classes. " dog " is stored as dog
            // for every selected item, overwriting any earlier class.
            string c = classTB.Text.Trim();
            foreach (ListViewItem item in imageList.SelectedItems)
            {
                // An empty class takes the image out of the classed set.
                if (c.Length == 0)
                    target.ImageClass.Remove((string)item.Tag);
                else
                    target.ImageClass[(string)item.Tag] = c;
                // The label is refreshed per item so it matches the map after either branch.
                item.Text = ItemText((string)item.Tag);
            }
            nextButton.Enabled = target.ImageClass.Count > 0;
        }

        private void nextButton_Click(object sender, EventArgs e)
        {
            // The classed images are kept in file order, the order they are read in.
            Dictionary<string, string> ordered = new Dictionary<string, string>();
            foreach (string file in target.FilePaths)
                if (target.ImageClass.ContainsKey(file))
                    ordered[file] = target.ImageClass[file];
            // Keys not found in FilePaths are dropped here.
            target.ImageClass = ordered;
            Control parent = Parent;
            // This page is removed rather than hidden; the end stage's Back re-parents it to show
            // it again.
            parent.Controls.Remove(this);
            parent.Controls.Add(new ImageInputEndStage(target, this));
        }

        private void backButton_Click(object sender, EventArgs e)
        {
            Hide();
            previous.Parent = Parent;
            previous.Show();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Parent.Hide();
            // Disposing the host also disposes this page.
            Parent.Dispose();
        }
    }
}
