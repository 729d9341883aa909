/*
 * Offers the names of the entries in GSysLib.GControlSystemLib as a fixed list of choices for a
 * string property in a property grid.
 */
using System.ComponentModel.Design;
using System.ComponentModel;
using Jaltavan.Core;

namespace Jaltavan.Learning
{
    public class GControlListConverter : System.ComponentModel.StringConverter
    {
        public override bool GetStandardValuesSupported(System.ComponentModel.ITypeDescriptorContext context)
        {
            return true;
        }
        public override bool GetStandardValuesExclusive(System.ComponentModel.ITypeDescriptorContext context)
        {
            // Exclusive values restrict the grid to the listed names, with no free text.
            return true;
        }
        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(System.ComponentModel.ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(GLearnStringList());
        }
        private string[] GLearnStringList()
        {
            // The list is rebuilt on each call, in library order.
            string[] gstrings = new string[GSysLib.GControlSystemLib.Length];
            for (int i = 0; i < gstrings.Length; i++)
                gstrings[i] = GSysLib.GControlSystemLib[i].Name;
            return gstrings;
        }
    }
}
