using Jaltavan.Synapse;
using Jaltavan.Core;
using System.Windows.Forms;
using DevComponents.DotNetBar;

namespace Jaltavan.Preprocess
{
    /// <summary>
    /// Adds no categories or buttons itself; all behaviour comes from ComponentSidebar.
    /// </summary>
    public class FilterBonk : Jaltavan.Synapse.ComponentSidebar
    {
        public FilterBonk(Nexus nex)
            : base(nex)
        {
        }
    }
}
