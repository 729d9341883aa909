/*
 * Reads delimited text from a local file or a URL and turns it into a numeric signal, optionally
 * split into training and validation parts. FillData drives the work: ReadTextFile fetches the
 * text, and ParseToSignal cuts it into rows and fields with the user-supplied row and column
 * regular expressions, detects a header row, and handles non-numeric fields according to the
 * ExpansionMode. The settings it uses (file name, skipped rows, regexes, validation share and
 * expansion mode) live in fields that ToXml and FromXml persist. FromXml ends by raising
 * NewDataPending so a listener can call FillData again. Most parse failures yield an empty 0×0
 * signal rather than an exception.
 */
using System;
using Jaltavan.Core;
using Jaltavan.Data;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Jaltavan.Maths;
using System.Text;
using System.Runtime.CompilerServices;
using System.Net;
using System.ComponentModel;
using System.Xml;

namespace Jaltavan.Plugins.Data
{
	/// <summary>
	/// A CSV file input provider.
	/// </summary>
	/// <remarks>
	/// The CVS file format features automatic class expansion for string columns.
	/// </remarks>
	public class CVSFile : Atom, InputFormat
	{
		#region InputFormat Members

		/// <summary>
		/// A field counts as numeric when it matches this pattern: an optional sign, digits with at
		/// most one dot (such as "5", ".5" or "5."), and an optional exponent (such as "-1.5e3");
		/// the pattern rejects "", "1,5" and "abc".
		/// </summary>
		Regex validnum = new Regex(@"^[+-]?([0-9]*\.?[0-9]+|[0-9]+\.?[0-9]*)([eE][+-]?[0-9]+)?$", RegexOptions.Compiled);

		internal string filename = "";
		internal int skiprows = 0;
		internal Signal outdata;
		protected bool active = true;
		protected bool autoload = true;
		internal string regxCol = null; //(\s*(\"\")|(\"[^\"]*\")|([^,]*)\s*)(,|$)
		internal string regxRow = null; //(\"\")|((([ ]*[^{0}]*[,{0}]+[ ]*){{{1}}}))
		protected string description = "Reads data from CSV (Comma (Character) Separated Value) text file. Arbitrary character separation is supported as well as custom user regular expressions for parsing. The CSV file format features automatic class expansion for string columns.";
		internal string[] columnNames = null;
		/// <summary>
		/// The share of parsed rows that FillData moves to the validation set; 0.15 also serves as
		/// the fallback in FromXml.
		/// </summary>
		private double valPercent = 0.15;
		internal bool hasheaders = false;
		

		private ExpansionMode expMode = ExpansionMode.Expand;


		public CVSFile()
		{
		}



