/*
 * Orders settings by CategoryPriority, lowest first, then by category name with string.CompareTo.
 * Two settings in the same category compare as equal, so their order comes from elsewhere.
 */
using System;
using System.Collections.Generic;

namespace Jaltavan.Settings
{
    public class CategoryComparer : IComparer<Setting>
    {
        public int Compare(Setting x, Setting y)
        {
            if (x.CategoryPriority == y.CategoryPriority)
            {
                return x.Category.CompareTo(y.Category);
            }
            else if (x.CategoryPriority > y.CategoryPriority)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
    }
}
