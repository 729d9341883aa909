/*
 * Pairs coupling nodes with small clickable controls: GFrotCoupling extends FrontCoupling and
 * GEndCoupling extends EndCoupling, and each builds its nested Ctrl around itself in its
 * constructor and returns it from Control. Ctrl paints a light blue square labelled IN or OUT, and
 * each click appends one more entry of value 1 to the owner's Outputs or Inputs array. Both
 * classes report no categories and an empty name.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using Jaltavan.Maths;
using Jaltavan.Core;

namespace Jaltavan.Core{
	public class GFrotCoupling:FrontCoupling,GuiPlug{
		IControl ctrl;
		public GFrotCoupling():base(){
			ctrl=new Ctrl(this);
		}

		/// <summary>
		/// Chains to the parameterless constructor, so the control already exists when IDTag is
		/// set.
		/// </summary>
		public GFrotCoupling(string name):this(){//for derived classes
			IDTag=name;
		}

		public IControl Control{
			get{ return ctrl; }
		}

		public string[] Category{
			get { return new string[0]; }
		}
		public string Name{
			get { return ""; }
		}

		public class Ctrl:IControl{
			FrontCoupling target;

			public Ctrl(FrontCoupling coup):base(){
				this.target=coup;
			}

			public override void SyncGui(){}
			protected override void OnPaint(PaintEventArgs e){
				base.OnPaint(e);
				e.Graphics.FillRectangle(Brushes.LightSkyBlue,e.ClipRectangle);
				// The text height is 40% of the control width in pixels, and the text starts 10%
				// of the width in from the top left; the font is disposed once drawn.
				Font font=new System.Drawing.Font(System.Windows.Forms.Control.DefaultFont.FontFamily,Width*.4f,GraphicsUnit.Pixel);
				e.Graphics.DrawString("IN",font,Brushes.SteelBlue,Width*.1f,Width*.1f);
				font.Dispose();
			}
			protected override void OnClick(System.EventArgs e){
				base.OnClick(e);
				// Builds a copy one slot longer and assigns it back through the setter, e.g. [1,0]
				// becomes [1,0,1].
				int[] newO=new int[target.Outputs.Length+1];
				target.Outputs.CopyTo(newO,0);
				newO[newO.Length-1]=1;
				target.Outputs=newO;
			}
		}
	}

	public class GEndCoupling:EndCoupling,GuiPlug{
		IControl ctrl;
		public GEndCoupling():base(){
			ctrl=new Ctrl(this);
		}

		public GEndCoupling(string name):this(){//for derived classes
			IDTag=name;
		}

		public IControl Control{
			get{ return ctrl; }
		}

		public string[] Category{
			get { return new string[0]; }
		}
		/// <summary>
		/// Explicit interface implementation, so Name is reachable only through NamedItem.
		/// </summary>
		string NamedItem.Name{
			get { return ""; }
		}

		public class Ctrl:IControl{
			EndCoupling target;

			public Ctrl(EndCoupling coup):base(){
				this.target=coup;
			}

			public override void SyncGui(){}
			protected override void OnPaint(PaintEventArgs e){
				base.OnPaint(e);
				e.Graphics.FillRectangle(Brushes.LightSkyBlue,e.ClipRectangle);
				Font font=new System.Drawing.Font(System.Windows.Forms.Control.DefaultFont.FontFamily,Width*.4f,GraphicsUnit.Pixel);
				e.Graphics.DrawString("OUT",font,Brushes.SteelBlue,Width*.1f,Width*.1f);
				font.Dispose();
			}
			protected override void OnClick(System.EventArgs e){
				base.OnClick(e);

				// Same one-slot growth as in GFrotCoupling, applied to Inputs instead of Outputs.
				int[] newI=new int[target.Inputs.Length+1];
				target.Inputs.CopyTo(newI,0);
				newI[newI.Length-1]=1;
				target.Inputs=newI;
			}
		}
	}
}
