/*
 * Builds the settings and the drawing panel for a Hebbian weight layer. HebbianSettings makes a
 * setting table whose input and output editors depend on the target's lock state and feature
 * flags, and its callbacks write new sizes and flags back to the target. HebbianGUI ties one
 * settings object and one control to itself and lets the settings code change the inherited
 * feature flags. HebbianControl caches the layer sizes on SyncGui and paints the data matrix as
 * lines running from the left edge to the right edge.
 */
using System;
using Jaltavan.Maths;
using Jaltavan.Core;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using Matrix = Jaltavan.Maths.Matrix;

namespace Jaltavan.Plugins
{
	public class HebbianSettings : Jaltavan.Settings.SettingProvider
	{
		/// <summary>
		/// XOR with this mask toggles both input bits at once, so a state with only MixedInA
		/// becomes one with only LockedI, and back again.
		/// </summary>
		const FeatureDynamics inFlip = FeatureDynamics.MixedInA | FeatureDynamics.LockedI;
		const FeatureDynamics otFlip = FeatureDynamics.LockedO | FeatureDynamics.MixedOutA;

		HebbianGUI target;
		Jaltavan.Settings.SettingTable settings;

		public HebbianSettings(HebbianGUI target)
		{
			this.target = target;
		}

		public Jaltavan.Settings.SettingTable GetSettings()
		{
			settings=new Jaltavan.Settings.SettingTable();
			// This branch runs only when the target is unlocked and MixedInA is the only one of
			// the two input bits that is set; every other case falls to FixInp.
			if(!target.Locked && (target.FeatDyn & inFlip)==FeatureDynamics.MixedInA)
			{
				// The callback replaces Inputs with a one-element array holding the new count.
				settings["Layout",2,"Inputs"]=new Jaltavan.Settings.Common.SettingInt(
					target.Inputs[0],
					"Number of inputs", 
					delegate(string n,Jaltavan.Settings.Setting<int> s) {target.Inputs=new int[]{s.Value};});
				// Pressing the button flips both input bits, so the next GetSettings call takes
				// the else branch.
				settings["Layout","Release Inputs"]=new Jaltavan.Settings.Common.SettingButton(
					"Release", 
					"Allows features to adjust fluidly again.", 
					delegate {target.FeatDyn^=inFlip;});
			}
			else
			{
				// FixInp sets the size and may also switch the flags, as traced below.
				settings["Layout",2,"Inputs"]=new Jaltavan.Settings.Common.SettingInt(
					target.Inputs[0],
					"Number of inputs.", 
					new SingleEventHandler<int>(this.FixInp));				
			}
			// This mirrors the input logic, using the output bits and FixOut.
			if(!target.Locked && (target.FeatDyn & otFlip)==FeatureDynamics.MixedOutA)
			{
				settings["Layout","Outputs"]=new Jaltavan.Settings.Common.SettingInt(
					target.Outputs[0],
					"Number of outputs", 
					delegate(string n,Jaltavan.Settings.Setting<int> s) {target.Outputs=new int[]{s.Value};});
				settings["Layout","Release Outputs"]=new Jaltavan.Settings.Common.SettingButton(
					"Release", 
					"Allows features to adjust fluidly again.", 
					delegate {target.FeatDyn^=otFlip;});
			}
			else
			{	
				settings["Layout","Outputs"]=new Jaltavan.Settings.Common.SettingInt(
					target.Outputs[0],
					"Number of outputs.", 
					new SingleEventHandler<int>(this.FixOut));
			}
			// The callback writes the new noise level straight to the target, with no range check
			// here.
			settings["Settings",250,"Noise level"]=new Jaltavan.Settings.Common.SettingDouble(
				target.NoiseLevel,
				"The boundries for initial randomization.", 
				delegate(string n,Jaltavan.Settings.Setting<double> s) {target.NoiseLevel=s.Value;});

			return settings;
		}

