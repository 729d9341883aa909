// A stand-in for DevComponents.DotNetBar written for this build from its callers: a tab strip
// (also one that follows the MDI children of a form) and a tab control with panels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>A tab of a tab strip; selecting it shows its attached control.</summary>
    public class TabItem : Component
    {
        private string text = "";
        private bool visible = true;
        internal TabStrip Strip;

        internal TabItem()
        {
        }

        public TabItem(IContainer container)
        {
            container.Add(this);
        }

        public string Name { get; set; }
        public eTabItemColor PredefinedColor { get; set; }

        /// <summary>The control shown while the tab is selected, or the MDI child of the tab.</summary>
        public Control AttachedControl { get; set; }

        /// <summary>Where the tab is drawn, in the strip's client coordinates.</summary>
        public Rectangle DisplayRectangle { get; internal set; }

        public string Text
        {
            get { return text; }
            set { text = value ?? ""; if (Strip != null) Strip.Invalidate(); }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; if (Strip != null) Strip.Invalidate(); }
        }
    }

    /// <summary>Arguments of SelectedTabChanged: the tab chosen.</summary>
    public class TabStripTabChangedEventArgs : EventArgs
    {
        internal TabStripTabChangedEventArgs(TabItem newTab)
        {
            NewTab = newTab;
        }

        public TabItem NewTab { get; }
    }

    /// <summary>The colours of a tab strip; stored only.</summary>
    public class TabColorScheme
    {
        public Color TabItemSelectedBorder { get; set; }
    }

    /// <summary>The tabs of a strip.</summary>
    public class TabsCollection : IEnumerable
    {
        private readonly List<TabItem> list = new List<TabItem>();
        private readonly TabStrip strip;

        internal TabsCollection(TabStrip strip)
        {
            this.strip = strip;
        }

        internal int Count
        {
            get { return list.Count; }
        }

        internal TabItem this[int index]
        {
            get { return list[index]; }
        }

        public void Add(TabItem tab)
        {
            tab.Strip = strip;
            list.Add(tab);
            if (strip.SelectedTab == null)
                strip.SelectedTab = tab;
            else if (tab.AttachedControl != null && !(tab.AttachedControl is Form))
                tab.AttachedControl.Visible = false;
            strip.Invalidate();
        }

        internal void Remove(TabItem tab)
        {
            list.Remove(tab);
            if (strip.SelectedTab == tab)
                strip.SelectedTab = list.Count > 0 ? list[0] : null;
            strip.Invalidate();
        }

        public void Clear()
        {
            list.Clear();
            strip.SelectedTab = null;
            strip.Invalidate();
        }

        internal int IndexOf(TabItem tab)
        {
            return list.IndexOf(tab);
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    /// <summary>
    /// A row of tabs. With MdiForm set and MdiTabbedDocuments on, it holds one tab for each MDI
    /// child of that form; choosing a tab activates the child.
    /// </summary>
    public class TabStrip : Control
    {
        private TabItem selected;
        private Form mdiForm;
        private readonly HashSet<Form> hooked = new HashSet<Form>();

        public TabStrip()
        {
            Tabs = new TabsCollection(this);
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            Height = 23;
        }

        public delegate void SelectedTabChangedEventHandler(object sender, TabStripTabChangedEventArgs e);

        public event SelectedTabChangedEventHandler SelectedTabChanged;

        public TabsCollection Tabs { get; }
        public bool CanReorderTabs { get; set; }
        public bool CloseButtonVisible { get; set; }
        public TabColorScheme ColorScheme { get; } = new TabColorScheme();
        public bool MdiTabbedDocuments { get; set; }
        public Font SelectedTabFont { get; set; }
        public bool ShowMdiChildIcon { get; set; }
        public eTabStripStyle Style { get; set; }
        public eTabLayoutType TabLayoutType { get; set; }

        /// <summary>The tabs sit at the top of the strip, or at the bottom.</summary>
        internal eTabStripAlignment Alignment { get; set; }

        public TabItem SelectedTab
        {
            get { return selected; }
            set
            {
                if (selected == value)
                    return;
                selected = value;
                Form child = value == null ? null : value.AttachedControl as Form;
                if (child != null)
                    child.Activate();
                else
                    ShowAttached();
                SelectedTabChanged?.Invoke(this, new TabStripTabChangedEventArgs(value));
            }
        }

        /// <summary>Shows the attached control of the selected tab and hides the others.</summary>
        internal void ShowAttached()
        {
            if (selected == null && Tabs.Count > 0)
                selected = Tabs[0];
            foreach (TabItem t in Tabs)
            {
                if (t.AttachedControl != null && !(t.AttachedControl is Form))
                    t.AttachedControl.Visible = t == selected;
            }
            Invalidate();
        }

        public int SelectedTabIndex
        {
            get { return selected == null ? -1 : Tabs.IndexOf(selected); }
            set { SelectedTab = value >= 0 && value < Tabs.Count ? Tabs[value] : null; }
        }

        /// <summary>The MDI form whose children get tabs.</summary>
        public Form MdiForm
        {
            get { return mdiForm; }
            set
            {
                if (mdiForm != null)
                    mdiForm.MdiChildActivate -= MdiChildActivated;
                mdiForm = value;
                if (mdiForm != null)
                {
                    mdiForm.MdiChildActivate += MdiChildActivated;
                    SyncMdiTabs();
                }
            }
        }

        private void MdiChildActivated(object sender, EventArgs e)
        {
            SyncMdiTabs();
        }

        /// <summary>
        /// Adds tabs for new children, drops those of hidden or closed ones, names each tab after
        /// its child and selects the active one, which is shown maximized. Not while the MDI form
        /// is disposed: its children are disposed with a half disposed MdiClient, which throws
        /// when asked for the active child.
        /// </summary>
        private void SyncMdiTabs()
        {
            if (!MdiTabbedDocuments || mdiForm.Disposing)
                return;
            List<Form> children = new List<Form>(mdiForm.MdiChildren);
            List<TabItem> gone = new List<TabItem>();
            foreach (TabItem t in Tabs)
            {
                Form f = t.AttachedControl as Form;
                if (f == null || f.IsDisposed || f.Disposing || !f.Visible || !children.Contains(f))
                    gone.Add(t);
                else
                    t.Text = f.Text;
                children.Remove(f);
            }
            foreach (TabItem t in gone)
            {
                Tabs.Remove(t);
            }
            foreach (Form f in children)
            {
                if (!f.Visible)
                    continue;
                TabItem t = new TabItem();
                t.Text = f.Text;
                t.AttachedControl = f;
                Tabs.Add(t);
                if (hooked.Add(f))
                {
                    f.VisibleChanged += MdiChildActivated;
                    f.TextChanged += MdiChildActivated;
                    f.Disposed += MdiChildActivated;
                }
            }
            Form active = mdiForm.ActiveMdiChild;
            if (active != null)
            {
                active.WindowState = FormWindowState.Maximized;
                foreach (TabItem t in Tabs)
                {
                    if (t.AttachedControl == active)
                        SelectedTab = t;
                }
            }
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            int x = 2;
            foreach (TabItem t in Tabs)
            {
                if (!t.Visible)
                {
                    t.DisplayRectangle = Rectangle.Empty;
                    continue;
                }
                Font f = t == selected && SelectedTabFont != null ? SelectedTabFont : Font;
                int w = TextRenderer.MeasureText(g, t.Text, f).Width + 12;
                Rectangle r = new Rectangle(x, Alignment == eTabStripAlignment.Top ? 2 : 0, w, Height - 3);
                t.DisplayRectangle = r;
                using (Brush b = new SolidBrush(t == selected ? SystemColors.Window : SystemColors.Control))
                {
                    g.FillRectangle(b, r);
                }
                g.DrawRectangle(SystemPens.ControlDark, r);
                TextRenderer.DrawText(g, t.Text, f, r, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                x += w + 1;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            foreach (TabItem t in Tabs)
            {
                if (t.Visible && t.DisplayRectangle.Contains(e.Location))
                {
                    SelectedTab = t;
                    return;
                }
            }
        }
    }

    /// <summary>Tabs with a panel for each; the panel of the selected tab is shown.</summary>
    public class TabControl : Control, ISupportInitialize
    {
        private readonly TabStrip strip = new TabStrip();
        private eTabStripAlignment alignment;

        public TabControl()
        {
            strip.Dock = DockStyle.Top;
            strip.SelectedTabChanged += (s, e) => SelectedTabChanged?.Invoke(this, e);
            Controls.Add(strip);
        }

        public event TabStrip.SelectedTabChangedEventHandler SelectedTabChanged;

        public TabsCollection Tabs
        {
            get { return strip.Tabs; }
        }

        public bool CanReorderTabs { get; set; }

        public TabItem SelectedTab
        {
            get { return strip.SelectedTab; }
            set { strip.SelectedTab = value; }
        }

        public int SelectedTabIndex
        {
            get { return strip.SelectedTabIndex; }
            set { strip.SelectedTabIndex = value; }
        }

        public eTabStripAlignment TabAlignment
        {
            get { return alignment; }
            set
            {
                alignment = value;
                strip.Alignment = value;
                strip.Dock = value == eTabStripAlignment.Bottom ? DockStyle.Bottom : DockStyle.Top;
            }
        }

        public void BeginInit()
        {
        }

        /// <summary>Shows the panel of the selected tab once all tabs are in.</summary>
        public void EndInit()
        {
            strip.ShowAttached();
            strip.SendToBack();
        }
    }

    /// <summary>The panel of a tab control's tab.</summary>
    public class TabControlPanel : Panel
    {
        public ItemStyle Style { get; } = new ItemStyle();
        public TabItem TabItem { get; set; }
    }
}
