using System;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Learning;
using Jaltavan.Maths;
using Jaltavan;
using System.Xml;
using static Jaltavan.Core.SysLib;

namespace Jaltavan.Plugins
{
    /// <summary>
    /// A DeltaTerminator behaves like a standard Terminator but outputs
    /// a difference signal instead of an error signal.
    /// </summary>
    public class DeltaTerminator : Atom, IPlugin, SignalReciever, SignalEmitter, Terminator, FeatureAdaptive, FitnessProvider, RequireEpochInfo
    {
        /// <summary> The error metric used to compute the error between the output signal(s)
        /// and the desired signal(s). </summary>
        internal ErrorMetric metric;
        /// <summary> The local gradient signal. These signals are emitted  when the
        /// output is requested in backward mode
        /// during backpropagation learning. </summary>
        protected Signal[] delta;
        /// <summary> The local error signal. This signal is emitted when the
        /// output is requested in forward mode. </summary>
        protected Signal error;
        /// <summary> Holds a temporary value after each computation. </summary>
        private Matrix se;
        /// <summary> Sum of squared errors for the current window. </summary>
        private double sse;
        /// <summary> Used for normalization. </summary>
        private int rows, count;
        /// <summary> The number of input and outputchannels. Same for both input and output. </summary>
        protected int channels = 1;
        /// <summary> To know if it's the first time we compute the error </summary>
        private bool vergin = true;

        #region IPlugin Members

        /// <summary>
        /// Initializes a new instance of the DeltaTerminator class.
        /// </summary>
        public DeltaTerminator()
            : base()
        {
            // activate standard error metric
            Metric = ErrorMetricLib.GetInstance("Jaltavan.Plugins.ErrorMetrics.L2Metric");
        }

        /// <summary>
        /// The NeuralDevelopment version of the Delta Terminator.
        /// </summary>
        public Version RequiredVersion
        {
            get { return new Version(1, 1); }
        }

        /// <summary>
        /// The name of the Delta Terminator.
        /// </summary>
        public string Name
        {
            get { return "Delta Terminator"; }
        }

        /// <summary>
        /// Sets the input signal and computes the output.
        /// This is a callback method called by the propagating
        /// atoms or the control system.
        /// </summary>
        public virtual void SetSignal(params Signal[] signal)
        {
            if (signal.Length != 2)
                throw new ArgumentException("Incorrect number of ports. Component must have two ports.",
                    "DeltaTerminator.SetSignal");

            Signal desired = signal[0];
            Signal actual = signal[1];

            // Both the gradient and the error come from the same metric, so changing Metric
            // changes what is propagated back and what is accumulated as fitness.
            delta = metric.GetDeltaError(desired, actual);
            error = metric.GetError(desired, actual);
            actual = null;
            desired = null;

            // Column sums of the squared error; se.Sum() then totals every element, so a 3x4 error
            // matrix adds twelve terms to sse.
            se = Matrix.Sum(true, error.Data);
            rows = error.Data.Rows;

            // The first signal after construction or after WindowTerminated overwrites sse and
            // count instead of adding, which is how a new window starts without a separate reset
            // pass.
            if (vergin)
            {
                sse = se.Sum();
                // count is the number of matrix elements, not rows, so Fitness is a per-element
                // mean: sse 6 over two 2x3 signals (count 12) gives 0.5.
                count = error.Data.data.Length;
                vergin = false;
            }
            else
            {
                sse += se.Sum();
                count += error.Data.data.Length;
            }
        }

        /// <summary>
        /// The number of input channels that this component uses.
        /// </summary>
        public int[] Inputs
        {
            set
            {
                if(value.Length!=2)
                    throw new ArgumentException("Incorrect number of ports. Component must have two ports.",
                        "DeltaTerminator.Inputs");

                // Both ports must carry the same width; whichever value differs from the current
                // channel count is taken as the new one, so setting {3,3} or {3,1} from 1 both
                // yield 3.
                if (channels != value[0])
                    setChannels(value[0]);
                else
                    setChannels(value[1]);
            }
            get
            {
                // Both ports always report the same channel count, since the component keeps a
                // single width for input and output.
                return new int[] { channels, channels };
            }
        }

        /// <summary>
        /// Called when new number of channels.
        /// </summary>
        /// <param name="n">The new number of channels</param>
        protected virtual void setChannels(int n)
        {
            channels = n;
        }

        /// <summary>
        /// Gets the output signal.
        /// </summary>
        public Signal[] GetSignal()
        {
            // Forward output is the error from the most recent SetSignal; it is null until
            // SetSignal has run once.
            return new Signal[]{ error };
        }

        /// <summary>
        /// The number of output channels that this component uses.
        /// </summary>
        public int[] Outputs
        {
            set { setChannels(value[0]); }
            get { return new int[] { channels }; }
        }

        #endregion

        #region propagatorOutput Members

