using System;
using System.Xml;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using Jaltavan.Maths;
using Jaltavan.Learning;
using Jaltavan.Data;

namespace Jaltavan.Core
{
	/// <summary>
	/// A generic, in both senses, link between two atoms.
	/// </summary>
	public class GenericLink
	{
		public readonly End<SignalEmitter> From;
		public readonly End<SignalReciever> To;

		/// <summary>
		/// Chains through End's constructor, which rejects null targets before the port check runs.
		/// </summary>
		public GenericLink(SignalEmitter from, Int32 fromPort, SignalReciever to, Int32 toPort):this(new End<SignalEmitter>(from, fromPort), new End<SignalReciever>(to, toPort))
		{

		}

		public GenericLink (End<SignalEmitter> from, End<SignalReciever> to)
		{
			// Ports must be zero or more. Port 0 is a valid attachment.
			if (from.Port < 0 || to.Port < 0 || from.Target == null || to.Target == null)
			{
				throw new ArgumentException("Nice try! Target musent be null and Ports can't be negative");
			}
			From = from;
			To = to;
		}
	}

	/// <summary>
	/// A link between two atoms, strongly typed
	/// </summary>
	public class Link<FromFace, ToFace> where FromFace : Atom where ToFace : Atom
	{
		public readonly End<FromFace> From;
		public readonly End<ToFace> To;

		/// <summary>
		/// Creates a link definition
		/// </summary>
		/// <param name="from">Atom in</param>
		/// <param name="fromPort">Port of atom 'from'</param>
		/// <param name="to">Atom 'to'</param>
		/// <param name="toPort">Port of atom 'to'</param>
		public Link(FromFace from, Int32 fromPort, ToFace to, Int32 toPort):this(new End<FromFace>(from, fromPort), new End<ToFace>(to, toPort))
		{
		}


		/// <summary>
		/// Creates a link definition from two ends
		/// </summary>
		/// <param name="from">End the link comes from</param>
		/// <param name="to">End the link goes to</param>
		public Link (End<FromFace> from, End<ToFace> to)
		{
			if (from.Port < 0 || to.Port < 0 || from.Target == null || to.Target == null)
			{
				throw new ArgumentException("Nice try! Target musent be null and Ports can't be negative");
			}
			From = from;
			To = to;
		}
	}

/// <summary>
/// Defines a link between the of atoms in a <b chart/>.
/// </summary>
	public class Link : XmlSerializable
	{
		/// <summary>
		/// Delegate type for handling that atoms it's attached to are <see cref="Link.Enabled">enabled</see>
		/// and <see cref="Link.Valid">valid</see>
		/// </summary>
		private event SomeEventHandler<Link, bool> EnabledChanged;

		/// <summary>
		/// The end where the input to the link comes from
		/// </summary>
		public readonly End<SignalEmitter> FromEnd;

		/// <summary>
		/// The end where the output of the link goes
		/// </summary>
		public readonly End<SignalReciever> ToEnd;

		/// <summary>
		/// Specifies if this link is enabled, inactive or not contributing.
		/// </summary>
		private Boolean enabled=true;

		/// <summary>
		/// Local reference to the Atom from where (s.e.) the signal comes from. 
		/// </summary>
		private SignalEmitter from;

		/// <summary>
		/// Local reference to the Atom (s.e.) to where the signal goes.
		/// </summary>
		private SignalReciever to;

		/// <summary>
		/// The port of <c>from</c> that this link operates on
		/// </summary>
		private Int32 fPort;

		/// <summary>
		/// The port of <c>to</c> that this link operates on
		/// </summary>
		private Int32 tPort;

		/// <summary>
		/// Specified if there is momory in this link, and thereby if there is going to be feature dynamics 
		/// hidden structure and order of dynamics
		/// </summary>
		private Memory z;

		private Memory zp;

		/// <summary>
		/// Since a conditional emitter can change its enabled status as training progress, we need to have a if
		/// there was a change <see cref="Link.OnEnabled">OnEnabled</see>.
		/// </summary>
		private Boolean wasEnabled;

		/// <summary>
		/// A temporary reference to possible conditional emitter.  A <c>void</c> will be created
		/// to monitor conditional changes s.a. see ...
		/// </summary>
		private ConditionalEmitter condEmit;

		private int hash;



