namespace Jaltavan.Learning
{
    /// <summary>
    /// When a control system encounters an illegal situation, it has some
    /// choices. The control systems name them by what they do: Suggest only reports (Preserve),
    /// Autocomplete repairs as their settings allow (Void, the default), Always repairs (Force).
    /// </summary>
    public enum RepairPolicy : int { Preserve = -1, Void = 0, Force = 1,
        Suggest = Preserve, Autocomplete = Void, Always = Force, CopyBest = 2 }
}
