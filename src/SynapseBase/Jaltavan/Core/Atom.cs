using System;
using System.Xml;
using System.Reflection;

namespace Jaltavan.Core
{
	/* **********************************
	 *	Atom base class for all basic
	 *	Core components.
	 * ********************************** 
	 */
	public abstract class Atom : System.MarshalByRefObject, Atomic, ErrorReportProvider, UniqueItem, XmlSerializable, Resettable {
		// Level in the object hierarcy
		protected int level;

		/// <summary>
		/// This is the tag printed in error messages until IDTag is set.
		/// </summary>
		private String tagg = " ";
		protected string guid;
		
		#region Component Events
		public event ComponentEventHandler ComponentEvent; // Propagate event from sub component
		#endregion

		#region PropertyChanged events
		public event EventHandler AtomPropertyChanged;
		#endregion General Events

        #region Context Changing Event Definition

        /// <summary>
        /// Context will change. This gives subclasses an opportunity to give components the chance to detach.
        /// </summary>
        protected event EmptyEventHandler ContextAboutToChange;
		/// <summary>
		/// After the context has been changed (server can then attach itself to new context)
		/// </summary>
		protected event SingleEventHandler<Context> ContextChanged;

        #endregion

        #region Guid Changing Event definitions
        protected event EmptyEventHandler GuidAboutToChange;
        protected event SingleEventHandler<string> GuidChanged;
        #endregion

        #region Context
        private Context ctx;

        public Context Context
		{
			get
			{
				return ctx;
			}
			set
			{
				// Assigning the current context again raises neither event.
				if (ctx==value)
					return;
                // This fires while the old context is still set, so handlers can detach from it.
                // ContextChanged then receives the new one.
                OnContextAboutToChange();
                ctx = value;
                OnContextChanged();
            }
		}

		/// <summary>
		/// Context is about to change. Raised when a different context is assigned.
		/// </summary>
		protected virtual void OnContextAboutToChange()
		{
			if (this.ContextAboutToChange!=null) {
				// Handler exceptions are swallowed so the assignment always completes. Subscribers
				// after a throwing one in the invocation list are not called.
				try{
					ContextAboutToChange();
				}
				catch(Exception){}
			}
		}

		/// <summary>
		/// Context has been changed. Raised after a different context has been assigned.
		/// </summary>
		protected virtual void OnContextChanged()
		{
			if (this.ContextChanged!=null) {
				try{
					ContextChanged(this.Context);}
				catch(Exception){}
			}
		}
		#endregion

		#region Guid Methods
		protected virtual void OnGuidAboutToChange()
		{
			if (this.GuidAboutToChange!=null) {
				try{
					GuidAboutToChange();
				}
				catch(Exception){}
			}
		}
		
		/// <summary>
		/// Guid has been changed. Raised after a different guid has been assigned.
		/// </summary>
		protected virtual void OnGuidChanged()
		{
			if (this.GuidChanged!=null) {
				try{
					GuidChanged(this.guid);}
				catch(Exception){}
			}
		}
		#endregion

		#region ErrorReportProvider
		public event ReportErrorEventHandler ErrorDetected;

		public virtual void OnErrorDetected(string errortype, string description, ErrorAlert errorLevel, ErrorReportStyle reportStyle) {
			// A handler that throws does not reach the caller. The failure and the report are
			// written to standard error instead.
			if(ErrorDetected!=null) {
				try {
					ErrorDetected(this,
						    new ReportErrorEventArgs(errortype,description,errorLevel,reportStyle));
				} catch(Exception e) {
					Console.Error.WriteLine("Atom ({0}): Could not deliver error\n -> {1}\ndue to exception: {2}", tagg, 
						    new ReportErrorEventArgs(errortype,description,errorLevel,reportStyle).ToString(),
						    e.ToString());
				}
			}
		}

		/// <summary>
		/// Reports with the default style.
		/// </summary>
		public void OnErrorDetected(string errortype, string description, ErrorAlert errorLevel) {
			OnErrorDetected(errortype, description, errorLevel, ErrorReportStyle.Default);
		}

		/// <summary>
		/// Reports a notice, shown in the error list.
		/// </summary>
		public void OnErrorDetected(string errortype, string description) {
			OnErrorDetected(new ReportErrorEventArgs(errortype, description));
		}

		public virtual void OnErrorDetected(ReportErrorEventArgs arg) {
			if(ErrorDetected!=null) {
				try {
					ErrorDetected(this,arg);
				} catch(Exception e) {
					Console.Error.WriteLine("Atom ({0}): Could not deliver error\n -> {1}\ndue to exception: {2}", tagg, 
						    arg.ToString(), e.ToString());
				}
			}
		}

		/// <summary>
		/// The original sender is passed on, which lets a report from a sub component be forwarded
		/// unchanged.
		/// </summary>
		public virtual void OnErrorDetected(object sender, ReportErrorEventArgs arg) {
			if(ErrorDetected!=null) {
				try {
					ErrorDetected(sender, arg);
				} catch(Exception e) {
					Console.Error.WriteLine("Atom ({0}) sender {3}: Could not deliver error\n -> {1}\ndue to exception: {2}",
						tagg, arg.ToString(), e.ToString(), sender);
				}
			}
		}

		#endregion ErrorReportProvider

		#region Constructors
		/// <summary>
		/// Every atom gets a fresh GUID string at construction, before any context is set.
		/// </summary>
		public Atom() {
			// Add the unique GUID for ensured uniqueness.
			guid = System.Guid.NewGuid().ToString();
		}
		#endregion

		#region properties
		public virtual String IDTag {
			get {return tagg;}
			set {tagg=value;}
		}
		#endregion

		#region methods
		/*
		 * OnFireComponentEvent - this is the process of an atom
		 * responding to an event. Atoms can also propagate events to their
		 * owners if they are members of a component type.
		 */
		public virtual void OnFireComponentEvent(ComponentEventArgs cea) {
			try {
				// Handler exceptions are written to standard output and are not rethrown.
				if(ComponentEvent!=null)
					ComponentEvent(this,cea);
			} catch(Exception e) {
				Console.WriteLine(e);
			}
		}

		public virtual Type GetBaseType() {
			return this.GetType();
		}

		// not overridden in data atom version
		public void OnAtomPropertyChanged()
		{
			// Any exception from a handler is discarded.
			try
			{
				if(AtomPropertyChanged != null)
					AtomPropertyChanged(this,new EventArgs());
			}
			catch{}
		}

		// Default behaviour is to not reset itself
		public virtual void Reset(){}

		// Looks up a property of this instance by name using reflection.
		protected PropertyInfo ReflectProperty(String name) {
			// get a reference to this type's property
			PropertyInfo propInfo = this.GetType().GetProperty(name);
			
			return propInfo;
		}
		#endregion

		#region accessors
		public int Level {
			get {return level;}
		}

		public virtual string GUID {
			get {return guid;}
			set
			{
            	// Assigning the same GUID raises no events. GuidAboutToChange handlers still see
            	// the old value.
            	if (this.guid == value)
                	return;
            	OnGuidAboutToChange();
            	guid = value;
            	OnGuidChanged();
			}
		}
		#endregion

		#region serialization

		public virtual XmlDocument ToXml() {
			// This uses typeof(Atom) rather than GetType(), so a subclass that does not override
			// this exports as Atom.
			return new XMLProducer(guid, typeof(Atom), false).Close();
		}

		public virtual void FromXml(XmlDocument xml) {

		}

		#endregion serialization
	}
}
