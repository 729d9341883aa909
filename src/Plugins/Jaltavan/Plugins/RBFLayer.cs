using System;
using System.Collections.Generic;
using System.Xml;
using Jaltavan.Core;
using static Jaltavan.Core.SysLib;
using Jaltavan.Maths;
using Jaltavan.Learning;

namespace Jaltavan.Plugins {
    /// <summary>
    /// Part of the Radial Basis Function ANN setup with purpose of creating a non-dense higher level representation to an existing set of features.
    /// The RBF implementation does not use the second, C matrix. Note that this implementation is somewhat
    /// non-standard in that the output is calculated as a direct translation of the matrix equation instead of processing the matrix element by element.
    /// NOTE: if not connecting this layer directly to a component/feature/SOM, the previous layer should have both its weight CM and weight RM set to 0 (preferably in code w.superimposeCM==false,superimposeRM==false)
    /// </summary>
    public class RBFLayer : WeightLayer, CompetitiveType, SignalCapacitor, RequiresForwardInputBuffer, FeatureAdaptive {

        /// <summary>
        /// A protected instance of the input signal of this layer. Needs to be available to all RBFLayer sub classes, such as FuzzyRBFLayer
        /// </summary>
        protected Signal input;
        /// <summary>
        /// The number of units (RBF:s). Taken from the weight matrix
        /// </summary>
        private int neurons = 10;
        /// <summary>
        /// The ErrorMetric that is used for calculating distance from sample to unit weight vectors. Default is RootMeanSquaredError.
        /// In literature the default is euclidean distance for RBF nets.
        /// </summary>
        protected ErrorMetric metric = ErrorMetricLib.GetDefault();
        #region Public methods

        /// <summary>
        /// Iconstructor
        /// </summary>
        public RBFLayer() {
        }

        /// <summary>
        /// To start the net anew
        /// </summary>
        public override void Reset() {
            base.Reset();
            // The weights are randomized after the base reset so that a reset layer starts from
            // new unit positions.
            weights.Randomize();
        }

        /// <summary>
        /// Returns our output
        /// </summary>
        /// <returns></returns>
        public override Signal[] GetSignal() {
            // The layer has a single output, so the array always has length 1.
            Signal[] signals = new Signal[1];
            signals[0] = output;
            return signals;
        }

