/*
 * A mutable complex number with public real and imaginary parts, a magnitude and a unit-circle
 * constructor. Every operator returns a new instance; the int and double overloads of + and -
 * change only the real part, while * and / by a scalar affect both parts.
 */
using System;

namespace Jaltavan.Maths
{
	public class Complex
	{
		private double re;
		private double im;
		public double Re
		{
			get { return re; }
			set { re = value; }
		}
		public double Im
		{
			get { return im; }
			set { im = value; }
		}
		public double Magnitude
		{
			get { return Math.Sqrt(Math.Pow(re, 2) + Math.Pow(im, 2)); }
		}
		public Complex(double re, double im)
		{
			this.re = re;
			this.im = im;
		}
		/// <summary>
		/// Builds the unit complex number at angle theta in radians; theta = 0 gives (1, 0).
		/// </summary>
		public Complex(double theta)
		{
			re = Math.Cos(theta);
			im = Math.Sin(theta);
		}
		public static Complex operator -(Complex a, Complex b)
		{
			return new Complex(a.Re - b.Re, a.Im - b.Im);
		}
		public static Complex operator -(Complex a, int b)
		{
			return new Complex(a.Re - b, a.Im);
		}

		public static Complex operator +(Complex a, Complex b)
		{
			return new Complex(a.Re + b.Re, a.Im + b.Im);
		}
		public static Complex operator +(Complex a, int b)
		{
			return new Complex(a.Re + b, a.Im);
		}
		// implementation of Robert L. Smith's algorithm with overflow supression
		public static Complex operator /(Complex a, Complex b)
		{
			double outRe, outIm;
			// Dividing through by the larger part of b avoids squaring both parts of b. Example:
			// (1+2i)/(3+4i) takes the else branch with ratio 4/3 and denom 25/3, giving 0.44 +
			// 0.08i. Dividing by 0+0i yields NaN parts rather than an exception.
			if (Math.Abs(b.Re) < Math.Abs(b.Im))
			{
				double ratio = b.Re / b.Im;
				double denom = b.Im * (1 + ratio * ratio);
				outRe = (a.Re * ratio + a.Im) / denom;
				outIm = (a.Im * ratio - a.Re) / denom;
			}
			else
			{
				double ratio = b.Im / b.Re;
				double denom = b.Re * (1 + ratio * ratio);
				outRe = (a.Re + a.Im * ratio) / denom;
				outIm = (a.Im - a.Re * ratio) / denom;
			}
			return new Complex(outRe, outIm);
		}
		public static Complex operator /(Complex a, int b)
		{
			// Scalars are wrapped as (b, 0) and go through the same division.
			return a / new Complex((double)b, 0);
		}
		public static Complex operator /(Complex a, double b)
		{
			return a / new Complex(b, 0);
		}
		public static Complex operator *(Complex a, Complex b)
		{
			return new Complex(
				a.Re * b.Re - a.Im * b.Im,
				a.Re * b.Im + a.Im * b.Re
				);
		}
		public static Complex operator *(Complex a, int b)
		{
			return new Complex(
				a.Re * b,
				a.Im * b
				);
		}
		public static Complex operator *(int b, Complex a)
		{
			return a * b;
		}

		public override string ToString()
		{
			// Doubles are formatted with the current culture.
			return "(" + Re + ", " + Im + ")";
		}
	}
}
