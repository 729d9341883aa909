/*
 * Plugs the weight layer into the host's GUI and settings system. The constructor builds a display
 * control and a settings builder, and each holds a reference back to this layer. The remaining
 * members hand those out or expose inherited fields (fixed weights, feature dynamics flags) to the
 * other classes of this namespace.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Jaltavan.Maths;
using Jaltavan.Core;

namespace Jaltavan.Plugins {
	public class WeightLayerGUI : WeightLayer, GuiPlug, Jaltavan.Settings.SettingProvider, DescribedItem {
        private IControl theGui;
        private WeightLayerSettings settings;
		
        // buffer value used to determine when feature is overlapped by another
        internal int buffer = 30;

		public WeightLayerGUI() {
			theGui = new WeightLayerGui(this);
            settings = new WeightLayerSettings(this);
		}
		
        /// <summary>
        /// Reports the plain WeightLayer as the underlying type rather than this GUI subclass.
        /// </summary>
        public override Type GetBaseType() {
			return typeof(WeightLayer);
        }

        internal System.Collections.SortedList FixedWeights{
            get{ return fixedWeights; }
        }
			
#region interface
		public IControl Control{
			get{ return theGui; }
		}

        public String[] Category
		{
			get{ return new String[]{"Basic"}; }
		}
        /// <summary>
        /// Access to dynamic flags
        /// </summary>
        internal FeatureDynamics FeatDyn{
            get{return this.featDyn;}
            set{featDyn = value;}
        }

        public String Description{
            get{return "The Weight Layer is the fundamental form of \r\nlong-term memory for an adaptive system.\r\nEach input is connected to each output and \r\nscaled by a weight.";}
        }

        /// <summary>
        /// The settings builder creates a new table on each call, so it reflects the layer's state
        /// at that moment.
        /// </summary>
        public Jaltavan.Settings.SettingTable GetSettings() {
            return settings.GetSettings();
        }		
#endregion interface
	} 
}
