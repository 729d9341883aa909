using System;
using System.Windows.Forms;

using Jaltavan.Core;
using Jaltavan.Learning;
using Jaltavan.Settings;

namespace Jaltavan.Plugins.ControlSystems{
	/// <summary>
	/// XProp Static control system implementation.
	/// </summary>
	public class StaticXPropGUI : StaticXProp, GControlSystem, IPlugin, XPropPanelHost{
		private Gui gui;
		
		///<exclude />
		public StaticXPropGUI() : base(){}
		
		protected override void RunSample(){
			// Yields the thread before each sample so the UI thread can keep up while training
			// runs.
			System.Threading.Thread.Sleep(0);
			base.RunSample();	
		}

		/// For internal use only, don't touch. Or any way really, but I'm warning you =)
		public SettingsFormatted SettingsObject{get{return new Settings(this);}}
		
		/// <summary>
		/// The standard GUI for this control system.
		/// </summary>
		public Control Gui{
			get{
				// Builds the panel lazily, so each instance owns exactly one Gui.
				if(gui == null)	return gui = new Gui(this);
				return gui;
			}
		}

		public void debchain(){
			Console.Error.WriteLine(chain.Count > 0 ? "-= Chain =-" : "-= Empty Chain =-");
			for(int i = 0;i < chain.Count;i++) Console.Error.WriteLine("" + i + ": " + chain[i]);
		}

		public void ReCalc(){
			// Lengths are recalculated only while paused with a chain present. Any failure is
			// swallowed, so opening the panel never throws.
			if(paused && chain != null){
				try{
					this.calcLengths(false);
				}
				catch{
				}
			}
		}
		
		public SettingTable GetSettings(){return new SettingsRedux(this).GetSettings();}
	}
}
