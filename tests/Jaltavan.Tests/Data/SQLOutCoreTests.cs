/*
 * Tests the SQL output core against the fixture's server. Output sets up a core with SQL
 * authentication, this instance's database and three features, under a tag that names the table.
 * The tests create the database and table through the core, write matrices and read the rows back.
 * They also check the messages that TestConnection, CreateDatabase and Run give when the database
 * or table is missing or has the wrong column count.
 */
using System;
using System.Data;
using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Plugins.Data;
using Xunit;

namespace Jaltavan.Tests.Data
{
    public class SQLOutCoreTests : IClassFixture<SqlServerFixture>
    {
        readonly SqlServerFixture sql;
        readonly string db = "out" + Guid.NewGuid().ToString("N");

        public SQLOutCoreTests(SqlServerFixture sql)
        {
            this.sql = sql;
        }

        SQLOutCore Output()
        {
            SQLOutCore o = new SQLOutCore();
            o.Server = sql.Server;
            o.IntegratedAuthentication = false;
            o.UserID = "sa";
            o.Password = "any";
            o.Database = db;
            // The tag "result table" gives the table Syn_resulttable that the queries below read.
            o.IDTag = "result table";
            o.FeatureCount = new int[] { 3 };
            return o;
        }

        [Fact]
        public void WritesTheResultsIntoANewTable()
        {
            SQLOutCore o = Output();
            string msg;
            Assert.True(o.CreateDatabase(db, out msg), msg);
            Assert.True(o.CreateTable(o.Destination, 3, out msg), msg);
            Assert.True(o.TestConnection(out msg), msg);
            // Cell (r, c) holds r + c/4, for example 5.5 at row 5, column 2; quarters are exact in
            // a float, and c0 = r lets ORDER BY c0 restore the row order.
            Matrix m = new Matrix(250, 3);
            for (int r = 0; r < m.Rows; r++)
                for (int c = 0; c < m.Columns; c++)
                    m[r, c] = r + c / 4.0;

            Assert.True(o.Write(new Signal(m)));

            DataTable back = sql.Execute(db, "SELECT c0, c1, c2 FROM Syn_resulttable ORDER BY c0");
            Assert.Equal(250, back.Rows.Count);
            for (int r = 0; r < m.Rows; r++)
                for (int c = 0; c < m.Columns; c++)
                    Assert.Equal(m[r, c], (double)back.Rows[r][c]);

            // Written again after the database is changed, the rows go to the new one.
            o.Database = db + "b";
            Assert.True(o.CreateDatabase(o.Database, out msg), msg);
            Assert.True(o.CreateTable(o.Destination, 3, out msg), msg);
            // The two matrices written in one call add 1 + 2 = 3 rows to the table in the new
            // database.
            Assert.True(o.Write(new Matrix(1, 3), new Matrix(2, 3)));
            Assert.Equal(3, sql.Execute(o.Database, "SELECT c0 FROM Syn_resulttable").Rows.Count);
        }

        [Fact]
        public void ReportsAMissingTableOrDatabaseAndAMismatchedTable()
        {
            SQLOutCore o = Output();
            string msg;
            Assert.True(o.CreateDatabase(db, out msg), msg);
            Assert.False(o.CreateDatabase(db, out msg));
            // The database exists, but its table has not been created yet.
            Assert.False(o.TestConnection(out msg));
            Assert.Contains("could not be found though", msg);
            Assert.False(o.Write(new Matrix(2, 3)));

            // The table has two columns where FeatureCount asks for three.
            Assert.True(o.Run("CREATE TABLE Syn_resulttable (c0 float NOT NULL, c1 float NOT NULL)", out msg), msg);
            Assert.False(o.TestConnection(out msg));
            Assert.Contains("mismatching feature count ( 2 instead of 3 )", msg);
            Assert.True(o.Run("INSERT INTO Syn_resulttable (c0, c1) VALUES (1, 2)", out msg));
            Assert.StartsWith("SQL executed. 1", msg);

            o.Database = "missing" + db;
            Assert.False(o.TestConnection(out msg));
            Assert.StartsWith("Connection failed.", msg);
        }
    }
}
