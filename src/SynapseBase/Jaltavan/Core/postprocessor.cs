/*
 * Unique, named, described component attachable to a Structure, with icons and a Windows Forms
 * Control.
 */
using System.Windows.Forms;

namespace Jaltavan.Core
{
    public interface PostProcessor : UniqueItem, DescribedItem, Attachable<Structure>, NamedItem, IconProvider
    {
        Control Control { get; }
    }
}
