using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;

using System.Text;
using System.Globalization;

// Specific
using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Data;

namespace Jaltavan.Plugins.Data
{
	/// <summary>
	/// Writes data to a textfile, with a few formating options.
	/// </summary>
	public class CSVOut:Atom, OutputFormat
	{

		/// <summary>
		/// The values equal the FileMode members so Mode can be cast straight to FileMode when
		/// opening the file.
		/// </summary>
		public enum FMode { CreateNew = FileMode.CreateNew, Create = FileMode.Create, Append = FileMode.Append };
		#region OutputFormat Members

		//Default file settings.
		private string path = ".\\";
		private bool createPath = false;

		private string fileName = "SinkOutput";
		private string ext = "txt";

		private Encoding enc;

		/// <summary>
		/// The directory where the file is to be stored.
		/// </summary>
		public string Path
		{
			get { return path; }
			set { path = value; }
		}

		/// <summary>
		/// Create the directory if it does not exist.
		/// </summary>
		public bool CreatePath
		{
			get { return createPath; }
			set { createPath = value; }
		}

		/// <summary>
		/// Name of the file, excluding extention and directory.
		/// </summary>
		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

		/// <summary>
		/// File extention.
		/// </summary>
		public string Extention
		{
			get { return ext; }
			set { ext = value; }
		}

		/// <summary>
		/// The text encoding used.
		/// </summary>
		public Encoding Encoding
		{
			get
			{
				// Created on first read, so the default is UTF-8 and the getter never returns
				// null.
				if (enc == null)
					return enc = new UTF8Encoding();

				return enc;
			}
			set { enc = value; }
		}


		/// <summary>
		/// The separator character betwen the integer and decimal part of the numbers.
		/// </summary>
		public string DecimalSeparator
		{
			// Writes go into the current numForm object, so assigning NumberFormat later discards
			// the separator set here.
			get { return numForm.NumberDecimalSeparator; }
			set { numForm.NumberDecimalSeparator = value; }
		}

		private string delimiter = ", ";
		/// <summary>
		/// Character (or string) to be used as a column separator in the file.
		/// </summary>
		public string Delimiter
		{
			get { return delimiter; }
			set { delimiter = value; }
		}


		private NumberFormatInfo numForm = new NumberFormatInfo();
		/// <summary>
		/// Fancy formating of decimal numbers.
		/// </summary>
		public NumberFormatInfo NumberFormat
		{
			get { return numForm; }
			set { numForm = value; }
		}

		string formatParam = "{0:R}";
		/// <summary>
		/// Fancy formatting?
		/// </summary>
		public string FormatParameter
		{
			get { return formatParam; }
			set { formatParam = value; }
		}

		/// <summary>
		/// The placeholders are replaced in Write: &lt;%s&gt; signal set, &lt;%r&gt; rows,
		/// &lt;%c&gt; columns, &lt;%t&gt; current time.
		/// </summary>
		private string header = "Synapse - Sink Output. <%s>: <%r> Rows - <%t>";

		/// <summary>
		/// Set the header. Use <%r> for rows, <%c> for columns and<%t> for time. <%s> = signal number.
		/// </summary>
		public string Header
		{
			get { return header; }
			set { header = value; }
		}

		private bool writeHeader = true;
		/// <summary>
		/// Should a header be written? 
		/// </summary>
		public bool WriteHeader
		{
			get { return writeHeader; }
			set { writeHeader = value; }
		}

		private bool writeColHeaders = true;
		/// <summary>
		/// Write columnheaders/descriptors?
		/// </summary>
		public bool WriteColumnHeaders
		{
			get { return writeColHeaders; }
			set { writeColHeaders = value; }
		}

		private bool newHeadersOnly = true;
		/// <summary>
		/// If true, columnheaders only are written at the update when the file is created.
		/// </summary>
		public bool HeadersAtBeginingOfNewFilesOnly
		{
			get { return newHeadersOnly; }
			set { newHeadersOnly = value; }
		}

