using System;
using System.Drawing;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins.Data
{
    /// <summary>
    /// The expression filter in the filter bank: the target column ("d" in a formula) and the
    /// new columns, each a name and a formula over the incoming columns ($0, $1, ...).
    /// </summary>
    public class ExpressionFilterGUI : ExpressionFilter, GUnitFilter, SettingProvider, DescribedItem
    {
        public string Category { get { return "Basic"; } }

        public string Description { get { return "Adds columns computed by formulas over the incoming columns."; } }

        public Image GetSmallIcon() { return Properties.Resources.expr16; }
        public Image GetMediumIcon() { return Properties.Resources.expr32; }
        public Image GetLargeIcon() { return Properties.Resources.expr64; }

        public SettingTable GetSettings()
        {
            SettingTable t = new SettingTable();
            FilterInfo info = IncommingInfo;
            if (info == null || info.Count == 0)
                return t;
            int target = Math.Max(0, info.IndexOf(Target));
            t["Expression", "Target"] = new SettingIndexedStringList(target, info.GetNames(), "The column a formula reads as d.",
                delegate(int i) { Target = info[i]; OnFilterChanged(); });
            foreach (Expression e in Expressions)
            {
                string name = e.Name;
                t["Columns", name] = new SettingString(e.Expr, "The formula of the column.",
                    delegate(string x) { Set(name, x); });
            }
            t["Expression", "Add"] = new SettingString("", "A new column as name: formula, e.g. Sum: $0+$1",
                delegate(string x)
                {
                    int colon = x.IndexOf(':');
                    if (colon > 0)
                        Set(x.Substring(0, colon).Trim(), x.Substring(colon + 1).Trim());
                });
            return t;
        }

        private string refused;

        /// <summary>
        /// The error of a refused formula outlasts the re-evaluations that follow, until the next
        /// formula is taken.
        /// </summary>
        protected override FilterInfo BuildOutgoingInfo(FilterInfo incommingInfo)
        {
            FilterInfo info = base.BuildOutgoingInfo(incommingInfo);
            if (refused != null)
                SetError(refused);
            return info;
        }

        /// <summary>
        /// Adds or changes the column's formula; a formula the filter refuses becomes its error.
        /// </summary>
        private void Set(string name, string formula)
        {
            if (Target.Name == null)
                Target = IncommingInfo[0];
            refused = null;
            try
            {
                this[name] = formula;
                OnFilterChanged();
            }
            catch (ArgumentException e)
            {
                SetError(refused = e.Message);
            }
        }
    }
}
