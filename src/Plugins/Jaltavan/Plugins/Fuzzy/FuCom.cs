using System;
using System.Collections.Generic;
using Jaltavan.Core;
using Jaltavan.Fuzzy;
using Jaltavan.Maths;
using System.Xml;

namespace Jaltavan.Plugins.Fuzzy
{
    /// <summary>
    /// Defines the fuzzy logic plugin
    /// </summary>
    /// <remarks>The fuzzy logic component, allows you to add a full fuzzy logic system in your model, with set rules and membership functions.</remarks>
    public class FuCom : Atom, IPlugin, SignalReciever, SignalEmitter, FeatureAdaptive, Validatable
    {
        /// <summary>
        /// after we have evaluated the model, this contains the output signal
        /// </summary>
        private Signal output;

        /// <summary>
        /// the input capacity
        /// </summary>
        protected int inputs = 1;

        /// <summary>
        /// the output capacity
        /// </summary>
        protected int outputs = 1;

        /// <summary>
        /// the Fuzzy System has no internals whatsoever. the connect method inside FuzzySystem
        /// must be run before the fuzzy system does anything.
        /// </summary>
        protected FuzzySystem sys = new FuzzySystem();

        /// <summary>
        /// if true, then the output will be fixed scale
        /// </summary>
        protected bool fixedscale = true;

        /// <summary>
        /// Creates a new plugin instance
        /// </summary>
        public FuCom() : base()
        {                        
            // do this to force the fuzzy subsystem to load the classes into memory
            new GaussMF();
            // The instances are discarded; only the side effect of creating them is wanted.
            new TriangleMF();
        }

        /// <summary>
        /// gets to our fuzzy system
        /// </summary>
        public FuzzySystem FuzzySystem
        {
            get
            {
                return sys;
            }
            set
            {
                sys = value;
            }
        }

        protected void CalcFuzzy(Signal signal)
        {
            Matrix X = signal.Data;
            List<Matrix> outs = new List<Matrix>();
            List<FuzzyVariable> inp = new List<FuzzyVariable>(), outp = new List<FuzzyVariable>();

            // Copied onto the system on every call so that a value restored by FromXml or changed
            // since the last run takes effect before evaluation.
            sys.Fixedscale = fixedscale;
            
            #region -- setup and preparations --

            List<string> usernames = new List<string>();
            foreach (FuzzyVariable v in sys.Variables)
            {
                if (v.Output == true)
                {
                    outp.Add(v);
                    usernames.Add(v.Name);                   
                }
                else
                {
                    inp.Add(v);
                }
            }

            #endregion

            for (int i = 0; i < X.Rows; i++)
            {
                #region set input variables

                for (int j = 0; j < X.Columns; j++)
                {
                    // Input variables are matched to columns by position, in the order
                    // sys.Variables lists the non-output variables. Column j feeds the j-th input
                    // variable, so the column order of the signal must follow the variable order;
                    // more columns than input variables throws an index error.
                    inp[j].Value = X[i, j];
                }

                #endregion

                #region -- evaluate the system --

                // Every input variable has been set for this row before evaluation. Output values
                // are read right after, before the next row overwrites the inputs.
                sys.Evalute();

                #endregion

                #region -- collect output --

                Matrix o = new Matrix(1, outp.Count);
                for (int j = 0; j < outp.Count; j++)
                {
                    o[0, j] = outp[j].Value;
                }
                outs.Add(o);

                #endregion                
            }

            #region  translate to output signal

            // Each row produced a 1 x outp.Count matrix, so concatenating them gives one row per
            // input row. The column names come from usernames, built in the same loop as outp, so
            // name j always labels output j. Example: 3 input rows and 2 output variables give a 3
            // x 2 matrix with 2 names.
            Matrix outsig = Matrix.Concat(false,outs.ToArray());
            output = new NamedSignal(outsig, usernames.ToArray());

            #endregion
        }

        #region -- implementing IPlugin --

        /// <summary>
        /// - mandatory -
        /// the version of Protosphere used
        /// </summary>
        /// <value>the current version of Protosphere</value>
        public System.Version RequiredVersion
        {
            get
            {
                return new Version(3, 0);
            }
        }

        /// <summary>
        /// Gets the name of the plugin. Yeah it is mandatory. IPlugin interface says so.
        /// </summary>
        /// <value>Fuzzy Logic</value>
        public string Name
        {
            get { return "Fuzzy Logic"; }
        }

        #endregion

        #region -- Implementing SignalReciever --

