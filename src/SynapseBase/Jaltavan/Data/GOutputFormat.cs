namespace Jaltavan.Data
{
    /// <summary>
    /// An output format the designer offers in its lists.
    /// </summary>
    public interface GOutputFormat : OutputFormat
    {
    }
}
