using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Jaltavan.Tests.Data
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer/tds_server.py) on a free port with its
    /// databases in a temporary folder, and stops it at the end.
    /// </summary>
    public class SqlServerFixture : IDisposable
    {
        readonly Process server;
        readonly string dir = Path.Combine(Path.GetTempPath(), "sqlstub-" + Guid.NewGuid().ToString("N"));

        public SqlServerFixture()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Server = "127.0.0.1," + port;
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "SqlServer", "tds_server.py")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            ProcessStartInfo start = new ProcessStartInfo("python3",
                "\"" + Path.Combine(root, "stubs", "SqlServer", "tds_server.py") + "\" --port " + port + " --dir \"" + dir + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            server = Process.Start(start);
            // The stand-in prints its address once it listens.
            server.StandardOutput.ReadLine();
        }

        /// <summary>
        /// The server name to put in the settings: "127.0.0.1,port".
        /// </summary>
        public string Server { get; private set; }

        /// <summary>
        /// Runs one statement with SQL authentication against a database, values as parameters
        /// @p0, @p1, ..., and gives the rows it selects.
        /// </summary>
        public DataTable Execute(string database, string sql, params object[] values)
        {
            SqlConnectionStringBuilder cs = new SqlConnectionStringBuilder();
            cs.DataSource = Server;
            cs.UserID = "sa";
            cs.Password = "any";
            cs.InitialCatalog = database;
            using (SqlConnection con = new SqlConnection(cs.ConnectionString))
            {
                SqlCommand cmd = new SqlCommand(sql, con);
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                DataTable rows = new DataTable();
                new SqlDataAdapter(cmd).Fill(rows);
                return rows;
            }
        }

        public void Dispose()
        {
            SqlConnection.ClearAllPools();
            server.Kill();
            server.WaitForExit();
            Directory.Delete(dir, true);
        }
    }
}
