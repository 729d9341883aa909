// A stand-in for DevComponents.DotNetBar written for this build from its callers: the items
// that bars, menus and the side bar hold, shown through Windows Forms tool strip items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>
    /// An item of a bar, menu or side bar panel. In a bar it is shown by a tool strip item made
    /// for it; property changes are passed on to that view.
    /// </summary>
    public class BaseItem
    {
        private string text = "";
        private string tooltip = "";
        private bool visible = true;
        private bool enabled = true;
        private Size size;
        internal ToolStripItem View;

        public BaseItem()
        {
            SubItems = new SubItemsCollection(this);
        }

        public string Name { get; set; } = "";
        public object Tag { get; set; }
        public bool Displayed { get; set; }
        public bool CanCustomize { get; set; } = true;
        public eDotNetBarStyle Style { get; set; }

        /// <summary>The item that holds this one in its SubItems, if any.</summary>
        internal BaseItem Parent { get; set; }

        /// <summary>The bar or side bar this item, or the item above it, sits in.</summary>
        internal Control Owner { get; set; }

        public SubItemsCollection SubItems { get; }

        public string Text
        {
            get { return text; }
            set { text = value ?? ""; if (View != null) View.Text = text; OnChanged(); }
        }

        public string Tooltip
        {
            get { return tooltip; }
            set { tooltip = value ?? ""; if (View != null) View.ToolTipText = tooltip; }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; if (View != null) View.Visible = value; OnChanged(); }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; if (View != null) View.Enabled = value; OnChanged(); }
        }

        public Size Size
        {
            get { return size; }
            set { size = value; OnSizeChanged(); }
        }

        public int Width
        {
            get { return size.Width; }
            set { Size = new Size(value, size.Height); }
        }

        public int Height
        {
            get { return size.Height; }
            set { Size = new Size(size.Width, value); }
        }

        /// <summary>The control the item is drawn in: its bar or side bar.</summary>
        public Control ContainerControl
        {
            get
            {
                for (BaseItem i = this; i != null; i = i.Parent)
                {
                    if (i.Owner != null)
                        return i.Owner;
                }
                return null;
            }
        }

        public event EventHandler Click;
        public event EventHandler MouseHover;

        /// <summary>Raises Click, then the manager's ItemClick when the item sits in its bars.</summary>
        internal void RaiseClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            Bar bar = ContainerControl as Bar;
            if (bar != null && bar.Manager != null)
                bar.Manager.OnItemClick(this);
        }

        internal void RaiseMouseHover()
        {
            MouseHover?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Makes the tool strip item that shows this item; menu is true inside menus.</summary>
        internal virtual ToolStripItem CreateView(bool menu)
        {
            ToolStripItem v;
            if (menu)
            {
                ToolStripMenuItem m = new ToolStripMenuItem();
                AddSubViews(m);
                m.DropDownOpening += delegate
                {
                    Bar bar = ContainerControl as Bar;
                    if (bar != null && bar.Manager != null)
                        bar.Manager.OnPopupOpen(this);
                };
                v = m;
            }
            else if (SubItems.Count > 0)
            {
                ToolStripDropDownButton d = new ToolStripDropDownButton();
                AddSubViews(d);
                v = d;
            }
            else
            {
                v = new ToolStripButton();
            }
            v.Name = Name;
            v.Text = text;
            v.ToolTipText = tooltip;
            v.Visible = visible;
            v.Enabled = enabled;
            if (SubItems.Count == 0)
                v.Click += delegate { RaiseClick(); };
            v.MouseHover += delegate { RaiseMouseHover(); };
            View = v;
            return v;
        }

        private void AddSubViews(ToolStripDropDownItem menu)
        {
            foreach (BaseItem sub in SubItems)
            {
                if (sub.BeginGroup)
                    menu.DropDownItems.Add(new ToolStripSeparator());
                menu.DropDownItems.Add(sub.CreateView(true));
            }
        }

        /// <summary>True when a separator goes before the item (from a bar definition).</summary>
        internal bool BeginGroup { get; set; }

        /// <summary>Tells the control that shows the item to redraw or rebuild.</summary>
        internal void OnChanged()
        {
            Control c = ContainerControl;
            if (c is SideBar)
                c.Invalidate();
        }

        internal virtual void OnSizeChanged()
        {
        }

        internal virtual void OnSubItemsChanged()
        {
            Control c = ContainerControl;
            if (c is Bar)
                ((Bar)c).RebuildView();
            else if (c is SideBar)
                ((SideBar)c).Invalidate();
        }
    }

    /// <summary>The items held by a bar, an item, or a side bar.</summary>
    public class SubItemsCollection : IEnumerable
    {
        private readonly List<BaseItem> list = new List<BaseItem>();
        private readonly object owner;

        internal SubItemsCollection(object owner)
        {
            this.owner = owner;
        }

        public int Count
        {
            get { return list.Count; }
        }

        public BaseItem this[int index]
        {
            get { return list[index]; }
        }

        /// <summary>The item with the given name, or null.</summary>
        public BaseItem this[string name]
        {
            get { return list.Find(i => i.Name == name); }
        }

        public void Add(BaseItem item)
        {
            Insert(list.Count, item);
        }

        /// <summary>Adds the item at the position; a position past the end appends.</summary>
        public void Add(BaseItem item, int position)
        {
            Insert(Math.Max(0, Math.Min(position, list.Count)), item);
        }

        public void AddRange(BaseItem[] items)
        {
            foreach (BaseItem i in items)
            {
                Attach(i);
                list.Add(i);
            }
            Changed();
        }

        public void Insert(int index, BaseItem item)
        {
            Attach(item);
            list.Insert(index, item);
            Changed();
        }

        public void Remove(BaseItem item)
        {
            if (list.Remove(item))
            {
                item.Parent = null;
                item.Owner = null;
                Changed();
            }
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }

        internal List<BaseItem> List
        {
            get { return list; }
        }

        private void Attach(BaseItem item)
        {
            if (owner is BaseItem)
            {
                item.Parent = (BaseItem)owner;
                item.Owner = null;
            }
            else
            {
                item.Parent = null;
                item.Owner = owner as Control;
            }
        }

        private void Changed()
        {
            if (owner is BaseItem)
                ((BaseItem)owner).OnSubItemsChanged();
            else if (owner is Bar)
                ((Bar)owner).RebuildView();
            else if (owner is Control)
                ((Control)owner).Invalidate();
        }
    }

    /// <summary>A button of a bar, menu or side bar panel.</summary>
    public class ButtonItem : BaseItem
    {
        private bool isChecked;
        private Image image;
        private eButtonStyle buttonStyle;

        public bool Checked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                if (View is ToolStripButton)
                    ((ToolStripButton)View).Checked = value;
                else if (View is ToolStripMenuItem)
                    ((ToolStripMenuItem)View).Checked = value;
                OnChanged();
            }
        }

        public Image Image
        {
            get { return image; }
            set { image = value; if (View != null) ShowImage(View); OnChanged(); }
        }

        public eButtonStyle ButtonStyle
        {
            get { return buttonStyle; }
            set { buttonStyle = value; if (View != null) ShowImage(View); }
        }

        /// <summary>Name of the group of buttons this one belongs to; stored only.</summary>
        public string OptionGroup { get; set; }

        /// <summary>A free text the callers keep with the button.</summary>
        public string AlternateShortCutText { get; set; }

        internal override ToolStripItem CreateView(bool menu)
        {
            ToolStripItem v = base.CreateView(menu);
            ShowImage(v);
            if (v is ToolStripButton)
                ((ToolStripButton)v).Checked = isChecked;
            else if (v is ToolStripMenuItem)
                ((ToolStripMenuItem)v).Checked = isChecked;
            return v;
        }

        private void ShowImage(ToolStripItem v)
        {
            v.Image = image;
            if (image == null || v is ToolStripMenuItem || buttonStyle == eButtonStyle.ImageAndText)
                v.DisplayStyle = image == null ? ToolStripItemDisplayStyle.Text : ToolStripItemDisplayStyle.ImageAndText;
            else
                v.DisplayStyle = ToolStripItemDisplayStyle.Image;
        }
    }

    /// <summary>A text, with an optional image, shown in a bar.</summary>
    public class LabelItem : BaseItem
    {
        private Image image;

        public Image Image
        {
            get { return image; }
            set { image = value; if (View != null) View.Image = value; }
        }

        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public Font Font { get; set; }
        public eBorderType BorderType { get; set; }
        public bool DividerStyle { get; set; }
        public int PaddingBottom { get; set; }
        public int PaddingLeft { get; set; }
        public int PaddingRight { get; set; }
        public int PaddingTop { get; set; }
        public Color SingleLineColor { get; set; }
        public StringAlignment TextAlignment { get; set; }
        public StringAlignment TextLineAlignment { get; set; }

        internal override ToolStripItem CreateView(bool menu)
        {
            ToolStripLabel l = new ToolStripLabel(Text, image);
            l.Name = Name;
            l.Visible = Visible;
            l.Enabled = Enabled;
            l.ToolTipText = Tooltip;
            if (!ForeColor.IsEmpty)
                l.ForeColor = ForeColor;
            if (Font != null)
                l.Font = Font;
            View = l;
            return l;
        }
    }
}
