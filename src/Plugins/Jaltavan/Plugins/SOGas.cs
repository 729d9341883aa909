using System;
using System.Collections.Generic;
using System.Xml;
using Jaltavan.Learning;
using Jaltavan.Maths;
using Jaltavan.Core;
using static Jaltavan.Core.SysLib;

namespace Jaltavan.Plugins
{
    /// <summary>
    /// Output mode enum.
    /// </summary>
    public enum SOMOutputMode
    {
        /// <summary>
        /// Output is the matrix distances between unit weights and sample.
        /// </summary>
        Projection,
        /// <summary>
        /// Output is the single nearest unit wrt input sample.
        /// </summary>
        NearestUnit,
        /// <summary>
        /// The names the map controls use for Projection, where every input joins every unit.
        /// </summary>
        Matrix_SOM = Projection,
        Cooperative = Projection
    };

    /// <summary>
    /// This is a competitive layer for WINTA (Winner Takes All) learning. The more updating
    /// interesting Winner Takes Most must use a more beefy version of this layer.
    /// When searching for the winner, the layer will return its index in the output data matrix.
    /// If you have several samples, they will just reuse the same output container; therefore
    /// you should normally only have one sample alive and input it to this layer to produce
    /// the output.
    /// </summary>
    public class SOGas : WeightLayer, CompetitiveType, SignalCapacitor, RequiresForwardInputBuffer, FeatureAdaptive
    {
        #region Protected fields
        /// <summary>
        /// Ugly hack...just there to enable backward pass.
        /// </summary>
        protected Signal input;

        /// <summary>
        /// Output representation mode.
        /// </summary>
        protected SOMOutputMode omode = SOMOutputMode.Projection;

        /// <summary>
        /// Number of neurons.
        /// </summary>
        int neurons = 10;

        /// <summary>
        /// Distance metric to work with.
        /// </summary>
        protected ErrorMetric metric = ErrorMetricLib.GetDefault();
        #endregion Protected fields

        /// <summary>
        /// Constructor. Initialize weights with random values.
        /// </summary>
        public SOGas()
            : base()
        {
            // Initialize matrix to a reasonable size
            InitMatrix(DataMatrix.Rows, neurons);

            // Randomize the weights do learning can commence
            DataMatrix.Randomize();
        }

        /// <summary>
        /// Reset parameters to best known values.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            // The weights are randomized after the base reset so learning starts again from new
            // values.
            weights.Randomize();
        } // Reset()

        /// <summary>
        /// Get the output signal.
        /// </summary>
        /// <returns>Returns the index of the best matching unit as a vector.</returns>
        public override Signal[] GetSignal()
        {
            Signal[] data = new Signal[1];
            // The same output instance is returned each time. SetSignal replaces it with a new
            // object, so arrays returned earlier still hold the previous result.
            data[0] = output;
            
            return data;
        } // GetSignal()

        /// <summary>
        /// Set the output signal.
        /// </summary>
        /// <param name="signal">The sample signal to set.</param>
        public override void SetSignal(params Signal[] signal)
        {
            // The input is cloned so the buffer used for the backward pass keeps this sample even
            // if the caller later changes or reuses its signal.
            input = (Signal)signal[0].SClone();
            Matrix data = signal[0].Data;
            Matrix sample = data.MClone();

            if (omode == SOMOutputMode.Projection)
            {
                // Each sample row is multiplied by the weights, giving one value per unit column;
                // for example, 4 samples of 3 features times a 3 by 10 weight matrix gives a 4 by
                // 10 output.
                output = new Signal(sample * weights);
            }
            else
            {
                List<int> winner = new List<int>();
                List<Matrix> nearWeights = new List<Matrix>();

                // In batch mode each sample has its own winner, and we need to make
                // one output for each sample.
                for (int row = 0; row < sample.Rows; row++)
                {
                    // get out this winning unit
                    int unit = GetBestUnit(sample[true, row]);

                    // store it
                    winner.Add(unit);

                    // get weights pointed by this unit & store them ( c_j )
                    // we put the transpose of the weights into the outputs
                    nearWeights.Add(weights[false, unit]);
                }

                // Now merge all the weight vectors into one matrix
                output = new Signal(Matrix.Concat(true, nearWeights.ToArray()).Transpose());
            }
        } // SetSignal()


