/*
 * Declares the operating modes and channel policy levels of this namespace.
 */
namespace Jaltavan.Plugins.ControlSystems
{
	public enum ModusOperandi { Training, TrainingAndValidation, Validation, Testing }
	public enum ChannelPolicy {DoNothing = 0x00, Watch = 0x10, Match = 0x30, Force = 0x70}
}
