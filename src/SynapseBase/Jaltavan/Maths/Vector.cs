using System;
using System.Drawing;

namespace Jaltavan.Maths
{
    /// <summary>
    /// A point or size in the plane, as the designer canvas uses it: it converts to and from
    /// Point, PointF, Size and SizeF, ~v is its length, !v the unit vector along it, u * v the
    /// dot product, and u &lt; v or u &gt; v hold when both coordinates compare so.
    /// </summary>
    public struct Vector
    {
        public float x, y;

        public static readonly Vector Zero = new Vector(0, 0);
        public static readonly Vector One = new Vector(1, 1);

        /// <summary>
        /// The smallest positive value in both coordinates: added to a size it keeps a box from
        /// being empty.
        /// </summary>
        public static readonly Vector MinAbs = new Vector(float.Epsilon, float.Epsilon);

        /// <summary>
        /// Unit vectors at 30 and 60 degrees from the x axis.
        /// </summary>
        public static readonly Vector D30 = new Vector(Math.Cos(Math.PI / 6), Math.Sin(Math.PI / 6));
        public static readonly Vector D60 = new Vector(Math.Cos(Math.PI / 3), Math.Sin(Math.PI / 3));

        #region Constructors

        public Vector(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public Vector(double x, double y)
            : this((float)x, (float)y)
        {
        }

        /// <summary>
        /// The vector (v, v).
        /// </summary>
        public Vector(float v)
            : this(v, v)
        {
        }

        public Vector(Point p)
            : this(p.X, p.Y)
        {
        }

        public Vector(Size s)
            : this(s.Width, s.Height)
        {
        }

        #endregion

        #region Derived vectors

        /// <summary>
        /// This vector turned a quarter turn, (-y, x), with the same length.
        /// </summary>
        public Vector Perpundicuular
        {
            get { return new Vector(-y, x); }
        }

        public Vector MembWiseProd(Vector v)
        {
            return new Vector(x * v.x, y * v.y);
        }

        public Vector MembWiseDiv(Vector v)
        {
            return new Vector(x / v.x, y / v.y);
        }

        /// <summary>
        /// The upper left corner of the box spanned by a and b.
        /// </summary>
        public static Vector UL(Vector a, Vector b)
        {
            return new Vector(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
        }

        /// <summary>
        /// The lower right corner of the box spanned by a and b.
        /// </summary>
        public static Vector LR(Vector a, Vector b)
        {
            return new Vector(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        }

        /// <summary>
        /// r moved by (dx, dy).
        /// </summary>
        public static RectangleF Move(RectangleF r, float dx, float dy)
        {
            r.Offset(dx, dy);
            return r;
        }

        /// <summary>
        /// r shrunk by d on every side; a negative d grows it.
        /// </summary>
        public static RectangleF contract(float d, RectangleF r)
        {
            r.Inflate(-d, -d);
            return r;
        }

        #endregion

        #region Operators

        public static Vector operator +(Vector a, Vector b)
        {
            return new Vector(a.x + b.x, a.y + b.y);
        }

        public static Vector operator -(Vector a, Vector b)
        {
            return new Vector(a.x - b.x, a.y - b.y);
        }

        // Point and PointF have operators of their own with a Size, which a Vector converts to, so
        // these pairs are written out to pick the Vector ones.
        public static Vector operator +(PointF p, Vector a)
        {
            return new Vector(p.X + a.x, p.Y + a.y);
        }

        public static Vector operator -(PointF p, Vector a)
        {
            return new Vector(p.X - a.x, p.Y - a.y);
        }

        public static Vector operator -(Point p, Vector a)
        {
            return new Vector(p.X - a.x, p.Y - a.y);
        }

        /// <summary>
        /// Subtracts f from both coordinates.
        /// </summary>
        public static Vector operator -(Vector a, float f)
        {
            return new Vector(a.x - f, a.y - f);
        }

        public static Vector operator *(float f, Vector a)
        {
            return new Vector(f * a.x, f * a.y);
        }

        public static Vector operator *(Vector a, float f)
        {
            return new Vector(f * a.x, f * a.y);
        }

        /// <summary>
        /// The dot product.
        /// </summary>
        public static float operator *(Vector a, Vector b)
        {
            return a.x * b.x + a.y * b.y;
        }

        public static Vector operator /(Vector a, float f)
        {
            return new Vector(a.x / f, a.y / f);
        }

        /// <summary>
        /// The length.
        /// </summary>
        public static float operator ~(Vector a)
        {
            return (float)Math.Sqrt(a * a);
        }

        /// <summary>
        /// The unit vector along a.
        /// </summary>
        public static Vector operator !(Vector a)
        {
            return a / ~a;
        }

        /// <summary>
        /// True when both coordinates of a are smaller than those of b.
        /// </summary>
        public static bool operator <(Vector a, Vector b)
        {
            return a.x < b.x && a.y < b.y;
        }

        /// <summary>
        /// True when both coordinates of a are larger than those of b.
        /// </summary>
        public static bool operator >(Vector a, Vector b)
        {
            return a.x > b.x && a.y > b.y;
        }

        public static bool operator ==(Vector a, Vector b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(Vector a, Vector b)
        {
            return !(a == b);
        }

        /// <summary>
        /// True when both coordinates equal f.
        /// </summary>
        public static bool operator ==(Vector a, float f)
        {
            return a.x == f && a.y == f;
        }

        public static bool operator !=(Vector a, float f)
        {
            return !(a == f);
        }

        public static implicit operator Vector(Point p)
        {
            return new Vector(p.X, p.Y);
        }

        public static implicit operator Vector(PointF p)
        {
            return new Vector(p.X, p.Y);
        }

        public static implicit operator Vector(Size s)
        {
            return new Vector(s.Width, s.Height);
        }

        public static implicit operator Vector(SizeF s)
        {
            return new Vector(s.Width, s.Height);
        }

        /// <summary>
        /// Rounds to the nearest whole point.
        /// </summary>
        public static implicit operator Point(Vector v)
        {
            return new Point((int)Math.Round(v.x), (int)Math.Round(v.y));
        }

        public static implicit operator PointF(Vector v)
        {
            return new PointF(v.x, v.y);
        }

        /// <summary>
        /// Rounds to the nearest whole size.
        /// </summary>
        public static implicit operator Size(Vector v)
        {
            return new Size((int)Math.Round(v.x), (int)Math.Round(v.y));
        }

        public static implicit operator SizeF(Vector v)
        {
            return new SizeF(v.x, v.y);
        }

        #endregion
    }
}