        /// <summary>
        /// Static output layer size.
        /// </summary>
        public override int[] Outputs
        {
            get
            {
                // The output width depends on the mode. In projection mode it is one value per
                // unit (weight columns). In nearest-unit mode it is the winning weight vector,
                // whose length is the weight row count.
                if (omode == SOMOutputMode.Projection)
                    return new int[] { weights.Columns };
                else
                    return new int[] { weights.Rows };
            }
            set
            {
                // This rebuilds the weights with the new unit count and the current input length,
                // so any learned weights are replaced.
                InitMatrix(weights.Rows, value[0]);
            }
        } // Outputs

        /// <summary>
        /// The layer's name.
        /// </summary>
        public override string Name
        {
            get
            {
                return "Competitive Layer";
            }
        } // Name

        #region SignalCapacitor members
        /// <summary>
        /// Input signal storage used in error learning.
        /// The object that stores and provides signal on request.
        /// Different layer types stores they input differently, and the BackwardPass method
        /// relies on these internal storages to be set, so in this case one source of errors
        /// is if the layer does not receive any input.
        /// </summary>
        public Signal InputBuffer
        {
            get { return input; }
            set { input = value; }
        } // InputBuffer
        #endregion SignalCapacitor members

        #region CompetitiveType members
        /// <summary>
        /// Specify what OutputGenerator style to use.
        /// </summary>
        public SOMOutputMode OutputMode
        {
            get { return omode; }
            set { omode = value; }
        } // OutputMode
        
        /// <summary>
        /// If you change the number of neurons your design likely will stop working.
        /// It is not recommended to use this property for anything but reporting.
        /// </summary>
        protected virtual int Neurons
        {
            get { return neurons; }
            set
            {
                neurons = value;
                // This rebuilds the weight matrix for the new unit count, discarding the current
                // weights.
                InitMatrix(DataMatrix.Rows, neurons);
            }
        } // Neurons

        /// <summary>
        /// Gets or sets the ErrorMetric used to calculate distance from input to neuron codevector.
        /// </summary>
        public ErrorMetric Metric
        {
            get { return metric; }
            set { metric = value; }
        } // Metric

        #region Performance
        
        /// <summary>
        /// Calculate the winner unit wrt sample. Return its index.
        /// The winner is the unit with minimum distance to sample.
        /// </summary>
        /// <param name="sample">Input sample.</param>
        /// <returns>Return the index into the weight matrix of the unit (column) that won.</returns>
        public virtual int GetBestUnit(Matrix sample)
        {
            // With no units the sorted array is empty and indexing it throws. List.Sort is not
            // stable, so when two units are at equal distance either of them may win.
            return SortUnits(sample)[0];
        } // GetBestUnit()

        /// <summary>
        /// Calculate distance from a weight matrix column.
        /// </summary>
        /// <param name="unit">The unit to use.</param>
        /// <param name="sample">Input sample.</param>
        /// <returns>Returns the metric's error summed and divided by the sample's column count.</returns>
        public virtual double GetDistance(int unit, Matrix sample)
        {
            Signal ssignal = new Signal(sample);
            // The weight column is transposed to a row so it lines up with the sample row for the
            // metric.
            Signal wsignal = new Signal(weights[false, unit].Transpose());
            Signal error = metric.GetError(ssignal, wsignal);

            // The metric's error is summed and then divided by the sample's column count, so an
            // error summing to 6 over 3 columns gives 2.
            Matrix sum = error.Data.Sum(false) / (double)sample.Columns;
            
            return sum[0, 0];
        }

