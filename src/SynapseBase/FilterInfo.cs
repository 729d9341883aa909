/*
 * Holds an ordered list of columns together with the row counts for the training, validation and
 * testing sets. Every add, insert, rename and removal passes column names through a NameServer,
 * which can hand back a different name than the one asked for, as Rename's check shows. When a
 * column object is already in the list, a copy with a new Guid is added in its place, so no object
 * appears twice. Matches refreshes the row counts from three signals, and Errors reports an empty
 * info.
 */
using System.Collections.Generic;
using System;
using Jaltavan.Core;
using Jaltavan.Util;namespace Jaltavan.Data
{
	/// <summary>
	/// Class that Holds information about the filter, that is ColumnInfo's and the number of rows that enter
	/// the filter (Training, Testing and Validation)
	/// </summary>

	public class FilterInfo : IList<ColumnInfo>, GClonable<FilterInfo>, System.Collections.IList
	{
		private List<ColumnInfo> c;
		private NameServer names;
		/// <summary>
		/// Row counts ordered training, validation, testing, and indexed by casting a SetType.
		/// </summary>
		private int[] r;

		protected FilterInfo(int training, int validation, int testing)
			{ c = new List<ColumnInfo>(); names = new NameServer(); r = new int[]{training,validation,testing}; }

		/// <summary>
		/// An info with no columns and no rows, to be filled with AddRange.
		/// </summary>
		public FilterInfo() : this(0, 0, 0) { }

		public FilterInfo(int columns, int trainingRows, int validationRows, int testingRows)
			: this(trainingRows, validationRows, testingRows)
			{ for (int n=0; n<columns; n++) c.Add(new ColumnInfo(names.GetNextName("Column ","Column "))); }

		public FilterInfo(string[] names, int trainingRows, int validationRows, int testingRows)
			: this(trainingRows, validationRows, testingRows)
			{ foreach (string s in names) c.Add(new ColumnInfo(this.names.GetNextName(s,"Column "))); }

		/// <summary>
		/// The column's old name is released before the new one is requested. The method returns
		/// false when the name server grants a different name.
		/// </summary>
		public bool Rename(int index, string newName)
		{
			ColumnInfo ci=c[index];
			RemoveAt(index);
			ci.Name=names.GetNextName(newName,"Column ");
			c.Insert(index, ci);
			return c[index].Name==newName;
		}

		public bool Contains(string item)
		{
			for (int i=0; i<c.Count; i++)
				if (c[i].Name==item) return true;
			return false;
		}

		public FilterInfo(FilterInfo info)
			{ r=(int[])info.r.Clone(); c=new List<ColumnInfo>(info.c); names=info.names.GClone(); }

		public FilterInfo GClone() { return new FilterInfo(this); }

		public int RowsIn(SetType s) { return r[(int)(byte)s]; }

		public int[] Rows {
			// Returns the live array, so a caller's writes change this info.
			get { return r; }
			set {
				if (value==null || value.Length!=3) throw new ArgumentException("must be lengt 3, you supplied "+(value==null?"null":value.Length.ToString()));
				r=value;
			}
		}

		public int TotalRows { get { return r[0]+r[1]+r[2]; } }

		public bool Set(SetType s) { return r[(byte)s]>0; }

		public string[] GetNames()
		{
			string[] ret=new string[c.Count];
			for (int i=0; i<ret.Length; i++) ret[i]=c[i].Name;
			return ret;
		}

		public string[] GetNames(params int[] idx)
		{
			string[] ret=new string[idx.Length];
			for (int i=0; i<idx.Length; i++) ret[i]=c[idx[i]].Name;
			return ret;
		}

		/// <summary>
		/// Returns null when the info is usable; CoreUnitFilter.Info passes this string to
		/// SetError.
		/// </summary>
		public string Errors { get {
			if (r[0] <= 0 && r[1] <= 0 && r[2] <= 0) return "No Data Points";
			if (c.Count == 0) return "No Features";
			return null;
		} }

		/// <summary>
		/// Each non-null signal must have as many columns as there are columns in the list, and a
		/// null signal counts as zero rows. Row counts are overwritten as the loop goes, so a
		/// mismatch at index 2 leaves indexes 0 and 1 already updated.
		/// </summary>
		public bool Matches(Signal[] signals)
		{
			if (signals==null || signals.Length!=3) return false;
			int cols=Count;
			for (int i=0; i<3; i++) {
				if (signals[i]!=null) {
					if (signals[i].Columns!=cols) return false;
					r[i]=signals[i].Rows;
				} else r[i]=0;
			}
			return true;
		}
		
		public int IndexOf(ColumnInfo item)
			{ return c.IndexOf(item); }

		// Automatically handles name changes
		public void Insert(int index, ColumnInfo item) {
			// If the object is already listed, a new ColumnInfo of the same Type with a fresh Guid
			// is inserted instead; otherwise the item's own Name is rewritten to the granted name.
			if (c.Contains(item)) c.Insert(index, new ColumnInfo(names.GetNextName(item.Name,"Column "), item.Type, Guid.NewGuid()));
			else {
				item.Name=names.GetNextName(item.Name,"Column ");
				c.Insert(index, item);
			}
		}

		public void RemoveAt(int index)
			{ names.ClearName(c[index].Name); c.RemoveAt(index); }
		
		public ColumnInfo this[int index]
		{
			get { return c[index]; }
			set {
				// Assigning the same object re-registers its name; a different object goes through
				// RemoveAt and Insert, which handle duplicate objects.
				if (c[index]==value) {
					names.ClearName(c[index].Name);
					value.Name=names.GetNextName(value.Name,"Column ");
					c[index]=value;
				} else {
					RemoveAt(index);
					Insert(index, value);
				}
			}
		}

		public void RemoveAt(params int[] indexes)
		{
			// At least one column must remain.
			if (indexes.Length>=c.Count) throw new IndexOutOfRangeException("Collection only has "+c.Count+" columns. You tried to remove "+indexes.Length+" of them.");
			for (int i=0; i<indexes.Length; i++)
				if (indexes[i]>=c.Count) throw new IndexOutOfRangeException("Collection only has "+c.Count+" columns. You tried to remove column "+indexes[i]);
			// Sorting modifies the caller's array in place, and removing from the highest index
			// down keeps the lower indexes valid; {2,0} on 4 columns removes 2, then 0.
			Array.Sort(indexes);
			for (int i=indexes.Length; --i>=0;) RemoveAt(indexes[i]);
		}

		public ColumnInfo[] ToArray() { return c.ToArray(); }

		// Note the next ones automatically handles name changes
		public void Add(ColumnInfo item) {
			if (c.Contains(item)) c.Add(new ColumnInfo(names.GetNextName(item.Name, "Column "), item.Type, Guid.NewGuid()));
			else {
				item.Name=names.GetNextName(item.Name, "Column ");
				c.Add(item);
			}
		}

		/// <summary>
		/// Resetting the name server frees every name for reuse.
		/// </summary>
		public void Clear()
			{ names.Reset(); c.Clear(); }

		public bool Contains(ColumnInfo item)
			{ return c.Contains(item); }

		public void CopyTo(ColumnInfo[] array, int arrayIndex)
			{ c.CopyTo(array,arrayIndex); }

		public int Count { get { return c.Count; } }

		public bool IsReadOnly { get { return false; } }

		public bool Remove(ColumnInfo item)
		{
			int i=c.IndexOf(item);
			if (i<0) return false;
			names.ClearName(c[i].Name);
			c.RemoveAt(i);
			return true;
		}

		// Convenient
		public void AddRange(params IEnumerable<ColumnInfo>[] items) {
			for (int i=0; i<items.Length; i++) {
				foreach( ColumnInfo item in items[i]) Add(item);
			}
		}

		// This one is unique for FilterInfo and is not handled by inheritance
		public void Move(int pos, int dest) {
			// Names are untouched because the column stays in the list; dest counts positions
			// after the removal.
			ColumnInfo tmp=c[pos];
			c.RemoveAt(pos);
			c.Insert(dest,tmp);
		}

		// IEnumerable<ColumnInfo>
		public IEnumerator<ColumnInfo> GetEnumerator() { return c.GetEnumerator(); }

		// IEnumerable
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{ return ((System.Collections.IEnumerable)c).GetEnumerator(); }
		
		// IList
		public int Add(object value)
			{ Add((ColumnInfo)value); return c.Count-1; }

		public bool Contains(object value)
			{ return Contains((ColumnInfo)value); }

		public int IndexOf(object value)
			{ return IndexOf((ColumnInfo)value); }

		public void Insert(int index, object value)
			{ Insert(index, (ColumnInfo)value); }

		public bool IsFixedSize { get { return false; } }

		public void Remove(object value)
			{ Remove((ColumnInfo)value); }

		object System.Collections.IList.this[int index] {
			get { return this[index]; }
			set { this[index]=(ColumnInfo)value; }
		}
		
		// ICollection
		public void CopyTo(Array array, int index)
		{
			for (int i=0; i<c.Count; i++)
				array.SetValue(c[i],index+i);
		}

		public bool IsSynchronized { get { return false; } }

		public object SyncRoot { get { return c; } }
		
		public static FilterInfo operator +(FilterInfo a, FilterInfo b)
		{
			FilterInfo ret=a.GClone();
			ret.AddRange(b);
			return ret;
		}
	}
}
