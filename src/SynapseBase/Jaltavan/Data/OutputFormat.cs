using Jaltavan.Core;
using Jaltavan.Maths;
using System;

namespace Jaltavan.Data
{
    /// <summary>
    /// Format which writes to some external location.
    /// </summary>
    public interface OutputFormat : IOFormat, NamedItem, XmlSerializable, FeatureCountCraver
    {
        /// <summary>
        /// Write the data (each item must be 2D)
        /// </summary>
        bool Write(params Matrix[] data);

        /// <summary>
        /// Write the signals. Array elements may be null to allow missing
        /// data.
        /// </summary>
        bool Write(params Signal[] data);

        /// <summary>
        /// Human-readable string describing the most recent error.
        /// </summary>
        string LastError { get; }
    }
}
