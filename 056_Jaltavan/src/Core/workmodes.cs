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
        PostProcess,
        // The names the designer uses for the same four modes.
        Preprocess = PreProcess,
        Structure = Design,
        Existing = Design,
        Train = Training,
        Instantiated = Training,
        Deploy = PostProcess
    }
}
