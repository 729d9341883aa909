/*
 * Draws any number of matrices into a rectangle on a Graphics surface.
 */
using System.Drawing;

namespace Jaltavan.GLib.Plot
{
	public interface DataPlot
	{
		void Plot(Graphics gr, Rectangle r, params Jaltavan.Maths.Matrix[] data);
	}
}
