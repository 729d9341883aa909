/*
 * Approximate membership test: Add sets six bits derived from the key's hash code, and the indexer
 * returns true only when all six are set, so false means never added and true may be a false
 * positive. Keys cannot be removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Jaltavan.Util
{
    public class Blomfilter<T>
    {
        int capacity;
        BitArray filter;

        public Blomfilter()
            : this(4711)
        {
        }

        public Blomfilter(int capacity)
        {
            // The bit count is one plus the power of two nearest 6×capacity on a log scale. For
            // the default 4711: 6×4711=28266, log2 ≈ 14.79 rounds to 15, giving 32769 bits.
            this.capacity = 1 + (1 << (int)Math.Round(Math.Log(6*capacity)/Math.Log(2)));
            this.filter = new BitArray(this.capacity);
        }

        public void Add(T key)
        {
            foreach (int i in index(key))
            {
                this.filter[i] = true;
            }
        }

        public bool this[T key]
        {
            get
            {
                foreach (int i in index(key))
                    if (!this.filter[i])
                        return false;
                return true;
            }
        }

        private IEnumerable<int> index(T key)
        {
            int hash = key.GetHashCode();
            // The remainder keeps the dividend's sign, so Abs maps it into 0..capacity-1.
            yield return Math.Abs(hash % this.capacity);
            int revhash = (hash << 16) | (hash >> 16);
            yield return Math.Abs(revhash % this.capacity);

            int xh = hash ^ revhash;
            yield return Math.Abs(xh % this.capacity);
            yield return Math.Abs(~xh % this.capacity);
            yield return Math.Abs(~hash % this.capacity);
            yield return Math.Abs(~revhash % this.capacity);
        }
    }

}
