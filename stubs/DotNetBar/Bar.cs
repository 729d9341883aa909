// A stand-in for DevComponents.DotNetBar written for this build from its callers: a bar that
// shows its items as a tool strip or a menu, or hosts docked controls under a caption.
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;

namespace DevComponents.DotNetBar
{
    /// <summary>
    /// A tool bar, menu bar or dock container. A manager places it in the dock site of its
    /// DockSide; a bar without a manager is placed by its parent like any control.
    /// </summary>
    public class Bar : Control
    {
        private bool visible = true;
        private eDockSide dockSide = eDockSide.Top;
        private int dockLine;
        private int dockOffset;
        private int width = 100;
        private int height = 25;
        private eLayoutType layoutType;
        private eGrabHandleStyle grabHandleStyle;
        private ToolStrip strip;

        public Bar()
        {
            Items = new SubItemsCollection(this);
            RebuildView();
        }

        public Bar(string text)
            : this()
        {
            Text = text;
        }

        public SubItemsCollection Items { get; }

        /// <summary>The manager whose Bars hold this bar, or null.</summary>
        internal DotNetBarManager Manager { get; set; }

        /// <summary>True for the menu bar of a definition: its items open drop-down menus.</summary>
        internal bool IsMenuBar { get; set; }

        public eDotNetBarStyle Style { get; set; }
        public bool AutoHide { get; set; }
        public bool Stretch { get; set; }
        public int AutoHideAnimationTime { get; set; }
        public bool CanHide { get; set; }
        public bool CanCustomize { get; set; }
        public byte BackgroundImageAlpha { get; set; }

        public new bool Visible
        {
            get { return visible; }
            set { visible = value; base.Visible = value; Relayout(); }
        }

        public eDockSide DockSide
        {
            get { return dockSide; }
            set
            {
                bool changed = dockSide != value;
                dockSide = value;
                Relayout();
                if (changed && Manager != null)
                    Manager.OnBarDock(this);
            }
        }

        public int DockLine
        {
            get { return dockLine; }
            set { dockLine = value; Relayout(); }
        }

        public int DockOffset
        {
            get { return dockOffset; }
            set { dockOffset = value; Relayout(); }
        }

        /// <summary>The width the bar asks for; its dock site may give it another.</summary>
        public new int Width
        {
            get { return width; }
            set { width = value; base.Width = value; Relayout(); }
        }

        /// <summary>The height the bar asks for; its dock site may give it another.</summary>
        public new int Height
        {
            get { return height; }
            set { height = value; base.Height = value; Relayout(); }
        }

        public eLayoutType LayoutType
        {
            get { return layoutType; }
            set { layoutType = value; RebuildView(); }
        }

        public eGrabHandleStyle GrabHandleStyle
        {
            get { return grabHandleStyle; }
            set { grabHandleStyle = value; RebuildView(); }
        }

