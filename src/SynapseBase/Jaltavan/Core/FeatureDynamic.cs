namespace Jaltavan.Core
{
    /// <summary>
    /// An atom whose feature count may change while a network runs.
    /// </summary>
    public interface FeatureDynamic
    {
        /// <summary>
        /// Called after each batch; true when the feature count has changed and the network must
        /// be loaded again.
        /// </summary>
        bool ChangeFeatureCount();
    }
}
