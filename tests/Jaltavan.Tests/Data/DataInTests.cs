/*
 * Exercises the data-input formats: each test builds a format (CSV file, generator, solution XML
 * import, join, data source, images), hands it to a DataUnit or calls FillData, and checks the
 * resulting sets, column names and values. Small helpers write temporary CSV or PNG files, copy
 * out one row of a signal, build a recalculated unit from a counting matrix, and run code under
 * another thread culture. Several tests also send a format through ToXml and FromXml and check
 * that its settings survive, some under the de-DE culture, whose decimal mark is a comma. Every
 * test that makes temporary files or folders deletes them at its end.
 */
using System;
using System.IO;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Maths;
using Jaltavan.Plugins;
using Jaltavan.Plugins.Data;
using Jaltavan.Plugins.Formats;
using Xunit;

namespace Jaltavan.Tests.Data
{
    public class DataInTests
    {
        /// <summary>
        /// Writes the text to a new file in the temp folder with a random name and a .csv extension
        /// and returns the path; the caller deletes it.
        /// </summary>
        static string TempFile(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Copies row r of the signal's matrix into an array, one entry per column, so a single row
        /// can be compared with Assert.Equal.
        /// </summary>
        static double[] Row(Signal s, int r)
        {
            double[] row = new double[s.Columns];
            for (int c = 0; c < row.Length; c++)
                row[c] = s.Data[r, c];
            return row;
        }

        /// <summary>
        /// Runs the action with the thread's culture set to the named one; the finally block puts
        /// the old culture back even when an assertion inside throws, so later tests run in the
        /// culture they expect.
        /// </summary>
        static void InCulture(string name, Action a)
        {
            System.Globalization.CultureInfo was = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(name);
            try
            {
                a();
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = was;
            }
        }

        static CVSFileGUI Csv(string path)
        {
            // The patterns the wizard builds with the comma box ticked.
            CVSFileGUI csv = new CVSFileGUI();
            csv.Filename = path;
            // Inside a character class '|' and a '^' that is not first are literal, so a row is a
            // run of characters other than CR, LF, '|' and '^'.
            csv.RegxRow = "[^\\r|^\\n]+";
            // A field is a run of characters other than comma, '^', CR, LF and '*', so "1,2.5,cat"
            // yields three fields.
            csv.RegxCol = "[^,^\\r^\\n*]+";
            return csv;
        }

        [Fact]
        public void CsvFileWithHeaderLoadsIntoAUnit()
        {
            // The row with two fields is dropped; the string column is expanded into one column
            // per class; the last quarter goes to validation.
            string path = TempFile("x,y,kind\n1,2.5,cat\n2,3.5,dog\n3,4.5,cat\noops,1\n4,5.5,dog\n");
            // Four rows keep three fields once "oops,1" is dropped; 25 percent of four is one, so
            // the last row, 4,5.5,dog, goes to validation and three rows train. The kind column
            // holds cat and dog, giving C_cat and C_dog as one-hot columns: 1,2.5,cat becomes
            // 1,2.5,1,0.
            CVSFileGUI csv = Csv(path);
            csv.PercentAsValidation = 25;
            DataUnit unit = new DataUnit(csv);

            unit.ReCalc(true);

            NamedSignal train = (NamedSignal)unit.TrainingSet;
            Assert.Equal(new[] { "x", "y", "C_cat", "C_dog" }, train.ColumnDescriptors);
            Assert.Equal(3, train.Rows);
            Assert.Equal(new double[] { 1, 2.5, 1, 0 }, Row(train, 0));
            Assert.Equal(new double[] { 3, 4.5, 1, 0 }, Row(train, 2));
            Assert.Equal(new double[] { 4, 5.5, 0, 1 }, Row(unit.ValidationSet, 0));
            File.Delete(path);

            // Each string column is expanded in its own place, though the right one meets text first.
            path = TempFile("x,a,b\n1,2,red\n2,cat,blue\n");
            // Column b is text in both rows, a only in the second; row 1, 2,cat,blue, becomes
            // 2,1,0,1 with C_cat set, C_red clear and C_blue set.
            unit = new DataUnit(Csv(path));
            unit.ReCalc(true);
            train = (NamedSignal)unit.TrainingSet;
            Assert.Equal(new[] { "x", "C_cat", "C_red", "C_blue" }, train.ColumnDescriptors);
            Assert.Equal(new double[] { 2, 1, 0, 1 }, Row(train, 1));
            File.Delete(path);
        }

        [Fact]
        public void CsvStringColumnsAreEnumeratedOrRemovedAndBadSettingsAreCaught()
        {
            // A row with a field that is not a number is the header.
            CVSFileGUI csv = Csv(TempFile("n,s\n1,a\n2,b\n3,a\n"));
            // With no validation share every row stays in the input buffer.
            csv.ValPercent = 0;
            // Enumerate replaces each string by a number: a gives 0 and b gives 1, so the rows
            // read 1,0 / 2,1 / 3,0, flattened row after row.
            csv.ExpMode = ExpansionMode.Enumerate;
            DataUnit unit = new DataUnit();
            csv.FillData(unit);
            Assert.Equal(new double[] { 1, 0, 2, 1, 3, 0 }, unit.InputBuffer[0].Data.data);

            csv.ExpMode = ExpansionMode.Remove;
            // The same unit is filled again, and its input buffer now holds the Remove result,
            // which keeps only the numeric column.
            csv.FillData(unit);
            Assert.Equal(new[] { "n" }, ((NamedSignal)unit.InputBuffer[0]).ColumnDescriptors);
            File.Delete(csv.Filename);

            // A share above 100 is refused with ArgumentException; the accepted value 29 reads
            // back unchanged.
            Assert.Throws<ArgumentException>(() => csv.PercentAsValidation = 101);
            csv.PercentAsValidation = 29;
            Assert.Equal(29, csv.PercentAsValidation);
            // Where the decimal mark is a comma, points in the file and the saved share still read.
            InCulture("de-DE", () =>
            {
                // Under de-DE a comma is the decimal mark, yet "2.5" still parses as 2.5. The last
                // integer argument is the count of leading rows skipped: in the next call skipping
                // three text rows leaves 1,2 and 3,4, a 2x2 signal, while empty text gives a
                // signal with zero rows rather than an error.
                Assert.Equal(2.5, csv.ParseToSignal("2.5\n", new System.Text.RegularExpressions.Regex(csv.RegxRow),
                    new System.Text.RegularExpressions.Regex(csv.RegxCol), 0, 0).Data[0, 0]);
                CVSFileGUI back = new CVSFileGUI();
                // The share goes through ToXml and FromXml under the same culture and comes back
                // as 29.
                back.FromXml(csv.ToXml());
                Assert.Equal(29, back.PercentAsValidation);
            });
            // The width is taken from the rows after the skipped ones.
            Assert.Equal(new double[] { 1, 2, 3, 4 }, csv.ParseToSignal("title\nby\nnote\n1,2\n3,4\n",
                new System.Text.RegularExpressions.Regex(csv.RegxRow), new System.Text.RegularExpressions.Regex(csv.RegxCol), 0, 3).Data.data);
            // A file with no rows gives an empty signal.
            Assert.Equal(0, csv.ParseToSignal("", new System.Text.RegularExpressions.Regex(csv.RegxRow),
                new System.Text.RegularExpressions.Regex(csv.RegxCol), 0, 0).Rows);
        }

        [Fact]
        public void GeneratedUnitHasTheAskedFeaturesAndSets()
        {
            UnitGenerationFormatGUI gen = new UnitGenerationFormatGUI();
            // Ten rows with a 0.2 share give 8 training rows and 2 validation rows.
            gen.Rows = 10;
            gen.ValPerc = 0.2;
            gen.Custom = true;
            // A fixed seed makes the generated values the same on each run.
            gen.UseSeed = true;
            gen.Seed = 7;
            FeatureCapsule a = new FeatureCapsule(), b = new FeatureCapsule();
            // Feature a is drawn flat between 2 and 4; feature b is all zeros.
            a.Name = "a"; a.Min = 2; a.Max = 4; a.RandomMode = RandomMode.flat_distribution;
            b.Name = "b"; b.RandomMode = RandomMode.zero;
            gen.FeatureCapsules = new[] { a, b };
            DataUnit unit = new DataUnit(gen);

            unit.ReCalc(true);

            NamedSignal train = (NamedSignal)unit.TrainingSet;
            Signal val = unit.ValidationSet;
            Assert.Equal(new[] { "a", "b" }, train.ColumnDescriptors);
            Assert.Equal(8, train.Rows);
            Assert.Equal(2, val.Rows);
            // Validation takes the rows after the training rows: none is shared.
            Assert.NotEqual(train.Data[7, 0], val.Data[0, 0]);
            // Joins the 8 training and 2 validation rows into one 10-row matrix so the column
            // checks below cover every generated value.
            Matrix all = Matrix.Concat(false, train.Data, val.Data);
            // Column a must reach exactly 2 and 4, to nine decimal places, across the ten rows.
            Assert.Equal(2, all[false, 0].Min(), 9);
            Assert.Equal(4, all[false, 0].Max(), 9);
            // Column b's largest value is 0.
            Assert.Equal(0, all[false, 1].Max());

            // Without custom features, too, validation takes rows of its own.
            gen.Custom = false;
            // With custom features off the unit is regenerated, and the first training and first
            // validation values must still differ.
            unit.ReCalc(true);
            Assert.NotEqual(unit.TrainingSet.Data[0, 0], unit.ValidationSet.Data[0, 0]);

            // The wizard shows the share in whole percent.
            UnitGenerationFormatGUI shown = new UnitGenerationFormatGUI();
            // 0.29 times 100 in double arithmetic is just under 29, so showing "29" needs
            // rounding, not truncation.
            shown.ValPerc = 0.29;
            // The using block disposes the wizard control after the check; Find searches its child
            // controls by name, recursively.
            using (System.Windows.Forms.Control w = shown.Wizard)
                Assert.Equal("29", w.Controls.Find("vPercent", true)[0].Text);
        }

        [Fact]
        public void GenerationSettingsGoThroughXml()
        {
            UnitGenerationFormatGUI gen = new UnitGenerationFormatGUI();
            gen.Custom = true;
            FeatureCapsule a = new FeatureCapsule();
            a.Name = "a"; a.Min = -1; a.Max = 1; a.RandomMode = RandomMode.gauss;
            gen.FeatureCapsules = new[] { a };

            UnitGenerationFormatGUI back = new UnitGenerationFormatGUI();
            back.FromXml(gen.ToXml());
            // Seed was never set, yet the value read back equals the one saved.
            Assert.Equal(gen.Seed, back.Seed);
            Assert.Equal("a", back.FeatureCapsules[0].Name);
            Assert.Equal(RandomMode.gauss, back.FeatureCapsules[0].RandomMode);

            // Without the seed elements the format still loads, unseeded.
            XmlDocument old = gen.ToXml();
            XmlNode root = XMLProducer.RootNode(old);
            root.RemoveChild(root["Seed"]);
            back.FromXml(old);
            Assert.False(back.UseSeed);
        }

        [Fact]
        public void UnitIsImportedFromASolutionXmlFile()
        {
            // The format type is registered in TypeHolder.LoadedTypes before any XML is read back.
            TypeHolder.LoadedTypes.Add(typeof(MatrixInputFormat));
            MatrixInputFormat m = new MatrixInputFormat();
            m.SetSignal(new Matrix(2, 2, new double[] { 1, 2, 3, 4 }, false));
            DataUnit source = new DataUnit(m);
            source.Name = "Iris";
            source.ReCalc(true);
            // With ByRef off the unit's XML holds its matrix, which the import below must yield.
            source.ByRef = false;
            // Builds a Solution file by hand: the first Resource wraps the unit's root element,
            // the second, with GUID x, is empty.
            string path = TempFile("<Solution Name=\"s\" Date=\"d\"><Resource Name=\"Iris\" GUID=\"" + source.GUID
                + "\" Dependency=\"\">" + XMLProducer.RootNode(source.ToXml()).OuterXml
                + "</Resource><Resource Name=\"empty\" GUID=\"x\" Dependency=\"\"/></Solution>");

            SXMLFormatGUI sxml = new SXMLFormatGUI();
            // LoadSXML returns the units found in the file; only the Resource with content gives
            // one.
            var units = sxml.LoadSXML(path);
            // A resource without content is not listed.
            Assert.Single(units);
            Assert.Equal("Iris", units[0].Name);
            // FillData copies the selected unit's name and training data into the new unit.
            sxml.Selected = units[0];
            DataUnit unit = new DataUnit();
            sxml.FillData(unit);

            Assert.Equal("Iris", unit.Name);
            Assert.Equal(new double[] { 1, 2, 3, 4 }, unit[SetType.Training].Data.data);
            File.Delete(path);
        }

        /// <summary>
        /// Builds a unit from a rows x cols matrix counting up from start, filled row by row, with
        /// columns named name0, name1 and so on: Unit("b", 2, 2, 10) holds rows 10,11 and 12,13
        /// under b0 and b1. ReCalc fills its sets before it is returned.
        /// </summary>
        static DataUnit Unit(string name, int rows, int cols, double start)
        {
            double[] d = new double[rows * cols];
            for (int i = 0; i < d.Length; i++)
                d[i] = start + i;
            string[] names = new string[cols];
            for (int i = 0; i < cols; i++)
                names[i] = name + i;
            MatrixInputFormat m = new MatrixInputFormat();
            m.Features = cols;
            m.Names = names;
            m.SetSignal(new Matrix(rows, cols, d, false));
            DataUnit u = new DataUnit(m);
            u.ReCalc(true);
            return u;
        }

        [Fact]
        public void JoinFormatJoinsUnitsByFeaturesOrSamples()
        {
            // a is a single column 0,1,2; b has two columns with rows 10,11 and 12,13.
            DataUnit a = Unit("a", 3, 1, 0), b = Unit("b", 2, 2, 10);
            JoinFormat join = new JoinFormat();
            join.Add(a);
            join.Add(b);
            DataUnit unit = new DataUnit(join);

            // Side by side the sets are cut to the shortest unit.
            unit.ReCalc(true);
            Assert.Equal(new[] { "a0", "b0", "b1" }, ((NamedSignal)unit.TrainingSet).ColumnDescriptors);
            // Two rows survive, the shorter unit's count: row 0 is a's 0 then b's 10,11, row 1 is
            // 1,12,13, and a's third row is dropped.
            Assert.Equal(new double[] { 0, 10, 11, 1, 12, 13 }, unit.TrainingSet.Data.data);
            // The shortest unit first: the longer one is cut too.
            join.Remove(a);
            join.Add(a);
            unit.ReCalc(true);
            Assert.Equal(new double[] { 10, 11, 0, 12, 13, 1 }, unit.TrainingSet.Data.data);

            // Stacked, the feature counts must agree.
            join.JoinMode = JoinFormat.Mode.Samples;
            // Stacking rows needs equal widths; a has one feature and b two, so Validate fails.
            Assert.False(join.Validate());
            join.Remove(b);
            // c is one row holding 5, so stacking a then c gives 0,1,2,5.
            join.Add(Unit("c", 1, 1, 5));
            unit.ReCalc(true);
            Assert.Equal(new double[] { 0, 1, 2, 5 }, unit.TrainingSet.Data.data);

            // The host unit can not be part of its own join.
            Assert.False(join.Acceptable(new[] { a, unit }));
        }

        [Fact]
        public void DataSourceFeedsItsUnitsAsSignals()
        {
            DataSourceGui ds = new DataSourceGui();
            ds.Add(Unit("a", 3, 2, 0));
            ds.Add(Unit("b", 2, 2, 10));
            // Removes the second column by the name it has in unit a.
            ds.RemoveColumn("a1");
            // The optimizer's table (1 kept, 0 removed) written back leaves the choice as it was.
            ds.OptTable.OptSettings = ds.OptTable.OptSettings;
            // Feature 0 is kept and feature 1 is not.
            Assert.True(ds.Kept(ds.IncommingFeatures[0]) && !ds.Kept(ds.IncommingFeatures[1]));
            // Preserve passes values unchanged, as the raw 0,2,4 below show.
            ds.SetAction(ds.IncommingFeatures[0], DataSource.Action.Preserve);

            // One unit an epoch, the removed column left out.
            Assert.Equal(3, ds.StepToNextEpoch(SetType.Training));
            // The first epoch plays unit a and the step returned its row count, 3; the range 0, 3
            // covers all three rows.
            ds.SetActiveRange(SetType.Training, 0, 3);
            // Column a0 of rows 0,1 / 2,3 / 4,5 is 0,2,4; a1 is left out.
            Assert.Equal(new double[] { 0, 2, 4 }, ds.GetSignal()[0].Data.data);
            Assert.Equal(2, ds.StepToNextEpoch(SetType.Training));
            ds.SetActiveRange(SetType.Training, 1, 1);
            // The second epoch plays b, whose row 1 is 12,13; only 12 comes through, so the
            // removed column is b's second as well.
            Assert.Equal(new double[] { 12 }, ds.GetSignal()[0].Data.data);

            // A unit with no rows: the first epoch is empty, and the step returns.
            DataSourceGui empty = new DataSourceGui();
            empty.Add(Unit("e", 0, 2, 0));
            // The step runs on a separate task with a ten-second wait, so a hang fails the test
            // instead of blocking it.
            System.Threading.Tasks.Task<int> step = System.Threading.Tasks.Task.Run(() => empty.StepToNextEpoch(SetType.Training));
            Assert.True(step.Wait(10000));
            Assert.Equal(0, step.Result);

            // Saved with no playlist (every unit played) and read back.
            TypeHolder.LoadedTypes.Add(typeof(ExtractFilter));
            // Both filter types are registered before the data source is read back from XML.
            TypeHolder.LoadedTypes.Add(typeof(ScNrFilterII));
            DataSourceGui back = new DataSourceGui();
            // Read back under de-DE, where the decimal mark is a comma, DefaultX must still equal
            // the saved value.
            InCulture("de-DE", () => back.FromXml(ds.ToXml()));
            Assert.Null(back.PlayList);
            Assert.Equal(ds.DefaultX, back.DefaultX);

            // An unknown column name throws IndexOutOfRangeException.
            Assert.Throws<IndexOutOfRangeException>(() => ds.RemoveColumn("nope"));
            // The current epoch is b with two rows, so a range of three rows throws.
            Assert.Throws<IndexOutOfRangeException>(() => ds.SetActiveRange(SetType.Training, 0, 3));
        }

        [Fact]
        public void DataSourceKeepsItsColumnChoicesWhenItsUnitIsReloaded()
        {
            // Two rows: x is 0 and 10, y is 1 and 3, z is 1 in both.
            string path = TempFile("x,y,z\n0,1,1\n10,3,1\n");
            CVSFileGUI csv = Csv(path);
            csv.ValPercent = 0;
            DataUnit unit = new DataUnit(csv);
            unit.ReCalc(true);
            DataSource ds = new DataSource();
            ds.Add(unit);
            ds.Apply();
            // z is dropped and y passes unchanged, leaving x to be scaled.
            ds.RemoveColumn("z");
            ds.SetAction(ds.IncommingFeatures[1], DataSource.Action.Preserve);
            // x is scaled over 0..10, then the learned bounds are kept.
            ds.StepToNextEpoch(SetType.Training);
            ds.ScNrAdaptation = ScNrFilterII.AdaptationMode.Fixed;

            // The new values lie outside the learned bounds: x is 20 and 10, y is 7 and 5.
            File.WriteAllText(path, "x,y,z\n20,7,1\n10,5,2\n");
            unit.ReCalc(true);
            ds.StepToNextEpoch(SetType.Training);
            ds.SetActiveRange(SetType.Training, 0, 2);
            // The numbers fit 0..10 mapped onto -1..1: x of 20 gives 3 and x of 10 gives 1, y
            // keeps 7 and 5, and z stays out.
            Assert.Equal(new double[] { 3, 7, 1, 5 }, ds.GetSignal()[0].Data.data);

            // y set to Scale with the bounds fixed has none learned yet; it reloads at the middle.
            ds.SetAction(ds.IncommingFeatures[1], DataSource.Action.Scale);
            unit.ReCalc(true);
            ds.StepToNextEpoch(SetType.Training);
            ds.SetActiveRange(SetType.Training, 0, 2);
            // x still reads 3 and 1; y gives 0 in both rows.
            Assert.Equal(new double[] { 3, 0, 1, 0 }, ds.GetSignal()[0].Data.data);
            File.Delete(path);
        }

        /// <summary>
        /// A GridItem that only reports a label and a value, for building
        /// PropertyValueChangedEventArgs; the default label is the Scale/Normalize setting's name,
        /// and the other members return null or fixed values.
        /// </summary>
        class Item : System.Windows.Forms.GridItem
        {
            object value;
            string label;
            public Item(object value, string label = "Scale/Normalize") { this.value = value; this.label = label; }
            public override System.Windows.Forms.GridItemCollection GridItems { get { return null; } }
            public override System.Windows.Forms.GridItemType GridItemType { get { return System.Windows.Forms.GridItemType.Property; } }
            public override string Label { get { return label; } }
            public override System.Windows.Forms.GridItem Parent { get { return null; } }
            public override System.ComponentModel.PropertyDescriptor PropertyDescriptor { get { return null; } }
            public override object Value { get { return value; } }
            public override bool Select() { return true; }
        }

        [Fact]
        public void DataSourceSettingsScaleOrNormalizeEveryFeature()
        {
            DataSourceGui ds = new DataSourceGui();
            ds.Add(Unit("a", 3, 2, 0));
            Jaltavan.GLib.Gui.SettingsTable t = new DataSourceSettings(ds).GetSettings();
            Jaltavan.GLib.Gui.FusingPropertySetting sn = null;
            // Finds the setting by its shown name; sn stays null if none has that name.
            foreach (int k in t.Keys)
                if (t[k].Name == "Scale/Normalize") sn = t[k];
            // From the shown Scale to Normalize and back: the features follow both changes.
            foreach (int choice in new[] { 2, 1 })
            {
                // The new value is an enum of the setting's own type with the number choice; the
                // old value passed is the setting's current one.
                sn.OnUpdate(new System.Windows.Forms.PropertyValueChangedEventArgs(new Item(Enum.ToObject(sn.Value.GetType(), choice)), sn.Value));
                // After each change the first kept feature's action has the same number as the
                // choice, 2 and then 1.
                Assert.Equal((DataSource.Action)choice, ds.GetAction(ds.KeeptFeatures[0]));
            }
            // A bound typed as text that is not a number changes nothing.
            double min = ds.GetScale(ds.KeeptFeatures[0]).MinOut;
            sn.OnUpdate(new System.Windows.Forms.PropertyValueChangedEventArgs(new Item("", "Scale Min"), ""));
            Assert.Equal(min, ds.GetScale(ds.KeeptFeatures[0]).MinOut);
        }

        /// <summary>
        /// Writes a w x h PNG filled with one colour into dir and returns its path; the Graphics is
        /// disposed before saving and the bitmap after.
        /// </summary>
        static string Png(string dir, string name, int w, int h, System.Drawing.Color c)
        {
            string file = Path.Combine(dir, name);
            using (System.Drawing.Bitmap b = new System.Drawing.Bitmap(w, h))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(b))
                    g.Clear(c);
                b.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            }
            return file;
        }