        /// <summary>
        /// What propagators connected to this component should use for
        /// error metrics when they compute the local gradient.
        /// </summary>
        /// <remarks>All applicable error metrics must inherit the ErrorMetric class.</remarks>
        public ErrorMetric Metric
        {
            get { return metric; }
            set { metric = value; }
        }

        /// <summary>
        /// What propagator connected to this component should use
        /// for local gradient backprop.
        /// </summary>
        public Signal[] ErrorDifferential
        {
            // Null until the first SetSignal; propagators read this during the backward pass, so
            // SetSignal must run on the forward pass first.
            get { return delta; }
        }

        /// <summary>
        /// Mean Square Error expressed by this component.
        /// </summary>
        public double MSE
        {
            get { return Fitness; }
        }

        #endregion

        #region IPlugin Members

        /// <summary>
        /// Converts this component to an XML document.
        /// </summary>
        public override XmlDocument ToXml()
        {
            XMLProducer root = new XMLProducer(guid, typeof(DeltaTerminator), true);
            root.EncloseBaseXML(base.ToXml());
            root.EnclosePlugin(Metric, "Metric");
            // Only the channel count is stored; sse, count and the window state are not saved, so
            // a loaded component starts with an empty window.
            root.WriteElementString("Inputs", XmlConvert.ToString(channels));
            return root.Close();
        }

        /// <summary>
        /// Initializes the component from an XML document.
        /// </summary>
        public override void FromXml(XmlDocument xml)
        {
            if (xml != null)
            {
                // Each part is loaded in its own try so a failure is reported and the remaining
                // settings are still read.
                try
                {
                    //FromXML tar base xml som ska vara en hel Plugin-XML => om vi bara ska ta XMLn för Atom så blir det fel.
                    base.FromXml(XMLProducer.ExtractBaseXML(xml));
                }
                catch
                {
                    OnErrorDetected("XML error", "No base XML", 
                        ErrorAlert.error, ErrorReportStyle.developer);
                }
                try
                {
                    XmlNode rootNode = XMLProducer.RootNode(xml);
                    try
                    {
                        Metric = XMLProducer.GetLoadedPlugin<ErrorMetric>(
                            rootNode.SelectSingleNode("Metric"));
                    }
                    catch (Exception)
                    {
                        OnErrorDetected("XML error", "Cannot get Metric from XML",
                            ErrorAlert.error, ErrorReportStyle.developer);
                    }

                    try
                    {
                        // Goes through setChannels so subclasses that override it react to the
                        // loaded width as well.
                        setChannels(XmlConvert.ToInt32(rootNode.SelectSingleNode("Inputs").InnerText));
                    }
                    catch (Exception)
                    {
                        OnErrorDetected("XML error", "Can't get Inputs from XML",
                            ErrorAlert.error, ErrorReportStyle.developer);
                    }
                }
                catch (Exception)
                { OnErrorDetected("XML error", "Cannot initialize from XML", 
                    ErrorAlert.error, ErrorReportStyle.developer); }
            }
        }

        #endregion

        #region FeatureAdaptive Members

        /// <summary>
        /// Specifies what Controlsystems we are compatible with.
        /// </summary>
        public PortDependences PortDependences
        {
            get { return PortDependences.direct_forward |
                PortDependences.direct_backward; }
        }

        /// <summary>
        /// Specifies which mode(s) this component can function in.
        /// </summary>
        public FeatureDynamics FeatureDynamics
        {
            get { return FeatureDynamics.pluggable | FeatureDynamics.dynamic; }
        }

        #endregion

        #region FitnessProvider Members

        /// <summary>
        /// Returns the current fitness. The fitness is defined as the 
        /// sum of ||e||^2 divided by the number of matrix elements in 
        /// the signals used when calling SetSignal during the window.  
        /// The window is defined by the beginning of a window and the 
        /// call to WindowTerminated. The value is dependent on what error 
        /// metric is chosen for use in the internal calculations. 
        /// </summary>
        public double Fitness
        {
            // Before any SetSignal call count is zero, so this is a double division by zero and
            // returns NaN rather than throwing.
            get { return sse / count; }
        }

        #endregion

        #region RequireEpochInfo Members

        /// <summary> Will never be used </summary>
        public virtual SetType SetType
        {
            set {}
        }

        /// <summary> Not used </summary>            
        public virtual int EpochLength
        {
            set { }
        }

        /// <summary> Not used </summary>
        public virtual int WindowLength
        {
            set { }
        }

        /// <summary> Not used </summary>
        public virtual int SampleNumber
        {
            set { }
        }

        /// <summary> Not used </summary>
        public virtual void EpochTerminated(){}

        /// <summary> Starts a new error accumulation with the next signal </summary>
        public virtual void WindowTerminated()
        {
            // Only sets the flag; the old sse and count stay readable through Fitness until the
            // next SetSignal starts the new window.
            vergin = true;
        }

        #endregion

    }
}
