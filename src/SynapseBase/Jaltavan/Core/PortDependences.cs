using System;

namespace Jaltavan.Core
{
    /// <summary>
    /// How the widths of the ports of an atom depend on each other, read by
    /// <see cref="Molecule.TryRepairLinks"/> when it spreads port widths over the links. The other
    /// names are the words the components use for these flags.
    /// </summary>
    [Flags]
    public enum PortDependences : int
    {
        AllIndependent = 0,
        None = AllIndependent,
        independent = AllIndependent,
        /// <summary>All input ports have one width: setting one sets them all.</summary>
        InportsLinked = 1,
        Value = InportsLinked,
        /// <summary>All output ports have one width.</summary>
        OutportsLinked = 2,
        Gradient = OutportsLinked,
        /// <summary>Inputs and outputs have one width.</summary>
        BothPortsInterlinked = 4,
        Filter = BothPortsInterlinked,
        Filtered = BothPortsInterlinked,
        AllPortsLinked = InportsLinked | OutportsLinked | BothPortsInterlinked,
        /// <summary>The output widths follow from the input widths.</summary>
        InportsDefineOutports = 8,
        OneXone = InportsDefineOutports,
        Feedforward = InportsDefineOutports,
        direct_forward = InportsDefineOutports,
        /// <summary>The input widths follow from the output widths.</summary>
        OutportsDefineInports = 16,
        direct_backward = OutportsDefineInports,
        InputsCanNotBeSet = 32,
        OutputsCanNotbeSet = 64
    }
}
