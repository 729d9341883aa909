/*
 * Exposes the polynomial kernel's exponent as one editable double setting, whose callback stores
 * the edited value back into the kernel.
 */
using System;
using Jaltavan.Settings;
using Jaltavan.Core;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins.SVM
{
    public class PolyKernelGUI : PolyKernel, GSVMKernel, SettingProvider
    {
        #region Changer

        public SettingTable GetSettings()
        {
            SettingTable st = new SettingTable();
            // The callback casts the edited double to float, so 2.5 is kept exactly but finer
            // fractions round.
            st["Settings", "Exponent", 1.0] = new SettingDouble((double)Exponent, "Exponent for polynomial", delegate(double d)
            {
                Exponent  = (float)d;
            });
            return st;
        }


        #endregion

        /// <summary>
        /// Reports the base polynomial kernel type, not this subclass.
        /// </summary>
        public override Type GetBaseType()
        {
            return typeof(PolyKernel);
        }

    }
}
