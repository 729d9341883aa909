/*
 * Set operations on lists that compare items through List<T>.Contains and so use the default
 * equality for T; each check is a linear scan, which makes the operations quadratic in size. Each
 * operation has an IEnumerable overload that copies its inputs into new lists and returns an
 * array, and a List overload that does the work and returns a list. Union and Intersection drop
 * repeats, while their Inclusive forms keep them. Results keep the order in which items first
 * appear in the inputs.
 */
#region # USING DIRECTIVES

using System;
using System.Collections.Generic;

#endregion


namespace Jaltavan.Maths
{
    public static class SetLogic<T>
    {
        #region # DELEGATES #

        /// <summary>
        /// A test that receives each item along with one fixed comparer value, which Subset
        /// supplies to every call.
        /// </summary>
        public delegate bool Selector<S>(T item, S comparer);

        #endregion

        #region # UNION #

        public static T[] Union(params IEnumerable<T>[] sets)
        {
            return Union(IeAToLiA(sets)).ToArray();
        }

        /// <summary>
        /// Keeps the first occurrence of each item in input order: {1,2} and {2,3} give {1,2,3}.
        /// </summary>
        public static List<T> Union(params List<T>[] sets)
        {
            List<T> result = new List<T>();
            for (int i = 0; i < sets.Length; i++)
            {
                foreach (T item in sets[i])
                {
                    if (!result.Contains(item))
                    {
                        result.Add(item);
                    }
                }
            }
            return result;
        }

        public static T[] UnionInclusive(params IEnumerable<T>[] sets)
        {
            return UnionInclusive(IeAToLiA(sets)).ToArray();
        }

        /// <summary>
        /// Plain concatenation, keeping every repeat: {1,2} and {2} give {1,2,2}.
        /// </summary>
        public static List<T> UnionInclusive(params List<T>[] sets)
        {
            List<T> result = new List<T>();
            for (int i = 0; i < sets.Length; i++)
            {
                foreach (T item in sets[i])
                {
                    result.Add(item);
                }
            }
            return result;
        }

        #endregion

        #region # INTERSECTION #

        public static T[] Intersection(params IEnumerable<T>[] sets)
        {
            return Intersection(IeAToLiA(sets)).ToArray();
        }

        /// <summary>
        /// With one list, that same list instance is returned rather than a copy. Otherwise an item
        /// must appear at least twice in total and then be found in every list: {1,2,3} and {2,3,4}
        /// give seen {1,2,3,4}, repeated {2,3}, result {2,3}. With no lists the result is empty.
        /// </summary>
        public static List<T> Intersection(params List<T>[] sets)
        {
            if (sets.Length == 1)
            {
                return sets[0];
            }
            List<T> seen = new List<T>();
            List<T> repeated = new List<T>();
            for (int i = 0; i < sets.Length; i++)
            {
                foreach (T item in sets[i])
                {
                    if (!seen.Contains(item))
                    {
                        seen.Add(item);
                    }
                    else if (!repeated.Contains(item))
                    {
                        repeated.Add(item);
                    }
                }
            }
            List<T> result = new List<T>(repeated);
            for (int i = 0; i < sets.Length; i++)
            {
                foreach (T item in repeated)
                {
                    // Each miss removes one occurrence from the result, so an item absent from any
                    // list is dropped.
                    if (!sets[i].Contains(item))
                    {
                        result.Remove(item);
                    }
                }
            }
            return result;
        }

        public static T[] IntersectionInclusive(params IEnumerable<T>[] sets)
        {
            return IntersectionInclusive(IeAToLiA(sets)).ToArray();
        }

        /// <summary>
        /// Every repeat after the first sighting is kept: {1,1} and {1} give repeated {1,1}, and
        /// the result {1,1} holds one copy fewer than the total count.
        /// </summary>
        public static List<T> IntersectionInclusive(params List<T>[] sets)
        {
            if (sets.Length == 1)
            {
                return sets[0];
            }
            List<T> seen = new List<T>();
            List<T> repeated = new List<T>();
            for (int i = 0; i < sets.Length; i++)
            {
                foreach (T item in sets[i])
                {
                    if (!seen.Contains(item))
                    {
                        seen.Add(item);
                    }
                    else
                    {
                        repeated.Add(item);
                    }
                }
            }
            List<T> result = new List<T>(repeated);
            for (int i = 0; i < sets.Length; i++)
            {
                foreach (T item in repeated)
                {
                    if (!sets[i].Contains(item))
                    {
                        result.Remove(item);
                    }
                }
            }
            return result;
        }

        #endregion

        #region # COMPLEMENT #

        public static T[] Complement(IEnumerable<T> B, IEnumerable<T> A)
        {
            return Complement(new List<T>(B), new List<T>(A)).ToArray();
        }

        /// <summary>
        /// Returns the items of B that are not in A, in B's order, keeping B's repeats: B {1,2,2,3}
        /// with A {2} gives common {2} and the result {1,3}.
        /// </summary>
        public static List<T> Complement(List<T> B, List<T> A)
        {
            List<T> common = Intersection(A, B);
            List<T> result = new List<T>();
            for (int i = 0; i < B.Count; i++)
            {
                if (!common.Contains(B[i]))
                {
                    result.Add(B[i]);
                }
            }
            return result;
        }

        #endregion

        #region # SUBSET #

        public static T[] Subset<S>(IEnumerable<T> set, Selector<S> selector, S comparer)
        {
            return Subset<S>(new List<T>(set), selector, comparer).ToArray();
        }

        /// <summary>
        /// Keeps the items for which the selector returns true, in their original order.
        /// </summary>
        public static List<T> Subset<S>(List<T> set, Selector<S> selector, S comparer)
        {
            List<T> result = new List<T>();
            foreach (T item in set)
            {
                if (selector(item, comparer))
                {
                    result.Add(item);
                }
            }
            return result;
        }

        #endregion

        #region # HELPERS #

        /// <summary>
        /// Copies each input, so a single-set shortcut in the List overloads returns that copy, not
        /// the caller's collection.
        /// </summary>
        private static List<T>[] IeAToLiA(IEnumerable<T>[] sets)
        {
            List<T>[] lists = new List<T>[sets.Length];
            for (int i = 0; i < sets.Length; i++)
            {
                lists[i] = new List<T>(sets[i]);
            }
            return lists;
        }

        #endregion
    }
}
