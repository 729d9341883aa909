/*
 * Holds an array of signals as an input source for a DataUnit. Assigning Buffer merges the new
 * signals into the stored array according to the mode and then raises NewDataPending. FillData
 * hands the stored signals to a DataUnit and clears the pending flag. ToXml and FromXml round-trip
 * the mode and signals, and FromXml assigns through Buffer, so the merge and the notification run
 * after restoring.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Xml;

using Jaltavan.Core;

namespace Jaltavan.Data
{
	public class SignalArrayFormat : Atom, InputFormat
	{
		Signal[] refUnit;
		bool byref = true, dataPending, active = true;
		string name = "Imported";
		Mode mode;
		SingleEventHandler<InputFormat> bm;

		public enum Mode : byte
		{
			OverWrite = 0,
			Update    = 1,
			// Merges as Update does: only OverWrite replaces the whole buffer.
			Continous = 2
		}

		public SignalArrayFormat()
		{
		}

		public SignalArrayFormat(params NamedSignal[] sigs)
		{
			SignalBuffer = sigs;
		}

		public SignalArrayFormat(params Signal[] sigs)
		{
			Buffer = sigs;
		}

		public Mode SetDataMode
		{
			get
			{
				return mode;
			}
			set
			{
				mode = value;
			}
		}

		public NamedSignal[] SignalBuffer
		{
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException();
				}
				// Copying into a Signal[] matters because a NamedSignal[] held as Signal[] would
				// throw ArrayTypeMismatchException if the merge later stored a plain Signal in it.
				Signal[] sigs = new Signal[value.Length];
				value.CopyTo(sigs, 0);
				Buffer = sigs;
			}
		}

		public Signal[] Buffer
		{
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException();
				}
				// The first assignment or OverWrite mode replaces the stored array outright.
				if (mode == Mode.OverWrite | refUnit == null)
				{
					refUnit = value;
				}
				else if (refUnit.Length <= value.Length)
				{
					// When the new array is at least as long, its null slots inherit the old
					// entries and the caller's array is kept: old [a, b] and new [null, c, d] give
					// [a, c, d].
					for (int i = 0; i < refUnit.Length; i++)
					{
						if (value[i] == null)
						{
							value[i] = refUnit[i];
						}
					}
					refUnit = value;
				}
				else
				{
					// When the new array is shorter, the old array is kept and only non-null new
					// entries overwrite it: old [a, b, c] and new [null, x] give [a, x, c].
					for (int i = 0; i < value.Length; i++)
					{
						if (value[i] != null)
						{					
							refUnit[i] = value[i];
						}
					}
				}
				OnNewDataPending();
			}
		}

		public void OnNewDataPending()
		{
			// The flag is set before handlers run, so a handler that calls FillData leaves it
			// cleared.
			dataPending = true;
			if (bm != null)
			{
				// A handler exception is reported rather than rethrown, and any handlers after it
				// in the multicast list are skipped.
				try
				{
					bm(this);
				}
				catch (Exception err)
				{
					OnErrorDetected(
						"Notification error",
						"An error acurred while event \"NewDataPending\" was fired. " + err.ToString(),
						ErrorAlert.Elevated,
						ErrorReportStyle.Message
					);
				}
			}
		}

		public event SingleEventHandler<InputFormat> NewDataPending
		{
			// Add and remove lock on this instance.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				bm += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				bm -= value;
			}
		}

		public bool DataPending
		{
			get
			{
				return dataPending;
			}
			protected set
			{
				dataPending = value;
			}
		}

		public void FillData(DataUnit d)
		{
			if (refUnit == null)
			{
				return;
			}
			// Null entries stay null in the array given to the DataUnit.
			Signal[] res = new Signal[refUnit.Length];
			for (int i = 0; i < refUnit.Length; i++)
			{
				if(refUnit[i]!=null)
				{
					res[i] = refUnit[i].SClone();
				}
			}
			d.InputBuffer = res;
			dataPending = false;
			// Filling also renames this format after the target unit.
			name = d.Name +" :Imp";
		}

		public bool Active
		{
			get
			{
				return active;
			}
			set
			{
				active = value;
			}
		}

		public string Description
		{
			get { return "SigArray Format"; }
		}

		public virtual IEnumerable<DataUnit> Dependencies
		{
			get { return null; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public override XmlDocument ToXml()
		{
			XMLProducer xp = new XMLProducer(guid, typeof(SignalArrayFormat), true);
			xp.WriteElementString("Mode", mode.ToString());
			if (refUnit != null)
			{
				foreach (Signal s in refUnit)
				{
					// The Named attribute records whether the entry was a NamedSignal. A null
					// entry in the buffer is written as an empty element.
					xp.WriteElementStringRawWithAtrib("Signal", s == null ? "" : s.ToXml().LastChild.OuterXml, new string[]{"Named", (s is NamedSignal).ToString()});
				}
			}
			return xp.Close();
		}

		public override void FromXml(XmlDocument xml)
		{
			byref = false;
			XmlNode node = XMLProducer.RootNode(xml);
			XmlNode temp;

			// If Mode is absent, the current mode stays.
			if ((temp = node["Mode"]) != null)
			{
				mode = (Mode)XMLProducer.ParseEnum<Mode>(temp.InnerText);
			}

			XmlNodeList xl = node.SelectNodes("Signal");
			List<Signal> sigL = new List<Signal>();
			foreach (XmlNode xn in xl)
			{
				// An empty element stands for a null entry, which keeps its position.
				if (!xn.HasChildNodes)
				{
					sigL.Add(null);
					continue;
				}
				XmlDocument dc = new XmlDocument();
				dc.InnerXml = xn.InnerXml;
				// The type comes from the DeclaringType attribute of the signal's root element; if
				// it cannot be resolved or instantiated, a plain Signal is used.
				Type tp = Type.GetType(xn.FirstChild.Attributes["DeclaringType"].Value, false);
				Signal res = null;
				try
				{
					res = (Signal)Activator.CreateInstance(tp ?? typeof(Signal));
				}
				catch 
				{
					res = new Signal();
				}
					try
					{
						res.FromXml(dc);
					}
					catch
					{
						OnErrorDetected("XML Error", "Can not restore Signal from xml.", ErrorAlert.High, ErrorReportStyle.Validation);
						// A signal that fails to parse is stored as null and keeps its position.
						res = null;
					}
				sigL.Add(res);
			}
			// The merge uses the mode just restored, against any signals already held.
			Buffer = sigL.ToArray();
		}

		public bool Autoload
		{
			// The setter ignores its value, so Autoload always reports true.
			get { return true; }
			set { }
		}
	}
}
