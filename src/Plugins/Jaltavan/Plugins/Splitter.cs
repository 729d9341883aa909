using System;
using System.Xml;
using System.Text.RegularExpressions;

using Jaltavan.Core;

namespace Jaltavan.Plugins
{
	/// <summary>
	/// A splitter node in a control system.
	/// </summary>
	[PluginName("Splitter")]
	public class Splitter : Atom, SignalReciever, SignalEmitter
	{
		/// <summary>
		/// The split output signals.
		/// </summary>
		protected Signal[] output;
		/// <summary>
		/// The number of channels.
		/// </summary>
		protected int channels = 1;
		/// <summary>
		/// An array describing this splitter's map configuration.
		/// </summary>
		protected int[] map= {1};
		/// <summary>
		/// Makes a new splitter.
		/// </summary>
		public Splitter()
		{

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
		/// Splitter
		/// </summary>
		public string Name
		{
			get
			{
				return "Splitter";
			}
		}

		/// <summary>
		/// The number of input channels.
		/// </summary>
		public int[] Inputs
		{
			get
			{
				return new int[] {channels};
			}
			set
			{
				// Only the first element of the assigned array is used; the setter expects a
				// non-empty array.
				channels = value[0];
			}
		}

		/// <summary>
		/// Splits the first signal into one signal per column.
		/// </summary>
		/// <param name="signal"></param>
		public void SetSignal(params Signal[] signal)
		{
      // The number of outputs follows the first signal's column count, not the configured
      // channels, so the two can differ.
      output = new Signal[signal[0].Columns];
      for (int i = 0; i < signal[0].Columns; i++)
      {
        output[i] = new Signal(signal[0].Data[false, i]);
      }
		}

		/// <summary>
		/// Fetch the split signals.
		/// </summary>
		/// <returns></returns>
		public Signal[] GetSignal()
		{
      return output;
		}

		/// <summary>
		/// Describes the outbound results.
		/// </summary>
		public int[] Outputs
		{
			set
			{
			}
			// Each channel is reported as one feature wide, matching the one-column signals built
			// in SetSignal.
			get
			{
				int[] retval = new int[channels];
				for (int i = 0; i < retval.Length; i++)
				{
					retval[i] = 1;
				}
				return retval;
			}
		}

    #region Serialization and deserialization
    /// <summary>
		/// Return the XML representation of the current state of the splitter.
		/// </summary>
		/// <returns></returns>
		public override XmlDocument ToXml()
		{
			// Create a new XML document and place it in the stream
			XmlDocument doc = new XmlDocument();
			XmlTextWriter writer = new XmlTextWriter(new System.IO.MemoryStream(), System.Text.Encoding.UTF8);
			writer.Formatting = Formatting.Indented;
			writer.Indentation = 4;
			writer.WriteStartDocument();
			writer.WriteStartElement("object");
			writer.WriteAttributeString("type", this.GetType().FullName);
			writer.WriteStartElement("input");
			String parameters = "";
			for (int i = 0; i < map.Length; i++)
			{
				parameters += ":" + map[i];
			}
			// The map is written as a quoted, colon-prefixed list, e.g. {1,2} becomes "\":1:2\"".
			writer.WriteAttributeString("map", "\""+parameters+"\"");
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Flush();
			writer.BaseStream.Position = 0;
			doc.Load(writer.BaseStream);
			return doc;
		}

		/// <summary>
		/// Restore the map from XML.
		/// </summary>
		/// <param name="xml"></param>
		public override void FromXml(XmlDocument xml)
		{
			try
			{
				// The lookup matches the type attribute against this instance's full type name, so
				// XML written by a subclass is only read back by that same subclass.
				XmlNode	n	=	xml.SelectSingleNode("//object[@type=\""+this.GetType().FullName+"\"]/input");
				if (n.Attributes.GetNamedItem("map") != null)
				{
					// The pattern takes each run of characters that are neither colons nor quotes,
					// so the quoted list above splits back into its numbers.
					Regex r = new Regex("[^:^\"]+");
					MatchCollection mc = r.Matches(n.Attributes.GetNamedItem("map").Value);
          for (int i = 0; i < mc.Count; i++)
					{
						// Values are written into the existing map array, so a stored list longer
						// than map throws and is caught below, leaving the earlier entries already
						// overwritten.
						map[i]=int.Parse(mc[i].Value);
					}
          // The Outputs setter ignores its value, so this assignment does not change the reported
          // outputs.
          Outputs = map;
				}
			}
			catch (Exception E)
			{
				Console.WriteLine("XML Error" + E.Message);
			}
		}
    #endregion
  }
}
