namespace Jaltavan.Data
{
    /// <summary>
    /// Handles a change that the handler may cancel or alter through the <see cref="ChangeArgs{T}"/>.
    /// </summary>
    public delegate void CancelableChangeableChangeEvent<T, U>(T sender, ChangeArgs<U> args);
}
