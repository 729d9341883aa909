namespace Jaltavan.Core
{
    /// <summary>
    /// An item that checks whether it is ready for use.
    /// </summary>
    public interface Validatable
    {
        bool Validate();
    }
}
