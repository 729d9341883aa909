using System;
using System.Collections.Generic;
using Jaltavan.Util;

namespace Jaltavan.Maths
{
	/// <summary>
	///Extantion class for the int type providing static valuemanipulations useable in numeral computations
	/// </summary>
	public class Integer
	{

		/// <summary>
		/// Creates an Intarray Sized (default) count containing incremental values starting at from (default) 
		/// </summary>
		public static int[] Array(int count)
		{
			// Gives 0 to count-1, for example Array(3) gives {0, 1, 2}.
			return Array(0, 1, count);
		}

		/// <summary>
		/// Creates an Intarray Sized (default) count containing incremental values starting at from (default) 
		/// </summary>
		public static int[] Array(int from, int count)
		{
			return Array(from, 1, count);
		}

		/// <summary>
		/// Creates an Intarray Sized (default) count containing incremental values starting at from (default) 
		/// </summary>
		public static int[] Array(int from, int step, int count)
		{
			// Length is count / step with integer division, for example Array(5, 2, 7) gives {5,
			// 7, 9}. A step of zero throws.
			int[] a = new int[count / step];

			for (int i = 0; i < a.Length; from += step, i++)
				a[i] = from;
			
			return a;
		}

		public string Pad(int num, int high)
		{
			string s = num.ToString();
			// Pads to the digit count of high, for example Pad(7, 250) gives "007". More digits in
			// num than in high makes a negative length, which throws.
			return (new String('0', 1 + (int)Math.Log10(high) - s.Length)) + s; 
		}

		/// <summary>
		/// Encodes a string from the passed int array.
		/// </summary>
		public static string Encode(bool matlabStyle, params int[] values)
		{
			return Encode(values, matlabStyle);
		}

		/// <summary>
		/// Encodes a string from the passed int array.
		/// </summary>
		public static string Encode(IList<int> array, bool matlabStyle)
		{
			string sep = matlabStyle ? " " : ", ";
			// Two slots per value plus both brackets. The last separator slot stays null, which
			// Concat treats as empty. {1, 2} gives "{1, 2}" or "[1 2]"; an empty list gives "{}"
			// or "[]".
			string[] parts = new string[array.Count * 2 + 2];
			parts[0] = matlabStyle ? "[" : "{";
			for (int i = 0; i < array.Count; i++)
			{
				parts[1 + (i * 2)] = array[i].ToString();
				if (i < array.Count - 1)
					parts[(i * 2) + 2] = sep;
			}
			parts[parts.Length - 1] = matlabStyle ? "]" : "}";
			return String.Concat(parts);
		}

		/// <summary>
		/// Decodes an int array string such as "{1, 5, 7, 12}" or "1 3 6 14".
		/// </summary>
		public static int[] Decode(string encodedArray)
		{
			if (encodedArray == null)
				return new int[]{};
			// Brackets, commas and spaces all separate values, so both Encode styles decode.
			string[] vals = Strings.Cleanse(encodedArray.Split('[', '{', ',', ' ', '}', ']')).ToArray();

			int[] a = new Int32[vals.Length];
			for (int j = 0, i; j < vals.Length; j++)
				if (TryParse(vals[j], out i)) a[j] = i;
				else throw new ArgumentException("Unable to parse string. Try something like \"{1, 5, 7, 12}\" or at least \"1 3 6 14\".");

			return a;
		}

		/// <summary>
		/// Decodes an int array string such as "{1, 5, 7, 12}" or "1 3 6 14".
		/// </summary>
		public static bool TryParse(string encodedArray, out int[] array)
		{
			// A null string counts as a valid empty array. On false, the array keeps the values
			// parsed so far, with zeros after them.
			if(encodedArray == null)
			{ array = new int[] { }; return true; }
			string[] vals = Strings.Cleanse(encodedArray.Split('[', '{', ',', ' ', '}', ']')).ToArray();

			array = new Int32[vals.Length];
			for (int j = 0, i; j < vals.Length; j++)
				if (TryParse(vals[j], out i)) array[j] = i; 
				else return false;

			return true;
		}

		public static bool TryParse(string intAsString, out int i)
		{
			i = 0;
			// int.Parse follows the current culture.
			try { i = int.Parse(intAsString); return true; }
			catch { return false; }
		}
	}

	
}
