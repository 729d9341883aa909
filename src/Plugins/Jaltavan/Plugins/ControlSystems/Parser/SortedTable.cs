/*
 * Dictionary that can list its values ordered by key and caches a maximum value. Writes through
 * its indexer update the cache, and a full scan recomputes it once a write or removal may have
 * lowered it.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Jaltavan.Plugins.ControlSystems.Parser
{
	public class SortedTable<KEY,VALUE> : Dictionary<KEY, VALUE>
	{
		private IComparer<KEY> cmp = Comparer<KEY>.Default;
		private IComparer<VALUE> cmpV = Comparer<VALUE>.Default;
		private bool dirty;
		private VALUE max;
		public SortedTable()
		{}
		public SortedTable(IComparer<KEY> comparer)
		{
			cmp = comparer;
		}
		public SortedTable(IComparer<KEY> keyComparer, IComparer<VALUE> valueComparer)
			: this(keyComparer)
		{
			cmpV = valueComparer;
		}
		public SortedTable(IComparer<VALUE> valueComparer)
		{
			cmpV = valueComparer;
		}


		public VALUE[] OrderedValues
		{
			get
			{
				KEY[] keys = new KEY[Keys.Count]; Keys.CopyTo(keys, 0);
				VALUE[] vals = new VALUE[Values.Count]; Values.CopyTo(vals, 0);
				// Keys and Values copy in matching order, so sorting the keys moves each value to
				// its key's position.
				Array.Sort(keys, vals, cmp);
				return vals;
			}
		}

		public new VALUE this[KEY key] 
		{
			get
			{
				return base[key];
			}
			set
			{
				if(Count == 0)
					max = value;
				else
				{
					VALUE prev;
					// Lowering the entry that held the max marks the cache stale: with max 5 at
					// key a, setting a to 3 sets dirty. A larger value simply becomes the new max.
					if(TryGetValue(key, out prev) && cmpV.Compare(max, prev) == 0
						&& cmpV.Compare(value, max) < 0)
						dirty = true;
					else if(cmpV.Compare(max, value) < 0)
						max = value;
				}
				base[key] = value;
			}
		}


		public VALUE MaxValue 
		{ 
			get 
			{ 
				if(Count == 0)
					throw new System.ArgumentOutOfRangeException("max of empty list");
				if(!dirty)
					return max;
				// Rescans every value with cmpV to find the true maximum.
				Dictionary<KEY, VALUE>.ValueCollection.Enumerator numbs = Values.GetEnumerator();
				numbs.MoveNext();
				VALUE tmpMax = numbs.Current;
				while(numbs.MoveNext())
					if(cmpV.Compare(tmpMax, numbs.Current)<0)
						tmpMax = numbs.Current;
				return max = tmpMax;
			} 
		}

		public new void Remove(KEY key)
		{
			dirty = true;
			base.Remove(key);
		}
	}
}
