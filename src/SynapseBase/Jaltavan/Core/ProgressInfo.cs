namespace Jaltavan.Core
{
    /// <summary>
    /// Snapshot of the progress of a control system, see <see cref="Molecule.ProgressInfo"/>.
    /// </summary>
    public struct ProgressInfo
    {
        public readonly int Time;
        public readonly int MaxEpoch;
        public readonly int CurrentEpoch;
        public readonly int SamplesInEpoch;
        public readonly int CurrentSample;

        public ProgressInfo(int time, int maxEpoch, int currentEpoch, int samplesInEpoch, int currentSample)
        {
            Time = time;
            MaxEpoch = maxEpoch;
            CurrentEpoch = currentEpoch;
            SamplesInEpoch = samplesInEpoch;
            CurrentSample = currentSample;
        }
    }
}