        /// <summary>
        /// It is mandatory to either skip the assignment of "this.input" in derived classes or assign "this.input" in the derived class
        /// before calling the SetSignal() method of the parent class. 
        /// </summary>
        /// <param name="signal">input signal</param>
        public override void SetSignal(params Signal[] signal) {
            // input must be set before RBFIt runs, because RBFIt reads the sample matrix from it.
            input = signal[0].SClone();
            output = RBFIt();
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Does the actual RBFing. This is merely a matrix translation of the equation that g_i(x) = exp{U_i^T X} where X is the
        /// input space, U_i^T the transposed weight vector of unit i, extended to input space size. 
        /// </summary>
        /// <returns>Output response to input</returns>
        private Signal RBFIt() {
            Matrix XM = input.Data; //XM is the input feature matrix, every row is a datarow with columns being features
            // The result has one row per input data row and one column per unit, that is, per
            // weight column.
            Matrix RBFoutput = new Matrix(XM.Rows, DataMatrix.Columns); //will have one row for each input row, columns are similar to weights

            int row;

            //each row in sample matrix (row vector)
            for (row = 0; row < XM.Rows; row++) {
                Matrix sampleRow = XM[true, row];
                //Tile() creates a new matrix that copies the weightmatrix, horizontally less rows than the weightmatrix, which 
                //makes it features sized. Note then, that every weight vector is present in one row in every column. Transposing
                //makes the rows into weight vectors in columns.
                //distance is a matrix with error(x) for a data row with columns being the errors of each unit to it.
                Matrix distance = metric.GetError(new Signal(Matrix.Tile(sampleRow, DataMatrix.Columns, sampleRow.Rows).Transpose()), new Signal(DataMatrix)).Data;
                //To get the incoming response to a unit, we sum all its input error and Exp() that.

                for (int col = 0; col < DataMatrix.Columns; col++) {
                    // Column col of the distance matrix holds the per-feature error of this sample
                    // against unit col, so summing it gives one value per unit.
                    Matrix dist = distance[false, col];
                    Matrix summer = dist.Sum(true);
                    // Sum(true) collapses the column to a 1x1 matrix, and this reads that single
                    // value.
                    double squareAvr = summer[0, 0];
                    // Each response is exp(-d / (2 s^2)), where d is the mean distance from
                    // GetDistance and s is the summed error for this unit taken from the tiled
                    // comparison. For example, d = 0.5 and s = 1 give exp(-0.25), about 0.78. When
                    // s is 0 the division follows IEEE double rules: a positive d gives
                    // exp(-infinity) = 0, and d = 0 gives NaN.
                    RBFoutput[row, col] = Math.Exp(-GetDistance(col, XM[true, row]) / (2 * squareAvr * squareAvr));
                }
            }
            return new Signal(RBFoutput);
        }
              
        #endregion

        #region Abstract properties


        /// <summary>
        /// returns a new int[] of {neurons}
        /// </summary>
        public override int[] Outputs {
            get {
                // Units are the columns of the weight matrix and inputs are its rows.
                return new int[] { weights.Columns };
            }
            set {
                // Setting the output count rebuilds the weight matrix with the current input count
                // and the new unit count.
                InitMatrix(weights.Rows, value[0]);
            }
        }


        /// <summary>
        /// returns a new int[] of {inputs}
        /// </summary>
        public override int[] Inputs {
            get {
                return new int[] { weights.Rows };
            }
            set {
                // Setting the input count rebuilds the weight matrix while keeping the current
                // unit count.
                InitMatrix(value[0], weights.Columns);
            }
        }

        /// <summary>
        /// Type of model
        /// </summary>
        public override string Name {
            get {
                return "RBF Layer";
            }
        }
        #endregion

        #region Interface requirements
        /// <summary>
        /// Access to the forward internal buffer for saving
        /// </summary>
        public Signal InputBuffer {
            get {
                return input;
            }
            set {
                input = value;
            }
        }

        /// <summary>
        /// The number of neurons in this competetive layer
        /// </summary>
        protected virtual int Neurons {
            get {
                return this.neurons;
            }
            set {
                neurons = value;
                // Changing the unit count rebuilds the weight matrix with the existing row count,
                // so any trained weights are replaced.
                InitMatrix(DataMatrix.Rows, neurons);
            }
        }

        /// <summary>
        /// The errormetric used for calculating distances between inputsignal and units
        /// </summary>
        public ErrorMetric Metric {
            get {
                return metric;
            }
            set {
                metric = value;
            }
        }
        #endregion

        #region Public competetive type methods

        /// <summary>
        /// Gets the unit that best matches the stimuli vector.
        /// </summary>
        /// <param name="sample">A data row that is to be matched to the neurons</param>
        /// <returns></returns>
        public virtual int GetBestUnit(Matrix sample) {
            //simply take the first in the list of closest units
            return SortUnits(sample)[0];
        }

        /// <summary>
        /// Gets the distance between a data row and a weight vector using the set ErrorMetric for the layer
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="sampleRow"></param>
        /// <returns></returns>
        public virtual double GetDistance(int unit, Matrix sampleRow) {
            Signal sampleSignal = new Signal(sampleRow);
            // Weight column "unit" is transposed into a row so its shape matches the sample row
            // passed to the metric.
            Signal clusterSignal = new Signal(weights[false, unit].Transpose());
            Signal errorSignal = metric.GetError(sampleSignal, clusterSignal);
            Matrix sum = errorSignal.Data.Sum(false);
            // Dividing by the column count turns the summed error into a per-feature mean, so
            // widening the input does not by itself inflate distances. For example, a summed error
            // of 3 over 3 features gives 1.
            return sum[0, 0] / sampleRow.Columns;
        }

        /// <summary>
        /// Spits out units in order of closeness defined by ErrorMetric
        /// </summary>
        /// <returns>Indexes of units sorted from best to worst</returns>
        public virtual int[] SortUnits(Matrix sampleRow) {
            //index and distance holder for units
            List<UnitHolder> units = new List<UnitHolder>();

            //distance to each unit

            for (int i = 0; i < weights.Columns; i++) {
                // The distances are computed once per unit before sorting, so the metric is not
                // called again during comparisons.
                units.Add(new UnitHolder(i, GetDistance(i, sampleRow)));
            }

            //sorts list
            units.Sort();

            //recreate list with indexes only
            int[] indexes = new int[weights.Columns];
            // The result has exactly one entry per unit, weights.Columns in all, with each unit
            // index appearing once.
            for (int i = 0; i < indexes.Length; i++) {
                indexes[i] = units[i].index;
            }
            return indexes;
        }
        #endregion

        #region UnitHolder class
        /// <summary>
        /// Internal unit holder class for sorting
        /// </summary>
        class UnitHolder : IComparable<UnitHolder> {
            public int index;
            public double distance;
            public UnitHolder(int index, double distance) {
                this.index = index;
                this.distance = distance;
            }

            /// <summary>
            /// This orders units by ascending distance, so the closest unit sorts to index 0, which
            /// GetBestUnit depends on. Equal distances compare as 0, and List.Sort is not stable,
            /// so the order of tied units is not fixed.
            /// </summary>
            public int CompareTo(UnitHolder other) {
                if (other.distance < distance)
                    return 1;
                else if (other.distance > distance)
                    return -1;
                return 0;
            }

            public bool Equals(UnitHolder other) {
                if (other.distance == distance)
                    return true;
                return false;
            }
        }
        #endregion

        #region Jaltavan.Core.XMLProducer.XMLized methods

        public override XmlDocument ToXml() {
            XMLProducer xmlProducer = new XMLProducer(guid, typeof(RBFLayer), true);

            xmlProducer.EncloseBaseXML(base.ToXml());

            // The full type name is stored so that FromXml can restore the metric through
            // ErrorMetricLib.GetInstance.
            xmlProducer.WriteElementString("ErrorMetric", metric.GetType().FullName);

            return xmlProducer.Close();
        }

        public override void FromXml(XmlDocument xml) {
            try {
                base.FromXml(XMLProducer.ExtractBaseXML(xml));
            } catch {
                // If the base XML cannot be read, the weights are randomized so the layer still
                // has a usable matrix before the error is reported.
                DataMatrix.Randomize();
                OnErrorDetected("XML read error", "Can't load base class XML. Sorry.", ErrorAlert.STOP, ErrorReportStyle.SIMPLE);
            }
            XmlNode rootNode;

            int depthSignalType = 1;

            try {
                rootNode = XMLProducer.RootNode(xml);
                try {
                    // If the element is missing or the name cannot be resolved, the metric already
                    // set on the layer is kept.
                    metric = ErrorMetricLib.GetInstance(rootNode.SelectSingleNode("ErrorMetric").InnerText);
                } catch {
                    //if not just use the default
                }
            } catch {
                OnErrorDetected("XML read error", "Can't get root node.", ErrorAlert.STOP, ErrorReportStyle.SIMPLE);
            }

            // After loading, output is a fresh one-by-depth signal and holds no response until
            // SetSignal runs.
            output = new Signal(1, depthSignalType);
        }

        #endregion
    }
}