        [Fact]
        public void ImagesWithClassesLoadIntoAUnit()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            ImageInputFormatGUI img = new ImageInputFormatGUI();
            // Three images: a 4x2 white, b 3x3 black, c 2x2 white; each becomes 2x2, four pixel
            // values.
            img.FilePaths = new[] { Png(dir, "a.png", 4, 2, System.Drawing.Color.White), Png(dir, "b.png", 3, 3, System.Drawing.Color.Black),
                Png(dir, "c.png", 2, 2, System.Drawing.Color.White) };
            img.ImageSize = new System.Drawing.Size(2, 2);
            img.InterpMode = 2;
            // 0.34 of three rows gives one validation row, the last file, c.
            img.ValPart = 0.34;
            img.ClassAss = true;
            // As the wizard does: resample each image, convert the classed ones, in file order.
            Matrix rows = new Matrix(0, 4);
            foreach (string f in img.FilePaths)
            {
                // Each file is resampled with the format's own aspect, compatibility, scale and
                // background settings, stored under its path, and appended as one four-value row
                // to a matrix that starts empty.
                img.ImageHash[f] = img.FixedSize(img.LoadImage(f), 2, 2, img.ForceAspect, img.Compatibility, img.Scale, img.BgColor);
                img.ImageClass[f] = f.EndsWith("b.png") ? "dark" : "light";
                rows = Matrix.Concat(false, rows, new Matrix(1, 4, img.BitmapToDoubleRow(img.ImageHash[f]), false));
            }
            img.Buffer = rows;
            DataUnit unit = new DataUnit(img);
            unit.ReCalc(true);

