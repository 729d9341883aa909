using System;
using System.Xml;
using Jaltavan.Data;
using System.Collections.Generic;

namespace Jaltavan.Core
{
	/// <summary>
	/// A context is an object hosting things you need for convenience.
	/// Default setup is a Scale Data Depot and a unit depot.
	/// </summary>
	public class Context : MarshalByRefObject, IDisposable, XmlSerializable, XMLAddable, ErrorReportHub, ErrorReportProvider
	{
		/// <summary>
		/// Stores all the scale data
		/// </summary>
		Jaltavan.Data.ScaleDataDepot scaleDepot;

		/// <summary>
		/// Stores the data units.
		/// </summary>
		private Jaltavan.Data.DataUnitDepot units;

		#region -- Constructors --------------------


		/// <summary>
		/// Setting up a <c>Context</c> with brans new everything.
		/// </summary>
		public Context() : this(null, null) {}


		/// <summary>
		/// Setting up a context with new stuff if there is no old objects specify.
		/// The old objects are reference copies.
		/// </summary>
		/// <param name="s">scale depot</param>
		/// <param name="d">data unit depot</param>
		protected Context(Jaltavan.Data.ScaleDataDepot s, Jaltavan.Data.DataUnitDepot d)
		{
			// A null argument gets a new depot. A passed depot is shared by reference, so Dispose
			// clears it for every other holder too.
			ScaleDepot=s!=null?s:new Jaltavan.Data.ScaleDataDepot();
			// Goes through the setter so the depot's Context is set and its errors are forwarded
			// here.
			DataUnits=d!=null?d:new Jaltavan.Data.DataUnitDepot();
		}

		#endregion

		/// <summary>
		/// Scale depot  &acute; read-only <see cref="ScaleDataDepot">link</see>
		/// </summary>
		public Jaltavan.Data.ScaleDataDepot ScaleDepot
		{
			get { return scaleDepot; }
			internal set { scaleDepot=value; }
		}

		/// <summary>
		/// Data unit depot. &acute; read-only <see cref="DataUnitDepot">link</see>
		/// </summary>
		public Jaltavan.Data.DataUnitDepot DataUnits
		{
			get { return units; }
			internal set
			{
				// Detaches the previous depot, so it no longer forwards its errors here.
				if (units!=null)
					units.ErrorDetected-=this.OnErrorDetected;
				units=value;
				// Dereferences value, so a null depot throws. The constructor never passes null.
				units.Context=this;
				units.ErrorDetected+=this.OnErrorDetected;
			}
		}

		#region -- XML serialisation --------------------

		/// <summary>Nice :) Lets just pass it along</summary>
		public void AddXML(XmlTextWriter x, string tagName, params string[] atrib)
		{
			// Extra attributes are ignored. Both list arguments are passed as null.
			AddXML(x, tagName, (List<string>)null, (List<string>)null);
		}

		/// <summary>
		/// Deserializes an xml object back into a context.
		/// </summary>
		/// <param name="x"><c>XmlNode</c> context </param>
		public void LoadFromNode(XmlNode x)
		{
			XmlNode scaleNode=x.SelectSingleNode("Scale");
			// A missing section leaves that store as it was. A present section replaces its
			// content, since Clear runs before the load.
			if (scaleNode!=null)	//We might not want to bing a scale
			{
				scaleDepot.Clear();
				scaleDepot.LoadFromNode(scaleNode);
			}
				
			XmlNode depotNode=x.SelectSingleNode("Units");
			if (depotNode!=null)
			{
				units.Clear();
				units.LoadFromNode(depotNode);
			}
		}

		/// <summary>
		/// Gets certain fields from the XML object to the context
		/// </summary>
		/// <param name="xml">XML string</param>
		public void LoadFromXMLString(string xml)
		{
			XmlDocument d=new XmlDocument();
			d.LoadXml(xml);
			// LastChild skips a leading XML declaration, so the root element is what gets loaded.
			LoadFromNode(d.LastChild);
		}

		/// <summary>
		/// Writes the scale depot and the data units of this context to the xml writer.
		/// </summary>
		public void AddXML(XmlTextWriter x, string tagName, List<string> used, List<string> dataOk)
		{
			if (tagName!=null)
				x.WriteStartElement(tagName);
			
			scaleDepot.AddXML(x, "Scale");
			units.AddXML(x, "Units", used, dataOk);
			
			if (tagName!=null)
				x.WriteEndElement();
		}

		#endregion

		/// <summary>
		/// Free resources as enforced by <c>IDiposable</c> interface.
		/// </summary>
		public void Dispose()
		{
			units.Clear();
			scaleDepot.Clear();
		}

		public void FromXml(System.Xml.XmlDocument xml)
		{
			try
			{
				XmlNode newWorld=XMLProducer.RootNode(xml);
				// Any failure is passed on to the caller. The scale store may already be replaced
				// when the units load fails.
				LoadFromNode(newWorld);
			}
			catch { throw; }
		}
				
		public XmlDocument ToXml()
		{
			XMLProducer xp=new XMLProducer("", typeof(Context), true);
			// A null tag writes Scale and Units directly under the producer's root.
			this.AddXML(xp, null);
			return xp.Close();
		}

		/// <see cref="ErrorReportProvider.ErrorHub">interface</see>
		public ReportErrorEventHandler ErrorHub
		{
			// A new delegate is built on each call. It compares equal to earlier ones with the
			// same target and method, so it can still be removed.
			get { return new ReportErrorEventHandler(OnErrorDetected); }
		}

		/// <see cref="ErrorReportHub.OnErrorDetected">interface</see>
		public void OnErrorDetected(Object sender, ReportErrorEventArgs arg)
		{
			// An exception from any handler is swallowed, so the reporter is not disturbed.
			// Handlers after the failing one in the list are not called.
			if(ErrorDetected!=null)
			{
				try
				{
					ErrorDetected(sender, arg);
				}
				catch{}
			}
		}

		/// <see cref="ErrorReportHub.ErrorDetected">interface</see>
		public event ReportErrorEventHandler ErrorDetected;

	}
}
