/*
 * Represents a run of consecutive row indexes as a start row and a count, and turns sorted index
 * lists into such runs. Split divides a run, and CompareTo orders runs by start row, putting the
 * longer run first on ties.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Jaltavan.Data
{
	public struct RowRange : IComparable<RowRange>
	{
		public int Row;
		public int Count;

		public RowRange(int row, int count)
		{
			Row = row;
			Count = count;
		}

		/// <summary>
		/// Exclusive end: Row 3 with Count 2 gives 5.
		/// </summary>
		public int AfterLast { get { return Row + Count; } }

		public int[] ToIntArray()
		{
			var values = new int[Count];
			for (int i = 0; i < Count; i++)
				values[i] = Row + i;
			return values;
		}

		/// <summary>
		/// start is relative to Row, count is absolute, and neither is bounds-checked.
		/// </summary>
		public RowRange this[int start, int count]
		{
			get { return new RowRange(Row + start, count); }
		}

		/// <summary>
		/// Splits at an absolute row: {10,5} split at 12 gives head {10,2} and tail {12,3}.
		/// </summary>
		public void Split(int firstTailRow, out RowRange head, out RowRange tail)
		{
			head = new RowRange(Row, firstTailRow - Row);
			tail = new RowRange(firstTailRow, Count - head.Count);
		}

		public void Split(out RowRange head, int headCount, out RowRange tail)
		{
			head = new RowRange(Row, headCount);
			tail = new RowRange(Row + headCount, Count - head.Count);
		}

		public static List<RowRange> From(int[] SortedSelectionIndexes)
		{
			List<RowRange> ranges = new List<RowRange>();
			int count;
			for (int i = 0; i < SortedSelectionIndexes.Length; i += count)
			{
				// Grows the run while each index is one more than the previous: {1,2,3,7} gives
				// {1,3} and {7,1}, and a repeated index starts a new run.
				for (count = 1;
					i + count < SortedSelectionIndexes.Length &&
					SortedSelectionIndexes[i + count - 1] == SortedSelectionIndexes[i + count] - 1;
					count++)
					;
				ranges.Add(new RowRange(SortedSelectionIndexes[i], count));
			}
			return ranges;
		}

		public static List<RowRange> From(IList<int> SortedSelectionIndexes)
		{
			List<RowRange> ranges = new List<RowRange>();
			int count;
			for (int i = 0; i < SortedSelectionIndexes.Count; i += count)
			{
				for (count = 1;
					i + count < SortedSelectionIndexes.Count &&
					SortedSelectionIndexes[i + count - 1] == SortedSelectionIndexes[i + count] - 1;
					count++)
					;
				ranges.Add(new RowRange(SortedSelectionIndexes[i], count));
			}
			return ranges;
		}

		public int CompareTo(RowRange other)
		{
			int relPos = Row - other.Row;
			// On equal starts the larger Count sorts first.
			return relPos != 0 ? relPos : other.Count - Count;
		}

		public bool Equals(RowRange other)
		{
			return Row == other.Row && Count == other.Count;
		}
	}
}
