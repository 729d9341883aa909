/*
 * Adds a desktop front end to the FIR filter: icons at three sizes, a category and description,
 * and an editable settings table. Each setting starts from the filter's current state and writes
 * edits straight back into the inherited FIR fields.
 */
using System;
using Jaltavan.Data;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using Jaltavan.Core;
using System.Drawing;
using Jaltavan.Plugins.Properties;

namespace Jaltavan.Plugins
{
    public class FIRFilterGUI : FIR, GUnitFilter, SettingProvider
    {
        public FIRFilterGUI()
        {
        }


        /// <summary>
        /// Icons come from embedded resources at 16, 32 and 64 pixels for the small, medium and
        /// large slots.
        /// </summary>
        public Image GetSmallIcon()
        {
            return Resources.fir16;
        }

        public Image GetMediumIcon()
        {
            return Resources.fir32;
        }

        public Image GetLargeIcon()
        {
            return Resources.fir64;
        }

        /// <summary>
        /// Reports FIR rather than this GUI type as the base type.
        /// </summary>
        public override Type GetBaseType()
        {
            return typeof(FIR);
        }

        public string Category
        {
            get
            {
                return "Temporal";
            }
        }

        public string Description
        {
            get
            {
                return "Finite Impulse Response Filter";
            }
        }



        /// <summary>
        /// Builds a new table on every call, so each table shows the values as they are when it is
        /// built. IncommingInfo must be non-null here, because its names supply the feature
        /// choices.
        /// </summary>
        public SettingTable GetSettings()
        {
            SettingTable table = new SettingTable();

            // Each setting stores its value and raises OnFilterChanged so downstream units see
            // the change.
            table["FIR", "Feature"] = new Jaltavan.Settings.Common.SettingIndexedStringList(this.SelectedFeature, this.IncommingInfo.GetNames(),
                "Feature to be filtered",
                delegate(int f)
                {
                    this.SelectedFeature = f;
                    OnFilterChanged();
                });


            // The coefficient array is edited as text: it is serialized for display, and each edit
            // is parsed back into FilterData.
            table["FIR", "Filter"] = new SettingString(Jaltavan.Maths.Filters.DigitalFilter.SerDblArray(this.Filter.FilterData),
                "Digital filter. For complex numbers interleave: [ re(x) im(x) re(y) im(y)...]",
                delegate(string s)
                {
                    this.Filter.FilterData = Jaltavan.Maths.Filters.DigitalFilter.DeSerDblArray(s);
                    OnFilterChanged();
                });
            // This flag is stored apart from the coefficients, so it must match how the Filter
            // string is laid out, interleaved when true.
            table["FIR", "Complex"] = new SettingBool(this.Complex,
                "Marks if the filter vector consists of complex numbers",
                delegate(bool c)
                {
                    this.Complex = c;
                    OnFilterChanged();
                });
            return table;
        }
    }

}
