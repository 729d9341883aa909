/*
 * Builds the settings table for a FunctionLayerGui: input and output counts, bias, lock flag and
 * activation function, followed by the function's own settings when it supplies any. Each
 * GetSettings call rebuilds the table from the layer's current state and binds each entry to a
 * callback that writes back to the layer. While the layer is unlocked and its feature dynamics
 * hold Symetric without Locked, count edits set Inputs directly and Release buttons are offered;
 * otherwise edits go through FixInp and FixOut.
 */
using Jaltavan.Core;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using Jaltavan.Functions;
using SysLib=Jaltavan.Core.SysLib;

namespace Jaltavan.Plugins
{
	public class FunctionLayerSettings : SettingProvider
	{
		FunctionLayerGui target;
		SettingTable settings;

		public FunctionLayerSettings(FunctionLayerGui target)
		{
			this.target=target;
		}
		/// <summary>
		/// XOR with this mask toggles both flags at once: Symetric alone becomes Locked alone and
		/// back, and both flags set becomes neither.
		/// </summary>
		const FeatureDynamics flip=FeatureDynamics.Symetric|FeatureDynamics.Locked;

		public SettingTable GetSettings()
		{
			settings=new SettingTable();		
			// Masking with flip and comparing to Symetric passes only when Symetric is set and
			// Locked is not.
			if( (!target.Locked) && ((target.FeatDyn&flip)==FeatureDynamics.Symetric))
			{
				settings["Layout",2,"Inputs"]=new SettingInt(target.Inputs[0],
					"Number of inputs (which is equal to the number of outputs)", 
					delegate(string n, Setting<int> s)
					{
						target.Inputs=new int[]{ s.Value };
					});
				settings["Layout","Release Inputs"]= new SettingButton("Release","Allows features to adjust fluidly again.",
					delegate
					{
						target.FeatDyn^=flip;
					});
			}
			else
			{
				settings["Layout",2,"Inputs"]=new SettingInt(target.Inputs[0],
					"Number of inputs (which is equal to the number of outputs)", new SingleEventHandler<int>(FixInp));
			}

			if( (!target.Locked) && (target.FeatDyn&flip)==FeatureDynamics.Symetric)
			{
				// In this branch the Outputs entry reads and writes Inputs rather than Outputs.
				settings["Layout","Outputs"]=new SettingInt(target.Inputs[0],
					"Number of outputs (which is equal to the number of inputs)", 
					delegate(string n, Setting<int> s)
					{
						target.Inputs=new int[]{ s.Value };
					});
				settings["Layout","Release Outputs"]=new SettingButton("Release","Allows features to adjust fluidly again.",
					delegate
					{
						target.FeatDyn^=flip;
					});
			}
			else
			{
				settings["Layout","Outputs"]=new SettingInt(target.Inputs[0],
					"Number of outputs (which is equal to the number of inputs)", new SingleEventHandler<int>(FixOut));
			}

			settings["Layout","Biased"]=new SettingBool(target.Biased,
				"Sets/gets if the function layer should have an adaptive bias.",
				delegate(string n, Setting<bool> s)
				{
					target.Biased=s.Value;
				});

			settings["Layout","Locked"]=new SettingBool(target.Locked,
				"ocked layers ignore reset signals.",
				delegate(string n, Setting<bool> s)
				{
					target.Locked=s.Value;
				});

			settings["Layout","Function"]=new SettingTypeLib<Function>(target.Function, SysLib.FunctionLib.ToArray(),"Activation function.",
				SysLib.FunctionLib,
				delegate(Function f)
				{target.Function=f;});

			if(target.Function is SettingProvider)
			{
				SettingTable fset=(target.Function as SettingProvider).GetSettings();
				// Moves the function's own entries into a separate category before they are merged
				// into the layer's table.
				fset.ForceCategory("Function Settings",250);
				settings=settings+fset;
			}
			return settings;
		}

		private void FixInp(int n)
		{
			target.Inputs=new int[]{ n };
			// If only Locked is set, toggling restores Symetric alone, so the next GetSettings
			// offers the directly editing entries again.
			if((target.FeatDyn&flip)==FeatureDynamics.Locked)
				target.FeatDyn^=flip;
		}

		private void FixOut(int n)
		{
			target.Outputs=new int[]{ n };
			if((target.FeatDyn&flip)==FeatureDynamics.Locked)
				target.FeatDyn^=flip;
		}

	}
}
