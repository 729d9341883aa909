namespace Jaltavan.Learning
{
    /// <summary>
    /// When a control system encounters an illegal situation, it has some
    /// choices.
    /// </summary>
    public enum RepairPolicy : int { Preserve = -1, Void = 0, Force = 1, CopyBest = 2 }
}
