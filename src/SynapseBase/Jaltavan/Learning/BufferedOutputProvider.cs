namespace Jaltavan.Learning
{
    /// <summary>
    /// A control system that keeps the outputs of past steps and gives them to the atoms that
    /// require them (<see cref="RequiresBufferedOutput"/>).
    /// </summary>
    public interface BufferedOutputProvider
    {
    }
}
