/*
 * Draws a data source node and, once the control is larger than 365 by 385 pixels, hosts a
 * detailed AdvancedGui child inside it. The constructor subscribes to the target's change events.
 * Each listener only raises a flag, and SyncGui later forwards the flagged changes to the child
 * view and clears all four flags, so events that arrive between syncs are merged into one update.
 * OnPaint draws a repeated binary text background and dims it with a translucent gradient. It then
 * either places the child view under the name or, at smaller sizes, lists each data unit with
 * three coloured set markers. Dropping a DataUnit or an array of them adds it to the target.
 */
namespace Jaltavan.Plugins
{
    using System;
    using System.Drawing.Drawing2D;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;

    using Jaltavan.Core;
    using Core = Jaltavan.Core;
    using Jaltavan.Data;
    using Jaltavan.GLib;
    using Jaltavan.Maths;

    /// <summary>
    /// Level of detail held by DataSourceSettings.Level, stored as a byte from 0 to 3.
    /// </summary>
    public enum Detaile : byte 
    {
        Simple = 0,
        Basic = 1,
        Detailed = 2,
        MostDetailed = 3
    }

    /// <summary>
    /// The GUI control used to represent the DataSourceGUI
    /// Unit.
    /// </summary>
	public class DataSourceControl : IControl
	{
        /// <summary>
        /// The reference to the target, 
        /// </summary>    
        private DataSourceGui target;
        
        /// <summary>
        /// Pens indexed by set position 0 to 2 in OnPaint, filled from boxPen0 to boxPen2 in the
        /// constructor, so colour j of ColorMap.Default marks set j.
        /// </summary>
        private Pen[] boxPens;

        // Some shorthands
        private Font backFont = new Font(
                Control.DefaultFont.FontFamily,
                7.0f, GraphicsUnit.Point);
        /// <summary>
        /// Sized in pixels, unlike backFont which is in points; OnPaint centres the name across the
        /// top using its measured width.
        /// </summary>
        private Font nameFont = new Font(
                Control.DefaultFont.FontFamily,
                14.0F, FontStyle.Bold, GraphicsUnit.Pixel);
		private Font unitFont = new Font(
                Control.DefaultFont.FontFamily,
                12.0F, GraphicsUnit.Pixel);
        private Font SNAFont = new Font(
                Control.DefaultFont.FontFamily,
                10.0F, FontStyle.Bold, GraphicsUnit.Pixel);

        private Pen boxPen0 = new Pen(ColorMap.Default[0], 2);
        private Pen boxPen1 = new Pen(ColorMap.Default[1], 2);
        private Pen boxPen2 = new Pen(ColorMap.Default[2], 2);
        /// <summary>
        /// Base-2 text of the 64-bit pattern of Math.PI, built once for the type and tiled as the
        /// painted background; Convert.ToString writes no leading zero bits.
        /// </summary>
        private static readonly string pistr = Convert.ToString(BitConverter.DoubleToInt64Bits(System.Math.PI), 2);

        /// <summary>
        /// Set by the target's event listeners and by AnythingChanged, then read and cleared
        /// together in SyncGui.
        /// </summary>
        private bool filtersChanged = false;
        private bool newDataPending = false;
        private bool dataUnitChanged = false;
        private bool anythingChanged = false;

        /// <summary>
        /// The detailed view, shown when the control is large enough.
        /// </summary>
        private AdvancedGui gui;

        /// <summary>
        /// The GUI control is created and initialized, and listeners
        /// are registered with the target.
        /// </summary>
        /// <param name="target">the target, nay, the initiator.</param>
		public DataSourceControl(DataSourceGui target)
        {
            this.target = target;
            this.boxPens = new Pen[3]{boxPen0,boxPen1,boxPen2};

			InitializeComponent();

            // Drag handlers; only DataUnit and DataUnit array payloads are accepted.
            this.DragEnter += new DragEventHandler(EnterTheDrag);
            this.DragDrop += new DragEventHandler(DropTheDrag);
           
            //Register methods with the gui.
            target.NewDataPending+=new SingleEventHandler<DataSourceGui>(NewDataPendingListener);
            // FiltersChanged and FiltersModified set the same flag, so SyncGui cannot tell them
            // apart.
            target.FiltersChanged+=new SingleEventHandler<DataSourceGui>(FiltersChangedListener);
            target.FiltersModified+=new SingleEventHandler<DataSourceGui>(FiltersModifiedListener);
            target.UnitChanged += new SingleEventHandler<DataSourceGui>(DataUnitChanged);
            
            // The detailed view starts hidden; OnPaint recomputes its visibility from the current
            // size on each paint.
            this.gui = new AdvancedGui(target);
            this.gui.Visible = false;
            Controls.Add(gui);
        }
        
