/*
 * Holds the top-level solution: one shared Context, whose data-unit depot is the resource
 * collection, and an ordered list of work areas, both kept in step with the Nexus. The constructor
 * reads the default encryption mode from configuration. It also calls ResetStuff, which routes
 * every error reported to the solution into a fresh Nexus error handler. Each change to work areas
 * or resources raises SolutionChanged with a reason, and FilthMonger turns such events into the
 * Filthy flag. ToXml/FromXml handle plain documents, and ToEncryptedXml/FromEncryptedXml wrap that
 * same XML in encrypted elements. FromXml first closes the current contents, then loads and
 * recalculates data units, rebuilds work areas and links sub-area hooks by GUID.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Text;

using Jaltavan.GLib;
using Jaltavan.GLib.Gui;
using Jaltavan.Data;
using Jaltavan.Settings;
using Jaltavan.Synapse;
using Jaltavan.Util;

namespace Jaltavan.Core
{
	/// <summary>
	/// Top level class of the sigma solution.
	/// </summary>
	public partial class Solution : XmlSerializable, NamedItem, UniqueItem, PropertyFormatted, ErrorReportHub, ErrorReportProvider
	{
		/// <summary>
		/// Raised when an error is reported to the solution.
		/// </summary>
		public event ReportErrorEventHandler ErrorDetected;

		/// <summary>
		/// Delegate that carries information regarding changes in the solution.
		/// </summary>
		public event SomeEventHandler<Solution, SolutionChangedEventArgs> SolutionChanged;



		private string name= "Solution";
		private string filename= "";
		/// <summary>
		/// Work areas in insertion order; the Add and Remove methods keep it free of duplicates,
		/// but the WorkAreas setter can replace it wholesale without any event.
		/// </summary>
		private List<WorkArea> was;
		/// <summary>
		/// Created by ResetStuff and never replaced afterwards; Close disposes it but keeps the
		/// reference.
		/// </summary>
		private Context ctx;
		
		/// <summary>
		/// Only ever set to true inside this file, by FilthMonger handlers; clearing it is left to
		/// callers of the Filthy setter.
		/// </summary>
		private bool filthy=false;
		private DateTime date;
		private string author="";
		/// <summary>
		/// Generated once per object; FromXml reads no GUID, so a loaded solution keeps the one
		/// made here.
		/// </summary>
		private string guid=Guid.NewGuid().ToString();
		/// <summary>
		/// Counter for default names of work areas created without XML; CreateWorkArea resets it to
		/// 0 only when the list is empty at that moment.
		/// </summary>
		private int wanamecount;

		private EncryptionMode encryptionmode;
		/// <summary>
		/// Encryption Mode of solution. Written on serialization, set on deserialization.
		/// Can be used to set default encryption mode.
		/// </summary>
		public EncryptionMode EncryptionKeyMode
		{
			get { return encryptionmode; }
			set { encryptionmode = value; }
		}

		/// <summary>
		/// Is this solution changed and hasnt been saved?
		/// </summary>
		public bool Filthy
		{
			get { return filthy; } set { filthy = value; }
		}

		private Nexus nexus;

		/// <summary>
		/// Log writer handed to the ErrorHandler that ResetStuff creates.
		/// </summary>
		private LogFileWriter lfw;

		/// <summary>
		/// Creates a solution.
		/// </summary>
		/// <param name="nexus">The central monitor for the entire application.</param>
		public Solution(Nexus nexus)
		{
			// Configure runs now and again on every global configuration change, so a later config
			// change overwrites any mode set through EncryptionKeyMode.
			this.Configure();
			ConfigManager.GlobalConfigChanged+= new EmptyEventHandler(Configure);
			this.nexus= nexus;
			// nexus and lfw must be assigned before ResetStuff, which builds the error handler
			// from lfw and installs it on nexus.
			lfw= new LogFileWriter();
			this.ResetStuff();
			this.was= new List<WorkArea>();
			this.name="Solution";
			this.author=Environment.UserName;
		}

		private void Configure()
		{
			// The stored string is compared with each enum name; e.g. "UserKey" selects
			// EncryptionMode.UserKey, a missing parameter falls back to "NoEncryption", and an
			// unrecognised value leaves encryptionmode as it was.
			string code= ConfigManager.GetParam("Synapse_DefaultEncryption",EncryptionMode.NoEncryption.ToString());
			if(code==EncryptionMode.NoEncryption.ToString())
			{
				this.encryptionmode= EncryptionMode.NoEncryption;
			}
			if(code==EncryptionMode.IntegratedKey.ToString())
			{
				this.encryptionmode= EncryptionMode.IntegratedKey;
			}
			if(code==EncryptionMode.UserKey.ToString())
			{
				this.encryptionmode= EncryptionMode.UserKey;
			}
		}

        /// <summary>
        /// Returns all the work areas.
        /// </summary>
        /// <returns>An Array of workareas.</returns>
        public WorkArea[] GetWorkAreas()
        {
            // Returns a copy, so callers can iterate it while work areas are added or removed.
            return was.ToArray();
        }

		/// <summary>
		/// Used to indicate that a change has occured in the solution.
		/// </summary>
		protected void OnSolutionChanged()
		{
			OnSolutionChanged(SolutionChangedReason.Undefined);
		}

		/// <summary>
		/// Used to indicate that a change has occured in the solution.
		/// </summary>
		/// <param name="reason">The reason the event was sent.</param>
		protected void OnSolutionChanged(SolutionChangedReason reason)
		{
			// Exceptions from subscribers are caught and discarded, so a failing handler cannot
			// abort the add, remove or load that raised the event; handlers after it in the
			// invocation list are not called for that raise.
			try
			{
				if(SolutionChanged!=null)
				{
					SolutionChanged(this, new SolutionChangedEventArgs(reason));
				}
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Sieves and finds the correct workarea by its GUID.
		/// </summary>
		/// <param name="GUID">The GUID as from <c>WorkArea.GUID</c></param>
		/// <returns>The workarea or null, if none is found.</returns>
		public WorkArea GetWorkArea(string GUID)
		{
			// Linear scan by string equality; the first match wins and null means no match.
			foreach(WorkArea wa in was)
			{
				if(wa.GUID==GUID)
				{
					return wa;
				}
			}
			return null;
		}

        /// <summary>
        /// Accessor for the datacontainers in the solution.
        /// </summary>
        /// <returns>The dataunit depot that the solution manages</returns>
        public DataUnitDepot GetResources()
        {
            return ctx.DataUnits;
        }
		
		/// <summary>
		/// This is the master ctor for WorkArea's in the solution. Triggers an reset of the currently
		/// viewed workarea and switches to the newly created one. Also controls the naming
		/// conventions for workareas.
		/// </summary>
		/// <param name="xml">An XML description of the workarea, or <c>null</c></param>
		/// <returns>The workarea created.</returns>
        public WorkArea CreateWorkArea(XmlDocument xml)
		{
            // Existing error reports and validation logs are cleared before the new work area is
            // built, so only messages about it remain.
            nexus.ErrorHandler.Nuke();
            nexus.ValidationList.ClearLogs();
			// Every new work area shares the solution's context and starts in structure mode.
			WorkArea wa= new WorkArea(ctx, WorkModes.Structure, xml);
			
			// we're assuming that this is a 'fresh' solution and that the workareas are
			// created sequentially... this is highly error prone.
			if(was.Count==0)
			{
				// Only an empty list resets the counter; after removals, numbers keep counting up
				// rather than being reused.
				wanamecount= 0;
			}
            // Only areas without XML get a generated name and advance the counter; loaded areas
            // keep the name from their XML. Example: on an empty solution two calls give "Work
            // Area 0" and "Work Area 1".
            if (xml == null)
            {
                wa.Structure.Name = "Work Area " + wanamecount++;
            }
			wa.Text= "";

			// The area is attached to the Nexus before it is added, so SolutionChanged subscribers
			// see an already attached area.
			nexus.AttachWorkArea(wa);
			AddWorkArea(wa);
			return wa;
		}
        /// <summary>
        /// This is the master ctor for WorkArea's in the solution. Triggers an reset of the currently
        /// viewed workarea and switches to the newly created one. Also controls the naming
        /// conventions for workareas.
        /// </summary>
        /// <returns>The workarea created.</returns>
        public WorkArea CreateWorkArea()
        {
            return CreateWorkArea(null);
        }
		
		/// <summary>
		/// Adds a workarea to this solution. Will cause all dataviews of this solution to be notified,
		/// effectively showing the workarea in the views, i.e. workspace, treeview etc.
		/// </summary>
		/// <param name="wa">The workarea to add to the solution</param>
		public void AddWorkArea(WorkArea wa)
		{
			// A work area already in the list is ignored and raises no event.
			if(!was.Contains(wa))
			{
				was.Add(wa);
				OnSolutionChanged(SolutionChangedReason.WorkAreaAdded);
			}
		}
		
		/// <summary>
		/// Adds a range of workareas to the solution, effectively showing them in data views.
		/// </summary>
		/// <param name="range">An array of WorkAreas to add to the solution</param>
		public void AddWorkAreaRange(WorkArea[] range)
		{
			// The count before the loop decides whether anything was added, so one WorkAreaAdded
			// event covers the whole range; e.g. three areas of which one is already present raise
			// one event, and all present raise none.
			int S= was.Count;
			foreach(WorkArea a in range)
			{
				if(!was.Contains(a))
				{
					was.Add(a);
				}
			}
			if(S<was.Count)
			{
				OnSolutionChanged(SolutionChangedReason.WorkAreaAdded);
			}
		}
		
		/// <summary>
		/// Removes a workarea from the solution. Will cause data views to be notfied.
		/// </summary>
		/// <param name="wa">The workarea to remove from the solution.</param>
		public void RemoveWorkArea(WorkArea wa)
		{
			if(was.Contains(wa))
			{
				was.Remove(wa);
				OnSolutionChanged(SolutionChangedReason.WorkAreaRemoved);
			}
		}

		/// <summary>
		/// Removes a workarea from the solution. Will cause data views to be notfied.
		/// </summary>
		/// <param name="range">An array of WorkAreas to remove.</param>
		public void RemoveWorkAreaRange(WorkArea[] range)
		{
			// Same counting as in AddWorkAreaRange: one WorkAreaRemoved event if at least one area
			// was removed, none otherwise.
			int S= was.Count;
			foreach(WorkArea a in range)
			{
				if(was.Contains(a))
				{
					was.Remove(a);
				}
			}
			if(S>was.Count)
			{
				OnSolutionChanged(SolutionChangedReason.WorkAreaRemoved);
			}
		}
		
		/// <summary>
		/// Adds an set of data to the resource collection. If the data
		/// object is already there, this method will not add a duplicate.
		/// </summary>
		/// <param name="d">A resource data set</param>
		public void AddResource(DataUnit d)
		{
			// ResourceAdded is raised on every call, whether or not the depot's content changed.
			ctx.DataUnits.Add(d);
			OnSolutionChanged(SolutionChangedReason.ResourceAdded);
		}
		
		/// <summary>
		/// Removes a set of data from the resource collection.
		/// </summary>
		/// <param name="lnk">A resource data set</param>
		public void RemoveResource(DataUnit lnk)
		{
			// ResourceRemoved is raised on every call, whether or not lnk was in the depot.
			ctx.DataUnits.Remove(lnk);
			OnSolutionChanged(SolutionChangedReason.ResourceRemoved);
		}
		
		/// <summary>
		/// Closes this solution.
		/// </summary>
		public void Close()
		{
			// Each area is detached from the Nexus, closed and disposed; the list is cleared only
			// after the loop, since removing inside foreach would break the enumeration.
			foreach(WorkArea wa in was)
			{
				this.nexus.DetachWorkArea(wa);
				wa.Close();
				wa.Dispose();
			}
			
			ctx.Dispose();

			was.Clear();
			IOUtil.DManager.RefreshList();
			OnSolutionChanged(SolutionChangedReason.SolutionClosed);
		}

		/// <summary>
		/// Creates an XML description of this solution.
		/// This includes contained workareas. Workareas contain their structure,
		/// structure contains all components, and components may reference resources,
		/// thus the entire thing is in this XML description,
		/// </summary>
		/// <returns>An XML description of the soltution.</returns>
		public XmlDocument ToXml()
		{
			// The document is written through an XmlTextWriter into memory and then reparsed into
			// the returned XmlDocument.
			XmlDocument ret= new XmlDocument();
			MemoryStream mem= new MemoryStream();
			XmlTextWriter xtr= new XmlTextWriter(mem, Encoding.Default);
			xtr.Formatting= Formatting.Indented;
			xtr.Indentation= 4;
			xtr.WriteStartDocument();
			xtr.WriteStartElement("Solution");
			xtr.WriteAttributeString("Name", name);
			// Date is today's date in the current culture's format, not the date field; FromXml
			// requires the attribute to exist but never reads its value.
			xtr.WriteAttributeString("Date", DateTime.Today.ToString());
			xtr.WriteAttributeString("Author", this.author);
			
			// Resources are written into a Context element, which FromXml hands back to
			// ctx.LoadFromNode.
			ctx.AddXML(xtr, "Context");

            XmlNode tmpxn;
            foreach (WorkArea wa in was)
            {
                xtr.WriteStartElement("WorkArea");
                // Each area gets its own WorkArea wrapper holding the root element of its XML; an
                // area whose XML has no root leaves an empty wrapper, which FromXml skips.
                if ((tmpxn = wa.ToXml().SelectSingleNode("/*")) != null)
                {
                    xtr.WriteRaw(tmpxn.OuterXml);
                }
                xtr.WriteEndElement();
            }
			xtr.WriteEndElement();
			xtr.WriteEndDocument();
			
			xtr.Flush();
			// The writer must be flushed before rewinding, or the stream may lack the last written
			// bytes.
			xtr.BaseStream.Position= 0;
			ret.Load(xtr.BaseStream);
			return ret;
		}

		/// <summary>
		/// Iniitates this solution with information from an XmlDocument.
		/// </summary>
		/// <param name="xml">A valid XmlDocument.</param>
		public void FromXml(XmlDocument xml)
		{
			try
			{
				// Close discards the current work areas and context first, so loading replaces the
				// contents rather than merging with them.
				this.Close();
				// Requires a Solution element with both Name and Date; without one, main is null
				// and the exception that follows is reported by the catch below as a failed load.
				XmlNode main= xml.SelectSingleNode("//Solution[@Name and @Date]");
				name= main.Attributes.GetNamedItem("Name").Value;
				if(main.Attributes.GetNamedItem("Author")!=null)
				{
					author= main.Attributes.GetNamedItem("Author").Value;
				}
				XmlNode DU= main.SelectSingleNode("Context");
                
				// Quiet stays true while units are loaded and recalculated and is reset in finally
				// even when that throws.
				ctx.DataUnits.Quiet= true;
                int i;
                try
                {
                    if (DU != null)
                    {
                        this.ctx.LoadFromNode(DU);
                    }
                    else
                    {
                        OnErrorDetected(this, new ReportErrorEventArgs("Loading","Context not found in project file."));
                    }
                    // Each unit is recalculated on its own; an exception in one is reported as an
                    // error and the loop goes on with the next.
                    for (i = 0; i < this.ctx.DataUnits.Count; i++)
                    {
                        try
                        {
                            if (ctx.DataUnits[i].DataPending)
                            {
                                ctx.DataUnits[i].ReCalc(true);
                            }
                            else
                            {
                                OnErrorDetected(this, new ReportErrorEventArgs("Unit Calculation", "DataUnit '" + ctx.DataUnits[i].Name + "' Has no data Pending."));
                            }
                        }
                        catch
                        {
                            OnErrorDetected(this, new ReportErrorEventArgs("Unit Calculation", "Recalculation of DataUnit '" + ctx.DataUnits[i].Name + "' resulted in error.",ErrorAlert.Error));
                        }
                    }
                }
                finally
                {
				    ctx.DataUnits.Quiet= false;
                }

				// Work areas are built only after all units are recalculated, each through
				// CreateWorkArea from its wrapper's inner XML, which skips default naming.
				XmlNodeList workareaList= main.SelectNodes("WorkArea");
                XmlDocument T;
                foreach (XmlNode X in workareaList)
                {
                    // Empty wrappers, as ToXml writes for areas without a root element, produce no
                    // work area.
                    if (X.HasChildNodes)
                    {
                        T = new XmlDocument();
                        T.LoadXml(X.InnerXml);
                        CreateWorkArea(T);
                    }
                }

				// Second pass once every area exists: each SubAreaHook is pointed at the area
				// whose GUID equals its WantedGUID, or null if none, and then the area's control
				// system is validated.
				foreach(WorkArea wa in was)
				{
					foreach(Atom a in wa.Structure.Components)
					{
						if(a is SubAreaHook)
						{
							((SubAreaHook)a).WorkArea= GetWorkArea(((SubAreaHook)a).WantedGUID);
						}
					}
					wa.Structure.ControlSystem.Validate();
				}

				// Sent only when every step succeeded; on failure the catch reports the error
				// instead and no SolutionLoaded event is raised.
				OnSolutionChanged(SolutionChangedReason.SolutionLoaded);
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e);
				OnErrorDetected(this, new ReportErrorEventArgs("Loading", "Loading of solution failed: " + e.Message, ErrorAlert.Error));
			}
		}
		
		/// <summary>
		/// Creates an XmlDocument of this solution with scrambled data.
		/// </summary>
		/// <param name="key">An encryption key.</param>
		/// <returns>The scrambled XML description.</returns>
		public XmlDocument ToEncryptedXml(string key)
		{
			// Builds a SigmaEnc document with three children: Encryption holds the mode name
			// encrypted with the integrated key, QXY holds a fixed challenge string encrypted with
			// key, and Cryptic holds the InnerXml of ToXml encrypted with key.
			XmlDocument ret= new XmlDocument();
			MemoryStream mem= new MemoryStream();
			XmlTextWriter xtr= new XmlTextWriter(mem, Encoding.Default);
			xtr.Formatting= Formatting.None;
			xtr.Indentation= 0;
			xtr.WriteStartDocument();
			xtr.WriteStartElement("SigmaEnc");
			
			xtr.WriteStartElement("Encryption");
			// Encrypted with the integrated key rather than key, so GetEncryptionMode can read the
			// mode without the user's key.
			xtr.WriteString(Cryptic.EncryptString(encryptionmode.ToString(), "INTEGRATED_KEY_PLACEHOLDER"));
			xtr.WriteEndElement();
			
			// For IntegratedKey mode FromEncryptedXml decrypts the challenge and payload with the
			// integrated key, so key must be that same value for the document to load again.
			xtr.WriteStartElement("QXY");
			xtr.WriteString(Cryptic.EncryptString("BacchusFallusMaximusEst", key));
			xtr.WriteEndElement();

			xtr.WriteStartElement("Cryptic");
			xtr.WriteString(Cryptic.EncryptString(ToXml().InnerXml, key));
			xtr.WriteEndElement();



			xtr.WriteEndElement();
			xtr.WriteEndDocument();
			
			xtr.Flush();
			xtr.BaseStream.Position= 0;
			ret.Load(xtr.BaseStream);
			return ret;
		}

		/// <summary>
		/// Initiates this solution from a scrambled XML description.
		/// </summary>
		/// <param name="doc">An scrambled XmlDocument</param>
		/// <param name="key">An encryption key</param>
		public void FromEncryptedXml(XmlDocument doc, string key)
		{
			// A document without the Encryption element is treated as plain solution XML and
			// loaded directly.
			XmlNode n= doc.SelectSingleNode("//SigmaEnc/Encryption");
			if(n==null)
			{
				FromXml(doc);
				return;
			}
			string res= Cryptic.DecryptString(n.InnerText, key);
			// For IntegratedKey documents the caller's key is replaced by the integrated key
			// before the challenge check.
			if(res==EncryptionMode.IntegratedKey.ToString())
			{
				key="INTEGRATED_KEY_PLACEHOLDER";
			}
            n = doc.SelectSingleNode("//SigmaEnc/QXY");
			// The fixed challenge verifies the key before the payload is decrypted; a mismatch
			// throws ArgumentException, which, unlike errors inside FromXml, is not caught here.
			string challenge= Cryptic.DecryptString(n.InnerText, key);
			if(challenge!="BacchusFallusMaximusEst")
			{
				throw new ArgumentException("Invalid key");
			}
            n = doc.SelectSingleNode("//SigmaEnc/Cryptic");
            
			string xstr= Cryptic.DecryptString(n.InnerText, key);
			XmlDocument xml= new XmlDocument();
			// The decrypted text is parsed and passed to FromXml, which replaces the current
			// contents.
			xml.InnerXml= xstr;
			this.FromXml(xml);
		}

		/// <summary>
		/// Retrieves the encryption key integrated in an XmlDocument.
		/// </summary>
		/// <param name="xml">An XmlDocument with the key.</param>
		/// <returns>An Encryption Mode.</returns>
		internal EncryptionMode GetEncryptionMode(XmlDocument xml)
		{
			// Always decrypts with the integrated key, matching how ToEncryptedXml writes the
			// element; a missing element or unrecognised text yields NoEncryption.
			XmlNode n= xml.SelectSingleNode("//SigmaEnc/Encryption");
			if(n==null)
			{
				return EncryptionMode.NoEncryption;
			}
			string res= Cryptic.DecryptString(n.InnerText, "INTEGRATED_KEY_PLACEHOLDER");
            if (res == EncryptionMode.UserKey.ToString())
            {
                return EncryptionMode.UserKey;
            }
            if (res == EncryptionMode.IntegratedKey.ToString())
            {
                return EncryptionMode.IntegratedKey;
            }
            return EncryptionMode.NoEncryption;
		}

		#region Properties

		/// <summary>
		/// Gets/Sets the filename path associated with this solution
		/// </summary>
		public string FileName { get { return filename; } set { filename= value; } }
		
		/// <summary>
		/// Gets the resources of this solution.
		/// </summary>
		public DataUnitDepot Resources { get { return ctx.DataUnits; } }
		
		/// <summary>
		/// retrieves the work areas in this solution.
		/// </summary>
		public List<WorkArea> WorkAreas { get { return was; } set { was= value; } }
		
		/// <summary>
		/// Gets or sets the author of this solution.
		/// </summary>
		public string Author{ get { return author; } set { author= value; } }

		/// <summary>
		/// See <c>NamedItem.Name</c>
		/// </summary>
		public string Name { get { return name; } set { name= value; } }
		
		/// <summary>
		/// See <c>UniqueItem.GUID</c>
		/// </summary>
		public string GUID{ get { return guid; } }

		#endregion

		/// <summary>
		/// Retrieves a settingsformatted object for use in the property window.
		/// </summary>
		public SettingsFormatted SettingsObject { get { return new SolutionSettings(this); } }

	#region Error Stuff
		/// <summary>
		/// Gets the delegate to hub for error reporting.
		/// </summary>
		public ReportErrorEventHandler ErrorHub
		{
			// Each call returns a new delegate bound to OnErrorDetected, so reporters can forward
			// errors into the solution and on to ErrorDetected subscribers.
			get { return new ReportErrorEventHandler(this.OnErrorDetected); }
		}
		
		/// <summary>
		/// Used by structure to communicate errors.
		/// </summary>
		/// <param name="arg">A ReportErrorEventArgs object.</param>
		/// <param name="sender">The reporter of the error.</param>
		public void OnErrorDetected(object sender, ReportErrorEventArgs arg)
		{
			// An exception from a subscriber is written to standard error instead of propagating,
			// so reporting an error never throws back into the reporter.
			if(this.ErrorDetected!=null)
			{
				try
				{
					ErrorDetected(sender, arg);
				}
				catch(Exception e)
				{
                    System.Console.Error.WriteLine("Error ocurred while delivering message." + arg.ToString() + "\n" + e.ToString());
				}
			}
		}
		#endregion

        /// <summary>
        /// Holds a GUID, an XML document and a list of GUIDs it depends on.
        /// </summary>
        class DUPreloadContainer : IComparable<DUPreloadContainer>
        {
            string guid;
            public string Guid
            {
                get { return guid; }
                set { guid = value; }
            }

            XmlDocument xml = new XmlDocument();
            public XmlDocument Xml
            {
                get { return xml; }
                set { xml = value; }
            }

            List<string> deps = new List<string>();
            public List<string> Dependencies
            {
                get { return deps; }
                set { deps = value; }
            }

            /// <summary>
            /// True when guid is in the dependency list.
            /// </summary>
            public bool this[string guid]
            {
                get
                {
                    return deps.Contains(guid);
                }
            }


            /// <summary>
            /// Returns -1, placing this first, only when other lists this GUID among its
            /// dependencies, 0 for equal GUIDs and 1 otherwise; e.g. if B depends on A,
            /// A.CompareTo(B) is -1 and A precedes B.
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
        }

        /// <summary>
        /// Sets up what the solution reports through and works on: the error handler of the
        /// Nexus, which keeps the reports and writes them to the log file, receives every error
        /// reported to the solution, and a new, empty context, which reports to the solution,
        /// becomes the context of the GUI.
        /// </summary>
        private void ResetStuff()
        {
            nexus.ErrorHandler = new ErrorHandler(lfw);
            // The subscription is added with +=, so every call to this method adds another handler
            // to ErrorDetected.
            ErrorDetected += new ReportErrorEventHandler(nexus.ErrorHandler.HandleReceivedError);
            ctx = new GContext();
            ctx.ErrorDetected += new ReportErrorEventHandler(OnErrorDetected);
            GSysLib.Context = ctx;
        }

        private class GContext : Context
        {

            public GContext() : base(null, new GDataUnitDepot())
            {
            }
        }
	}


	/// <summary>
	/// Provides an interface to the property window for solutions.
	/// </summary>
	public class SolutionSettings : SettingsFormatted
	{
		Solution target;
		SettingsTable settings;

		/// <summary>
		/// ctor.
		/// </summary>
		/// <param name="dad">The object to be formatted for settings.</param>
		public SolutionSettings(Solution dad)
		{
			target=dad;
		}

		/// <summary>
		/// See SettingsFormatted.GetSettings
		/// </summary>
		/// <returns>a settings table relevant for a Solution object</returns>
		public SettingsTable GetSettings()
		{
			// A new table is built on each call; Update is the change handler for all three
			// entries.
			settings= new SettingsTable(new XmlSerializable[]{target});
			
			EventHandler EH= new EventHandler(this.Update);

			settings["Name"]= new FusingPropertySetting(target.Name, "Name of component", "General", EH, true);
			settings["Author"]= new FusingPropertySetting(target.Author, "Author of solution", "General", EH, true);
			// Update has no case for "Encryption", so edits to this entry are not applied to the
			// solution.
			settings["Encryption"]= new FusingPropertySetting(target.EncryptionKeyMode.ToString(), "Encryption mode as defined in the options", "Security", EH, false);
			return settings;
		}
		
		/// <summary>
		/// See SettingsFormatted.Update
		/// </summary>
		/// <param name="sender">The source of the change</param>
		/// <param name="args">property info</param>
		public void Update(object sender, EventArgs args)
		{
			// The cast requires args to be a PropertyValueChangedEventArgs and throws
			// InvalidCastException otherwise; labels are matched against the keys used in
			// GetSettings.
			System.Windows.Forms.PropertyValueChangedEventArgs pv= (System.Windows.Forms.PropertyValueChangedEventArgs)args;
			switch(pv.ChangedItem.Label)
			{
				case "Name":
					target.Name= (string) pv.ChangedItem.Value;
					break;

				case "Author":
					target.Author= (string) pv.ChangedItem.Value;
					break;
			}
		}
	}

	///<summary>
	/// This is an event sent when a solution changes. Carries the reason for the change.
	///</summary>
	public class SolutionChangedEventArgs: EventArgs
	{
		SolutionChangedReason reason;
		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="reason">A reason as to why this solution changed.</param>
		public SolutionChangedEventArgs(SolutionChangedReason reason)
		{
			this.reason= reason;
		}

		/// <summary>
		/// Gets the reason for the event, if any. If no reason is given the 
		/// value will be <c>SolutionChangedReason.Undefined</c>
		/// </summary>
		public SolutionChangedReason Reason { get { return reason; } }
	}
	
	/// <summary>
	/// Class for help with determining if a solution is filthy.
	/// </summary>
    public class FilthMonger{
        /// <summary>
        /// The solution whose Filthy flag every handler below sets to true.
        /// </summary>
        private Solution sol;

        public FilthMonger(Solution s)
        {
            sol = s;
        }

        internal void FilterStack_FiltersChanged(object sender, bool e)
        {
            sol.Filthy = true;
        }

        internal void sview_SettingChanged(Setting p)
        {
            sol.Filthy = true;
        }

        internal void solution_SolutionChanged(Solution sender, SolutionChangedEventArgs e)
        {
            sol.Filthy = true;
        }

        internal void structure_ChangedEvent(Structure sender, StructureChangedEventArgs e)
        {
            // Stays true only while every change is a Validation change; e.g. one Validation and
            // one other change mark the solution filthy, while an empty Info does not.
            bool ERNIE = true;
            foreach (ChangeInfo CI in e.Info)
            {
                ERNIE &= (CI.Change == Structure.Change.Validation);
            }
            if (!ERNIE)
            {
                sol.Filthy = true;
            }
        }

        internal void dataunits_DepotChanged(DataUnitDepot sender, DataUnitDepot.Way e)
        {
            sol.Filthy = true;
        }
    }
}
