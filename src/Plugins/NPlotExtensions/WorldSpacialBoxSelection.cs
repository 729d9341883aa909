using NPlot;

namespace NPlotExtensions
{
    /// <summary>
    /// Handles a box the user selected on a plot.
    /// </summary>
    /// <param name="surface">The plot the box was drawn on.</param>
    /// <param name="selection">The box in world coordinates.</param>
    public delegate void SpacialSelectEventHandler(IPlotSurface2D surface, WorldSpacialBoxSelection selection);

    /// <summary>
    /// A box selected on a plot, in the world coordinates of its first x and y axes.
    /// </summary>
    public class WorldSpacialBoxSelection
    {
        private readonly double xAxis1Min, xAxis1Max, yAxis1Min, yAxis1Max;

        public WorldSpacialBoxSelection(double xAxis1Min, double xAxis1Max, double yAxis1Min, double yAxis1Max)
        {
            this.xAxis1Min = xAxis1Min;
            this.xAxis1Max = xAxis1Max;
            this.yAxis1Min = yAxis1Min;
            this.yAxis1Max = yAxis1Max;
        }

        /// <summary>
        /// The smallest x value in the box.
        /// </summary>
        public double XAxis1Min
        {
            get { return xAxis1Min; }
        }

        /// <summary>
        /// The largest x value in the box.
        /// </summary>
        public double XAxis1Max
        {
            get { return xAxis1Max; }
        }

        /// <summary>
        /// The smallest y value in the box.
        /// </summary>
        public double YAxis1Min
        {
            get { return yAxis1Min; }
        }

        /// <summary>
        /// The largest y value in the box.
        /// </summary>
        public double YAxis1Max
        {
            get { return yAxis1Max; }
        }
    }
}
