namespace Jaltavan.Core
{
    /// <summary>
    /// Outcome of loading core system data.
    /// </summary>
    public enum LoadInfo
    {
        LoadDone,
        LoadDesynch,
        LoadAborted,
        /// <summary>
        /// No core system loader was found or it failed.
        /// </summary>
        Miss
    }
}