        /// <summary>
        /// receives the signals. equals the same as Evalute but for the GUI
        /// </summary>
        public void SetSignal(params Signal[] signal)
        {
            // Only the first signal is used; any further signals passed in are ignored.
            CalcFuzzy(signal[0]);
        }

        /// <summary>
        /// gets the inputs vector
        /// </summary>
        public virtual int[] Inputs
        {
            get
            {
                return new int[] { inputs };
            }
            set
            {
                // Only the first element of the array is kept; an empty array throws.
                inputs = value[0];
            }
        }

        #endregion

        #region -- Implementing SignalEmitter --

        /// <summary>
        /// - mandatory -
        /// gets the signal. This is implemented
        /// </summary>
        /// <returns>the output signal</returns>
        public Signal[] GetSignal()
        {
            // Holds the result of the last CalcFuzzy call, or null if no signal has been received
            // yet.
            return new Signal[] { output };
        }

        /// <summary>
        /// gets the outputs vector
        /// </summary>
        public virtual int[] Outputs
        {
            get
            {
                return new int[] { outputs };
            }
            set
            {
                outputs = value[0];
            }
        }

        #endregion

        #region -- Implementing FeatureAdaptive --

        public FeatureDynamics FeatureDynamics
        {
            get { return FeatureDynamics.Adapts | FeatureDynamics.Evaluates; }
        }

        #endregion

        #region -- implementing xml production --

        /// <summary>
        /// this makes an xml representation of this component
        /// </summary>
        /// <returns>a new xml document</returns>
        public override System.Xml.XmlDocument ToXml()
        {
            System.Xml.XmlDocument ret;

            // setup the producer
            XMLProducer work = new XMLProducer(guid, typeof(FuCom), true);

            // inputs:
            work.WriteStartElement("Inputs");
            work.WriteString(XmlConvert.ToString(inputs));
            work.WriteEndElement();

            // outputs:
            work.WriteStartElement("Outputs");
            work.WriteString(XmlConvert.ToString(outputs));
            work.WriteEndElement();            

            // fixed scale:
            work.WriteElementString("ScaleOut", XmlConvert.ToString(fixedscale));

            // the actual Fuzzy Logic system
            work.WriteStartElement("FuzzySystem");
            ret = sys.ToXml();
            // Only the "Object" node of the system's own document is embedded, so FromXml reads
            // the first child of "FuzzySystem" back as a whole document.
            work.WriteRaw(ret.SelectSingleNode("Object").OuterXml);
            work.WriteEndElement();

            // close the rapport and return it.
            work.EncloseBaseXML(base.ToXml());
            return work.Close();
        }

        /// <summary>
        /// this rebuilds an object hierarchy from the xml
        /// </summary>
        /// <param name="xml"></param>
        public override void FromXml(System.Xml.XmlDocument xml)
        {
            // first read our own information
            XmlNode work = XMLProducer.RootNode(xml);
            inputs = XmlConvert.ToInt32(work.SelectSingleNode("Inputs").InnerText);
            outputs = XmlConvert.ToInt32(work.SelectSingleNode("Outputs").InnerText);

            // fixed scale:
            try
            {
                // A document without a "ScaleOut" element makes SelectSingleNode return null and
                // the read throw; the catch then falls back to the default of true. A value that
                // is not a valid boolean gets the same fallback.
                fixedscale = XmlConvert.ToBoolean(work.SelectSingleNode("ScaleOut").InnerText);
            }
            catch
            {
                fixedscale = true;
            }

            // and the fuzzy system
            XmlNode subwork = work.SelectSingleNode("FuzzySystem");
            XmlDocument tmp = new XmlDocument();
            // The inner XML of "FuzzySystem" is the single element written by ToXml, so it loads
            // as a document with that element as its root.
            tmp.LoadXml(subwork.InnerXml);
            sys.FromXml(tmp);
        }

        #endregion

        #region Validatable Members

        public bool Validate()
        {
            bool result = sys.Validate();
            if (!result)
            {
                // Only rules with a non-empty Error string are reported, one report per failing
                // rule.
                foreach (FuzzyRule r in sys.Rules)
                {
                    if (r.Error != "")
                    {
                        OnErrorDetected("Invalid rule", r.Error, ErrorAlert.Critical, ErrorReportStyle.Report);
                    }
                }                
            }
            // Checked separately from sys.Validate, and the report is raised whether or not that
            // call passed. The returned result still only reflects sys.Validate.
            if (sys.Rules.Count < 1)
            {
                OnErrorDetected("No rules", "Fuzzy Logic component has no defined rules", ErrorAlert.Critical, ErrorReportStyle.Report);
            }
            return result;
        }

        #endregion
    }
}
