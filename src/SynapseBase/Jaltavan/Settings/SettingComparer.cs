/*
 * Orders settings by SettingPriority, lowest first, and by Name when priorities match, without
 * regard to category.
 */
using System;
using System.Collections.Generic;

namespace Jaltavan.Settings
{
    public class SettingComparer : IComparer<Setting>
    {
        public int Compare(Setting x, Setting y)
        {
            if (x.SettingPriority == y.SettingPriority)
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
    }
}
