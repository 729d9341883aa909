using System;

namespace Jaltavan.Core
{
    /// <summary>
    /// How readily an atom lets the widths of its inputs and outputs be changed to match its links.
    /// Each side has three adapt levels and a lock; <see cref="InMask"/> and <see cref="OutMask"/>
    /// pick one side, and <see cref="Molecule.TryRepairLinks"/> adapts a side whose masked value is
    /// not zero and below the valve of the repair (StrictConstraints, InputDominantConstraints or
    /// ReceiverManaged, from the most to the least reluctant). A side that is locked is never
    /// adapted. The other names are the words the components use for these flags.
    /// </summary>
    [Flags]
    public enum FeatureDynamics : int
    {
        Fixed = 0,
        Static = Fixed,
        STATIC = Fixed,
        Plugin = Fixed,
        NoInternalMemory = Fixed,
        Eventdriven = Fixed,

        /// <summary>Inputs follow any link (level 1).</summary>
        FluidIn = 0x001,
        MixedInA = FluidIn,
        Layout = FluidIn,
        Mono = FluidIn,
        DeltaValues = FluidIn,
        Filtered = FluidIn,
        /// <summary>Outputs follow any link (level 1).</summary>
        FluidOut = 0x002,
        MixedOutA = FluidOut,
        Dimension = FluidOut,
        BIAS = FluidOut,
        Walkable = FluidOut,
        Fluid = FluidIn | FluidOut,
        Values = Fluid,
        Any = Fluid,
        Export = 0x002,

        /// <summary>Inputs adapt at level 2.</summary>
        AdaptiveIn = 0x004,
        /// <summary>Outputs adapt at level 2.</summary>
        AdaptiveOut = 0x008,
        Talkable = AdaptiveOut,
        Adaptive = AdaptiveIn | AdaptiveOut,
        Adapts = Adaptive,
        Plastic = Adaptive,
        Dynamic = Adaptive,
        Symetric = Adaptive,

        /// <summary>Inputs adapt at level 3.</summary>
        ReluctantIn = 0x010,
        /// <summary>Outputs adapt at level 3.</summary>
        ReluctantOut = 0x020,
        DependantOutputs = ReluctantOut,
        Competitive = ReluctantIn | ReluctantOut,
        Evaluates = Competitive,

        /// <summary>The input widths can not be changed.</summary>
        LockedI = 0x100,
        Input = LockedI,
        /// <summary>The output widths can not be changed.</summary>
        LockedO = 0x200,
        Output = LockedO,
        Locked = LockedI | LockedO,

        InMask = FluidIn | AdaptiveIn | ReluctantIn | LockedI,
        OutMask = FluidOut | AdaptiveOut | ReluctantOut | LockedO,

        /// <summary>Valve: only level 1 adapts.</summary>
        StrictConstraints = 0x003,
        /// <summary>Valve: levels 1 and 2 adapt.</summary>
        InputDominantConstraints = 0x010,
        /// <summary>Valve: levels 1 to 3 adapt.</summary>
        ReceiverManaged = 0x040
    }
}
