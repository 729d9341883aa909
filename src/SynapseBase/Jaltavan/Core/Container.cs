/*
 * Builds a tree of containers. A container either wraps one GPlugBox as a base-level kernel, with
 * optional hidden pre-processor boxes per input port, or holds several members whose location and
 * size are stored as fractions of the container's own bounds. UpdatePorts gathers the inputs and
 * outputs of the base-level groups, then removes the ports that internal links between members
 * already use; investigate and ShouldShow use those same internal links to hide them. ToXml writes
 * the tree, with banned ports and hidden boxes, and FromXml reads it back. Name checks and error
 * reports go through the owning Structure.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Jaltavan.Settings;
using Jaltavan.Maths;
using System.Drawing;
using System.Xml;
using Jaltavan.Settings.Common;

namespace Jaltavan.Core
{
	public partial class Container : Group, UniqueItem, DNamedItem, XmlSerializable, SettingProvider
	{
		private string id = null; // UniqueItem
		private string name = null; //DNamedItem
		private Jaltavan.Core.Group parent = null;

		/// <summary>
		/// Direct children. With several members, their Location and Size are relative to this
		/// container; a base-level container holds only its kernel here.
		/// </summary>
		private Group[] members;

		/// <summary>
		/// Cache filled by the first GetBaselevel call; later calls hand out copies of it.
		/// </summary>
		private List<Group> baselevels;
		
		/// <summary>
		/// Non-null exactly when this container is base-level (see IsBaseLevel); its input ports
		/// are the ones exposed, unless replaced by an entry in hidden.
		/// </summary>
		private GPlugBox kernel = null;
		/// <summary>
		/// Pre-processor boxes keyed by the kernel input port they sit in front of; the sorted map
		/// makes enumeration run in ascending port order.
		/// </summary>
		private SortedDictionary<int, GPlugBox> hidden;
		
		
		private List<PortRef> inputs = null;
		private List<PortRef> outputs = null;
		
		/// <summary>
		/// Ports consumed by internal links, either computed once in UpdatePorts or read in
		/// FromXml, and subtracted from inputs and outputs on every UpdatePorts call.
		/// </summary>
		private PortRef[] banedIn = null;
		private PortRef[] banedOut = null;
		/// <summary>
		/// Stays true until the first rename of a container that has its own name.
		/// </summary>
		private bool Virgin = true;
		
		internal Structure structure;
		/// <summary>
		/// Links that run between members; investigate rebuilds it, and ShouldShow hides any link
		/// found in it.
		/// </summary>
		private GLink[] interns;

		//Interface
		private Jaltavan.Maths.Vector location;
		private Jaltavan.Maths.Vector size;

		#region Constructor
		public Container( Structure target, params Group[] members )
		{
			structure = target;
			// One member: it must be a GPlugBox able to take a link on port 0, and it becomes the
			// kernel of a base-level container.
			if( members.Length < 2)
			{
				if( !(members[0] is GPlugBox) || !( (GPlugBox)members[0] ).CanAcceptLinkOn( 0 ))
				{
					throw new ArgumentException("Not a valid Group for fakeing baselevel.\nUse One GPlugBox that contains a SignalReceiver+Emitter.");
				}
				kernel = (GPlugBox)members[0];
				kernel.ParentGroup = this;

				// The container takes over the box's absolute place and size, and the kernel
				// becomes the unit area from Vector.Zero to Vector.One inside it.
				Location = kernel.Location;
				kernel.Location = Vector.Zero;
				Size = members[0].Size;
				kernel.Size = Vector.One;
				// A base-level container shares its kernel's GUID instead of getting a new one.
				id = ((UniqueItem)members[0]).GUID;
				hidden = new SortedDictionary<int, GPlugBox>();
				this.members = members;
			}
			else
			{
				this.members = members;
				name = DefaultName;
				// Several members: the bounds come from folding each member's Location through
				// Vector.UL and its Location + Size through Vector.LR.
				Vector ul, lr;
				ul = lr = members[0].Location;
				foreach( Group g in members )
				{
					ul = Vector.UL( ul, g.Location );
					lr = Vector.LR( lr, g.Location + g.Size );
				}
				Location = ul;
				Size = lr - ul;
			
				foreach( Group g in members )
				{
					// For example, with container bounds at (10,20) of size (100,50), a member at
					// (60,45) of size (20,10) becomes location (0.5,0.5) and size (0.2,0.2).
					g.Location = (g.Location - Location).MembWiseDiv( size );
					g.Size = g.Size.MembWiseDiv( size );
					g.ParentGroup = this;
				}
				id = Guid.NewGuid().ToString();
			}

			inputs = new List<PortRef>();
			outputs = new List<PortRef>();

		}

		public Container( XmlDocument xml, Structure target )
		{
			// structure is set before FromXml because that method reports errors through it and
			// passes it to the members it builds.
			structure = target;
			FromXml(xml);
		}
		#endregion Constructor
		#region XMLSerializable

		/// <summary>
		/// Reads only the position and size of the outer Container element and returns them as a
		/// rectangle; any missing node or bad number ends up as an ArgumentException that wraps the
		/// cause.
		/// </summary>
		public static RectangleF Bounds(XmlDocument xml)
		{
			RectangleF ret = RectangleF.Empty;
			try
			{
				// Both element spellings are accepted; ToXml writes "Position".
				XmlNode node = xml.SelectSingleNode("//Container/Possition");
				if (node == null) node = xml.SelectSingleNode("//Container/Position");

				ret.Location = new PointF(
					(float)XmlConvert.ToDouble(node.Attributes.GetNamedItem("X").Value),
					(float)XmlConvert.ToDouble(node.Attributes.GetNamedItem("Y").Value)
					);
				node = xml.SelectSingleNode("//Container/Size");
				ret.Size = new SizeF(
					(float)XmlConvert.ToDouble(node.Attributes.GetNamedItem("Width").Value),
					(float)XmlConvert.ToDouble(node.Attributes.GetNamedItem("Height").Value)
					);

			}
			catch (Exception e)
			{
				throw new ArgumentException("Cannot extract size and location from XML.", e);
			}

			return ret;
		}
		#endregion XMLSerializable

		#region Group
		#region Properties
		public string DefaultName
		{
			get
			{
				// For example, three members give "Group of 3 objects".
				return "Group of " + members.Length + " objects";
			}
		}
		public Jaltavan.Core.Group ParentGroup
		{
			get
			{
				return parent;
			}
			set
			{
				parent = value;
			}
		}

		public Group[] Members
		{
			get
			{
				// A shallow copy: callers can't reorder the array, but the Group objects are
				// shared.
				return (Group[])members.Clone();
			}
		}

		/// <summary>
		/// Flattens the base-level groups into boxes. A container adds its kernel followed by its
		/// hidden boxes in port order; every other group is cast to GPlugBox.
		/// </summary>
		public GPlugBox[] GetLowestLevel()
		{
            List<GPlugBox> collector = new List<GPlugBox>();
			foreach (Group g in GetBaselevel())
			{
				if (g is Container)
				{
					collector.Add(((Container)g).kernel);
					collector.AddRange(((Container)g).hidden.Values);
				}
				else
					collector.Add((GPlugBox)g);
			}
			return collector.ToArray();
		}

		public List<Group> GetBaselevel()
        {
            // Cached: return a copy so callers can't change the cache.
            if (baselevels != null)
                return new List<Group>(baselevels);

            baselevels = new List<Group>();

			if( IsBaseLevel )
			{
				baselevels.Add( (Group)this );
			}
			else
			{
				foreach( Group g in members )
				{
                    baselevels.AddRange(g.GetBaselevel());
				}
			}
            // This second call hits the now-filled cache, so the first caller also gets a copy.
            return GetBaselevel();
		}

		public bool IsBaseLevel
		{
			get
			{
				return kernel != null;
			}
		}

		public bool IsSubGroup
		{
			get
			{
				return parent != null;
			}
		}

		#endregion Properties
		#region Interface
		public Jaltavan.Maths.Vector Location
		{
			get
			{
				return location;
			}
			set
			{
				location = value;
			}

		}
		public Jaltavan.Maths.Vector Size
		{
			get
			{
				return size;
			}
			set
			{
				size = value;
			}
		}

		#region IControl := Interface
		public IControl Control
		{
			get
			{
				// Only a base-level container has a control, which is its kernel's.
				if( kernel == null )
				{
					return null;
				}
				else
				{
					return kernel.Control;
				}
			}
		}
		#endregion
		#endregion Interface

		public void GenerateNewID()
		{
			// Children are renewed first, so a base-level container picks up its kernel's fresh
			// GUID.
			foreach( Group g in members )
			{
				g.GenerateNewID();
			}
			if( IsBaseLevel ) 
			{ 
				id = kernel.GUID;
				foreach (GPlugBox box in hidden.Values)
				{
					box.GenerateNewID();
				}
			}
			else id = Guid.NewGuid().ToString();
		}
		
		/// <summary>
		/// Rebuilds inputs and outputs. For a multi-member container it then removes the banned
		/// ports, working them out from the internal links on the first call.
		/// </summary>
		public void UpdatePorts()
		{
			getInputs();
			getOutputs();

			if( !IsBaseLevel )
			{
				// The bans are worked out only once, unless FromXml already supplied them, in
				// which case interns stays unset until investigate runs.
				if( banedIn == null )
				{
					List<PortRef> inhibitIn = new List<PortRef>();
					List<PortRef> inhibitOut = new List<PortRef>();
					
					interns = structure.GetAllInternalLinks( members );
					Array.Sort( interns );
					foreach( GLink link in interns )
					{
						foreach( PortRef pr in inputs )
						{
							if( pr.Box == link.To && pr.P == link.ToPort )
							{
								// Several links can meet the same port, and it is banned only
								// once.
								if( inhibitIn.Contains( pr ) )
								{
									break;
								}
								inhibitIn.Add( pr );
								break;
							}
						}
						foreach( PortRef pr in outputs )
						{
							if( pr.Box == link.From && pr.P == link.FromPort)
							{
								if( inhibitOut.Contains( pr ))
								{
									break;
								}
								inhibitOut.Add( pr );
								break;
							}
						}
					}
					banedIn = inhibitIn.ToArray();
					banedOut = inhibitOut.ToArray();
				}


				// getInputs and getOutputs rebuild both lists on each call, so the removal must be
				// repeated every time.
				foreach( PortRef prIn in banedIn )
				{
					inputs.Remove( prIn );
				}
				foreach( PortRef prOut in banedOut )
				{
					outputs.Remove( prOut );
				}
			}
		}

		public List<PortRef> Inputs
		{
			get
			{
				return inputs;
			}
		}

		public List<PortRef> Outputs
		{
			get
			{
				return outputs;
			}
		}

		/// <summary>
		/// For GLinks; asks this Container if it should be painted.
		/// If a Container has been mutated from a baselevel, GLinks internally deemed mute should not be shown.
		/// <see cref="UpdatePorts"/>
		/// </summary>
		public bool ShouldShow( GLink link )
		{
			// True unless the link is one of this container's internal links.
			if( IsBaseLevel || interns == null || interns.Length == 0)
				return true;
			return Array.IndexOf( interns, link ) < 0;
		}

		private void getInputs()
		{
			if( IsBaseLevel )
			{
				// Runs only when the kernel accepts a link on port 0, and then resizes inputs to
				// the receiver's input count.
				if( kernel.CanAcceptLinkOn( 0 ) )
				{
					int len = ( (SignalReciever)kernel.Component ).Inputs.Length;
					int iInputs = inputs.Count;
					// Drops entries beyond the receiver's input count.
					while( len < inputs.Count )
					{
						inputs.RemoveAt( --iInputs );
					}
					// Existing PortRef objects are rewritten in place: a port with a hidden box
					// points at that box's port 0, any other at the kernel's own port i.
					for( int i = 0; i < inputs.Count; i++ )
					{
						if( hidden.ContainsKey( i ) )
						{
							inputs[i].Box = hidden[i];
							inputs[i].P = 0;
						}
						else
						{
							inputs[i].Box = kernel;
							inputs[i].P = i;
						}
					}
					// Appends the missing ports; i tracks the new index. For example, with 3
					// receiver inputs and a hidden box on port 1 the list becomes kernel:0,
					// hidden:0, kernel:2.
					for( int i = inputs.Count; len > inputs.Count; i++)
					{
						if( hidden.ContainsKey( i ) )
						{
							inputs.Add( new PortRef( hidden[i], 0 ) );
						}
						else
						{
							inputs.Add( new PortRef( kernel, i ) );
						}
					}
				}
			}
			else
			{
				// Nested containers refresh their own inputs first, then the lists of all
				// base-level groups are joined in order.
				List<PortRef> a = new List<PortRef>();
				foreach( Group g in GetBaselevel() )
				{
					if( g is Container )
					{
						((Container)g).getInputs();
					}
					a.AddRange( g.Inputs );
				}
				inputs = a;
			}
		}
		private void getOutputs()
		{
			if ( IsBaseLevel )
			{
				outputs = kernel.Outputs;
			}
			else
			{
				// Same pattern as inputs: refresh nested containers, then join their outputs.
				List<PortRef> res = new List<PortRef>();
				foreach( Group g in GetBaselevel() )
				{
					if( g is Container )
					{
						((Container)g).getOutputs();
					}
					res.AddRange( g.Outputs );
				}
				outputs = res;
			}
		}

		/// <summary>
		/// Keeps from the given links those whose target is a banned input and whose source is a
		/// banned output, then passes the same links down to child containers.
		/// </summary>
		internal void investigate( GLink[] link )
		{
			// interns is rebuilt only when both ban arrays hold something; otherwise its previous
			// value stays.
			if (banedIn != null && banedIn.Length > 0 && banedOut != null && banedOut.Length > 0)
			{
				List<GLink> res = new List<GLink>();
				bool other;
				foreach (GLink l in link)
				{
					other = false;
					foreach (PortRef p in banedIn)
					{
						if (p.Box == l.To && p.P == l.ToPort)
						{
							other = true;
							break;
						}
					}
					foreach (PortRef p in banedOut)
					{
						if (p.Box == l.From && p.P == l.FromPort)
						{
							// A link whose target is not banned is skipped even if its source is.
							if (!other)
							{
								break;
							}
							res.Add(l);
							break;
						}
					}
				}
				interns = res.ToArray();
			}

			if (!IsBaseLevel)
			{
				foreach (Group g in members)
				{
					if (g is Container)
					{
						((Container)g).investigate(link);
					}
				}
			}
		}
		#endregion Group
		#region IDNamedItem
		public string GUID
		{
			get
			{
				return id;
			}

		}
		public string Name
		{
			get
			{
				// A base-level container built from a single member has no name of its own and
				// shows its kernel's name.
				return name != null ? name : kernel.Name;
			}
			set
			{
				if (name != null)
				{
					if (name == value) 
						return;
					if (Virgin) //will not clear NameStorage!!!!!!!!
					{
						name = value; Virgin = false;
					}
					else
					{
						// Afterwards the old name is released from the structure, the structure
						// chooses the next available name based on the requested one, and it is
						// told about the rename.
						structure.ClearName(name);
						name = structure.GetNextName(value, structure.Containes(value) ? value : null);
						structure.IAmRenamed(this); //needed for significant update of GUI.
					}
				}
				else
					kernel.Name = value;
			}
		}
		#endregion IDNamedItem

		#region XMLSerializable
		/// <summary>
		/// Fills this container from XML: position and size, then members, then either hidden boxes
		/// for a single member or name, ID and bans. Member and ban failures are collected, and one
		/// exception is thrown at the end.
		/// </summary>
		public void FromXml(XmlDocument xml)
		{
			XmlNode node;
			try
			{
				// With "//", the first match in document order is the outer container's, because
				// ToXml writes Position and Size before Members.
				node = xml.SelectSingleNode("//Container/Possition");
				if (node == null) node = xml.SelectSingleNode("//Container/Position");
				location = new Vector(
					XmlConvert.ToDouble(node.Attributes.GetNamedItem("X").InnerText),
					XmlConvert.ToDouble(node.Attributes.GetNamedItem("Y").InnerText));
				node = xml.SelectSingleNode("//Container/Size");
				size = new Vector(
					XmlConvert.ToDouble(node.Attributes.GetNamedItem("Width").InnerText),
					XmlConvert.ToDouble(node.Attributes.GetNamedItem("Height").InnerText));
			}
			catch
			{
				// Errors in position or size are only logged; location and size keep their
				// previous values.
				structure.OnErrorDetected("XML error", "Extracting position and size.", ErrorAlert.DoNothing, ErrorReportStyle.ToDebugFile);
			}

			// Each member's inner XML is parsed as its own document, so the "//" queries made by
			// nested containers only see their own elements.
			XmlNodeList nodes = xml.SelectNodes(@"/Container/Members/Member");

			members = new Group[nodes.Count];
			bool error = false;
			int errorType = 0;
			for (int i = 0; i < nodes.Count; i++)
			{
				try
				{
					XmlDocument buffer = new XmlDocument();
					buffer.LoadXml(nodes[i].InnerXml);
					if( nodes[i].Attributes.GetNamedItem( "Type" ).InnerText == typeof(Container).FullName )
					{
						members[i] = new Container(buffer, structure);
					}
					else
					{
						// Set before building a GPlugBox so that an error message says "Component"
						// instead of "Group"; it is reset after each member.
						errorType = 1;
						members[i] = new GPlugBox( buffer, structure );
					}
					members[i].ParentGroup = this;
				}
				catch( Exception e )
				{
					// A failed member leaves a null slot; loading continues with the next one and
					// throws at the end.
					error = true;
					string name = null;
					try { name = nodes[i].FirstChild[ "Name" ].InnerText; }catch{}
					structure.OnErrorDetected(
						this,
						new ReportErrorEventArgs(
							"XML error", 
							"Cannot create " + (errorType == 0 ? "Group: " : "Component: ")
								+ (name == null ? "Name not retrievable." : name) + "\n -> "
								+ e.ToString() +
							"\n XML was: " + nodes[i].InnerXml, 
						ErrorAlert.Message,
						ErrorReportStyle.ToMessageBox | ErrorReportStyle.ToDebugFile
						)
					);
					
					structure.OnErrorDetected(
						this,
						new ReportErrorEventArgs(
							"XML error",
							"Cannot create " + ( errorType == 0 ? "Group: " : "Component: ")
								+ (name == null ? "Name not retrievable." : name),
							ErrorAlert.Message,
							ErrorReportStyle.ToDebugFile
						)
					);
				}
				errorType = 0;
			}

			// A single member is taken as the kernel of a base-level container; its name stays
			// null, so Name reads the kernel's.
			if (members.Length == 1)
			{
				kernel = (GPlugBox)members[0];
				id = ((UniqueItem)members[0]).GUID;
				inputs = new List<PortRef>();
				outputs = new List<PortRef>();
				hidden = new SortedDictionary<int, GPlugBox>();
				nodes = xml.SelectNodes(@"//Container/Hidden/Preproc");
				for (int i = 0; i < nodes.Count; i++)
				{
					try
					{
						XmlDocument buffer = new XmlDocument();
						buffer.LoadXml(nodes[i].InnerXml);
						int port = XmlConvert.ToInt32(nodes[i].Attributes.GetNamedItem("Port").InnerText);
						GPlugBox p = new GPlugBox(buffer, structure);
						((Hidden)p.Component).HostPortRef = new InPortRef((SignalReciever)kernel.Component, port);
						p.Host = new PortRef(kernel, port);
						p.ParentGroup = this;
						hidden[port] = p;
					}
					catch (Exception e)
					{
						error = true;
						structure.OnErrorDetected(this, new ReportErrorEventArgs("XML error", "Preprocessing error on " + name,
								ErrorAlert.Message, ErrorReportStyle.ToDebugFile));
						structure.OnErrorDetected(this, new ReportErrorEventArgs("XML error", "Preprocessing error on " + name + "\n -> " + 
							e.ToString() + "  " + "XML was: " + nodes[i].OuterXml,
								ErrorAlert.Message, ErrorReportStyle.ToMessageBox | ErrorReportStyle.ToDebugFile));
					}
				}
			}
			else
			{
				name = xml.SelectSingleNode("//Container/Name").InnerText;
				id = xml.SelectSingleNode("//Container/ID").InnerText;

				#region BaneIn
				// Inputs are built first so that each saved ban can be matched by box GUID and
				// port to a PortRef from that list; a ban with no match leaves a null slot and
				// flags an error.
				getInputs();
				nodes = xml.SelectNodes("/Container/BannedIn/portref");
				banedIn = new PortRef[nodes.Count];
				try
				{
					for (int i = 0; i < nodes.Count; i++)
					{
						string boxID = nodes[i].Attributes.GetNamedItem("HostID").InnerText;
						int port = XmlConvert.ToInt32(nodes[i].Attributes.GetNamedItem("Port").InnerText);
						bool weretrue = true;
						for (int j = 0; j < inputs.Count; j++)
						{
							if (inputs[j].Box.GUID == boxID && inputs[j].P == port)
							{
								banedIn[i] = inputs[j];
								weretrue = false;
								break;
							}
						}
						if (weretrue)
						{
							error = true;
						}
					}
				}
				catch
				{
					error = true;
				}

				#endregion BaneIn

				#region BaneOut
				// Outputs are matched the same way as the inputs.
				getOutputs();
				nodes = xml.SelectNodes( "/Container/BannedOut/portref" );
				banedOut = new PortRef[nodes.Count];
				try
				{
					for (int i = 0; i < nodes.Count; i++)
					{
						string boxID = nodes[i].Attributes.GetNamedItem("HostID").InnerText;
						int port = XmlConvert.ToInt32(nodes[i].Attributes.GetNamedItem("Port").InnerText);
						bool falseness = true;
						foreach (PortRef pr in outputs)
						{
							if (pr.Box.GUID == boxID && pr.P == port)
							{
								banedOut[i] = pr;
								falseness = false;
								break;
							}
						}
						if (falseness)
						{
							error = true;
						}
					}
				}
				catch
				{
					error = true;
				}
				#endregion BaneOut
			}
			if (error)
				throw new Exception("Error found creating container");
		}

		/// <summary>
		/// Writes the container through an XmlTextWriter into a memory stream and loads the result
		/// back as an XmlDocument.
		/// </summary>
		public XmlDocument ToXml()
		{
			#region BoilerPlate
			XmlDocument doc = new XmlDocument();

			XmlTextWriter tw = new XmlTextWriter(new System.IO.MemoryStream(), Encoding.UTF8);
			tw.Formatting = Formatting.Indented;

			tw.WriteStartDocument();
			tw.WriteStartElement("Container");
			tw.WriteElementString("ID", id);
			tw.WriteElementString("Name", this.Name);
			tw.WriteStartElement("Position");
			tw.WriteAttributeString("X", XmlConvert.ToString(location.x));
			tw.WriteAttributeString("Y", XmlConvert.ToString(location.y));
			tw.WriteEndElement();
			tw.WriteStartElement("Size");
			tw.WriteAttributeString("Width", XmlConvert.ToString(size.x));
			tw.WriteAttributeString("Height", XmlConvert.ToString(size.y));
			tw.WriteEndElement();

			tw.WriteStartElement("Members");

			XmlNode n;
			foreach( Group g in members )
			{
				tw.WriteStartElement( "Member" );
				// FromXml compares this Type attribute with typeof(Container).FullName to choose
				// which kind of member to build.
				tw.WriteAttributeString( "Type", g.GetType().FullName );
				tw.WriteAttributeString( "ID", ( (UniqueItem)g ).GUID );
				// LastChild is the member's root element; the XML declaration before it is left
				// out.
				n = ( (XmlSerializable)g).ToXml().LastChild;
				if( n != null ) tw.WriteRaw( n.OuterXml );
				tw.WriteEndElement();
			}
			tw.WriteEndElement();
			#endregion BoilerPlate
			if (IsBaseLevel)
			{
				#region IsBaseLevel
				tw.WriteStartElement("Hidden");
				foreach (KeyValuePair<int, GPlugBox> p in hidden)
				{
					tw.WriteStartElement("Preproc");
					tw.WriteAttributeString("Port", XmlConvert.ToString(p.Key));
					n = p.Value.ToXml().LastChild;
					if (n != null) tw.WriteRaw(n.OuterXml);
					tw.WriteEndElement();
				}
				tw.WriteEndElement();
				#endregion IsBaseLevel
			}
			else
			{
				#region IsNormalContainer
				// Relies on banedIn and banedOut having been filled by UpdatePorts or FromXml.
				tw.WriteStartElement("BannedIn");

				foreach (PortRef p in banedIn)
				{
					tw.WriteStartElement("portref");
					tw.WriteAttributeString("HostID", p.Box.GUID);
					tw.WriteAttributeString("Port", XmlConvert.ToString(p.P));
					tw.WriteEndElement();
				}
				tw.WriteEndElement();

				tw.WriteStartElement("BannedOut");
				foreach (PortRef p in banedOut)
				{
					tw.WriteStartElement("portref");
					tw.WriteAttributeString("HostID", p.Box.GUID);
					tw.WriteAttributeString("Port", XmlConvert.ToString(p.P));
					tw.WriteEndElement();
				}
				tw.WriteEndElement();
				#endregion IsNormalContainer
			}
			tw.WriteEndElement();
			tw.WriteEndDocument();

			#region BoilerPlateEnd
			tw.Flush();
			// The stream must be rewound, or doc.Load would start reading at its end.
			tw.BaseStream.Position = 0;


			doc.Load(tw.BaseStream);


			return doc;
			#endregion BoilerPlateEnd
		}
		#endregion XMLSerializable

		#region SettingProvider
		public SettingTable GetSettings()
		{
			// A multi-member container offers only its own name setting; a base-level container
			// shows its kernel's settings.
			if( !IsBaseLevel )
			{
				return new ContainerSettingsRedux(this).GetSettings();
			}
			else
			{
				return kernel.GetSettings();
			}
		}
		#endregion SettingProvider
	}
	public partial class Container : Group, XmlSerializable
	{
		#region Hidden
		/// <summary>
		/// Puts a hidden box in front of the kernel input given by box.Host.P and returns the box
		/// it replaces, or null. The exposed inputs change on the next UpdatePorts.
		/// </summary>
		public GPlugBox SetHiddenPreProcessor( GPlugBox box )
		{
			if( kernel == null )
				throw new Exception("Can't do that! not baseLevel.");
			if( box == null )
				throw new ArgumentNullException("box cannot be null.");
			if( !box.IsHidden )
				throw new ArgumentException("Box is not Hidden.");
			
			int i = box.Host.P;
			
			if( i < 0)
				throw new ArgumentException("port cannot be negative. (You tried " 
					+ i + ".)");

            GPlugBox old;
            // The replaced box is detached from this container before the port check.
            if (hidden.TryGetValue(i, out old)) old.ParentGroup = null;

			if( !kernel.CanAcceptLinkOn( i ) )
				throw new ArgumentException("Port not accessible.");

			box.ParentGroup = this;
			hidden[i] = box;

			return old; 
		}

		public GPlugBox RemoveHiddenPreProcessor( int port )
		{
            GPlugBox old;
            // A port with no hidden box gives null, and the Remove call then does nothing.
            if (hidden.TryGetValue(port, out old)) old.ParentGroup = null;
            hidden.Remove(port);
            return old;
		}
		public GPlugBox GetHiddenPreProcessor( int port )
		{
			GPlugBox b;
            hidden.TryGetValue(port, out b);
			return b;
		}

		public int[] PortsWithHiddenPreProcessors
		{
			get
			{
				int[] ret = new int[hidden.Count];
				// The ports come out in ascending order because hidden is a sorted map.
				hidden.Keys.CopyTo( ret, 0 );
				return ret;
			}
		}

		public bool HasHiddenPreProcessor( int port )
		{
			return hidden.ContainsKey( port );
		}
		#endregion Hidden
	}
}
