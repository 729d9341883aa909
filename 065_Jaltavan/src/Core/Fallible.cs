namespace Jaltavan.Core
{
    /// <summary>
    /// TODO
    /// </summary>
    public interface Fallible<T>
    {
    }
}
