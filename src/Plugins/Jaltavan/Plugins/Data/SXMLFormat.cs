/*
 * Reads a Synapse solution XML file and lets one of its resources fill a DataUnit. LoadSXML turns
 * each Resource element that has child content into a DUPreload record, sorted by name. Selected
 * holds the chosen record, and FillData passes that record's XML to the DataUnit. ToXml saves the
 * file name and the selected GUID, and FromXml reads the file again and restores the selection by
 * matching that GUID.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using Jaltavan.Core;
using Jaltavan.Data;

namespace Jaltavan.Plugins.Data
{
  public class SXMLFormat : Atom, InputFormat, IOFormat, XmlSerializable, IPlugin, NamedItem, NoPlugin
  {
    #region Internal Classes
    /// <summary>
    /// Pairs a GUID with its XML and the GUIDs it depends on; the indexer reports whether a given
    /// GUID is in that dependency list.
    /// </summary>
    class DUPreloadContainer : IComparable<DUPreloadContainer>
    {
      string guid;
      List<string> deps = new List<string>();
      XmlDocument xml = new XmlDocument();
      public string Guid
      {
        get { return guid; }
        set { guid = value; }
      }
      public XmlDocument Xml
      {
        get { return xml; }
        set { xml = value; }
      }
      public List<string> Dependencies
      {
        get { return deps; }
        set { deps = value; }
      }
      public bool this[string guid]
      {
        get { return deps.Contains(guid); }
      }
      #region IComparable<DUPreloadContainer> Members

      /// <summary>
      /// Returns 0 for the same GUID, -1 when the other container lists this one's GUID as a
      /// dependency, and 1 otherwise; for example, if B depends on A, A.CompareTo(B) gives -1 and A
      /// sorts first.
      /// </summary>
      public int CompareTo(DUPreloadContainer other)
      {
        if (other.Guid == guid)
        {
          return 0;
        }

        if (!other[guid])
        {
          return 1;
        }

        return -1;
      }

      #endregion
    }
    #endregion

    private bool fullLoad = true;
    private bool dataPending;
    private string fname = "";
    protected string duguid = "";
    private bool active = true;
    private DUPreload selected;

    #region LoadUnit Class Variables/Properties
    public string FileName
    {
      get { return fname; }
      set { fname = value; }
    }

    public DUPreload Selected
    {
      get { return selected; }
      set { selected = value; }
    }

    public List<DUPreload> LoadSXML(string fname)
    {
      XmlDocument doc = new XmlDocument();
      // With no resolver, loading does not fetch external entities or DTDs that the file refers
      // to.
      doc.XmlResolver = null;
      doc.Load(fname);
      // Takes the first Solution element anywhere that has both Name and Date attributes; if there
      // is none, root is null and the next line throws.
      XmlNode root = doc.SelectSingleNode("//Solution[@Name and @Date]");
      List<DUPreload> ret = new List<DUPreload>();
      XmlNodeList resources = root.SelectNodes("Resource");
      foreach (XmlNode current in resources)
      {
        if (current.HasChildNodes)
        {
          // GetNamedItem returns null for a missing attribute, so a Resource lacking Dependency,
          // Name or GUID makes the Value access throw.
          string dependency = current.Attributes.GetNamedItem("Dependency").Value;
          DUPreload t = new DUPreload();
          t.Name = current.Attributes.GetNamedItem("Name").Value;
          t.Guid = current.Attributes.GetNamedItem("GUID").Value;
          // LoadXml needs exactly one root element, so a Resource whose children hold several
          // top-level elements fails here.
          t.Xml.LoadXml(current.InnerXml);
          ret.Add(t);
        }
      }
      // The ordinal comparison orders by character code, so "Zeta" sorts before "alpha".
      ret.Sort(delegate(DUPreload a, DUPreload b) { return string.Compare(a.Name, b.Name, StringComparison.Ordinal); });
      return ret;
    }
    #endregion

    #region Properties
    public bool Autoload
    {
      get { return fullLoad; }
      set { fullLoad = value; }
    }
    #endregion

    #region InputFormat Members

    public event SingleEventHandler<InputFormat> NewDataPending;

    public bool DataPending
    {
      get { return dataPending; }
    }

    protected void OnDataPending()
    {
      // The flag is set before the event is raised, so handlers already see DataPending as true.
      dataPending = true;

      if (NewDataPending != null)
      {
        try
        {
          NewDataPending(this);
        }
        catch
        {
          throw;
        }
      }
    }

    /// <summary>
    /// Selected must be set first, either directly or through FromXml.
    /// </summary>
    public void FillData(DataUnit d)
    {
      d.FromXml(selected.Xml);
    }
    #endregion

    #region IPlugin Members

    public bool Active
    {
      get { return active; }
      set { active = value; }
    }

    public string Description
    {
      get { return "Reads a single DataUnit from a Synapse solution XML file. All filters are loaded. DataUnits with dependencies cannot be loaded directly."; }
    }

    public IEnumerable<DataUnit> Dependencies
    {
      get { return null; }
    }

    public string Name
    {
      get { return "Synapse XML"; }
    }

    public System.Version RequiredVersion
    {
      get { return new System.Version(3, 0); }
    }

    #endregion

    #region XmlSerializable Members
    /// <summary>
    /// SelectedUnit is written empty when nothing is selected, and FromXml then matches no unit.
    /// </summary>
    public override XmlDocument ToXml()
    {
      XMLProducer xml = new XMLProducer(guid, typeof(SXMLFormat), true);

      xml.WriteStartElement("FileName");
      xml.WriteString(fname);
      xml.WriteEndElement();

      xml.WriteStartElement("SelectedUnit");
      if(selected != null)
      {
        xml.WriteString(selected.Guid);
      }
      xml.WriteEndElement();
      return xml.Close();
    }

    /// <summary>
    /// If several units share the stored GUID, the last one wins. Any failure is swallowed, and
    /// fname may already hold the new value when a later step throws.
    /// </summary>
    public override void FromXml(XmlDocument xml)
    {
      try
      {
        XmlNode node = XMLProducer.RootNode(xml);
        fname = node.SelectSingleNode("FileName").InnerText;
        string id = node.SelectSingleNode("SelectedUnit").InnerText;
        List<DUPreload> units = LoadSXML(fname);
        for(int i = 0 ; i < units.Count ; i++)
        {
          if(units[i].Guid == id)
          {
            selected = units[i];
          }
        }
      }
      catch (Exception)
      {
      }
    }

    #endregion
  }

  /// <summary>
  /// Holds one resource's name, GUID and inner XML. LoadSXML does not set Cols, TRows or VRows.
  /// </summary>
  public class DUPreload
  {
    XmlDocument xml = new XmlDocument();
    string guid;
    string name;

    int cols, trows, vrows;

    public int Cols
    {
      get { return cols; }
      set { cols = value; }
    }

    public int TRows
    {
      get { return trows; }
      set { trows = value; }
    }

    public int VRows
    {
      get { return vrows; }
      set { vrows = value; }
    }

    public string Name
    {
      get { return name; }
      set { name = value; }
    }

    public string Guid
    {
      get { return guid; }
      set { guid = value; }
    }

    public XmlDocument Xml
    {
      get { return xml; }
      set { xml = value; }
    }
  }
}
