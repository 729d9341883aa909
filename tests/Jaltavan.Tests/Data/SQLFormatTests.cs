/*
 * Tests the SQL input format against a database that the fixture's server keeps for each test. The
 * constructor creates and fills the database. Format builds an input format pointed at it, and
 * each test reads through a DataUnit or through FillData, then checks the columns and values that
 * come back. Text columns are enumerated, removed or expanded as StringHandle asks, and datetimes
 * come back as milliseconds since the start of 1970.
 */
using System;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Plugins.Data;
using Xunit;

namespace Jaltavan.Tests.Data
{
    public class SQLFormatTests : IClassFixture<SqlServerFixture>
    {
        readonly SqlServerFixture sql;
        /// <summary>
        /// Each instance gets a fresh name, and xUnit builds a new instance for each test, so each
        /// test creates and fills its own database.
        /// </summary>
        readonly string db = "fmt" + Guid.NewGuid().ToString("N");

        public SQLFormatTests(SqlServerFixture sql)
        {
            this.sql = sql;
            sql.Execute("master", "CREATE DATABASE " + db);
            sql.Execute(db, "CREATE TABLE readings (id int, name nvarchar(20), x float, taken datetime)");
            string[] names = { "red", "blue", "red" };
            // Rows 1 to 3 get the names red, blue and red, x values of 0.5, 1.5 and 2.5, and times
            // 1 to 3 seconds past the start of 1970, which read back as 1000 to 3000.
            for (int i = 0; i < 3; i++)
                sql.Execute(db, "INSERT INTO readings (id, name, x, taken) VALUES (@p0, @p1, @p2, @p3)",
                    i + 1, names[i], i + 0.5, new DateTime(1970, 1, 1, 0, 0, i + 1));
        }

        /// <summary>
        /// Uses the same user and password as the fixture's Execute, against this instance's
        /// database, so the format reads the rows the constructor wrote.
        /// </summary>
        SQLFormat Format(string query, StringHandle strings)
        {
            // The format the designer lists.
            SQLFormat f = new SQLFormatGUI();
            f.Server = sql.Server;
            f.UserID = "sa";
            f.Password = "any";
            f.InitialDatabase = db;
            f.SelectString = query;
            f.Options = strings;
            return f;
        }

        [Fact]
        public void LoadsTheRowsOfTheQueryIntoTheUnit()
        {
            DataUnit unit = new DataUnit(Format("SELECT * FROM readings", StringHandle.Enumerate));

            unit.ReCalc(true);

            // Strings are enumerated in order of appearance and move to the end; the dates are
            // milliseconds since 1970.
            NamedSignal s = (NamedSignal)unit.TrainingSet;
            Assert.Equal(new[] { "id", "x", "taken", "name" }, s.ColumnDescriptors);
            // red appears first and gets 0 and blue gets 1, so rows 0 and 2 share the value 0.
            Assert.Equal(new double[] { 1, 0.5, 1000, 0 }, Row(s, 0));
            Assert.Equal(new double[] { 2, 1.5, 2000, 1 }, Row(s, 1));
            Assert.Equal(new double[] { 3, 2.5, 3000, 0 }, Row(s, 2));
            // With three rows the 15 percent share is 0.45, which gives no validation row.
            Assert.Null(unit.ValidationSet);

            // The shared validation share, 15 percent: of 7 rows the last is for validation.
            for (int i = 4; i <= 7; i++)
                sql.Execute(db, "INSERT INTO readings (id, name, x, taken) VALUES (@p0, @p1, @p2, @p3)",
                    i, "red", 0.5, new DateTime(1970, 1, 1));
            // Setting a new format and calling ReCalc again reads all seven rows anew.
            unit.InputFormat = Format("SELECT id FROM readings", StringHandle.Remove);
            unit.ReCalc(true);
            Assert.Equal(6, unit.TrainingSet.Rows);
            Assert.Equal(new double[] { 7 }, unit.ValidationSet.Data.data);

            // Reading again closes the connection of the read before.
            SQLFormat again = Format("SELECT id FROM readings", StringHandle.Remove);
            again.FillData(unit);
            // The connection is kept before the second read, which opens a new one and must close
            // this one.
            System.Data.SqlClient.SqlConnection first = again.Connection;
            again.FillData(unit);
            Assert.Equal(System.Data.ConnectionState.Closed, first.State);
        }

        [Fact]
        public void DropsStringsOrDatesAsAskedAndReportsABadQuery()
        {
            // A date column after the others keeps its place.
            DataUnit unit = new DataUnit();
            // Only row id 2 matches; Remove drops name, and its time, two seconds past 1970, reads
            // as 2000.
            Format("SELECT id, name, taken FROM readings WHERE id = 2", StringHandle.Remove).FillData(unit);
            NamedSignal s = (NamedSignal)unit.InputBuffer[0];
            Assert.Equal(new[] { "id", "taken" }, s.ColumnDescriptors);
            Assert.Equal(new double[] { 2, 2000 }, Row(s, 0));

            SQLFormat noDates = Format("SELECT id, taken FROM readings WHERE id = 2", StringHandle.Remove);
            // With ParseDates off, the datetime column is dropped as well.
            noDates.ParseDates = false;
            noDates.FillData(unit);
            Assert.Equal(new[] { "id" }, ((NamedSignal)unit.InputBuffer[0]).ColumnDescriptors);

            // NULL text expands as an empty value and a NULL date stays 0; a value that two text
            // columns share gets a column for each.
            sql.Execute(db, "INSERT INTO readings (id) VALUES (9)");
            // Row 1 is id 9, whose name and taken are NULL: taken gives 0, and both text columns
            // set their empty-value columns C_ and C_other_ to 1; the columns for the aliased
            // column carry its name as a prefix.
            Format("SELECT id, name, name AS other, taken FROM readings WHERE id = 2 OR id = 9", StringHandle.Expand).FillData(unit);
            s = (NamedSignal)unit.InputBuffer[0];
            Assert.Equal(new[] { "id", "taken", "C_blue", "C_", "C_other_blue", "C_other_" }, s.ColumnDescriptors);
            Assert.Equal(new double[] { 9, 0, 0, 1, 0, 1 }, Row(s, 1));

            string error = null;
            SQLFormat bad = Format("SELECT nothing FROM nowhere", StringHandle.Remove);
            bad.ErrorDetected += (sender, e) => error = e.ErrorType;
            Signal[] before = unit.InputBuffer;
            bad.FillData(unit);
            Assert.Equal("SQL Error", error);
            // The failed read leaves the unit holding the very same buffer array.
            Assert.Same(before, unit.InputBuffer);
        }

        /// <summary>
        /// Copies row r of the signal's data, so a whole row can be compared in one assertion.
        /// </summary>
        static double[] Row(Signal s, int r)
        {
            double[] row = new double[s.Columns];
            for (int c = 0; c < row.Length; c++)
                row[c] = s.Data[r, c];
            return row;
        }
    }
}