        /// <summary>
        /// Sort the output units in order of increasing distance from sample.
        /// </summary>
        /// <param name="sample">The sample rows to use.</param>
        /// <returns>Returns unit indices in order of increasing distance.</returns>
        public virtual int[] SortUnits(Matrix sample)
        {
            List<UnitHolder> hdrList = new List<UnitHolder>();
            // Units are the columns of the weight matrix, so one distance is computed per column.
            for (int i = 0; i < weights.Columns; i++)
            {
                hdrList.Add(new UnitHolder(i, GetDistance(i, sample)));
            }
            // This sorts in ascending order of distance using CompareTo, so index 0 is the nearest
            // unit.
            hdrList.Sort();

            int[] sorted = new int[weights.Columns];
            for (int i = 0; i < sorted.Length; i++)
            {
                sorted[i] = hdrList[i].index;
            }
            return sorted;
        } // SortUnits()

        #region Internal classes

        class UnitHolder : IComparable<UnitHolder>
        {
            public int index;
            public double distance;
            public UnitHolder(int index, double distance)
            {
                this.index = index;
                this.distance = distance;
            }

            #region IComparable<UnitHolder> Members
            public int CompareTo(UnitHolder other)
            {
                // A NaN distance compares as equal to everything, so its place in the sorted order
                // is not defined.
                if (other.distance < distance)
                    return 1;
                else if (other.distance > distance)
                    return -1;
                else
                    return 0;
            }

            /// <summary>
            /// Only the distance is compared here and the index is ignored, so two different units
            /// at the same distance count as equal. Sorting does not use this method.
            /// </summary>
            public bool Equals(UnitHolder other)
            {
                if (other.distance == distance)
                    return true;
                else
                    return false;
            }
            #endregion
        }

        #endregion Internal classes

        #endregion Performance

        #endregion CompetitiveType Members

        #region Serialization
        /// <summary>
        /// Convert layer to an XML structure.
        /// </summary>
        /// <returns>XML representation of this object.</returns>
        public override XmlDocument ToXml()
        {
            XMLProducer xml = new XMLProducer(guid, typeof(SOGas), true);
            xml.EncloseBaseXML(base.ToXml());

            // Store extra information
            xml.WriteElementString("OutputMode", omode.ToString());
            // The full type name is stored so that FromXml can recreate the metric through
            // ErrorMetricLib.GetInstance.
            xml.WriteElementString("ErrorMetric", metric.GetType().FullName);

            return xml.Close();
        } // ToXml()

        /// <summary>
        /// Initialize from an XML structure.
        /// </summary>
        /// <param name="xml">The XML representation of this synapse.</param>
        public override void FromXml(XmlDocument xml)
        {
            try
            {
                // If the base part cannot be read, the weights are randomized so the layer can
                // still run, and the error is reported.
                base.FromXml(XMLProducer.ExtractBaseXML(xml));
            }
            catch
            {
                base.DataMatrix.Randomize();
                this.OnErrorDetected("XML read error", "Can't load base class XML. Sorry.", ErrorAlert.PopUp, ErrorReportStyle.AsError);
            }

            XmlNode root;
            int debug = 1;

            try
            {
                root = XMLProducer.RootNode(xml);
                // Fetch our extra stuff

                // The output mode
                try
                {
                    // The parse ignores case. A missing node or an unknown name throws, and the
                    // mode then falls back to Projection.
                    omode = (SOMOutputMode)Enum.Parse(typeof(SOMOutputMode), root.SelectSingleNode("OutputMode").InnerText, true);
                }
                catch
                {
                    omode = SOMOutputMode.Projection;
                }

                // The metric
                try
                {
                    // If the metric cannot be created, the metric set before loading is kept.
                    metric = (ErrorMetric)ErrorMetricLib.GetInstance(root.SelectSingleNode("ErrorMetric").InnerText);
                }
                catch
                {
                    // just leave default
                }
            }
            catch
            {
                this.OnErrorDetected("XML read error", "Can't get root node.", ErrorAlert.PopUp, ErrorReportStyle.AsError);
            }
            // The output signal is replaced after every load, whether or not reading succeeded.
            output = new Signal(1, debug);
        } // FromXml()
        #endregion Serialization

        #region FeatureAdaptive Members
        /// <summary>
        /// Gets a feature description.
        /// </summary>
        public FeatureDynamics FeatureDynamics
        {
            get { return FeatureDynamics.Competitive; }
        } // FeatureDynamics
        #endregion
    }
}
