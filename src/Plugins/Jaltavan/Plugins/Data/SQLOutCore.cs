/*
 * Writes numeric matrices into a SQL Server table with SqlBulkCopy, and keeps the connection
 * settings and helper operations that the rest of the plugin uses. Server, database, credentials,
 * destination table and an SQL text live in fields. GetConnectionString turns those fields into a
 * pooled connection string, and Write, TestConnection, CreateDatabase, CreateTable and Run all
 * build on it. Write wraps each Matrix in the nested MatrixReader, which shows the rows one by one
 * as an IDataReader, and sends them inside one transaction per call. ToXml and FromXml save and
 * restore the settings, passing user and password through Cryptic with a key derived from the id
 * constant.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Data;
using System.Xml;
using Jaltavan.Util;
using System.Xml.XPath;

namespace Jaltavan.Plugins.Data
{
    /// <summary>
    /// The settings fields below are shared by the write path, the SQL helpers and XML persistence,
    /// so changing a property affects the next call to any of them.
    /// </summary>
    public class SQLOutCore : Atom, IPlugin, OutputFormat, FeatureCountCraver
    {

        #region SQL settings
        /// <summary>
        /// ToXml and FromXml derive the Cryptic key from this value in the same way, so both
        /// derivations and the constant must stay in step for saved credentials to load back.
        /// </summary>
        protected const string id = "eefb0956-6a82-4646-8a5f-92eaf25af34d";
        /// <summary>
        /// Cached connection reused across Write calls; conString holds the connection string it
        /// was built from, so Write can tell when the settings have changed.
        /// </summary>
        System.Data.SqlClient.SqlConnection con = null;
        string conString = null;
        /// <summary>
        /// Null means no explicit table was set, and the Destination getter then builds a default
        /// name from IDTag.
        /// </summary>
        string destination = null;
        /// <summary>
        /// Kept as null rather than an empty string; the SQLStoreCommand property converts between
        /// the two.
        /// </summary>
        String sqlstring = null;


        bool active = true;
        String server = "localhost";
        String dbase = "master";
        string uname = "";
        string pwd = "";
        /// <summary>
        /// When true the connection string uses integrated security and leaves out uname and pwd.
        /// </summary>
        bool wauth = true;
        /// <summary>
        /// TestConnection compares only FeatureCount[0] with the column count of the destination
        /// table; the default expects one column.
        /// </summary>
        int[] features = new int[] { 1 };
        /// <summary>
        /// Characters removed from IDTag when the default Destination name is built; the
        /// constructor adds the space character to this set.
        /// </summary>
        char[] prn = System.IO.Path.GetInvalidFileNameChars();
        public SQLOutCore()
        {
            // Grows the array by one slot and stores a space in it, so spaces are stripped along
            // with the invalid file name characters.
            Array.Resize<char>(ref prn, prn.Length + 1);
            prn[prn.Length - 1] = (char)' ';
        }
        #endregion

        #region Properties
        public string Database
        {
            get
            {
                return dbase;
            }
            set
            {
                dbase = value;
            }
        }
        public string Server
        {
            get
            {
                return server;
            }
            set
            {
                server = value;
            }
        }
        public string UserID
        {
            get
            {
                return uname;
            }
            set
            {
                uname = value;
            }
        }
        public string Password
        {
            get
            {
                return pwd;
            }
            set
            {
                pwd = value;
            }
        }
        public bool IntegratedAuthentication
        {
            get
            {
                return wauth;
            }
            set
            {
                wauth = value;
            }
        }
        public String SQLStoreCommand
        {
            // Returns an empty string while no command is stored, so callers never see null.
            get { if (sqlstring != null) return sqlstring; return ""; }
            set
            {
                // Trims the value, and a value that is empty or only whitespace is stored as null;
                // a null value itself cannot be passed because Trim is called on it.
                sqlstring = value.Trim();
                if (sqlstring == "")
                    sqlstring = null;
            }
        }
        public String Destination
        {

            // Without an explicit destination, IDTag is split on the characters in prn and
            // rejoined. For example, "My Node/1" becomes "Syn_MyNode1".
            get { if (destination == null) return "Syn_" + String.Join("", IDTag.Split(prn, StringSplitOptions.RemoveEmptyEntries)).Trim(); return destination; }
            // Same trimming rule as SQLStoreCommand, so setting an empty or blank name goes back
            // to the IDTag-based default.
            set { destination = value.Trim(); if (destination == "") destination = null; }
        }

        public string LastError
        {
            get { return null; }
        }
        #endregion

        /// <summary>
        /// Passes each non-null signal's Data to the Matrix overload, and each of those calls
        /// commits its own transaction. The loop stops at the first failure, and signals already
        /// written stay committed. An empty array returns true.
        /// </summary>
        public bool Write(params Signal[] data)
        {
            for (int i = 0; i < data.Length; i++)
                if (data[i] != null)
                    if (!Write(data[i].Data))
                        return false;
            return true;
        }
        public bool Write(params Matrix[] data)
        {
            // A connection is made at the first write, and again when the settings give another
            // connection string.
            string current = GetConnectionString();
            // A null conString on the first call, or changed settings, makes the strings differ
            // and a new connection is created; otherwise the cached one is reused.
            if (conString != current)
                con = new System.Data.SqlClient.SqlConnection(conString = current);
            // Write closes the connection after each successful commit, so later calls normally
            // find it Closed and reopen it here. Any other non-open state is closed first so that
            // Open can succeed.
            if (con.State != System.Data.ConnectionState.Open)
            {
                if (con.State != System.Data.ConnectionState.Closed)
                    con.Close();
                con.Open();
            }
            #region SQL
            #region Bulk copy
            // All matrices of this call go through one transaction, so they are committed or
            // rolled back together.
            System.Data.SqlClient.SqlTransaction transaction = con.BeginTransaction("Synapse SQL Out");


            // Binding the bulk copy to the transaction lets the Rollback in the catch block undo
            // rows already sent.
            using (System.Data.SqlClient.SqlBulkCopy destBulkcopy = new System.Data.SqlClient.SqlBulkCopy(con, System.Data.SqlClient.SqlBulkCopyOptions.Default, transaction))
            {
                destBulkcopy.DestinationTableName = Destination;
                // Rows go to the server in batches of 200, all still inside the one transaction.
                destBulkcopy.BatchSize = 200;
                try
                {
                    // With no column mappings, SqlBulkCopy maps source columns to table columns by
                    // ordinal. A matrix's column count therefore has to fit the table layout,
                    // which TestConnection checks against FeatureCount.
                    foreach (Matrix m in data)
                        destBulkcopy.WriteToServer(new MatrixReader(m));
                    destBulkcopy.Close();
                }
                catch
                {
                    // Any exception during the copy undoes every matrix of this call and reports
                    // false instead of throwing.
                    transaction.Rollback();
                    return false;
                }

            }
            // The commit happens only after the using block has disposed the bulk copy. Closing
            // with Pooling on returns the connection to the pool, while con stays cached for the
            // next call.
            transaction.Commit();
            con.Close();

            #endregion
            #endregion
            return true;
        }
        #region Feature count
        public int[] FeatureCount
        {
            // Outside code can only set the counts; within this class TestConnection reads them.
            protected get
            { return features; }
            set
            {
                features = value;
            }
        }
        #endregion
        #region SQL helpers

        /// <summary>
        /// Opens an SqlConnection
        /// </summary>
        /// <param name="connectionString">Cconnection string to be used on the server.</param>
        /// <returns>The opened connection.</returns>
        private System.Data.SqlClient.SqlConnection Open(string connectionString)
        {
            System.Data.SqlClient.SqlConnection cn = new System.Data.SqlClient.SqlConnection(connectionString);
            cn.Open();
            return cn;
        }
        /// <summary>
        /// Builds a connection string using stored credentials
        /// </summary>
        /// <returns></returns>
        public string GetConnectionString()
        {
            // Passing null makes the catalog come from the Database property, or from "master"
            // when that is empty.
            return GetConnectionString(null);
        }
        /// <summary>
        /// Builds a connection string suitable for the instance. 
        /// </summary>

        /// <param name="db">Catalog</param>
        /// <returns></returns>
        public string GetConnectionString(string db)
        {
            System.Data.SqlClient.SqlConnectionStringBuilder cncstring = new System.Data.SqlClient.SqlConnectionStringBuilder();
            cncstring.DataSource = server;
            cncstring.IntegratedSecurity = wauth;
            if (!wauth)
            {
                cncstring.UserID = uname;
                cncstring.Password = pwd;
            }
            // With PersistSecurityInfo false, the password is not kept in the connection's
            // ConnectionString once it has been opened.
            cncstring.PersistSecurityInfo = false;
            cncstring.Pooling = true;
            // Fails a connection attempt after 6 seconds instead of the longer default.
            cncstring.ConnectTimeout = 6;
            // Catalog priority is the argument, then dbase, then "master". CreateDatabase passes
            // "master" so that it can connect before the new database exists.
            if (db != null && db != "")
                cncstring.InitialCatalog = db;
            else if (dbase != null && dbase != "")
                cncstring.InitialCatalog = dbase;
            else
                cncstring.InitialCatalog = "master";
            return cncstring.ConnectionString;
        }
        /// <summary>
        /// Tests the connection and the existence of the target database
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool TestConnection(out string msg)
        {
            msg = "";
            System.Data.SqlClient.SqlConnection cn = new System.Data.SqlClient.SqlConnection(GetConnectionString());
            bool result = true;
            try
            {
                cn.Open();
                // cn.Database reports the catalog the server actually opened, not just the
                // configured one.
                msg = "Successfully connected to database \"" + cn.Database + "\" on " + server + ".";

                // Make sure all constraints are fulfilled.
                System.Data.SqlClient.SqlCommand cmd = cn.CreateCommand();
                // Destination is inserted into the query text as it stands, so the name must be
                // usable as a table reference.
                cmd.CommandText = "SELECT TOP 1 * FROM " + Destination + "";

                // SchemaOnly returns column metadata without reading any rows.
                System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SchemaOnly);
                // The assignment sets result to whether the table's column count equals
                // FeatureCount[0], and the success or mismatch message is chosen from it.
                if (result = (reader.FieldCount == FeatureCount[0]))
                {
                    // For wide tables only the column count is reported; up to 20 columns are
                    // listed by name.
                    if (reader.FieldCount > 20)
                        msg += "\n\nThe table \"" + Destination + "\" has " + reader.FieldCount + " columns";
                    else
                    {
                        msg += "\n\nThe " + reader.FieldCount + " columns of table \"" + Destination + "\" are:";
                        for (int i = 0; i < reader.FieldCount; i++)
                            msg += "\n\t" + reader.GetName(i);
                    }
                 }
                else msg += "\nHowever, table \"" + Destination + "\" has mismatching feature count ( " + reader.FieldCount + " instead of " + FeatureCount[0] + " ).";
            }
            catch (Exception e)
            {
                // Errors are sorted by message prefix. A missing database replaces the message, a
                // missing table appends to the success text already built, and anything else shows
                // the raw exception message.
                if (e.Message.StartsWith("Cannot open database"))
                    msg = "Connection failed.\n" + e.Message;
                else if (e.Message.StartsWith("Invalid object name"))
                    msg += "\nTable \"" + Destination + "\" could not be found though.";
                else msg = e.Message;
                result = false;
            }
            finally { cn.Close(); }
            return result;
        }
        /// <summary>
        /// Creates the indicated database.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool CreateDatabase(string name, out string msg)
        {
            System.Data.SqlClient.SqlConnection cn = new System.Data.SqlClient.SqlConnection(GetConnectionString("master"));
            System.Data.SqlClient.SqlCommand myCommand = cn.CreateCommand();
            // The name is placed into the statement verbatim, so it must be a valid database
            // identifier.
            myCommand.CommandText = "CREATE DATABASE " + name;

            // Opening is attempted separately so that connection failures produce a different
            // message from failures of the CREATE statement.
            try { cn.Open(); }
            catch (Exception e)
            { msg = "Error connecting to server \"" + server + "\"\n" + e.Message; cn.Close(); return false; }
            bool result = true;
            try
            {

                myCommand.ExecuteNonQuery();
                msg = "Database \"" + name + "\" was created.";

            }
            catch (Exception e)
            {
                result = false;
                msg = "Database \"" + name + "\" could not be created.\n" + e.Message;
            }
            finally
            {
                cn.Close();
            }
            return result;
        }

        /// <summary>
        /// Creates the indicated table with <param name="columns"/> columns. 
        /// </summary>

        /// <param name="name"></param>
        /// <param name="columns"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool CreateTable(string name, int columns, out string msg)
        {
            // Unlike CreateDatabase, this connects to the configured database, so the table is
            // created there.
            System.Data.SqlClient.SqlConnection cn = new System.Data.SqlClient.SqlConnection(GetConnectionString());
            System.Data.SqlClient.SqlCommand myCommand = cn.CreateCommand();
            StringBuilder sb = new StringBuilder("CREATE TABLE ");
            sb.Append(name);
            sb.Append(" (");
            // Produces columns named c0, c1, … up to columns minus one, each float NOT NULL on its
            // own line. The float type matches the doubles that MatrixReader delivers, and the
            // names do not matter to Write because bulk copy maps by ordinal.
            for (int i = 0; i < columns; i++)
            {
                sb.Append("c");
                sb.Append(i);
                sb.AppendLine(" float NOT NULL, ");
            }
            sb.Append(")");

            myCommand.CommandText = sb.ToString();

            // The same two-stage error handling as CreateDatabase, with connection failure
            // reported before the command runs.
            try { cn.Open(); }
            catch (Exception e)
            { msg = "Error connecting to server \"" + server + "\"\n" + e.Message; cn.Close(); return false; }
            bool result = true;
            try
            {

                myCommand.ExecuteNonQuery();
                msg = "Table \"" + name + "\" was created.";

            }
            catch (Exception e)
            {
                result = false;
                msg = "Table \"" + name + "\" could not be created.\n" + e.Message;
            }
            finally
            {
                cn.Close();
            }
            return result;
        }
        /// <summary>
        /// Executes a given SQL command on the server.
        /// </summary>
        /// <param name="sql">SQL text</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool Run(string sql, out string msg)
        {
            // The statement runs against the configured database with no transaction, so its
            // effects persist as soon as it succeeds.
            System.Data.SqlClient.SqlConnection cn = new System.Data.SqlClient.SqlConnection(GetConnectionString());
            System.Data.SqlClient.SqlCommand myCommand = cn.CreateCommand();
            myCommand.CommandText = sql;

            try { cn.Open(); }
            catch (Exception e)
            { msg = "Error connecting to server \"" + server + "\"\n" + e.Message; cn.Close(); return false; }
            bool result = true;
            try
            {

                // ExecuteNonQuery returns -1 for statements that do not report affected rows, and
                // the message then leaves out the count.
                int affected = myCommand.ExecuteNonQuery();
                msg = "SQL executed. " + (affected < 0 ? "\n" : affected + "rows affected.\n") + sql;

            }
            catch (Exception e)
            {
                result = false;
                msg = "SQL failed.\n" + sql + "\n\n" + e.Message;
            }
            finally
            {
                cn.Close();
            }
            return result;
        }
        #endregion
 
        #region IFormat Members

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

        #endregion

        #region IPluginInfo Members

        public string Description
        {
            get { return "Store Data to Data Base."; }
        }

        public IEnumerable<DataUnit> Dependencies
        {
            get { return null; }
        }

        public string Name
        {
            get { return "SQL Output"; }
        }

        public Version RequiredVersion
        {
            get { return new Version(3,2); }
        }
        #endregion

        #region XmlSerializable Members

        public override XmlDocument ToXml()
        {
            // Splits the id on '6', reverses the order of the pieces and joins them without
            // separators; FromXml repeats exactly these steps to get the same key.
            string enc_str = id;
            string[] chars = enc_str.Split('6');
            Array.Reverse(chars);
            enc_str = String.Join("", chars);
            XMLProducer result = new XMLProducer(guid, typeof(SQLOutCore), true);
            // The base class XML is enclosed first, so FromXml can pull it out with ExtractBaseXML
            // before reading the plugin's own nodes.
            result.EncloseBaseXML(base.ToXml());

            result.WriteStartElement("SQLServer");
            // Only user and password are encrypted; wauth, the server, the database and the SQL
            // text are written as plain values.
            result.WriteAttributeString("user", Cryptic.EncryptString(UserID,enc_str));
            result.WriteAttributeString("password", Cryptic.EncryptString(Password, enc_str));
            result.WriteAttributeString("wauth", wauth.ToString());
            
            // The server name becomes the CDATA content of the SQLServer element, which FromXml
            // reads back through InnerText.
            result.WriteCData(server);
            result.WriteEndElement();
            result.WriteElementStringCD("Database", dbase);
            // The field is written rather than the property, so a default IDTag-based name is not
            // saved and is rebuilt after loading.
            result.WriteElementStringCD("Destination", destination);
            result.WriteElementStringCD("SQL",sqlstring);            
            return result.Close();

        }

        public override void FromXml(XmlDocument xml)
        {
            // A failure to load the base part is reported to the user, but loading of the SQL
            // settings still goes ahead.
            try
            { base.FromXml(XMLProducer.ExtractBaseXML(xml)); }
            catch
            { OnErrorDetected("XML load error", "Can't load base class XML. Sorry.", ErrorAlert.Error, ErrorReportStyle.Show); }

            try
            {
                XmlNode root = XMLProducer.RootNode(xml);
                // A missing node or attribute raises an exception that the empty catch swallows.
                // Fields assigned before that point keep their new values and later ones keep
                // their old values; for example, a missing Database node leaves credentials and
                // server updated but dbase, destination and sqlstring unchanged.
                try
                {
                    string enc_str = id;
                    string[] chars = enc_str.Split('6');
                    Array.Reverse(chars);
                    enc_str = String.Join("", chars);
                    XmlNode node = root.SelectSingleNode("SQLServer");
                    uname = Cryptic.DecryptString(node.Attributes["user"].Value, enc_str);
                    pwd = Cryptic.DecryptString(node.Attributes["password"].Value, enc_str);
                    wauth = bool.Parse(node.Attributes["wauth"].Value);
                    server = node.InnerText;

                    dbase = root.SelectSingleNode("Database").InnerText;
                    // Goes through the property setter, so a stored empty name goes back to the
                    // IDTag-based default.
                    Destination = root.SelectSingleNode("Destination").InnerText;
                    // Assigned directly, so an empty stored value stays an empty string rather
                    // than becoming null.
                    sqlstring = root.SelectSingleNode("SQL").InnerText;
                }
                catch {}
            }
            catch{}
        }
        #endregion

        #region Jaltavan.Plugins.Data.SQLOutCore.MatrixReader
        /// <summary>
        /// Forward-only view of a Matrix as rows for SqlBulkCopy. r is the current row, starting at
        /// -1 before the first Read, and mr is the row count fixed at construction. Each matrix
        /// column appears as a double field named by its index.
        /// </summary>
        protected class MatrixReader : System.Data.IDataReader
        {
            System.Data.DataTable shema=null;
            int  r, mr;
            Matrix m;
            public MatrixReader(Matrix m)
            {
                this.m = m;
                shema = new System.Data.DataTable("Matrix");
                mr = m.Rows;
                r = -1;
                for (int i = 0; i < m.Columns; i++)
                    shema.Columns.Add(new System.Data.DataColumn(i.ToString(), typeof(double)));
            }
            #region IDataReader Members


            public void Close()
            {
               
            }

            public int Depth
            {
                get { return 1; }
            }

            public System.Data.DataTable GetSchemaTable()
            {
                return shema;
            }

            public bool IsClosed
            {
                get { return false; }
            }

            public bool NextResult()
            {
                return (++r<mr);
            }

            public bool Read()
            {
                // Each call advances one row. With 3 rows, the calls return true for r = 0, 1 and
                // 2, then false once r reaches 3.
                return ++r < mr;
            }

            public int RecordsAffected
            {
                get { return -1; }
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
            }

            #endregion

            #region IDataRecord Members

            public int FieldCount
            {
                get { return m.Columns; }
            }

            public bool GetBoolean(int i)
            {
                // Any nonzero value, including NaN, counts as true.
                return m[r, i] != 0;
            }

            public byte GetByte(int i)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public char GetChar(int i)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public System.Data.IDataReader GetData(int i)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public string GetDataTypeName(int i)
            {
                return typeof(double).Name;
            }

            public DateTime GetDateTime(int i)
            {
                // Reinterprets the double's bit pattern as a tick count instead of converting a
                // number of days or seconds.
                return new DateTime(BitConverter.DoubleToInt64Bits(m[r, i]));
            }

            public decimal GetDecimal(int i)
            {
                // The cast throws OverflowException for NaN, infinities and values beyond the
                // decimal range.
                return (decimal)(double)m[r, i];
            }

            public double GetDouble(int i)
            {
                return m[r, i];
            }

            public Type GetFieldType(int i)
            {
                return typeof(double);
            }

            public float GetFloat(int i)
            {
                return (float)m[r, i];
            }

            public Guid GetGuid(int i)
            {
                return new Guid(0, 0, 0, BitConverter.GetBytes(m[r, i]));
            }

            public short GetInt16(int i)
            {
                // The integer getters truncate toward zero, so 2.9 gives 2 and -2.9 gives -2.
                return (short)m[r, i];
            }

            public int GetInt32(int i)
            {
                return (int)m[r, i];
            }

            public long GetInt64(int i)
            {
                return (long)m[r, i];
            }

            public string GetName(int i)
            {
                return i.ToString();
            }

            public int GetOrdinal(string name)
            {
                // Field names are column indices as text, so a name that is not numeric makes
                // int.Parse throw FormatException.
                return int.Parse(name);
            }

            public string GetString(int i)
            {
                // The "R" round-trip format gives text that parses back to the same double.
                return string.Format("{0:R}", m[r, i]);
            }

            public object GetValue(int i)
            {
                return m[r, i];
            }

            public int GetValues(object[] values)
            {
                // Takes row r as the Columns-long run of m.data that starts at r times Columns.
                // With 4 columns and r = 2 that is elements 8 to 11. values must hold at least
                // Columns items, or Array.Copy throws.
                Array.Copy(m.data, r * m.Columns, values, 0, m.Columns);
                return m.Columns;
            }

            public bool IsDBNull(int i)
            {
                // Matrix cells always hold a double, so no field is ever reported as NULL, which
                // fits the NOT NULL columns that CreateTable makes.
                return false;
            }

            public object this[string name]
            {
                get { throw new Exception("The method or operation is not implemented."); }
            }

            public object this[int i]
            {
                get { throw new Exception("The method or operation is not implemented."); }
            }

            #endregion
        }
        #endregion
    }
}
