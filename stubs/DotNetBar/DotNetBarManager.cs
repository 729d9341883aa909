// A stand-in for DevComponents.DotNetBar written for this build from its callers: the manager
// that reads the form's bars from a definition, docks them in the dock sites at the form's
// edges and raises the item events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace DevComponents.DotNetBar
{
    /// <summary>
    /// Holds the bars of a form. The bars are read from the XML definition named by
    /// DefinitionName, an embedded resource of the form's assembly or a file beside the program:
    /// a root of bar elements (name, text, dockside, dockline, dockoffset, width, height, visible,
    /// menu, stretch, layout) holding item elements (type button, label or dock; name, text,
    /// tooltip, checked, visible, separator) that may hold items of their own.
    /// </summary>
    public class DotNetBarManager : Component
    {
        private readonly BarCollection bars;
        private bool loaded;
        private bool suspended;
        private readonly Dictionary<Control, string> contextMenus = new Dictionary<Control, string>();

        public DotNetBarManager(IContainer container)
        {
            bars = new BarCollection(this);
            container.Add(this);
        }

        public delegate void PopupOpenEventHandler(object sender, PopupOpenEventArgs e);

        /// <summary>Raised with the clicked item as sender.</summary>
        public event EventHandler ItemClick;

        /// <summary>Raised with the item as sender before its menu opens.</summary>
        public event PopupOpenEventHandler PopupOpen;

        /// <summary>Raised with each dock container item of the definition as sender.</summary>
        public event EventHandler ContainerLoadControl;

        /// <summary>Raised with the bar as sender when a bar docks to another side.</summary>
        public event EventHandler BarDock;

        public bool AlwaysShowFullMenus { get; set; }
        /// <summary>Stored only: the keys stay with the focused control, which handles its own.</summary>
        public List<eShortcut> AutoDispatchShortcuts { get; } = new List<eShortcut>();
        public string DefinitionName { get; set; }
        public ImageList Images { get; set; }
        public Form ParentForm { get; set; }
        public eDotNetBarStyle Style { get; set; }
        public bool MdiSystemItemVisible { get; set; }
        public DockSite TopDockSite { get; set; }
        public DockSite BottomDockSite { get; set; }
        public DockSite LeftDockSite { get; set; }
        public DockSite RightDockSite { get; set; }

        /// <summary>The bars, read from the definition on first use.</summary>
        public BarCollection Bars
        {
            get
            {
                LoadDefinition();
                return bars;
            }
        }

        /// <summary>While true, bar changes are not laid out; setting it false lays them out.</summary>
        public bool SuspendLayout
        {
            get { return suspended; }
            set { suspended = value; Relayout(); }
        }

        /// <summary>Gives the control the items of the named bar as its context menu.</summary>
        public void SetContextMenuEx(Control control, string name)
        {
            contextMenus[control] = name;
            if (loaded)
                ApplyContextMenu(control, name);
        }

        internal void OnItemClick(BaseItem item)
        {
            ItemClick?.Invoke(item, EventArgs.Empty);
        }

        internal void OnPopupOpen(BaseItem item)
        {
            PopupOpen?.Invoke(item, new PopupOpenEventArgs());
        }

        internal void OnBarDock(Bar bar)
        {
            BarDock?.Invoke(bar, EventArgs.Empty);
        }

        /// <summary>Puts every bar into the dock site of its side and lays the sites out.</summary>
        internal void Relayout()
        {
            if (suspended)
                return;
            Place(TopDockSite, eDockSide.Top);
            Place(BottomDockSite, eDockSide.Bottom);
            Place(LeftDockSite, eDockSide.Left);
            Place(RightDockSite, eDockSide.Right);
        }

        private void Place(DockSite site, eDockSide side)
        {
            if (site == null)
                return;
            List<Bar> mine = new List<Bar>();
            foreach (Bar b in bars)
            {
                if (b.DockSide == side)
                    mine.Add(b);
            }
            site.LayoutBars(mine);
        }

        internal void Detach(Bar bar)
        {
            bar.Manager = null;
            if (bar.Parent is DockSite)
                bar.Parent.Controls.Remove(bar);
            Relayout();
        }

        private void LoadDefinition()
        {
            if (loaded)
                return;
            loaded = true;
            if (string.IsNullOrEmpty(DefinitionName))
                return;
            Stream s = null;
            if (ParentForm != null)
            {
                Assembly a = ParentForm.GetType().Assembly;
                foreach (string r in a.GetManifestResourceNames())
                {
                    if (r == DefinitionName || r.EndsWith("." + DefinitionName))
                    {
                        s = a.GetManifestResourceStream(r);
                        break;
                    }
                }
            }
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DefinitionName);
            if (s == null && File.Exists(file))
                s = File.OpenRead(file);
            if (s == null)
                return;

            XmlDocument doc = new XmlDocument();
            using (s)
            {
                doc.Load(s);
            }
            bool was = suspended;
            suspended = true;
            List<DockContainerItem> containers = new List<DockContainerItem>();
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("bar"))
            {
                Bar b = new Bar(Attr(e, "text", ""));
                b.Name = Attr(e, "name", "");
                b.IsMenuBar = Attr(e, "menu", "false") == "true";
                b.Stretch = Attr(e, "stretch", "false") == "true";
                if (Attr(e, "layout", "") == "DockContainer")
                {
                    b.LayoutType = eLayoutType.DockContainer;
                    b.GrabHandleStyle = eGrabHandleStyle.Caption;
                }
                b.DockSide = (eDockSide)Enum.Parse(typeof(eDockSide), Attr(e, "dockside", "Top"));
                b.DockLine = int.Parse(Attr(e, "dockline", "0"));
                b.DockOffset = int.Parse(Attr(e, "dockoffset", "0"));
                b.Width = int.Parse(Attr(e, "width", "100"));
                b.Height = int.Parse(Attr(e, "height", "25"));
                b.Visible = Attr(e, "visible", "true") == "true";
                foreach (XmlElement i in e.SelectNodes("item"))
                {
                    b.Items.Add(ReadItem(i, containers));
                }
                bars.Add(b);
            }
            suspended = was;
            foreach (DockContainerItem c in containers)
            {
                ContainerLoadControl?.Invoke(c, EventArgs.Empty);
            }
            foreach (KeyValuePair<Control, string> kp in contextMenus)
            {
                ApplyContextMenu(kp.Key, kp.Value);
            }
            Relayout();
        }

        private static BaseItem ReadItem(XmlElement e, List<DockContainerItem> containers)
        {
            BaseItem item;
            switch (Attr(e, "type", "button"))
            {
                case "label":
                    item = new LabelItem();
                    break;
                case "dock":
                    item = new DockContainerItem();
                    containers.Add((DockContainerItem)item);
                    break;
                default:
                    ButtonItem b = new ButtonItem();
                    b.Checked = Attr(e, "checked", "false") == "true";
                    item = b;
                    break;
            }
            item.Name = Attr(e, "name", "");
            item.Text = Attr(e, "text", "");
            item.Tooltip = Attr(e, "tooltip", "");
            item.Visible = Attr(e, "visible", "true") == "true";
            item.BeginGroup = Attr(e, "separator", "false") == "true";
            foreach (XmlElement sub in e.SelectNodes("item"))
            {
                item.SubItems.Add(ReadItem(sub, containers));
            }
            return item;
        }

        private static string Attr(XmlElement e, string name, string otherwise)
        {
            return e.HasAttribute(name) ? e.GetAttribute(name) : otherwise;
        }

        private void ApplyContextMenu(Control control, string name)
        {
            Bar b = bars[name];
            if (b == null)
                return;
            ContextMenuStrip menu = new ContextMenuStrip();
            foreach (BaseItem i in b.Items)
            {
                menu.Items.Add(i.CreateView(true));
            }
            control.ContextMenuStrip = menu;
        }
    }

    /// <summary>The bars of a manager, by position or name.</summary>
    public class BarCollection : IEnumerable
    {
        private readonly List<Bar> list = new List<Bar>();
        private readonly DotNetBarManager manager;

        internal BarCollection(DotNetBarManager manager)
        {
            this.manager = manager;
        }

        public int Count
        {
            get { return list.Count; }
        }

        /// <summary>The bar with the given name, or null.</summary>
        public Bar this[string name]
        {
            get { return list.Find(b => b.Name == name); }
        }

        public void Add(Bar bar)
        {
            if (list.Contains(bar))
                return;
            list.Add(bar);
            bar.Manager = manager;
            manager.Relayout();
        }

        public void Remove(Bar bar)
        {
            if (list.Remove(bar))
                manager.Detach(bar);
        }

        public void CopyTo(Bar[] array)
        {
            list.CopyTo(array);
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    /// <summary>Arguments of the manager's PopupOpen event.</summary>
    public class PopupOpenEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A strip at one edge of the form that holds the docked bars of that side in lines (rows
    /// at the top and bottom, columns at the left and right). Tool bars take the lines nearest
    /// the edge, then dock containers; each kind by DockLine, and within a line by DockOffset.
    /// A row of tool bars wider than the site wraps.
    /// </summary>
    public class DockSite : Control
    {
        public byte BackgroundImageAlpha { get; set; }

        internal void LayoutBars(List<Bar> bars)
        {
            List<Bar> shown = new List<Bar>();
            foreach (Bar b in bars)
            {
                if (b.Parent != this)
                    Controls.Add(b);
                b.Dock = DockStyle.None;
                ((Control)b).Visible = b.Visible;
                if (b.Visible)
                    shown.Add(b);
            }
            foreach (Control c in Controls)
            {
                if (!bars.Contains(c as Bar))
                    c.Visible = false;
            }
            shown.Sort(delegate(Bar x, Bar y)
            {
                int c = (x.LayoutType == eLayoutType.DockContainer).CompareTo(y.LayoutType == eLayoutType.DockContainer);
                if (c == 0)
                    c = x.DockLine.CompareTo(y.DockLine);
                return c != 0 ? c : x.DockOffset.CompareTo(y.DockOffset);
            });

            bool across = Dock == DockStyle.Top || Dock == DockStyle.Bottom;
            List<List<Bar>> lines = new List<List<Bar>>();
            List<Bar> line = null;
            for (int i = 0; i < shown.Count; i++)
            {
                Bar b = shown[i];
                bool next = line == null || b.DockLine != line[0].DockLine || b.LayoutType != line[0].LayoutType;
                if (!next && across && !b.Stretch)
                {
                    int used = 0;
                    foreach (Bar o in line)
                    {
                        used += o.Stretch ? 0 : o.PreferredLineWidth;
                    }
                    next = used + b.PreferredLineWidth > ClientSize.Width;
                }
                if (next)
                {
                    line = new List<Bar>();
                    lines.Add(line);
                }
                line.Add(b);
            }

            int total = 0;
            int[] thickness = new int[lines.Count];
            for (int i = 0; i < lines.Count; i++)
            {
                foreach (Bar b in lines[i])
                {
                    thickness[i] = Math.Max(thickness[i], across ? b.PreferredLineHeight : b.PreferredLineWidth);
                }
                total += thickness[i];
            }
            // The first line sits at the edge of the form: the top, bottom, left or right.
            bool fromFar = Dock == DockStyle.Bottom || Dock == DockStyle.Right;
            int at = fromFar ? total : 0;
            for (int i = 0; i < lines.Count; i++)
            {
                if (fromFar)
                    at -= thickness[i];
                if (across)
                    LayoutRow(lines[i], at, thickness[i]);
                else
                    LayoutColumn(lines[i], at, thickness[i]);
                if (!fromFar)
                    at += thickness[i];
            }
            if (across)
                base.Height = total;
            else
                base.Width = total;
        }

        private void LayoutRow(List<Bar> row, int y, int height)
        {
            int fixedWidth = 0, stretching = 0;
            foreach (Bar b in row)
            {
                if (b.Stretch)
                    stretching++;
                else
                    fixedWidth += b.PreferredLineWidth;
            }
            int share = stretching > 0 ? Math.Max(0, ClientSize.Width - fixedWidth) / stretching : 0;
            int x = 0;
            foreach (Bar b in row)
            {
                int w = b.Stretch ? share : b.PreferredLineWidth;
                b.SetBounds(x, y, w, height);
                x += w;
            }
        }

        private void LayoutColumn(List<Bar> column, int x, int width)
        {
            int share = ClientSize.Height / column.Count;
            int y = 0;
            for (int i = 0; i < column.Count; i++)
            {
                int h = i == column.Count - 1 ? ClientSize.Height - y : share;
                column[i].SetBounds(x, y, width, h);
                y += h;
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            foreach (Control c in Controls)
            {
                Bar b = c as Bar;
                if (b != null && b.Manager != null)
                {
                    b.Manager.Relayout();
                    return;
                }
            }
        }
    }
}