		/// <summary>
		/// CreateNew = Error if file exists, Create = Allways create, Append = If exists append to end.
		/// </summary>
		public FMode Mode
		{
			get { return mode; }
			set { mode = value; }
		}
		private FMode mode = FMode.Create;


		string lastError;
		public string LastError
		{
			get { return lastError; }
		}

		/// <summary>
		/// Attempts to open file for writing.
		/// </summary>
		/// <returns></returns>
		private FileStream OpenFileStream()
		{
			FileStream retVal;

			// Hold temp results (e.g. filbane).
			string filePath = null;

			try
			{
				// Check that path is valid.
				if (!Directory.Exists(path))
				{
					if (createPath)
					{
						try
						{
							Directory.CreateDirectory(path);
						}
						catch (Exception ce)
						{
							lastError = "Unable to create path '" + path + "'. (" + ce.Message + ")";
							return null;
						}
					}
					else
					{
						lastError = "Path not found: '" + path + "'.";
						return null;
					}
				}
				// Fix path.
				string dir = path;
				// Indexing the last character throws on an empty path; the outer catch turns that
				// into a failed open.
				if (dir[dir.Length - 1] != System.IO.Path.DirectorySeparatorChar)
					dir += System.IO.Path.DirectorySeparatorChar;

				// Find a "unique" filename
				string nr = "";

				// Tries SinkOutput.txt, then SinkOutput1.txt, SinkOutput2.txt and so on until a
				// name is free, so CreateNew never fails on an existing file. The check and the
				// open are separate steps, so a file created in between still makes File.Open
				// throw.
				if (Mode == FMode.CreateNew)
					for (int i = 0; ; i++)
					{
						nr = (i == 0) ? "" : i.ToString();

						if (!File.Exists(dir + fileName + nr + "." + ext))
							break;

					}

				filePath = dir + fileName + nr + "." + ext;

				// FileShare.Read lets other programs read the file while it is being written.
				retVal = File.Open(filePath, (FileMode)Mode, FileAccess.Write, FileShare.Read);

				if (!retVal.CanWrite)
				{
					lastError = "Could not write to file '" + retVal.Name + "'.";
					return null;
				}
			}
			catch (Exception e)
			{
				lastError = filePath == null ? "Error: " + e.Message : "Error opening file for writing. '" + filePath + "'" + e.Message;
				return null;
			}

			return retVal;
		}
		#endregion
		#region Sink Members

