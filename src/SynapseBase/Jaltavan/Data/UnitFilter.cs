using Jaltavan.Core;

namespace Jaltavan.Data
{
    /// <summary>
    /// Can be attached to a data unit to perform preprocessing on data before return
    /// to the caller.
    /// </summary>
    public interface UnitFilter : NamedItem, XmlSerializable, Fallible<string>, Attachable<DataUnit>
    {
        /// <summary>
        /// Undo the preprocessing operations of this object (on all data in the unit).
        /// </summary>
        void Apply( DataUnit unit );

        /// <summary>
        /// True if the filter is actually going to be used.
        /// </summary>
        bool Active { get; set; }
    }
}
