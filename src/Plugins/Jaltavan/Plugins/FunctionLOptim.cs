/*
 * Exposes a FunctionLayerGui's channel count to optimization as one integer setting named
 * Channels, read from the first input count along with the values 1 and 20. Writing settings back
 * replaces Inputs with a one-element array, ignores other names, and the layer offers no child
 * optimizables.
 */
using System.Collections.Generic;
using Jaltavan.Learning;
using Jaltavan.Core;
using Jaltavan.Functions;

namespace Jaltavan.Plugins
{
	public class FunctionLOptim : OptimizationTable
	{
		private FunctionLayerGui target;
		public FunctionLOptim(FunctionLayerGui target)
		{
			this.target=target;
		}
		public OptimizationSetting[] OptSettings
		{
			get
			{
				List<OptimizationSetting> opt = new List<OptimizationSetting>();
				opt.Add(new OptSetting<int>("Channels", target.Inputs[0], new int[] { 1, 20 }, false, target));
				return opt.ToArray();
			}
			set
			{
				foreach (OptimizationSetting os in value)
				{

					switch (os.Name)
					{
						case "Channels":
							target.Inputs=new int[]{(os as OptSetting<int>).Value};
							break;
						default:
							break;
					}
				}
			}
		}

		public Optimizable[] OptChildren
		{
			get
			{
				return new Optimizable[] {  };
			}
			set
			{
			}
		}
	}
}
