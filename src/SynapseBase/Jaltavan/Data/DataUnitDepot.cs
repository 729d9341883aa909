/*
 * Keeps an ordered list of DataUnits with distinct GUIDs and hooks each unit to the depot's name
 * tracking, error forwarding and shared Context. Every public add and remove goes through the
 * private add and rem, which attach or detach handlers, claim or release the name in NameServer
 * and record the change in the dirty flags; the public caller then raises DepotChanged. While
 * Quiet is on, notices are held back, and turning it off reports the flags gathered since it was
 * turned on in a single event. Saving writes one Resource element per unit with its dependency
 * GUIDs; loading orders those entries by dependency, rebuilds the units with events silenced, and
 * then reorders the list with Cmp.
 */
using System;
using System.Xml;
using Jaltavan.Core;
using System.Collections.Generic;
using Jaltavan.Util;
using System.Runtime.CompilerServices;

namespace Jaltavan.Data
{
  public class DataUnitDepot : IList<DataUnit>, XmlSerializable, XMLAddable, ErrorReportHub, Indexer<DataUnit>
  {
    #region # CONSTS AND STATICS
    private const string DEFAULT_NAME = "Unit ";
    #endregion
   
    #region # FLAGS AND ENUMS
    /// <summary>
    /// Flags combine with |=, so after both kinds of change dirty holds Add|Remove (3); Void means
    /// nothing is pending.
    /// </summary>
    [Flags]
    public enum Way : byte
    {
      Void   = 0x00,
      Add    = 0x01,
      Remove = 0x02
    }
    #endregion

    #region # FIELDS
    private List<DataUnit> units = new List<DataUnit>();
    private NameServer names = new NameServer();
    private event SomeEventHandler<DataUnitDepot, Way> depotChanged;
    private event SomeEventHandler<DataUnitDepot, DataUnit> dataError;
    /// <summary>
    /// Set only while LoadFromNode runs, so each unit it adds raises no event of its own; only
    /// OnDepotChange checks it.
    /// </summary>
    private bool silent = false;
    private bool beQuiet = false;
    /// <summary>
    /// add and rem OR flags into this field; it is cleared only when Quiet turns on and read only
    /// when Quiet turns off.
    /// </summary>
    private Way dirty = Way.Void;
    /// <summary>
    /// Given to each unit as it is added and whenever this property is set; a removed unit gets
    /// null.
    /// </summary>
    private Context context;
        #endregion
      
    #region # EVENT ACCESSORS
    /// <summary>
    /// The subscribe and unsubscribe accessors are synchronized, which locks on the depot instance;
    /// raising the event in OnDepotChange takes no lock.
    /// </summary>
    public event SomeEventHandler<DataUnitDepot, Way> DepotChanged
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { depotChanged += value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { depotChanged -= value; }
    }
    public event SomeEventHandler<DataUnitDepot, DataUnit> DataError
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { dataError += value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { dataError -= value; }
    }
    #endregion

    #region # INTERNALS
    /// <summary>
    /// Any negative i appends and i == Count also appends; any other i inserts at that position.
    /// Every check that can throw runs before state changes, so a rejected unit leaves the depot as
    /// it was.
    /// </summary>
    private void add(DataUnit u, int i)
    {
      if (u == null)
      {
        throw new ArgumentNullException();
      }
      if (i > units.Count)
      {
        throw new IndexOutOfRangeException("You supplied i = " + i + ", collection count is " + units.Count);
      }
      DataUnit tmp = FindByGuid(u.GUID);
      if (tmp != null)
      {
        // The reference check tells apart the same instance from a different unit that has an
        // equal GUID.
        throw new ArgumentException("Item " + ((object)tmp == (object)u ? "" : "with same Guid ") + "already in collection");
      }
      // The unit's name is replaced by whatever GetNextName returns; DEFAULT_NAME is given as the
      // base only when NameServer does not accept the current name.
      u.Name = names.GetNextName(u.Name,
                                 names.Accepts(u.Name) ? null : DEFAULT_NAME);
      // rem and Clear detach exactly these handlers, and they must stay paired with these lines.
      u.NameChanged += AsNameChanged;
      u.DataUnitChangedEvent += AsDataUnitChanged;
      u.Context = this.context;
      if (i < 0)
      {
        units.Add(u);
      }
      else
      {
        units.Insert(i, u);
      }
      dirty |= Way.Add;
    }
    /// <summary>
    /// Removes by reference when i is negative, otherwise by index; with a null u and an index the
    /// unit is first read from units[i], which throws ArgumentOutOfRangeException when the index is
    /// out of range. Removal by index always counts as success, so the cleanup always runs for it.
    /// </summary>
    private bool rem(DataUnit u, int i)
    {
      if (u == null)
      {
        if (i < 0)
        {
          throw new ArgumentNullException();
        }
        else
        {
          u = units[i];
        }
      }
      bool tmp = true;
      if (i < 0)
      {
        tmp = units.Remove(u);
      }
      else
      {
        units.RemoveAt(i);
      }
      if (tmp)
      {
        // Releasing the name lets a later unit take it.
        names.ClearName(u.Name);
        u.NameChanged -= AsNameChanged;
        u.DataUnitChangedEvent -= AsDataUnitChanged;
        u.Context = null;
        dirty |= Way.Remove;
      }
      return tmp;
    }
    #endregion