		/// <summary>
		/// Creates a link where the input given by the port(s) to atoms is connected ...
		/// The link is by default <see cref="Link.Enabled">enabled</see> since its ends atoms are
		/// present in a chart.
		/// </summary>
		/// <param name="from">What atom this link comes from</param>
		/// <param name="fromPort">The input port of <i>the from</i> atom</param>
		/// <param name="to">What atom this links goes to</param>
		/// <param name="toPort">The output port of <i>the from</i> atom</param>
		public Link (SignalEmitter from, Int32 fromPort, SignalReciever to, Int32 toPort)
		{
			// Checked before the ends are built, so a null atom here gives ArgumentException
			// rather than the exception End would throw.
			if (fromPort < 0 || toPort < 0 || from == null || to == null)
			{
				throw new ArgumentException("Nice try! Target must not be null and Ports can't be negative");
			}

			FromEnd = new End<SignalEmitter>(from, fromPort);
			ToEnd = new End<SignalReciever>(to, toPort);

			// Stays null for a plain emitter. Enabled then depends only on the local flag.
			condEmit = from as ConditionalEmitter;
			// condEmit must be set before this read, so the first snapshot already includes the
			// emitter's own status.
			wasEnabled = Enabled;
			if (condEmit != null)
			{
				// The emitter's event list now references this link, so the emitter keeps the link
				// reachable until the handler is removed.
				condEmit.EmitterEnabledChanged += this.CondEmitEnabledChanged;
			}
			this.from = from;
			this.to = to;
			fPort = fromPort;
			tPort = toPort;

			// A self-link always gets order-1 memory. AddMemory reads from.Outputs[fPort], so from
			// and fPort must be assigned before this point.
			if(to==from)
			{
				AddMemory();
			}

			// The hash is computed once here and cached. Any later change to GUIDs or ports needs
			// another Rehash.
			Rehash();

		}

		public override int GetHashCode()
		{
			return hash;
		}

		public void Rehash()
		{
			// + binds tighter than ^, so this is (~hashFrom + fPort) ^ (hashTo + (tPort << 16)).
			// For example, tPort 2 adds 131072 to the right-hand term.
			hash = ~(from as Atom).GUID.GetHashCode()+fPort
					^(to as Atom).GUID.GetHashCode()+(tPort<<16);
			if (hash < 0)    //since this metod is also public.
				hash = -hash;  //breaking static hashing.
		}

		/// <summary>
		/// For <see cref="Chart.CheckForLoops">control of loops</see>.
		/// Gets or sets if this link is active (Set = enabled) or inactive.
		/// </summary>
		/// <value><c>true</c> if active or <c>false</c> otherwise.</value>
		public Boolean Enabled
		{
			// A local disable always wins. The emitter's status is consulted only while the link
			// is locally enabled and a conditional emitter is present.
			get {return (!enabled || condEmit==null) ? enabled : condEmit.EmitterEnabled; }
			set {
				enabled = value;
				OnEnabled();
			}
		}

		/// <summary>
		/// Monitors changes in states of the possible conditional emitter.
		/// </summary>
		/// <param name="sender">The (conditional?) emitter</param>
		/// <param name="enabled">The current <see cref="ConditionalEmitter.EmitterEnabled">enabled status</see></param>
		private void CondEmitEnabledChanged(ConditionalEmitter sender, Boolean enabled)
		{
			OnEnabled();
		}

		/// <summary>
		/// Called if the <see cref="Link.Enabled">enabled</see> status changes in <c>this</c> link or of a
		/// <see cref="ConditionalEmitter.OnEnable">conditional emitter</see>.
		/// </summary>
		private void OnEnabled()
		{
			// Listeners hear only actual flips of the effective state. wasEnabled is refreshed on
			// every call, so repeated sets to the same value stay silent.
			if (wasEnabled!=Enabled && EnabledChanged!=null)
			{
				try
				{
					EnabledChanged(this, Enabled);
				}
				catch(Exception)
				{
					throw;
				}
			}
			wasEnabled = Enabled;
		}

		/// <summary>
		/// Where the link is heading. Read-only
		/// </summary>
		public SignalReciever To
		{
			get { return to; }
		}

		/// <summary>
		/// At what port the link is attached to the "to" node. Read-only
		/// </summary>
		public Int32 ToPort
		{
			get { return tPort; }
		}

		/// <summary>
		/// Where the signal comes from.  Read-only
		/// </summary>
		public SignalEmitter From
		{
			get {  return from; }
		}

		/// <summary>
		/// At what port the link is attached to the "from" node. Read-only
		/// </summary>
		public Int32 FromPort
		{
			get { return fPort; }
		}

