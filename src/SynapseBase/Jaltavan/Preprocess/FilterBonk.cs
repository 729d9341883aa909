using Jaltavan.Synapse;
using Jaltavan.Core;
using System.Windows.Forms;
using DevComponents.DotNetBar;

namespace Jaltavan.Preprocess
{
    /// <summary>
    /// The filter bar of Preprocess mode: the component sidebar filled with the unit filters of
    /// the loaded plug-ins, under their categories.
    /// </summary>
    public class FilterBonk : Jaltavan.Synapse.ComponentSidebar
    {
        public FilterBonk(Nexus nex)
            : base(nex)
        {
            orderSetting = "FilterBar_Order";
        }

        protected override NamedItem[] GetItems()
        {
            return GSysLib.GUnitFilterLib.ToArray();
        }

        protected override string[] GetCategories(NamedItem item)
        {
            // "Hidden" holds the filters the program makes itself: the stack's frames, SOM clusters.
            string category = ((Jaltavan.Data.GUnitFilter)item).Category;
            return category == "Hidden" ? null : new string[] { category };
        }
    }
}
