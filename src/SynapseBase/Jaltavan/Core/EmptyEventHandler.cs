namespace Jaltavan.Core
{
    /// <summary>
    /// Handles an event that carries no arguments.
    /// </summary>
    public delegate void EmptyEventHandler();
}
