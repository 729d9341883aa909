namespace Jaltavan.Core
{
    /// <summary>
    /// Form of the data carried by a <see cref="ComponentEventArgs"/>.
    /// </summary>
    public enum DataForm
    {
    }
}
