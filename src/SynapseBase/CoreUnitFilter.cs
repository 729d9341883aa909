using System.Xml;
using System.Collections.Generic;
using System;
using Jaltavan.Core;namespace Jaltavan.Data
{
	// Now with entirely protected constructor.... Want to play with an instance? Derive!
	public abstract class CoreUnitFilter : Atom, UnitFilter, XmlSerializable, Fallible<string>, Attachable<DataUnit>, IPlugin, NamedItem
	{
		// This event should be raised any time the resulting outgoing info changes
		public event SingleEventHandler<CoreUnitFilter> FilterChanged;
		protected string err="";
		protected string name="BasicUnitFilter";
		private bool active=true, dirty;
		// BaseWorker access
		protected DataUnit du;
		protected bool haserror;
		// The input info
		private FilterInfo inInfo;
		// The output info, can be set for deviation from default, automatically set by protected
		// observer sub-protected BuildOutgoingInfo() -function if not
		private FilterInfo outInfo;
		
		protected CoreUnitFilter() {}

		// This is where you do your job
		public abstract void Apply(DataUnit du);
		
		// IF you need your own outgoing build, supply, otherwise defaults to throw-through
		public FilterInfo IncommingInfo { get { return inInfo; } }
		/// <summary>
		/// Derived classes may replace the output info; Info's setter overwrites it on every
		/// assignment.
		/// </summary>
		public FilterInfo OutgoingInfo { get { return outInfo; } protected set { outInfo=value; } }

		// Setting the info records its errors and builds OutgoingInfo from it
		public FilterInfo Info {
			get { return outInfo; }
			set {
				// value must not be null. Errors from the incoming info replace any earlier error
				// message.
				SetError(value.Errors);
				// Input is stored before the build, so BuildOutgoingInfo may also read
				// IncommingInfo.
				outInfo = BuildOutgoingInfo(inInfo=value);
			}
		}
		
		/* THIS IS OPTIONAL *
		 * 
		 * inInfo is never changed, however during other operations, like lockdown this can change */
		protected virtual FilterInfo BuildOutgoingInfo(FilterInfo incommingInfo)
			{ return incommingInfo; }
		
		// IF your info is lockable,and youre done, lock it so updates arent needed
		public virtual void LockDown() {}

		protected void OnFilterChanged() {
			if (FilterChanged!=null) {
				try { FilterChanged(this); }
				catch {}
			}
		}

		public bool Dirty { get { return dirty; } protected set { dirty=value; } }
		// DataUnit info, optional - for IMPLICIT processdependencies
		public virtual IEnumerable<DataUnit> Dependencies { get { return null; } }
		
		// Active/Inactive .. how distinguishing
		public bool Active { get { return active; } set { if (active!=(active=value)) OnFilterChanged(); } }

		// Usually no need - validates inData
		protected virtual bool Validate(Signal s)
		{
			if (s.Rows <= 0) {
				SetError("No data points to process");
				return false;
			} else if (s.Columns <= 0) {
				SetError("There are no features in the input data");
				return false;
			}
			return true;
		}

		// Remember to use this if you are implementing anything that does not match the default behavior
		protected virtual void SetError(string error) {
			// Null and empty both clear HasErrors; Errors keeps the value given, null included.
			HasErrors=!(error==null || error=="");
			Errors=error;
		}

		// Quick acting Attachable<T> interface
		public virtual void Detach()
			{ du=null; }

		public virtual void AttachTo(DataUnit unit)
			{ du=unit; }

		// Kind of tag
		public virtual string Name { get { return name; } }

		// Version required to implement within product..(just stubbing)
		public virtual Version RequiredVersion { get { return new Version(2,3); } }

		// For future compability, even tough obvious
		public bool HasErrors {
			get { return haserror; }
			set { haserror=value;}
		}

		public string Errors {
			get { return err; }
			set { err=value; }
		}

		// Custom XML handling and children overriding
		public override XmlDocument ToXml()
		{
			// Active is written after the base XML and read back by FromXml, so the two must agree
			// on the element name.
			XMLProducer producer=new XMLProducer(guid, typeof(CoreUnitFilter), false);
			producer.EncloseBaseXML(base.ToXml());
			producer.WriteElementString("Active", active.ToString());
			return producer.Close();
		}

		public override void FromXml(XmlDocument xml)
		{
			// A failing base load is reported and skipped so the Active state can still be loaded.
			try { base.FromXml(XMLProducer.ExtractBaseXML(xml)); } catch { Console.WriteLine("Can't load base class XML. Sorry."); }
			try {
				XmlNode node = XMLProducer.RootNode(xml);
				// mandatory stuff
				try { active = bool.Parse(node.SelectSingleNode("Active").InnerText); } catch {}
			} catch {}
		}
	}
}
