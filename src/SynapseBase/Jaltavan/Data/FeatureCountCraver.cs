namespace Jaltavan.Data
{
    /// <summary>
    /// A format that must be told how many features each of its ports carries before it writes.
    /// </summary>
    public interface FeatureCountCraver
    {
        int[] FeatureCount { set; }
    }
}
