/*
 * Wraps the SOM as a GUI plugin that owns a settings builder and a drawing control, both bound
 * back to this instance, and picks its error metric from configuration at construction.
 */
using System;

using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Settings;

namespace Jaltavan.Plugins
{
    /// <summary>
    /// A SOM with a GUI interface
    /// </summary>
    public class SOMGui : SOM, GuiPlug, SettingProvider
    {
        private SOMSettings settings;
        private SOMControl control;
        /// <summary>
        /// Defaults to true; the control reads it on each paint to choose the U-matrix view over
        /// the design diagram.
        /// </summary>
        private bool showUmatrix = true;

        public bool ShowUmatrix
        {
            get { return showUmatrix; }
            set { showUmatrix = value; }
        }

        public SOMGui()
        {
            settings = new SOMSettings(this);
            control = new SOMControl(this);

            // The configured metric name is resolved through ErrorMetricLib, with the L1 metric
            // type name given as the fallback value.
            String name = ConfigManager.GetParam("RBFLayer_ErrorMetric", "Jaltavan.Plugins.ErrorMetrics.L1Metric");
            metric = SysLib.ErrorMetricLib.GetInstance(name);
        }

        #region GUIPlug Members
        public IControl Control
        {
            get { return control; }
        }
        #endregion

        #region DescribedItem Members
        public string[] Category
        {
            get { return new string[] { "Unsupervised" }; }
        }

        public string Description
        {
            get
            {
                return "The SoMap component is an unsupervised" +
                    "\nself organizing map (Kohonen)." +
                    "\nIt can be used for dimensionality reduction and clustering.";
            }
        }
        #endregion

        #region SettingProvider Members

        /// <summary>
        /// Each call hands over a newly built table from SOMSettings, so values reflect the SOM's
        /// state at call time.
        /// </summary>
        public SettingTable GetSettings()
        {
            return settings.GetSettings();
        }

        #endregion
    }
}
