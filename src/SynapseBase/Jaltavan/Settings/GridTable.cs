/*
 * Builds a three-column settings grid: a fixed 10 pixel margin, a name column and an editor
 * column, sized by a percent split the user can drag. Callers construct it with row counts and a
 * delegate that makes one editor per Setting. They then call SetCategory and SetSetting in display
 * order, each filling the next row, and CreateFooter for the last row. lmap links each name label
 * to its editor, so clicking a label or focusing an editor highlights that label and raises
 * SelectionChanged. ColumnWidthChanged reports a dragged split.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Jaltavan.Core;

namespace Jaltavan.Settings
{
    public class GridTable : TableLayoutPanel
    {
        /// <summary>
        /// Called once in each SetSetting call to build the editor control shown beside that
        /// setting's name.
        /// </summary>
        public delegate Control GetSettingControl(Setting element);

        /// <summary>
        /// Raised after a drag changes the split; the Point holds the name and editor column
        /// percents as X and Y.
        /// </summary>
        public event SomeEventHandler<GridTable, Point> ColumnWidthChanged;
        public event SingleEventHandler<Setting> SelectionChanged;

        private int numCategory = 0;
        private int numSettings = 0;
        private GetSettingControl settingRetriever;
        /// <summary>
        /// Percent widths of the name column (X) and editor column (Y).
        /// </summary>
        private Point colPercents = new Point(50, 50);
        /// <summary>
        /// The first editor added. Its left edge marks the column boundary and its width gives the
        /// grid width. It stays null until the first SetSetting, and until then the splitter does
        /// nothing.
        /// </summary>
        private Control refCtrl;
        private bool dragging = false;
        /// <summary>
        /// Rows filled so far by categories and by settings; together they give the next free row.
        /// </summary>
        private int catcount;
        private int setcount;
        private Dictionary<Label, Control> lmap;

        public GridTable(int numCategory, int numSettings, GetSettingControl settingRetriever, Point colPercents) : base()
        {
            // User painting, painting everything in WM_PAINT and double buffering reduce flicker
            // while rows redraw.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);

            Width = 10;
            Height = 10;
            SuspendLayout();
            this.settingRetriever = settingRetriever;
            this.numCategory = numCategory;
            this.numSettings = numSettings;
            this.colPercents = colPercents;
            this.lmap = new Dictionary<Label, Control>();

            this.AutoScroll = true;
            Scroll += new ScrollEventHandler(tlp_Scroll);
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // Column 0 is a fixed 10 pixel margin, and columns 1 and 2 share the rest by
            // percentage.
            ColumnCount = 3;
            ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 10));
            ColumnStyles.Add(new ColumnStyle(SizeType.Percent, colPercents.X));
            ColumnStyles.Add(new ColumnStyle(SizeType.Percent, colPercents.Y));
            Padding = new Padding(0);
            Margin = new Padding(0);
            // One row for each category and each setting, plus a last row for the footer.
            RowCount = numCategory + numSettings + 1;
            BackColor = SystemColors.ControlLight;
            for (int i = 0; i < RowCount; i++)
            {
                RowStyles.Add(new RowStyle(SizeType.Absolute, 20));
            }

            // One panel fills column 0 in every row except the footer row, so the margin has a
            // single background.
            Panel p = new Panel();
            p.Padding = new Padding(0);
            p.Margin = new Padding(0);
            p.BackColor = SystemColors.ControlLight;
            Controls.Add(p, 0, 0);
            SetRowSpan(p, RowCount - 1);
            SetColumnSpan(p, 1);
            p.Dock = DockStyle.Fill;

            Resize += new EventHandler(p_Resize);
            ResumeLayout();
        }

        void p_Resize(object sender, EventArgs e)
        {
            Console.WriteLine(e);
            int i = Width;
            UpdateStyles();
        }
        public Point ColPercents
        {
            // Updates both percent column styles at once but does not raise ColumnWidthChanged;
            // OnMouseUp raises it after a drag.
            set
            {
                colPercents = value;
                ColumnStyles[1].Width = colPercents.X;
                ColumnStyles[2].Width = colPercents.Y;
            }

            get
            {
                return colPercents;
            }
        }

        protected void OnColumnWidthChanged()
        {
            if (ColumnWidthChanged != null)
            {
                // Exceptions thrown by handlers are caught and ignored.
                try
                {
                    ColumnWidthChanged(this, colPercents);
                }
                catch
                {
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The cursor changes only once a reference editor exists, and shows a split while over
            // the boundary strip or during a drag.
            if (refCtrl != null)
            {
                if (MSplitPos(e) || dragging)
                {
                    Cursor.Current = Cursors.VSplit;
                }
                else
                {
                    Cursor.Current = Cursors.Arrow;
                }
            }
            base.OnMouseMove(e);
        }

        private bool MSplitPos(MouseEventArgs e)
        {
            // True only when X is one or two pixels left of the reference editor's left edge. Both
            // positions are in this table's coordinates.
            if (e.X > refCtrl.Location.X - 3 && e.X < refCtrl.Location.X)
            {
                return true;
            }
            return false;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (refCtrl != null && MSplitPos(e))
            {
                dragging = true;
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Takes the reference editor's width as the editor column's share, so the total width is
        /// width / (Y/100), scaled by the column's percent. Column 0 uses X and any other column
        /// uses Y. Example: with width 100 and percents (40, 60), the total is 166.67, so column 0
        /// gives 66 and column 1 gives 100.
        /// </summary>
        private int Gcw(int column)
        {
            double p = column < 1 ? colPercents.X / 100d : colPercents.Y / 100d;
            double tw = refCtrl.Width / (colPercents.Y / 100d);
            double cw = p * tw;

            return (int)cw;
        }

        /// <summary>
        /// A release inside both columns' span sets the split from the release position. Continuing
        /// the example, with the boundary at 80 and a release at 100: the span is 14 to 180,
        /// selectionX is 86 and sPerc is 86/166 ≈ 0.518, giving (51, 48). Both values are
        /// truncated, so the sum can fall below 100.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (dragging)
            {
                try
                {
                    int splitter = refCtrl.Location.X;
                    int mx = e.X;

                    int wl = Gcw(0);
                    int wr = Gcw(1);

                    if (mx > splitter - wl && mx < splitter + wr)
                    {
                        int selectionX = mx - (splitter - wl);
                        double sPerc = (double)selectionX / (double)(wl + wr);
                        ColPercents = new Point((int)(100 * sPerc), (int)(100 * (1 - sPerc)));
                        OnColumnWidthChanged();
                    }
                }
                catch
                {
                    // Any error while recomputing resets the split to even halves.
                    ColPercents = new Point(50, 50);
                }
            }
            // The drag ends on every release, even one outside the span.
            dragging = false;
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Fills the next row with a bold header panel across the name and editor columns and
        /// shrinks that row to 17 pixels. The row index must stay below RowCount.
        /// </summary>
        public void SetCategory(string category)
        {
            Panel p = new Panel();
            p.Padding = new Padding(2);
            RowStyles[setcount + catcount].Height = 17;
            p.Margin = new Padding(0);
            p.BackColor = SystemColors.ControlLight;
            Controls.Add(p, 1, setcount + catcount);
            SetColumnSpan(p, 2);
            SetRowSpan(p, 1);

            Label l = new Label();
            l.AutoSize = true;
            l.AutoEllipsis = true;
            l.Text = category;
            l.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
            p.Controls.Add(l);
            catcount++;
        }

        /// <summary>
        /// Puts a white panel across all three columns of the last row. That row stays free as long
        /// as the calls to SetCategory and SetSetting match the counts given to the constructor.
        /// </summary>
        public void CreateFooter()
        {
            Panel p = new Panel();
            p.BackColor = Color.White;
            p.Padding = new Padding(2);
            p.Margin = new Padding(0);
            p.Dock = DockStyle.Fill;
            p.Height = 20;
            Controls.Add(p, 0, RowCount-1);
            SetColumnSpan(p, 3);
            SetRowSpan(p, 1);
        }

        /// <summary>
        /// Fills the next row with the setting's name label in column 1 and the control from
        /// settingRetriever in column 2. It tags the label with the setting and records the pair in
        /// lmap.
        /// </summary>
        public void SetSetting(Setting setting)
        {
            Label l = new Label();
            Control c = settingRetriever(setting);
            l.Text = setting.Name;
            l.Margin = new Padding(1);
            l.Padding = new Padding(0);
            l.AutoEllipsis = true;
            l.Dock = DockStyle.Fill;
            l.BackColor = Color.White;
            l.BorderStyle = BorderStyle.None;
            l.Height = 20;
            l.AutoSize = false;
            l.Click += new EventHandler(l_Click);
            l.PreviewKeyDown += new PreviewKeyDownEventHandler(l_PreviewKeyDown);
            l.Tag = setting;

            // Double-click cycling is wired only for CyclableControl editors, so l_DoubleClick can
            // rely on its cast.
            if(c is CyclableControl)
            {
                l.DoubleClick += new EventHandler(l_DoubleClick);
            }

            Controls.Add(l, 1, setcount+catcount);
            c.MinimumSize = new Size(18, 18);
            c.Margin = new Padding(1);
            c.Padding = new Padding(0);
            c.Dock = DockStyle.Fill;
            c.Height = 18;
            // Focusing the editor highlights its label through t_GotFocus.
            c.GotFocus += new EventHandler(t_GotFocus);
            if (refCtrl == null)
            {
                refCtrl = c;
            }
            Controls.Add(c, 2, setcount + catcount);
            setcount++;
            lmap[l] = c;
        }

        void l_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            Label l = sender as Label;
            Control c = lmap[l];
            Dictionary<Label, Control>.Enumerator i = lmap.GetEnumerator();

            if (i.MoveNext())
            {
                KeyValuePair<Label, Control> p = lmap.GetEnumerator().Current;
            }
        }

        void t_GotFocus(object sender, EventArgs e)
        {
            // Walks every label, darkening the one whose editor took focus and raising
            // SelectionChanged with its setting, and whitening the rest. With no match nothing is
            // raised.
            if (sender is Control)
            {
                Control cnt = sender as Control;
                foreach (Label l in lmap.Keys)
                {
                    if (lmap[l] == cnt)
                    {
                        l.BackColor = Color.DarkGray;
                        OnSelectionChanged(l.Tag is Setting ? l.Tag as Setting : null);
                    }
                    else
                    {
                        l.BackColor = Color.White;
                    }
                }
            }
        }

        private void OnSelectionChanged(Setting setting)
        {
            if (SelectionChanged != null)
            {
                try
                {
                    SelectionChanged(setting);
                }
                catch
                {
                }
            }
        }

        void l_DoubleClick(object sender, EventArgs e)
        {
            if (lmap.ContainsKey(sender as Label))
            {
                CyclableControl cControl = lmap[sender as Label] as CyclableControl;
                cControl.Cycle();
            }

        }

        void l_Click(object sender, EventArgs e)
        {
            // Clicking a name moves focus to its editor, darkens that label, whitens the others
            // and raises SelectionChanged with the tagged setting.
            if (lmap.ContainsKey(sender as Label))
            {
                lmap[sender as Label].Focus();
                foreach (Label l in lmap.Keys)
                {
                    if (sender == (l as Object))
                    {
                        l.BackColor = Color.DarkGray;
                        OnSelectionChanged(l.Tag as Setting);
                    }
                    else
                    {
                        l.BackColor = Color.White;
                    }
                }
            }
        }

        private void tlp_Scroll(object sender, ScrollEventArgs e)
        {
            // Repaints the whole table on scroll so rows redraw at their new positions.
            TableLayoutPanel p = sender as TableLayoutPanel;
            p.Refresh();
        }
    }
}
