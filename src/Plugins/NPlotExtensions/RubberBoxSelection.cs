using System;
using System.Drawing;
using System.Windows.Forms;
using NPlot.Windows;

namespace NPlotExtensions
{
    /// <summary>
    /// Dragging a box inside the plot area with one of the accepted buttons selects the data in
    /// it: the box is handed to SelectionEvent in world coordinates, and the axes stay as they
    /// are.
    /// </summary>
    public class RubberBoxSelection : PlotSurface2D.Interactions.RubberBandSelection
    {
        private MouseButtons acceptedButtons = MouseButtons.Left;

        /// <summary>
        /// Raised with the box when the button is released.
        /// </summary>
        public event SpacialSelectEventHandler SelectionEvent;

        /// <summary>
        /// The mouse buttons that start a box.
        /// </summary>
        public MouseButtons AcceptedButtons
        {
            get { return acceptedButtons; }
            set { acceptedButtons = value; }
        }

        protected override bool Accepts(MouseButtons button)
        {
            return button != MouseButtons.None && (acceptedButtons & button) == button;
        }

        protected override bool Select(Rectangle band, PlotSurface2D ps)
        {
            if (SelectionEvent != null)
            {
                SelectionEvent(ps, new WorldSpacialBoxSelection(
                    ps.PixelToWorldX(band.Left), ps.PixelToWorldX(band.Right),
                    ps.PixelToWorldY(band.Bottom), ps.PixelToWorldY(band.Top)));
            }
            return false;
        }
    }
}
