/*
 * Adds settings support to KAUpdateRule: GetSettings builds a single LearningOn entry whose
 * callback writes back, and GetBaseType reports plain KAUpdateRule.
 */
using System;
using Jaltavan.GLib;
using Jaltavan.Learning;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins.SVM
{
	internal class KAUpdateRuleGUI : KAUpdateRule, GUpdateRule, SettingProvider
	{
		// Set the graphical user interface for the KAUpdateRule and KernelHolder.
		public SettingTable GetSettings()
		{
			SettingTable ret = new SettingTable();
			ret["Learning", "LearningOn"] = new SettingBool(LearningOn, "Switches learning on/off", delegate(bool l)
			{LearningOn = l;
			});
						
			return ret;
		}
		
		
		public override Type GetBaseType() { return typeof(KAUpdateRule);}
	}
}