        /// <summary>
        /// Marks the drag as a copy when it carries a single DataUnit or a DataUnit array; for any
        /// other payload Effect is left unchanged.
        /// </summary>
        public void EnterTheDrag(object sender, DragEventArgs e)
        {
            if(e.Data.GetData(typeof(DataUnit))!=null)
            {
                e.Effect = DragDropEffects.Copy;
            }
            else if(e.Data.GetData(typeof(DataUnit[]))!=null)
            {
                e.Effect = DragDropEffects.Copy;
            }
        }
        
        /// <summary>
        /// The single DataUnit is checked first and goes to Add; otherwise an array goes to
        /// AddRange, and anything else is ignored.
        /// </summary>
        public void DropTheDrag(object sender, DragEventArgs e)
        {
            if(e.Data.GetData(typeof(DataUnit))!=null)
            {
                this.target.Add( (DataUnit) e.Data.GetData(typeof(DataUnit)) );
            }
            else if(e.Data.GetData(typeof(DataUnit[]))!=null)
            {
                this.target.AddRange( (DataUnit[]) e.Data.GetData(typeof(DataUnit[])) );
            }
        }
   
        /// <summary>
        /// Only records the event; the child view learns of it on the next SyncGui.
        /// </summary>
        private void NewDataPendingListener(DataSourceGui source)
        {
           newDataPending = true;
        }
        
        private void FiltersModifiedListener(DataSourceGui source)
        {
            this.filtersChanged = true;
        }

        private void FiltersChangedListener(DataSourceGui source)
        {
          this.filtersChanged = true;
        }
   
        private void DataUnitChanged(DataSourceGui source)
        {
            this.dataUnitChanged = true;
        }
        
        /// <summary>
        /// Lets other code request a gui.Update on the next SyncGui.
        /// </summary>
        public void AnythingChanged()
        {
            this.anythingChanged = true;
        }

        /// <summary>
        /// Force a refresh of the dataunit.
        /// </summary>
        #region ReDraw()
        public override void ReDraw()
        {
            // Repaints this control first, then tells the child view about the unit change at once
            // instead of waiting for SyncGui; dataUnitChanged is left as it is.
            this.Refresh();
            this.gui.UnitChanged(target);
        }
        #endregion
        
        #region InitializeComponent()
		private void InitializeComponent()
		{
		}
        #endregion

        #region OnMouseEnter()
        /// <summary>
        /// Raises the MouseEnter event.
        /// </summary>
        /// <param name="e">EventArgs</param>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter (e);
        }
        #endregion

        #region OnPaint()
        /// <summary>
        /// The paint event.
        /// </summary>
        /// <param name="e">a paint event args</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint (e);
            
            //Some shorthand.
            Rectangle rect = ClientRectangle;
            Graphics g = e.Graphics;
            
            SizeF x;
            
            //calculate string for the background.
            SizeF siz = g.MeasureString(
                DataSourceControl.pistr, 
                this.backFont);
            // rows is the number of whole text lines that fit; columns multiplies rows by the
            // pixel width. Example: a control 100 pixels high and 200 wide with 10 pixel high text
            // gives 10 rows and columns 2000.
            int rows = rect.Height / (int)siz.Height;
            int columns = rows * rect.Width;
         
            string test;
            // When one copy is narrower than columns, copy = columns / width + 1, and the builder
            // starts with one copy and appends copy more. Example: columns 2000 and a 400 pixel
            // wide copy give copy 6, so 7 copies in all.
            if((int)siz.Width<columns)
            {
                int copy = columns / (int)siz.Width+1;
                StringBuilder build = new StringBuilder(
                            DataSourceControl.pistr, copy);
                for(int i=0; i < copy; i++){
                    build.Append(DataSourceControl.pistr);
                }
                test = build.ToString();
            }
            else 
            {
                test = DataSourceControl.pistr;
            }
            
            
            // The tiled text wraps inside the rectangle returned by Vector.contract; it is red
            // when the target holds no data units and black otherwise.
            g.DrawString(
                test, 
                this.backFont, 
                (this.target.Count >0) ? Brushes.Black : Brushes.Red  ,
                Vector.contract(3f, (RectangleF) ClientRectangle));
            
            // Translucent WhiteSmoke gradient, alpha 200 to 250 at 30 degrees, painted over the
            // text so the background shows only faintly.
            LinearGradientBrush gbrush = new LinearGradientBrush(
					ClientRectangle,
					Color.FromArgb(200, Color.WhiteSmoke),
					Color.FromArgb(250, Color.WhiteSmoke),
					30.0f, true);
            
            g.FillRectangle(gbrush ,
                ClientRectangle);
                        
            
            this.gui.Visible = 
                ClientRectangle.Width > 365 
                        && ClientRectangle.Height > 385;
            
		    // The name is measured once and used by both layouts.
		    x = g.MeasureString(target.IDTag, nameFont);
            
