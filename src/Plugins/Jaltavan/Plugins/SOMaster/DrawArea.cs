/*
 * Shows a grid of pointy hexagons sized to fill the control, colors each cell from a supplied
 * color map (or a fallback pattern), and can attach histogram counts to the cells. The user
 * selects cells with the mouse: left button adds and right button removes, either single cells or
 * every cell of the clicked color. The selection lives in selList as row/column entries and is
 * pushed to the board through GetSelection after every change, followed by a repaint. InitBoard
 * must run before painting or mouse handling, since it builds hexBoard and ge; the Fill docking
 * means the resize that follows triggers it.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using Jaltavan.Core;
using Hexagonal;

namespace Jaltavan.Plugins.SOMaster
{
	/// <summary>
	/// Summary description for DrawArea.
	/// </summary>
	public class DrawArea : UserControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private Hexagonal.Board hexBoard;
		private Hexagonal.GraphicsEngine ge; 
		private int mapWidth=5;
		private int mapHeight = 5;
		/// <summary>
		/// Holds the selection independent of any particular board, so it survives the board being
		/// rebuilt in InitBoard on each resize or data change.
		/// </summary>
		private List<HexRef> selList = new List<HexRef>();
		private SingleEventHandler<Point[]> manualSelectionHandler;
		private Maplet.MapletSelectionMode selectionMode;
		private SingleEventHandler<Point> positionChangedHandler;
		private Point prevPoint=new Point();
		private System.Drawing.Color[,] colorData;
		private Jaltavan.Maths.Matrix histogram;
		int maxcount;
		
		List<Hexagonal.Hex> selected = new List<Hexagonal.Hex>();
		private bool selecting;

		/// <summary>
		/// Subscribers get the selected cells as Points with X holding the row and Y the column,
		/// the same layout ExternalSelect accepts.
		/// </summary>
		internal event SingleEventHandler<Point[]> ManualSelection
		{
			add{manualSelectionHandler = (SingleEventHandler<Point[]>)Delegate.Combine(manualSelectionHandler,value);}
			remove{manualSelectionHandler = (SingleEventHandler<Point[]>)Delegate.Remove(manualSelectionHandler,value);}
		}

		internal event SingleEventHandler<Point> PositionChanged
		{
			add{positionChangedHandler = (SingleEventHandler<Point>)Delegate.Combine(positionChangedHandler,value);}
			remove{positionChangedHandler = (SingleEventHandler<Point>)Delegate.Remove(positionChangedHandler,value);}
		}

		public DrawArea()
		{
			InitializeComponent();
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);

			this.SetStyle(ControlStyles.UserPaint, true); 
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true); 
			this.SetStyle(ControlStyles.DoubleBuffer, true); 

			this.MouseClick+=new MouseEventHandler(DrawArea_MouseClick);
			this.MouseDown+=new MouseEventHandler(DrawArea_MouseDown);
			this.MouseUp+=new MouseEventHandler(DrawArea_MouseUp);
			this.MouseMove+=new MouseEventHandler(DrawArea_MouseMove);
			this.Dock	=	DockStyle.Fill;

		}
		public void InitBoard()
		{
			// Sizes cells so the grid fits the control width: for a 550-pixel control and mapWidth
			// 5 each cell is 550/5.5 = 100 pixels wide, and the extra half cell is left as spare
			// width.
			double width		= this.Width/(mapWidth+0.5);
			// A pointy hexagon with radius r is 2·r·cos 30° wide, so r is solved from the cell
			// width: 100/(2·0.866) ≈ 57.7.
			float r  = (float)(width / ( 2 * Math.Cos( 30.0*Math.PI/180.0)) );
			hexBoard	=	new Hexagonal.Board(mapWidth, mapHeight, r, Hexagonal.HexOrientation.Pointy);
			hexBoard.BoardState.GridPenWidth	=	0;
			//The state of each hex is described by a hexstate-object.
			//To be able to change color etc at runtime, it is set per hex
			
			if(colorData==null)
			{
				//Fake colored board here
				Colorize(hexBoard,false);
			}
			else
			{
				
				Colorize(hexBoard,true);
			}
			// Counts are attached only when the histogram has exactly one column per cell, e.g. 25
			// for a 5×5 map.
			if(histogram!=null && histogram.Columns==mapWidth*mapHeight)
			{
				Populate(hexBoard);
			}
			hexBoard.BoardState.SelectedHexes	=	GetSelection();
			
			ge					=	new GraphicsEngine(hexBoard);
			this.Invalidate();
		}

		#region fields
		#region design

		#endregion
		#region PixelSize

		/// <summary>
		/// Height of the Pixel in the map
		/// </summary>
		public int MapHeight
		{
			get{return mapHeight;}
			set{mapHeight=value;}
		}

		/// <summary>
		/// Width of the pixels int it map
		/// </summary>
		public int MapWidth
		{
			get{return mapWidth;}
			set{mapWidth=value;}
		}
		#endregion
		#endregion
		
		#region data
		/// <summary>
		/// Rebuilds the board at once for the new size and colors. A histogram given by an earlier
		/// call stays stored and is used again if its column count still matches.
		/// </summary>
		public void SetData(Color[,] colorMap,int width, int height)
		{
			colorData=colorMap;
			mapWidth=width;
			mapHeight=height;
			InitBoard();
		}
		internal void SetData(Color[,] colorMap,Jaltavan.Maths.Matrix histogram,int width,int height)
		{
			// Stored before delegating because InitBoard, reached through the other overload,
			// reads it.
			this.histogram=histogram;

			maxcount=(int)histogram.Max();
			
			SetData(colorMap,width,height);
				
		}
		public Maplet.MapletSelectionMode SelectionMode
		{
			get
			{
				return selectionMode;
			}
			set
			{
				selectionMode = value;
			}
		}
		#endregion

		#region internal methods
		private void AddHexToSelection(Hex h)
		{
			if(h==null)return;
			// The entry records the hex's coordinates and current state; Contains keeps the list
			// free of duplicates.
			HexRef hr = new HexRef();
			hr.Row = h.Row;
			hr.Column = h.Column;
			hr.State = h.HexState;
			if(!selList.Contains(hr))
			{
				selList.Add(hr);
			}
			
		}
		private void RemoveHexFromSelection(Hex h)
		{
			if(h==null)return;
			HexRef hr = new HexRef();
			hr.Row = h.Row;
			hr.Column = h.Column;
			hr.State = h.HexState;
			
			if(selList.Contains(hr))
			{
				selList.Remove(hr);
			}
		}
		
		private Hex[] GetSelection()
		{
			// Entries that no longer lie inside the current board are dropped.
			int rows = hexBoard.Hexes.GetLength(0);
			int cols = hexBoard.Hexes.GetLength(1);
			// For example, after the board shrinks from 5 rows to 4, an entry with Row 4 is
			// removed here.
			selList.RemoveAll(delegate(HexRef h){return h.Row>=rows||h.Column>=cols;});
			Hexagonal.Hex[] result = new Hex[selList.Count];
			for(int i = 0; i < selList.Count; i++)
			{
				result[i] = hexBoard.Hexes[selList[i].Row,selList[i].Column];
				// Each stored entry takes the state just assigned by Colorize and Populate, so
				// the kept selection follows the current data.
				HexRef hr = selList[i];
				hr.State = result[i].HexState;
				selList[i] = hr;
			}
			return result;
		}
		private void OnManualSelection()
		{
			if(manualSelectionHandler!=null)
			{
				// An exception thrown by a subscriber is caught and discarded, so the selection
				// change still completes.
				try
				{
					List<Point> indexArray = new List<Point>();
					for(int i = 0; i < selList.Count; i++)
					{
						indexArray.Add(new Point(selList[i].Row,selList[i].Column));
					}
					
					manualSelectionHandler(indexArray.ToArray());
					
				}
				catch{}
			}
		}
		private void OnPositionChanged(Point p)
		{
			if(positionChangedHandler!=null)
			{
				try
				{
					positionChangedHandler(p);
				}
				catch{}
			}
		}
		#endregion
		#region event handlers
		private void DrawArea_MouseMove(object sender, MouseEventArgs e)
		{
			Hex   hh;
		
			hh = hexBoard.FindHexMouseClick(e.X, e.Y);
			
			// selecting is true only between MouseDown and MouseUp, so plain hovering changes
			// nothing; points outside the board rectangle are ignored.
			if(selecting&&hh!=null&&hexBoard.PointInBoardRectangle(e.X,e.Y))
			{
				if(hh!=null && e.Button == MouseButtons.Left)
				{
					if(SelectionMode == Maplet.MapletSelectionMode.Cluster)
					{
						AddClusterToSlection(hh);
					}
					else
					{
						AddHexToSelection(hh);
					}
					hexBoard.BoardState.SelectedHexes=GetSelection();
						
					this.Invalidate();
				}
				if(hh!=null && e.Button == MouseButtons.Right)
				{            
					if(SelectionMode == Maplet.MapletSelectionMode.Cluster)
					{
						RemoveClusterFromSelection(hh);
					}
					else
					{
						RemoveHexFromSelection(hh);
					}
					hexBoard.BoardState.SelectedHexes=GetSelection();
					
					this.Invalidate();
				}
				
			}
			
		}
		#endregion
		/// <summary>
		/// Adds (or with unselect removes) every cell whose background color is in sc, then
		/// refreshes, repaints and notifies subscribers once for the whole batch.
		/// </summary>
		internal void SelectByColor(List<Color> sc,bool unselect)
		{
			
			
			Hex hh;
			Hex[,] allHexes = hexBoard.Hexes;
			int maxRow = allHexes.GetUpperBound(0);
			int maxCol = allHexes.GetUpperBound(1);

			for (int row = allHexes.GetLowerBound(0); row <= maxRow; row++) 
			{
				for (int col = allHexes.GetLowerBound(1); col <= maxCol; col++) 
				{
					hh = allHexes[row,col];
					if(sc.Contains(hh.HexState.BackgroundColor))
					{
						if(unselect)RemoveHexFromSelection(hh);
						else AddHexToSelection(hh);

					}
				}
			}
			hexBoard.BoardState.SelectedHexes=GetSelection();
			this.Invalidate();
			OnManualSelection();
		}
		/// <summary>
		/// A cluster is every cell on the board with the same background color as the given hex,
		/// wherever it lies, not only connected neighbours.
		/// </summary>
		private void RemoveClusterFromSelection(Hex hex)
		{
			Hex hh;
			Hex[,] allHexes = hexBoard.Hexes;
			int maxRow = allHexes.GetUpperBound(0);
			int maxCol = allHexes.GetUpperBound(1);

			for (int row = allHexes.GetLowerBound(0); row <= maxRow; row++) 
			{
				for (int col = allHexes.GetLowerBound(1); col <= maxCol; col++) 
				{
					hh = allHexes[row,col];
					if(hh.HexState.BackgroundColor == hex.HexState.BackgroundColor)
					{
						RemoveHexFromSelection(hh);
					}
				}
			}
		}
		private void AddClusterToSlection(Hex hex)
		{
			Hex hh;
			Hex[,] allHexes = hexBoard.Hexes;
			int maxRow = allHexes.GetUpperBound(0);
			int maxCol = allHexes.GetUpperBound(1);

			for (int row = allHexes.GetLowerBound(0); row <= maxRow; row++) 
			{
				for (int col = allHexes.GetLowerBound(1); col <= maxCol; col++) 
				{
					hh = allHexes[row,col];
					if(hh.HexState.BackgroundColor == hex.HexState.BackgroundColor)
					{
						AddHexToSelection(hh);
					}
				}
			}
		}

		private void DrawArea_MouseUp(object sender, MouseEventArgs e)
		{
			// A MouseDown has always set selecting first, so both drags and clicks end by
			// notifying subscribers of the final selection once.
			if(selecting)
			{
				selecting=false;
				OnManualSelection();
			}
		}

		private void DrawArea_MouseDown(object sender, MouseEventArgs e)
		{
			selecting=true;
		}

		private void DrawArea_MouseClick(object sender, MouseEventArgs e)
		{
			Hex   hh;
			
			hh = hexBoard.FindHexMouseClick(e.X, e.Y);
			if(hh!=null)
			{
				
				if(e.Button == MouseButtons.Left)
				{
					if(selectionMode == Maplet.MapletSelectionMode.Cluster)
					{
						AddClusterToSlection(hh);
					}
					else
					{
						AddHexToSelection(hh);
					}
					hexBoard.BoardState.SelectedHexes=GetSelection();
					
					this.Invalidate();
				}
				if(e.Button == MouseButtons.Right)
				{            
					if(selectionMode == Maplet.MapletSelectionMode.Cluster)
					{
						RemoveClusterFromSelection(hh);
					}
					else
					{
						RemoveHexFromSelection(hh);
					}
					hexBoard.BoardState.SelectedHexes=GetSelection();
					
					this.Invalidate();
				}
				
			}
			else
			{
				// A click outside any cell empties the selection through ExternalSelect, which
				// does not notify subscribers itself.
				ExternalSelect(new Point[]{});
			}
		}
		/// <summary>
		/// Only empties the list; the board and screen are not updated until a caller runs
		/// GetSelection and repaints.
		/// </summary>
		private void ClearSelection()
		{
			selList.Clear();
		}
		internal void ClearAllSelection()
		{
			selList.Clear();
			hexBoard.BoardState.SelectedHexes=GetSelection();
		
			this.Invalidate();
			OnManualSelection();
		}
		private void Colorize(Hexagonal.Board hexBoard,bool hasdata)
		{

			if(!hasdata)
			{
				for(int i=0;i<hexBoard.Hexes.GetLength(0);i++)
				{
					for(int j=0;j<hexBoard.Hexes.GetLength(1);j++)
					{
						Hexagonal.HexState state	=	new HexState();
						
						// Fallback coloring steps through the color map diagonally: with a
						// 64-entry map, cell [10,12] takes index (30+36) % 64 = 2.
						int ind=((3*i + 3*j)%Jaltavan.GLib.ColorMap.Jet.Colors.Length);
						
						
						
						state.BackgroundColor=Jaltavan.GLib.ColorMap.Jet.Colors[ind];
						hexBoard.Hexes[i,j].HexState =	state;
					}
				}
				return;
			}
			for(int i=0;i<hexBoard.Hexes.GetLength(0);i++)
			{
				for(int j=0;j<hexBoard.Hexes.GetLength(1);j++)
				{
					
					
					Hexagonal.HexState state	=	new HexState();
						
					// The color map is indexed with swapped indices, so its first dimension runs
					// along the board's second dimension.
					state.BackgroundColor=colorData[j,i];
					hexBoard.Hexes[i,j].HexState =	state;
				}
			}

		}
		private void Populate(Hexagonal.Board hexBoard)
		{
			
			// Populate has to run after Colorize, because Colorize gives each hex a fresh state
			// and would discard counts set earlier.
			hexBoard.BoardState.DrawHistogram	=	true;
			
			int rowCount=hexBoard.Hexes.GetLength(0);
			int colCount=hexBoard.Hexes.GetLength(1);
			
			for(int i=0;i<hexBoard.Hexes.GetLength(0);i++)
			{
				for(int j=0;j<hexBoard.Hexes.GetLength(1);j++)
				{
					Hexagonal.HexState state=hexBoard.Hexes[i,j].HexState;
					// The histogram is read row by row in the board's layout: cell [2,3] on a
					// 5-column board uses index 3 + 2·5 = 13.
					state.Count=(int)histogram[j+i*colCount];
					state.MaxCount=maxcount;
					hexBoard.Hexes[i,j].HexState=state;
				}
			}

		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region events
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			// ge is built by InitBoard, which runs on the resize caused by docking.
			ge.Draw(e.Graphics);
		}
		protected override void OnResize(EventArgs e)
		{
			// Rebuilding recomputes the cell radius for the new size; the selection is carried
			// over through selList.
			InitBoard();
			base.OnResize (e);
		}
		#endregion
		#region designer
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// DrawArea
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Name = "DrawArea";
			this.ResumeLayout(false);

		}
		#endregion
		#region external methods
		/// <summary>
		/// Replaces the whole selection with the given cells (X row, Y column) rather than merging
		/// with the current one; every point must lie inside the board.
		/// </summary>
		internal void ExternalSelect(Point[] selected)
		{
			//Selects or unselects pixels based upon sent argument
			ClearSelection();

			for(int i = 0; i < selected.Length; i++)
			{
				AddHexToSelection(hexBoard.Hexes[selected[i].X,selected[i].Y]);
			}
			hexBoard.BoardState.SelectedHexes=GetSelection();
		
			this.Invalidate();
			//Do not call event here
		}
		#endregion
		
		
	}
}
