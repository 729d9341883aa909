/*
 * Implements a neuron with a gamma-style memory. Each input is pushed into a chain of taps, where
 * each later tap blends its old content with the tap before it using the per-feature weights µ.
 * The output is all taps joined into one signal of features × taps values. Inputs sets the feature
 * width and Taps sets the chain length, and both rebuild the taps through Flush, which zeroes them
 * and refreshes the output. SetSignal hands the shift to Gamma.Propagate, while ToXml/FromXml and
 * GetState/SetState carry settings, weights and tap contents.
 */
using System;
using System.Xml;
using Jaltavan.Data;
using Jaltavan.Core;
using Jaltavan.Learning;
using Jaltavan.Maths;

namespace Jaltavan.Plugins {
    /// <summary>
    /// An accumulator neuron that's got a memorybank that remembers earlier inputs 
    /// for themselves and weights them.
    /// </summary>
    public class GFFMem : Atom, IPlugin, NamedItem, SignalEmitter, HasMemory, SignalCapacitor, HasPortDependences, FeatureAdaptive, Validatable, SignalLengthSensitive, SignalReciever {

        /// <summary>The size of the weight vector</summary>
        int features = 1;

        /// <summary>Our current output</summary>
        Signal[] sOt;

        /// <summary>The weight vector</summary>
        Matrix µ;

        /// <summary>A collection of the inputs</summary>
        Matrix[] line = new Matrix[] { new Matrix(1, 1) };

        public GFFMem() {
        	// µ must exist before Reset runs, because Reset reads µ.Columns and would otherwise
        	// hit a null reference.
        	µ = new Matrix(1, 1, 0.5);
        	Reset();
        }

        public override void Reset() {
            base.Reset();
            Flush();
            // The weights are rebuilt only when the width changed, otherwise refilled, so either
            // branch leaves every weight at 0.5.
            if (µ.Columns != features)
                µ = new Matrix(1, features, 0.5);
            else
                µ.Fill(0.5);
        }
        public void Flush() {
            for (int i = 0; i < line.Length; i++)
                line[i] = new Matrix(1, features);
            // With one tap the output is a clone of line[0]; with more taps they are joined, e.g.
            // 3 features and 4 taps give 12 values.
            sOt = new Signal[]{ new Signal(line.Length>1?Matrix.Concat(true, line):line[0].MClone()) };
        }
        /// <summary>How many taps to use</summary>
        public int Taps {
            get {return line.Length;}
            set {
                int t = value;
                // Counts below 1 are reported and replaced by 2, while a count of 1 is kept with
                // only a warning.
                if (t<1) {
                    OnErrorDetected ("No taps", "Kernel Memory needs at least one tap and is only useful with two or more taps. The number of taps has been set to two", ErrorAlert.Error, ErrorReportStyle.None);
                    t = 2;
                }
                if (t==1)
                    OnErrorDetected ("Single tap", "To be useful a kernel tap needs 2 or more taps.", ErrorAlert.Warning, ErrorReportStyle.None);
                // The new array holds nulls until Flush fills each slot with a zero matrix of the
                // current width.
                line = new Matrix[t];
                Flush();
            }
        }

        /// <summary>True to limit µ on [0.001, 1.99]</summary>
        bool safeGuardµ = true;

        public bool SafeGuard { get { return safeGuardµ; } set { safeGuardµ = value; } }

        public int[] Inputs { get => new[] { features };
            set {
                // An unchanged width returns early, so taps and weights keep their contents; only
                // the first element of the value is read.
                if (value[0] == features)
                    return;
                // A width below 1 is reported and ignored, leaving the previous width in place.
                if (value[0] < 1) {
                    OnErrorDetected("No input", "Input features can't be 0.", ErrorAlert.Error, ErrorReportStyle.None);
                    return;
                }
                features = value[0];
                if (µ.Columns != features)
                    µ = new Matrix(1, features, 0.5);
                Flush();
            }
        }
      /// <summary>
      /// Only the first signal is used: its data becomes the newest tap, and the output is then
      /// always built by joining all taps.
      /// </summary>
      public void SetSignal(params Signal[] signal)
        {
            // main thing
            Gamma.Propagate(line, µ, signal[0].Data.MClone());
            sOt = new Signal[] { new Signal(Matrix.Concat(true, line)) };            
        }

        public Signal[] GetSignal() => sOt;

        public int[] Outputs { get => new[] { features*line.Length };
            set {} }

        public object GetState() {
            // Array.Clone copies only references, so each entry is also passed through MClone.
            var data = (Matrix[])line.Clone();
            for (int i = 0; i < data.Length; i++)
                data[i] = data[i].MClone();
            return data;
        }