        /// <summary>
        /// Where and how the bar is docked, as an XML element: side, line, offset, size,
        /// visibility and auto-hide. Setting it applies a definition read before.
        /// </summary>
        public string LayoutDefinition
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture,
                    "<barlayout dockside=\"{0}\" dockline=\"{1}\" dockoffset=\"{2}\" width=\"{3}\" height=\"{4}\" visible=\"{5}\" autohide=\"{6}\" />",
                    dockSide, dockLine, dockOffset, width, height, visible, AutoHide);
            }
            set
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(value);
                XmlElement e = doc.DocumentElement;
                dockSide = (eDockSide)Enum.Parse(typeof(eDockSide), e.GetAttribute("dockside"));
                dockLine = int.Parse(e.GetAttribute("dockline"), CultureInfo.InvariantCulture);
                dockOffset = int.Parse(e.GetAttribute("dockoffset"), CultureInfo.InvariantCulture);
                width = int.Parse(e.GetAttribute("width"), CultureInfo.InvariantCulture);
                height = int.Parse(e.GetAttribute("height"), CultureInfo.InvariantCulture);
                AutoHide = bool.Parse(e.GetAttribute("autohide"));
                Visible = bool.Parse(e.GetAttribute("visible"));
            }
        }

        /// <summary>The panel an auto-hidden bar is collapsed into.</summary>
        public AutoHidePanel GetAutoHidePanel()
        {
            return new AutoHidePanel();
        }

        /// <summary>Sizes the bar to its items when it is not docked by a manager.</summary>
        public void RecalcSize()
        {
            if (strip != null && Manager == null && Dock == DockStyle.None)
                base.Height = strip.PreferredSize.Height;
        }

        /// <summary>The height the bar needs in a dock line.</summary>
        internal int PreferredLineHeight
        {
            get { return layoutType == eLayoutType.DockContainer ? height : strip.PreferredSize.Height; }
        }

        /// <summary>The width the bar needs in a dock line.</summary>
        internal int PreferredLineWidth
        {
            get { return layoutType == eLayoutType.DockContainer ? width : strip.PreferredSize.Width + 4; }
        }

        private void Relayout()
        {
            if (Manager != null)
                Manager.Relayout();
        }

        /// <summary>Builds the controls that show the items again.</summary>
        internal void RebuildView()
        {
            SuspendLayout();
            Controls.Clear();
            strip = null;
            if (layoutType == eLayoutType.DockContainer)
            {
                BuildContainer();
            }
            else
            {
                strip = IsMenuBar ? new MenuStrip() : new ToolStrip();
                strip.GripStyle = ToolStripGripStyle.Hidden;
                strip.Dock = DockStyle.Fill;
                strip.CanOverflow = true;
                foreach (BaseItem i in Items)
                {
                    if (i.BeginGroup)
                        strip.Items.Add(new ToolStripSeparator());
                    strip.Items.Add(i.CreateView(IsMenuBar));
                }
                Controls.Add(strip);
            }
            ResumeLayout();
        }

        private void BuildContainer()
        {
            Control content;
            if (Items.Count == 1)
            {
                content = new Panel();
                Host((DockContainerItem)Items[0], content);
            }
            else
            {
                System.Windows.Forms.TabControl tabs = new System.Windows.Forms.TabControl();
                tabs.Alignment = TabAlignment.Bottom;
                foreach (BaseItem i in Items)
                {
                    TabPage page = new TabPage(i.Text);
                    Host((DockContainerItem)i, page);
                    tabs.TabPages.Add(page);
                }
                content = tabs;
            }
            content.Dock = DockStyle.Fill;
            Controls.Add(content);
            if (grabHandleStyle == eGrabHandleStyle.Caption)
            {
                Label caption = new Label();
                caption.Text = Text;
                caption.Dock = DockStyle.Top;
                caption.Height = 18;
                caption.BackColor = SystemColors.InactiveCaption;
                caption.ForeColor = SystemColors.InactiveCaptionText;
                caption.TextAlign = ContentAlignment.MiddleLeft;
                Controls.Add(caption);
            }
        }

        private static void Host(DockContainerItem item, Control place)
        {
            item.Place = place;
            if (item.Control != null)
                item.Control = item.Control;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (layoutType == eLayoutType.DockContainer)
                RebuildView();
        }
    }

    /// <summary>The panel auto-hidden bars collapse into.</summary>
    public class AutoHidePanel
    {
        /// <summary>Takes the bar out of auto-hide so it shows docked again.</summary>
        public void RemoveBar(Bar bar)
        {
            bar.AutoHide = false;
        }
    }

    /// <summary>A control docked in a bar, under the bar's caption.</summary>
    public class DockContainerItem : BaseItem
    {
        private Control control;

        internal DockContainerItem()
        {
        }

        public DockContainerItem(string name, string text)
        {
            Name = name;
            Text = text;
        }

        /// <summary>The panel or tab page of the bar that shows the control.</summary>
        internal Control Place { get; set; }

        /// <summary>The docked control; setting it (again) moves it into the bar.</summary>
        public Control Control
        {
            get { return control; }
            set
            {
                if (control != null && control != value && control.Parent == Place)
                    Place.Controls.Remove(control);
                control = value;
                if (control != null && Place != null)
                {
                    control.Dock = DockStyle.Fill;
                    Place.Controls.Add(control);
                    control.Visible = true;
                }
            }
        }

        internal override void OnSizeChanged()
        {
            Bar bar = ContainerControl as Bar;
            if (bar == null)
                return;
            if (Width > 0 && Width != bar.Width)
                bar.Width = Width;
            if (Height > 0 && Height != bar.Height)
                bar.Height = Height;
        }
    }
}
