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



        public SettingTable GetSettings()
        {
            SettingTable table = new SettingTable();

            // Only the feature setting has a callback; choosing a feature stores its index and
            // raises OnFilterChanged so downstream units see the new selection.
            table["FIR", "Feature"] = new Jaltavan.Settings.Common.SettingIndexedStringList(this.SelectedFeature, this.IncommingInfo.GetNames(),
                "Feature to be filtered",
                delegate(int f)
                {
                    this.SelectedFeature = f;
                    OnFilterChanged();
                });


            // The filter setting always starts from "[0.5 -0.5]", not from the current
            // coefficients, and no callback is attached, so edits here do not reach the filter
            // through this table.
            table["FIR", "Filter"] = new SettingString("[0.5 -0.5]",
                "Digital filter. For complex numbers interleave: [ re(x) im(x) re(y) im(y)...]");
            // Starts from the current Complex flag but has no callback.
            table["FIR", "Complex"] = new SettingBool(this.Complex,
                "Marks if the filter vector consists of complex numbers");
            return table;
        }
    }

}
