using System;

namespace Jaltavan.Core
{
    /// <summary>
    /// How firmly an atom holds the widths of its inputs and outputs when
    /// <see cref="Molecule.TryRepairLinks"/> matches them over the links. Each side has four
    /// grades: locked, reluctant, adaptive and fluid; <see cref="InMask"/> and
    /// <see cref="OutMask"/> pick one side. A side whose masked value is not zero and below the
    /// valve of the repair is a ground: its widths stay and its neighbours follow it. The valve is
    /// ReceiverManaged for a fluid repair (only locked sides are grounds), InputDominantConstraints
    /// for a reluctant one (reluctant sides too) and StrictConstraints for a resistant one
    /// (adaptive sides too). Fluid sides are never grounds, and the lower an end ranks, the more
    /// the other end of its link follows it. The other names are the words the components use
    /// for these grades.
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
        Export = Fixed,
        pluggable = Fixed,

        /// <summary>The input widths can not be changed.</summary>
        LockedI = 0x001,
        Input = LockedI,
        /// <summary>The output widths can not be changed.</summary>
        LockedO = 0x002,
        Output = LockedO,
        Locked = LockedI | LockedO,

        /// <summary>Inputs change only in a fluid repair.</summary>
        ReluctantIn = 0x004,
        /// <summary>Outputs change only in a fluid repair.</summary>
        ReluctantOut = 0x008,
        DependantOutputs = ReluctantOut,
        Competitive = ReluctantIn | ReluctantOut,
        Evaluates = Competitive,

        /// <summary>Inputs change unless the repair is resistant.</summary>
        AdaptiveIn = 0x010,
        /// <summary>Outputs change unless the repair is resistant.</summary>
        AdaptiveOut = 0x020,
        Talkable = AdaptiveOut,
        Adaptive = AdaptiveIn | AdaptiveOut,
        Adapts = Adaptive,
        Plastic = Adaptive,
        Dynamic = Adaptive,
        dynamic = Adaptive,
        dynonly = Adaptive,

        /// <summary>Inputs follow any link.</summary>
        FluidIn = 0x100,
        MixedInA = FluidIn,
        Layout = FluidIn,
        Mono = FluidIn,
        DeltaValues = FluidIn,
        Filtered = FluidIn,
        /// <summary>Outputs follow any link.</summary>
        FluidOut = 0x200,
        MixedOutA = FluidOut,
        Dimension = FluidOut,
        BIAS = FluidOut,
        Walkable = FluidOut,
        Fluid = FluidIn | FluidOut,
        Values = Fluid,
        Any = Fluid,
        Symetric = Fluid,

        InMask = LockedI | ReluctantIn | AdaptiveIn | FluidIn,
        OutMask = LockedO | ReluctantOut | AdaptiveOut | FluidOut,

        /// <summary>Valve of a fluid repair: only locked sides are grounds.</summary>
        ReceiverManaged = 0x003,
        /// <summary>Valve of a reluctant repair: locked and reluctant sides are grounds.</summary>
        InputDominantConstraints = 0x010,
        /// <summary>Valve of a resistant repair: all but fluid sides are grounds.</summary>
        StrictConstraints = 0x040
    }
}
