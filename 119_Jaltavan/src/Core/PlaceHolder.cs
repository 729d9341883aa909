using System.Drawing;
using Jaltavan.Maths;

namespace Jaltavan.Core
{
	/// <summary>
	/// A frame that stands for items being placed on a canvas, such as a dragged component or a
	/// snippet. It is positioned through its pivot: the point of its bounds named by PivotStyle,
	/// or the CustomPivot offset from its upper left corner.
	/// </summary>
	public class PlaceHolder
	{
		protected RectangleF bounds;
		protected PivotStyle pivotStyle = PivotStyle.Center;
		protected Vector customPivot = new Vector(0, 0);

		public PlaceHolder(RectangleF bounds)
		{
			this.bounds = bounds;
		}

		protected PlaceHolder()
		{
		}

		/// <summary>
		/// The area covered, in world coordinates.
		/// </summary>
		public virtual RectangleF Bounds
		{
			get { return bounds; }
		}

		/// <summary>
		/// The upper left corner of the bounds.
		/// </summary>
		public Vector Location
		{
			get { return new Vector(Bounds.X, Bounds.Y); }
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
		/// The pivot in world coordinates. Setting it moves the frame so that its pivot lies there.
		/// </summary>
		public Vector Pivot
		{
			get { return Location + PivotOffset; }
			set { MoveTo(value - PivotOffset); }
		}

		/// <summary>
		/// The rectangles drawn for the frame.
		/// </summary>
		public virtual RectangleF[] Contours
		{
			get { return new RectangleF[] { Bounds }; }
		}

		protected Vector PivotOffset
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

		/// <summary>
		/// Puts the upper left corner at location.
		/// </summary>
		protected virtual void MoveTo(Vector location)
		{
			bounds.Location = location;
		}
	}
}
