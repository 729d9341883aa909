namespace Jaltavan.Core
{
    /// <summary>
    /// An atom whose outputs have the widths of its inputs.
    /// </summary>
    public interface FeatureSymetric
    {
    }
}
