/*
 * Presents each incoming column of a data source as an on/off integer setting for an optimizer,
 * and applies chosen values back by keeping or removing columns.
 */
using System.Collections.Generic;
using System.Linq;
using Jaltavan.Data;
using Jaltavan.Learning;

namespace Jaltavan.Plugins
{
    public class DSOptim : OptimizationTable
    {
        DataSourceGui target;
        public DSOptim(DataSourceGui target)
        {
            this.target = target;
        }

        public OptimizationSetting[] OptSettings
        {
            get
            {
                List<OptimizationSetting> opts = new List<OptimizationSetting>();
                Jaltavan.Data.FilterInfo features = target.IncommingFeatures;
                // Without incoming features the getter returns an empty array.
                if (features != null)
                {
                    foreach (ColumnInfo cinfo in features)
                    {
                        // Value 1 marks a currently kept column, 0 a removed one, and only those
                        // two values are offered.
                        opts.Add(new OptSetting<int>(cinfo.Name, target.Kept(cinfo) ? 1 : 0, new int[] { 0, 1 }, false, target));
                    }
                }
                return opts.ToArray();
            }
            set
            {
                foreach (OptimizationSetting setting in value)
                {
                    // Settings are expected to be OptSetting<int>; any value other than 0 keeps
                    // the column.
                    if ((setting as OptSetting<int>).Value == 0)
                    {
                        target.RemoveColumn(setting.Name);
                    }
                    else
                    {
                        target.KeepColumn(setting.Name);
                    }
                }
                // Applied once, after every column has been marked.
                target.Apply();
            }
        }

        public Optimizable[] OptChildren
        {
            // This table has no children, and assignments are ignored.
            get { return new Optimizable[0]; }
            set { }
        }
    }
}
