using System;
using System.Collections.Generic;
using Jaltavan.Core;
using System.Xml;

namespace Jaltavan.Data
{
	/// <summary>
	/// Forwards DataUnit.NewDataPending and DataUnit.DataPending references from the target DataUnit.
	/// Making sure InputFormats attachd to this instead of a DataUnit are recalculated always.
	/// when DataUnit.ReCalc is initiated using this format.
	/// </summary>
	public class SentinellFormat : Atom, InputFormat
	{
		DataUnit target;
		SingleEventHandler<InputFormat> newDataPendingHandlers;

		public SentinellFormat()
		{ }

		public SentinellFormat(DataUnit target)
		{
			Target = target;
		}

		public DataUnit Target
		{
			get { return target; }
			set
			{
				// An early return for the current target keeps the handler from being subscribed
				// twice.
				if (value == target) return;
				if (target != null) target.NewDataPending -= OnNewDataPending;
				target = value;
				if (target != null) target.NewDataPending += OnNewDataPending;
			}
		}

		public event SingleEventHandler<InputFormat> NewDataPending
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { newDataPendingHandlers += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { newDataPendingHandlers -= value; }
		}

		protected void OnNewDataPending(DataUnit p)
		{
			// Forwards with this format as the sender. Handler exceptions are swallowed.
			if (newDataPendingHandlers != null)
			{
				try { newDataPendingHandlers(this); }
				catch { }
			}
		}

		/// <summary>
		/// Returns true of false depending upon if the SourceUnit has got new data pending since the last FillData which also fetched the new data.
		/// This is always just a reflection of the DataPending attribute of the source DataUnit.
		/// </summary>
		public bool DataPending
		{
			get
			{
				// With no target, nothing counts as pending.
				return (target == null) ? false : target.DataPending;
			}
		}

		/// <summary>
		/// Calls the ReCalc function of the current source DataUnit to fetch new InputBuffer's
		/// without filling the destination DataUnit.
		/// </summary>
		public void FillData(DataUnit d)
		{
			// Only the target recalculates; d is never written.
			if (target == null) return;
			target.ReCalc(true);
		}

		public bool Autoload
		{
			get { return true; }
			set { throw new Exception("The method or operation is not implemented."); }
		}

		public bool Active
		{
			get { throw new Exception("The method or operation is not implemented."); }
			set { }
		}

		public string Description
		{
			get { return "Forwards DataPending and NewDataPending events from the target DataUnit. On FillData It doesn't actually fill anything, instead it performes a full recalculation of the target DataUnit."; }
		}

		public IEnumerable<DataUnit> Dependencies
		{
			get { return null; }
		}

		public string Name
		{
			get { return "Sentinell Format"; }
		}

		public override void FromXml(XmlDocument xml)
		{
			// Base load failures are only logged, and base state stays as is.
			try { base.FromXml(XMLProducer.ExtractBaseXML(xml)); }
			catch { Console.WriteLine("Can't load base class XML. Sorry."); }
		}

		public override XmlDocument ToXml()
		{
			// Only the base state is saved, so Target must be set again after loading.
			XMLProducer x = new XMLProducer(guid, typeof(SentinellFormat), true);
			x.EncloseBaseXML(base.ToXml());
			return x.Close();
		}
	}
}
