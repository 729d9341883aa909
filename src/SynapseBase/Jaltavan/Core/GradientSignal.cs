/*
 * Extends Signal so a data matrix travels with a gradient matrix, which can be read and replaced.
 */
using Jaltavan.Maths;

namespace Jaltavan.Core
{
	public class GradientSignal : Signal
	{
		Matrix gradient;

		public GradientSignal(Matrix data, Matrix gradient):
			base(data)
		{
			this.gradient = gradient;
		}

		public Matrix Gradient
		{
			get
			{
				return gradient;
			}
			set
			{
				this.gradient = value;
			}
		}
	}
}
