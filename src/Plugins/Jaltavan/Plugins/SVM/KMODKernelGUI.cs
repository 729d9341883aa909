/*
 * Wraps the KMOD kernel so its sigma and gamma can be edited as double settings. Each call builds
 * a new table, and each entry's callback writes the edited value back into the kernel as a float.
 */
using System;
using Jaltavan.Settings;
using Jaltavan.Core;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins.SVM
{
    public class KMODKernelGUI : KMODKernel, GSVMKernel, SettingProvider
    {
        #region Changer

        public SettingTable GetSettings()
        {
            SettingTable st = new SettingTable();
            // Each entry starts from the kernel's current value; the setter narrows the double to
            // float, so extra precision is dropped.
            st["Settings", "Sigma", 10.0] = new SettingDouble((double)Sigma, "Sigma for KMOD", delegate(double d)
            {
                Sigma = (float)d;
            });

            st["Settings", "Gamma", 20.0] = new SettingDouble((double)Gamma, "Gamma for KMOD", delegate(double d)
            {
                Gamma = (float)d;
            });
            return st;
        }


        #endregion

        /// <summary>
        /// Reports the plain KMOD kernel type rather than this GUI subclass.
        /// </summary>
        public override Type GetBaseType()
        {
            return typeof(KMODKernel);
        }

    }
}
