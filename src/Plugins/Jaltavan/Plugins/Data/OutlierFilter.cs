using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Data
{
    /// <summary>Filter that binds to a <see cref="Jaltavan.Data.DataUnit">DataUnit</see>
    /// and will remove outliers using the "Sigma" formula: x>mean+&lt;sigma*standarddev.</summary>
    public class OutlierFilter : CoreUnitFilter
    {
        private double sigma = 2;

        private int cutoff = 2;

        private int bins = 255;

        /// <summary>
        /// Flags per output slot; Training and Validation expose only the first two entries, and
        /// only those two are saved to XML.
        /// </summary>
        private bool[] set = { true, false, false };

        private OutlierFilterMode mode = OutlierFilterMode.Sigma;

        /// <summary>Get/set the number of bins used to compute the histogram and estimate the mass of the pdf.</summary>
        public int Bins
        {
            get { return bins; }
            set { bins = value; }
        }

        /// <summary>The <see cref="OutlierFilterMode">mode</see> the filter is in.</summary>
        public OutlierFilterMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }


        /// <summary>Get/set the limit defining lower/upper tail outliers (see <see cref="MatrixHistogram.Limit"/>)</summary>
        public int Cutoff
        {
            get { return cutoff; }
            set { cutoff = value; }
        }

        /// <summary>Get/set the sigma-scaling factor.</summary>
        public double Sigma
        {
            get { return sigma; }
            set { sigma = value; }
        }

        /// <summary>Set the filter to remove outliers in the training set.</summary>
        public bool Training
        {
            set { set[0] = value; }
            get { return set[0]; }
        }

        /// <summary>Set the filter to remove outliers in the validation set.</summary>
        public bool Validation
        {
            set { set[1] = value; }
            get { return set[1]; }
        }

        protected int[] selectedIndexArray = new int[0];
        private ColumnSelection selected;

        /// <summary>Collection of columns to remove outliers from.</summary>
        public ColumnSelection Selected { get { return selected; } }

        protected override FilterInfo BuildOutgoingInfo(FilterInfo incommingInfo)
        {
            FilterInfo fi = incommingInfo;

            // On the first build the selection is seeded from selectedIndexArray, which FromXml
            // may have loaded; on later builds the array is refreshed from the live selection so
            // ToXml saves the current choice.
            if (selected == null)
            {
                selected = new ColumnSelection(false, fi, selectedIndexArray, false);
                selected.SelectionChanged += SelectionChangedListener;
            }
            else
                selectedIndexArray = selected.ToIndexArray(fi);

            selected.FullMatch(fi);

            // Outliers are removed from values only, so the column layout passes through
            // unchanged.
            return fi;
        }

        /// <summary>Called when operating-filter has changed.</summary>
        private void SelectionChangedListener(ColumnSelection s) { OnFilterChanged(); }


        /// <summary>
        /// Outlier filter applies to selectable columns.
        /// </summary>
        public override void Apply(DataUnit du)
        {
            Signal[] b = du.OutputBuffer;

            for (int i = 0; i < b.Length; ++i)
            {
                Signal s = b[i];

                // set[i] pairs with output slot i: slot 0 is the training set and slot 1 the
                // validation set; a disabled or null slot passes through untouched.
                if (set[i])
                    if (s != null)
                        try
                        {
                            // In Full mode the sigma trim runs first and the histogram limit then
                            // works on the already trimmed data, so swapping these two blocks
                            // changes the result.
                            if (mode == OutlierFilterMode.Sigma || mode == OutlierFilterMode.Full)
                                s.Data = Stats.TrimNormal(s.Data, sigma, selectedIndexArray);

                            if (mode == OutlierFilterMode.Histogram || mode == OutlierFilterMode.Full)
                                s.Data = MatrixHistogram.Limit(s.Data, cutoff, bins);
                        }
                        catch (Exception e)
                        {
                            // A failure on one signal is recorded and the loop goes on with the
                            // next slot, so the other set is still filtered.
                            SetError(e.Message);
                        }
                       
            }
        }


        #region Filter implementation

        public override void LockDown()
        {
            // Unhooking stops selection edits from raising OnFilterChanged; clearing the field
            // makes the next BuildOutgoingInfo rebuild the selection from selectedIndexArray.
            if (selected != null)
                selected.SelectionChanged -= SelectionChangedListener;
            selected = null;
        }


        /// <summary>
        /// The name of this filter.
        /// </summary>
        public override string Name { get { return "Outlier Remover"; } }

        public System.Version RequiredVersion { get { return new Version(2,3); } }


        /// <summary>
        /// Converts into an Xml based descriptor.
        /// &lt;Filter type="Jaltavan.Plugins.Data.OutlierFilter"&gt;
        ///     &lt;Mode&gt;mode&lt;/Mode&gt;
        ///     &lt;Sigma&gt;double&lt;/Sigma&gt;
        ///     &lt;Histogram&gt;
        ///         &lt;cutoff&gt;int&lt;/cutoff&gt;
        ///         &lt;bins&gt;int&lt;/bins&gt;
        ///     &lt;/Histogram&gt;
        ///     &lt;Selected&gt;encoded-integer-string&lt;/Selected&gt;
        ///     &lt;Training&gt;bool&lt;/Training&gt;
        ///     &lt;Validation&gt;bool&lt;/Validation&gt;
        /// &lt;/Filter&gt;
        /// </summary>
        /// <returns>A XML document with a descriptor of this filter.</returns>
        public override XmlDocument ToXml()
        {
            XMLProducer x = new XMLProducer(guid, typeof(OutlierFilter), false);
            x.EncloseBaseXML(base.ToXml());

            x.WriteElementString("Mode", mode.ToString());
            x.WriteElementString("Sigma", sigma);
            x.WriteStartElement("Histogram");
                x.WriteElementString("cutoff", XmlConvert.ToString(cutoff));
                x.WriteElementString("bins", XmlConvert.ToString(bins));
            x.WriteEndElement();

            x.WriteElementString("Selected", Integer.Encode(selectedIndexArray, true));
            // bool.ToString writes "True" or "False", which FromXml reads with bool.Parse.
            x.WriteElementString("Training", set[0].ToString());
            x.WriteElementString("Validation", set[1].ToString());

            return x.Close();
        }

        public override void FromXml(XmlDocument xml)
        {
            try
            {
                base.FromXml(XMLProducer.ExtractBaseXML(xml));
            }
            catch
            {
                OnErrorDetected("XML Error.", "Can't load base class XML. Sorry.",
                    ErrorAlert.High, ErrorReportStyle.MessageBox);
            }

            try
            {
                XmlNode n = XMLProducer.RootNode(xml);

                // Mode names match case-insensitively.
                mode = (OutlierFilterMode)Enum.Parse(typeof(OutlierFilterMode), n.SelectSingleNode("Mode").InnerText, true);

                // Fields are assigned one by one, so a parse failure partway keeps the values
                // already read and leaves the later fields at their previous values.
                sigma = XmlConvert.ToDouble(n.SelectSingleNode("Sigma").InnerText);

                cutoff = int.Parse(n.SelectSingleNode("Histogram/cutoff").InnerText);

                bins = int.Parse(n.SelectSingleNode("Histogram/bins").InnerText);

                try
                {
                    selectedIndexArray = Integer.Decode(n.SelectSingleNode("Selected").InnerText);
                }
                catch
                {
                    OnErrorDetected("Loading XML", "Could not properly extract \"Selected\", using default.",
                        ErrorAlert.High, ErrorReportStyle.MessageBox);
                    selectedIndexArray = new int[0];
                }

                // bool.Parse ignores case, so the "True"/"False" text written by ToXml reads back.
                set[0] = bool.Parse(n.SelectSingleNode("Training").InnerText);

                set[1] = bool.Parse(n.SelectSingleNode("Validation").InnerText);
            }
            catch
            {
                OnErrorDetected("XML Error.", "Can't parse XML.", ErrorAlert.High, ErrorReportStyle.MessageBox);
            }
        }

        #endregion
    }

    /// <summary>The fashion the outliers are going to be removed, i.e. 1*stddev, 2*stddev, ..., 20*stddev.</summary>
    public enum OutlierFilterMode { Sigma, Histogram, Full }
}
