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
        Deploy = PostProcess,
        // The names the component controls use: drawing their function or structure while the
        // network is designed, and their data while it trains.
        Edit = Design,
        Function = Design,
        NeuroRunning = Design,
        Data = Training,
        Run = Training,
        NeuroTraining = Training,
        Held = Design,
        Mutable = Training
    }
}
