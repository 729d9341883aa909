using System.Xml;

namespace Jaltavan.Core
{
    /// <summary>
    /// An item that writes itself as an element into an XML document being written.
    /// </summary>
    public interface XMLAddable
    {
        void AddXML(XmlTextWriter x, string tagName, params string[] atrib);
    }
}
