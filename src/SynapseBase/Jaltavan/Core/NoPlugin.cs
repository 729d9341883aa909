namespace Jaltavan.Core
{
    /// <summary>
    /// Marks a type that implements IPlugin but is not to be loaded as a plug-in of its own.
    /// </summary>
    public interface NoPlugin
    {
    }
}
