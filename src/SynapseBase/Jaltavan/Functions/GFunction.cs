namespace Jaltavan.Functions
{
    /// <summary>
    /// A function the designer offers in its lists.
    /// </summary>
    public interface GFunction : Function
    {
    }
}
