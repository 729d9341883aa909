namespace Jaltavan.GLib {
	using System;
	using System.Drawing;
	using System.Xml;
	using Jaltavan.Core;

	/// <summary>
	/// Like a palette, holds a number of colors a values can be mapped to.
	/// </summary>
	public class ColorMap : XmlSerializable, NamedItem {
		/// <summary>
		/// Slots follow the order filled at the end of the static constructor: Default, Jet, Bone,
		/// TriJet, Hot, FiveJet.
		/// </summary>
		public static ColorMap[] ColorMapList = new ColorMap[6];
		
		/// <summary>
		/// The colors that make up this colormap
		/// </summary>
		private Color[] colors;

		/// <summary>
		/// The name of the map. Just for debugging 
		/// </summary>
		private string name = "Default";

		/// <summary>
		/// Linear gray scale colormap.
		/// </summary>
		public static readonly ColorMap Default;

		/// <summary>
		/// Matlab's "Jet" colormap.
		/// </summary>
		public static readonly ColorMap Jet;

		/// <summary>
		/// Matlab's "Bone" colormap.
		/// </summary>
		public static readonly ColorMap Bone;

		/// <summary>
		/// Improved Jet in blue -> yellow -> red
		/// </summary>
		public static readonly ColorMap TriJet;

		/// <summary>
		/// Dark colors to white (cold point physics)
		/// </summary>
		public static readonly ColorMap Hot;

		/// <summary>
		/// Five colour spectrum.
		/// from blue to red via cyan, green and yellow(magenta removed)
		/// </summary>
		public static readonly ColorMap FiveJet;

		/// <summary>
		/// Initialize to default grayscale color map.
		/// </summary>
		public ColorMap() {
			// Copies the shared Default palette so later edits to this map's colours do not alter
			// Default.
			colors = Default.Colors;
		}

		/// <summary>
		/// Create a ColorMap with the given Colors.
		/// </summary>
		/// <param name="colors"></param>
		public ColorMap(params Color[] colors) {
			this.colors = colors;
		}

		/// <summary>
		/// Parses a colormap from string.
		/// </summary>
		/// <param name="colors"></param>
		public ColorMap(string colors) {
			// Only the colours are taken from the parsed map, so the name stays "Default".
			this.colors = Parse(colors).colors;
		}

		/// <summary>
		/// Parses a colormap from string.
		/// </summary>
		/// <param name="colors"></param>
		/// <param name="name"></param>
		public ColorMap(string colors, string name) {
			this.colors = Parse(colors).colors;
			this.name = name;
		}

		/// <summary>
		/// Gets the colors of this colormap.
		/// </summary>
		public Color[] Colors {
			get {
				// A copy is returned, so changing the returned array leaves the map unchanged.
				return (Color[]) colors.Clone();
			}
			set {
				// The incoming array is copied, so the caller can keep changing its own array
				// without affecting the map.
				colors = (Color[]) value.Clone();
			}
		}

		/// <summary>
		/// Gets the number of colors in this map.
		/// </summary>
		public int Count {
			get {
				return colors.Length;
			}
		}

		/// <summary>
		/// Gets or sets a color in the colormap. 
		/// index % Count is used for keys outside the size of the
		/// array.
		/// </summary>
		public Color this[int index] {
			get {
				// The index wraps by modulo: with 64 colours, index 70 gives colour 6. A negative
				// index keeps its sign under % and throws. An empty map throws
				// DivideByZeroException.
				return colors[index % colors.Length];
			}
			set {
				colors[index % colors.Length] = value;
			}
		}

		/// <summary>
		/// Gets or sets a color at defined place in colormap.
		/// </summary>
		public Color this[double cord] {
			get {
				return this[0];
			}
			set { }
		}

		public string Name {
			get { return name; }
		}

		/// <summary>
		/// Converts a color to hex format.
		/// </summary>
		/// <param name="c"></param>
		/// <returns></returns>
		public static string ToHex(Color c) {
			// ToArgb packs alpha in the top byte, so opaque red gives "ffff0000". Leading zero
			// bytes are dropped, so a fully transparent colour gives fewer than eight digits.
			int val = c.ToArgb();
			// reverse bytes if on a little endian machine
			if(BitConverter.IsLittleEndian) {
				return Convert.ToString(val, 16);
			} else {
				byte[] bytes = BitConverter.GetBytes(val);
				Array.Reverse(bytes);
				val = BitConverter.ToInt32(bytes, 0);
				return Convert.ToString(val, 16);
			}
		}

		/// <summary>
		/// Converts a hex string into a color.
		/// </summary>
		/// <param name="s">A hex string on form "FFFFFFFF"</param>
		/// <returns></returns>
		public static Color FromHex(string s) {
			// Convert.ToInt32 with base 16 accepts an optional "0x" prefix, which the built-in
			// palette strings use. Values above 0x7FFFFFFF come out negative, which FromArgb still
			// reads as the same ARGB bits.
			int val = Convert.ToInt32(s, 16);
			// reverse bytes if on a little endian machine
			if(BitConverter.IsLittleEndian) {
				return Color.FromArgb(val);
			} else {
				byte[] bytes = BitConverter.GetBytes(val);
				Array.Reverse(bytes);
				val = BitConverter.ToInt32(bytes, 0);
				return Color.FromArgb(val);
			}
		}

		/// <summary>
		/// Outputs the colors of the colormap on form "{FFFFFFFF,0000EE00,10MA00F,...}"
		/// </summary>
		/// <returns></returns>
		public override string ToString() {
			// Needs at least one colour. An empty map throws at the final ToHex, because there is
			// no last element.
			System.Text.StringBuilder sb = new 
				System.Text.StringBuilder(colors.Length * 2 + 2);
			
			sb.Append('{');
			for(int i = 0;i < colors.Length - 1;i++) {
				sb.Append(ToHex(colors[i]));
				sb.Append(',');
				sb.Append(' ');
			}
			// The last colour is written outside the loop, so no trailing separator is added.
			sb.Append(ToHex(colors[colors.Length - 1]));
			sb.Append('}');
			return sb.ToString();
		}

		/// <summary>
		/// Parses a string into a colormap.
		/// </summary>
		/// <param name="s">A color map on form "{FFFFFFFF,0000EE00,10MA00F,...}"</param>
		/// <returns></returns>
		public static ColorMap Parse(string s) {
			if(!s.StartsWith("{") || !s.EndsWith("}")) {
				throw new ArgumentException("Invalid string.");
			}

			// Strips only the outer braces. Splitting also on CR and LF, and dropping empty
			// entries, lets multi-line lists parse. "{}" gives an empty map.
			s = s.Substring(1, s.Length - 2);
			string[] values = s.Split(new char[]{',', '\n', '\r'}, StringSplitOptions.RemoveEmptyEntries);

			Color[] cols = new Color[values.Length];

			for(int i = 0;i < values.Length;i++) {
				// Trim removes spaces left after commas, such as those that ToString writes.
				cols[i] = FromHex(values[i].Trim());
			}

			return new ColorMap(cols);
		}

		/// <summary>
		/// Takes a number of uniformly distributed samples from a colour
		/// map.
		/// </summary>
		/// <param name="map">The colormap we wish to sample</param>
		/// <param name="numberOfColours">How many samples we wish to have</param>
		/// <returns>A new ColorMap containing the samples</returns>
		public static ColorMap Sample(ColorMap map, int numberOfColours) {
			// Only down-sampling is allowed. Asking for as many colours as the map holds returns a
			// copy of the colours.
			if(numberOfColours > map.Count) {
				throw new ArgumentOutOfRangeException("numberOfColours > map.Count");
			}

			Color[] cols = new Color[numberOfColours];
			// The step is a fraction, and each index is truncated: 64 colours sampled to 16 gives
			// step 4.0 and indices 0, 4, ..., 60. 64 colours sampled to 10 gives step 6.4 and
			// indices 0, 6, 12, 19, ...
			double sampleSize = (double) map.Count / (double) numberOfColours;

			for(int i = 0;i < cols.Length;i++) {
				// Zero samples returns an empty map. A negative count throws when the array is
				// allocated.
				cols[i] = map[(int) (i * sampleSize)];
			}
			return new ColorMap(cols);
		}

		/// <summary>
		/// Inverts a color.
		/// </summary>
		/// <param name="c"></param>
		/// <returns></returns>
		public static Color Invert(Color c) {
			// Inverts all four bytes and then puts the original alpha back, so only the RGB
			// channels are inverted.
			return Color.FromArgb((int) c.A, Color.FromArgb(~c.ToArgb()));
		}

		/// <summary>
		/// Inverts a color map.
		/// </summary>
		/// <param name="map"></param>
		/// <returns></returns>
		public static ColorMap Invert(ColorMap map) {
			// Colors returns a copy, so inverting it in place leaves the source map untouched.
			Color[] cols = map.Colors;

			for(int i = 0;i < cols.Length;i++) {
				cols[i] = Invert(cols[i]);
			}

			return new ColorMap(cols);
		}

		/// <summary>
		/// Dump settings to XML.
		/// </summary>
		/// <returns></returns>
		public XmlDocument ToXml() {
			XMLProducer xml = new XMLProducer("", typeof(ColorMap), false);
			for(int i = 0;i < colors.Length;i++) {
				xml.WriteStartElement("Color");
				xml.WriteAttributeString("index", i.ToString());
				xml.WriteString(ToHex(colors[i]));
				xml.WriteEndElement();
			}
			return xml.Close();
		}

		/// <summary>
		/// Loads settings from XML.
		/// </summary>
		/// <param name="xml"></param>
		public void FromXml(XmlDocument xml) {
			try {
				XmlNodeList list = XMLProducer.RootNode(xml).ChildNodes;

				// The array is sized by the number of child nodes, and each colour goes to the
				// slot named by its index attribute. An index that is out of range, missing or not
				// a number throws and falls into the catch.
				colors = new Color[list.Count];
				foreach(XmlNode n in list) {
					colors[Int32.Parse(n.Attributes.GetNamedItem("index").Value)] = 
						FromHex(n.InnerText);
				}
			} catch {
				// Any failure replaces the whole map with a copy of Default, so the colours never
				// stay half-loaded.
				colors = Default.Colors;
			}
		}

		/// <summary>
		/// The spectrum maps are parsed from strings written in the same form that Parse accepts.
		/// Each holds 64 colours.
		/// </summary>
		static ColorMap() {
			Jet = new ColorMap(
				"{\r\n0xFF00008F,\r\n0xFF00009F,\r\n0xFF0000AF,\r\n0xFF0000BF,\r\n0xFF0000CF,\r\n0xFF0000DF,\r\n0xFF0000EF,\r\n0xFF0000FF,\r\n0xFF0010FF,\r\n0xFF0020FF,\r\n0xFF0030FF,\r\n0xFF0040FF,\r\n0xFF0050FF,\r\n0xFF0060FF,\r\n0xFF0070FF,\r\n0xFF0080FF,\r\n0xFF008FFF,\r\n0xFF009FFF,\r\n0xFF00AFFF,\r\n0xFF00BFFF,\r\n0xFF00CFFF,\r\n0xFF00DFFF,\r\n0xFF00EFFF,\r\n0xFF00FFFF,\r\n0xFF10FFEF,\r\n0xFF20FFDF,\r\n0xFF30FFCF,\r\n0xFF40FFBF,\r\n0xFF50FFAF,\r\n0xFF60FF9F,\r\n0xFF70FF8F,\r\n0xFF80FF80,\r\n0xFF8FFF70,\r\n0xFF9FFF60,\r\n0xFFAFFF50,\r\n0xFFBFFF40,\r\n0xFFCFFF30,\r\n0xFFDFFF20,\r\n0xFFEFFF10,\r\n0xFFFFFF00,\r\n0xFFFFEF00,\r\n0xFFFFDF00,\r\n0xFFFFCF00,\r\n0xFFFFBF00,\r\n0xFFFFAF00,\r\n0xFFFF9F00,\r\n0xFFFF8F00,\r\n0xFFFF8000,\r\n0xFFFF7000,\r\n0xFFFF6000,\r\n0xFFFF5000,\r\n0xFFFF4000,\r\n0xFFFF3000,\r\n0xFFFF2000,\r\n0xFFFF1000,\r\n0xFFFF0000,\r\n0xFFEF0000,\r\n0xFFDF0000,\r\n0xFFCF0000,\r\n0xFFBF0000,\r\n0xFFAF0000,\r\n0xFF9F0000,\r\n0xFF8F0000,\r\n0xFF800000}", 
				"Jet"); 

			Bone = new ColorMap(
				"{\r\n0xFF000001,\r\n0xFF040406,\r\n0xFF07070B,\r\n0xFF0B0B10,\r\n0xFF0E0E15,\r\n0xFF12121A,\r\n0xFF15151F,\r\n0xFF191923,\r\n0xFF1C1C28,\r\n0xFF20202D,\r\n0xFF232332,\r\n0xFF272737,\r\n0xFF2B2B3C,\r\n0xFF2E2E41,\r\n0xFF323246,\r\n0xFF35354A,\r\n0xFF39394F,\r\n0xFF3C3C54,\r\n0xFF404059,\r\n0xFF43435E,\r\n0xFF474763,\r\n0xFF4A4A68,\r\n0xFF4E4E6C,\r\n0xFF515171,\r\n0xFF555675,\r\n0xFF595B78,\r\n0xFF5C607C,\r\n0xFF606580,\r\n0xFF636A83,\r\n0xFF676F87,\r\n0xFF6A748A,\r\n0xFF6E788E,\r\n0xFF717D91,\r\n0xFF758295,\r\n0xFF788798,\r\n0xFF7C8C9C,\r\n0xFF80919F,\r\n0xFF8396A3,\r\n0xFF879BA6,\r\n0xFF8A9FAA,\r\n0xFF8EA4AE,\r\n0xFF91A9B1,\r\n0xFF95AEB5,\r\n0xFF98B3B8,\r\n0xFF9CB8BC,\r\n0xFF9FBDBF,\r\n0xFFA3C1C3,\r\n0xFFA6C6C6,\r\n0xFFACCACA,\r\n0xFFB2CDCD,\r\n0xFFB7D1D1,\r\n0xFFBDD5D5,\r\n0xFFC2D8D8,\r\n0xFFC8DCDC,\r\n0xFFCDDFDF,\r\n0xFFD3E3E3,\r\n0xFFD8E6E6,\r\n0xFFDEEAEA,\r\n0xFFE3EDED,\r\n0xFFE9F1F1,\r\n0xFFEEF4F4,\r\n0xFFF4F8F8,\r\n0xFFF9FBFB,\r\n0xFFFFFFFF}", 
				"Bone");

			TriJet = new ColorMap(
				"{\r\n0xFF0000D5,\r\n0xFF0D0DDB,\r\n0xFF1A1AE1,\r\n0xFF2727E7,\r\n0xFF3434ED,\r\n0xFF4141F3,\r\n0xFF4E4EF9,\r\n0xFF5B5BFF,\r\n0xFF6262F4,\r\n0xFF6969EA,\r\n0xFF7070DF,\r\n0xFF7676D4,\r\n0xFF7D7DCA,\r\n0xFF8484BF,\r\n0xFF8B8BB5,\r\n0xFF9292AA,\r\n0xFF98989F,\r\n0xFF9F9F95,\r\n0xFFA6A68A,\r\n0xFFADAD80,\r\n0xFFB4B475,\r\n0xFFBBBB6A,\r\n0xFFC1C160,\r\n0xFFC8C855,\r\n0xFFCFCF4A,\r\n0xFFD6D640,\r\n0xFFDDDD35,\r\n0xFFE4E42B,\r\n0xFFEAEA20,\r\n0xFFF1F115,\r\n0xFFF8F80B,\r\n0xFFFFFF00,\r\n0xFFFFF602,\r\n0xFFFFED03,\r\n0xFFFFE405,\r\n0xFFFFDA06,\r\n0xFFFFD108,\r\n0xFFFFC809,\r\n0xFFFFBF0B,\r\n0xFFFFB60C,\r\n0xFFFFAD0E,\r\n0xFFFFA40F,\r\n0xFFFF9B11,\r\n0xFFFF9112,\r\n0xFFFF8814,\r\n0xFFFF7F15,\r\n0xFFFF7617,\r\n0xFFFF6D18,\r\n0xFFFF641A,\r\n0xFFFF5B1B,\r\n0xFFFF521D,\r\n0xFFFF491E,\r\n0xFFFF3F20,\r\n0xFFFF3621,\r\n0xFFFF2D23,\r\n0xFFFF2424,\r\n0xFFF62020,\r\n0xFFED1B1B,\r\n0xFFE41717,\r\n0xFFDB1212,\r\n0xFFD20E0E,\r\n0xFFC90909,\r\n0xFFC00505,\r\n0xFFB70000}", 
				"TriJet");

			Hot = new ColorMap(
				"{\r\n0xFF0B0000,\r\n0xFF150000,\r\n0xFF200000,\r\n0xFF2B0000,\r\n0xFF350000,\r\n0xFF400000,\r\n0xFF4A0000,\r\n0xFF550000,\r\n0xFF600000,\r\n0xFF6A0000,\r\n0xFF750000,\r\n0xFF800000,\r\n0xFF8A0000,\r\n0xFF950000,\r\n0xFF9F0000,\r\n0xFFAA0000,\r\n0xFFB50000,\r\n0xFFBF0000,\r\n0xFFCA0000,\r\n0xFFD40000,\r\n0xFFDF0000,\r\n0xFFEA0000,\r\n0xFFF40000,\r\n0xFFFF0000,\r\n0xFFFF0B00,\r\n0xFFFF1500,\r\n0xFFFF2000,\r\n0xFFFF2B00,\r\n0xFFFF3500,\r\n0xFFFF4000,\r\n0xFFFF4A00,\r\n0xFFFF5500,\r\n0xFFFF6000,\r\n0xFFFF6A00,\r\n0xFFFF7500,\r\n0xFFFF8000,\r\n0xFFFF8A00,\r\n0xFFFF9500,\r\n0xFFFF9F00,\r\n0xFFFFAA00,\r\n0xFFFFB500,\r\n0xFFFFBF00,\r\n0xFFFFCA00,\r\n0xFFFFD400,\r\n0xFFFFDF00,\r\n0xFFFFEA00,\r\n0xFFFFF400,\r\n0xFFFFFF00,\r\n0xFFFFFF10,\r\n0xFFFFFF20,\r\n0xFFFFFF30,\r\n0xFFFFFF40,\r\n0xFFFFFF50,\r\n0xFFFFFF60,\r\n0xFFFFFF70,\r\n0xFFFFFF80,\r\n0xFFFFFF8F,\r\n0xFFFFFF9F,\r\n0xFFFFFFAF,\r\n0xFFFFFFBF,\r\n0xFFFFFFCF,\r\n0xFFFFFFDF,\r\n0xFFFFFFEF,\r\n0xFFFFFFFF}", 
				"Hot");

			FiveJet = new ColorMap(
				"{\r\n0xFF0000FF,\r\n0xFF0011FF,\r\n0xFF0022FF,\r\n0xFF0033FF,\r\n0xFF0044FF,\r\n0xFF0055FF,\r\n0xFF0066FF,\r\n0xFF0077FF,\r\n0xFF0088FF,\r\n0xFF0099FF,\r\n0xFF00AAFF,\r\n0xFF00BBFF,\r\n0xFF00CCFF,\r\n0xFF00DDFF,\r\n0xFF00EEFF,\r\n0xFF00FFFF,\r\n0xFF00FFF7,\r\n0xFF00FFEE,\r\n0xFF00FFE6,\r\n0xFF00FFDD,\r\n0xFF00FFD5,\r\n0xFF00FFCD,\r\n0xFF00FFC4,\r\n0xFF00FFBC,\r\n0xFF00FFB3,\r\n0xFF00FF9A,\r\n0xFF00FF80,\r\n0xFF00FF66,\r\n0xFF00FF4D,\r\n0xFF00FF33,\r\n0xFF00FF1A,\r\n0xFF00FF00,\r\n0xFF18FF00,\r\n0xFF30FF00,\r\n0xFF48FF00,\r\n0xFF60FF00,\r\n0xFF78FF00,\r\n0xFF8FFF00,\r\n0xFFA7FF00,\r\n0xFFBFFF00,\r\n0xFFC7FF00,\r\n0xFFCFFF00,\r\n0xFFD7FF00,\r\n0xFFDFFF00,\r\n0xFFE7FF00,\r\n0xFFEFFF00,\r\n0xFFF7FF00,\r\n0xFFFFFF00,\r\n0xFFFFEF00,\r\n0xFFFFDF00,\r\n0xFFFFCF00,\r\n0xFFFFBF00,\r\n0xFFFFAF00,\r\n0xFFFF9F00,\r\n0xFFFF8F00,\r\n0xFFFF8000,\r\n0xFFFF7000,\r\n0xFFFF6000,\r\n0xFFFF5000,\r\n0xFFFF4000,\r\n0xFFFF3000,\r\n0xFFFF2000,\r\n0xFFFF1000,\r\n0xFFFF0000}", 
				"FiveJet");

			// The default map is special. Here we map the eleven colours in the "Nr" 
			// colour-chain and use them as the default colour-map.
			Color[] def = new Color[11];
			def[0] = ColorChain.Nr(0);
			def[1] = ColorChain.Nr(1);
			def[2] = ColorChain.Nr(2);
			def[3] = ColorChain.Nr(3);
			def[4] = ColorChain.Nr(4);
			def[5] = ColorChain.Nr(5);
			def[6] = ColorChain.Nr(6);
			def[7] = ColorChain.Nr(7);
			def[8] = ColorChain.Nr(8);
			def[9] = ColorChain.Nr(9);
			def[10] = ColorChain.Nr(10);

			// Default is assigned after the other maps. The parameterless constructor reads
			// Default, so it must not run before this line.
			Default = new ColorMap(def);

			// ColorMapList is filled last, after every map it references exists.
			ColorMapList[0] = Default;
			ColorMapList[1] = Jet;
			ColorMapList[2] = Bone;
			ColorMapList[3] = TriJet;
			ColorMapList[4] = Hot;
			ColorMapList[5] = FiveJet;
		}
	}
}
