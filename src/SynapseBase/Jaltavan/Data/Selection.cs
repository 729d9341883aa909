using System.Collections.Generic;

namespace Jaltavan.Data
{
	/**  A simple selection that keeps a list of row ranges.*/
	public class Selection : ByIndexSelection, DataUnitSelection
	{
		public List<RowRange> Rows;

		public Selection() { Rows = new List<RowRange>(); }

		/// <summary>
		/// The list capacity is set to the row count; one range then covers every row of the set.
		/// </summary>
		public Selection(DataUnit target, SetType set)
		{
			var rows = target[set].Rows;
			Rows = new List<RowRange>(rows);
			if (rows > 0)
				Rows.Add(new RowRange(0, rows));
		}

		public bool IsEmpty { get { return Rows.Count == 0; } }

		public void Add(params RowRange[] rows) { Add((IEnumerable<RowRange>)rows); }

		/// <summary>
		/// Keeps Rows sorted and merges new ranges with overlapping or touching ones.
		/// </summary>
		public void Add(IEnumerable<RowRange> rows)
		{
			int pos;
			RowRange tmp;
			foreach (var range in rows)
			{
				if (Rows.Count == 0)
				{ //only possibility, no need too look
					Rows.Add(range);
					continue;
				}

				// Find first range with which we might have a common bond
				for (pos = 0; pos < Rows.Count && Rows[pos].AfterLast < range.Row; pos++) ;

				if (pos == Rows.Count)
				{ // New range comes after
					Rows.Add(range);
					continue;
				}

				// Strictly greater, so a range starting right at AfterLast is merged rather than
				// inserted.
				if (Rows[pos].Row > range.AfterLast)
				{ // New range comes before
					Rows.Insert(pos, range);
					continue;
				}

				// Do merge
				tmp = new RowRange {
					Row = System.Math.Min(Rows[pos].Row, range.Row),
					Count = System.Math.Max(Rows[pos].AfterLast, range.AfterLast) - System.Math.Min(Rows[pos].Row, range.Row)
				};

				Rows[pos++] = tmp; // Create initial range of merge, allocating space

				// Remove all overlapping blocks
				while (pos < Rows.Count && Rows[pos].AfterLast <= tmp.AfterLast)
					Rows.RemoveAt(pos);

				// Only the first remaining range can partly overlap, since Rows is sorted and
				// non-overlapping.
				if (pos < Rows.Count && Rows[pos].Row < tmp.AfterLast)
				{
					// partial overlap
					tmp.Count += Rows[pos].AfterLast - tmp.AfterLast;
					Rows.RemoveAt(pos);
					Rows[pos - 1] = tmp;
				}
			}
		}

		public void Remove(params RowRange[] rows) { Remove((IEnumerable<RowRange>)rows); }

		/// <summary>
		/// Cuts each given range out of Rows, possibly splitting one range in two; an empty Rows
		/// stops all further removals.
		/// </summary>
		public void Remove(IEnumerable<RowRange> rows)
		{
			foreach (var range in rows)
			{
				if (Rows.Count == 0)
					return;
				int pos;
				// Skips ranges entirely before or after the one to remove; one that ends right at
				// range.Row is also matched and then cut to the same size.
				for (pos = 0; pos < Rows.Count && (Rows[pos].AfterLast < range.Row || Rows[pos].Row >= range.AfterLast); pos++) ; // Find the first overlapping range

				if (pos == Rows.Count)
					continue;

				if (Rows[pos].Row < range.Row)
				{ // Range starts before
					// The removed range lies strictly inside; the part after it is inserted as a
					// new range first, before the original is shortened.
					if (Rows[pos].AfterLast > range.AfterLast) // big regional remove
						Rows.Insert(pos + 1, new RowRange(range.AfterLast, Rows[pos].AfterLast - range.AfterLast));
					Rows[pos] = new RowRange(Rows[pos].Row, range.Row - Rows[pos].Row); // update the Rows
					pos++;
				}
				if (pos < Rows.Count && Rows[pos].Row >= range.Row)
				{ // Range starts at or within the current range
					while (pos < Rows.Count && Rows[pos].AfterLast <= range.AfterLast) // complete enclosure remove entire range
						Rows.RemoveAt(pos);
					if (pos < Rows.Count && Rows[pos].Row < range.AfterLast) // Last Range ends within the range
						Rows[pos] = new RowRange(range.AfterLast, Rows[pos].AfterLast - range.AfterLast);// shift the start point
				}
			}
		}

		/// <summary>
		/// Sorts and joins ranges that touch end to start; overlapping ones are left as they are.
		/// </summary>
		public void Compactify()
		{
			if (Rows.Count <= 1)
				return;
			Rows.Sort();
			for (int i = 1; i < Rows.Count; i++)
				if (Rows[i - 1].AfterLast == Rows[i].Row)
				{
					Rows[i - 1] = new RowRange(Rows[i - 1].Row, Rows[i].AfterLast - Rows[i - 1].Row);
					// Steps i back so the merged range is compared with the next one again.
					Rows.RemoveAt(i--);
				}
		}

		public void Trim(int rowCount)
		{
			Compactify();
			// Removes everything from rowCount up; the count keeps AfterLast at int.MaxValue
			// without overflow.
			Remove(new RowRange(rowCount, int.MaxValue - rowCount));
		}

		/// <summary>
		/// Lists every selected row in the order of Rows, so the list is ascending only while Rows
		/// is sorted and disjoint.
		/// </summary>
		public int[] GetIndexes()
		{
			var ints = new int[Count];
			int pos = 0;
			foreach (var range in Rows)
			{
				range.ToIntArray().CopyTo(ints, pos);
				pos += range.Count;
			}
			return ints;
		}

		#region ByIndexSelection Members

		public void Clear() { Rows.Clear(); }

		public Selection Clone()
		{
			// Copies the list; RowRange is a struct, so the ranges themselves are not shared.
			return new Selection { Rows = new List<RowRange>(Rows) };
		}

		public int Count {
			get {
				int sum = 0;
				foreach (var range in Rows)
					sum += range.Count;
				return sum;
			}
		}

		#endregion
	}
}
