/*
 * Wraps a fuzzy inference component for a plugin host, adding a settings panel and two editors.
 * FuComGUI starts with one input and one output variable, each with three triangular sets, and
 * adds or removes variables in sys when the input or output count changes. FuComSettings builds a
 * SettingTable whose callbacks write back into FuComGUI. Counts pass through one-element arrays,
 * and only the first element is read or written.
 */
using System;
using Jaltavan.Fuzzy;
using System.Collections.Generic;
using Jaltavan.Core;
using System.Windows.Forms;
using Jaltavan.Settings;

namespace Jaltavan.Plugins.Fuzzy
{
	
	public class FuComSettings : SettingProvider
	{
		FuComGUI target;

		public FuComSettings(FuComGUI target)
		{
			this.target = target;
		}
		
		/// <summary>
		/// Rebuilt on every GetSettings call, so each table holds the values target has at that
		/// moment.
		/// </summary>
		SettingTable settings;
		
		public SettingTable GetSettings()
		{
			settings = new SettingTable();
			settings["Layout","Inputs"] = 
					new Settings.Common.SettingInt((target.Inputs)[0],"Number of inputs",delegate(int a){
					      target.Inputs = new int[]{a};
					      });
			settings["Layout","Outputs"] = 
						new Settings.Common.SettingInt((target.Outputs)[0],"Number of outputs",delegate(int a){
					      target.Outputs = new int[]{a};
					      });
			settings["Layout","Scale"] = 
						new Settings.Common.SettingBool(target.FixedScale,"Determines if the output of the component should be scaled from -1 to 1"
					     ,delegate(bool a){target.FixedScale = a;});
			settings["Editors","MFEditor"] = 
						new Settings.Common.SettingButton("Show","Show Membership Function Editor",delegate{target.ShowMFE();});
			settings["Editors","Rule Editor"] = 
						new Settings.Common.SettingButton("Show","Show Rule Editor",delegate{target.ShowRule();}); 
			
			
			return settings; 
		}
	}


	public class FuComGUI : FuCom, GuiPlug, SettingProvider, DescribedItem
	{
		FuComControl gui;
		FuComSettings settings;

		internal MFEditor mfe;

		internal RuleEditor re;
		
		
		public FuComGUI()
		{
			mfe = new MFEditor();
			re = new RuleEditor();
			TriangleGUI tri = new TriangleGUI();
			GaussGUI gm = new GaussGUI();
			settings = new FuComSettings(this);
			gui = new FuComControl(this);
			// Sends change events from the membership function editor to the rule editor.
			mfe.SystemChangedEvent += re.mfe_SystemChangedEvent;
			
			// Each call appends another Inp0 and Out0 to sys, so it runs once here.
			InitSystem();
		}
		
		internal void InitSystem()
		{
			FuzzyVariable inp0 = new FuzzyVariable("Inp0",0,1);
			FuzzySet[] setsf = GenerateSets(3);
			inp0.Sets.AddRange(setsf);
			sys.Variables.Add(inp0);
			
			FuzzyVariable out0 = new FuzzyVariable("Out0",0,1);
			FuzzySet[] setss = GenerateSets(3);
			out0.Sets.AddRange(setss);
			out0.Output = true;
			sys.Variables.Add(out0);
		}
		
		
		public override int[] Inputs
		{
						                         
			get {return new int[]{inputs};}
			set {SetInputs(value[0]);}
		}
		public override int[] Outputs
		{
			get {return new int[]{outputs};}
			set {SetOutputs(value[0]);}
		}
		
