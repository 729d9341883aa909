/*
 * Draws a histogram of prediction errors for the training and validation data held by the owning
 * EAControl. New good data or a change of metric recomputes the errors with the chosen metric,
 * wraps them with feature names in a data unit and attaches that unit to the embedded histogram.
 * Histogram selections can be sent to a chosen data unit through SelectionMade, and the errors can
 * be exported as a new data unit in the analyzer's context.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jaltavan.Learning;
using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Visualizers;
using Jaltavan.Data;
using Jaltavan.GLib.Gui;

namespace Jaltavan.Plugins
{
    /// <summary>
    /// EDistributionPlot shows a histogram of the prediction error distribution.
    /// </summary>
    public partial class EDistributionPlot : UserControl, DeSynced, PostProcessLink
    {
        ErrorHist eh;
        /// <summary>
        /// True after a good-data notification, and reset when both error sets come out empty;
        /// drawing and syncing are skipped while false.
        /// </summary>
        bool initialized = false;
        ErrorMetric errorMetric;
        /// <summary>
        /// Stays null with the parameterless constructor, and PlotHistogram reads all its data
        /// through it.
        /// </summary>
        EAControl dad;

        public EDistributionPlot()
        {
            InitializeComponent();
            InitRest();
            eh = new ErrorHist();
            histContainer.ContentPanel.Controls.Add(eh);
            eh.Dock = DockStyle.Fill;
        }


        public EDistributionPlot(EAControl dad)
            : this()
        {
            this.dad = dad;
        }

        private void InitRest()
        {
            // Keeps the current choice across refills and detaches the handler so clearing items
            // does not replot; otherwise falls back to the configured default, "Linear" if unset.
            string preparedText = emetCombo.Text;
            emetCombo.SelectedIndexChanged -= new EventHandler(metricChanged);
            emetCombo.Items.Clear();
            for (int j = 0; j < SysLib.ErrorMetricLib.Length; j++)
            {
                emetCombo.Items.Add(SysLib.ErrorMetricLib[j].Name);
            }
            emetCombo.Text = emetCombo.Items.Contains(preparedText) ? preparedText : ConfigManager.GetParam("ErrorAnalyzer_DefaultMetric", "Linear");
            emetCombo.SelectedIndexChanged += new EventHandler(metricChanged);
            // Can be null if no metric has that name; CalcMetric then returns null and plotting
            // stops.
            errorMetric = this.GetMetric(emetCombo.Text);
        }

        internal void HandleNewData(bool goodData)
        {
            initialized = goodData;
            if (!initialized)
                return;
            InitRest();
            PlotHistogram();
        }

        private void metricChanged(object sender, EventArgs e)
        {
            errorMetric = GetMetric(emetCombo.Text);
            PlotHistogram();
        }


        /// <summary>
        /// Linear search by name; the first match wins.
        /// </summary>
        private ErrorMetric GetMetric(string p)
        {
            foreach (ErrorMetric em in SysLib.ErrorMetricLib)
            {
                if (em.Name == p)
                    return em;
            }
            return null;
        }

        string[] Names { get { return dad.FeatureNames; } }


        void PlotHistogram()
        {
            if (!initialized)
                return;
            DataUnit du = new DataUnit();
            Signal trainErr = CalcMetric(dad.TrainingData);
            Signal valErr = CalcMetric(dad.ValidationData);
            if (trainErr == null || valErr == null)
                return;
            NamedSignal res = new NamedSignal(trainErr.Data, Names);
            NamedSignal val = new NamedSignal(valErr.Data, Names);
            // Both sets empty marks the plot uninitialized, so ReDraw and SyncGui do nothing until
            // new good data arrives.
            if (res.Rows == 0 && val.Rows == 0)
            {
                initialized = false;
                return;
            }
            // Training errors go first, validation errors second, and the third slot is left null.
            du.InputFormat = new SignalArrayFormat(new NamedSignal[] { res, val, null });
            du.ByRef = true;
            du.Dirty = true;
            du.ReCalc(true);
            eh.AttachTo(du);
            eh.ReDraw();
        }

        private Signal CalcMetric(Signal[] inputs)
        {
            Signal ME = null;
            try
            {
                // Elements 0 and 1 of the set are passed; any failure, including a null metric,
                // yields null.
                ME = errorMetric.GetError(inputs[0], inputs[1]);

            }
            catch { }

            return ME;
        }

        #region DeSynced Members

        public void ReDraw()
        {
            if (Visible && initialized)
                eh.ReDraw();
        }

        public void SyncGui()
        {
            if (Visible && initialized)
            {
                // The send button is enabled only when either set has at least one selected row.
                if (eh.DataUnit.GetSelection(SetType.TrainingSet).Count > 0 ||
                    eh.DataUnit.GetSelection(SetType.ValidationSet).Count > 0)
                    sendPreProBut.Enabled = true;
                else
                    sendPreProBut.Enabled = false;

                eh.SyncGui();
            }
        }

        #endregion


        private void sendPreProBut_Click(object sender, EventArgs e)
        {
            DataUnitPicker dup = new DataUnitPicker();
            dup.StartPosition = FormStartPosition.CenterParent;
            // Modal; Selected stays null when nothing is picked, and then no event is raised.
            dup.ShowDialog(this.Parent);           
            if (dup.Selected != null)
                OnSelectionMade(dup.Selected, eh.DataUnit);
        }

        public event SomeEventHandler<DataUnit, IndexedDataUnit> SelectionMade;
        private void OnSelectionMade(DataUnit d, IndexedDataUnit id)
        {
            // Exceptions thrown by subscribers are swallowed.
            try
            {
                if (SelectionMade != null)
                    SelectionMade(d, id); 
            }
            catch { }
        }

        private void sendDUBut_Click(object sender, EventArgs e)
        {
            // Export columns get an "E_" prefix, so a feature named Speed becomes E_Speed.
            List<string> nns = new List<string>();
            foreach (string s in dad.FeatureNames)
            {
                nns.Add("E_" + s);
            }
            Signal trainErr = CalcMetric(dad.TrainingData);
            Signal valErr = CalcMetric(dad.ValidationData);
            if (trainErr == null || valErr == null)
                return;
            NamedSignal res = new NamedSignal(trainErr.Data, nns.ToArray());
            NamedSignal val = new NamedSignal(valErr.Data, nns.ToArray());
            GDataUnit du = new GDataUnit();
            du.InputFormat = new SignalArrayFormat(new NamedSignal[] { res, val, null });
            du.ByRef = true;
            du.Dirty = true;
            du.ReCalc(true);
            du.Name = "ErrorData";
            // The new unit is added to the context, then passed as both event arguments.
            dad.ERA.Context.DataUnits.Add(du);
            OnSelectionMade(new IndexedDataUnit(du), new IndexedDataUnit(du));
        }
    }

    internal class ErrorHist : Jaltavan.Plugins.HistoVisualizer.Histogram, NoPlugin
    {
        public ErrorHist()
        {
            // Hides the first item of the inherited histogram's tool strip.
            this.HedStrip.Items[0].Visible = false;
        }
    }
}
