using Jaltavan.Core;

namespace Jaltavan.Synapse.Preprocess
{
	/// <summary>
	/// Receives the visualizer picked in the SplashSelector.
	/// </summary>
	public delegate void SplashCallBack(UnitVisualizer visualizer);
}
