using System;
using System.Windows.Forms;
using Jaltavan.Learning;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Settings;

namespace Jaltavan.Plugins
{
	/// <summary>
	/// A GUI representing the FunctionLayer with editable settings and visible GUI representation.
	/// </summary>
	public class FunctionLayerGui : FunctionLayer, GuiPlug, SettingProvider, DescribedItem, Optimizable
	{
		private FunctionLayerControl gui;
		private FunctionLayerSettings settings;
		internal Jaltavan.Maths.Matrix matrix;

		/// <summary>
		/// Replaced in the constructor by the configured value when one is set.
		/// </summary>
		static string defaultf="Jaltavan.Plugins.Functions.TanhGUI";
		internal int buffer=5;
		
		/// <summary>
		/// Creates a new instance of the FunctionLayer.
		/// </summary>
		public FunctionLayerGui()
		{
			// Each new instance reads the configuration again and stores the result in the shared
			// static field.
			defaultf=ConfigManager.GetParam("Jaltavan_FunctionLayerGui_DefaultFunction",defaultf);
			f=SysLib.FunctionLib.GetInstance(defaultf);
			
			// Starts with an empty matrix so that the control has something to show before the
			// first render.
			matrix=new Jaltavan.Maths.Matrix(0,0);

			//create new gui handler
			gui=new FunctionLayerControl(this);
			
			settings=new FunctionLayerSettings(this);
		}

		public override Type GetBaseType()
		{
			return typeof(FunctionLayer);
		}
		
		/// <summary>
		/// The number of channels.
		/// </summary>
		public int Channels
		{
			get
			{
				return chn;
			}
			set
			{
				chn=value;
				// The bias depends on the channel count, so it is rebuilt on every assignment.
				InitBias();
			}
		}

		/// <summary>
		/// Renders the function in a new matrix.
		/// </summary>
		/// <param name="samples">Number of different input samples the function will be evaluated at. The input range is the function's default range.</param>
		public void RenderFunction(int samples)
		{
			// Samples are spread across the function's default range and replace the previous
			// matrix.
			matrix=RenderFunction(samples,f.DefaultMin,f.DefaultMax);
		}
		public Signal OSig
		{
			get
			{
				return outSignal;
			}
		}
		#region GuiPlug Members

		public IControl Control
		{
			get { return gui;  }
		}

		#endregion
		
		#region NamedItem Members

		public  string[] Category
		{
			get { return new string[]{"Basic"};	}
		}

		#endregion

		#region Optimizable Members

		public OptimizationTable OptTable
		{
			// A new table is built on every read, and assignments to this property are ignored.
			get{ return new FunctionLOptim(this); }
			set{}
		}

		#endregion

		#region DescribedItem Members

		public string Description
		{
			get
			{
				return "The Function Layer applies a function\nand a bias to an incoming signal. The bias is adaptable.";
			}
		}

		#endregion

		#region SettingProvider Members

		public SettingTable GetSettings()
		{
			return settings.GetSettings();
		}
		#endregion
		internal FeatureDynamics FeatDyn
		{
			get{return featDyn;}
			set{featDyn=value;}
		}
	}
}