		/// <summary>
		/// Control if this link is valid, that is if the signal size of from and to are the same in dimension.
		/// </summary>
		public Boolean Valid
		{
			get 
			{
				try
				{
					// Valid only when the output size at fPort equals the input size at tPort. An
					// out-of-range port or any other exception yields false instead of throwing.
					return from.Outputs[fPort]==to.Inputs[tPort];
				}
				catch
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Adds a <c>Memory</c> to the how link, allowing for backward links and 
		/// thereby incorporating feature dynamics.
		/// </summary>
		/// <param name="order">Higher the order the "longer" memory you get.</param>
		public void AddMemory(Int32 order)
		{ 
			// A hidden source is rejected even when order is zero or negative.
			if (from is Hidden)
			{
				throw new InvalidOperationException("Oh no you don't!  to is hidden");
			}		
			// An order of zero or less leaves any existing memory in place.
			if(order>0)	{ z=new Memory(this, from.Outputs[fPort], order); }
		}

		/// <summary>
		/// Adds a <c>Memory</c> to the how link, allowing for backward links and 
		/// thereby incorporating feature dynamics.
		/// </summary>
		public void AddMemory() { z=new Memory(this, from.Outputs[fPort]); }


		public void RemoveMemory()
		{
			// A self-link always keeps its memory, so this call does nothing for it.
			if(from!=to)
			{
				z=null;
			}
		}

		/// <summary>
		/// The memory of this link, validated on access, or <c>null</c> if there is none.
		/// </summary>
		public Memory Z
		{
			get 
			{
				if(z!=null)
				{
					// The result of Validate is ignored. If the link is invalid, the memory is
					// returned without being resized.
					z.Validate();
				}
				return z; 
			}
		}

		public Memory ZPropagator
		{
			get 
			{
				if (z != null)
				{
					// Each call builds a fresh, empty memory with the same order and the current
					// feature size. No stored content is carried over.
					return new Memory(this, from.Outputs[fPort], z.Order);
				}
				return null;
			}
		}

		#region --- Xml Stuff ---
		/// <summary> 
		/// Saves  a link in Xml format
		/// </summary>
		/// <returns> xml string </returns>
		public XmlDocument ToXml()
		{
			// A link without memory saves as an empty document. FromXml then finds no child nodes
			// and restores nothing.
			if(z!=null)
			{
				XMLProducer xp = new XMLProducer("", typeof(Link), true);
				xp.EnclosePlugin(z, "Memory");
				return xp.Close();
			}
			else
				return new XmlDocument();
		}		

		/// <summary> 
		/// Restores the link from xml. 
		/// </summary>
		/// <param name="xml"></param>
		public void FromXml(XmlDocument xml)
		{
			if (xml!=null && xml.HasChildNodes)
			{
				try
				{
					XmlNode memNode = xml.FirstChild.SelectSingleNode("Memory");
					if (memNode != null && memNode.HasChildNodes)
					{
						XmlDocument memDoc = new XmlDocument();
						memDoc.LoadXml(memNode.InnerXml);
						// Replaces any existing memory with a new order-1 one, then lets the
						// stored XML set the real order.
						AddMemory();
						z.FromXml(memDoc); // Internal aggregation
					}
				}
				catch
				{
					// Any failure is written to standard error and swallowed. The link keeps
					// whatever memory existed at that moment.
					Console.Error.WriteLine("Can't extract XML so no Memory. Sorry."); 
				}
			}
			// Runs whether or not memory was restored.
			Rehash();
		}

		#endregion

		public override String ToString()
		{
			// Shows the local flag only, not the emitter-combined Enabled value.
			return FromEnd+( enabled?" -on,":" -off,")+(Valid?"v":"x")+(z!=null? "("+z.Order+")-> ":"-> ")+ToEnd;
		}

		#region --- Dynamic memory and partial feature ordering definition ---

		/// <summary>
		/// Memory to compute the dynamics and ordering of an link relation between two atoms.
		/// </summary>
		public class Memory:LinedMemory, FeatureAdaptive , Validatable 
		{
			private Link host;

			/// <summary>
			/// Initializes a new instance of the <see cref="Jaltavan.Core.Link.Memory"/> class
			/// using order 1 as the standard size of the memory.  This allows this memory to handle
			/// backwards links and also memory elements in a forward cycle.
			/// </summary>
			/// <param name="hostLink">Host link.</param>
			/// <param name="features">Feature size of the memory.</param>
			internal Memory(Link hostLink, Int32 features) : this(hostLink, features, 1){}

			/// <summary>
			/// Initializes a new instance of the <see cref="Jaltavan.Core.Link.Memory"/> class
			/// </summary>
			/// <param name="hostLink">Host link.</param>
			/// <param name="features">Feature size of the memory.</param>
			/// <param name="order">Order.</param>
			internal Memory (Link hostLink, Int32 features, Int32 order) : base(order, true, new Int32[] {features})
			{
				host=hostLink;
			}

			public FeatureDynamics FeatureDynamics
			{
				get { return FeatureDynamics.Fluid; }
			}

			public Link HostLink
			{
				get { return host; }
			}

			public bool Validate()
			{
				//link must be valid first
				//this is to prevent hanging memory after a link has been changed
				if(!host.Valid)
				{
					return false;
				}
				//now semajyize the memory to feature sizes
				Int32 newFeature;
				// Follows the source's current output size. Assigning Inputs reshapes the stored
				// rows to the new feature width.
				if(Inputs[0]!=(newFeature=host.from.Outputs[host.fPort]))
				{
					Inputs=new Int32[]{newFeature};
				}
				return true;
			}
		}

		#endregion

	}
}