    #region # PROPERTIES
    public Context Context
    {
      get { return this.context; }
      set
      {
        context = value;
        foreach (DataUnit u in this)
        {
          u.Context = this.context;
        }
      }
    }
    public bool Quiet
    {
      get { return beQuiet; }
      set
      {
        // The left side is read before the assignment, so the test is true only when the value
        // really changes; setting the same value again does nothing.
        if (beQuiet != (beQuiet = value))
        {
          if (beQuiet)
          {
            // Starting quiet mode drops old flags, so only changes made while quiet get reported.
            dirty = Way.Void;
          }
          else
          {
            // One event carries all pending flags, for example Add|Remove when units were both
            // added and removed while quiet.
            if (dirty > 0)
            {
              OnDepotChange(dirty);
            }
          }
        }
      }
    }
    #endregion

    #region # CTORs AND DTOR

    public DataUnitDepot()
    {
    }

    #endregion

    #region # EVENT CALLERS
    /// <summary>
    /// Nothing is raised while silent or quiet. Handler exceptions are swallowed, and a throwing
    /// handler stops the remaining handlers of the multicast list.
    /// </summary>
    protected void OnDepotChange(Way w)
    {
      if (!silent && !beQuiet &&
          depotChanged != null)
      {
        try
        {
          depotChanged(this, w);
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// Unlike DepotChanged, this is raised even while silent or quiet.
    /// </summary>
    protected void OnDataError(DataUnit u)
    {
      if (dataError != null)
      {
        try
        {
          dataError(this, u);
        }
        catch
        {
        }
      }
    }
    #endregion

    #region # ACTIVITIES

    public string[] GetNames()
    {
      string[] names = new string[units.Count];
      int i = 0;
      foreach (DataUnit u in units)
      {
        names[i++] = u.Name;
      }
      return names;
    }

    /// <summary>
    /// Linear scan with ordinal string ==; returns the first match or null.
    /// </summary>
    public DataUnit Find(string name)
    {
      foreach (DataUnit u in units)
      {
        if (u.Name == name)
        {
          return u;
        }
      }
      return null;
    }

    /// <summary>
    /// Compares GUID text exactly, so case and format must match the stored string.
    /// </summary>
    public DataUnit FindByGuid(string guid)
    {
      foreach (DataUnit u in units)
      {
        if (u.GUID == guid)
        {
          return u;
        }
      }
      return null;
    }

    public DataUnit GetAnyUnit()
    {
      if (units.Count > 0)
      {
        return units[0];
      }
      return null;
    }

    /// <summary>
    /// Frees the old name, then writes NameServer's choice back into args.NewName, so the name the
    /// unit ends up with can differ from the one requested.
    /// </summary>
    private void AsNameChanged(DataUnit sender, ChangeArgs<string> args)
    {
      names.ClearName(args.OldName);
      args.NewName = names.GetNextName(args.NewName, null);
    }
    /// <summary>
    /// Only changes that carry errors are forwarded, and the unit reported is e.SelectedDataUnit,
    /// not the sender.
    /// </summary>
    private void AsDataUnitChanged(DataUnit sender, DataUnitChangedEventArgs e)
    {
      if (e.HasErrors)
      {
        OnDataError(e.SelectedDataUnit);
      }
    }

    #endregion

    #region # ILIST IMPLEMENTATION

    public int IndexOf(DataUnit item)
    {
      return units.IndexOf(item);
    }
    /// <summary>
    /// A negative index is rejected here because add would treat it as an append.
    /// </summary>
    public void Insert(int index, DataUnit item)
    {
      if (index < 0)
      {
        throw new IndexOutOfRangeException("Ngetive index : " + index);
      }
      add(item, index);
      OnDepotChange(Way.Add);
    }

    public void RemoveAt(int index)
    {
      if (index < 0)
      {
        throw new IndexOutOfRangeException("Ngetive index : " + index);
      }
      rem(null, index);
      OnDepotChange(Way.Remove);
    }

    public DataUnit this[int index]
    {
      get { return units[index]; }
      // Replacement is refused; go through RemoveAt and Insert so that the hooks and the names
      // stay consistent.
      set { throw new NotSupportedException(); }
    }
    #endregion

    #region # ICOLLECTION IMPLEMENTATION

    public void Add(DataUnit item)
    {
      add(item, -1);
      OnDepotChange(Way.Add);
    }

    public bool Remove(DataUnit item)
    {
      // A null item returns false instead of reaching rem, which would throw; the event fires only
      // when a unit was actually removed.
      if (item == null)
      {
        return false;
      }
      bool worked = rem(item, -1);
      if (worked)
      {
        OnDepotChange(Way.Remove);
      }
      return worked;
    }
    /// <summary>
    /// Detaches every unit and resets NameServer as a whole instead of releasing each name; the
    /// event fires only if the depot held units.
    /// </summary>
    public void Clear()
    {
      int oldCount = this.units.Count;
      foreach (DataUnit u in this)
      {
        u.NameChanged -= AsNameChanged;
        u.DataUnitChangedEvent -= AsDataUnitChanged;
        u.Context = null;
      }
      units.Clear();
      names.Reset();
      if (oldCount != this.units.Count)
      {
        OnDepotChange(Way.Remove);
      }
    }

    public bool Contains(DataUnit item)
    {
      if (item == null)
      {
        return false;
      }
      return units.Contains(item);
    }

    public void CopyTo(DataUnit[] array, int arrayIndex)
    {
      units.CopyTo(array, arrayIndex);
    }

    /// <summary>
    /// The number of units, for <see cref="Indexer{T}"/>.
    /// </summary>
    int Indexer<DataUnit>.Length
    {
      get { return Count; }
    }

    public int Count
    {
      get { return units.Count; }
    }

    public bool IsReadOnly
    {
      get { return false; }
    }

    #endregion
      
    #region # OTHER MEMBERS

    /// <summary>
    /// Null entries are skipped and the whole batch raises one event. If add throws partway, for
    /// example on a duplicate GUID, the units added so far stay and no event fires.
    /// </summary>
    public void Add(IEnumerable<DataUnit> collection)
    {
      bool worked = false;
      foreach (DataUnit u in collection)
      {
        if (u != null)
        {
          add(u, -1);
          worked = true;
        }
      }
      if (worked)
      {
        OnDepotChange(Way.Add);
      }
    }

    public bool ContainsGuid(string guid)
    {
      foreach (DataUnit u in units)
      {
        if (u.GUID == guid)
        {
          return true;
        }
      }
      return false;
    }

    public bool Contains(string name)
    {
      foreach (DataUnit u in units)
      {
        if (u.Name == name)
        {
          return true;
        }
      }
      return false;
    }

    #endregion

    #region # IENUMERABLE<DataUnit> IMPLEMENTATION

    /// <summary>
    /// Returns the inner list's enumerator, so changing the depot while enumerating throws
    /// InvalidOperationException.
    /// </summary>
    public IEnumerator<DataUnit> GetEnumerator()
    {
      return units.GetEnumerator();
    }

    #endregion

    #region # IENUMERABLE IMPLEMENTATION

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return units.GetEnumerator();
    }

    #endregion

    #region # SERIALISATION

    /// <summary>
    /// Subclasses override this to choose the unit type that LoadFromNode builds for resources with
    /// data.
    /// </summary>
    protected virtual DataUnit GetNewUnit()
    {
      return new DataUnit();
    }

    #region # XMLADDABLE IMPLEMENTATION

    /// <summary>
    /// atrib is not used; passing null lists writes every unit in full and passes false to each
    /// unit's ToXml.
    /// </summary>
    public void AddXML(XmlTextWriter x, string tagName, params string[] atrib)
    {
			AddXML(x, tagName, (List<string>)null, (List<string>)null);
    }

    #endregion

    /// <summary>
    /// Holds one Resource entry's ID, its dependency GUIDs and its inner XML until the units are
    /// built.
    /// </summary>
    private class DUPreloadContainer : IComparable<DUPreloadContainer>
    {
      #region # FIELDS
      private string guid;
      private List<string> deps = new List<string>();
      private XmlDocument xml = new XmlDocument();
      #endregion

      #region # PROPERTIES
      public string Guid
      {
        get { return this.guid; }
        set { this.guid = value; }
      }
      public XmlDocument Xml
      {
        get { return this.xml; }
        set { this.xml = value; }
      }
      public List<string> Dependencies
      {
        get { return this.deps; }
        set { this.deps = value; }
      }
      /// <summary>
      /// True when this container lists the given GUID as a dependency.
      /// </summary>
      public bool this[string guid]
      {
        get { return deps.Contains(guid); }
      }
      #endregion

      #region IComparable<DUPreloadContainer> Members

      /// <summary>
      /// Puts a container ahead of any container that lists its GUID. If B depends on A, then
      /// A.CompareTo(B) is -1 and B.CompareTo(A) is 1; unrelated containers compare as 0.
      /// </summary>
      public int CompareTo(DUPreloadContainer other)
      {
        if (other.Guid == this.guid)
        {
          return 0;
        }
        else if (other[this.guid])
        {
          return -1;
        }
        else if (this[other.Guid])
        {
          return 1;
        }
        return 0;
      }

      #endregion
    }

    /// <summary>
    /// Accepts three kinds of Resource: one with child nodes becomes a full unit, a childless one
    /// typed NoDataUnit becomes a placeholder, and any other is reported as empty. A bad entry is
    /// reported and skipped while entries are read; a failure while units are added ends the load,
    /// through the outer catch.
    /// </summary>
    public void LoadFromNode(XmlNode node)
    {
      List<DUPreloadContainer> units = new List<DUPreloadContainer>();
      int oldCount = this.Count;
      try
      {
        foreach (XmlNode resource in node.SelectNodes("Resource"))
        {
          if (resource.HasChildNodes)
          {
            try
            {
              DUPreloadContainer container = new DUPreloadContainer();
              // GetNamedItem returns null for a missing attribute, so a full entry without ID or
              // Dependency throws here, and the inner catch reports and skips it.
              container.Guid = resource.Attributes.GetNamedItem("ID").Value;
              string ids = resource.Attributes.GetNamedItem("Dependency").Value;
              // The trailing separator that AddXML writes gives no empty entry: "a;b;" yields
              // {"a","b"}.
              container.Dependencies.AddRange(ids.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
              container.Xml.LoadXml(resource.InnerXml);
              units.Add(container);
            }
            catch (Exception ee)
            {
              OnErrorDetected("XML Error", "DataUnit Could not be read. " + ee.ToString(),
                              ErrorAlert.High, ErrorReportStyle.Information);
            }
          }
          else if (resource.Attributes.GetNamedItem("Type")?.Value ==
                   typeof(NoDataUnit).FullName)
          {
            try
            {
              DUPreloadContainer temp = new DUPreloadContainer();
              temp.Guid = resource.Attributes.GetNamedItem("ID").Value;
              units.Add(temp);
            }
            catch
            {
              OnErrorDetected("XML Error", "Could not find ID. " + resource.OuterXml,
                              ErrorAlert.High, ErrorReportStyle.Information);
            }
          }
          else
          {
            OnErrorDetected("XML Error", "Emty Resource Entry " + resource.OuterXml,
                            ErrorAlert.High, ErrorReportStyle.Information);
          }
        }
        // Sorts with DUPreloadContainer.CompareTo, which puts a container ahead of the containers
        // that list its GUID.
        units.Sort();
        silent = true;
        for (int i = 0; i < units.Count; ++i)
        {
          // Placeholder containers never load XML, so their document is empty and they become
          // NoDataUnits that keep only the GUID; a loaded entry whose XML has no text content also
          // takes this branch.
          if (units[i].Xml.InnerText == String.Empty)
          {
            NoDataUnit tmp = new NoDataUnit();
            tmp.GUID = units[i].Guid;
            this.Add(tmp);
          }
          else
          {
            DataUnit tmpp = GetNewUnit();
            // The unit's errors go out through the depot's ErrorDetected, and its GUID and Context
            // are in place before FromXml reads the XML.
            tmpp.ErrorDetected += OnErrorDetected;
            tmpp.GUID = units[i].Guid;
            tmpp.Context = this.Context;
            tmpp.FromXml(units[i].Xml);
            // Goes through the full add checks, so a duplicate GUID throws and the outer catch
            // ends the load.
            this.Add(tmpp);
          }
        }
        // Reorders by the units' live dependency objects once every unit exists.
        this.units.Sort(new Comparison<DataUnit>(Cmp));
      }
      catch (Exception ee)
      {
        // A unit that cannot be added, such as one whose GUID is already held, stops the load
        // and is reported.
        OnErrorDetected("XML Error", "Data units could not all be loaded. " + ee.Message,
                        ErrorAlert.High, ErrorReportStyle.Information);
      }
      finally
      {
        // Runs on every exit, so a failed load cannot leave events suppressed, and the units
        // added before a failure are announced too.
        silent = false;
        if (oldCount != this.Count)
        {
          OnDepotChange(Way.Add);
        }
      }
    }

    /// <summary>
    /// A positive result places a after b. When a's InputFormat is a DataUnitCollection, a goes
    /// after the units in that collection's Dependencies and before its other dependencies; b's
    /// collection is handled the same way with the signs mirrored. Otherwise a unit goes ahead of
    /// the units it depends on, since b depending on a returns 1.
    /// </summary>
    private int Cmp(DataUnit a, DataUnit b)
    {
      if ((object)a == (object)b)
      {
        return 0;
      }
      else if (a.InputFormat is DataUnitCollection)
      {
        if (Conts(((DataUnitCollection)(a.InputFormat)).Dependencies, b))
        {
          return 1;
        }
        else
        {
          List<DataUnit> dependencies = new List<DataUnit>(a.Dependencies);
          foreach (DataUnit u in ((DataUnitCollection)(a.InputFormat)).Dependencies)
          {
            dependencies.Remove(u);
          }
          if (Conts(dependencies, b))
          {
            return -1;
          }
        }
        return 0;
      }
      else if (b.InputFormat is DataUnitCollection)
      {
        if (Conts(((DataUnitCollection)(b.InputFormat)).Dependencies, a))
        {
          return -1;
        }
        else
        {
          List<DataUnit> dependencies = new List<DataUnit>(b.Dependencies);
          foreach (DataUnit u in ((DataUnitCollection)(b.InputFormat)).Dependencies)
          {
            dependencies.Remove(u);
          }
          if (Conts(dependencies, a))
          {
            return 1;
          }
        }
        return 0;
      }
      else if (Conts(b.Dependencies, a))
      {
        return 1;
      }
      else if (Conts(a.Dependencies, b))
      {
        return -1;
      }
      return 0;
    }

    /// <summary>
    /// Tests reference identity; a null list counts as not containing.
    /// </summary>
    private static bool Conts(IEnumerable<DataUnit> us, DataUnit u)
    {
      if (us == null)
      {
        return false;
      }
      foreach (DataUnit tmp in us)
      {
        if ((object)tmp == (object)u)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// A malformed string makes LoadXml throw here, while any failure inside FromXml is swallowed.
    /// </summary>
    public void LoadFromXMLString(string resourceXML)
    {
      XmlDocument xml = new XmlDocument();
      xml.LoadXml(resourceXML);
      FromXml(xml);
    }

		/// <summary>
		/// With used null every unit is written in full; otherwise a unit not in used is written as
		/// a NoDataUnit entry with only its ID and dependencies. A unit missing from a non-null
		/// dataOk gets true for its ToXml flag. With a null tagName no wrapper element is written.
		/// </summary>
		public void AddXML(XmlTextWriter x, string tagName, List<string> used, List<string> dataOk)
    {
      if (tagName != null)
      {
        x.WriteStartElement(tagName);
      }
      foreach (DataUnit u in units)
      {
        try
        {
					bool use = used == null || used.Contains(u.GUID); 
          string dependencies = "";
          foreach (DataUnit dep in u.Dependencies)
          {
            // Every GUID is followed by ";", so two dependencies give "g1;g2;".
            dependencies += dep.GUID + ";";
          }
          // Made before the element opens, so a unit that cannot be saved leaves no open element.
          XmlDocument xml = use ? u.ToXml(dataOk != null && !dataOk.Contains(u.GUID)) : null;
          x.WriteStartElement("Resource");
          x.WriteAttributeString("Type", use ? u.GetType().FullName : typeof(NoDataUnit).FullName);
          x.WriteAttributeString("ID", u.GUID);
          x.WriteAttributeString("Dependency", dependencies);
          if( use ) {
            // WriteRaw inserts the unit's root element without escaping.
            x.WriteRaw(XMLProducer.RootNode(xml).OuterXml);
          }
          x.WriteEndElement();
        }
        catch (Exception e)
        {
          // The failing unit is reported and the loop goes on with the next one.
          OnErrorDetected(u, new ReportErrorEventArgs("XML Error", "DataUnit Could not be saved. " + e.ToString(),
                          ErrorAlert.High, ErrorReportStyle.Information));
        }
      }
      if (tagName != null)
      {
        x.WriteEndElement();
      }
    }

    #endregion

    #region # XMLSERIALIZER IMPLEMENTATION
    /// <summary>
    /// Every exception, including one from a missing root node, is swallowed, so the caller gets no
    /// failure signal.
    /// </summary>
    public void FromXml(XmlDocument xml)
    {
      try
      {
        XmlNode node = XMLProducer.RootNode(xml);
        LoadFromNode(node);
      }
      catch
      {
      }
    }

    public XmlDocument ToXml()
    {
			return ToXml( null, null );
    }
	
		public XmlDocument ToXml( List<string> used, List<string> dataOk )
		{
			XMLProducer x = new XMLProducer("", typeof(DataUnitDepot), true);
			AddXML(x, null, used, dataOk);
			return x.Close();
		}
    #endregion

    #region # ERROR HUB IMPLEMENTATION
    private event ReportErrorEventHandler ERH;

    public event ReportErrorEventHandler ErrorDetected    
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add { ERH += value; }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove { ERH -= value; }
    }

    /// <summary>
    /// Hands out a delegate to OnErrorDetected so that other objects can route their errors to this
    /// depot's subscribers.
    /// </summary>
    public ReportErrorEventHandler ErrorHub
    {
      get { return new ReportErrorEventHandler(OnErrorDetected); }
    }

    /// <summary>
    /// Handler exceptions are swallowed; a throwing handler stops the rest of the multicast list.
    /// </summary>
    public void OnErrorDetected(object sender, ReportErrorEventArgs arg)
    {
      if (this.ERH != null)
      {
        try
        {
          this.ERH( sender, arg );
        }
        catch
        {
        }
      }
    }
    protected void OnErrorDetected(string msg, string dsc, ErrorAlert alert, ErrorReportStyle style)
    {
      OnErrorDetected(this, new ReportErrorEventArgs(msg, dsc, alert, style));
    }
    #endregion

    #region # INDEXER IMPLEMENTATION
    /// <summary>
    /// Looks up by GUID, not by name.
    /// </summary>
    public DataUnit this[string guid]
    {
      get { return FindByGuid(guid); }
    }
    public DataUnit this[System.Guid key]
    {
        // Guid.ToString() gives lowercase hyphenated text, so a GUID stored in another format is
        // not found.
        get { return FindByGuid(key.ToString()); }
    }
    #endregion
  }
}
