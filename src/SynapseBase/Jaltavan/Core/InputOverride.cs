namespace Jaltavan.Core
{
    /// <summary>
    /// A source whose input can be replaced for a while by given values, as a probe does, and
    /// then given back.
    /// </summary>
    public interface InputOverride
    {
    }
}
