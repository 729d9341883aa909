/*
 * TreeNode whose Tag is typed as T, hiding the base property so callers need no casts.
 */
using System.Windows.Forms;

namespace Jaltavan.GLib
{
    public class PlantNode<T>: TreeNode
    {
        #region constructors
        public PlantNode() :
            base(){}

        public PlantNode(string text) :
            base(text){}

        public PlantNode(string text, PlantNode<T>[] children) :
            base(text, children){}     
        #endregion

        public new T Tag 
        {
            // Casts whatever the base Tag holds, so a value of another type throws.
            get { return (T)base.Tag; }
            set { base.Tag=value; }
        }
    }

}
