/*
 * Keeps one shared library of WizardStage types; InitLib swaps the default-constructed instance
 * for one built from the types TypeHolder returns for WizardStage.
 */
using Jaltavan;
using Jaltavan.Core;
using Jaltavan.Maths;

namespace Jaltavan.Core
{
	public class XSysLib
	{
		public static BasicLibrary<Jaltavan.GLib.WizardStage> WizardLib=new BasicLibrary<Jaltavan.GLib.WizardStage>();

		public static void InitLib() 
		{
            WizardLib =new BasicLibrary<Jaltavan.GLib.WizardStage>(TypeHolder.GetTypes(typeof(Jaltavan.GLib.WizardStage)));
		}
	}
}
