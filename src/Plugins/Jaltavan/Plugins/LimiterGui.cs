/*
 * Wraps the Limiter with an editor control and a settings helper, both built in the constructor
 * with a back-reference to this instance, and forwards settings requests to that helper.
 */
using System;

using Jaltavan.Core;
using Jaltavan.Settings;


namespace Jaltavan.Plugins
{
	public class LimiterGui : Limiter, GuiPlug, SettingProvider, DescribedItem
	{
		LimiterControl gui;
		LimiterSettings settings;

		public LimiterControl Gui
		{
			get { return this.gui; }
			set { this.gui = value; }
		}

		public LimiterGui()
		{
			// Both helpers receive this instance, so they read and write this limiter's own
			// properties.
			this.gui = new LimiterControl(this);
			this.settings = new LimiterSettings(this);
		}

		public override Type GetBaseType()
		{
        	// Reports Limiter, not this subclass, as the base type.
        	return typeof(Limiter);
		}

		public IControl Control
		{
			get 
			{
				return gui;
			}
		}


		public string[] Category
		{
			get
			{
      			return new string[] { "Filter" };
			}
		}


		public FeatureDynamics FeatureDynamics
		{
			get
			{
				return FeatureDynamics.Mono | FeatureDynamics.Output;
			}
		}

		public string Description
		{
			get { return "The Limiter amplifies strong input features\nand suppresses weak ones. In hardmaxmode the limiter\nonly outputs the strongest feature."; }
		}

		public SettingTable GetSettings()
		{
			return settings.GetSettings();
		}
	}
}
