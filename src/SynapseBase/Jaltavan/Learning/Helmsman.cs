using Jaltavan.Core;

namespace Jaltavan.Learning
{
    /// <summary>
    /// The control system can run networks. The Helmsman was originally a control system but
    /// is now also used by the push-to-talk system, which did not require the capabilities nor
    /// did it have the same restrictions as a control system.
    /// </summary>
    public interface Helmsman : Resettable
    {
        /// <summary>
        /// Run until something happens, such as an explicit pause, a fatal error, or the training completes.
        /// </summary>
        void Run();

        /// <summary>
        /// Pause the running control system. Do nothing if the CS has not started. /!\ This assumes that
        /// Pause does not behave differently if called between calls to Step x.  It was also proved that
        /// it does not break anything if it does depend on when it is called.
        /// </summary>
        void Pause();

        /// <summary>
        /// Kill all running silumations, reset to a blank CS, as if just newly created.
        /// </summary>
        void Halt();

        /// <summary>
        /// Run for a single epoch from the beginning.
        /// </summary>
        void StepEpoch();

        /// <summary>
        /// Run for a single input.
        /// This may pause training in the middle of an epoch.
        /// </summary>
        void StepSample();
    }
}
