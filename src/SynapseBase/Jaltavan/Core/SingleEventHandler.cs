namespace Jaltavan.Core
{
    /// <summary>
    /// Handles an event that carries a single value.
    /// </summary>
    public delegate void SingleEventHandler<T>(T value);
}
