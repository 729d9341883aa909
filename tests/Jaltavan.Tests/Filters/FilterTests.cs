using System;
using System.Collections.Generic;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Maths;
using Jaltavan.Plugins;
using Jaltavan.Plugins.Data;
using Xunit;

namespace Jaltavan.Tests.Filters
{
    public class FilterTests
    {
        /// <summary>A unit holding the rows as its training set, run through the filters.</summary>
        static DataUnit Unit(int columns, double[] rows, params UnitFilter[] filters)
        {
            MatrixInputFormat format = new MatrixInputFormat();
            format.SetSignal(new Matrix(rows.Length / columns, columns, rows, true));
            DataUnit unit = new DataUnit(format);
            foreach (UnitFilter f in filters)
                unit.AddFilter(f);
            unit.ReCalc(true);
            return unit;
        }

        static double[] Training(DataUnit unit)
        {
            return unit[SetType.Training].Data.data;
        }

        // After the first fill the units are recalculated as the filter stack does it, from the
        // data they hold, so the columns keep their identities.
        [Fact]
        public void MovingAverageSmoothsTheSelectedColumn()
        {
            AverageFilterGUI f = new AverageFilterGUI();
            f.Window = 3;
            f.Selected = new ColumnSelection(true);
            DataUnit unit = Unit(1, new double[] { 1, 2, 3, 4, 5, 6 }, f);
            Assert.Equal(new double[] { 1, 1.5, 2, 3, 4, 5 }, Training(unit));

            // Saved with its data and opened again, the unit smooths the same column.
            TypeHolder.LoadedTypes.Add(typeof(AverageFilterGUI));
            unit.ByRef = false;
            DataUnit back = new DataUnit();
            back.FromXml(unit.ToXml());
            TypeHolder.LoadedTypes.Remove(typeof(AverageFilterGUI));
            back.ReCalc(true);
            Assert.Equal(Training(unit), Training(back));
        }

