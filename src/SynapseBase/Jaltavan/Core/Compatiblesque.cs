using Jaltavan.Learning;

namespace Jaltavan.Core
{
    /// <summary>
    /// An update rule or propagator that knows which atoms in which control systems it works with.
    /// </summary>
    public interface Compatiblesque : CompatibleTwo<Atom, ControlSystem>
    {
    }
}