		private void FixInp(int n)
		{
			target.Inputs=new int[]{n};
			// With only LockedI set among the input bits, the XOR leaves only MixedInA set, so an
			// unlocked target shows the mixed editor and Release button next time.
			if((target.FeatDyn & inFlip)==FeatureDynamics.LockedI)
			{
				target.FeatDyn^=inFlip;
			}
		}

		private void FixOut(int n)
		{
			target.Outputs=new int[]{n};
			if((target.FeatDyn & otFlip)==FeatureDynamics.LockedO)
			{
				target.FeatDyn^=otFlip;
			}
		}
	}

	/// <summary>
	/// The GUI part of the Hebbian Plug-Inn.
	/// </summary>
	public class HebbianGUI : Hebbian, Jaltavan.Core.GuiPlug, Jaltavan.Core.NamedItem, Jaltavan.Core.UniqueItem, Jaltavan.Settings.SettingProvider, Jaltavan.Core.DescribedItem
	{
		HebbianSettings settings;
		HebbianControl control;
		public HebbianGUI()
		{
			settings=new HebbianSettings(this);
			control=new HebbianControl(this);
		}
			
		#region NonStatic Properties
		
		public Jaltavan.Core.IControl Control
		{
			get
			{
				return control;
			}
		}
		
		public string[] Category
		{
			get
			{
				return new string[]{"Unsupervised"};
			}
		}		
		
		public string Description
		{
			get
			{
				return 
"The Hebbian Layer is a Weight Layer based structure\nused for unsupervised hebbian type learning.";
			}
		}
		#endregion
		
		public Jaltavan.Settings.SettingTable GetSettings()
		{			
			return settings.GetSettings();
		}
		
		/// <summary>
		/// This hides the base member and is internal, which lets HebbianSettings flip the
		/// inherited featDyn bits.
		/// </summary>
		new internal FeatureDynamics FeatDyn
		{
			get {return featDyn;}
			set {featDyn=value;}
		}
	}
	
	/// <summary>
	/// This is the GUI class for the hebbian layer. It is currently able to display
	/// the full weight layer if there is not too many nodes, otherwise it will draw
	/// a generic pattern. It does not provide a whole lot of control as it is right 
	/// now.
	/// </summary>
	public class HebbianControl : IControl
	{		
		enum WeightDrawMode {DrawGeneric,DrawReal};
		ImageList medImg;
		private IContainer components;	
		private HebbianGUI dad;		
		
		/// <summary>
		/// SyncGui fills these from the first element of the layer's size arrays.
		/// </summary>
		int ins;
		int outs;
		WeightDrawMode currentDrawMode=WeightDrawMode.DrawReal;

		public HebbianControl(HebbianGUI parentComponent)
		{
			InitializeComponent();
			dad=parentComponent;
		}

		/// <summary>
		/// Returns the first image of the list that InitializeComponent loads from resources.
		/// </summary>
		public override Image GetMediumIcon()
		{
			return medImg.Images[0];
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HebbianControl));
			this.medImg = new System.Windows.Forms.ImageList(this.components);
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.SuspendLayout();
			
