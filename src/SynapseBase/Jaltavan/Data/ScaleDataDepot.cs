using System;
using System.Collections.Generic;
using Jaltavan.Maths;
using System.Xml;
using Jaltavan.Core;

namespace Jaltavan.Data
{
	/// <summary>
	/// Stores a unique version of InvertableColumn/RowOperatorInfo sets, which will be accessed and theyfore recalculated via their uniqe GUID's
	/// </summary>
	/// <remarks>
	/// Usefull for nodes registering further NodeData in runtime.
	/// GUID's of the follow the same dependancy or parent-child chains and will be kept as-is.
	/// </remarks>
    public class ScaleDataDepot : XMLAddable, XmlSerializable
    {
		/// <summary>
		/// Counts entries with no dirty handler. Add raises it for new entries, Register lowers it
		/// on the first handler, Unregister raises it when the last handler leaves, and
		/// RemoveUnused and Clear reset it to zero.
		/// </summary>
		int unused = 0;

		/// <summary>
		/// Holds one stage's data in one of two forms. Complex false means SatgeInfo is read,
		/// Complex true means CSatgeInfo is read, and the other field is ignored.
		/// </summary>
		class Box 
		{
			public SingleEventHandler<string> DrityCalback;
			public SimpleFetch<string> FetchName;
			public InvertableColumnOperatorInfo[][] SatgeInfo;
			public RangedOperation<InvertableColumnOperatorInfo>[][] CSatgeInfo;
			public string Name;
			public bool Dead;
			public bool Complex;

			public Box(InvertableColumnOperatorInfo[][] stageInfo)
			{
				Complex = false;
				SatgeInfo = stageInfo;
			}

			public Box(RangedOperation<InvertableColumnOperatorInfo>[][] stageInfo)
			{
				Complex = true;
				CSatgeInfo = stageInfo;
			}

			internal void UpdateName()
			{
				if (FetchName != null)
				{
					// A throwing fetch leaves the previous Name in place, so List never fails
					// because of one entry.
					try
					{
						Name = FetchName();
					}
					catch
					{
					}
				}
			}
		}

		int level = 0;
		bool clearOnExit = false;
		Dictionary<string, Box> hiddenDic = new Dictionary<string, Box>();

		internal ScaleDataDepot()
		{
		}

		public int Count
		{
			get { return hiddenDic.Count; }
		}

		/// <summary>
		/// Gets or sets the notification level, level is usefull when the depot is shared amongst multiple objects
		/// incrasing levels make sence as you share the depot amongst different levels of creation
		/// </summary>
		public int NotificationLevel
		{
			get { return level; }
			set { level = value; }
		}

		/// <summary>
		/// Will the depot automaticaly clear itself on application exit
		/// </summary>
		public bool ClearUnusedOnExit
		{
			get { return clearOnExit; }
			set { clearOnExit = value; }
		}

		public bool Contains(string guid)
		{
			return hiddenDic.ContainsKey(guid);
		}

		/// <summary>
		/// Return the InvertableColumnOperatorInfo[][] refered to a section of the population.
		/// </summary>
		public InvertableColumnOperatorInfo[][] Get(string guid)
		{
			return this[guid];
		}

		/// <summary>
		/// Return the InvertableColumnOperatorInfo[][] refered to a section of the population.
		/// </summary>
		public InvertableColumnOperatorInfo[][] this[string guid]
		{
			get
			{
				// An unknown guid returns null instead of throwing. A null guid still throws from
				// the dictionary.
				if (!hiddenDic.TryGetValue(guid, out Box data))
					return null;

				// Ranged data goes through Transform on every read. Plain data is returned as
				// stored, so editing the result changes the depot's copy.
				return (data.Complex) ?
					RangedOperation<InvertableColumnOperatorInfo>.Transform<InvertableColumnOperatorInfo>(data.CSatgeInfo) :
					data.SatgeInfo;
			}
		}

		/// <summary>
		/// Returns the name used in the last Add(...) call, may create and appends asterix (*) to its name if invalidated by newer Add(...) calls
		/// </summary>
		public string GetName(string guid)
		{
			if (guid == null)
				return null;

			// With no fetch delegate, as for entries loaded from XML, the asterisk marks a name
			// that cannot be refreshed. Unlike UpdateName, an exception from FetchName propagates
			// from here.
			if (!hiddenDic.TryGetValue(guid, out Box box))
				return null;
			else if (box.FetchName == null)
				return box.Name + "*";
			else 
				return box.Name = box.FetchName();
		}