        [Fact]
        public void FilterDraggedOntoTheNextRowTakesItsPlace()
        {
            AverageFilterGUI a = new AverageFilterGUI(), b = new AverageFilterGUI(), c = new AverageFilterGUI();
            DataUnit unit = Unit(1, new double[] { 1, 2 }, a, b, c);
            using (Jaltavan.Preprocess.FilterStackManager stack = new Jaltavan.Preprocess.FilterStackManager())
            {
                stack.ActiveDataUnit = unit;
                // What the list hands on when row 0 is dropped onto row 1.
                typeof(Jaltavan.Preprocess.FilterStackManager).GetMethod("filterStackList_ItemNotReallyInsertedEvent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(stack, new object[] { null, new Jaltavan.GLib.Gui.ItemNotReallyInsertedEventArgs(0, 2, new System.Windows.Forms.ListViewItem(), typeof(System.Windows.Forms.ListViewItem)) });
            }
            Assert.Equal(new UnitFilter[] { b, a, c }, unit.Filters);
        }

        [Fact]
        public void CropKeepsTheFirstRowsAndRejectsTooLargeAPercentage()
        {
            var f = new Jaltavan.Plugins.Data.CropFilterGUI();
            f.Mode = CropMode.Start;
            f.Style = CropStyle.Sample;
            f.NumSamples = 2;
            DataUnit unit = Unit(2, new double[] { 1, 2, 3, 4, 5, 6 }, f);
            Assert.Equal(new double[] { 1, 2, 3, 4 }, Training(unit));

            // Over 100 percent is refused with an error and set back to 100.
            f.Style = CropStyle.Percentage;
            f.Percent = 150;
            unit.ReCalc(false);
            Assert.True(f.HasErrors);
            Assert.Equal(100, f.Percent);
        }

        [Fact]
        public void DftOfASineHasItsPeakAtTheSineFrequency()
        {
            double[] x = new double[16];
            for (int i = 0; i < x.Length; i++)
                x[i] = Math.Sin(2 * Math.PI * 2 * i / x.Length);
            var f = new Jaltavan.Plugins.Data.DFTFilterGUI();
            f.Outtype = DFTOutputType.Abs;
            double[] y = Training(Unit(1, x, f));
            Assert.Equal(8, y[2], 9);
            Assert.Equal(8, y[14], 9);
            Assert.Equal(0, y[0], 9);
            Assert.Equal(0, y[5], 9);
        }

        [Fact]
        public void DwtAddsApproximationAndDetailsThatSumToTheSignal()
        {
            DWTFilterGUI f = new DWTFilterGUI();
            DataUnit unit = Unit(1, new double[] { 1, 2, 3, 4, 5, 6, 7, 8 }, f);
            Assert.Equal(new[] { "Column 1", "Column 1_A2", "Column 1_D2", "Column 1_D1" }, unit.Info.GetNames());
            Matrix m = unit[SetType.Training].Data;
            for (int r = 0; r < 8; r++)
                Assert.Equal(m[r, 0], m[r, 1] + m[r, 2] + m[r, 3], 9);

            // The sets are transformed together and each gets back the rows of its own samples,
            // the test set those after training and validation.
            unit.InputBuffer = new Signal[] { new Signal(new Matrix(2, 1, new double[] { 1, 2 }, true)),
                new Signal(new Matrix(2, 1, new double[] { 3, 4 }, true)), new Signal(new Matrix(2, 1, new double[] { 5, 6 }, true)) };
            unit.ReCalc(false);
            m = unit[SetType.Testing].Data;
            for (int r = 0; r < 2; r++)
                Assert.Equal(m[r, 0], m[r, 1] + m[r, 2] + m[r, 3], 9);

            // Another wavelet chosen in the settings tells the unit that its output is stale.
            int changes = 0;
            f.FilterChanged += x => changes++;
            Jaltavan.Settings.Setting<int> wavelet = (Jaltavan.Settings.Setting<int>)f.GetSettings().Find(x => x.Name == "Wavelet");
            wavelet.Value = 1;
            wavelet.OnValueChanged();
            Assert.Equal(1, changes);

            // Saved and read back, it keeps the feature it decomposes.
            f.SelectedFeature = 1;
            DWTFilterGUI back = new DWTFilterGUI();
            back.FromXml(f.ToXml());
            Assert.Equal(1, back.SelectedFeature);
        }

        // The three sets are filtered as one sequence and each gets its own part of it back.
        [Fact]
        public void FirFiltersTheSetsAsOneSequence()
        {
            FIRFilterGUI f = new FIRFilterGUI();
            DataUnit unit = Unit(1, new double[] { 1 }, f);
            unit.InputBuffer = new Signal[] { new Signal(new Matrix(2, 1, new double[] { 1, 2 }, true)),
                new Signal(new Matrix(2, 1, new double[] { 3, 4 }, true)), new Signal(new Matrix(2, 1, new double[] { 5, 6 }, true)) };
            unit.ReCalc(false);
            double[] expected = { 0.5, 1.5, 2.5, 3.5, 4.5, 5.5 };
            for (int i = 0; i < expected.Length; i++)
                Assert.Equal(expected[i], unit[(SetType)(i / 2)].Data[i % 2, 0], 9);

            // Coefficients typed in the settings filter the data from then on.
            Jaltavan.Settings.Setting<string> coefficients = (Jaltavan.Settings.Setting<string>)f.GetSettings().Find(x => x.Name == "Filter");
            coefficients.Value = "[1 -1]";
            coefficients.OnValueChanged();
            unit.ReCalc(false);
            Assert.All(unit[SetType.Validation].Data.data, y => Assert.Equal(1, y, 9));

            // Saved and read back, it keeps its feature, its coefficients and its off switch.
            f.Active = false;
            f.SelectedFeature = 2;
            f.Filter = new Jaltavan.Maths.Filters.DigitalFilter("Filters", "Step", new double[] { 1, -1 });
            FIRFilterGUI back = new FIRFilterGUI();
            back.FromXml(f.ToXml());
            Assert.Equal(2, back.SelectedFeature);
            Assert.Equal(new double[] { 1, -1 }, back.Filter.FilterData);
            Assert.False(back.Active);
        }

        [Fact]
        public void OutlierOfTheSelectedColumnIsRemoved()
        {
            OutlierFilterGUI f = new OutlierFilterGUI();
            DataUnit unit = Unit(1, new double[] { 1, 2, 1, 2, 1, 2, 1, 2, 1, 100 }, f);
            f.Selected[unit.Info[0]] = true;
            unit.ReCalc(false);
            Assert.Equal(new double[] { 1, 2, 1, 2, 1, 2, 1, 2, 1 }, Training(unit));
        }

        [Fact]
        public void ColumnsAreRenamedAndReordered()
        {
            Rename rename = new Rename();
            ReorderGui reorder = new ReorderGui();
            DataUnit unit = Unit(3, new double[] { 1, 2, 3, 4, 5, 6 }, rename, reorder);
            FilterInfo info = unit.Info;
            rename.Renames.Add(new KeyValuePair<ColumnInfo, string>(info[2], "Target"));
            reorder.Moves.Add(new KeyValuePair<ColumnInfo, int>(info[2], 0));
            unit.ReCalc(false);
            Assert.Equal(new[] { "Target", "Column 1", "Column 2" }, unit.Info.GetNames());
            Assert.Equal(new double[] { 3, 1, 2, 6, 4, 5 }, Training(unit));
        }

        [Fact]
        public void ExpressionAddsAColumnAndRefusesABrokenFormula()
        {
            ExpressionFilterGUI f = new ExpressionFilterGUI();
            DataUnit unit = Unit(2, new double[] { 1, 2, 3, 4 }, f);
            f.Target = unit.Info[0];
            f.Add("Sum", "$0+$1*d");
            unit.ReCalc(false);
            Assert.Equal(new[] { "Column 1", "Column 2", "Sum" }, unit.Info.GetNames());
            Assert.Equal(new double[] { 1, 2, 3, 3, 4, 15 }, Training(unit));

            Assert.Throws<ArgumentException>(() => f.Add("Bad", "$0+"));
        }

        // Through the settings as the filter stack edits them: the Add box, then the column's own.
        [Fact]
        public void ExpressionCorrectedAfterAnErrorAddsItsColumn()
        {
            ExpressionFilterGUI f = new ExpressionFilterGUI();
            DataUnit unit = Unit(2, new double[] { 1, 2, 3, 4 }, f);
            Jaltavan.Settings.Setting<string> add = (Jaltavan.Settings.Setting<string>)f.GetSettings().Find(x => x.Name == "Add");
            add.Value = "Bad: $9*2";
            add.OnValueChanged();
            unit.ReCalc(false);
            Assert.True(f.HasErrors);

            Jaltavan.Settings.Setting<string> bad = (Jaltavan.Settings.Setting<string>)f.GetSettings().Find(x => x.Name == "Bad");
            bad.Value = "$1-1";
            bad.OnValueChanged();
            unit.ReCalc(false);
            Assert.False(f.HasErrors);
            Assert.Equal(new double[] { 1, 2, 1, 3, 4, 3 }, Training(unit));

            // A refused formula adds no column and stays the filter's error through the recalculation.
            add.Value = "Worse: $0+foo";
            add.OnValueChanged();
            unit.ReCalc(false);
            Assert.True(f.HasErrors);
            Assert.Equal(3, unit.Info.Count);

            // A formula changed to read more columns is bound to them afresh.
            add.Value = "Two: $0*2";
            add.OnValueChanged();
            unit.ReCalc(false);
            Jaltavan.Settings.Setting<string> two = (Jaltavan.Settings.Setting<string>)f.GetSettings().Find(x => x.Name == "Two");
            two.Value = "$0+$1";
            two.OnValueChanged();
            unit.ReCalc(false);
            Assert.False(f.HasErrors);
            Assert.Equal(new double[] { 1, 2, 1, 3, 3, 4, 3, 7 }, Training(unit));
        }

        [Fact]
        public void AUnitIsClearedOnceItsOnlyFilterFaultyFromTheStartIsRemoved()
        {
            DataUnit unit = Unit(2, new double[] { 1, 2, 3, 4 });
            ExpressionFilterGUI f = new ExpressionFilterGUI();
            unit.AddFilter(f);
            unit.ReEval();
            Jaltavan.Settings.Setting<string> add = (Jaltavan.Settings.Setting<string>)f.GetSettings().Find(x => x.Name == "Add");
            add.Value = "Sum: $0+foo";
            add.OnValueChanged();
            unit.ReCalc(false);
            Assert.True(unit.HasErrors);

            // The output never left the input, yet the unit must tell its views it is well again.
            unit.Filters.Remove(f);
            unit.ReCalc(false);
            Assert.False(unit.HasErrors);
        }

        [Fact]
        public void ExtractSplitMovesTheSelectedColumnToAChildUnit()
        {
            Context context = new Context();
            DataUnit unit = Unit(3, new double[] { 1, 2, 3, 4, 5, 6 });
            context.DataUnits.Add(unit);
            ExtractFilterGui f = new ExtractFilterGui();
            f.Mode = ExtractMode.Split;
            unit.AddFilter(f);
            unit.ReEval();
            f.Selected[f.IncommingInfo[1]] = true;
            unit.ReCalc(false);
            Assert.Equal(new double[] { 1, 3, 4, 6 }, Training(unit));
            DataUnit child = context.DataUnits[1];
            Assert.Equal(new[] { "Column 2" }, child.Info.GetNames());
            Assert.Equal(new double[] { 2, 5 }, Training(child));

            // Locked down, as a refill does, the filter has no selection and shows the notice.
            f.LockDown();
            Assert.Contains(f.GetSettings(), x => x.Name == "Active");
        }

        // Deployed as SOM View does it; each set is clustered by the map of two units at 0 and 10.
        [Fact]
        public void SomClustersAreAddedToTheValidationSetToo()
        {
            DataUnit unit = Unit(1, new double[] { 1 });
            unit.InputBuffer = new Signal[] { new Signal(new Matrix(2, 1, new double[] { 1, 9 }, true)),
                new Signal(new Matrix(2, 1, new double[] { 8, 2 }, true)), new Signal(new Matrix(1, 1, new double[] { 7 }, true)) };
            unit.ReCalc(false);
            IndexedDataUnit view = new IndexedDataUnit(unit);
            view.AddFilter(new SOMClusterFilterGUI(new Matrix(1, 2, new double[] { 0, 10 }, true), new Matrix(1, 2, new double[] { 0, 1 }, true), new ScaleInfo[0]));
            view.FlattenAndDeployFilters();
            Assert.Equal(new double[] { 1, 1, 0, 9, 0, 1 }, Training(unit));
            Assert.Equal(new double[] { 8, 0, 1, 2, 1, 0 }, unit[SetType.Validation].Data.data);

            // Ids that skip a number (a cluster no unit won) give each cluster its own column too,
            // the lowest id first.
            unit.Filters.Clear();
            view.AddFilter(new SOMClusterFilterGUI(new Matrix(1, 2, new double[] { 0, 10 }, true), new Matrix(1, 2, new double[] { 3, 1 }, true), new ScaleInfo[0]));
            view.FlattenAndDeployFilters();
            Assert.Equal(new double[] { 1, 0, 1, 9, 1, 0 }, Training(unit));
            Assert.Equal(new double[] { 8, 1, 0, 2, 0, 1 }, unit[SetType.Validation].Data.data);
        }

        [Fact]
        public void SelectKeepsOrRemovesTheRowsOfTheCondition()
        {
            SelectFilterGUI f = new SelectFilterGUI();
            f.Select = "[Column 1] > 2";
            DataUnit unit = Unit(1, new double[] { 1, 3, 2, 5 }, f);
            Assert.Equal(new double[] { 3, 5 }, Training(unit));

            f.Mode = SelectFilter.OpMode.Remove;
            unit.ReCalc(false);
            Assert.Equal(new double[] { 1, 2 }, Training(unit));

            f.Select = "[No such column] > 2";
            unit.ReCalc(false);
            Assert.True(f.HasErrors);
        }

        [Fact]
        public void ScriptIsCompiledAndDoublesAColumn()
        {
            ScriptFilter f = new ScriptFilter();
            Assert.Equal("ok.", f.Compile(ScriptFilter.Template.Replace("// Change m here.", "for (int r = 0; r < m.Rows; r++) m[r, 1] *= 2;")));
            DataUnit unit = Unit(2, new double[] { 1, 2, 3, 4 }, f);
            Assert.Equal(new double[] { 1, 4, 3, 8 }, Training(unit));

            // Code that does not compile leaves the running script as it was.
            Assert.Contains("error", f.Compile("class Broken {"));
            unit.ReCalc(false);
            Assert.Equal(new double[] { 1, 4, 3, 8 }, Training(unit));

            // A saved unit gets the script back, compiled again.
            TypeHolder.LoadedTypes.Add(typeof(ScriptFilter));
            TypeHolder.LoadedTypes.Add(typeof(MatrixInputFormat));
            unit.ByRef = false;
            DataUnit back = new DataUnit();
            back.FromXml(unit.ToXml());
            back.ReCalc(false);
            Assert.Equal(new double[] { 1, 4, 3, 8 }, Training(back));
        }
    }
}
