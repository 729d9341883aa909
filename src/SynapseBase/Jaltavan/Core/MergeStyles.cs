namespace Jaltavan.Core
{
    /// <summary>
    /// How a <see cref="Signal"/> is merged with others, kept with the signal for its receivers.
    /// </summary>
    public enum MergeStyles
    {
    }
}