        public void SetState(object state) {
            // The tap array is replaced by the stored one, so Taps afterwards follows the stored
            // array's length, and a state that is not a Matrix array makes the cast throw.
            line = (Matrix[])((Array)state).Clone();
            for (int i = 0; i < line.Length; i++)
                line[i] = line[i].MClone();
        }

        public Matrix DataMatrix { get => µ;
            set {
                    // When the safeguard is on, incoming weights are limited to [0.001, 1.99]
                    // before they are stored.
                    if (safeGuardµ)
                        value.Limit(0.001, 1.99);
                    µ = value; } }

        public Version RequiredVersion => new Version(2, 0);

        public string Name => "Gamma Memory";

        /// <summary>
        ///  Saves GammaMemory parameters as XML
        /// </summary>
        /// <returns>an xmldocument loaded with the parameters</returns>
        public override XmlDocument ToXml() {
            XMLProducer xml = new XMLProducer(guid, typeof(GFFMem), true);
            xml.EncloseBaseXML(base.ToXml());
            xml.WriteElementString("Features", XmlConvert.ToString(features));
            xml.WriteElementString("Taps", XmlConvert.ToString(line.Length));
            xml.WriteElementString("Safeguard", XmlConvert.ToString(safeGuardµ));
            xml.WriteStartElement("SavedWeights");
            // Only the last child of the serialized weight matrix is embedded under SavedWeights,
            // and nothing is written when it is missing.
            XmlNode xmlMatrix = MatrixSerializer.ToXml(µ).LastChild;
            if (xmlMatrix != null)
                xml.WriteRaw(xmlMatrix.OuterXml);
            xml.WriteEndElement();
            return xml.Close();
        }

        /// <summary>
        /// Loads GammaMemory parameters from XML
        /// </summary>
        /// <param name="xml">source</param>
        public override void FromXml(XmlDocument xml) {
            try {
                base.FromXml(XMLProducer.ExtractBaseXML(xml));
            } catch {
                OnErrorDetected("XML error", "Can't load base class XML. Sorry.", ErrorAlert.Error, ErrorReportStyle.Log);
            }
            try {
                // Each field has its own fallback: Features 1, Taps 5, Safeguard true, weights 0.5
                // at the current width. Taps is set after the features so that Flush sizes the
                // taps to the loaded width, and the weights go through DataMatrix after the
                // safeguard so the limit follows the loaded flag. Features is assigned directly
                // rather than through Inputs, so µ is not resized here.
                XmlNode node = XMLProducer.RootNode(xml);
                try {
                    features = XmlConvert.ToInt32(node.SelectSingleNode("Features").InnerText);
                } catch {
                    features = 1;
                    OnErrorDetected("XML error", "Can't find or parse Features.", ErrorAlert.Warning, ErrorReportStyle.Log);
                }
                try {
                    Taps = XmlConvert.ToInt32(node.SelectSingleNode("Taps").InnerText);
                } catch {
                    Taps = 5;
                    OnErrorDetected("XML error", "Can't find or parse Taps.", ErrorAlert.Warning, ErrorReportStyle.Log);
                }
                try {
                    safeGuardµ = XmlConvert.ToBoolean(node.SelectSingleNode("Safeguard").InnerText);
                } catch {
                    safeGuardµ = true;
                    OnErrorDetected("XML error", "Can't find or parse Safeguard µ.", ErrorAlert.Warning, ErrorReportStyle.Log);
                }
                try {
                    XmlNode weightsNode = node.SelectSingleNode("SavedWeights");
                    XmlDocument weightsDoc = new XmlDocument();
                    weightsDoc.LoadXml(weightsNode.OuterXml);
                    DataMatrix = MatrixSerializer.FromXml(weightsDoc);
                } catch {
                    DataMatrix = new Matrix(1, features, 0.5);
                    OnErrorDetected("XML error", "Can't find or parse SavedWeights.", ErrorAlert.Warning, ErrorReportStyle.Log);
                }
            }
            catch {
                OnErrorDetected("XML error", "Error in XML", ErrorAlert.Warning, ErrorReportStyle.Log);
            }
        }

        #region HasPortDependences Members
        PortDependences HasPortDependences.PortDependences => PortDependences.Feedforward|PortDependences.Filtered;
        #endregion

        #region FeatureAdaptive Members
        public FeatureDynamics FeatureDynamics => FeatureDynamics.Filtered | FeatureDynamics.Output;
        #endregion



        #region Validatable Members
        bool Validatable.Validate() {
            // A single tap yields only a warning; validation still passes.
            if (Taps == 1) OnErrorDetected("Single tap", "To be useful a kernel tap needs 2 or more taps.", ErrorAlert.Warning, ErrorReportStyle.Log);
            return true;
        }
        #endregion


        public int RequiredSignalLength => 1;
    }
}
