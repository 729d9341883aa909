using System;
using System.Xml;

using Jaltavan.Core;
using Jaltavan.Maths;

namespace Jaltavan.Plugins
{
	/// <summary>
	/// A merger node in a control system.
	/// </summary>
	[PluginName("Merger")]
	public class Merger : Atom, IPlugin, NamedItem, SignalReciever, SignalEmitter, FeatureAdaptive, HasPortDependences
	{
		/// <summary>
		/// The merged output signal.
		/// </summary>
		[System.NonSerialized()] protected Signal output;
		/// <summary>
		/// An array describing this merger's input configuration.
		/// </summary>
		protected int[] inputs = {1,1};
		/// <summary>
		/// Makes a new merger with two inputs.
		/// </summary>
		public Merger()
		{

		}

		/// <summary>
		/// Sets the number of ports, keeping the sizes of the existing ports.
		/// </summary>
		/// <param name="ports">The number of ports.</param>
		public void SetPorts(int ports)
		{
			// Zero or a negative count would leave the merger without ports, so the count is
			// replaced by the two-port default after the error is reported.
			if (ports <= 0)
			{
				OnErrorDetected("Impossible number of ports.",
        "The merger component must have one or more ports. A practical minimum is two ports. The number of ports have been set to 2.",
					ErrorAlert.blocker, ErrorReportStyle.dialog);
				ports = 2;
			}

			// One port is allowed and only warned about, because the output is then the input
			// unchanged.
			if (ports == 1)
			{
				OnErrorDetected("Pointless setting.",
				                "Setting the number of ports on a merger to 1 is utterly pointless. The merger component combines "+
				                "signals received on multiple ports into a single one..",
				                ErrorAlert.alert, ErrorReportStyle.dialog);
			}


			// The valid series missing a key port is 1,1,1,1,1,1, ... so we can initialize to this before copying old data to the array.
			int[] new_inputs = new int[ports];
			// Existing port sizes are kept by index, so shrinking drops the trailing ports and
			// growing appends ports of one feature each, e.g. {3,2} resized to 4 becomes
			// {3,2,1,1}.
			for (int i = 0; i < ports; i++)
			{
				if (i < inputs.Length)
				{
					new_inputs[i] = inputs[i];
				}
				else
				{
					new_inputs[i] = 1;
				}
			}
			inputs = new_inputs;
		}

		/// <summary>
		/// Get minimum version required to parse the stored object.
		/// </summary>
		public Version RequiredVersion
		{
			get
			{
				return new Version(1,1);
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
		/// The number of features on each input port.
		/// </summary>
		public int[] Inputs
		{
			get
			{
				return inputs;
			}
			set
			{
				inputs = value;
			}
		}

		/// <summary>
		/// Merges the signals received on all ports into a single output signal.
		/// </summary>
		/// <param name="signal"></param>
		public void SetSignal(params Signal[] signal)
		{
      // Every received signal must have the same column count for the vertical concatenation; the
      // first signal is cloned so the caller's matrix is not modified by the concatenation.
      Matrix m = signal[0].Data;
      Matrix tmp = m.MClone();
      for (int signalindex = 1; signalindex < signal.Length; signalindex++)
			{
        // Rows are stacked in port order, so a later split must use the same order and sizes as
        // Inputs.
        tmp = tmp.Concat(true, signal[signalindex].Data.MClone()); // We add the input vertically...
			}
      output = new Signal(tmp);
		}

		/// <summary>
		/// Fetch the list of signals from the emitter, again described by the sum of the components seen as a single vector...
		/// </summary>
		/// <returns></returns>
		public Signal[] GetSignal()
		{
			Signal[] _output = new Signal[1];
			_output[0]=output;
			return _output;
		}

		/// <summary>
		/// Describes the outbound results.
		/// </summary>
		public int[] Outputs
		{
			set
			{
			}
			// The single output width is the sum of the port sizes, e.g. inputs {3,2,1} give one
			// output of 6.
			get
			{
				// Sum the number of horizontal components...
				int use = 0;
				for (int i = 0; i < inputs.Length; i++)
				{
					use += inputs[i];
				}
				return new int[]{use};
			}
		}

		/// <summary>
		/// Return the XML representation of the current state of the merger.
		/// </summary>
		/// <returns></returns>
		public override XmlDocument ToXml()
		{
			// Create a new XML document and place it in the stream
			XMLProducer p = new XMLProducer(guid, typeof(Merger), true);

			p.EncloseBaseXML(base.ToXml()); // Place the base class in here.

			p.WriteElementString("Inputs", Jaltavan.Maths.Integer.Encode(Inputs, false));

			return p.Close();
		}

		/// <summary>
		/// Restore the inputs from XML.
		/// </summary>
		/// <param name="xml"></param>
		public override void FromXml(XmlDocument xml)
		{
			try
			{
				// A failure to read the base class part is only logged, so the merger's own
				// settings can still load.
				base.FromXml(XMLProducer.ExtractBaseXML(xml));

			}
			catch
			{
				Console.WriteLine("Can't load base class XML. Sorry.");
			}

			bool failed = true;
			try
			{
				XmlNode n = XMLProducer.RootNode(xml);
				try
				{
					// TryParse writes into inputs directly, so a failed parse is followed by
					// SetPorts below to leave a usable port array.
					failed = !Jaltavan.Maths.Integer.TryParse(n.SelectSingleNode("Inputs").InnerText, out inputs);
				}
				catch
				{
					OnErrorDetected("XML Error",
		      "Can't find Inputs in XML. Will set two port with one feature each.",
						ErrorAlert.blocker, ErrorReportStyle.dialog);
					failed = true;
				}
			}
			catch
			{
			}
			// This also covers a missing root node, because failed starts as true and the outer
			// catch leaves it unchanged.
			if (failed)
			{
				SetPorts(2);
			}
		}

    public FeatureDynamics FeatureDynamics
    {
      get
      {
        return Jaltavan.Core.FeatureDynamics.dynonly;
      }
    }

    public PortDependences PortDependences
    {
      get
      {
        return Jaltavan.Core.PortDependences.independent;
      }
    }
	}


}
