namespace Jaltavan.Data
{
    /// <summary>
    /// A stage whose output was operated on column by column (scaled, normalized), so the values
    /// can be turned back.
    /// </summary>
    public interface OutputStage
    {
    }
}
