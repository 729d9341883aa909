/*
 * Array helpers: Lengthen copies into a new array, and ReSize truncates or pads.
 */
using System;
using System.Collections.Generic;

namespace Jaltavan.Util
{
	public class Arrays
	{
		public static A[] Lengthen<A>(A[] src, int nwLn)
		{
			A[] nw = new A[nwLn];
			// CopyTo throws if nwLn is smaller than src.Length.
			src.CopyTo( nw, 0 );
			return nw;
		}

		public static void ReSize<A>(ref A[] src, int nwLn)
		{
			A[] nw = new A[nwLn];
			Array.Copy(src, 0, nw, 0, Math.Min(src.Length, nwLn));
			src = nw;
		}
	}
}
