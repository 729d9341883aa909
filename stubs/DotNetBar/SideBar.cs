// A stand-in for DevComponents.DotNetBar written for this build from its callers: a side bar
// of panels with headers, one expanded at a time, whose buttons click, hover and drag.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>A colour held by a style.</summary>
    public class ColorEx
    {
        public Color Color { get; set; }
    }

    /// <summary>The look of a panel part or header; stored only.</summary>
    public class ItemStyle
    {
        public ColorEx BackColor1 { get; } = new ColorEx();
        public ColorEx BackColor2 { get; } = new ColorEx();
        public ColorEx BorderColor { get; } = new ColorEx();
        public ColorEx ForeColor { get; } = new ColorEx();
        public eBorderType Border { get; set; }
        public eBorderSide BorderSide { get; set; }
        public int GradientAngle { get; set; }
        public Font Font { get; set; }
    }

    /// <summary>The colours of a side bar; the hot and text colours are used in drawing.</summary>
    public class ColorScheme
    {
        public Color ItemCheckedBackground { get; set; }
        public Color ItemCheckedBorder { get; set; }
        public Color ItemCheckedText { get; set; }
        public Color ItemExpandedBackground { get; set; }
        public Color ItemExpandedBackground2 { get; set; }
        public Color ItemExpandedShadow { get; set; }
        public Color ItemExpandedText { get; set; }
        public Color ItemHotBackground { get; set; }
        public Color ItemHotBackground2 { get; set; }
        public Color ItemHotBorder { get; set; }
        public Color ItemHotText { get; set; }
        public Color ItemPressedBackground { get; set; }
        public Color ItemPressedBackground2 { get; set; }
        public Color ItemPressedBorder { get; set; }
        public Color ItemPressedText { get; set; }
        public Color ItemText { get; set; }
        public Color MenuBackground { get; set; }
        public Color MenuBackground2 { get; set; }
        public Color MenuBorder { get; set; }
        public Color MenuSide { get; set; }
        public Color MenuSide2 { get; set; }
    }

    /// <summary>A panel of a side bar: a header and, when expanded, its buttons.</summary>
    public class SideBarPanelItem : BaseItem
    {
        private int topItemIndex;

        public SideBarPanelItem(string name, string text)
        {
            Name = name;
            Text = text;
        }

        public bool ThemeAware { get; set; }
        public ItemStyle BackgroundStyle { get; } = new ItemStyle();
        public ItemStyle HeaderStyle { get; } = new ItemStyle();
        public ItemStyle HeaderHotStyle { get; } = new ItemStyle();
        public ItemStyle HeaderSideStyle { get; } = new ItemStyle();
        public ItemStyle HeaderSideHotStyle { get; } = new ItemStyle();

        /// <summary>The first button shown; the buttons above it are scrolled out.</summary>
        public int TopItemIndex
        {
            get { return topItemIndex; }
            set { topItemIndex = value; OnChanged(); }
        }
    }

    /// <summary>
    /// Panels stacked under their headers; clicking a header expands that panel. The buttons of
    /// the expanded panel are listed from its TopItemIndex. A button can be dragged out (the
    /// drag data is the ButtonItem) or onto another place in the bar, which moves it and raises
    /// UserCustomize.
    /// </summary>
    public class SideBar : Control
    {
        private const int HeaderHeight = 22;
        private SideBarPanelItem expanded;
        private BaseItem hot;
        private BaseItem pressed;
        private Point pressedAt;

        public SideBar()
        {
            Panels = new SubItemsCollection(this);
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
        }

        /// <summary>Raised after the user moved a button by dragging it.</summary>
        public event EventHandler UserCustomize;

        public SubItemsCollection Panels { get; }
        public ColorScheme ColorScheme { get; } = new ColorScheme();
        /// <summary>
        /// PredefinedColorScheme, Appearance, BorderStyle and Style are only stored in this stub
        /// and never read when painting. Headers always use system colours, and buttons use the
        /// ColorScheme hot and text colours. DotNetBar, by contrast, draws the side bar according
        /// to these settings.
        /// </summary>
        public eSideBarColorScheme PredefinedColorScheme { get; set; }
        public eSideBarAppearance Appearance { get; set; }
        public eBorderType BorderStyle { get; set; }
        public eDotNetBarStyle Style { get; set; }
        /// <summary>
        /// ShowToolTips is only stored in this stub, which never shows a tooltip. DotNetBar shows
        /// an item's tooltip on hover when this is true.
        /// </summary>
        public bool ShowToolTips { get; set; }
        public bool AllowExternalDrop { get; set; }
        public bool UseNativeDragDrop { get; set; }

        /// <summary>The open panel; the first panel when none was chosen.</summary>
        public SideBarPanelItem ExpandedPanel
        {
            get
            {
                if (expanded == null && Panels.Count > 0)
                    expanded = (SideBarPanelItem)Panels[0];
                return expanded;
            }
            set { expanded = value; Invalidate(); }
        }

        /// <summary>The header rectangles and the content rectangle, from the current panels.</summary>
        private Rectangle HeaderRect(int index)
        {
            int open = Panels.List.IndexOf(ExpandedPanel);
            if (index <= open)
                return new Rectangle(0, index * HeaderHeight, ClientSize.Width, HeaderHeight);
            int fromBottom = Panels.Count - index;
            return new Rectangle(0, ClientSize.Height - fromBottom * HeaderHeight, ClientSize.Width, HeaderHeight);
        }

        private Rectangle ContentRect()
        {
            int open = Panels.List.IndexOf(ExpandedPanel);
            int top = (open + 1) * HeaderHeight;
            int bottom = ClientSize.Height - (Panels.Count - open - 1) * HeaderHeight;
            return new Rectangle(0, top, ClientSize.Width, Math.Max(0, bottom - top));
        }

        private int RowHeight(BaseItem item)
        {
            ButtonItem b = item as ButtonItem;
            int image = b != null && b.Image != null ? b.Image.Height + 6 : 0;
            return Math.Max(Font.Height + 10, image);
        }

        /// <summary>Sets the sizes of the open panel and its buttons; returns the visible rows.</summary>
        private void Measure()
        {
            SideBarPanelItem p = ExpandedPanel;
            if (p == null)
                return;
            Rectangle content = ContentRect();
            p.Size = content.Size;
            foreach (BaseItem i in p.SubItems)
            {
                i.Size = new Size(content.Width, RowHeight(i));
            }
        }

        private BaseItem ItemAt(Point pt, out int index)
        {
            index = -1;
            SideBarPanelItem p = ExpandedPanel;
            Rectangle content = ContentRect();
            if (p == null || !content.Contains(pt))
                return null;
            int y = content.Top;
            for (int i = p.TopItemIndex; i < p.SubItems.Count; i++)
            {
                BaseItem item = p.SubItems[i];
                if (!item.Visible)
                    continue;
                int h = RowHeight(item);
                if (pt.Y < y + h)
                {
                    index = i;
                    return item;
                }
                y += h;
            }
            index = p.SubItems.Count;
            return null;
        }

        private int HeaderAt(Point pt)
        {
            for (int i = 0; i < Panels.Count; i++)
            {
                if (HeaderRect(i).Contains(pt))
                    return i;
            }
            return -1;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Measure();
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            for (int i = 0; i < Panels.Count; i++)
            {
                Rectangle r = HeaderRect(i);
                g.FillRectangle(SystemBrushes.Control, r);
                g.DrawRectangle(SystemPens.ControlDark, r.X, r.Y, r.Width - 1, r.Height - 1);
                SideBarPanelItem p = (SideBarPanelItem)Panels[i];
                Font f = p.HeaderStyle.Font ?? Font;
                Color c = p.HeaderStyle.ForeColor.Color.IsEmpty ? ForeColor : p.HeaderStyle.ForeColor.Color;
                TextRenderer.DrawText(g, p.Text, f, r, c, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
            SideBarPanelItem open = ExpandedPanel;
            if (open == null)
                return;
            Rectangle content = ContentRect();
            g.SetClip(content);
            int y = content.Top;
            for (int i = open.TopItemIndex; i < open.SubItems.Count && y < content.Bottom; i++)
            {
                BaseItem item = open.SubItems[i];
                if (!item.Visible)
                    continue;
                int h = RowHeight(item);
                Rectangle r = new Rectangle(0, y, content.Width, h);
                ButtonItem b = item as ButtonItem;
                if (item == hot || (b != null && b.Checked))
                {
                    Color back = ColorScheme.ItemHotBackground.IsEmpty ? SystemColors.Highlight : ColorScheme.ItemHotBackground;
                    using (Brush brush = new SolidBrush(back))
                    {
                        g.FillRectangle(brush, r);
                    }
                }
                int x = 4;
                if (b != null && b.Image != null)
                {
                    g.DrawImage(b.Image, x, y + (h - b.Image.Height) / 2, b.Image.Width, b.Image.Height);
                    x += b.Image.Width + 4;
                }
                Color text = ColorScheme.ItemText.IsEmpty ? ForeColor : ColorScheme.ItemText;
                if (!item.Enabled)
                    text = SystemColors.GrayText;
                TextRenderer.DrawText(g, item.Text, Font, new Rectangle(x, y, content.Width - x, h), text, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                y += h;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            int header = HeaderAt(e.Location);
            if (header >= 0)
            {
                ExpandedPanel = (SideBarPanelItem)Panels[header];
                return;
            }
            int index;
            pressed = ItemAt(e.Location, out index);
            pressedAt = e.Location;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int index;
            BaseItem now = ItemAt(e.Location, out index);
            if (now != hot)
            {
                hot = now;
                Invalidate();
                if (hot != null)
                    hot.RaiseMouseHover();
            }
            if (pressed != null && e.Button == MouseButtons.Left && UseNativeDragDrop)
            {
                Size d = SystemInformation.DragSize;
                if (Math.Abs(e.X - pressedAt.X) > d.Width || Math.Abs(e.Y - pressedAt.Y) > d.Height)
                {
                    BaseItem dragged = pressed;
                    pressed = null;
                    DoDragDrop(new DataObject(dragged), DragDropEffects.Copy | DragDropEffects.Move);
                }
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            int index;
            BaseItem item = ItemAt(e.Location, out index);
            if (item != null && item == pressed && item.Enabled)
                item.RaiseClick();
            pressed = null;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            hot = null;
            Invalidate();
        }

        private ButtonItem OwnButton(DragEventArgs e)
        {
            ButtonItem b = e.Data.GetData(typeof(ButtonItem)) as ButtonItem;
            return b != null && b.Parent != null && Panels.List.Contains(b.Parent) ? b : null;
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            if (OwnButton(e) == null)
                return;
            e.Effect = DragDropEffects.Move;
            int header = HeaderAt(PointToClient(new Point(e.X, e.Y)));
            if (header >= 0 && Panels[header] != ExpandedPanel)
                ExpandedPanel = (SideBarPanelItem)Panels[header];
        }

        /// <summary>Moves a button of this bar to the dropped place and raises UserCustomize.</summary>
        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            ButtonItem b = OwnButton(e);
            SideBarPanelItem target = ExpandedPanel;
            if (b == null || target == null)
                return;
            int index;
            ItemAt(PointToClient(new Point(e.X, e.Y)), out index);
            if (index < 0)
                index = target.SubItems.Count;
            BaseItem from = b.Parent;
            if (from == target && target.SubItems.List.IndexOf(b) < index)
                index--;
            from.SubItems.Remove(b);
            target.SubItems.Insert(Math.Min(index, target.SubItems.Count), b);
            Invalidate();
            UserCustomize?.Invoke(this, EventArgs.Empty);
        }
    }
}
