/*
 * Base user control for visualizers: it connects to a data source, relays its change and selection
 * notifications to overridable hooks, and provides a toolbar whose save button writes the content
 * panel to an image file. AttachTo wraps the source in an IndexedDataUnit if needed and builds a
 * second unit from it, exposed through DataUnit. It then subscribes to the first unit's events and
 * pushes one data and one selection notification so a subclass can draw at once. Detach reverses
 * the subscriptions and clears both units, and Dispose calls it when a unit is attached.
 * Data-change notifications from another thread are moved onto the control's thread before any
 * hook runs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.Data;
using System.Drawing;
using System.Drawing.Imaging;


namespace Jaltavan.Visualizers
{
    /// <summary>
    /// A class handling fundammentals for all visualizer-types. 
    /// The visualizers in this library point to this class as specification for they behaviour wrt. the environment. 
    /// </summary>
    public class FundamentalVisualizer : UserControl, UnitVisualizer
    {
        #region Events

        /// <summary>
        /// Raised with true after AttachTo has set up the units, and with false at the start of
        /// Detach while the unit is still attached.
        /// </summary>
        protected event SingleEventHandler<bool> AttachEvent;

        #endregion

        #region Members

        /// <summary>
        /// Stays the default Version (0.0) unless a subclass sets RequiredVersion.
        /// </summary>
        private System.Version ver = new System.Version();

        private string description = "";

        /// <summary>
        /// The unit events come from; null before AttachTo and after Detach.
        /// </summary>
        IndexedDataUnit inUnit;

        /// <summary>
        /// Built from inUnit on each attach and handed out by DataUnit.
        /// </summary>
        IndexedDataUnit outUnit;

        /// <summary>
        /// Refreshed from the sender's Info on every data change, before OnDataChanged runs.
        /// </summary>
        FilterInfo info;

        protected ToolStripContainer toolStripContainer1;
        protected ToolStrip defaultToolStrip;
        protected ToolStripButton saveToolStripButton;
        protected ToolStripButton printToolStripButton;
        protected ToolStripSeparator toolStripSeparator;
        protected ToolStripButton cutToolStripButton;
        protected ToolStripButton copyToolStripButton;
        protected ToolStripSeparator toolStripSeparator1;
        protected ToolStripButton helpToolStripButton;

        #endregion

        #region Init

        /// <summary>
        /// Initializes a new instance of the <see cref="FundamentalVisualizer"/> class.
        /// </summary>
        public FundamentalVisualizer()
        {
            // A fresh Guid per instance, exposed as text by GUID.
            this.id = Guid.NewGuid();
            
            InitializeComponent();

            #region RemoveButtons Array
            // Must follow InitializeComponent, which creates the button and adds it to the strip;
            // removing it here leaves the cut button out of the toolbar.
            defaultToolStrip.Items.Remove(cutToolStripButton);
            #endregion
        } 
        #endregion

        #region NamedItem Members

        public System.Version RequiredVersion
        {
            get { return ver; }
            protected set{ver = value;}
        }
        public string Description
        {
            get{ return description; }
            protected set{description = value;}
        }
        /// <summary>
        /// Null unless a subclass overrides it.
        /// </summary>
        public virtual System.Drawing.Image Image
        {
            get{ return null;}
        }

        #endregion

        #region VisualizerMembers

        Guid id;
        public string GUID { get { return id.ToString(); } }

        /// <summary>
        /// Empty hooks for subclasses. Both receive the attached unit, not the event sender.
        /// </summary>
        protected virtual void OnSelectionChanged(IndexedDataUnit unit, bool[] e) { }

        protected virtual void OnDataChanged(IndexedDataUnit unit, DataUnitChangedEventArgs e) { }

        /// <summary>
        /// Returns the input unit, whereas the public DataUnit returns the derived output unit.
        /// </summary>
        protected IndexedDataUnit IncommingData { get { return inUnit; } }

        protected FilterInfo Info { get { return info; } }

        #endregion

        #region Attach

        /// <summary>
        /// Handler exceptions are caught and dropped so that attach and detach always complete. A
        /// multicast call stops at the first exception, so in that case later subscribers are
        /// skipped.
        /// </summary>
        private void FireAttach(bool b) {
            if (AttachEvent != null)
                try { AttachEvent(b); }
                catch (Exception e) { }
        }

        /// <summary>
        /// Cached on the first cross-thread call and reused for later Invoke calls.
        /// </summary>
        SomeEventHandler<DataUnit, DataUnitChangedEventArgs> InUnitChangedDel;

        private void InUnitChanged(DataUnit sender, DataUnitChangedEventArgs e)
        {
            #region Handle Cross thread invokation
            // On a worker thread the method re-enters itself on the control's thread through
            // Invoke, which blocks the caller until that run finishes, and then returns. This way
            // info and OnDataChanged only change on the control's thread.
            if (this.InvokeRequired)
            {
                if (InUnitChangedDel == null)
                    InUnitChangedDel = new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(InUnitChanged);
                this.Invoke(InUnitChangedDel, sender, e);
                return;
            }
            #endregion

            info = sender.Info;

            OnDataChanged(inUnit, e);
        }

        /// <summary>
        /// Both overloads do the same thing, and the flag in this one is not read. Which one the
        /// subscription binds to is decided by the IndexedDataUnitSelectionEventHandler signature.
        /// </summary>
        private void InUnitSelectionChanged(IndexedDataUnit sender, bool[] e, bool man)
        {
            OnSelectionChanged(inUnit, e);
        }

        private void InUnitSelectionChanged(IndexedDataUnit sender, bool[] e)
        {
            OnSelectionChanged(inUnit, e);
        }

        /// <summary>
        /// Attaches to a given datasource.
        /// </summary>
        /// <param name="host">
        /// If the datasource is is not an <see cref="IndexedDataUnit"/>, a new IndexedDataUnit is 
        /// created, thereby disconnecting bidirectional updates.
        /// </param>
        public void AttachTo(DataUnit host)
        {
            // A source that already is an IndexedDataUnit is used as is; any other source is
            // wrapped.
            inUnit = host as IndexedDataUnit;
            if (inUnit == null)
                inUnit = new IndexedDataUnit(host);

            outUnit = new IndexedDataUnit(inUnit);

            // AttachTo overwrites inUnit without unsubscribing from a previous one, so call Detach
            // first when switching sources.
            inUnit.DataUnitChangedEvent += new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(InUnitChanged);
            inUnit.SelectionChanged += new IndexedDataUnitSelectionEventHandler(InUnitSelectionChanged);
            FireAttach(true);
            // Initial push of one data change and a three-element all-true selection, so
            // subclasses render without waiting for the source.
            InUnitChanged(inUnit, new DataUnitChangedEventArgs(inUnit, false));
            InUnitSelectionChanged(inUnit, new bool[] {true,true,true});
        }

        /// <summary>
        /// Detaches from the current connected datasource.
        /// </summary>
        public void Detach()
        {
            // Detach reads inUnit, so it needs a prior AttachTo; Dispose checks for null before
            // calling it.
            FireAttach(false);
            // Removing a freshly created delegate works because delegates compare equal by target
            // and method.
            inUnit.DataUnitChangedEvent -= new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(InUnitChanged);
            inUnit.SelectionChanged -= new IndexedDataUnitSelectionEventHandler(InUnitSelectionChanged);

            inUnit = null;
            outUnit = null;
        }

        /// <summary>
        /// Copies both the Unit and the Item selections of the given unit onto the attached input
        /// unit.
        /// </summary>
        public virtual void ForceSelection(IndexedDataUnit selection)
        {
            inUnit.SetSelection(SetType.Unit, selection.GetSelection(SetType.Unit));
            inUnit.SetSelection(SetType.Item, selection.GetSelection(SetType.Item));

        }

        #endregion
        
        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing && inUnit != null)
            {
                this.Detach();
            }

            base.Dispose(disposing);
        }
        #endregion


        #region XmlSerializable Members

        public void FromXml(System.Xml.XmlDocument doc)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public System.Xml.XmlDocument ToXml()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion

        public virtual VisualizerSplashPanel SplashPanel
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Null while detached.
        /// </summary>
        public IndexedDataUnit DataUnit
        {
            get {
                return outUnit;
            }
        }

        protected virtual void copyToolStripButton_Click(object sender, EventArgs e)
        {
        }
                

        protected virtual void printToolStripButton_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Renders the content panel, not the toolbar, into a bitmap of the panel's size. It saves
        /// the bitmap in a format chosen by the file name's ending, compared case-insensitively,
        /// with PNG for any ending not listed: chart.JPG is saved as JPEG and chart.dat as PNG.
        /// </summary>
        protected virtual void saveToolStripButton_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.CheckPathExists = true;
            saveFileDialog.DefaultExt = "png";
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.SupportMultiDottedExtensions = true;
            saveFileDialog.Title = "Save Image";
            saveFileDialog.ValidateNames = true;

            saveFileDialog.Filter = "W3C Portable Network Graphics  (png)|*.png" +
                "|Joint photographic Experts Group (jpeg)|*.jpg" +
                "|Graphics Interchange Format (gif)|*.gif" +
                "|bmp|*.bmp|tiff|*.tiff|exif|*.exif|emf|*.emf|icon|*.ico|Mem BMP|mbmp|wmf|wmf" + "|All files (*.*)|*.*";

            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {          
                // With an empty name nothing is rendered or written.
                if (saveFileDialog.FileName != "")
                {
                    Bitmap map;                    
                    map = new Bitmap(toolStripContainer1.ContentPanel.Size.Width, toolStripContainer1.ContentPanel.Size.Height);
                    toolStripContainer1.ContentPanel.DrawToBitmap(map, new Rectangle(0, 0, map.Width, map.Height));

                    if (saveFileDialog.FileName.EndsWith("jpg", StringComparison.InvariantCultureIgnoreCase))
                    {
                        map.Save(saveFileDialog.FileName, ImageFormat.Jpeg);
                    }
                    else if (saveFileDialog.FileName.EndsWith("gif", StringComparison.InvariantCultureIgnoreCase))
                    {
                        map.Save(saveFileDialog.FileName, ImageFormat.Gif);
                    }
                    else if (saveFileDialog.FileName.EndsWith("bmp", StringComparison.InvariantCultureIgnoreCase))
                    {
                        map.Save(saveFileDialog.FileName, ImageFormat.Bmp);
                    }
                    else if (saveFileDialog.FileName.EndsWith("tiff", StringComparison.InvariantCultureIgnoreCase))
                    {
                        map.Save(saveFileDialog.FileName, ImageFormat.Tiff);
                    }
                    else if (saveFileDialog.FileName.EndsWith("exif", StringComparison.InvariantCultureIgnoreCase))
                    {
                        map.Save(saveFileDialog.FileName, ImageFormat.Exif);
                    }
                    else if (saveFileDialog.FileName.EndsWith("emf", StringComparison.InvariantCultureIgnoreCase))
                    {
                        map.Save(saveFileDialog.FileName, ImageFormat.Emf);
                    }
                    else if (saveFileDialog.FileName.EndsWith("ico", StringComparison.InvariantCultureIgnoreCase))
                    {
                        map.Save(saveFileDialog.FileName, ImageFormat.Icon);
                    }
                    else if (saveFileDialog.FileName.EndsWith("mbmp", StringComparison.InvariantCultureIgnoreCase))
                    {
                        map.Save(saveFileDialog.FileName, ImageFormat.MemoryBmp);
                    }
                    else if (saveFileDialog.FileName.EndsWith("wmf", StringComparison.InvariantCultureIgnoreCase))
                    {
                        map.Save(saveFileDialog.FileName, ImageFormat.Wmf);
                    }
                    else
                    {
                        //Default and fallback
                        map.Save(saveFileDialog.FileName, ImageFormat.Png);
                    }

                    // Releases the bitmap's GDI+ resources once the file is written.
                    map.Dispose();
                    map = null;
                }
            }
        }

        /// <summary>
        /// Builds the toolbar in the top panel of a container that fills the control: save, print,
        /// cut, copy and help buttons with two separators. Every button but cut gets a Click
        /// handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.defaultToolStrip = new System.Windows.Forms.ToolStrip();
            this.saveToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.printToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.cutToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.copyToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.helpToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.defaultToolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripContainer1
            // 
            this.toolStripContainer1.ContentPanel.BackColor = System.Drawing.Color.White;
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(396, 182);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.Size = new System.Drawing.Size(396, 207);
            this.toolStripContainer1.TabIndex = 0;
            this.toolStripContainer1.Text = "toolStripContainer1";
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.defaultToolStrip);
            // 
            // defaultToolStrip
            // 
            this.defaultToolStrip.AllowMerge = false;
            this.defaultToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.defaultToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveToolStripButton,
            this.printToolStripButton,
            this.toolStripSeparator,
            this.cutToolStripButton,
            this.copyToolStripButton,
            this.toolStripSeparator1,
            this.helpToolStripButton});
            this.defaultToolStrip.Location = new System.Drawing.Point(3, 0);
            this.defaultToolStrip.Name = "defaultToolStrip";
            this.defaultToolStrip.Size = new System.Drawing.Size(139, 25);
            this.defaultToolStrip.TabIndex = 1;
            this.defaultToolStrip.Text = "toolStrip1";
            // 
            // saveToolStripButton
            // 
            this.saveToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.saveToolStripButton.Image = global::Jaltavan.Properties.Resources.saveIcon;
            this.saveToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.saveToolStripButton.Name = "saveToolStripButton";
            this.saveToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.saveToolStripButton.Text = "&Save";
            this.saveToolStripButton.Click += new System.EventHandler(this.saveToolStripButton_Click);
            // 
            // printToolStripButton
            // 
            this.printToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.printToolStripButton.Image = global::Jaltavan.Properties.Resources.printIcon;
            this.printToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.printToolStripButton.Name = "printToolStripButton";
            this.printToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.printToolStripButton.Text = "&Print";
            this.printToolStripButton.Click += new System.EventHandler(this.printToolStripButton_Click);
            // 
            // toolStripSeparator
            // 
            this.toolStripSeparator.Name = "toolStripSeparator";
            this.toolStripSeparator.Size = new System.Drawing.Size(6, 25);
            // 
            // cutToolStripButton
            // 
            this.cutToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cutToolStripButton.Image = global::Jaltavan.Properties.Resources.cutIcon;
            this.cutToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cutToolStripButton.Name = "cutToolStripButton";
            this.cutToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.cutToolStripButton.Text = "C&ut";
            // 
            // copyToolStripButton
            // 
            this.copyToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.copyToolStripButton.Image = global::Jaltavan.Properties.Resources.copyIcon;
            this.copyToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.copyToolStripButton.Name = "copyToolStripButton";
            this.copyToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.copyToolStripButton.Text = "&Copy";
            this.copyToolStripButton.Click += new System.EventHandler(this.copyToolStripButton_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // helpToolStripButton
            // 
            this.helpToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.helpToolStripButton.Image = global::Jaltavan.Properties.Resources.helpIcon;
            this.helpToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.helpToolStripButton.Name = "helpToolStripButton";
            this.helpToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.helpToolStripButton.Text = "He&lp";
            this.helpToolStripButton.Click += new System.EventHandler(this.helpToolStripButton_Click);
            // 
            // FundamentalVisualizer
            // 
            this.Controls.Add(this.toolStripContainer1);
            this.Name = "FundamentalVisualizer";
            this.Size = new System.Drawing.Size(396, 207);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.defaultToolStrip.ResumeLayout(false);
            this.defaultToolStrip.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// OnHelpRequested below ignores its argument, so passing null is fine.
        /// </summary>
        protected virtual void helpToolStripButton_Click(object sender, EventArgs e)
        {
            OnHelpRequested(null);
        }

        /// <summary>
        /// Does not call the base method, so the HelpRequested event is not raised; a fixed message
        /// box is shown instead.
        /// </summary>
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            MessageBox.Show("24 hours in a day, 24 beers in a case." + Environment.NewLine + "\tCoincidence?" + Environment.NewLine + "\t\t\t...I think not.");
        }


        #region NamedItem Members


        /// <summary>
        /// Explicit interface member that reports the control's own Name.
        /// </summary>
        string NamedItem.Name
        {
            get { return this.Name; }
        }

        #endregion
    }
}
