using System;
using System.Xml;

namespace Jaltavan.Core
{
    /// <summary>
    /// An wrapper for components which might have several update rules.
    /// A box for instance carries atom and an associated update rule for the component,
    /// but it also represent a bp-section when its propagator an update rule is associated.
    /// </summary>
	public partial class Box : XmlSerializable, UniqueItem, NamedItem
	{
		protected Atom comp; //component
		protected Learning.UpdateRule compRule; //component update rule
		protected Learning.Propagator prop;
		protected Learning.UpdateRule propRule;

		public event SomeEventHandler<Box, BoxPart> RuleOrPropSwitch;

		protected void OnRuleOrPropSwitch(BoxPart p)
		{
			if (RuleOrPropSwitch != null)
				RuleOrPropSwitch(this, p);
		}

		public Box(Atom component)
		{
			if (component == null)
				throw new ArgumentNullException();
			// A component-built Box starts with no-update rules and a blocking propagator, so all
			// four parts are set. The other constructors leave all four null.
			comp = component;
			compRule = new Learning.NoUpdateRule();
			prop = new Learning.BlockPropagator();
			propRule = new Learning.NoUpdateRule();
		}

		public Box(XmlDocument xml) { }

		/// <summary>
		/// For loading XML
		/// </summary>
		protected Box() { }

		public Atom Component
		{
			get { return comp; }
			internal set { comp = value; }
		}

		/// <summary>
		/// BackPropagator of choice may (but not always) require an update rule to behave.
		/// In this case the Propagator and the UpdateRule are one and the same.
		/// </summary>
		public Learning.Propagator Propagator
		{
			get { return prop; }
			set 
			{
				if(value == null)
					throw new ArgumentNullException("Propagator", "Propagator must not be null.");

				// Reassigning the same propagator skips detach and attach, but the back rule is
				// still attached again below.
				if ((object)value != prop)
				{
					// The back rule is detached before the old propagator and then attached to the
					// new one below.
					detachPropagator();
					prop = value;
					prop.AttachTo(comp);
				}
				if (propRule != null)
					propRule.AttachTo((Atom)prop);
			}
		}

		private void detachPropagator()
		{
			if (prop != null)
			{
				if(propRule!=null)
					propRule.Detach();
				prop.Detach();
			}
		}

		/// <summary>
		/// UpdateRules are AttachTo:d the component as it may cause structure changes.
		/// </summary>
		public Learning.UpdateRule ForwardUpdate
		{
			get { return compRule; }
			set 
			{
				// A null value is stored as is, and the old rule is not detached.
				compRule = value;
				if(compRule != null && comp != null)
					compRule.AttachTo(comp);
			}
		}

		/// <summary>
		/// Back update may be a propagation corrector or a function that changes the BPData object after it has been set but before the backward step is initiated.
		/// The rule is AttachTo:d its Propagator as Propagators are always Atoms.
		/// </summary>
		public Learning.UpdateRule BackUpdate
		{
			get { return propRule; }
			set
			{
				propRule = value;
				if (propRule != null && prop != null)
					propRule.AttachTo((Atom)prop);
			}
		}

		/// <summary>
		/// Box has the Atoms GUID
		/// </summary>
		public string GUID
		{
			// GUID and Name read from the component, so they throw while comp is null, as after
			// the XML constructor.
			get { return comp.GUID; }
			set { comp.GUID = value; }
		}

		/// <summary>
		/// Implemented for use in collections, returns the hashcode for GUID
		/// </summary>
		public override int GetHashCode()
		{
			// The hash follows GUID, so changing GUID while the Box is in a hashed collection
			// makes it unreachable there.
			return GUID.GetHashCode();
		}

		/// <summary>
		/// Box has the Atoms ID
		/// </summary>
		public string Name
		{
			get { return comp.IDTag; }
			set { comp.IDTag = value; }
		}
	}
}
