namespace Jaltavan.Core
{
    /// <summary>
    /// An atom that can be taken out of the line of execution, as a memory on a link backwards is.
    /// </summary>
    public interface OutOfLine
    {
        bool IsOutOfLine { get; set; }
    }
}
