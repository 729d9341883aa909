using System.Xml;

namespace Jaltavan.Core
{
    /// <summary>
    /// An item that saves itself to an XML document and restores itself from one.
    /// </summary>
    public interface XmlSerializable
    {
        XmlDocument ToXml();

        void FromXml(XmlDocument xml);
    }
}