		/// <summary>
		/// Register a function that will be called if the information signed to  name is overwritten by another Add call or updated via MarkInfoInvalid
		/// </summary>
		public void Register(string guid, SingleEventHandler<string> dirtyCalback)
		{
			if (dirtyCalback == null)
				throw new ArgumentNullException();

			// Handlers attach only to existing entries, so Add must come first.
			if (!hiddenDic.TryGetValue(guid, out Box box))
				throw new ArgumentException("Guid not found. you supplied: " + guid);

			// Only the first handler takes the entry off the unused count.
			if (box.DrityCalback == null)
				unused--;

			box.DrityCalback += dirtyCalback;
		}

		/// <summary>
		/// Removes previously registered dirty handlers
		/// </summary>
		public void Unregister(string guid, SingleEventHandler<string> dirtyCalback)
		{
			if (hiddenDic.TryGetValue(guid, out Box box))
			{
				box.DrityCalback -= dirtyCalback;
				if (box.DrityCalback == null) 
					unused++; //player may be re-registered
			}
		}

		/// <summary>
		/// Adds information for the GUID of the stage, 
		/// Replaces old even if the dataset is the same, so expect scale agents to reset after an Add call
		/// </summary>
		/// <param name="stage">(T)stage implementing InvertableColumnOperatorSelector</param>
		/// <param name="name">Important for remapping upon deserialization of the system</param>
		/// <param name="info">Information to be stored</param>
		public void Add<T>(T stage, SimpleFetch<string> name, params InvertableColumnOperatorInfo[][] info) where T : UniqueItem
		{
			if (stage == null)
				throw new ArgumentException("stage cannot be null");

			Add(stage.GUID, name, null, info, null);
		}

		/// <summary>
		/// Adds information for the GUID of the stage, 
		/// Replaces old even if the dataset is the same, so expect scale agents to reset after an Add call
		/// </summary>
		/// <param name="stage">(T)stage implementing InvertableColumnOperatorSelector</param>
		/// <param name="name">Important for remapping upon deserialization of the system</param>
		/// <param name="info">Information to be stored</param>
		public void Add<T>(T stage, SimpleFetch<string> name, params RangedOperation<InvertableColumnOperatorInfo>[][] info) where T : UniqueItem
		{
			if (stage == null)
				throw new ArgumentException("stage cannot be null");

			Add(stage.GUID, name, null, null, info);
		}

