using System.Collections.Generic;
using System.Drawing;

namespace Jaltavan.GLib.Plot
{
    /// <summary>
    /// The points of a plotted line, in order.
    /// </summary>
    public class PointCollection : List<Point>
    {
        public Point[] ToPointArray()
        {
            return ToArray();
        }
    }
}