            NamedSignal train = (NamedSignal)unit.TrainingSet;
            // Four pixel columns, then one class column for each of the two classes.
            Assert.Equal(new[] { "Pixel0", "Pixel1", "Pixel2", "Pixel3", "C_dark", "C_light" }, train.ColumnDescriptors);
            // The wide image is fitted and padded below with the background (red: a third).
            Assert.Equal(new double[] { 1, 1, 1 / 3.0, 1 / 3.0, 0, 1 }, Row(train, 0), new Tolerance());
            // Scaled to width 2, the 4x2 image becomes 2x1, so its top row is white (1) and its
            // bottom row background; the black image gives four zeros and class dark.
            Assert.Equal(new double[] { 0, 0, 0, 0, 1, 0 }, Row(train, 1));
            Assert.Equal(new double[] { 1, 1, 1, 1, 0, 1 }, Row(unit.ValidationSet, 0));

            // Cropped, the wide image fills the size; stretched, too.
            Assert.Equal(new double[] { 1, 1, 1, 1 }, img.BitmapToDoubleRow(img.FixedSize(img.LoadImage(img.FilePaths[0]), 2, 2, true, false, false)));
            // These calls pass no background colour; their fourth and sixth arguments sit where
            // ForceAspect and Scale went in the resampling loop.
            Assert.Equal(new double[] { 1, 1, 1, 1 }, img.BitmapToDoubleRow(img.FixedSize(img.LoadImage(img.FilePaths[0]), 2, 2, false, false, true)));

            ImageInputFormatGUI back = new ImageInputFormatGUI();
            back.FromXml(img.ToXml());
            Assert.Equal("dark", back.ImageClass[img.FilePaths[1]]);
            // The read-back format keeps the class map and the pixel buffer.
            Assert.Equal(rows.data, back.Buffer.data);

            // The wizard's last page shows the share in whole percent and keeps it.
            img.ValPart = 0.29;
            // 0.29 times 100 is just under 29 in double arithmetic; after the page is built and
            // disposed the share must still be exactly 0.29.
            new ImageInputEndStage(img, null).Dispose();
            Assert.Equal(0.29, img.ValPart);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Compares doubles within 1e-9; GetHashCode returns 0 for every value, so values counted
        /// as equal never hash differently.
        /// </summary>
        class Tolerance : System.Collections.Generic.IEqualityComparer<double>
        {
            public bool Equals(double a, double b) { return Math.Abs(a - b) < 1e-9; }
            public int GetHashCode(double a) { return 0; }
        }
    }
}
