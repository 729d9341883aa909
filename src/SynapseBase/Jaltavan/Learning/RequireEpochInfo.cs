using Jaltavan.Data;

namespace Jaltavan.Learning
{
    /// <summary>
    /// Some learning atoms need to be informed about epoch boundaries.
    /// </summary>
    public interface RequireEpochInfo
    {
        /// <summary>
        /// Sets the type of epoch being run.
        /// </summary>
        SetType SetType { set; }

        /// <summary>
        /// Number of samples that have been presented in the epoch.
        /// </summary>
        int EpochLength { set; }

        /// <summary>
        /// Number of samples that have passed since window start.
        /// </summary>
        int WindowLength { set; }

        /// <summary>
        /// Absolute sample number of the sample in presentation.
        /// </summary>
        int SampleNumber { set; }

        /// <summary>
        /// An epoch is declared not only because all the samples have been presented, but also
        /// at other points when algorithms believe that information about current perofmance is 
        /// necessary.
        /// </summary>
        void EpochTerminated();

        /// <summary>
        /// Indicates that a newly presented pattern is the first after having moved
        /// to a new window.
        /// </summary>
        void WindowTerminated();
    }
}
