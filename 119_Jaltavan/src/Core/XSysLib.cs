using Jaltavan;
using Jaltavan.Core;
using Jaltavan.Maths;

namespace Jaltavan.Core
{
	public class XSysLib
	{
		public static BasicLibrary<Wizard> WizardLib=new BasicLibrary<Wizard>();

		public static void InitLib() 
		{
            // Replaces the instance, so references taken earlier keep the empty library.
            WizardLib =new BasicLibrary<Wizard>(TypeHolder.GetTypes(typeof(Wizard)));
		}
	}
}
