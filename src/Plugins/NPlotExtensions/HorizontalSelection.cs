using System;
using System.Drawing;

namespace NPlotExtensions
{
    /// <summary>
    /// Dragging sideways inside the plot area with one of the accepted buttons selects an x
    /// range: the box spans the whole height of the plot area, so its y range is all that is
    /// shown.
    /// </summary>
    public class HorizontalSelection : RubberBoxSelection
    {
        protected override Rectangle Band(Point a, Point b, Rectangle area)
        {
            return base.Band(new Point(a.X, area.Top), new Point(b.X, area.Bottom), area);
        }
    }
}
