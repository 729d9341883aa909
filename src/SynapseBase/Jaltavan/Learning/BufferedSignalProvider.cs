namespace Jaltavan.Learning
{
    /// <summary>
    /// A control system that keeps the signals of past steps and gives them to the atoms that
    /// require them (<see cref="RequiresBufferedSignal"/>).
    /// </summary>
    public interface BufferedSignalProvider
    {
    }
}
