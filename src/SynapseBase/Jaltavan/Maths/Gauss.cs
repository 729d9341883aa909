/*
 * Evaluates the normal probability density element by element on a cloned matrix, using the
 * settable mean and standard deviation.
 */
using System;
using Jaltavan.Functions;
using Jaltavan.Core;

namespace Jaltavan.Maths
{
	class Gauss : Function
	{
		static readonly double sq2π = Math.Sqrt(2*Math.PI);
		double σ = 1, μ;

		public Matrix Evaluate(Matrix m)
		{
			Matrix res = m.MClone();
			double s = (sq2π*σ);
			for (int i = res.data.Length, n=0; n < i; n++)
			{
				double x = (res.data[n] - μ)/σ;
				// With σ = 1 and μ = 0, an entry of 0 becomes 1/√(2π) ≈ 0.3989.
				res.data[n] = (Math.Exp(x*x/-2))/s;
			}
			return res;
		}
	
		public double DefaultMin
		{
			// The default range is ±2σ around zero, not around the mean.
			get { return -2*σ; }
		}

		public double DefaultMax
		{
			get { return 2*σ; }
		}

		public Version RequiredVersion
		{
			get { return new Version(3, 0); }
		}

		public string Name
		{
			get  { return "Normal"; }
		}

		public double Stdv
		{
			get { return σ; }
			set { σ = value; }
		}

		public double Mean
		{
			get { return μ; }
			set { μ = value; }
		}
	}
}
