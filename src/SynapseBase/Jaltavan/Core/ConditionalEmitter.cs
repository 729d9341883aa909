namespace Jaltavan.Core
{
    /// <summary>
    /// A signal emitter that gives signals only under some condition that may change while a network
    /// runs.
    /// </summary>
    public interface ConditionalEmitter : SignalEmitter
    {
        /// <summary>
        /// Whether the emitter gives signals now. Links from it are enabled only while it does.
        /// </summary>
        bool EmitterEnabled { get; }

        event SomeEventHandler<ConditionalEmitter, bool> EmitterEnabledChanged;
    }
}
