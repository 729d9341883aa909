/*
 * Imports the rows of an SQL Server query as a numeric signal for a DataUnit. FillData drives the
 * path: ConnectToDB opens the connection, ReadFromSQL fills a DataTable and drops columns of
 * unsupported types, and ExpandSignal turns string columns into numbers per Options. ParseTable
 * then converts dates through the DTConverter and packs everything into a NamedSignal. The result
 * is cached in outdata, split into training and validation parts by ValPercent, then cleared, so
 * each FillData call queries again. ToXml and FromXml persist the connection, query and date
 * settings, with user name and password passed through Cryptic.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Maths;
using System.Data.SqlClient;
using System.Data;
using System.Xml;
using Jaltavan.Util;

namespace Jaltavan.Plugins.Data
{
	/// <summary>
	/// How ExpandSignal treats string columns: drop them, replace each with one 0/1 column per
	/// distinct value, or replace each with one column of value indices.
	/// </summary>
	public enum StringHandle
	{
		Remove,
		Expand,
		Enumerate
	}
	public class SQLFormat : Atom,InputFormat
	{
        
		#region fields
		private string sqlstring = "select * ";
		private Signal  outdata;
		private DataTable  data = new DataTable();
		private bool dataPending = false;
		private bool fullLoad = true;
		private bool parseDates=true;
		/// <summary>
		/// -1 means not yet chosen; ReadFromSQL then picks a default from the row count.
		/// </summary>
		private double valPercent = -1;
		private DTConverter dateConverter;
		private ConversionMode dateMode;

		private SqlConnection con;
		private string server;
		private string uname;
		private string pwd;
		private bool wauth;
		private string dbase;
		private StringHandle options;
		private string key = "ENCRYPTION_KEY_PLACEHOLDER";
		#endregion

		public SQLFormat()
		{
			IDTag = "SQL";
			// By default dates become milliseconds since the Unix epoch.
			dateConverter = new RelativeConverter(new DateTime(1970, 1, 1),TimeInterval.Millisecond );
			DateMode = ConversionMode.Relative;
		}

		#region properties
		public bool ParseDates
		{
			get { return parseDates; }
			set { parseDates = value; }
		}

		public StringHandle Options
		{
			get { return options; }
			set { options = value; }
		}
		
		public ConversionMode DateMode
		{
			get { return dateMode; }
			set { dateMode = value; }
		}

		public DTConverter DateConverter
		{
			get { return dateConverter; }
			set { dateConverter = value; }
		}
		public bool Autoload
		{
			get { return fullLoad; }
			set { fullLoad = value; }
		}
		public double ValPercent
		{
			get { return valPercent; }
			set { valPercent = value; }
		}

		public Signal Outdata
		{
			get { return outdata; }
			set { outdata = value; }
		}
		public string InitialDatabase
		{
			get { return dbase; }
			set { dbase = value; }
		}
		public SqlConnection Connection
		{
			get { return con; }
			set { con = value; }
		}
		public string Server
		{
			get { return server; }
			set { server = value; }
		}
		public string UserID
		{
			get { return uname; }
			set { uname = value; }
		}
		public string Password
		{
			get { return pwd; }
			set { pwd = value; }
		}
		public bool IntegratedAuthentication
		{
			get { return wauth; }
			set { wauth = value; }
		}

		public string SelectString
		{
			get { return sqlstring; }
			set { sqlstring = value; }
		} 
		#endregion

		#region generating data...

		public void ConnectToDB()
		{
			try
			{
				// The connection of an earlier fill is closed before it is replaced.
				if (con != null) con.Dispose();
				con = new SqlConnection(BuildConnectionString());
				con.Open();
			}
			catch (Exception e)
			{
				// The failure is only written to the console and not rethrown; with con null, the
				// following ReadFromSQL fails and FillData's handler reports the error.
				con = null;
				Console.WriteLine(e);
			}
		}

		public string BuildConnectionString()
		{
			SqlConnectionStringBuilder r = new SqlConnectionStringBuilder();
			r.DataSource = server;
			r.IntegratedSecurity = wauth;
			r.UserID = uname;
			r.Password = pwd;
			// Keeps the password out of the connection's ConnectionString once it has been opened.
			r.PersistSecurityInfo = false;
			// Without a database name, the connection opens on master.
			if (string.IsNullOrEmpty(dbase))
				r.InitialCatalog = "master";
			else
				r.InitialCatalog = dbase;
			return r.ConnectionString;
		}

		public DataTable ReadFromSQL(string sqlstr)
		{
			SqlCommand c = new SqlCommand(sqlstr, con);
			SqlDataAdapter adap = new SqlDataAdapter(c);
			DataTable tbl = new DataTable();
			adap.Fill(tbl);
			List<DataColumn> remove = new List<DataColumn>();
			// Columns are gathered first and removed afterwards, because removing from Columns
			// while enumerating it would throw.
			foreach (DataColumn dc in tbl.Columns)
				if (!AcceptableType(dc))
					remove.Add(dc);
			for (int i = 0; i < remove.Count; i++)
				tbl.Columns.Remove(remove[i]);
			remove.Clear();
			// The default is set only once, from the first table read: more than 100 rows gives 15
			// percent for validation, otherwise none, and later reads keep that value.
			if (valPercent == -1)
				valPercent = tbl.Rows.Count > 100 ? 15 : 0;
			return tbl;
		}

		public DataTable ExpandSignal(DataTable dt, StringHandle options)
		{
			List<DataColumn> expand = new List<DataColumn>();
			// String columns are listed before any change because Expand adds and removes columns;
			// replacement columns are appended at the end, so the column order changes.
			foreach (DataColumn dc in dt.Columns)
				if (dc.DataType == typeof(string))
					expand.Add(dc);
			for (int i = 0; i < expand.Count; i++)
				dt = Expand(dt, expand[i], options);
			expand.Clear();
			return dt;
		}

		public NamedSignal ParseTable(DataTable dt)
		{
			List<DataColumn> remove = new List<DataColumn>();
			foreach (DataColumn dc in dt.Columns)
				if (!AcceptableType(dc))
					remove.Add(dc);
			for (int i = 0; i < remove.Count; i++)
				dt.Columns.Remove(remove[i]);
			remove.Clear();

			//replace all dates with converted values...
			//record parsed datevalues for rejoin and renaming of columns...

			Dictionary<DataColumn, int> dateColumns = new Dictionary<DataColumn, int>();
			// Each parsed date column gets a Guid key that ties together its target position,
			// converted values and original name.
			Dictionary<Guid, int> parsedColumns = new Dictionary<Guid, int>();
			Dictionary<Guid, Matrix> parsedData = new Dictionary<Guid, Matrix>();
			Dictionary<Guid, string> parsedColnames = new Dictionary<Guid, string>();

			// Date columns are converted into separate matrices and removed, and each is keyed by
			// its index among the other columns so it can be put back in place later.
			if (parseDates)
			{
				for (int i = 0; i < dt.Columns.Count; i++)
					if (dt.Columns[i].DataType == typeof(DateTime))
						dateColumns[dt.Columns[i]] = i;
				if (dateColumns.Count > 0)
				{
					foreach (DataColumn dc in dateColumns.Keys)
					{
						Matrix m = new Matrix(0, 0);
						for (int i = 0; i < dt.Rows.Count; i++)
						{
							// A NULL date is left at 0, as a NULL number is.
							if (dt.Rows[i][dc] is DBNull)
								continue;
							double[] daTa = dateConverter.Convert((DateTime)dt.Rows[i][dc]);
							// The matrix is sized at the first non-null date, since only then is
							// the converter's output width known; if every value is NULL it stays
							// 0 by 0.
							if (m.Columns == 0)
								m = new Matrix(dt.Rows.Count, daTa.Length);
							for (int n = 0; n < daTa.Length; n++)
							{
								m[i, n] = daTa[n];
							}
						}
						// The position in the table once the date columns are removed: the date
						// columns before this one (each already parsed) no longer count.
						int idx = dateColumns[dc] - parsedColumns.Count;
						// Example: with columns A, D1, B, D2 where D1 and D2 are dates, D1 gets
						// position 1 and D2 gets 3 - 1 = 2 among the remaining A, B. The merge
						// below then places D1 before B and D2 after it, restoring the original
						// order.
						Guid g = Guid.NewGuid();
						parsedColumns[g] = idx;
						parsedData[g] = m;
						parsedColnames[g] = dc.ColumnName;
					}
				}
				foreach (DataColumn dc in dateColumns.Keys)
					dt.Columns.Remove(dc);
			}

			Matrix mt = new Matrix(dt.Rows.Count, dt.Columns.Count);
			string[] colnames = new string[mt.Columns];
			for (int i = 0; i < dt.Rows.Count; i++)
			{
				for (int n = 0; n < dt.Columns.Count; n++)
				{
					object temp = dt.Rows[i][n];
					// Each cell is matched against the numeric types; anything else, DBNull
					// included, stays 0.
					double v = 0;
					if (temp is short)
						v = (short)temp;
					if (temp is int)
						v = (int)temp;
					if (temp is long)
						v = (long)temp;
					if (temp is float)
						v = (float)temp;
					if (temp is double)
						v = (double)temp;
					if (temp is decimal)
						v = (double)(decimal)temp;
					if (temp is bool)
						v = (bool)temp == true ? 1 : 0;
					mt[i, n] = v;
				}
			}
			for (int i = 0; i < dt.Columns.Count; i++)
				colnames[i] = dt.Columns[i].ColumnName;
			NamedSignal outs = new NamedSignal(mt, colnames);

			if (parseDates && parsedData.Count > 0)
			{
				Matrix dat = outs.Data;
				List<Matrix> final = new List<Matrix>();
				List<string> finalNames = new List<string>();
				//if original signal contained dates, insert them...
				for (int n = 0; n <= dat.Columns; n++)
				{
					foreach (Guid g in parsedData.Keys)
						if (n == parsedColumns[g])
						{
							Matrix c = parsedData[g];
							final.Add(c);
							// A converter with several outputs, such as the periodic one, yields
							// names suffixed _1, _2 and so on; a single output keeps the column's
							// own name.
							if (c.Columns > 1)
								for (int cn = 0; cn < c.Columns; cn++)
									finalNames.Add(parsedColnames[g] + "_" + (cn + 1));
							else
								finalNames.Add(parsedColnames[g]);
						}
					// The last round only places date columns that stood after every other column.
					if (n < dat.Columns)
					{
						final.Add(dat[false, n]);
						finalNames.Add(colnames[n]);
					}
				}
				outs.Data = Matrix.Concat(true, final.ToArray());
				outs.ColumnDescriptors = finalNames.ToArray();

			}
			// Decoding undoes the XmlConvert.EncodeName applied in Expand, so names with
			// characters such as spaces read back as the text they came from.
			for (int i = 0; i < outs.ColumnDescriptors.Length; i++)
				outs.ColumnDescriptors[i] = XmlConvert.DecodeName(outs.ColumnDescriptors[i]);
			dt.Dispose();
			// The result is also kept in outdata, which FillData uses as its cache.
			return (NamedSignal)(outdata = outs);
		}

		private string ParseDateTime(DateTime d)
		{
			return "" + (d - new DateTime(1970, 1, 1)).TotalDays;
		}
		private string fsl(int num, int len)
		{
			string a = "";
			for (int i = 0; i < len - num.ToString().Length; i++)
				a += "0";
			return a + num;
		}

		private DataTable Expand(DataTable dt, DataColumn column, StringHandle options)
		{
			// Collects the distinct trimmed cell texts; a NULL cell reads as the empty string
			// through Convert.ToString, so it forms a value of its own.
			Dictionary<string, double> newcolumns = new Dictionary<string, double>();
			//first part, create the expansion table...
			foreach (DataRow dr in dt.Rows)
				newcolumns[Convert.ToString(dr[column]).Trim()] = 1;
			// the three different approaches...
			if (options == StringHandle.Enumerate)
			{
				// Each distinct value gets an index 0, 1, 2, ... in the order the dictionary lists
				// its keys, stored as a double.
				List<string> en = new List<string>();
				foreach (string k in newcolumns.Keys)
					en.Add(k);
				for (int i = 0; i < en.Count; i++)
					newcolumns[en[i]] = i;
				// The new column takes a unique Guid name while the original still exists, then
				// inherits the original name once that is removed; it ends up as the last column.
				string name = Guid.NewGuid().ToString();
				DataColumn newc = new DataColumn(name, typeof(double));
				dt.Columns.Add(newc);
				for (int i = 0; i < dt.Rows.Count; i++)
					dt.Rows[i][newc] = newcolumns[Convert.ToString(dt.Rows[i][column]).Trim()];
				name = column.ColumnName;
				dt.Columns.Remove(column);
				newc.ColumnName = name;
				column.Dispose();
				return dt;
			}
			if (options == StringHandle.Expand)
			{
				//For expanding, each string becomes a new column
				
				foreach (string s in newcolumns.Keys)
				{
					// Each distinct value becomes a column holding 1 where the row's trimmed text
					// equals it and 0 elsewhere; the name is XML-encoded so it stays a valid
					// element name.
					string name = XmlConvert.EncodeName("C_" + s);
					// A value that an earlier string column shares is named after its column too.
					if (dt.Columns.Contains(name))
						name = XmlConvert.EncodeName("C_" + column.ColumnName + "_" + s);
					DataColumn newc = new DataColumn(name, typeof(double));
					newc.Caption = XmlConvert.DecodeName(name);
					dt.Columns.Add(newc);
					for (int r = 0; r < dt.Rows.Count; r++)
					{
						string t = Convert.ToString(dt.Rows[r][column]);
						if (s == t.Trim())
							dt.Rows[r][newc] = 1;
						else
							dt.Rows[r][newc] = 0;
					}
				}
				dt.Columns.Remove(column);
				column.Dispose();
				return dt;
			}

			//if none of the above ... remove it...
			dt.Columns.Remove(column);
			column.Dispose();
			return dt;
		}

		/// <summary>
		/// Columns of any type not in this list are dropped before conversion; DateTime is kept
		/// only while ParseDates is on.
		/// </summary>
		private bool AcceptableType(DataColumn c)
		{
			Type t = c.DataType;
			List<Type> types = new List<Type>();
			types.Add(typeof(short));
			types.Add(typeof(int));
			types.Add(typeof(long));
			types.Add(typeof(float));
			types.Add(typeof(double));
			types.Add(typeof(string));
			types.Add(typeof(decimal));
			if (parseDates)
				types.Add(typeof(DateTime));
			return types.Contains(t);
		}

		#endregion

		#region interface implementations...
		private SingleEventHandler<InputFormat> newDataPending;
		public event SingleEventHandler<InputFormat> NewDataPending
		{
			add { newDataPending += value; }
			remove { newDataPending -= value; }
		}
		#region [Obsolete]
		public bool DataPending
		{
			get { return dataPending; }
		}
		#endregion

		/// <summary>
		/// Sets the pending flag before notifying handlers, and an exception from a handler reaches
		/// the caller.
		/// </summary>
		protected void OnDataPending()
		{
			dataPending = true;
			if (newDataPending != null)
				try { newDataPending(this); }
				catch { throw; }
		}
		/// <summary>
		/// A signal already in outdata is used as is; otherwise the full load runs, and on any
		/// failure the error is reported and d is left untouched.
		/// </summary>
		public void FillData(DataUnit d)
		{
			if (outdata == null)
			{
				try
				{
					ConnectToDB();
					outdata = ParseTable(ExpandSignal(ReadFromSQL(SelectString), options));
				}
				catch (Exception)
				{
					OnErrorDetected("SQL Error", "Could not read from database", ErrorAlert.Error, ErrorReportStyle.Low);
					return;
				}
			}
			d.InputBuffer = new Signal[3];
			// Example: 250 rows at 15 percent give valFrom 37 (37.5 truncated), so the first 213
			// rows train and the last 37 validate; when valFrom is 0 the whole signal goes to slot
			// 0.
			int valFrom = (int)(outdata.Rows * valPercent / 100.0);
			if (valPercent > 0 && valFrom > 0)
			{
				Signal train = outdata.ShallowClone();
				Signal val = outdata.ShallowClone();
				train.Data = outdata.Data[0, outdata.Rows - valFrom, 0, outdata.Columns];
				val.Data = outdata.Data[outdata.Rows - valFrom, valFrom, 0, outdata.Columns];
				d.InputBuffer[0] = train;
				d.InputBuffer[1] = val;
			}
			else
				d.InputBuffer[0] = outdata;
			// Clearing outdata makes the next call load from the database again.
			outdata = null;
			dataPending = false;
		}
		public bool Active
		{
			get { return active; }
			set { active = value; }
		}

		public string Description
		{
			get { return "Reads data from SQL database. You can specify an SQL query string and the data will be imported into a Synapse DataUnit. The SQL database format supports class expansion and enumeration for string columns. It can use classical SQL login or Windows integrated security for accessing the database."; }
		}

		public IEnumerable<DataUnit> Dependencies
		{
			get { return null; }
		}

		public string Name
		{
			get { return "SQL Database"; }
		}

		public Version RequiredVersion
		{
			get { return new Version(3, 0); }
		}

		private bool active = true;

		/// <summary>
		/// The date converter's own XML is embedded raw inside the DateConverter element, with the
		/// mode and ParseDates as attributes, so FromXml can rebuild the matching subclass.
		/// </summary>
		public override System.Xml.XmlDocument ToXml()
		{
			XMLProducer xml = new XMLProducer(guid, typeof(SQLFormat), true);
			xml.WriteStartElement("SQLServer");
			// User name and password are stored through Cryptic with this class's key, and FromXml
			// reverses it with the same key.
			xml.WriteAttributeString("user", Cryptic.EncryptString(UserID, key));
			xml.WriteAttributeString("password", Cryptic.EncryptString(Password, key));
			xml.WriteAttributeString("intauth", XmlConvert.ToString(IntegratedAuthentication));
			xml.WriteString(server);
			xml.WriteEndElement();

			xml.WriteStartElement("Database");
			xml.WriteString(InitialDatabase);
			xml.WriteEndElement();
			
			xml.WriteStartElement("Query");
			xml.WriteString(SelectString);
			xml.WriteEndElement();

			xml.WriteStartElement("StringColumn");
			xml.WriteString(Options.ToString());
			xml.WriteEndElement();

			xml.WriteStartElement("ValidationPercent");
			xml.WriteString(XmlConvert.ToString(valPercent));
			xml.WriteEndElement();

			xml.WriteStartElement("DateConverter");
				xml.WriteAttributeString("mode", dateMode.ToString());
				xml.WriteAttributeString("active",XmlConvert.ToString(ParseDates ));
				xml.WriteRaw(XMLProducer.RootNode(dateConverter.ToXml()).OuterXml);
			xml.WriteEndElement();

			return xml.Close();
		}

		/// <summary>
		/// Date settings and connection settings are read in separate try blocks, so a bad date
		/// section only turns date parsing off and does not stop the connection settings from
		/// loading.
		/// </summary>
		public override void FromXml(XmlDocument xml)
		{
			try
			{
				XmlNode node = XMLProducer.RootNode(xml);
				if (node.SelectSingleNode("DateConverter") != null)
				{
					XmlNode dn = node.SelectSingleNode("DateConverter");
					parseDates = XmlConvert.ToBoolean(dn.Attributes["active"].InnerText);
					if (parseDates)
					{
						GeneralConverter dc=null;
				
						// The mode attribute picks the subclass by name; the interval and
						// reference passed below are overwritten by what FromXml reads from the
						// nested document. A mode matching none of the names leaves the current
						// converter and DateMode as they were.
						string mode=dn.Attributes["mode"].InnerText ;
						if (mode == ConversionMode.Absolute.ToString())
						{
							dc = new AbsoluteConverter(TimeInterval.Millisecond );
							dateMode = ConversionMode.Absolute;
						}
						if (mode == ConversionMode.Direct.ToString())
						{
							dc = new DirectConverter(TimeInterval.Millisecond );
							dateMode = ConversionMode.Direct;
						}
						if (mode == ConversionMode.Periodic.ToString())
						{
							dc = new PeriodicConverter(TimeInterval.Millisecond );
							dateMode = ConversionMode.Periodic;
						}
						if (mode == ConversionMode.Relative.ToString())
						{
							dc = new RelativeConverter(new DateTime(1970,1,1),TimeInterval.Millisecond);
							dateMode = ConversionMode.Relative;
						}
						if (dc != null)
						{
							XmlDocument subdoc = new XmlDocument();
							subdoc.LoadXml(dn.InnerXml);
							dc.FromXml(subdoc);
							DateConverter = dc;
						}
					}
				}
				else
				{
					this.parseDates = false;
				}

			}
			catch
			{
				parseDates = false;
			}

			try
			{
				// Fields are assigned in order, so if an element is missing, those read before it
				// keep their new values and the rest keep their old ones; the exception is
				// discarded.
				XmlNode work = XMLProducer.RootNode(xml);
				server = work.SelectSingleNode("SQLServer").InnerText;
				UserID = work.SelectSingleNode("SQLServer").Attributes["user"].InnerText;
				UserID = Cryptic.DecryptString(UserID, key);
				Password = work.SelectSingleNode("SQLServer").Attributes["password"].InnerText;
				Password = Cryptic.DecryptString(Password, key);
				wauth = XmlConvert.ToBoolean(work.SelectSingleNode("SQLServer").Attributes["intauth"].InnerText);
				InitialDatabase = work.SelectSingleNode("Database").InnerText;
				SelectString = work.SelectSingleNode("Query").InnerText;
				string opts = work.SelectSingleNode("StringColumn").InnerText;
				// A name matching no StringHandle leaves Options unchanged.
				if (opts.ToString() == StringHandle.Remove.ToString())
					options = StringHandle.Remove;
				if (opts.ToString() == StringHandle.Enumerate.ToString())
					options = StringHandle.Enumerate;
				if (opts.ToString() == StringHandle.Expand.ToString())
					options = StringHandle.Expand;
				valPercent = XmlConvert.ToDouble(work.SelectSingleNode("ValidationPercent").InnerText);
			}
			catch (Exception)
			{
			}
			// Marks data as pending without raising NewDataPending.
			dataPending = true;
		}
		#endregion
	}
}
