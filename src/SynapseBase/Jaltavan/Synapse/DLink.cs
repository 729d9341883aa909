/*
 * Turns a core link between two plug boxes into a drawable wire. The constructor copies the ends
 * and control points and calls GeneratePath. That method lifts each end to its top-level group,
 * colours each end by its port index, and builds a cardinal curve: a loop when both ends share a
 * group, or a line between two group borders otherwise. The resulting path, end points and
 * midpoint feed drawing, labelling through Text, and hit testing through IntersectsWith and
 * Intersects.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Jaltavan.Maths;
using System.Drawing.Drawing2D;

namespace Jaltavan.Synapse {
	/// <summary>
	/// Defines a link (a wire).
	/// </summary>
	public class DLink {
		private Jaltavan.Core.GPlugBox to; // I/O
		private Jaltavan.Core.GPlugBox from; // I/O
		/// <summary>
		/// Optional control points relative to the wire, with x along start to end and y along its
		/// perpendicular; when null, only start and end go into the curve.
		/// </summary>
		private Jaltavan.Maths.Vector[] points = null;
		private float tension = .5f;
		private Jaltavan.Core.GLink link;
		private GraphicsPath path;
		private bool visible = false;
		private Jaltavan.Maths.Vector middle;
		private Jaltavan.Maths.Vector start;
		private Jaltavan.Maths.Vector end;

		private Color startColor=Color.IndianRed;
		private Color endColor=Color.ForestGreen;

		public DLink(Jaltavan.Core.GLink link){
			this.from=link.From;
			this.to=link.To;
			this.points=link.Points;
			this.link=link;
			GeneratePath();
		}

		public Jaltavan.Core.Group To{
			get { return to; }
		}
		public Jaltavan.Core.Group From{
			get { return from; }
		}

		public GraphicsPath GeneratePath(){
			List<PointF> points=new List<PointF>(2+(this.points!=null? this.points.Length:0));
			Jaltavan.Core.Group g1=from;
			// Climbs to the outermost group, because ports and positions are taken from that
			// level.
			while(g1.IsSubGroup)
				g1=g1.ParentGroup;
			Jaltavan.Core.Group g2=to;
			while(g2.IsSubGroup)
				g2=g2.ParentGroup;
			g1.UpdatePorts();
			List<Jaltavan.Core.PortRef> outputs=g1.Outputs;
			int i;
			for(i=0;i<outputs.Count;i++){
				// The loop leaves i at the index of the matching output port, which picks both the
				// start colour and the wire's slot among the outputs.
				if(outputs[i].Box==from&&outputs[i].P==((Jaltavan.Core.Link)link).FromPort){
					startColor=Jaltavan.GLib.ColorMap.Default[i];
					break;
				}
			}
			g2.UpdatePorts();
			List<Jaltavan.Core.PortRef> inputs=g2.Inputs;
			int j;
			for(j=0;j<inputs.Count;j++){
				// A hidden target box matches on the box alone, whatever the port.
				if(inputs[j].Box==to&&(inputs[j].P==((Jaltavan.Core.Link)link).ToPort||to.IsHidden)){
					endColor=Jaltavan.GLib.ColorMap.Default[j];
					break;
				}
			}
			if(g1==g2){
				// With both ends on one group, the wire is a loop from the right edge back to the
				// bottom edge, drawn only at base level or when the group asks for it.
				if(visible=(g1.IsBaseLevel||g1.ShouldShow(link))){
					start=g1.Location+g1.Size/2+new Vector(g1.Size.x/2+4,0);
					end  =g1.Location+g1.Size/2+new Vector(0,g1.Size.y/2+4);
					int outCount=g1.Outputs.Count;
					// Spreads ports evenly around the edge centre: with 3 outputs, i = 0, 1 and 2
					// shift the start by -1/3, 0 and +1/3 of the height.
					start.y+=g1.Size.y*((1-outCount)/2f+i)/outCount;
					int inCount=g2.Inputs.Count;
					end.x+=g1.Size.x*((1-inCount)/2f+j)/inCount;
					Vector d=(end-start)/2;
					points.Add((PointF)start);
					// The coefficients are 1−cos θ and sin θ for θ = 30°, 60°, 90°, 120° and 150°,
					// so the points follow a half-turn arc from start to end, off to one side.
					points.Add((PointF)(start+0.13f*d-0.50f*d.Perpundicuular));
					points.Add((PointF)(start+0.50f*d-0.87f*d.Perpundicuular));
					points.Add((PointF)(start+d-d.Perpundicuular));
					points.Add((PointF)(start+1.50f*d-0.87f*d.Perpundicuular));
					points.Add((PointF)(start+1.87f*d-0.50f*d.Perpundicuular));
					points.Add((PointF)end);
				}
			}else{
				float seperation=6;
				Jaltavan.Maths.Vector p11=g1.Location;
				Jaltavan.Maths.Vector hs1=g1.Size/2;
				Jaltavan.Maths.Vector p12=p11+hs1;
				Jaltavan.Maths.Vector p21=g2.Location;
				Jaltavan.Maths.Vector hs2=g2.Size/2;
				Jaltavan.Maths.Vector p22=p21+hs2;
				// The ! operator applied to the centre-to-centre vector gives the direction d used
				// for both borders.
				Jaltavan.Maths.Vector d=!(p22-p12);
				float dx=Math.Abs(d.x);
				float dy=Math.Abs(d.y);
				// True when the line from the centre leaves through a left or right side, that is,
				// when dx/hs.x > dy/hs.y.
				bool isOnX1=dx*hs1.y/hs1.x>dy;
				bool isOnX2=dx*hs2.y/hs2.x>dy;
				// Scaling d by hs.x/dx or hs.y/dy lands on the border, then seperation times d
				// steps beyond it; e.g. half size (40,20) with d (0.8,0.6) exits through the top
				// or bottom, at (26.7,20) from the centre before the gap.
				start=p12+d*(seperation+(isOnX1?hs1.x/dx:hs1.y/dy));
				end  =p22-d*(seperation+(isOnX2?hs2.x/dx:hs2.y/dy));
				
				// Ports sit 12 units apart across the wire, centred: two outputs give offsets of
				// -6 and +6.
				float offp=2*seperation*((1-g1.Outputs.Count)/2f+i);
				float offe=2*seperation*((1-g2.Inputs.Count)/2f+j);
				start+=offp*d.Perpundicuular;

				end+=offe*d.Perpundicuular;

				points.Add((PointF)start);
				if(this.points!=null&&this.points.Length>0){
					// Maps each stored (x,y) into the frame running from start to end, so (0.5,0)
					// is the midpoint.
					Vector unit=end-points[0],perpundicular=unit.Perpundicuular;
					foreach (Vector v in this.points){
						points.Add((PointF)(points[0]+(unit*v.x)+(perpundicular*v.y)));
					}
				}
				points.Add((PointF)end);

				visible=true;
			}
			path=new GraphicsPath();
			if(visible){
				path.AddCurve(points.ToArray(),tension);
				PointF[] curvePoints=path.PathPoints;
				// Middle is the central path point, or halfway between the two central points when
				// their count is even; e.g. 4 points use index 1 moved halfway towards index 2.
				middle=(Jaltavan.Maths.Vector)curvePoints[(curvePoints.Length-1)/2];
				if(curvePoints.Length%2==0)
					middle+=(curvePoints[(curvePoints.Length-1)/2+1]-middle)/2;
			}
			return path;
		}

		public GraphicsPath Path{
			get { return path; }
		}
		public Jaltavan.Maths.Vector[] Points{
			get { return points; }
		}
		public Jaltavan.Maths.Vector Middle{
			get { return middle; }
		}
		public Jaltavan.Maths.Vector Start{
			get { return start; }
		}
		public Jaltavan.Maths.Vector End{
			get { return end; }
		}

		public Color StartColor{
			get { return startColor; }
		}
		public Color EndColor{
			get { return endColor; }
		}

		public string Text{
			get{
				// The memory order is prefixed with a dash when Z is set; below it is combined as
				// mem,itp, returned alone, or yields null.
				string mem=((Jaltavan.Core.Link)link).Z!=null?"-"+((Jaltavan.Core.LinedMemory)((Jaltavan.Core.Link)link).Z).Order:null;
				string itp=null;
				// Port 0 of an Interpolator shows µ when interpolating; a NoInterpolator target
				// shows (1-µ) on any port.
				if (((Jaltavan.Core.Link)link).ToPort==0&&link.To.Component is Core.Interpolator){
					if(((Core.Interpolator)link.To.Component).Interpolate)
						itp=@"µ";
				} else if (link.To.Component is Core.NoInterpolator)
					itp=@"(1-µ)";
				if (itp!=null)
					if (mem!=null)
						return mem+","+itp;
					else
						return itp;
				return mem!=null?mem:null;
			}
		}

		public Core.GLink Link{
			get { return link; }
		}

		public bool Visible{
			get { return visible; }
		}

		/// <summary>
		/// Runs a cheap bounds check first, then looks for any path point inside r, then tests each
		/// segment between consecutive path points against the four rectangle edges.
		/// </summary>
		internal bool IntersectsWith(RectangleF r){
			if(!path.GetBounds().IntersectsWith(r))
				return false;
			bool intersects=false;
			PointF[] points=this.Path.PathPoints;
			int i;
			for(i=0;i<points.Length&&!intersects;intersects|=r.Contains(points[i]),i++);
			for(int p=1;p<points.Length&&!intersects;p++)
				for(int s=0;s<4&&!intersects;s++)
					switch(s){
						case 0: intersects|=Intersects(points[p-1],points[p],r.Location,new Jaltavan.Maths.Vector(r.Right,r.Top)); break;
						case 1: intersects|=Intersects(points[p-1],points[p],r.Location,new Jaltavan.Maths.Vector(r.Left,r.Bottom)); break;
						case 2: intersects|=Intersects(points[p-1],points[p],new Jaltavan.Maths.Vector(r.Right,r.Bottom),new Jaltavan.Maths.Vector(r.Right,r.Top)); break;
						case 3: intersects|=Intersects(points[p-1],points[p],new Jaltavan.Maths.Vector(r.Right,r.Bottom),new Jaltavan.Maths.Vector(r.Left,r.Bottom)); break;
					}
			return intersects;
		}
		
		/// <summary>
		/// Solves r0 + s·u = p0 + t·v with 2D cross products: the first test needs s in [0,1] along
		/// r0→r, and the second computes −t and needs t in [0,1] along p0→p.
		/// </summary>
		public static bool Intersects(Jaltavan.Maths.Vector r0,Jaltavan.Maths.Vector r,Jaltavan.Maths.Vector p0,Jaltavan.Maths.Vector p){
			Vector qp=p0-r0;
			Vector u=r-r0,v=p-p0;
			float uv=u.x*v.y-u.y*v.x;
			Vector m=new Jaltavan.Maths.Vector(v.y,-v.x)/uv;float f=m*qp;
			if (f<0||f>1)
				return false;
			m=new Jaltavan.Maths.Vector(-u.y,u.x)/uv;f=m*qp;
			if (f>0||f<-1)
				return false;
			return true;
		}
	}
}