            if(this.gui.Visible)
            {
                // The child view is inset by 60 pixels in each dimension.
                gui.Width = Width - 60;
                gui.Height = Height - 60;
                // lift reserves the name's height above the child only if the name is shorter than
                // the 60 pixel margin, since gui.Height is Height - 60. With Height 400 and a 16
                // pixel name, lift is 16 and y is 16 + (384 - 340) / 2 = 38; x is always 30.
                int lift = Height > gui.Height + (int)x.Height ? (int)x.Height : 0;
                gui.Location = new Point((Width - gui.Width) / 2, lift + ((Height - lift) - gui.Height) / 2);

                if(lift > 0)
                {
                    g.DrawString(target.IDTag, nameFont, Brushes.Black, 
                        (ClientRectangle.Width - (int)x.Width) / 2, 
                        (int) 0 );
                }
            }
            else if(ClientRectangle.Width > 50 && ClientRectangle.Height > 20)
            {                   
                // The name is drawn only when it fits with 14 pixels to spare.
                bool hasName = ClientRectangle.Width > (int)x.Width + 14;

                if(hasName)
                {
					g.DrawString(target.IDTag, nameFont, Brushes.Black, 
						(ClientRectangle.Width - (int)x.Width) / 2, 
						(int) 0 );   
                }

                // Rows start 20 pixels down under a name, or 2 pixels down without one.
                int lift = (hasName) ? 20 : 2;
            
                // The list is drawn only if every unit fits at 15 pixels a row, otherwise none is.
                // Example: with a name and 4 units the height must exceed 80.
                if(ClientRectangle.Height > lift + 15 * target.Count)
                {
                    for(int i = 0; i < target.Count; i++)
                    {                        
                        // Three markers per unit at x 10, 18 and 26, one for each SetType value 0
                        // to 2: a filled 8 by 8 box when the unit holds that set, an outlined 6 by
                        // 6 box otherwise. The unit name follows at x 38 and is skipped when it
                        // would not fit.
                        for(int j = 0; j < 3; j++)
                        {
                            if(target[i][(SetType) ((byte) j)] != null)
                            {
                                g.FillRectangle(boxPens[j].Brush, 10 + j*8, lift + 6 + i*15, 8, 8);
                            }
                            else
                            {
                                g.DrawRectangle(
                                    boxPens[j], 
                                    10 + j*8, lift + 7 + i*15, 6, 6);
                            }                            
                        }                                

                        //A bit hackish but it works ;)
                        if( ClientRectangle.Width -38> (int) g.MeasureString(target[i].Name, unitFont).Width)
                        g.DrawString(target[i].Name, unitFont, Brushes.Black, 38, lift + i*15 );
                    }
                }
            }
            
        }
        #endregion
        
        #region GetSmallIcon()
        /// <summary>
        /// Every unit should have a resealiable smallIcon.
        /// </summary>
        /// <returns></returns>
		public override Image GetSmallIcon()
		{
            // All three icon methods return the same resource.
            return Properties.Resources.datasource32;
        }		
        #endregion
     
        #region GetMediumIcon()
        /// <summary>
        /// Every unit should have a resealiable iconIcon.
        /// </summary>
        /// <returns></returns>
        public override Image GetMediumIcon()
        {
			return Properties.Resources.datasource32;
        }
        #endregion

        #region GetLargeIcon()
        /// <summary>
        /// Every unit should have a resealiable largeIcon.
        /// </summary>
        /// <returns></returns>
        public override Image GetLargeIcon()
		{
			return Properties.Resources.datasource32;
        }
        #endregion
		

        #region Dispose()
		protected override void Dispose(bool disposing)
		{
			// Fonts and pens are released only on explicit disposal. boxPens is nulled before the
			// pens are disposed, and because pen disposal depends on boxPens being non-null, a
			// second call skips the pens that are already null.
			if (disposing)
			{
				if( SNAFont != null) 
					SNAFont.Dispose();
				
                if( backFont != null) 
                    backFont.Dispose();
				
                if( nameFont != null) 
					nameFont.Dispose();

                if( unitFont != null) 
					unitFont.Dispose();
				
                SNAFont = backFont = nameFont = unitFont = null;
            
                if( boxPens!=null)
                {
                    boxPens = null;
                    boxPen0.Dispose(); boxPen0=null;
                    boxPen1.Dispose(); boxPen1=null;
                    boxPen2.Dispose(); boxPen2=null;
                }
			}
			base.Dispose(disposing);
		}
        #endregion

        /// <summary>
        /// Forwards each pending change to the child view in the order Update, FiltersChanged,
        /// NewDataPending, UnitChanged, then clears all four flags; a flag raised during these
        /// calls is also cleared at the end.
        /// </summary>
        public override void SyncGui()
        {
            if(this.anythingChanged)
            {
                this.gui.Update();
            }

            if(this.filtersChanged)
            {
                this.gui.FiltersChanged(this.target);
            }
            if(this.newDataPending)
            {
                this.gui.NewDataPending(this.target);
            }
            if(this.dataUnitChanged)
            {
                this.gui.UnitChanged(this.target);
            }

            filtersChanged = newDataPending = dataUnitChanged = anythingChanged = false;
        }
	}
}
