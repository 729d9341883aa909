namespace Jaltavan.Core
{
    /// <summary>
    /// A GUI plug-in with a control, a unique ID and categories.
    /// </summary>
    public interface GuiPlug : NamedItem, UniqueItem
    {
        IControl Control { get; }
        /// <summary>
        /// The category. If null then this gui plug is not supported in the CS at hand.
        /// </summary>
        string[] Category { get;  }
    }
}