		public void SetInputs(int inputs)
		{
			// dif is negative when shrinking: going from 5 inputs to 2 gives dif -3, so the loop
			// below removes three variables. A count of zero or less returns before anything
			// changes.
			int oldinputs = Inputs[0];
			int dif = inputs - oldinputs;
			if(inputs <= 0) return;
			if(inputs < oldinputs)
			{
				int counter = 0;
				// Walks from the highest index down, so removing an entry never shifts the index
				// of one still to be checked, and the last inputs added go first; entries marked
				// Output are skipped.
				for(int i = sys.Variables.Count; i > 0; i--)
				{
					if(!sys.Variables[i-1].Output)
					{
						sys.Variables.RemoveAt(i-1);
						counter ++;
						if(counter == -dif) break;
					}
				}
				
			}
			else
			{
				for(int i = 0; i < dif; i++)
				{
					// Numbering continues from the old count: going from 2 inputs to 4 adds Inp2
					// and Inp3. An unchanged count gives dif 0 and adds nothing.
					FuzzyVariable newinp = new FuzzyVariable("Inp" + (oldinputs + i),0,1);
					FuzzySet[] setsf = GenerateSets(3);
					newinp.Sets.AddRange(setsf);
					sys.Variables.Add(newinp);
				}
			}
			
			// The count is stored only after sys has been adjusted, so Inputs reports the old
			// value during the change.
			this.inputs = inputs;
		}
		
		public void SetOutputs(int outputs)
		{
			int oldoutputs = Outputs[0];
			// Mirrors SetInputs, but it adds and removes only variables marked Output.
			int dif = outputs - oldoutputs;
			if(outputs <=0) return;
			if(outputs < oldoutputs)
			{
				int counter = 0;
				// Removal scans from the last entry down and takes only entries marked Output.
				for(int i = sys.Variables.Count; i > 0; i--)
				{
					if(sys.Variables[i-1].Output)
					{	
						sys.Variables.RemoveAt(i-1);
						counter++;
						if(counter == -dif) break;
					}
				}
			}
			else
			{
				for(int i = 0; i <dif; i++)
				{
					FuzzyVariable newoutput = new FuzzyVariable("Out" + (oldoutputs + i),0,1);
					FuzzySet[] setss = GenerateSets(3);
					newoutput.Sets.AddRange(setss);
					newoutput.Output = true;
					sys.Variables.Add(newoutput);
				}
			}
			
			this.outputs = outputs;
		}
		
		FuzzySet[] GenerateSets(int p)
		{
			List<FuzzySet> sets = new List<FuzzySet>();
			
			// With p = 3 the range is 0.5, so the peaks sit at 0, 0.5 and 1, with feet 0.4 either
			// side. Neighbouring sets overlap, and the outer triangles reach past 0 and 1.
			double range = 1.0/(p-1);
			for(int i = 0; i < p; i++)
			{
				double x = i*range-0.4;
				double y = i*range;
				double z = 0.4+i*range;
				TriangleGUI tri = new TriangleGUI(x,y,z);
				sets.Add(new FuzzySet("MF"+(i+1),tri));
			}
			
			return sets.ToArray();
		}

		public override Type GetBaseType()
		{
			return typeof(FuCom);
		}
		public bool FixedScale {
			get {return fixedscale;}
			set {fixedscale = value;}
		}

		#region GuiPlug Members

		public IControl Control {
			get { return gui; }
		}

		public string[] Category {
			get { return new string[]{"Filter"}; }
		}

		#endregion

		internal void ShowRule()
		{
			// This toggles the editor. The system is loaded only when the editor is being shown,
			// so later changes to sys appear after it is reopened.
			if(!re.Visible)
			{
				re.LoadSystem(sys as FuzzySystem);
				re.Visible = true;
			}
			else
				re.Visible = false;
		}
		
		internal void ShowMFE()
		{
			if(!mfe.Visible)
			{
				mfe.LoadSystem(sys as FuzzySystem);
				mfe.Visible = true;
			}
			else
				mfe.Visible = false;
		}

		#region DescribedItem Members

		public string Description {
			get { return "The Fuzzy Logic component allows you to construct a\nFuzzy Inference System by specifying mebership functions and rules"; }
		}

		#endregion

		#region SettingProvider Members

		public SettingTable GetSettings()
		{
			// Delegates to FuComSettings, so each call builds a fresh table.
			return settings.GetSettings();
		}

		#endregion
	}
}
