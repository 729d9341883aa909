/*
 * Exposes the Gaussian kernel's sigma as one editable setting whose callback assigns the edited
 * double straight back.
 */
using System;
using Jaltavan.Settings;
using Jaltavan.Core;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins.SVM
{
    public class RBFKernelGUI : RBFKernel, GSVMKernel, SettingProvider
    {
        #region Changer

        public SettingTable GetSettings()
        {
            SettingTable st = new SettingTable();
            // Sigma is read and written as a double with no cast.
            st["Settings", "Sigma", 1.0] = new SettingDouble(Sigma, "Sigma for Gauss", delegate(double d)
            {
                Sigma = d;
            });
            return st;
        }


        #endregion

        /// <summary>
        /// Reports the base RBF kernel type, not this subclass.
        /// </summary>
        public override Type GetBaseType()
        {
            return typeof(RBFKernel);
        }

    }
}
