using System;
using System.Xml;
using Jaltavan.Maths;
using Jaltavan.Core;
using Jaltavan.Learning;

namespace Jaltavan.Plugins
{


    /// <summary>
    /// The BackProp propagator class for GammaMemory.
    /// </summary>
    public class GFFMemPropagator : BasicPropagator, IPlugin, RequiresBufferedOutput, HasMemory, GradientProvider, FilteredInputBufferProvider, SignalCapacitor {
// *** Variables **********************************************

        /// <summary>
        /// The target atom we're attached to
        /// </summary>
        GFFMem target;

        Signal[] bufOt;
        /// <summary>
        /// "Output <code>Signal</code> vector"
        /// </summary>
        Signal[] sOt;
        /// <summary>
        /// The delay line (equals the base class' state).
        /// </summary>
        Matrix[] line;
        /// <summary>
        /// The gradient (of output-to-input, for propagation).
        /// </summary>
        Matrix grad;

        /// <summary>
        /// If true, propagate raw error (τ*∇), else propagate line[0] (the signal)
        /// </summary>
        bool propRawError = true;


// *** Methods ************************************************

        /// <summary>
        /// Constructs a GammaMemPropagator.
        /// </summary>
        public GFFMemPropagator() {
        }

        /// <summary>
        /// Needs both a buffered signal and a buffered output, because SetSignal reads bufOt.
        /// </summary>
        public override bool IsCompatible(Atom atom, ControlSystem cs) => atom is GFFMem && cs is BufferedSignalProvider && cs is BufferedOutputProvider;

        /// <summary>
        /// Gets the signal and creates gradient
        /// </summary>
        /// <param name="signal">The signal(s)</param>
        public override void SetSignal(params Signal[] signal) {
            // A change in tap count or in µ width since the last pass means the line no longer
            // fits, so it is rebuilt before any error is split across it.
            Matrix µ = target.DataMatrix;
            if (line.Length != target.Taps || line[0].Columns != µ.Columns)
              Flush();

            Matrix[] error;
            // The incoming error holds one slice per tap, split the same way the forward output
            // was concatenated.
            error = signal[0].Data.Split(true, line.Length);

            Matrix[] dump;
            // The buffered forward output is split per tap so the gradient can pair each tap's
            // data with its error.
            dump = bufOt[0].Data.Split(true, line.Length);


            //signal comes in [0]-[0], therefore in reverse order.

            Gamma.BackProp(line, error, µ);
            // The gradient starts from a fresh zero matrix shaped like µ, so nothing accumulates
            // between calls.
            grad = Gamma.Grad(error, dump, new Matrix(µ.Rows, µ.Columns));
            // Cloned so later changes to the line or error arrays do not alter the emitted signal.
            sOt = new Signal[] { new Signal(propRawError?error[0].MClone():line[0].MClone()) };
        }

        public override Signal[] GetSignal() => sOt;
        
        /// <summary>
        /// Reset
        /// </summary>
        public override void Reset() {
            base.Reset();
            Flush();
        }

        /// <summary>
        /// Clear
        /// </summary>
        public void Flush() {
            // Before AttachTo, or after Detach, there is no target to size the line from.
            if (target == null)
                return;

            if (line.Length != target.Taps)
                line = new Matrix[target.Taps];
            // Each tap is a single row as wide as the base class' first output.
            for (int i = 0; i < line.Length; i++)
                line[i] = new Matrix(1, base.Outputs[0]);
        }
        /// <summary>
        /// Propagation type
        /// </summary>
        public bool PropRawError {
            get { return propRawError; }
            set { propRawError = value; }
        }


        /// <summary>
        /// Attach to a GammaMemory.
        /// </summary>
        /// <param name="atom">The GFF</param>
        public override void AttachTo(Atom atom) {
            target = (GFFMem)atom;
            // Allocated before Flush so Flush finds a non-null array to compare lengths with.
            line = new Matrix[target.Taps];
            Flush();
        }

        public override void Detach()
            => target = null;


        public override Atom BaseAtom => target;

        public Signal[] BufferedOutput { set { bufOt = value; } }

        public Version RequiredVersion => new Version(2, 0);

        public object GetState() {
            // The array and each matrix are copied, so the snapshot does not share storage with
            // the live line.
            var data = (Matrix[])line.Clone();
            for (int i = 0; i < data.Length; i++)
                data[i] = data[i].MClone();
            return data;
        }

        public void SetState(object state) {
            // The caller's state is copied the same way, so it stays independent of this line.
            line = (Matrix[])((Array)state).Clone();
            for (int i = 0; i < line.Length; i++)
                line[i] = line[i].MClone();
        }

        /// <summary>
        /// Retrieves the calculated gradient signal.
        /// </summary>
        public Signal Gradient
            => new Signal(grad);

        /// <summary>
        /// Always a 1x1 matrix holding 1, whatever the input.
        /// </summary>
        public Signal FilteredInputBuffer
            => new Signal(new Matrix(1, 1, 1d));

        // the prop lacks µ and must forward it!

        /// <summary>
        /// Get the µ matrix from target
        /// </summary>
        public Matrix DataMatrix { get => target.DataMatrix; set => target.DataMatrix = value; }


        public override XmlDocument ToXml() {
            XMLProducer xmlProducer = new XMLProducer(guid, typeof(GFFMemPropagator), true);
            xmlProducer.EncloseBaseXML(base.ToXml());            
            xmlProducer.WriteElementString("PropRawError", XmlConvert.ToString(propRawError));

            return xmlProducer.Close();
        }

        public override void FromXml(XmlDocument xml) {
            // load base class properties
            try {
                // A failure here is reported but does not stop PropRawError from loading.
                base.FromXml(XMLProducer.ExtractBaseXML(xml));
            }
            catch {
                OnErrorDetected("XML error", "Can't load base class XML. Sorry.");
            }
            try {
	            XmlNode node = XMLProducer.RootNode(xml);
	            // read prop members
                try {
                    propRawError = XmlConvert.ToBoolean(node.SelectSingleNode("PropRawError").InnerText);
                }
                catch {
                    // On failure the current value is kept, and the message reports it.
                    OnErrorDetected("XML error", "Can't find or parse \"PropRawError\". will use " + propRawError + ".");
                }
            }
            catch {
                OnErrorDetected("XML error", "Bad XML");
            }
        }


    }
}
