/*
 * Gives settings a full order: CategoryPriority, then category, then SettingPriority, then Name,
 * with lower priorities first. Category names that differ only in case, such as "Frame" and
 * "frame", count as one group and go on to the priority and name steps. Category and Name must not
 * be null, or the string calls throw.
 */
using System;
using System.Collections.Generic;

namespace Jaltavan.Settings
{
    public class RegularComparer : IComparer<Setting>
    {
        public int Compare(Setting x, Setting y)
        {
            if (x.CategoryPriority == y.CategoryPriority)
            {
                if(x.Category.ToLower() == y.Category.ToLower())
                {
                    if(x.SettingPriority == y.SettingPriority)
                    {
                        return x.Name.CompareTo(y.Name);
                    }
                    else if (x.SettingPriority > y.SettingPriority)
                    {
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                }
                else
                {
                    // Categories that differ beyond case fall back to the case-aware CompareTo.
                    return x.Category.CompareTo(y.Category);
                }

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