		/// <summary>
		/// Absolute, well-formed URIs go to ReadRemoteFile; anything else is read as a local path.
		/// A missing file or a read error (printed to the console) yields an empty string, never
		/// null.
		/// </summary>
		public string ReadTextFile(string path)
		{
			if (Uri.IsWellFormedUriString(path, UriKind.Absolute))
			{

				return ReadRemoteFile(path);
			}
			StringBuilder read = new StringBuilder();
			try
			{
				if (File.Exists(path))
				{
					StreamReader sr = new StreamReader(path);
					read.Append(sr.ReadToEnd());
					sr.Close();
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
			return read.ToString();
		}

		/// <summary>
		/// A failed request raises a modal error event and returns whatever was read, normally an
		/// empty string.
		/// </summary>
		private string ReadRemoteFile(string url)
		{
			StringBuilder read = new StringBuilder();
			try
			{
				WebRequest wr = WebRequest.Create(url);
				WebResponse resp = wr.GetResponse();
				TextReader reader = new StreamReader(resp.GetResponseStream());
				read.Append(reader.ReadToEnd());
				reader.Close();
				resp.Close();
			}
			catch
			{
				OnErrorDetected(new Jaltavan.Core.ReportErrorEventArgs("URL", "Url not Found", ErrorAlert.Error, ErrorReportStyle.Modal));
			}
			return read.ToString();
		}

		/// <summary>
		/// Parses a string with regular expressions. To cope with varieties in CVS files we can specify 
		/// regular expression for rows and columns.
		/// </summary>
		/// <param name="inputstring"></param>
		/// <param name="byrow"></param>
		/// <param name="bycolumn"></param>
		/// <param name="maxrows"></param>
		/// <param name="skiprows"></param>
		/// <returns></returns>
		public NamedSignal ParseToSignal(string inputstring, Regex byrow, Regex bycolumn, int maxrows, int skiprows)
		{
			SortedDictionary<int, Dictionary<string, List<int>>> keyTable = new SortedDictionary<int, Dictionary<string, List<int>>>();
			MatchCollection rows;
			try
			{
				rows = byrow.Matches(inputstring);
			}
			catch
			{
				return new NamedSignal(new Matrix(0, 0), new string[0]);
			}
			// A non-positive maxrows means "all rows".
			maxrows = maxrows <= 0 ? rows.Count : maxrows;

			int nrows = rows.Count - skiprows;

			MatchCollection columns;
			int colcount = -1;
			try 
			{
				// The column count is taken from the middle data row, so a ragged first or last
				// line does not set it. Example: 10 rows, skiprows 2, so nrows = 8 and row 2 + 4 =
				// 6 is sampled.
				columns = bycolumn.Matches(rows[skiprows + nrows / 2].Value);
				colcount = columns.Count > 0 ? columns.Count : -1;
			}
			catch
			{
				return new NamedSignal(new Matrix(0, 0), new string[0]);
			}
			if (colcount < 0)
				return new NamedSignal(new Matrix(0, 0), new string[0]);

			string[] names = new string[colcount];
			for (int i = 0; i < names.Length; i++)
			{
				names[i] = "Column" + i;

			}
			try
			{
				columns = bycolumn.Matches(rows[skiprows].Value);
				// Skips leading rows whose field count differs from colcount; if no such row is
				// found, the index runs out of range and the catch returns an empty signal.
				while (columns.Count != colcount)
				{
					columns = bycolumn.Matches(rows[++skiprows].Value);
				}
				// The first full-width row becomes the header when any field is non-numeric, and
				// it is then skipped as data.
				if (!IsNumeric(columns))
				{
					for (int i = 0; i < columns.Count; i++)
					{
						names[i] = columns[i].Value;
					}
					skiprows++;
				}
			}
			catch
			{
				return new NamedSignal(new Matrix(0, 0), new string[0]);
			}
			// maxrows now counts from the start of the text, so the loop below reads up to the
			// requested number of data rows after the skipped ones, capped at the row total.
			maxrows += skiprows;
			maxrows = maxrows > rows.Count ? rows.Count : maxrows;
			Matrix data = new Matrix(maxrows, colcount);
			if (skiprows >= (maxrows))
				throw new ArgumentException("Skiprows must be less than Maxrows", "NamedSignal.skiprows");
			int currow = 0;

			// A fresh GUID string marks, in names, each column that Expand mode will replace; it
			// is chosen so it cannot clash with a real header.
			string stubs = Guid.NewGuid().ToString();
			Dictionary<int, Dictionary<string, int>> colLookup = new Dictionary<int, Dictionary<string, int>>();
			Dictionary<int, int> colcounter = new Dictionary<int, int>();
			List<int> colremove = new List<int>();
			// Rows whose field count differs from the matrix width are ignored and do not advance
			// currow, so data ends up with currow filled rows.
			for (int r = skiprows; r < maxrows; r++)
			{
				try
				{
					columns = bycolumn.Matches(rows[r].Value);
					if (columns.Count == data.Columns)
					{
						for (int c = 0; c < columns.Count; c++)
						{
							if (IsNumeric(columns[c].Value))
							{
								data[currow, c] = double.Parse(columns[c].Value, System.Globalization.CultureInfo.InvariantCulture);
							}
							else
							{

								// Each column numbers its distinct strings in order of first
								// appearance. Example: "red", "blue", "red" become 0, 1, 0.
								if (expMode == ExpansionMode.Enumerate)
								{
									if (!colLookup.ContainsKey(c))
										colLookup[c] = new Dictionary<string, int>();
									if (!colcounter.ContainsKey(c))
										colcounter[c] = 0;
									double value = 0;
									if (colLookup[c].ContainsKey(columns[c].Value))
									{
										value = (double)colLookup[c][columns[c].Value];
									}
									else
									{
										colLookup[c][columns[c].Value] = colcounter[c];
										value = colcounter[c];

										colcounter[c]++;
									}
									data[currow, c] = value;
								}
								// Records, per column and per distinct string, the output rows
								// where it occurs; the column itself is rebuilt later as indicator
								// columns.
								if (expMode == ExpansionMode.Expand)
								{
									if (!keyTable.ContainsKey(c))
									{
										keyTable[c] = new Dictionary<string, List<int>>();
										names[c] = stubs;
									}

									Dictionary<string, List<int>> ktplus = keyTable[c];
									string key = columns[c].Value;
									if (!ktplus.ContainsKey(key))
									{
										ktplus[key] = new List<int>();
									}
									ktplus[key].Add(currow);
									keyTable[c] = ktplus;
								}
								// Only the column index is noted here; the column is dropped after
								// assembly.
								if (expMode == ExpansionMode.Remove)
								{
									if (!colremove.Contains(c))
										colremove.Add(c);
								}
							}
						}
						currow++;
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					return new NamedSignal(new Matrix(0, 0), new string[0]);
				}
			}
			List<NamedSignal> expandedColumns = new List<NamedSignal>();

			// Builds one currow × k indicator block per expanded column, one column per distinct
			// string. Example: "a", "b", "a" gives columns a = 1,0,1 and b = 0,1,0. Rows that held
			// a number in that column get 0 in every indicator.
			foreach (int col in keyTable.Keys)
			{
				Dictionary<string, List<int>> colrows = keyTable[col];

				int colodds = colrows.Keys.Count;
				Matrix expandedDataColumn = new Matrix(currow, colodds);
				string[] expandednames = new string[colodds];
				int expandednr = 0;
				foreach (string key in colrows.Keys)
				{
					List<int> keyrows = colrows[key];
					expandednames[expandednr] = key;

					for (int j = 0; j < keyrows.Count; j++)
					{
						expandedDataColumn[keyrows[j], expandednr] = 1;
					}
					expandednr++;
				}

				expandedColumns.Add(new NamedSignal(expandedDataColumn, expandednames));
			}

			// m is indexed in step with names, so a marked name tells which piece to swap for its
			// indicator block.
			Matrix[] m = data.Split(true, data.Columns);
			{
				List<string> expandednames = new List<string>();

				int expandedtally = 0;
				for (int i = 0; i < names.Length; i++)
				{
					// keyTable lists the expanded columns left to right, the order of the marked
					// names, so each block lands in its own place.
					if (names[i] == stubs)
					{
						NamedSignal ns = expandedColumns[expandedtally++];
						m[i] = ns.Data;
						for (int ii = 0; ii < ns.ColumnDescriptors.Length; ii++)
						{
							// The "C_" prefix marks names built from string values.
							expandednames.Add("C_" + ns.ColumnDescriptors[ii]);
						}

					}
					else
					{
						expandednames.Add(names[i]);
					}
					
				}
				if (m.Length > 1)
				{
					data = Matrix.Concat(true, m);
				}
				else
				{
					data = m[0];
				}
				// In Remove mode keyTable stays empty, so no column has been expanded and the
				// indices in colremove still match the positions in data and expandednames.
				if (expMode == ExpansionMode.Remove)
				{
					data.RemoveColumns(colremove.ToArray());
					List<string> expandednames2 = new List<string>();
					for (int i = 0; i < expandednames.Count; i++)
					{
						if (!colremove.Contains(i))
							expandednames2.Add(expandednames[i]);
					}
					expandednames = expandednames2;
				}
				names = expandednames.ToArray();
				colcount = data.Columns;
				// Fewer rows than allocated were filled, so a new matrix keeps only the leading
				// currow × colcount values.
				if (maxrows > currow)
				{
					double[] tmpdata = new double[currow * colcount];
					Buffer.BlockCopy(data.Data, 0, tmpdata, 0, Buffer.ByteLength(tmpdata));
					data = new Matrix(currow, colcount, tmpdata, false);
				}
				return new NamedSignal(data, names);
			}
		}



		/// <summary>
		/// Returns true for an empty argument list; any field that fails validnum makes the result
		/// false.
		/// </summary>
		private bool IsNumeric(params string[] fields)
		{
			bool ok = true;
			for (int i = 0; i < fields.Length; i++)
				ok = ok && validnum.IsMatch(fields[i]);
			return ok;
		}

		/// <summary>
		/// Same test over regex matches, used for header detection: one non-numeric field marks the
		/// whole row as a header.
		/// </summary>
		private bool IsNumeric(MatchCollection col)
		{
			bool ok = true;
			for (int i = 0; i < col.Count; i++)
				ok = ok && validnum.IsMatch(col[i].Value);
			return ok;
		}

		#endregion

		#region XmlSerializable Members

		/// <summary>
		/// Required version for the CSV file plugin.
		/// </summary>
		public Version RequiredVersion
		{
			get
			{
				return new Version(1, 1);
			}
		}

		public string Name
		{
			get
			{
				return "CSV File";
			}
		}

		public override XmlDocument ToXml()
		{
			// Stores the absolute file name together with a path relative to the solution
			// directory, so FromXml can find the file after the solution is moved.
			XMLProducer xml = new XMLProducer(this.guid, typeof(CVSFile), true);
			xml.WriteStartElement("filename");
			xml.WriteString(filename);
			xml.WriteEndElement();

			xml.WriteElementString("expansion", expMode.ToString());

			string solDir = PathConverter.GetPath("$SOLUTIONDIR$");
			string relpath = PathConverter.EvaluateRelativePath(solDir, filename);
			xml.WriteElementString("relpath", relpath);

			xml.WriteElementString("valpercent", valPercent);
			xml.WriteStartElement("skiprows");
			xml.WriteAttributeString("type", typeof(int).Name);
			xml.WriteString(XmlConvert.ToString(skiprows));
			xml.WriteEndElement();
			xml.WriteStartElement("description");
			xml.WriteAttributeString("type", typeof(string).Name);

			xml.WriteString(description);
			xml.WriteEndElement();

			xml.WriteStartElement("hasheaders");
			xml.WriteAttributeString("type", typeof(bool).Name);
			// The stored flag reflects whether columnNames is set, not the hasheaders field.
			xml.WriteString(XmlConvert.ToString(columnNames != null));
			xml.WriteEndElement();

			xml.WriteStartElement("regexrow");
			xml.WriteCData(regxRow);

			xml.WriteEndElement();
			xml.WriteStartElement("regxcol");
			xml.WriteCData(regxCol);

			xml.WriteEndElement();
			return xml.Close();
		}

		/// <summary>
		/// The filename, skiprows, description and hasheaders nodes are required, and a missing one
		/// throws; the remaining nodes are optional and keep or restore defaults when absent or
		/// malformed.
		/// </summary>
		public override void FromXml(XmlDocument xml)
		{
			XmlNode root = XMLProducer.RootNode(xml);
			filename = root.SelectSingleNode("filename").InnerText;
			skiprows = int.Parse(root.SelectSingleNode("skiprows").InnerText);
			description = root.SelectSingleNode("description").InnerText;
			hasheaders = bool.Parse(root.SelectSingleNode("hasheaders").InnerText);
			try
			{
				string relpath = root.SelectSingleNode("relpath").InnerText;

				// The solution-relative path takes precedence over the stored absolute name, but
				// only when that file exists.
				if (File.Exists(PathConverter.GetPath("$SOLUTIONDIR$") + "\\" + relpath))
					filename = Path.GetFullPath(PathConverter.GetPath("$SOLUTIONDIR$") + "\\" + relpath);
			}
			catch
			{
			}
			try
			{
				valPercent = XmlConvert.ToDouble(root.SelectSingleNode("valpercent").InnerText);
			}
			catch
			{
				valPercent = 0.15;
			}
			try
			{
				XmlNode n = root.SelectSingleNode("expansion");
				// A missing expansion node leaves the current mode unchanged; an unparsable value
				// falls back to Expand.
				if (n != null)
					expMode = (ExpansionMode)Enum.Parse(typeof(ExpansionMode), n.InnerText, true);
			}
			catch
			{
				expMode = ExpansionMode.Expand;
			}
			
			try
			{
				// If regexrow is missing, the exception also skips regxcol, and both keep their
				// previous values.
				regxRow = root.SelectSingleNode("regexrow").InnerText;
				regxCol = root.SelectSingleNode("regxcol").InnerText;
			}
			catch
			{
			}
			// Marks the settings as changed so listeners reload the data with them.
			OnDataPending();
		}



		#endregion


		#region InputFormat Members

		public ExpansionMode ExpMode
		{
			get
			{
				return expMode;
			}
			set
			{
				expMode = value;
			}
		}




		public string[] ColumnNames
		{
			get
			{
				return columnNames;
			}
			set
			{
				columnNames = value;
			}
		}

		public Signal Outdata
		{
			get
			{
				return outdata;
			}
			set
			{
				outdata = value;
			}
		}

		public int Skiprows
		{
			get
			{
				return skiprows;
			}
			set
			{
				skiprows = value;
			}
		}

		public string Filename
		{
			get
			{
				return filename;
			}
			set
			{
				filename = value;
			}
		}

		public string RegxRow
		{
			get
			{
				return regxRow;
			}
			set
			{
				regxRow = value;
			}
		}

		public string RegxCol
		{
			get
			{
				return regxCol;
			}
			set
			{
				regxCol = value;
			}
		}

		public string Description
		{
			get
			{
				return description;
			}
		}

		public double ValPercent
		{
			get
			{
				return valPercent;
			}
			set
			{
				valPercent = value;
			}
		}


		public int PercentAsValidation
		{
			get
			{
				// The share is truncated to a whole percent. Example: 0.157 reads as 15, while 0.29
				// (29 set below; 28.999... in doubles) reads as 29.
				return (int)Math.Round(valPercent * 100, 9);
			}
			set
			{
				if (value < 0 || value > 100)
				{
					throw new ArgumentException("value must be within the range {0:100}. You tried " + value);
				}
				else
				{
					valPercent = (double)value / 100.0;
				}
			}
		}

		#endregion

		#region IInputFormat Members

		/// <summary>
		/// The flag is set before handlers run, and a handler's exception propagates to the caller.
		/// FillData clears the flag only after a successful load.
		/// </summary>
		protected void OnDataPending()
		{
			this.dataPending = true;
			if(NewDataPending != null)
			{
				try
				{
					NewDataPending(this);
				}
				catch
				{
					throw;
				}
			}
		}

		public event SingleEventHandler<InputFormat> NewDataPending;



		bool dataPending = false;
		public bool DataPending
		{
			get
			{
				return dataPending;
			}
		}

		/// <summary>
		/// Parses the whole file (maxrows 0) and fills a three-slot input buffer: slot 0 gets the
		/// training rows, slot 1 the validation rows, and slot 2 stays empty. Any failure reports
		/// an out-of-band error and leaves dataPending set.
		/// </summary>
		public void FillData(DataUnit d)
		{
			try
			{
				string zeestring = ReadTextFile(filename);
				outdata = this.ParseToSignal(zeestring, new Regex(regxRow), new Regex(regxCol), 0, skiprows);
				d.InputBuffer = new Signal[3];
				// The validation row count is truncated. Example: 100 rows × 0.15 gives 15, so the
				// first 85 rows train and the last 15 validate. For 5 rows it gives 0, and all
				// data goes to slot 0 with no validation part.
				int vrows = (int)(outdata.Rows * valPercent);
				if (valPercent > 0.0 && vrows > 0)
				{
					Signal train = outdata.ShallowClone();
					Signal validate = outdata.ShallowClone();
					train.Data = outdata.Data[0, outdata.Rows - vrows, 0, outdata.Columns];
					validate.Data = outdata.Data[outdata.Rows - vrows, vrows, 0, outdata.Columns];

					d.InputBuffer[0] = train;
					d.InputBuffer[1] = validate;
				}
				else
				{
					d.InputBuffer[0] = outdata;
				}
				this.dataPending = false;
			}
			catch (Exception)
			{
				OnErrorDetected("CSV error", "Cannot load CVS file", ErrorAlert.Error, ErrorReportStyle.OutOfBand);
			}
		}

		#endregion

		#region IPlugin Members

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

		public virtual IEnumerable<DataUnit> Dependencies
		{
			get
			{
				return null;
			}
		}

		#endregion

		#region IOFormat Members

		public bool Autoload
		{
			get
			{
				return this.autoload;
			}
			set
			{
				autoload = value;
			}
		}

		#endregion
	}

	/// <summary>
	/// Pairs a column index with a string symbol.
	/// </summary>
	internal class Symbol
	{
		private int column;
		private string symbol = "";

		public Symbol(int column, string symbol)
		{
			this.column = column;
			this.symbol = symbol;
		}
	}

	/// <summary>
	/// Chooses how ParseToSignal treats a non-numeric field in a full-width data row.
	/// </summary>
	public enum ExpansionMode
	{
		/// <summary>
		/// Removes discovered string column
		/// </summary>
		Remove,
		/// <summary>
		/// replaces strings occurences with unique numbers
		/// </summary>
		Enumerate,
		/// <summary>
		/// Expands strings to boolean columns adding 1's in the position of column.
		/// </summary>
		Expand,

	}

	public enum SignalTextFormat
	{
		Delimited,
		ColumnDefined
	}
}
