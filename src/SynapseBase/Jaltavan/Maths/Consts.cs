/*
 * Holds shared math constants; Sqrt2PI is computed from Math.PI, not from PI.
 */
using System;

namespace Jaltavan.Maths
{
	public static class Consts
	{
		public const double PI = 3.14159265; // Math.PI
		public readonly static double Sqrt2PI = Math.Sqrt(2 * Math.PI);
	}
}