			this.medImg.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("medImg.ImageStream")));			
			this.medImg.Images.SetKeyName(0, "heb32.jpg");
			
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
			this.ResumeLayout(false);
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose(disposing);
		}

		public override void SyncGui()
		{
			ins=dad.Inputs[0];
			outs=dad.Outputs[0];
			this.ReDraw();
		}

		/// <summary>
		/// Used for redrawing the control.
		/// </summary>
		public override void ReDraw()
		{
			base.ReDraw();
			this.Refresh();
		}		
		
		/// <summary>
		/// Real lines are drawn only when both dimensions are below a quarter of the height; for
		/// example, a height of 200 needs fewer than 50 rows and 50 columns, otherwise a 5x5
		/// pattern is drawn. Any exception ends painting, leaving whatever has been drawn so far.
		/// </summary>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
		{
			try
			{
				Graphics g=pe.Graphics;				
				g.Clear(Color.White);

				int x,y;
				Matrix m=dad.DataMatrix;
				x=m.Rows;
				y=dad.DataMatrix.Columns;

				if(WorkMode==Jaltavan.Core.WorkModes.Held)
				{					
					if(x<base.Height/4 && y<base.Height/4)
					{
						DrawLines(g,x,y,false,false);
						currentDrawMode=WeightDrawMode.DrawReal;
					}
					else
					{
						currentDrawMode=WeightDrawMode.DrawGeneric;
						DrawLines(g,5,5,false,false);
					}
					
					Brush b=Brushes.Black;
					int size=10;
					// The row count goes at the top-left, and the column count is right-aligned at
					// the bottom using its measured width.
					string numx=""+x;
					string numy=""+y;
					Font fon=new Font("Arial",(float)size);
					
					g.DrawString(numx,fon,b,0,0);
					g.DrawString(numy,fon,b,
						base.Width-g.MeasureString(numy,fon).Width,
						base.Height-(int)(size*1.5));
				}
				else if(WorkMode==Jaltavan.Core.WorkModes.Mutable)
				{
					if(x<base.Height/4 && y<base.Height/4)
					{
						// Only Mutable mode shades lines by weight, and only in real mode.
						DrawLines(g,x,y,false,true);
						currentDrawMode=WeightDrawMode.DrawReal;
					}
					else
					{
						currentDrawMode=WeightDrawMode.DrawGeneric;
						DrawLines(g,5,5,false,false);
					}

					Brush b=Brushes.DarkMagenta;
					int size=10;
					string numx=""+x;
					string numy=""+y;
					Font fon=new Font("Arial",(float)size);

					g.DrawString(numx,fon,b,0,0);
					g.DrawString(numy,fon,b,
						base.Width-g.MeasureString(numy,fon).Width,
						base.Height-(int)(size*1.5));
				}
			}
			catch{}			
		}


		/// <summary>
		/// Row i is a point on the left edge and column j a point on the right edge, both spaced by
		/// Height. For example, a height of 100 and 4 rows gives spacing 25, so row 1 sits at y=37.
		/// </summary>
		protected void DrawLines(Graphics g,int rows,int cols,bool colorize,bool paintweights)
		{

			g.SmoothingMode=SmoothingMode.AntiAlias;
			Pen sqrpen=new Pen(Brushes.SteelBlue,1);

			int xdist=base.Height/rows;
			int ydist=base.Height/cols;

			double min=0;
			double max=0;
			
			for(int i=0;i<rows;i++)
			{
				for(int j=0;j<cols;j++)
				{
					if(colorize)
					{
						int val=55;
						Color c=Color.FromArgb(val,val,val);
						sqrpen.Color=c;
					}
					else if(!paintweights)
					{
						sqrpen.Color=Color.Indigo;
					}
					else
					{
						Matrix m=dad.DataMatrix;
						// The bounds are found again for every cell, and max becomes the largest
						// absolute value.
						m.Bounds(out min, out max);
						max=(max>Math.Abs(min))?max:Math.Abs(min);

						// For example, with max 2 and a weight of -1, val is 127, which gives
						// alpha 128 in DarkRed.
						int val=(int)(255*(Math.Abs(dad.DataMatrix[i,j]))/max);
						
						if(val>255) val=255;
						if(val<1) val=1;

						// A zero weight counts as non-positive and is drawn DarkRed.
						if(dad.DataMatrix[i,j]>0)
						{
							sqrpen.Color=Color.DarkBlue;
						}
						else
						{
							sqrpen.Color=Color.DarkRed;
						}

						// The RGB of the chosen color is kept and only alpha is replaced, so
						// larger magnitudes draw fainter lines.
						sqrpen.Color=Color.FromArgb(255-val,sqrpen.Color.R,sqrpen.Color.G,sqrpen.Color.B);
						
					}
					g.DrawLine(sqrpen,0,i*xdist+xdist/2,base.Width,j*ydist+ydist/2);
				}
			}
		}
	}
}
