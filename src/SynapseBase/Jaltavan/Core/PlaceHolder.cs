using System.Drawing;
using Jaltavan.Maths;

namespace Jaltavan.Core
{
	/// <summary>
	/// The frame shown for items while they are being placed on a canvas, such as a dragged
	/// component or a snippet. Bounds is where the items are; setting Pivot shows the frame
	/// elsewhere, Offset away from them, with its pivot (the point of the frame PivotStyle
	/// names, or CustomPivot from its upper left corner) on the given point. The items themselves
	/// do not move.
	/// </summary>
	public class PlaceHolder
	{
		private RectangleF bounds;
		private PivotStyle pivotStyle = PivotStyle.Center;
		private Vector customPivot = new Vector(0, 0);
		private Vector offset = new Vector(0, 0);

		public PlaceHolder(RectangleF bounds)
		{
			this.bounds = bounds;
		}

		protected PlaceHolder()
		{
		}

		/// <summary>
		/// Where the items are, in world coordinates.
		/// </summary>
		public virtual RectangleF Bounds
		{
			get { return bounds; }
		}

		/// <summary>
		/// How far the frame is shown from the items.
		/// </summary>
		public Vector Offset
		{
			get { return offset; }
		}

		/// <summary>
		/// The upper left corner of the frame.
		/// </summary>
		public Vector Location
		{
			get { return new Vector(Bounds.X, Bounds.Y) + offset; }
		}

		public PivotStyle PivotStyle
		{
			get { return pivotStyle; }
			set { pivotStyle = value; }
		}

		/// <summary>
		/// The pivot as an offset from the upper left corner; setting it makes the style Custom.
		/// </summary>
		public Vector CustomPivot
		{
			get { return customPivot; }
			set
			{
				customPivot = value;
				pivotStyle = PivotStyle.Custom;
			}
		}

		/// <summary>
		/// The pivot of the frame in world coordinates. Setting it moves the frame there.
		/// </summary>
		public Vector Pivot
		{
			get { return Location + PivotOffset; }
			set { offset = value - PivotOffset - new Vector(Bounds.X, Bounds.Y); }
		}

		/// <summary>
		/// The rectangles drawn for the frame.
		/// </summary>
		public virtual RectangleF[] Contours
		{
			get { return new RectangleF[] { Shifted(Bounds) }; }
		}

		/// <summary>
		/// The rectangle moved by Offset.
		/// </summary>
		protected RectangleF Shifted(RectangleF r)
		{
			r.Offset((float)offset.x, (float)offset.y);
			return r;
		}

		private Vector PivotOffset
		{
			get
			{
				RectangleF b = Bounds;
				switch (pivotStyle)
				{
					case PivotStyle.MiddleLeft:
						return new Vector(0, b.Height / 2);
					case PivotStyle.Center:
						return new Vector(b.Width / 2, b.Height / 2);
					case PivotStyle.Custom:
						return customPivot;
				}
				return new Vector(0, 0);
			}
		}
	}
}
