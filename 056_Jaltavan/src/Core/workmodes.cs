namespace Jaltavan.Core
{
    /// <summary>
    /// Application work modes, in workflow order.
    /// </summary>
    public enum WorkModes
    {
        PreProcess,
        Design,
        Training,
        PostProcess
    }
}
