namespace Jaltavan.Core
{
    /// <summary>
    /// An atom whose port widths can be changed to match its links.
    /// </summary>
    public interface FeatureAdaptive
    {
        FeatureDynamics FeatureDynamics { get; }
    }
}
