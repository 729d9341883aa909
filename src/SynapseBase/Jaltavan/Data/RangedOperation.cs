/*
 * Maps column-operator infos onto contiguous index ranges and flattens them into per-index arrays.
 * Transform scans the operations for the largest AfterEnd, allocates an array of that length, and
 * lets Fill write each operation's Info into every slot its range covers. The jagged overload
 * repeats this row by row. Range is a start/count pair whose comparison with an int means
 * containment in the half-open interval [Start, AfterEnd), and Split and Equals rely on that
 * meaning.
 */
using System;
using System.Collections.Generic;

namespace Jaltavan.Data
{
	using ColOp = Jaltavan.Maths.InvertableColumnOperatorInfo;
	using System.Runtime.CompilerServices;

	public struct RangedOperation<T> where T : ColOp
	{
		public Range R;
		public T Info;

		public RangedOperation(int pos, T info)
		{
			R = new Range(pos);
			Info = info;
		}

		public RangedOperation(int pos, int count, T info)
		{
			R = new Range(pos, count);
			Info = info;
		}

		public RangedOperation(Range r, T info)
		{
			R = r;
			Info = info;
		}
			 
		public static T[][] Transform<Q>(RangedOperation<Q>[][] ops) where Q : T
		{
			T[][] fOps = new T[ops.Length][];
			for (int i = 0; i < ops.Length; i++)
			{
				fOps[i] = Transform(ops[i]);
			}
			return fOps;
			
		}

		public static T[] Transform<Q>(RangedOperation<Q>[] ops) where Q : T
		{
			// k ends as the largest AfterEnd, so ranges {0 +2} and {5 +1} give length 6, and slots
			// 2 to 4 keep their default value; an empty input gives an empty array.
			int k = 0;
			for (int i = 0; i < ops.Length; i++)
			{
				if (ops[i].R.AfterEnd > k)
					k = ops[i].R.AfterEnd;
			}
			T[] res = new T[k];
			for (int i = 0; i < ops.Length; i++)
			{
				// Where ranges overlap, the operation filled later wins its shared slots.
				Fill(res, ops[i]);
			}
			return res;
		}

		public static void Fill<Q>(T[] target, RangedOperation<Q> op) where Q : T
		{
			// There is no bounds check, so target must be at least AfterEnd long or the indexing
			// throws.
			for (int i = 0; i < op.R.Count; i++)
			{
				target[op.R.Start + i] = op.Info;
			}
		}

		public struct Range
		{
			public readonly int Start, Count;

			public Range(int start)
			{
				Start = start;
				Count = 1;
			}

			public Range(int start, int count)
			{
				Start = start;
				Count = count;
			}

			public Range Split(int pos, out Range tale)
			{
				// This uses the containment operator, so pos must satisfy Start <= pos < AfterEnd;
				// splitting {2 +5} at 4 returns {2 +2} with tale {4 +3}, and splitting at Start
				// gives an empty head.
				if (this == pos)
				{
					tale = new Range(pos, Start - pos + Count);
					return new Range(Start, pos - Start);
				}
				else
				{
					// The out parameter has to be assigned before the throw.
					tale = new Range();
					throw new ArgumentException("pos (" + pos + ") out of range (" + this + ")", "pos");
				}
			}

			public int AfterEnd
			{
				get { return Start + Count; }
			}

			public override int GetHashCode()
			{
				return Start ^ (Count << 4);
			}

			public override bool Equals(object obj)
			{
				// An int argument is tested for containment, not equality.
				if( obj is Range )
					return (Range)obj == this;
				else if(obj is int)
					return (int)obj == this;
				return false;
			}

			public static bool operator ==(Range a, Range b)
			{
				return a.Start == b.Start && a.Count == b.Count;
			}

			public static bool operator !=(Range a, Range b)
			{
				return !(a == b);
			}

			public static bool operator ==(Range a, int b)
			{
				// The interval is half-open: {3 +2} contains 3 and 4 but not 5.
				return (a.Start <= b) && (a.Start + a.Count > b);
			}

			public static bool operator ==(int b, Range a)
			{
				return a == b;
			}

			public static bool operator !=(Range a, int b)
			{
				return !(a == b);
			}

			public static bool operator !=(int b, Range a)
			{
				return !( a == b);
			}

			/// <summary>
			/// Adding or subtracting an int changes only Count and leaves Start fixed.
			/// </summary>
			public static Range operator +(Range a, int b)
			{
				return new Range(a.Start, a.Count + b);
			}

			public static Range operator -(Range a, int b)
			{
				return new Range(a.Start, a.Count - b);
			}

			public static Range operator +(Range a, Range b)
			{
				// The ranges must overlap or touch: {0 +3} + {3 +2} gives {0 +5}, while {0 +3} +
				// {4 +1} throws; reversed operands are swapped.
				if (a.Start <= b.Start)
				{
					if (a.AfterEnd >= b.Start)
					{
						return new Range(a.Start, Math.Max(a.AfterEnd, b.AfterEnd) - a.Start);
					}
					throw new ArgumentException("Non-ajasent Ranges (" + a + ", " + b + ")");
				}
				return b + a;
			}

			public IEnumerable<int> Indexes
			{
				get
				{
					for (int i = 0; i < Count; i++)
					{
						yield return Start + i;
					}
				}
			}

			public static int FullCount(RangedOperation<ColOp>.Range[] index)
			{
				// Reading index[0] first makes an empty array throw, and overlapping ranges are
				// counted twice.
				int ret = index[0].Count;
				for (int i = 1; i < index.Length; i++)
				    ret += index[i].Count;
				return ret;
			}

			public override string ToString()
			{
				return "Range {" + Start + " +" + Count + "}";
			}
		}
	}
}
