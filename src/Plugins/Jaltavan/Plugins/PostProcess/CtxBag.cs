/*
 * Groups a namespace, a bag name and the DocXmlWriter receiving output.
 */
namespace Jaltavan.Plugins.PostProcess {

	using System;

	internal class CtxBag {
		public String NameSpace;
		public String BagName;
		public DocXmlWriter Doc;
	}
}
