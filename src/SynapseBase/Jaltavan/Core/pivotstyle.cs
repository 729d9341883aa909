namespace Jaltavan.Core
{
    /// <summary>
    /// How items should be located relative their own pivot.
    /// </summary>
    public enum PivotStyle
    {
        /// <summary>
        /// Locate at the upper left corner of this item. Default for drawing use.
        /// </summary>
        UpperLeft,
        /// <summary>
        /// Locate at the middle of the left edge of this item.
        /// </summary>
        MiddleLeft,
        /// <summary>
        /// Locate at the middle of this item. Default for most interaction use.
        /// </summary>
        Center,
        /// <summary>
        /// Custom pivot. If you use this, you MUST set the pivot vector yourself.
        /// </summary>
        Custom
    }
}
