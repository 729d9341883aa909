/*
 * Adds editor integration to RBFLayer. The layer owns a settings object and a drawing control,
 * each built with a reference back to it and reached through GetSettings and Control. At
 * construction, the distance metric is created from a class name read from configuration, with a
 * default name supplied. The Input property opens the inherited input signal for reading and
 * writing, and the control reads it to count winning units.
 */
using System;
using System.Windows.Forms;
using Jaltavan.Maths;
using Jaltavan.Core;
using static Jaltavan.Core.SysLib;
using Jaltavan.Learning;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using Jaltavan.GLib.Plot;


namespace Jaltavan.Plugins
{
    public class RBFLayerGUI : RBFLayer, GuiPlug, SettingProvider, DescribedItem {

        // --------------------------------------------------------
        //                        FIELDS
        //
        // --------------------------------------------------------
        private RBFLayerSettings settings;
        private RBFLayerControl control;

        // --------------------------------------------------------
        //                     CONSTRUCTOR
        //
        // --------------------------------------------------------
        #region Constructor
        /// <summary>
        /// Creates a new RBFLayer with default settings and the
        /// distance metric named in the configuration.
        /// </summary>
        public RBFLayerGUI()
        {
            // Create a new settings object and a new control object.
            settings = new RBFLayerSettings(this);
            // The control gets this layer so it can read the sizes and input while painting; the
            // Inputs and Outputs arrays then need at least one entry each.
            control = new RBFLayerControl(this);

            
            // The name is read each time a layer is constructed, so every new layer picks up the
            // configured metric.
            string metricname = ConfigManager.GetParam(
                "RBFLayer_ErrorMetric",
                "Jaltavan.Plugins.ErrorMetrics.L1Metric"
                );

            // Sets the inherited metric field to the instance the metric library returns for that
            // name.
            this.metric = SysLib.ErrorMetricLib.GetInstance(metricname);
        }
        #endregion


        // --------------------------------------------------------
        //                      PROPERTIES
        //
        // --------------------------------------------------------
        public Signal Input {
            // The control reads this while painting and treats null as having no data to count.
            get { return input; }
            set { base.input = value; }
        }


        // --------------------------------------------------------
        //                        METHODS
        //
        // --------------------------------------------------------
		public override Type GetBaseType()
		{
			// Reports RBFLayer, not this subclass, as the component's base type.
			return typeof(RBFLayer);
		}



        // --------------------------------------------------------
        //                    GUIPLUG IMPL.
        //
        // --------------------------------------------------------
        public IControl Control {
            get { return control; }
        }
        public string[] Category {
            get {
                // A new array is built on each call, so a caller changing it does not affect later
                // calls.
                return new string[] { "Unsupervised" };
            }
        }
        public string Description {
            get {
                return "The RBF Layer component is a radial basis function component\n" +
                       "that in combination with a competitive update rule\n" +
                       "can perform localized regression.";
            }
        }

        // --------------------------------------------------------
        //                  SETTINGPROVIDER IMPL.
        //
        // --------------------------------------------------------
        public SettingTable GetSettings() {
            // Delegates to the settings object, which builds a new table on every call.
            return settings.GetSettings();
        }

	}
}
