using Jaltavan.Data;

namespace Jaltavan.Core
{
    /// <summary>
    /// An atom that feeds the signals of a data set into a network.
    /// </summary>
    public interface Source
    {
        /// <summary>
        /// Gives from now on count samples of the set, starting at index.
        /// </summary>
        void SetActiveRange(SetType set, int index, int count);

        /// <summary>
        /// Goes to the start of the next epoch and returns its length.
        /// </summary>
        int StepToNextEpoch(SetType set);

        int GetEpochLength(SetType set);
    }
}
