using Jaltavan.Core;

namespace Jaltavan.Plugins
{
	/// <summary>
	/// A signal source that can dither one of its output features, scaling it by (1 + level),
	/// so an analysis can see how the network's outputs respond to that input.
	/// </summary>
	public interface Ditherer : SignalEmitter
	{
		/// <summary>
		/// Dithers the given output feature with the given level from the next signal on.
		/// </summary>
		void Dither(double level, int feature);

		/// <summary>
		/// Stops dithering.
		/// </summary>
		void ResetDither();
	}
}
