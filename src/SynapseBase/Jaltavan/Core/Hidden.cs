namespace Jaltavan.Core
{
    /// <summary>
    /// An atom that is not shown on its own but sits in front of an input port of another atom, its
    /// host, as a pre-processor.
    /// </summary>
    public interface Hidden
    {
        InPortRef HostPortRef { get; set; }
    }
}
