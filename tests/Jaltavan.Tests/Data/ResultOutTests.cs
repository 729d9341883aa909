using System;
using System.Data;
using System.IO;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Plugins.Data;
using Xunit;

namespace Jaltavan.Tests.Data
{
    public class ResultOutTests : IClassFixture<SqlServerFixture>
    {
        readonly SqlServerFixture sql;

        public ResultOutTests(SqlServerFixture sql)
        {
            this.sql = sql;
        }

        static NamedSignal Results()
        {
            return new NamedSignal(new Matrix(2, 2, new double[] { 0.5, -1, 2.25, 3 }, true), new[] { "a", "b" });
        }

        [Fact]
        public void CsvOutWritesTheResultsWithTheirHeaders()
        {
            string dir = Path.Combine(Path.GetTempPath(), "csvout" + Guid.NewGuid().ToString("N"));
            try
            {
                CSVOutGui csv = new CSVOutGui();
                csv.Path = dir;
                csv.CreatePath = true;
                csv.FileName = "results";
                csv.Extention = "csv";
                csv.Header = "<%s> <%r>x<%c>";
                csv.Delimiter = ";";
                csv.DecimalSeparator = ",";
                csv.Mode = CSVOut.FMode.CreateNew;
                Assert.True(csv.Write(Results()), csv.LastError);
                Assert.Equal(new[] { "TrainingSet 2x2", "a;b", "0,5;-1", "2,25;3" }, File.ReadAllLines(Path.Combine(dir, "results.csv")));

                // A new file each time, next to the first; the matrix form writes values only.
                Assert.True(csv.Write(new Matrix(1, 2, 7.0)));
                Assert.Equal(new[] { "7;7;" }, File.ReadAllLines(Path.Combine(dir, "results1.csv")));

                csv.CreatePath = false;
                csv.Path = Path.Combine(dir, "missing");
                Assert.False(csv.Write(Results()));
                Assert.StartsWith("Path not found", csv.LastError);
            }
            finally
            {
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SqlOutKeepsItsSettingsInTheSolutionAndWritesTheResults()
        {
            string db = "res" + Guid.NewGuid().ToString("N");
            SQLOut first = new SQLOut();
            first.Server = sql.Server;
            first.IntegratedAuthentication = false;
            first.UserID = "sa";
            first.Password = "any";
            first.Database = db;
            first.IDTag = "results";
            XmlDocument saved = first.ToXml();

            SQLOut o = new SQLOut();
            o.FromXml(saved);
            o.FeatureCount = new[] { 2 };
            string msg;
            Assert.True(o.CreateDatabase(db, out msg), msg);
            Assert.True(o.CreateTable(o.Destination, 2, out msg), msg);
            Assert.True(o.Write(Results()));

            DataTable back = sql.Execute(db, "SELECT c0, c1 FROM " + o.Destination + " ORDER BY c0");
            Assert.Equal(2, back.Rows.Count);
            Assert.Equal(2.25, (double)back.Rows[1][0]);
            Assert.Equal(3.0, (double)back.Rows[1][1]);
        }
    }
}
