/*
 * Gives FilterFrame the display members of GUnitFilter: the fixed category "Hidden", small, medium
 * and large icons from resources, and a setting table. The constructors only pass the filter stack
 * to the base class. GetSettings reports the inherited stack's length as an integer setting, with
 * a note warning against changing the stack above this filter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Jaltavan.Properties;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Data
{
    class FilterFrameGui : FilterFrame, GUnitFilter
    {
        public FilterFrameGui()
            : base()
        {

        }

        public FilterFrameGui(ICollection<CoreUnitFilter> stack)
            : base(stack)
        {

        }
        public FilterFrameGui(CoreUnitFilter[] stack)
            : base(stack)
        {
        }

        #region IconProvider Members

        public String Category
        {
            get
            {
                return "Hidden";
            }
        }

        public Image GetSmallIcon()
        {
            return Resources.FilterFrame_16;
        }

        public Image GetMediumIcon()
        {
            return Resources.FilterFrame_32;
        }

        public Image GetLargeIcon()
        {
            return Resources.FilterFrame_64;
        }

        #endregion

        #region SettingProvider Members

        public SettingTable GetSettings()
        {
            SettingTable s = new SettingTable();
            // The length is copied into the setting when the table is built, and each call builds
            // a new table, so later stack changes show only on the next call.
            s["Frame", "Size"] = new SettingInt(stack.Length, "This is a compund Filter that often rely on fix indexes. It is advizable not to touch the stack above this filter, since changing features or sampleorder may result in unexpected results.");
            return s;
        }

        #endregion
    }
}