		private void Add(string guid, SimpleFetch<string> fetchName, string name, InvertableColumnOperatorInfo[][] info, RangedOperation<InvertableColumnOperatorInfo>[][] cInfo)
		{
			// Plain info is cloned so later caller edits do not reach the depot. Ranged info is
			// stored by reference.
			if(info != null)
				info = MatrixOperator.Clone(info);

			// A new entry takes its name from the fetch delegate when one is given, else from the
			// explicit name. No handler fires, since none can be registered yet.
			if (!hiddenDic.TryGetValue(guid, out Box Data))
			{
				Data = (info != null) ? new Box(info) : new Box(cInfo);
				hiddenDic[guid] = Data;
				Data.FetchName = fetchName;
				Data.Name = (fetchName != null) ? fetchName() : name;
				unused++;
			}
			else
			{
				// This is an assignment: Complex follows the form passed in, and the other form's
				// field keeps its old content.
				if (Data.Complex = (info == null))
					Data.CSatgeInfo = cInfo;
				else
					Data.SatgeInfo = info;

				Data.FetchName = fetchName;
				// The public Add overloads pass a null name, so Name keeps its old value until the
				// fetch delegate is read again.
				if (name != null)
					Data.Name = name;

				// Listeners learn of replaced data. Their exceptions are swallowed so the
				// replacement always completes.
				if (Data.DrityCalback != null)
				{
					try
					{
						Data.DrityCalback(guid);
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Removes a specific GUID's associataed information
		/// </summary>
		public void Remove(string guid)
		{
			if (hiddenDic.TryGetValue(guid, out Box Data))
			{
				// The entry is removed before handlers run, so a handler calling Contains for this
				// guid gets false.
				hiddenDic.Remove(guid);
				if (Data.DrityCalback == null)
				{
					unused--;
				}
				else
				{
					try
					{
						Data.DrityCalback(guid);
					}
					catch
					{
					}
					// Handlers are dropped so the removed Box holds no references to its
					// listeners.
					Data.DrityCalback = null;
				}
			}
		}

		/// <summary>
		/// Removes all the specific GUID's associataed informations
		/// </summary>
		public void Remove(params string[] guids)
		{
			foreach (string g in guids)
				Remove(g);
		}

		/// <summary>
		/// Removes any information wich is not registerded
		/// </summary>
		public void RemoveUnused()
		{
			List<string> deadGUIDS = new List<string>();

			// Keys are collected first because the dictionary cannot be changed while it is
			// enumerated.
			foreach (var pair in hiddenDic)
				if (pair.Value.DrityCalback == null)
					deadGUIDS.Add(pair.Key);

			foreach (var g in deadGUIDS) 
				hiddenDic.Remove(g);

			unused = 0;
		}

		/// <summary>
		/// Removes all stored infromation, does not unregister kept delegates
		/// </summary>
		public void Clear()
		{
			// Unlike Remove, handlers are dropped without being called.
			foreach (var pair in hiddenDic)
				pair.Value.DrityCalback = null;

			hiddenDic.Clear();
			unused = 0;
		}

		/// <summary>
		/// Returns a list of SelectListier KeyValuePair formated as GUID-ItemName for clear referal in selectionlists
		/// </summary>
		public KeyValuePair<string, string>[] List()
		{
			// Slot 0 is a null-keyed "- None -" entry, so the result is one longer than Count. An
			// empty depot gives one element.
			KeyValuePair<string, string>[] list = new KeyValuePair<string, string>[1 + hiddenDic.Count];
			list[0] = new KeyValuePair<string, string>(null, "- None -");
			int i = 1;
			foreach (var pair in hiddenDic)
			{
				pair.Value.UpdateName();
				list[i++] = new KeyValuePair<string, string>(pair.Key, pair.Value.Name);
			}
			return list;
		}
		
		/// <summary>
		/// Returns the storage information as XML
		/// </summary>
		public void AddXML(XmlTextWriter x, string tagName, params string[] atrib)
		{
			if(tagName != null)
				x.WriteStartElement(tagName);

			// Attributes come as name/value pairs. A trailing name without a value gets null.
			for (int i = 0; i < atrib.Length; )
				x.WriteAttributeString(atrib[i++], (i < atrib.Length) ? atrib[i++] : null);

			x.WriteElementString("Level", level.ToString());
			x.WriteElementString("ClearUnusedOnExit", clearOnExit.ToString());
			x.WriteStartElement("Data");
			foreach (var pair in hiddenDic)
			{
				x.WriteStartElement("Info");
				x.WriteAttributeString("ID", pair.Key);
				x.WriteAttributeString("Name", pair.Value.Name);
				if (pair.Value.Complex)
				{
					// The R attribute marks ranged data.
					x.WriteAttributeString("R", null);
					MatrixOperator.AddXML(x, null, pair.Value.CSatgeInfo);
				}
				else
				{
					MatrixOperator.AddXML(x, null, pair.Value.SatgeInfo);
				}
				x.WriteEndElement();
			}

			x.WriteEndElement();

			if(tagName != null)
				x.WriteEndElement();
		}

		public void LoadFromNode(XmlNode x)
		{
			// Both elements must be present; a missing one throws.
			level = Int32.Parse(x.SelectSingleNode("Level").InnerText);
			clearOnExit = Boolean.Parse(x.SelectSingleNode("ClearUnusedOnExit").InnerText);
			
			// Entries load with their stored name and no fetch delegate. Existing guids are
			// replaced and their handlers called.
			foreach (XmlNode n in x.SelectNodes("Data/Info"))
				Add(n.Attributes.GetNamedItem("ID").Value, null, 
					n.Attributes.GetNamedItem("Name").Value, 
					MatrixOperator.ArrayFromNode(n), 
					MatrixOperator.RangeFromNode(n));
		}

		public void LoadFromXMLString(string stageXML)
		{
			XmlDocument xml = new XmlDocument();
			// With no resolver, external resources referenced by the string are not fetched.
			xml.XmlResolver = null;
			xml.LoadXml(stageXML);
			// The last child is taken as the depot element, so a leading declaration is skipped.
			LoadFromNode(xml.LastChild);
		}
		public void FromXml(XmlDocument xml)
		{
			try
			{
				// Any load failure is swallowed. Entries added before the failure stay.
				var x = XMLProducer.RootNode(xml);
				LoadFromNode(x);
			}
			catch { }
		}

		public XmlDocument ToXml()
		{
			XMLProducer x = new XMLProducer("", typeof(ScaleDataDepot), true);
			AddXML(x, null);
			return x.Close();
		}
	}
}
