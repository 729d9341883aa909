/*
 * Builds and reads the XML envelope used to save plugin objects. An XMLProducer is an
 * XmlTextWriter over a MemoryStream: the constructor opens a root Object element carrying the ID,
 * DeclaringType and Deployable attributes, callers nest a Base element and plugin or value
 * elements inside it, and Close ends the root and loads the stream into an XmlDocument. On the
 * reading side, RootNode finds that header, ExtractBaseXML pulls out the Base content whose ID
 * matches the root's, and GetLoadedPlugin recreates an object through TypeHolder from its Type
 * attribute and passes its inner XML to FromXml. DeployTypeMaper records which runtime types map
 * to which declared types and rewrites Type attributes in a combined document.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Text;

using Jaltavan.Maths;

namespace Jaltavan.Core
{
	/// <summary>
	/// Used to parse Atom data (from Atom.IglSerializable) into XML.
	/// When the plugin gets a call for data exchange we parse the string.
	/// for a component the string has two main components, BASE and the Object (RVL prev.)
	/// Because of Microsoft's weird culture implementation, they chose to not even implement
	/// Write/Read methods for base classes like int32 or float. 
	/// I have manually implemented this.
	/// You may parse in floats or doubles as well, you need to specifiy double.
	/// When importing the double value it will ALWAYS parse to a double sice it is a
	/// super set of float.
	/// </summary>
	public class XMLProducer : XmlTextWriter
	{
		#region runtype reflection statics
		/// <summary>
		/// Attribute and element names shared by the writer and every query below, so changing one
		/// changes what existing documents match.
		/// </summary>
		public const string
			HEADER = "Object",
			BASE = "Base",
			TYPEOF = "DeclaringType",
			GETTYPE = "Type",
			DEPLOYABLE = "Deployable",
			ID = "ID";
		/// <summary>
		/// Read-only fallback: RootNode accepts headers carrying this attribute in place of TYPEOF,
		/// but the writer never emits it.
		/// </summary>
		private const string MISSPELLED_TYPEOF = "DeclairingType";
		#endregion

		#region XMLQueries

		/// <summary>
		/// Several of these are open fragments that end or start inside a quoted value and must be
		/// joined around a GUID or type name.
		/// </summary>
		private static readonly string
			baseQuery,
			headerQuery,
			deployQuery,
			deployQueryTrue,
			noDeployQuery,
			falseDeployQuery,
			deployQueryNeqT,
			headerQueryOld;

		static XMLProducer()
		{
            // Example: with ID "g1", baseQuery + "g1" + "\"]" gives .//Base[@ID="g1"]; deployQuery
            // + "g1" + deployQueryNeqT + "T" + deployQueryTrue gives .//Object[@ID="g1" and
            // @DeclaringType!="T" and @Deployable="true"].
            baseQuery = @".//" + BASE + @"[@" + ID + @"=""";
            headerQuery = @"./" + HEADER + @"[@" + ID + @" and @" + TYPEOF + @" and @" + DEPLOYABLE + @"]";
            headerQueryOld = @"./" + HEADER + @"[@" + ID + @" and @" + MISSPELLED_TYPEOF + @" and @" + DEPLOYABLE + @"]";
            deployQuery = @".//" + HEADER+@"[@" + ID + @"=""";
            deployQueryNeqT = @""" and @" + TYPEOF + @"!=""";
            deployQueryTrue = @""" and @" + DEPLOYABLE + @"=""true""]";
			// noDeployQuery finds non-deployable headers directly under any element with a Type
			// attribute; falseDeployQuery finds deployable headers whose DeclaringType differs
			// from their parent's Type.
			noDeployQuery = @".//*[@" + GETTYPE + "]/" + HEADER + @"[@" + ID + @" and @" + TYPEOF+ @" and @" + DEPLOYABLE + @"=""false""]";
			falseDeployQuery = @".//*[@" + GETTYPE + "]/" + HEADER + @"[@" + TYPEOF + @"!=../@" + GETTYPE + @" and @" + DEPLOYABLE + @"=""true""]";
		}
		#endregion
		/// <summary>
		/// Kept so that EncloseBaseXML can give the Base element the same ID as the root header.
		/// </summary>
		private string id;
		#region declare xml generation methods

		/// <summary>
		/// Set up XML document for generation, for a type that is not deployed.
		/// </summary>
		public XMLProducer(string Guid, Type typeof_not_GetType)
			: this(Guid, typeof_not_GetType, false)
		{
		}

		/// <summary>
		/// Set up XML document for generation
		/// </summary>
		public XMLProducer(string Guid, Type typeof_not_GetType, bool deployable)
			: base(new MemoryStream(), System.Text.Encoding.UTF8)
		{
            // The root Object element is left open; every later write nests inside it until Close
            // ends it.
            id = Guid;
			this.Formatting = Formatting.Indented;
			this.Indentation = 4;
			this.WriteStartDocument();
			this.WriteStartElement(HEADER);
			this.WriteAttributeString(XMLProducer.ID, Guid);
            this.WriteAttributeString(XMLProducer.TYPEOF, typeof_not_GetType.FullName);
			// XmlConvert writes lowercase "true" or "false", the exact text that deployQueryTrue
			// and noDeployQuery compare against.
			this.WriteAttributeString(XMLProducer.DEPLOYABLE, XmlConvert.ToString(deployable));
		}
		/// <summary>
		/// Attach the parent's xml as it is already compiled, very easy.
		/// </summary>
		public void EncloseBaseXML(XmlDocument baseXML)
		{
			// The shared ID is what ExtractBaseXML uses to find this Base element again; a null or
			// empty baseXML leaves it with no content.
			this.WriteStartElement(XMLProducer.BASE);
			this.WriteAttributeString(ID, this.id);
			if(baseXML!=null)
				if (baseXML.HasChildNodes)
					if (baseXML.ChildNodes.Count > 0)
					{
						this.WriteRaw(RootNode(baseXML).OuterXml);
					}
			this.WriteEndElement();
		}

		/// <summary>
		/// expects class implements Atom -or- XMLSerializable
		/// </summary>
		public void EnclosePlugin(object obj, string tagName)
		{
			EnclosePlugin(obj, tagName, null);
		}

		public void EnclosePlugin(object obj, string tagName, params string[] atts)
		{
			WriteStartElement(tagName);

			// GetLoadedPlugin reads this attribute back to recreate the object through TypeHolder.
			WriteAttributeString(XMLProducer.GETTYPE, obj.GetType().FullName);

			if (obj is UniqueItem)
				WriteAttributeString(ID, ((UniqueItem)obj).GUID);

			// Extra attributes come as name and value pairs, with i advancing twice per pass; an
			// odd trailing name gets an empty value, so {"a","1","b"} writes a="1" b="".
			if (atts != null)
				for (int i = 0; i < atts.Length; )
				{
					this.WriteAttributeString(atts[i++], i < atts.Length ? atts[i++] : "");
				}
			// The object's own ToXml output is nested raw, so GetLoadedPlugin can later hand this
			// element's InnerXml to FromXml.
			if (obj is XmlSerializable)
			{
				XmlDocument baseXML = ((XmlSerializable)obj).ToXml();
				if (baseXML != null)
					if (baseXML.HasChildNodes)
						if (baseXML.ChildNodes.Count > 0)
						{
							this.WriteRaw(RootNode(baseXML).OuterXml);
						}
			}

			this.WriteEndElement();
		}

		/// <summary>
		/// Returns the compiled XMLdocument
		/// You should still serialize 
		/// and create an XMLfile if want to save.
		/// </summary>
		public XmlDocument Close()
		{
			// Ends the root Object opened by the constructor; the stream is then rewound, because
			// writing left its position at the end, and loading from there would find no content.
			this.WriteEndElement();
			this.WriteEndDocument();
			this.Flush();
			BaseStream.Position = 0;
			XmlDocument xml = new XmlDocument();
			xml.Load(BaseStream);
			// Closing the writer also closes its MemoryStream, so the producer can't be written
			// again after Close.
			base.Close();
			return xml;
		}
		#endregion

		#region xmlnode generators from logic types.
		/// <summary>
		/// Generate an instance of the class from XML parse, that is what we want.
		/// This method wont accept interfaces being passed in as generic 'ns:object' attribs
		/// it only respects the open generic key 'ns:type'
		/// if the key does not exist it will report an error and return default
		/// </summary>
		public static type GetLoadedPlugin<type>(XmlNode n)
		{
			// The shorter overloads all forward to the four-argument form with null for the
			// missing context or handler.
			return GetLoadedPlugin<type>(n, null, null);
		}
		public static type GetLoadedPlugin<type>(XmlNode n, ReportErrorEventHandler HandleErrorRouting)
		{
			return GetLoadedPlugin<type>(n, null, HandleErrorRouting);
		}

		public static type GetLoadedPlugin<type>(XmlNode n, Context ctx)
		{
			return GetLoadedPlugin<type>(n, ctx, null);
		}
		public static type GetLoadedPlugin<type>(XmlNode n, Context ctx, ReportErrorEventHandler HandleErrorRouting)
		{
			if (n == null)
			{
				return default(type);
			}
			// Without a Type attribute no object is created; the handler, if given, is told the
			// plugin is missing and default is returned.
			XmlNode g = n.Attributes.GetNamedItem(GETTYPE);
			type output;
			if (g != null)
			{
				// TypeHolder returns null when no loaded type has this full name or its
				// construction fails.
				output = (type)TypeHolder.GetInstance(g.Value);
			}
			else
			{
				output = default(type);
				if (HandleErrorRouting != null)
					HandleErrorRouting(output, new ReportErrorEventArgs("Missing Plugin", "The plugin \"" + n.Name + "\"", ErrorAlert.Elevated, ErrorReportStyle.Message));
			}
			// The handler is subscribed before FromXml runs, so errors raised while loading reach
			// it.
			if (output is Atom)
				if (HandleErrorRouting != null)
					((Atom)(object)output).ErrorDetected += HandleErrorRouting;

			// The GUID comes from the ID attribute that EnclosePlugin writes for UniqueItem
			// objects.
			if ((output is UniqueItem) && (output is Atom))
				((Atom)(object)output).GUID = n.Attributes.GetNamedItem(ID).Value;

			if (output is Atom)
				if (ctx != null)
					((Atom)(object)output).Context = ctx;

			// The inner XML is parsed into a fresh document; an empty element skips FromXml and
			// leaves the object as constructed.
			if (output is XmlSerializable)
			{
				string xml = n.InnerXml;

				if (output != null)
					if (xml != null)
						if (xml != "")
						{
							XmlDocument d = new XmlDocument();
							d.LoadXml(xml);
							((XmlSerializable)(object)output).FromXml(d);
						}
			}
			return output;
		}
		#endregion

		/// <summary>
		/// Get, the one and only valid Document Object.
		/// </summary>
		public static XmlNode RootNode(XmlDocument xml, Type me)
		{
			// Each step goes into the Base child and then its first child, which is the header of
			// the parent type's data, until the DeclaringType equals me.FullName; null is returned
			// when the Base chain runs out. Example: a document written for a subclass, asked for
			// its base class, returns the header nested inside the first Base.
			XmlNode n = RootNode(xml);
			while ((n != null) && ((n.Attributes[TYPEOF] ?? n.Attributes[MISSPELLED_TYPEOF]).Value != me.FullName))
			{
				n = n[XMLProducer.BASE];
				if (n == null)
					return n;
				n = n.FirstChild;
			}
			return n;
		}
		public static XmlNode RootNode(XmlDocument xml, out string Guid)
		{
			XmlNode n = RootNode(xml);
			// Guid is null when no root node is found.
			Guid = n == null ? null : n.Attributes.GetNamedItem(XMLProducer.ID).Value;
			return n;
		}

		public static XmlNode RootNode(XmlDocument xml)
		{
			try
			{
                // Preference order: a header with DeclaringType, then one with the misspelled
                // attribute, then simply the document's first child; if a query throws, the same
                // fallbacks are tried in the catch blocks.
                XmlNode n = xml.SelectSingleNode(XMLProducer.headerQuery);
                if (n == null)
                    n = xml.SelectSingleNode(XMLProducer.headerQueryOld);
                if (n == null)
					n = xml.ChildNodes[0];
				return n;
			}
			catch
			{
                try
                {
                    return xml.SelectSingleNode(XMLProducer.headerQueryOld);
                }
                catch
                {
                    return xml.ChildNodes[0];
                }
			}
		}

		/// <summary>
		/// Only extract/serialize the base xml content, used for comparitive output.
		/// </summary>
		public static XmlDocument ExtractBaseXML(XmlDocument xml)
		{
			if (xml == null)
				return null;
			if (!xml.HasChildNodes)
				return null;
			string Guid;
			XmlNode n = XMLProducer.RootNode(xml, out Guid);
			xml = new XmlDocument();
			// Finds a Base element anywhere under the root whose ID equals the root's GUID; when
			// none is found, or it is empty, an empty new document is returned.
			n = n.SelectSingleNode(XMLProducer.baseQuery + Guid + @"""]");
			if ((n != null) && (n.HasChildNodes))
				xml.LoadXml(n.InnerXml);
			return xml;
		}

        public void WriteElementString(string localName, double d)
        {
            // XmlConvert writes culture-invariant text, so 0.5 is written as "0.5" even under a
            // locale that uses a decimal comma.
            this.WriteElementString(localName, XmlConvert.ToString(d));
        }
        public void WriteElementStringCD(string localName, string value)
        {
            this.WriteStartElement(localName);
            this.WriteCData(value);
            this.WriteEndElement();
        }
        public void WriteElementStringRaw(string localName, string value)
        {
            this.WriteStartElement(localName);
            this.WriteRaw(value);
            this.WriteEndElement();
        }

        public static E ParseEnum<E>(string name)
        {
            // Case-sensitive; an unknown name throws from Enum.Parse.
            return (E)Enum.Parse(typeof(E), name, false);
        }
        public static E ParseEnum<E>(string name, bool ignoreCase)
        {
            return (E)Enum.Parse(typeof(E), name, ignoreCase);
        }

        public void WriteElementStringWithAtrib(string localName, string value, params string[] attribs)
        {
            this.WriteStartElement(localName);
            if (attribs != null)
                for (int i = 0; i < attribs.Length; )
                {
                    // Same name and value pair convention as EnclosePlugin.
                    this.WriteAttributeString(attribs[i++], i < attribs.Length ? attribs[i++] : "");
                }
            this.WriteString(value);
            this.WriteEndElement();
        }

        public void WriteElementStringRawWithAtrib(string localName, string value, params string[] attribs)
        {
            this.WriteStartElement(localName);
            if (attribs != null)
                for (int i = 0; i < attribs.Length; )
                {
                    this.WriteAttributeString(attribs[i++], i < attribs.Length ? attribs[i++] : "");
                }
            this.WriteRaw(value);
            this.WriteEndElement();
        }

        public void WriteElementStringCDWithAtrib(string localName, string value, params string[] attribs)
        {
            this.WriteStartElement(localName);
            if (attribs != null)
                for (int i = 0; i < attribs.Length; )
                {
                    this.WriteAttributeString(attribs[i++], i < attribs.Length ? attribs[i++] : "");
                }
            this.WriteCData(value);
            this.WriteEndElement();
        }

        public void WriteElementMatrix(string localName, Matrix m)
        {
            this.WriteElementMatrix(localName, m, null);
        }
        public void WriteElementMatrix(string localName, Matrix m, params string[] attribs)
        {
            this.WriteStartElement(localName);
            // The Rows and Columns attributes are what ParseMatrix reads back; a matrix with zero
            // elements gets no content.
            this.WriteAttributeString("DataType", "double[]");
            this.WriteAttributeString("Rows", m.Rows.ToString());
            this.WriteAttributeString("Columns", m.Columns.ToString());
            if (attribs != null)
                for (int i = 0; i < attribs.Length; )
                {
                    this.WriteAttributeString(attribs[i++], i < attribs.Length ? attribs[i++] : "");
                }
            if (m.Rows * m.Columns > 0)
                this.WriteBase64(m.ToByteArray(), 0, Buffer.ByteLength(m.data));
            this.WriteEndElement();
        }
        public static Matrix ParseMatrix(XmlNode n)
        {
            int Rows = int.Parse(n.Attributes.GetNamedItem("Rows").Value);
            int Columns = int.Parse(n.Attributes.GetNamedItem("Columns").Value);
            byte[] data = Convert.FromBase64String(n.InnerText);
            // Eight bytes per double, so 48 decoded bytes give six values.
            double[] vals = new double[(data.Length / 8)];
            Buffer.BlockCopy(data, 0, vals, 0, data.Length);
            Matrix v = new Matrix(Rows, Columns, vals, false);
            return v;
        }
        /// <summary>
        /// Maps a serializable object's runtime type name to its deploy type when the two differ;
        /// matching pairs go into Automaps instead.
        /// </summary>
        public class DeployTypeMaper : Dictionary<string, string>
        {
            public Dictionary<string, string> Automaps = new Dictionary<string, string>();
            private string typesearch = "//*[@" + XMLProducer.GETTYPE + @" = """;
            public KeyValuePair<string, string> AddFromXML(XmlSerializable ser)
            {
                string Guid;
                string deploytype = null;
                string puretype = ser.GetType().FullName;
                try
                {
                    // The deploy type is the root's DeclaringType when the root is deployable,
                    // otherwise that of a deployable header with the same ID found anywhere below.
                    XmlNode n = XMLProducer.RootNode(ser.ToXml(), out Guid);
                    if (n != null)
                        if (XmlConvert.ToBoolean(n.Attributes.GetNamedItem(XMLProducer.DEPLOYABLE).Value))
                        {
                            deploytype = n.Attributes.GetNamedItem(XMLProducer.TYPEOF).Value;
                        }
                        else
                        {
                            n = n.SelectSingleNode(XMLProducer.deployQuery + Guid + XMLProducer.deployQueryTrue);
                            if (n != null)
                            {
                                deploytype = n.Attributes.GetNamedItem(XMLProducer.TYPEOF).Value;
                            }
                        }
                }
                catch
                {
                }
                // Any exception above leaves deploytype null, which differs from puretype, so the
                // type is stored in this dictionary with a null value.
                if (puretype != deploytype)
                    this[puretype] = deploytype;
                else
                    Automaps[puretype] = deploytype;
                return new KeyValuePair<string, string>(puretype, deploytype);
            }

            /// <summary>
            /// fixes incompatible ns:type references
            /// Properly deployable atoms sometimes get corupted because they are
            /// referenced somewhere else as a sub'ed type, we cannot account for this during
            /// load because we access the atoms before the atoms are loaded.
            /// </summary>
            public List<XmlNode> MapAndSever(XmlDocument xml)
            {
                List<XmlNode> bad = new List<XmlNode>();
                // Works on each child of the document's last child: Sever first, then any
                // deployable header whose DeclaringType differs from its parent's Type sets that
                // Type to its DeclaringType.
                foreach (XmlNode dc in xml.LastChild.ChildNodes)
                {
                    Sever(dc, bad);
//all mappings from import have been resolved when we are here
					foreach(XmlNode falsenode in dc.SelectNodes(falseDeployQuery))
                        falsenode.ParentNode.Attributes.GetNamedItem(XMLProducer.GETTYPE).Value=falsenode.Attributes.GetNamedItem(TYPEOF).Value;
                }
                return bad;
            }
            private static void Sever(XmlNode n, List<XmlNode> bad)
            {
                XmlNode v;

                // Repeats until no non-deployable header remains under n; each pass either
                // replaces or removes the one found, so the loop ends. A deployable header with
                // the same ID and another type is moved up in its place, the parent's Type takes
                // its DeclaringType, and the search recurses into it; otherwise the parent is
                // listed as bad and the header dropped.
                while ((v = n.SelectSingleNode(noDeployQuery)) != null)
                {
                    string Guid = v.Attributes.GetNamedItem(XMLProducer.ID).Value;
                    string typename = v.ParentNode.Attributes.GetNamedItem(XMLProducer.GETTYPE).Value;

                    XmlNode p=v.SelectSingleNode(XMLProducer.deployQuery+Guid+ XMLProducer.deployQueryNeqT+ typename+ XMLProducer.deployQueryTrue);

                    if (p != null)
                    {
                        v.ParentNode.ReplaceChild(p, v);
                        p.ParentNode.Attributes.GetNamedItem(XMLProducer.GETTYPE).Value = p.Attributes.GetNamedItem(XMLProducer.TYPEOF).Value;
                        Sever(p, bad);
                    }
                    else
                    {
                        bad.Add(v.ParentNode); 
                        v.ParentNode.RemoveChild(v);
                    }
                }
            }
            public List<string> RetrieveTypeNames(XmlDocument xml)
            {
                // Collects the DeclaringType of every header, nested ones included, under each
                // child of the last child; duplicates are kept.
                string search = ".//" + XMLProducer.HEADER + @"[@" + XMLProducer.ID + " and @" + XMLProducer.TYPEOF + " and @" + XMLProducer.DEPLOYABLE + "]";
                List<string> l= new List<string>();
                foreach (XmlNode sn in xml.LastChild.ChildNodes)
                    foreach (XmlNode n in sn.SelectNodes(search))
                    {
                        l.Add(n.Attributes[XMLProducer.TYPEOF].Value);
                    }
                return l;
            }
        }


    }
}
