namespace Jaltavan.Data
{
    /// <summary>
    /// A selection of rows by index that can be counted, cleared and copied.
    /// </summary>
    public interface ByIndexSelection
    {
        void Clear();

        Selection Clone();

        int Count { get; }
    }
}
