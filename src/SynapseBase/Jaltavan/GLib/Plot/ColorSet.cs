using System.Drawing;

namespace Jaltavan.GLib.Plot
{
    /// <summary>
    /// The colours a plot gives its series, one after the other: series i gets colour i, and the
    /// colours start over when there are more series than colours. Without colours of its own the
    /// set uses those of <see cref="ColorChain"/>.
    /// </summary>
    public class ColorSet
    {
        private Color[] colors;

        public ColorSet()
        {
        }

        public ColorSet(Color[] colors)
        {
            this.colors = colors;
        }

        public Color this[int i]
        {
            get
            {
                if (colors == null || colors.Length == 0)
                    return ColorChain.Nr(i);
                return colors[i % colors.Length];
            }
        }
    }
}
