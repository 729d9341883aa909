/*
 * Tracks per-column state keyed by ColumnInfo, with a fallback DefaultState for columns that have
 * no entry of their own: a boolean selection and a generic variant holding any struct value. Both
 * build their map from a FilterInfo plus an index list, bool array or column collection, then
 * answer queries by walking a FilterInfo in column order. Reading a column through the indexer
 * stores DefaultState for it, so later changes to DefaultState no longer reach that column.
 * Changes made through the setter, Clear and Invert raise SelectionChanged.
 */
using System.Collections.Generic;
using System;
using Jaltavan.Core;
using Jaltavan.Maths;
using System.Runtime.CompilerServices;namespace Jaltavan.Data
{
	public class ColumnSelection : GClonable<ColumnSelection>
	{
		public event SingleEventHandler<ColumnSelection> SelectionChanged;
		public bool DefaultState;
		private Dictionary<ColumnInfo, bool> dick;

		public ColumnSelection(bool defaultState)
			{ DefaultState=defaultState; dick=new Dictionary<ColumnInfo,bool>(); }

		/// <summary>
		/// Encode produces its string from ToIndexArray, the indexes of the columns that read true.
		/// </summary>
		public ColumnSelection(bool defaultState, FilterInfo info, string encodedArray, bool indexesAreDefaultState)
			: this(defaultState, info, Integer.Decode(encodedArray), indexesAreDefaultState) { }

		public ColumnSelection(bool defaultState, IEnumerable<ColumnInfo> collection, bool collectionIsDefaultState) : this(defaultState)
		{
			// With defaultState false and collectionIsDefaultState false, val is true, so the
			// listed columns read true and every other column falls back to false.
			bool val=collectionIsDefaultState?DefaultState:!DefaultState;
			foreach (ColumnInfo ci in collection) dick[ci]=val;
		}

		/// <summary>
		/// Columns past the end of array get DefaultState. For example, with 4 columns, array
		/// {true,false}, defaultState false and trueIsDefaultState false, the columns read true,
		/// false, false, false.
		/// </summary>
		public ColumnSelection(bool defaultState, FilterInfo info, bool[] array, bool trueIsDefaultState) : this(defaultState)
		{
			bool val=trueIsDefaultState?DefaultState:!DefaultState;
			for (int i=0; i<info.Count; i++)
				dick[info[i]]=(i<array.Length?(array[i]?val:!val):DefaultState);
		}

		/// <summary>
		/// sortedIndexes must be ascending with no duplicates; an out-of-order index is skipped and
		/// stops matching. Once all indexes are consumed, the remaining columns get !val like
		/// every other unlisted column.
		/// </summary>
		public ColumnSelection(bool defaultState, FilterInfo info, int[] sortedIndexes, bool indexesAreDefaultState) : this(defaultState)
		{
			// Every column in info gets an entry. With 5 columns, indexes {1,3} and val true, the
			// columns read false, true, false, true, false.
			bool val=indexesAreDefaultState?DefaultState:!DefaultState;
			int j=0, k=0;
			for (; j<info.Count; j++)
				if (k<sortedIndexes.Length)
				{
					if (sortedIndexes[k]==j) {
						dick[info[j]]=val;
						k++;
					} else
						dick[info[j]]=!val;
				} else
					dick[info[j]]=!val;
		}

		protected void OnSelectionChanged() {
			if (SelectionChanged!=null) {
				// Exceptions from handlers are swallowed, so a failing listener cannot interrupt
				// the change that raised the event.
				try { SelectionChanged(this);
					} catch {}
			}
		}

		public bool this[ColumnInfo info]
		{
			get {
				bool val;
				// An unknown column is stored with DefaultState without raising the event, which
				// pins its value against a later Invert(true).
				if (dick.TryGetValue(info,out val)) return val;
				dick[info]=DefaultState;
				return DefaultState;
			}
			set {
				bool old;
				// The event fires when the value differs or the key is new, even if the new value
				// equals DefaultState.
				if (dick.TryGetValue(info,out old) && old==value) return;
				dick[info]=value;
				OnSelectionChanged();
			}
		}
		
		public void Clear() {
			// After clearing, every column reads DefaultState again; no event is raised when
			// nothing was stored.
			if (dick.Count==0) return;
			dick.Clear();
			OnSelectionChanged();
		}

		public int[] ToIndexArray(FilterInfo info)
		{
			List<int> ret=new List<int>(info.Count);
			for (int i=0; i<info.Count; i++)
				if (this[info[i]]) ret.Add(i);
			return ret.ToArray();
		}

		public int[] ToInvertedIndexArray(FilterInfo info)
		{
			List<int> ret=new List<int>(info.Count);
			for (int i=0; i<info.Count; i++)
				if (!this[info[i]]) ret.Add(i);
			return ret.ToArray();
		}

		public bool[] ToArray(FilterInfo info)
		{
			bool[] ret=new bool[info.Count];
			for (int i=0; i<ret.Length; i++)
				ret[i]=this[info[i]];
			return ret;
		}

		public int IntersectionCount(FilterInfo info)
		{
			int ret=0;
			for (int i=0; i<info.Count; i++)
				if (this[info[i]]) ret++;
			return ret;
		}

		/// <summary>
		/// Only stored entries are checked, so a column that was never stored does not count even
		/// when DefaultState is true.
		/// </summary>
		public bool FullMatch(FilterInfo info) {
			foreach (KeyValuePair<ColumnInfo, bool> ci in dick) {
				if (ci.Value && !info.Contains(ci.Key)) return false;
			}
			return true;
		}

		/// <summary>
		/// Change meaning of all entries
		/// </summary>
		public void Invert(bool flippDefault) {
			Dictionary<ColumnInfo, bool> d=new Dictionary<ColumnInfo, bool>();
			// Columns with no entry are untouched and keep following DefaultState, so with
			// flippDefault false they do not invert.
			foreach (KeyValuePair<ColumnInfo, bool> ci in dick) d[ci.Key]=!ci.Value;
			dick=d;
			if (flippDefault) DefaultState=!DefaultState;
			OnSelectionChanged();
        }

		public ColumnSelection GetInverse(bool flippDefault) {
			// The copy has no SelectionChanged handlers, and no event is raised.
			ColumnSelection ret=new ColumnSelection(flippDefault?!DefaultState:DefaultState);
			foreach (KeyValuePair<ColumnInfo, bool> ci in dick) ret.dick[ci.Key]=!ci.Value;
			return ret;
		}

		/// <summary>
		/// Remove every column that is selected
		/// </summary>
		public void RemoveFrom(FilterInfo info)
		{
			for (int i=0; i<info.Count; ) {
				// The index advances only on a keep, because RemoveAt shifts the later columns
				// down into position i.
				if (this[info[i]]) info.RemoveAt(i);
				else i++;
			}
		}

		public string Encode(FilterInfo info) { return Integer.Encode((IList<int>)ToIndexArray(info), true); }

		public ColumnSelection GClone()
		{
			ColumnSelection ret=new ColumnSelection(DefaultState);
			foreach (KeyValuePair<ColumnInfo, bool> ci in dick) ret.dick[ci.Key]=ci.Value;
			return ret;
		}
	}

	/// <summary>
	/// Same scheme with any struct value in place of a bool; values are equal when
	/// Comparer&lt;T&gt;.Default returns 0.
	/// </summary>
	public class ColumnSelection<T> : GClonable<ColumnSelection<T>> where T:struct
	{
		public event SingleEventHandler<ColumnSelection<T>> SelectionChanged;
		public T DefaultState;
		private Dictionary<ColumnInfo, T> dick;
		private static Comparer<T> cmp=Comparer<T>.Default;

		/// <summary>
		/// Pairs a column position in a FilterInfo with that column's value; ordering is by
		/// position alone.
		/// </summary>
		public struct ColSelIndex {
			public int Pos;
			public T Val;
			public ColSelIndex(int p, T v) { Pos=p; Val=v; }
			public int CompareTo (ColSelIndex other) { return Pos-other.Pos; }
		};

		public class ColSelIndexComparer: IComparer<ColSelIndex>
		{
			public int Compare(ColSelIndex x, ColSelIndex y) { return x.Pos-y.Pos; }
		}

		public ColumnSelection(T defaultState)
			{ DefaultState=defaultState; dick=new Dictionary<ColumnInfo,T>(); }

		public ColumnSelection(T defaultState, IEnumerable<ColumnInfo> collection, T collectionIs) : this(defaultState)
		{ foreach (ColumnInfo ci in collection) dick[ci]=collectionIs; }

		public ColumnSelection(T defaultState, FilterInfo info, bool[] array, T trueIs) : this(defaultState)
		{ for (int i=0; i<info.Count; i++) dick[info[i]]=(i<array.Length && array[i]?trueIs:DefaultState); }

		public ColumnSelection(T defaultState, FilterInfo info, int[] sortedIndexes, T indexesAre) : this(defaultState)
		{
			int j=0, k=0;
			for (; j<info.Count; j++)
				if (k<sortedIndexes.Length)
				{
					if (sortedIndexes[k]==j) {
						dick[info[j]]=indexesAre;
						k++;
					} else
						dick[info[j]]=DefaultState;
				} else
					dick[info[j]]=DefaultState;
		}

		/// <summary>
		/// Listed positions take their own values, and unlisted columns before forcePriorTo take
		/// DefaultState. With 5 columns, {(1,a)} and forcePriorTo 3, the columns read default, a,
		/// default, and columns 3 and 4 get no entry.
		/// </summary>
		public ColumnSelection(T defaultState, FilterInfo info, ColSelIndex[] sortedIndexes, int forcePriorTo) : this(defaultState)
		{
			int j=0, k=0;
			for (; j<info.Count; j++)
				if (k<sortedIndexes.Length && sortedIndexes[k].Pos==j)
				{
					dick[info[j]]=sortedIndexes[k++].Val;
				} else if (j<forcePriorTo) {
					dick[info[j]]=DefaultState;
				}
		}

		protected void OnSelectionChanged() {
			if (SelectionChanged!=null) {
				try { SelectionChanged(this);
					} catch {}
			}
		}

		public T this[ColumnInfo info]
		{
			get {
				T val;
				if (dick.TryGetValue(info,out val)) return val;
				dick[info]=DefaultState;
				return DefaultState;
			}
			set {
				T old;
				if (dick.TryGetValue(info,out old) && cmp.Compare(old,value)==0) return;
				dick[info]=value;
				OnSelectionChanged();
			}
		}
		
		public bool this[ColumnInfo info, T match]
		{
			get { return cmp.Compare(this[info],match)==0; }
		}

		public void Clear() {
			if (dick.Count==0) return;
			dick.Clear();
			OnSelectionChanged();
		}
		
		public ColSelIndex[] IntersectionIndex(FilterInfo info, T match)
		{
			T val;
			List<ColSelIndex> ret=new List<ColSelIndex>(Math.Min(info.Count,300));
			for (int i=0; i<info.Count; i++)
				if ((dick.TryGetValue(info[i],out val)?cmp.Compare(val,match):cmp.Compare(val=DefaultState,match))==0)
					ret.Add(new ColSelIndex(i, val));
			return ret.ToArray();
		}

		public ColSelIndex[] ToIndexArray(FilterInfo info, T ignore)
		{
			T val;
			List<ColSelIndex> ret=new List<ColSelIndex>(Math.Min(info.Count,300));
			for (int i=0; i<info.Count; i++)
				if ((dick.TryGetValue(info[i],out val)?cmp.Compare(val,ignore):cmp.Compare(val=DefaultState,ignore))!=0)
					ret.Add(new ColSelIndex(i, val));
			return ret.ToArray();
		}

		public T[] ToArray(FilterInfo info)
		{
			T[] ret=new T[info.Count];
			for (int i=0; i<ret.Length; i++)
				ret[i]=this[info[i]];
			return ret;
		}

		public int IntersectionCount(FilterInfo info, T match)
		{
			int ret=0;
			for (int i=0; i<info.Count; i++)
				if (this[info[i],match]) ret++;
			return ret;
		}

		/// <summary>
		/// Remove every column that matches
		/// </summary>
		public void RemoveFrom(FilterInfo info, T match)
		{
			for (int i=0; i<info.Count; ) {
				if (this[info[i], match]) info.RemoveAt(i);
				else i++;
			}
		}

		public ColumnSelection<T> GClone()
		{
			ColumnSelection<T> ret=new ColumnSelection<T>(DefaultState);
			// Handlers are not copied to the clone.
			foreach (KeyValuePair<ColumnInfo, T> ci in dick) ret.dick.Add(ci.Key, ci.Value);
			return ret;
		}
	}
}
