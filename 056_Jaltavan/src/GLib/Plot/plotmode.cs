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
		Bars
	}
}
