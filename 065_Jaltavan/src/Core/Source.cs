namespace Jaltavan.Core
{
    /// <summary>
    /// An atom that feeds the signals of a data set into a network.
    /// </summary>
    public interface Source
    {
    }
}
