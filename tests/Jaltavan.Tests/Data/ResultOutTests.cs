/*
 * Checks the result writers: the CSV writer's files and header, the SQL writer's saved settings
 * and inserted rows, and a sink in a work area that, after one training epoch, writes its rows to
 * a new data unit or to SQL Server. The SQL tests share one SqlServerFixture, which xUnit creates
 * once for the class and passes to the constructor, and query the written tables through its
 * Execute. Each SQL test makes its own database under a random name, and the sink tests drive the
 * sink only through its named settings.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Learning;
using Jaltavan.Maths;
using Jaltavan.Plugins;
using Jaltavan.Plugins.ControlSystems;
using Jaltavan.Plugins.Data;
using Jaltavan.Plugins.Sink;
using Jaltavan.Settings;
using Jaltavan.Tests.PostProcess;
using Xunit;

namespace Jaltavan.Tests.Data
{
    public class ResultOutTests : IClassFixture<SqlServerFixture>
    {
        /// <summary>
        /// The shared fixture, giving the server name and a way to run queries against a database.
        /// </summary>
        readonly SqlServerFixture sql;

        public ResultOutTests(SqlServerFixture sql)
        {
            this.sql = sql;
        }

        static NamedSignal Results()
        {
            // Two rows, 0.5,-1 and 2.25,3, under columns a and b, as the CSV output below shows.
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
                // For this 2x2 training set the pattern yields the header line "TrainingSet 2x2";
                // the column names a;b follow on a line of their own.
                csv.Header = "<%s> <%r>x<%c>";
                csv.Delimiter = ";";
                // With ";" between fields and "," as the decimal mark, 0.5 and -1 are written as
                // "0,5;-1".
                csv.DecimalSeparator = ",";
                csv.Mode = CSVOut.FMode.CreateNew;
                // Settings saved before FormatParameter existed still give the file mode.
                XmlDocument old = csv.ToXml();
                XmlNode format = old.SelectSingleNode("//FormatParameter");
                format.ParentNode.RemoveChild(format);
                CSVOutGui back = new CSVOutGui();
                back.FromXml(old);
                Assert.Equal(CSVOut.FMode.CreateNew, back.Mode);
                // LastError is the message shown if the write fails.
                Assert.True(csv.Write(Results()), csv.LastError);
                Assert.Equal(new[] { "TrainingSet 2x2", "a;b", "0,5;-1", "2,25;3" }, File.ReadAllLines(Path.Combine(dir, "results.csv")));

                // A new file each time, next to the first; the matrix form writes values only.
                Assert.True(csv.Write(new Matrix(1, 2, 7.0)));
                // CreateNew leaves results.csv alone and writes results1.csv; a bare matrix gets
                // no header, and each value is followed by the delimiter.
                Assert.Equal(new[] { "7;7;" }, File.ReadAllLines(Path.Combine(dir, "results1.csv")));

                csv.CreatePath = false;
                csv.Path = Path.Combine(dir, "missing");
                // With CreatePath off a missing folder fails the write, and LastError starts with
                // "Path not found".
                Assert.False(csv.Write(Results()));
                Assert.StartsWith("Path not found", csv.LastError);
            }
            finally
            {
                // The folder is removed even when an assertion fails.
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SqlOutKeepsItsSettingsInTheSolutionAndWritesTheResults()
        {
            // A new database name on each run, so runs never meet each other's tables.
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
            // The second writer gets its connection settings only from the saved XML.
            o.FromXml(saved);
            // Two features, matching the two-column table made next.
            o.FeatureCount = new[] { 2 };
            string msg;
            Assert.True(o.CreateDatabase(db, out msg), msg);
            Assert.True(o.CreateTable(o.Destination, 2, out msg), msg);
            Assert.True(o.Write(Results()));

            // Rows are ordered by c0, so row 1 holds 2.25 and 3.
            DataTable back = sql.Execute(db, "SELECT c0, c1 FROM " + o.Destination + " ORDER BY c0");
            Assert.Equal(2, back.Rows.Count);
            Assert.Equal(2.25, (double)back.Rows[1][0]);
            Assert.Equal(3.0, (double)back.Rows[1][1]);
        }

        // A data source on the generated unit linked to a sink in a work area, one training epoch
        // run: the sink holds the unit's eight training rows.
        static SinkG SinkAfterAnEpoch()
        {
            DataUnit unit = ProbeTests.Unit();
            Context ctx = new Context();
            ctx.DataUnits.Add(unit);
            Structure s = new Structure(ctx);
            StaticXPropGUI cs = new StaticXPropGUI();
            cs.Mode = ModusOperandi.Training;
            s.ControlSystem = cs;
            DataSourceGui ds = new DataSourceGui();
            ds.Add(unit);
            SinkG sink = new SinkG();
            // The sink takes a two-wide input from the data source.
            sink.Inputs = new[] { 2 };
            s.Add(new GLink(ProbeTests.Box(s, ds), 0, ProbeTests.Box(s, sink), 0));
            cs.StepEpoch();
            return sink;
        }

        // What the property browser does with a value typed into the sink's setting of that name.
        static void Set<T>(SinkG sink, string name, T value)
        {
            // The cast needs T to match the value type of the setting of that name.
            Setting<T> setting = (Setting<T>)sink.GetSettings().Find(x => x.Name == name);
            setting.Value = value;
            // OnValueChanged runs after the value is stored, so the sink acts on the new value.
            setting.OnValueChanged();
        }

        [Fact]
        public void SinkWritesItsRowsToANewDataUnit()
        {
            // The sink's new unit lands in GSysLib.Context, so a fresh one is swapped in and the
            // old one restored in finally.
            Context global = GSysLib.Context;
            GSysLib.Context = new Context();
            try
            {
                ProbeTests.WithPlugins(delegate
                {
                    SinkG sink = SinkAfterAnEpoch();
                    Set(sink, "Format", typeof(DataUnitOutFormat));
                    // Setting "Write Now" with an empty string makes the sink write its buffer.
                    Set(sink, "Write Now", "");

                    // The new unit "Output" is in the solution's data units with the rows as its
                    // training set.
                    DataUnit unit = ((DataUnitOutFormat)sink.Format).Traget;
                    Assert.True(GSysLib.Context.DataUnits.ContainsGuid(unit.GUID));
                    Assert.Equal("Output", unit.Name);
                    // The unit's training data equals the sink's first buffered signal.
                    Assert.Equal(sink.GetSignalBuffer()[0].Data.data, unit[SetType.Training].Data.data);
                    Assert.Equal(8, unit[SetType.Training].Rows);
                });
            }
            finally
            {
                GSysLib.Context = global;
            }
        }

        [Fact]
        public void SinkWritesToSqlWithTheConnectionInItsSettings()
        {
            string db = "sink" + Guid.NewGuid().ToString("N"), msg;
            SQLOut setup = new SQLOut();
            setup.Server = sql.Server;
            setup.IntegratedAuthentication = false;
            setup.UserID = "sa";
            setup.Password = "any";
            // The database and its two-column table "results" exist before the sink writes.
            Assert.True(setup.CreateDatabase(db, out msg), msg);
            setup.Database = db;
            Assert.True(setup.CreateTable("results", 2, out msg), msg);

            ProbeTests.WithPlugins(delegate
            {
                SinkG sink = SinkAfterAnEpoch();
                Set(sink, "Format", typeof(SQLOut));
                // With Windows authentication off, the user and password set below are used.
                Set(sink, "Win Auth.", false);
                Set(sink, "Server", sql.Server);
                Set(sink, "Database", db);
                Set(sink, "Destination", "results");
                Set(sink, "User", "sa");
                Set(sink, "Password", "any");
                Set(sink, "Write Now", "");
            });
            // All eight training rows reached the table.
            Assert.Equal(8, sql.Execute(db, "SELECT c0, c1 FROM results").Rows.Count);
        }
    }
}
