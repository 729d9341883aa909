using Jaltavan.Core;

namespace Jaltavan.Data
{
    /// <summary>
    /// Format which uses an external source of input data. Said source generally is a
    /// disk file, but it could also be something else. Input formats may generate
    /// more than one data unit type, but they are not required to do so.
    /// </summary>
    public interface InputFormat : IOFormat, NamedItem, XmlSerializable
    {
        /// <summary>
        /// An event to be raised whenever data becomes available for a registered data unit.
        /// </summary>
        event SingleEventHandler<InputFormat> NewDataPending;

        /// <summary>
        /// True iff there actually is pending data. the implementation will need to
        /// raise this as appropriate (generally from a new data method of some sort)
        /// </summary>
        bool DataPending { get; }

        /// <summary>
        /// Tell the IO format to load its data into the provided data unit.
        /// </summary>
        void FillData( DataUnit d );

        /// <summary>
        /// Will automatically add the first data unit to be used with this format to global densityList
        /// and request new data. This allows a format to operate without specific requests for data.
        /// </summary>
        bool Autoload { get; set; }
    }
}