		/// <summary>
		/// Returns false if the file cannot be opened or a write fails; the message is in
		/// LastError. Null signals are skipped.
		/// </summary>
		public bool Write(params Signal[] data)
		{
			FileStream f = OpenFileStream();

			if (f == null)
				return false;

			try
			{
				StreamWriter writer = new StreamWriter(f, Encoding);
				string[] cHeader = null;

				int sigCount = 0;


				// Write all the data (in the queue).
				bool update = (mode != FMode.Append);

				for (int i = 0; i < data.Length; i++)
				{
					Signal d = data[i];

					if (d != null)
					{
						if (!newHeadersOnly || update)
						{
							if (writeHeader && (header != null) && (header != ""))
							{
								// The signal index is cast through byte, so indices above 255 wrap
								// before conversion to SetType.
								string txt = header.Replace("<%s>", ((SetType)(byte)i).ToString());
								txt = txt.Replace("<%r>", d.Rows.ToString());
								txt = txt.Replace("<%c>", d.Columns.ToString());
								txt = txt.Replace("<%t>", DateTime.Now.ToString());
								writer.WriteLine(txt);
							}

							if (writeColHeaders)
							{

								// cHeader is not reset between signals, so a signal that is not a
								// NamedSignal reuses the column names of the last named one.
								if (d is NamedSignal)
									cHeader = ((NamedSignal)d).ColumnDescriptors;

								if ((cHeader != null) && (cHeader.Length > 0))
								{
									writer.Write(cHeader[0]);

									for (int h = 1; h < cHeader.Length; h++)
									{
										writer.Write(delimiter);
										writer.Write(cHeader[h]);
									}

									writer.WriteLine();
								}
							}

							// Cleared after the first non-null signal, so with newHeadersOnly set
							// only that signal gets a header block; later signals in the same call
							// write rows only.
							update = false;
						}


						sigCount++;

						Matrix m = d.Data;
						int cols = m.Columns;

						for (int r = 0; r < m.Rows; r++)
						{
							// Matrix data is stored row by row: a 3-column matrix keeps row 2 at
							// data[6..8].
							int iCol = r * cols;
							for (int c = 0; c < cols; c++)
							{
								if (c > 0)
									writer.Write(delimiter);

								// With the default "{0:R}" each value round-trips exactly, and
								// numForm supplies the decimal separator, so a separator of ","
								// gives "1,5".
								writer.Write(string.Format(numForm, formatParam, m.data[iCol + c]));
							}	//col
							writer.WriteLine();
						}	//Row
					} // d not null
				}

				writer.Flush();
				writer.Close();
			}
			catch (Exception e)
			{
				lastError = "Error while writing data to file. " + e.Message;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Unlike the Signal overload, failures here return false without setting LastError.
		/// </summary>
		public bool Write(params Matrix[] data)
		{

			// Open a filestream with file settings.
			FileStream f;

			try
			{
				// Check path.
				if (!Directory.Exists(path))
				{
					if (createPath)
					{
						try
						{
							Directory.CreateDirectory(path);
						}
						catch
						{
							return false;
						}
					}
					else
						return false;
				}

				// Fix path.
				string dir = path;
				if (dir[dir.Length - 1] != System.IO.Path.DirectorySeparatorChar)
					dir += System.IO.Path.DirectorySeparatorChar;

				// Find a "unique" filename
				string nr = "";

				if (Mode == FMode.CreateNew)
					for (int i = 0; ; i++)
					{
						nr = (i == 0) ? "" : i.ToString();

						if (!File.Exists(dir + fileName + nr + "." + ext))
							break;

					}

				f = File.Open(dir + fileName + nr + "." + ext, (FileMode)Mode, FileAccess.Write, FileShare.Read);

				if (!f.CanWrite)
					return false;
			}
			catch
			{
				return false;
			}

			// Setup a filestream to the file.

			try
			{
				StreamWriter writer = new StreamWriter(f, Encoding);

				foreach (Matrix m in data)
				{
					int cols = m.Columns;
					for (int i = 0; i < m.Rows; i++)
					{

						int iCol = i * cols;
						// Unlike the Signal overload, a delimiter follows every value, including
						// the last one in each row, and no headers are written.
						for (int n = 0; n < cols; n++)
						{
							writer.Write(string.Format(numForm, formatParam, m.data[iCol + n]));
							writer.Write(delimiter);
						}
						writer.WriteLine();
					}
				}

				writer.Flush();
				writer.Close();
			}
			catch
			{
				return false; ;
			}

			return true;
		}


		#endregion

		#region ISignalDimensions Members
		public int[] FeatureCount
		{
			set
			{
				//No need for any number of columns.
			}
		}

		#endregion

		#region IPlugin Members

		public bool Active
		{
			get { return true; }
			set { }
		}

		public string Description
		{
			get { return "Writes data to a textfile, with a few formating options."; }
		}

		public IEnumerable<DataUnit> Dependencies
		{
			get { return null; }
		}

		public string Name
		{
			get { return "CSV output"; }
		}

		public Version RequiredVersion
		{
			get { return new Version(3, 0); }
		}
		#endregion
		#region XMLSerializable Members
		// Save.

		public override XmlDocument ToXml()
		{
			XMLProducer xml = new XMLProducer(this.guid, typeof(CSVOut), true);

			xml.EncloseBaseXML(base.ToXml());

			xml.WriteElementString("Path", path);
			xml.WriteElementString("CreatePath", CreatePath.ToString());
			xml.WriteElementString("FileName", FileName);
			xml.WriteElementString("Extention", Extention);
			xml.WriteElementString("DecimalSeparator", DecimalSeparator);
			xml.WriteElementStringCD("Delimiter", Delimiter);
			xml.WriteElementString("Mode", Mode.ToString());

			xml.WriteElementString("WriteHeader", WriteHeader.ToString());
			// EncodeName escapes spaces and symbols so the header survives as element text;
			// FromXml reverses it with DecodeName.
			xml.WriteElementString("Header", XmlConvert.EncodeName(Header));
			xml.WriteElementString("TopHeadersOnly", HeadersAtBeginingOfNewFilesOnly.ToString());
			xml.WriteStartElement("WriteColumnHeaders");
			xml.WriteAttributeString("Write", WriteColumnHeaders.ToString());
			xml.WriteEndElement();

			xml.WriteElementStringCD("FormatParameter", FormatParameter);

			// Figure out what encoding is used.
			if (Encoding is UTF7Encoding)
				xml.WriteElementString("Encoding", "UTF7");
			else if (Encoding is ASCIIEncoding)
				xml.WriteElementString("Encoding", "ASCII");
			else if (Encoding is UnicodeEncoding)
				xml.WriteElementString("Encoding", "UTF16_LE");
			else
				xml.WriteElementString("Encoding", "UTF8");

			return xml.Close();
		}

		// Load
		public override void FromXml(XmlDocument xml)
		{
			try
			{
				base.FromXml(XMLProducer.ExtractBaseXML(xml));
			}
			catch
			{
				Console.WriteLine("Can't load base class XML. Sorry.");
			}

			try
			{
				XmlNode n = XMLProducer.RootNode(xml);

				// Each group has its own catch, so a missing node leaves that group's later
				// settings at their current values without stopping the other groups.
				try
				{
					Path = n.SelectSingleNode("Path").InnerText;
					CreatePath = bool.Parse(n.SelectSingleNode("CreatePath").InnerText);
					FileName = n.SelectSingleNode("FileName").InnerText;
					Extention = n.SelectSingleNode("Extention").InnerText;
					DecimalSeparator = n.SelectSingleNode("DecimalSeparator").InnerText;
					Delimiter = n.SelectSingleNode("Delimiter").InnerText;
					// This assignment chain briefly stores the format string in DecimalSeparator;
					// the next line reloads the saved separator so the stored value wins. Settings
					// saved before FormatParameter existed keep the current format.
					FormatParameter = DecimalSeparator = n.SelectSingleNode("FormatParameter")?.InnerText ?? FormatParameter;
					DecimalSeparator = n.SelectSingleNode("DecimalSeparator").InnerText;
					Mode = XMLProducer.ParseEnum<FMode>(n.SelectSingleNode("Mode").InnerText);
				}
				catch
				{
				}

				try
				{
					WriteHeader = bool.Parse(n["WriteHeader"].InnerText);
					Header = XmlConvert.DecodeName(n["Header"].InnerText);
					XmlNode tmp = n["TopHeadersOnly"];

					if (tmp != null)
						HeadersAtBeginingOfNewFilesOnly = bool.Parse(tmp.InnerText);

					// Stored as an attribute, not element text, to match ToXml.
					writeColHeaders = bool.Parse(n["WriteColumnHeaders"].Attributes["Write"].Value);
				}
				catch
				{
				}

				// 2.1 -> 2.2 conversion.
				try
				{

					// Read again on its own so settings saved before FormatParameter existed still
					// load the rest; if the node is missing, the value loaded above or the default
					// stays.
					FormatParameter = n.SelectSingleNode("FormatParameter").InnerText;
				}
				catch
				{
				}

				// Load encoding.
				try
				{
					string encoding = n.SelectSingleNode("Encoding").InnerText;

					switch (encoding)
					{
						case "UTF7":
							Encoding = Encoding.UTF7;
							break;
						case "UTF16_LE":
							Encoding = Encoding.Unicode;
							break;
						case "ASCII":
							Encoding = Encoding.ASCII;
							break;
						default:
							Encoding = System.Text.Encoding.UTF8;
							break;
					}
				}
				catch (Exception)
				{
				}
			}
			catch
			{
			}
		}
		#endregion
	}
}
