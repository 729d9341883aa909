// A stand-in for NPlot written for this build: the mouse interactions of the plot control
// (panning, zooming to a dragged box, stretching an axis) and its right-click menu, written from
// how the project's plots use them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace NPlot.Windows
{
    public partial class PlotSurface2D
    {
        /// <summary>
        /// The mouse interactions a plot control can be given.
        /// </summary>
        public class Interactions
        {
            /// <summary>
            /// Something the mouse does on a plot. Each handler returns true when it changed the
            /// axes.
            /// </summary>
            public abstract class Interaction
            {
                public virtual bool DoMouseDown(MouseEventArgs e, PlotSurface2D ps)
                {
                    return false;
                }

                public virtual bool DoMouseMove(MouseEventArgs e, PlotSurface2D ps)
                {
                    return false;
                }

                public virtual bool DoMouseUp(MouseEventArgs e, PlotSurface2D ps)
                {
                    return false;
                }

                /// <summary>
                /// Draws over the plot, such as the box being dragged.
                /// </summary>
                public virtual void DoPaint(Graphics g, PlotSurface2D ps)
                {
                }
            }

            /// <summary>
            /// Dragging with the left button inside the plot area moves the x range.
            /// </summary>
            public class HorizontalDrag : Interaction
            {
                private bool dragging;
                private int start;
                private double lo, hi;

                public override bool DoMouseDown(MouseEventArgs e, PlotSurface2D ps)
                {
                    dragging = e.Button == MouseButtons.Left && ps.XAxis1 != null && ps.PlotArea.Contains(e.Location);
                    if (dragging)
                    {
                        start = e.X;
                        ps.XAxis1.Span(out lo, out hi);
                    }
                    return false;
                }

                public override bool DoMouseMove(MouseEventArgs e, PlotSurface2D ps)
                {
                    if (!dragging || ps.XAxis1 == null)
                        return false;
                    double d = (e.X - start) / (double)Math.Max(1, ps.PlotArea.Width) * (hi - lo);
                    ps.XAxis1.SetSpan(lo - d, hi - d);
                    return true;
                }

                public override bool DoMouseUp(MouseEventArgs e, PlotSurface2D ps)
                {
                    dragging = false;
                    return false;
                }
            }

            /// <summary>
            /// Dragging with the left button inside the plot area moves the y range.
            /// </summary>
            public class VerticalDrag : Interaction
            {
                private bool dragging;
                private int start;
                private double lo, hi;

                public override bool DoMouseDown(MouseEventArgs e, PlotSurface2D ps)
                {
                    dragging = e.Button == MouseButtons.Left && ps.YAxis1 != null && ps.PlotArea.Contains(e.Location);
                    if (dragging)
                    {
                        start = e.Y;
                        ps.YAxis1.Span(out lo, out hi);
                    }
                    return false;
                }

                public override bool DoMouseMove(MouseEventArgs e, PlotSurface2D ps)
                {
                    if (!dragging || ps.YAxis1 == null)
                        return false;
                    double d = (e.Y - start) / (double)Math.Max(1, ps.PlotArea.Height) * (hi - lo);
                    ps.YAxis1.SetSpan(lo + d, hi + d);
                    return true;
                }

                public override bool DoMouseUp(MouseEventArgs e, PlotSurface2D ps)
                {
                    dragging = false;
                    return false;
                }
            }

            /// <summary>
            /// Dragging a box with the left button inside the plot area zooms to the box.
            /// </summary>
            public class RubberBandSelection : Interaction
            {
                private bool selecting;
                private Point start, end;

                /// <summary>
                /// Whether pressing this button starts a box.
                /// </summary>
                protected virtual bool Accepts(MouseButtons button)
                {
                    return button == MouseButtons.Left;
                }

                /// <summary>
                /// The box between the two corners, inside the plot area.
                /// </summary>
                protected virtual Rectangle Band(Point a, Point b, Rectangle area)
                {
                    Rectangle r = Rectangle.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
                    return Rectangle.Intersect(r, area);
                }

                /// <summary>
                /// Acts on the finished box; returns true when the axes changed. Zooms to a box
                /// of more than a few pixels each way.
                /// </summary>
                protected virtual bool Select(Rectangle band, PlotSurface2D ps)
                {
                    if (band.Width < 4 || band.Height < 4 || ps.XAxis1 == null || ps.YAxis1 == null)
                        return false;
                    double x0 = ps.PixelToWorldX(band.Left), x1 = ps.PixelToWorldX(band.Right);
                    double y0 = ps.PixelToWorldY(band.Bottom), y1 = ps.PixelToWorldY(band.Top);
                    ps.XAxis1.WorldMin = x0;
                    ps.XAxis1.WorldMax = x1;
                    ps.YAxis1.WorldMin = y0;
                    ps.YAxis1.WorldMax = y1;
                    return true;
                }

                public override bool DoMouseDown(MouseEventArgs e, PlotSurface2D ps)
                {
                    selecting = Accepts(e.Button) && ps.PlotArea.Contains(e.Location);
                    start = end = e.Location;
                    return false;
                }

                public override bool DoMouseMove(MouseEventArgs e, PlotSurface2D ps)
                {
                    if (selecting)
                    {
                        end = e.Location;
                        ps.Invalidate();
                    }
                    return false;
                }

                public override bool DoMouseUp(MouseEventArgs e, PlotSurface2D ps)
                {
                    if (!selecting)
                        return false;
                    selecting = false;
                    ps.Invalidate();
                    return Select(Band(start, e.Location, ps.PlotArea), ps);
                }

                public override void DoPaint(Graphics g, PlotSurface2D ps)
                {
                    if (!selecting)
                        return;
                    using (Pen pen = new Pen(Color.Gray))
                    {
                        pen.DashStyle = DashStyle.Dash;
                        g.DrawRectangle(pen, Band(start, end, ps.PlotArea));
                    }
                }
            }

            /// <summary>
            /// Dragging along an axis, outside the plot area, stretches that axis about its
            /// middle: right or up zooms in, left or down out. With all set, both axes stretch.
            /// </summary>
            public class AxisDrag : Interaction
            {
                private readonly bool all;
                private bool onX, onY;
                private Point last;

                public AxisDrag(bool all)
                {
                    this.all = all;
                }

                public override bool DoMouseDown(MouseEventArgs e, PlotSurface2D ps)
                {
                    Rectangle a = ps.PlotArea;
                    onX = e.Button == MouseButtons.Left && e.Y > a.Bottom && e.X >= a.Left && e.X <= a.Right;
                    onY = e.Button == MouseButtons.Left && e.X < a.Left && e.Y >= a.Top && e.Y <= a.Bottom;
                    if (all && (onX || onY))
                        onX = onY = true;
                    last = e.Location;
                    return false;
                }

                public override bool DoMouseMove(MouseEventArgs e, PlotSurface2D ps)
                {
                    if (!onX && !onY)
                        return false;
                    int d = e.X - last.X + last.Y - e.Y;
                    last = e.Location;
                    if (d == 0)
                        return false;
                    double f = Math.Exp(-d / 100.0);
                    if (onX && ps.XAxis1 != null)
                        Stretch(ps.XAxis1, f);
                    if (onY && ps.YAxis1 != null)
                        Stretch(ps.YAxis1, f);
                    return true;
                }

                public override bool DoMouseUp(MouseEventArgs e, PlotSurface2D ps)
                {
                    onX = onY = false;
                    return false;
                }

                private static void Stretch(Axis axis, double f)
                {
                    double lo, hi;
                    axis.Span(out lo, out hi);
                    double c = (lo + hi) / 2, h = (hi - lo) / 2 * f;
                    axis.SetSpan(c - h, c + h);
                }
            }
        }

        /// <summary>
        /// The right-click menu of a plot control: original dimensions, copy the picture, copy
        /// the data, print, show coordinates.
        /// </summary>
        public class PlotContextMenu
        {
            private readonly ContextMenuStrip strip = new ContextMenuStrip();
            private List<ToolStripItem> menuItems;
            private readonly ToolStripMenuItem coordinates;
            internal PlotSurface2D PlotSurface;

            public PlotContextMenu()
            {
                coordinates = new ToolStripMenuItem("Show Coordinates", null, delegate { PlotSurface.ShowCoordinates = !PlotSurface.ShowCoordinates; });
                SetMenuItems(new List<ToolStripItem>
                {
                    new ToolStripMenuItem("Original Dimensions", null, delegate { PlotSurface.OriginalDimensions(); }),
                    new ToolStripSeparator(),
                    new ToolStripMenuItem("Copy To Clipboard", null, delegate { PlotSurface.CopyToClipboard(); }),
                    new ToolStripMenuItem("Copy Data To Clipboard", null, delegate { PlotSurface.CopyDataToClipboard(); }),
                    new ToolStripSeparator(),
                    new ToolStripMenuItem("Print...", null, delegate { Print(); }),
                    coordinates
                });
            }

            private void Print()
            {
                try
                {
                    PlotSurface.Print(true);
                }
                catch (Exception e)
                {
                    MessageBox.Show("Printing Failed." + Environment.NewLine + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            /// <summary>
            /// The entries of the menu; after changing the list, pass it to SetMenuItems.
            /// </summary>
            public List<ToolStripItem> MenuItems
            {
                get { return menuItems; }
            }

            /// <summary>
            /// Makes the menu show the given entries.
            /// </summary>
            public void SetMenuItems(List<ToolStripItem> items)
            {
                menuItems = items;
                strip.Items.Clear();
                foreach (ToolStripItem item in items)
                    strip.Items.Add(item);
            }

            /// <summary>
            /// Opens the menu at a point of the plot control.
            /// </summary>
            internal void Show(PlotSurface2D ps, Point at)
            {
                PlotSurface = ps;
                coordinates.Checked = ps.ShowCoordinates;
                strip.Show(ps, at);
            }
        }
    }
}
