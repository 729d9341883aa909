using System.Collections.Generic;
using Jaltavan.Core;

namespace Jaltavan.Data
{
    /// <summary>
    /// Gives general information to I/O formats.
    /// </summary>
    public interface IOFormat : NamedItem, XmlSerializable
    {
        /// <summary>
        /// True iff the format object will be used.
        /// </summary>
        bool Active { get; set; }
        
        /// <summary>
        /// A plain-text description of the format. Properties such as restrictions
        /// on the correct order of columns or the need for date-sorting are mentioned
        /// here.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Used to get a list of the names of data units this format must have
        /// in order to work correctly. This is used chiefly for laoding.
        /// </summary>
        IEnumerable<DataUnit> Dependencies { get; }
    }
}
