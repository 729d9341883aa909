namespace Jaltavan.Functions {

	/// <summary>
	/// A mother wavelet: a smooth, localised function that a wavelet layer translates and scales
	/// into its daughter wavelets. Training needs its derivative, so it is differentiable.
	/// </summary>
	public interface Wavelet : DifferentiableFunction {
	}

}
