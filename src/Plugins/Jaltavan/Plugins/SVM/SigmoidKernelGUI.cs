/*
 * Exposes the sigmoid kernel's kappa as one editable double setting, built fresh on each call.
 */
using System;
using Jaltavan.Settings;
using Jaltavan.Core;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins.SVM
{
    public class SigmoidKernelGUI : SigmoidKernel, GSVMKernel, SettingProvider
    {
        #region Changer

        public SettingTable GetSettings()
        {
            SettingTable st = new SettingTable();
            // The callback narrows the edited double to float before storing it in Kappa.
            st["Settings", "Kappa", 1.0] = new SettingDouble((double)Kappa, "Kappa for sigmoid", delegate(double d)
            {
                Kappa = (float)d;
            });
            return st;
        }


        #endregion

        /// <summary>
        /// Returns the base sigmoid kernel type rather than the GUI subclass.
        /// </summary>
        public override Type GetBaseType()
        {
            return typeof(SigmoidKernel);
        }
    }
}
