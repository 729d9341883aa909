// A stand-in for the Hexagonal hex-grid library written for this build: a board of pointy hexes
// whose odd rows stand half a hex to the right, the hex under a point, and the board drawn with
// GDI+ (colours, selection, hit histogram), written from how the SOM draw area uses it.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Hexagonal
{
    /// <summary>
    /// How the hexes stand: pointy hexes have a corner at the top.
    /// </summary>
    public enum HexOrientation
    {
        Pointy
    }

    /// <summary>
    /// What a hex shows: its colour and, for a hit histogram, its count against the largest.
    /// </summary>
    public class HexState
    {
        public Color BackgroundColor = Color.White;
        public int Count;
        public int MaxCount;
    }

    /// <summary>
    /// One hex of a board, at a row and a column.
    /// </summary>
    public class Hex
    {
        private readonly int row;
        private readonly int column;
        private HexState state = new HexState();
        internal PointF[] Points;

        internal Hex(int row, int column, PointF[] points)
        {
            this.row = row;
            this.column = column;
            Points = points;
        }

        public int Row
        {
            get { return row; }
        }

        public int Column
        {
            get { return column; }
        }

        public HexState HexState
        {
            get { return state; }
            set { state = value; }
        }
    }

    /// <summary>
    /// How the board is drawn: the grid pen (0 draws no grid), the selected hexes and whether
    /// the hit counts are drawn.
    /// </summary>
    public class BoardState
    {
        public int GridPenWidth = 1;
        public Hex[] SelectedHexes = new Hex[0];
        public bool DrawHistogram;
    }

    /// <summary>
    /// Rows of pointy hexes of one side length, Hexes[row, column]; odd rows stand half a hex to
    /// the right.
    /// </summary>
    public class Board
    {
        private readonly Hex[,] hexes;
        private readonly BoardState state = new BoardState();
        private readonly SizeF size;

        public Board(int width, int height, float side, HexOrientation orientation)
        {
            float w = (float)(Math.Sqrt(3) * side);
            hexes = new Hex[height, width];
            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    float cx = w / 2 + col * w + (row % 2 == 1 ? w / 2 : 0);
                    float cy = side + row * 1.5f * side;
                    hexes[row, col] = new Hex(row, col, Corners(cx, cy, side));
                }
            }
            size = new SizeF(w * (width + 0.5f), 1.5f * side * height + side / 2);
        }

        internal static PointF[] Corners(float cx, float cy, float side)
        {
            PointF[] p = new PointF[6];
            for (int i = 0; i < 6; i++)
            {
                double a = Math.PI / 6 + i * Math.PI / 3;
                p[i] = new PointF(cx + (float)(side * Math.Cos(a)), cy + (float)(side * Math.Sin(a)));
            }
            return p;
        }

        public Hex[,] Hexes
        {
            get { return hexes; }
        }

        public BoardState BoardState
        {
            get { return state; }
        }

        /// <summary>
        /// The hex that holds the point, or null.
        /// </summary>
        public Hex FindHexMouseClick(int x, int y)
        {
            foreach (Hex h in hexes)
            {
                if (Inside(h.Points, x, y))
                    return h;
            }
            return null;
        }

        public bool PointInBoardRectangle(int x, int y)
        {
            return x >= 0 && y >= 0 && x <= size.Width && y <= size.Height;
        }

        private static bool Inside(PointF[] poly, float x, float y)
        {
            // A convex polygon holds the point when it lies on the same side of every edge.
            bool? sign = null;
            for (int i = 0; i < poly.Length; i++)
            {
                PointF a = poly[i];
                PointF b = poly[(i + 1) % poly.Length];
                float cross = (b.X - a.X) * (y - a.Y) - (b.Y - a.Y) * (x - a.X);
                if (cross == 0)
                    continue;
                if (sign == null)
                    sign = cross > 0;
                else if (sign != cross > 0)
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Draws a board: each hex in its colour, the grid, the hit counts as inner hexes sized by
    /// count against the largest, and a frame round each selected hex.
    /// </summary>
    public class GraphicsEngine
    {
        private readonly Board board;

        public GraphicsEngine(Board board)
        {
            this.board = board;
        }

        public void Draw(Graphics g)
        {
            BoardState bs = board.BoardState;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            foreach (Hex h in board.Hexes)
            {
                using (Brush b = new SolidBrush(h.HexState.BackgroundColor))
                    g.FillPolygon(b, h.Points);
                if (bs.GridPenWidth > 0)
                    using (Pen p = new Pen(Color.Black, bs.GridPenWidth))
                        g.DrawPolygon(p, h.Points);
                if (bs.DrawHistogram && h.HexState.MaxCount > 0 && h.HexState.Count > 0)
                    DrawCount(g, h);
            }
            if (bs.SelectedHexes != null)
            {
                using (Pen p = new Pen(Color.Black, 2))
                    foreach (Hex h in bs.SelectedHexes)
                        g.DrawPolygon(p, h.Points);
            }
        }

        private static void DrawCount(Graphics g, Hex h)
        {
            float cx = 0, cy = 0;
            foreach (PointF p in h.Points)
            {
                cx += p.X / 6;
                cy += p.Y / 6;
            }
            float side = (float)Math.Sqrt((h.Points[0].X - cx) * (h.Points[0].X - cx) + (h.Points[0].Y - cy) * (h.Points[0].Y - cy));
            float r = 0.9f * side * h.HexState.Count / h.HexState.MaxCount;
            Color c = h.HexState.BackgroundColor.GetBrightness() > 0.5f ? Color.Black : Color.White;
            using (Brush b = new SolidBrush(c))
                g.FillPolygon(b, Board.Corners(cx, cy, r));
        }
    }
}
