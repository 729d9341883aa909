using Jaltavan.Core;
using Jaltavan.Data;

namespace Jaltavan.Learning
{
    /// <summary>
    /// Top level components attach to a control system in order to perform learning.
    /// There are very few base implementations of this interface. Control systems are loaded
    /// from the plug-in assemblies like the other components.
    /// </summary>
    public interface ControlSystem : IPlugin, Helmsman, Resettable, NamedItem, Validatable, ErrorReportProvider, XmlSerializable
    {
        /// <summary>
        /// Attach the control system to the top-level molecule. When a CS instructs a molecule
        /// to perform some action, it typically calls a molecule method, which runs through
        /// all atoms attached to the molecule.
        /// </summary>
        void Attach(Molecule m);

        /// <summary>
        /// Detach from the top-level molecule. There may be complex effects on the overall
        /// system if this is performed while a simulation is running.
        /// </summary>
        void Detach();

        /// <summary>
        /// True when the current epoch has been completed.
        /// </summary>
        bool EpochCompleted {
            // Read-only, so only the control system itself decides when an epoch boundary has been
            // reached.
            get;
        }

        /// <summary>
        /// Tell the CS to stop the next epoch, and fire the needed event. This is primarily
        /// inteneded for use with stochastic algorithms, where there is no implicit idea of
        /// what an epoch is.
        /// </summary>
        void PinnNextEpochAs(SetType set);

        /// <summary>
        /// True iff the control system is attached and paused.
        /// </summary>
        bool Paused {
            // False both when running and when detached, since it is true only when attached and
            // paused.
            get;
        }

        /// <summary>
        /// Run the attached molecule in a non-learning (benchmark) mode.
        /// </summary>
        void Benchmark();

        /// <summary>
        /// Strings giving the names of the "headers" - the public interfaces that the
        /// control system expects to find in compontents that attach to it.
        /// </summary>
        string[] RequiredInterfaces { get; }

        /// <summary>
        /// Number of time steps iterated. One time step corresponds to presenting 
        /// exactly one input to the system.
        /// </summary>
        int Time { get; }

        /// <summary>
        /// The number of the input currently being processed.
        /// </summary>
        int CurrentSample { get; }

        /// <summary>
        /// Number of complete epochs presented.
        /// </summary>
        int CurrentEpoch { get; }

        
        /// <summary>
        /// Number of samples in an epoch.
        /// </summary>
        int SamplesInEpoch { get; }

        /// <summary>
        /// How many times to run through the training samples.
        /// </summary>
        int MaxEpochs { get; set; }

	    /// <summary>
        /// True when no learning is to take place.
        /// </summary>
	    bool NoUpdate { get; set; }

        /// <summary>
        /// How the control system handle illegal signals.
        /// </summary>
        RepairPolicy RepairPolicy { get; set; }
    }
}
