namespace Jaltavan.GLib.Plot
{
	/// <summary>
	/// Plot styles, stored as a byte.
	/// </summary>
	public enum PlotMode : byte
	{
		Line,
		Scatter,
		ScatterLine,
		Spline,
		Bars,
		// The names the plotter uses for the first, third and fourth styles.
		Lines = Line,
		LinesAndScatter = ScatterLine,
		Lines_Spline = Spline,
		// A polyline through the points.
		Poly = Line
	}
}
