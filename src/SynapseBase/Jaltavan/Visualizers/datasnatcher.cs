namespace Jaltavan.Visualizers
{
	/// <summary>
	/// A delegate used for fetching valid input data for the visualizer
	/// </summary>
	/// <returns>A data unit from wich to draw input visualizations. If null, no new visualization is drawn.</returns>
	public delegate Data.IndexedDataUnit DataSnatcher();
}
