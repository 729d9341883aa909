/*
 * Keeps a set of integer indexes in a list that may be temporarily unsorted. Turning an index on
 * through the indexer appends it, and every read that needs order sorts first: membership tests,
 * HiEnd, inversion, export and removal from a list. Clear, the indexer setter and Invert each
 * raise SelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Jaltavan.Maths;
using Jaltavan.Core;

namespace Jaltavan.Util
{
    public class SmallSelection : GClonable<SmallSelection>
    {
        /// <summary>
        /// Backing delegate for SelectionChanged. The add and remove accessors are synchronized on
        /// the instance.
        /// </summary>
        private SingleEventHandler<SmallSelection> bl;

        private List<int> store;

        /// <summary>
        /// Set whenever the indexer appends a value, so readers sort before BinarySearch or before
        /// taking the last element. Clear resets it.
        /// </summary>
        private bool unsorted;

        public bool All;

        public event SingleEventHandler<SmallSelection> SelectionChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                bl += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                bl -= value;
            }
        }

        public SmallSelection()
            : this(3)
        {
        }

        public SmallSelection(int cpacity)
        {
            store = new List<int>(cpacity);
        }

        /// <summary>
        /// Drops duplicates from the collection. Sorting is needed for BinarySearch and HiEnd.
        /// </summary>
        public SmallSelection(IEnumerable<int> collection)
        {
            store = new List<int>(new HashSet<int>(collection));
            store.Sort();
        }

        public SmallSelection(string collection)
        {
            // Braces, commas and spaces are all delimiters, so "{1, 5, 7, 12}" yields the parts 1,
            // 5, 7 and 12. Any part that Integer.TryParse rejects throws. Duplicates are then
            // dropped and the list is sorted.
            string[] parts = Strings.SplitAndRemoveEmptyEntries(collection, '{', ',', ' ', '}');
            store = new List<int>(parts.Length);
            int v;
            foreach (string s in parts)
                if (Integer.TryParse(s, out v))
                    store.Add(v);
                else
                    throw new ArgumentException("Unable to parce string. Try something like \"{1, 5, 7, 12}\"");
            store = new List<int>(new HashSet<int>(store));
            store.Sort();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("{", store.Count * 2 + 1);
            for (int i = 0; i < store.Count;)
            {
                sb.Append(store[i]);
                if (++i < store.Count)
                    sb.Append(", ");
            }
            sb.Append('}');
            return sb.ToString();
        }


        public int Count { get { return store.Count; } }

        /// <summary>
        /// Largest selected index, or -1 when nothing is selected.
        /// </summary>
        public int HiEnd
        {
            get
            {
                if (unsorted)
                    store.Sort();
                return store.Count == 0 ? -1 : store[store.Count - 1];
            }
        }

        protected void OnSelectionChanged()
        {
            // Exceptions thrown by handlers are caught and discarded, so the change itself still
            // stands.
            if (bl != null)
                try
                {
                    bl(this);
                }
                catch
                {
                }
        }

        public void Clear()
        {
            store.Clear();
            unsorted = false;
            OnSelectionChanged();
        }

        public bool this[int pos]
        {
            get
            {
                if (unsorted)
                    store.Sort();
                return store.BinarySearch(pos) >= 0;
            }
            set
            {
                // Turning on an index that is already present adds nothing, which keeps the list
                // free of duplicates. The event fires in every case, even when nothing changed.
                if (!value)
                    store.Remove(pos); // inefficient
                else if (!store.Contains(pos))
                {
                    store.Add(pos);
                    unsorted = true;
                }
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Walks the sorted list against 0..colectionSize-1, removing each selected index and
        /// inserting each missing one. For {1, 3} and size 5: 0 is inserted, 1 removed, 2 inserted,
        /// 3 removed and 4 appended, giving {0, 2, 4}. Values at or above colectionSize stay
        /// selected. An empty selection is instead filled from Integer.Array(colectionSize).
        /// </summary>
        public void Invert(int colectionSize)
        {
            if (unsorted)
                store.Sort();
            if (store.Count == 0)
                store.AddRange(Integer.Array(colectionSize));
            else
            {
                int p = 0;
                for (int i = 0; i < colectionSize; i++)
                    if (p < store.Count && store[p] == i)
                        store.RemoveAt(p);
                    else
                        store.Insert(p++, i);
            }
            OnSelectionChanged();
        }

        public SmallSelection GetInverse(int colectionSize)
        {
            SmallSelection ss = new SmallSelection(colectionSize - store.Count);
            if (unsorted)
                store.Sort();
            int p = 0;
            // For store {1, 3} and size 5 the result is {0, 2, 4}. The selection itself is not
            // changed and no event fires.
            for (int i = 0; i < colectionSize; i++)
                if (p < store.Count && store[p] == i)
                    p++;
                else
                    ss.store.Add(i);
            return ss;
        }

        public int[] ToIndexArray()
        {
            if (unsorted)
                store.Sort();
            return store.ToArray();
        }

        public void RemoveFrom<Type>(IList<Type> list)
        {
            if (list.Count < store.Count)
                throw new ArgumentException("List does not contain enough elements");
            if (unsorted)
                store.Sort();
            // Removes from the highest index down so that each RemoveAt does not shift positions
            // still to be removed. With store {1, 3}, list [a, b, c, d] becomes [a, c].
            for (int i = store.Count; --i >= 0;)
                list.RemoveAt(store[i]);
        }

        #region GClonable<SmallSelection> Members

        /// <summary>
        /// The copy goes through the collection constructor, so it is sorted and distinct. All and
        /// subscribers are not carried over.
        /// </summary>
        public SmallSelection GClone()
        {
            return new SmallSelection(store);
        }

        #endregion
    }
}
