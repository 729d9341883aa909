/*
 * Shows how far an optimization run has got and plots a history of fitness values. SetExemplar,
 * Exemplars and SetFitness only store values. SyncGui later copies them into the progress bar, the
 * label and the graph.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jaltavan.Core;

namespace Jaltavan.Plugins.Optimization {
    /// <summary>
    /// A custom UI form for Optimizers complete with fitness graphs.
    /// </summary>
    public partial class OptProgress<T> : UserControl, CustomProgressUI, DeSynced {
        /// <summary>
        /// Inverted fitness values, one per accepted exemplar, plotted in the order they arrived.
        /// </summary>
        List<double> flist = new List<double>();

        BasicOptimizer<T> dad;

        public OptProgress(BasicOptimizer<T> dad) {
            InitializeComponent();
            this.dad = dad;

            this.genProgress.Minimum = 0;
        }
        
        /// <summary>
        /// Clears only the position; the total and the fitness history stay.
        /// </summary>
        public void Reset() {
            genv = 0;
        }

        public void SetExemplar(int exemplar) {
            genv = exemplar;
        }
        int genv;
        int genm;
        public int Exemplars {
            get { return genm; }
            set { genm = value; }
        }


        /// <summary>
        /// A NaN fitness, which OptimaCore sends when its current exemplar is set, clears the
        /// position and the history.
        /// </summary>
        public void SetFitness(double fitness, int exemplar) {
            if (double.IsNaN(fitness)) {
                genv = 0;
                flist = new List<double>();
                return;
            }

            // -ln puts the value in the form OptimaCore keeps the optimizer's best fitness in, so
            // the two can be compared; for example 0.1 becomes about 2.303.
            fitness = FitnessInverter.Invert(fitness);

            // Values below the optimizer's current best are not recorded.
            if (fitness >= dad.BestFitness) {
                flist.Add(fitness);
            }
        }


        public void ReDraw() {
            throw new Exception("The method or operation is not implemented.");
        }

        public void SyncGui() {
            // A hidden control is not updated.
            if (!this.Visible) {
                return;
            }
            this.genProgress.Minimum = 0;
            this.genProgress.Maximum = genm;
            this.genProgress.Value = genv;
            this.genLabel.Text = "(" + genv + "/" + genm + ")";

            // The x axis numbers the recorded points from 1, so three values are drawn at 1, 2 and
            // 3.
            int[] axis = new int[flist.Count];

            
            for (int i = 0; i < flist.Count; i++) {
                axis[i] = i + 1;
            }

            fitHistGraph.Clear();
            NPlot.LinePlot lp = new NPlot.LinePlot();
            lp.OrdinateData = flist.ToArray();
            lp.AbscissaData = axis;
            fitHistGraph.Add(lp);
            this.fitHistGraph.Title = "Best Fitness";
            fitHistGraph.Refresh();
        }
    }
}
