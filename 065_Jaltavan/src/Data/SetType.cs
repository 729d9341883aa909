namespace Jaltavan.Data {
    /// <summary>
    /// Identifies the way in which data have been partitioned.
    /// There are 3 basic classes of data in any problem.
    /// </summary>
    public enum SetType : byte { Training, Validation, Testing}
}
