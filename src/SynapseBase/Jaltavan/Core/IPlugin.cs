namespace Jaltavan.Core
{
    /// <summary>
    /// A component that is loaded from a plug-in assembly and listed by the program.
    /// </summary>
    public interface IPlugin
    {
    }
}
