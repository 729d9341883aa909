/*
 * Limits a single-port signal matrix row by row, either softly by exponentiating scaled values and
 * normalising them, or hard by marking each row's extreme entries. The mode picks whether the
 * largest or smallest value wins. The type is held as a delegate that SetSignal calls right after
 * cloning the incoming signal, so GetSignal returns the result of the latest SetSignal. One
 * channel count backs both port sizes, and every setting round-trips through ToXml and FromXml.
 */
using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Learning;
using Jaltavan.Maths;

namespace Jaltavan.Plugins {
    public enum LimitTypes {
        SoftMax,
        HardMax
    };

    public enum LimitModes {
        Max,
        Min
    };

    public class Limiter : Atom, IPlugin, NamedItem, SignalReciever, SignalEmitter {
        private delegate void LimitFun();

        private LimitTypes limittype;
        private LimitModes limitmode;
        /// <summary>
        /// Kept in step with limittype by the LimitType setter; the constructor's LimitSoft matches
        /// limittype's default of SoftMax.
        /// </summary>
        private LimitFun limit;

        private int channels = 1;

        // soft
        private double beta = 1;

        // hard
        private double highhard = 1;
        private double lowhard;

        private Signal input;
        private Signal output;

        public Limiter() {
            limit = LimitSoft;
        }

        private void LimitHard() {
            Matrix data = input.Data;

            // In each row, entries equal to the row's max (or min in Min mode) become highhard (or
            // -highhard in Min mode), and all others become lowhard, so tied entries all win; e.g.
            // Max mode, highhard 1, lowhard 0 and row [2, 5, 5] give [0, 1, 1].
            for (int i = 0; i < data.Rows; i++) {
                double limitpos;

                if (limitmode == LimitModes.Min) {
                    limitpos = data[true, i].Min();
                } else {
                    limitpos = data[true, i].Max();
                }

                for (int j = 0; j < data.Columns; j++) {
                    data[i, j] = data[i, j] != limitpos ? lowhard : (limitmode == LimitModes.Max) ? highhard : -highhard;
                }
            }

            output = new Signal(data);
        }

        private void LimitSoft() {
            Matrix data = input.Data;
            // Scaling by -beta in Min mode makes the smallest inputs give the largest
            // exponentials, and a larger beta sharpens the contrast between entries.
            Matrix x = data.Product((limitmode == LimitModes.Max) ? beta : -beta).Exp();

            // The sum tiled out to x.Columns gives one sum per row, so each row becomes positive
            // fractions adding to 1; e.g. Max mode, beta 1 and row [0, ln 3] give exponentials [1,
            // 3], then [0.25, 0.75].
            x.DivideBy(Matrix.Tile(Matrix.Sum(false, x), 1, x.Columns));

            output = new Signal(x);
        }

        public LimitModes LimitMode {
            get {
                return limitmode;
            }
            set {
                limitmode = value;
            }
        }

        public LimitTypes LimitType {
            get {
                return limittype;
            }
            set {
                // The delegate is swapped only here, so setting limittype any other way would
                // leave limit calling the old method.
                if (value == limittype)
                    return;

                limittype = value;

                if (limittype == LimitTypes.HardMax)
                    limit = LimitHard;
                else
                    limit = LimitSoft;
            }
        }

        public double Beta {
            get {
                return beta;
            }
            set {
                beta = value;
            }
        }

        public double Lowhard {
            get {
                return lowhard;
            }
            set {
                lowhard = value;
            }
        }

        public double Highhard {
            get {
                return highhard;
            }
            set {
                highhard = value;
            }
        }

        public int Channels {
            get {
                return channels;
            }
            set {
                // Zero or negative counts are reported through OnErrorDetected and leave channels
                // unchanged.
                if (value <= 0)
                    OnErrorDetected("Too few features", "Inputs or outputs needs to be at least 1", ErrorAlert.Critical, ErrorReportStyle.MessageBox);
                else
                    channels = value;
            }
        }

        #region IPlugin Members

        public System.Version RequiredVersion {
            get {
                return new System.Version(3, 0);
            }
        }

        #endregion

        #region NamedItem Members

        public string Name {
            get {
                return "Limiter";
            }
        }

        #endregion

        #region SignalReciever Members

        public void SetSignal(params Signal[] signal) {
            // Only the first signal is used, and a clone of it is what the limit method reads; the
            // output is computed right away.
            input = (Signal)(signal[0].Clone());
            limit();
        }

        public int[] Inputs {
            get {
                return (new int[] { channels});
            }
            // Writes the same channels field as Outputs, so both port sizes always match; any
            // array whose length is not one is rejected.
            set {
                if (value.Length != 1)
                    throw new ArgumentException("Only one port accepted", "Limiter.Inputs");

                channels = value[0];
            }
        }

        #endregion

        #region SignalEmitter Members

        public Signal[] GetSignal() {
            // Holds null until SetSignal has run at least once.
            return (new Signal[] { output});
        }

        public int[] Outputs {
            get {
                return (new int[] { channels});
            }
            set {
                if (value.Length != 1)
                    throw new ArgumentException("Only one port accepted", "Limiter.Inputs");

                channels = value[0];
            }
        }
        #endregion

        #region Model Members

        public override XmlDocument ToXml() {
            XMLProducer xp = new XMLProducer(guid, typeof(Limiter), true);

            xp.EncloseBaseXML(base.ToXml());
            xp.WriteStartElement("inputs");
            // The channel count is stored under "inputs", and FromXml reads it back into channels.
            xp.WriteString(XmlConvert.ToString(channels));
            xp.WriteEndElement();

            xp.WriteStartElement("limitmode");
            xp.WriteString(LimitMode.ToString());
            xp.WriteEndElement();
            xp.WriteStartElement("limittype");
            xp.WriteString(LimitType.ToString());
            xp.WriteEndElement();
            xp.WriteStartElement("beta");
            xp.WriteString(XmlConvert.ToString(beta));
            xp.WriteEndElement();
            xp.WriteStartElement("lowhard");
            xp.WriteString(XmlConvert.ToString(lowhard));
            xp.WriteEndElement();
            xp.WriteStartElement("highhard");
            xp.WriteString(XmlConvert.ToString(highhard));
            xp.WriteEndElement();

            return xp.Close();
        }

        public override void FromXml(XmlDocument xml) {
            try {
                XmlNode n=XMLProducer.RootNode(xml);

                // Fields are assigned in order, so a missing or malformed node stops loading at
                // that point, keeping the earlier values and dropping the error silently.
                try {
                    channels = XmlConvert.ToInt32(n.SelectSingleNode("inputs").InnerText);
                    beta = XmlConvert.ToDouble(n.SelectSingleNode("beta").InnerText);
                    lowhard = XmlConvert.ToDouble(n.SelectSingleNode("lowhard").InnerText);
                    highhard = XmlConvert.ToDouble(n.SelectSingleNode("highhard").InnerText);

                    string lmode = n.SelectSingleNode("limitmode").InnerText;
                    string ltype = n.SelectSingleNode("limittype").InnerText;

                    // Any text other than the Max name falls back to Min, and anything other than
                    // HardMax falls back to SoftMax; going through the properties keeps the
                    // delegate in sync.
                    if (lmode == LimitModes.Max.ToString())
                        LimitMode = LimitModes.Max;
                    else
                        LimitMode = LimitModes.Min;

                    if (ltype == LimitTypes.HardMax.ToString())
                        LimitType = LimitTypes.HardMax;
                    else
                        LimitType = LimitTypes.SoftMax;
                }
                catch {}
            }
            catch {}
        }

        #endregion
    }
}
