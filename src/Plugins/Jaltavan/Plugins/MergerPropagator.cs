using System;
using System.Xml;

using Jaltavan.Learning;
using Jaltavan.Core;

namespace Jaltavan.Plugins
{
	/// <summary>
	/// Propagates signals backwards through a merger.
	/// </summary>
	[PluginName("VCSMergerPropagator")]
	public class MergerPropagator : BasicPropagator, IPlugin, NamedItem
	{
		/// <summary>
		/// The merger describes how a set of signals are converted into another.
		/// </summary>
		private Merger merger;

		/// <summary>
		/// The signals restored for each input port of the merger.
		/// </summary>
		private Signal[] restored;

		/// <summary>
		/// Default constructor. Do not call directly.
		/// </summary>
		public MergerPropagator()
		{
		}

		/// <summary>
		/// Returns true if the atom is a Merger.
		/// </summary>
		/// <param name="atom"></param>
		/// <param name="cs"></param>
		/// <returns></returns>
		public override bool IsCompatible(Atom atom, ControlSystem cs)
		{
			if (atom is Merger)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// The atom we've been attached to.
		/// </summary>
		override public Atom BaseAtom
		{
			get
			{
				return merger;
			}
		}

		/// <summary>
		/// Store a reference to the merger...
		/// </summary>
		/// <param name="atom">The atom to be attached.</param>
		override public void AttachTo(Atom atom)
		{
			// A null control system is passed because compatibility here depends only on the
			// atom's type.
			if (IsCompatible(atom, null))
			{
				merger = (Merger)atom;
			}
			else
			{
				throw new NotSupportedException("This can't happen.");
			}
		}

		/// <summary>
		/// Detach from the merger. Nothing needs to be released.
		/// </summary>
		override public void Detach()
		{
		}

		/// <summary>
		/// Get the signal to propagate to the previous layer...
		/// </summary>
		/// <returns></returns>
		override public Signal[] GetSignal()
		{
			return restored;
		}

		/// <summary>
		/// Splits the signal into one signal for each input port of the merger.
		/// </summary>
		/// <param name="signal"></param>
		override public void SetSignal(params Signal[] signal)
		{
			Signal s = signal[0];
			// One restored signal is produced per merger port, in the same order the merger
			// concatenated them.
			restored = new Signal[merger.Inputs.Length];
			int at = 0;
			for (int i = 0; i < merger.Inputs.Length; i++)
			{
				// Each port receives the columns picked by getOrder for its size, starting where
				// the previous port's columns end, taken from the incoming signal's data.
				restored[i] = new Signal(s.Data[false,getOrder(at, merger.Inputs[i])]);
				at += merger.Inputs[i];
			}
		}
    /// <summary>
    /// The num column indexes from start on, e.g. start 2 and num 3 give {2,3,4}.
    /// </summary>
    /// <param name="start"></param>
    /// <param name="num"></param>
    /// <returns></returns>
    private int[] getOrder(int start, int num)
    {
      int[] result = new int[num];
      int i = 0;
      while (i < num)
      {
        result[i] = start + i++;
      }
      return result;
    }


    /// <summary>
    /// Version
    /// </summary>
    public Version RequiredVersion
    {
      get
      {
        return new Version(2, 0);
      }
    }

    /// <summary>
    /// Merger
    /// </summary>
    public string Name
    {
      get
      {
        return "Merger";
      }
    }

		/// <summary>
		/// Return an XML representation of this propagator so that it can be instantiated later on.
		/// </summary>
		/// <returns></returns>
		override public XmlDocument ToXml()
		{
			XMLProducer p = new XMLProducer(guid, typeof(MergerPropagator), true);
			p.EncloseBaseXML(base.ToXml());
			return p.Close();
		}

		/// <summary>
		/// Reset contents from an XML description.
		/// </summary>
		/// <param name="xml"></param>
		override public void FromXml(XmlDocument xml)
		{
			try
			{
				// A failure to read the base class part is only logged and otherwise ignored,
				// since this propagator stores nothing else.
				base.FromXml(XMLProducer.ExtractBaseXML(xml));
			}
			catch
			{
				Console.WriteLine("Can't load base class XML. Sorry.");
			}
		}
	}
}
