namespace Jaltavan.Core
{
    /// <summary>
    /// Handles an event raised by a typed sender with typed arguments.
    /// </summary>
    public delegate void SomeEventHandler<T, U>(T sender, U args);
}
