namespace Jaltavan.Core
{
    /// <summary>
    /// The exchangeable parts of a <see cref="Box"/> besides its atom.
    /// </summary>
    public enum BoxPart
    {
        Propagator,
        ForwardUpdate,
        BackUpdate,
        P = Propagator,
        F = ForwardUpdate,
        B = BackUpdate
    }
}
