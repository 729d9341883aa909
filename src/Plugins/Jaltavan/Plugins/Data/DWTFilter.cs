  /*
   * Extracts one feature column from up to three signals in a data unit's output buffer and joins
   * them end to end into a single series. It then runs a multilevel wavelet decomposition and
   * appends the reconstructed approximation and detail series to each signal as new columns.
   * BuildOutgoingInfo names those columns in the same order Apply builds them: approximation
   * first, then details from level lev down to 1. The level, the feature index and the wavelet
   * filter are saved to XML and loaded back.
   */
  using System;
using System.Collections.Generic;
using System.Linq;

using Jaltavan.Maths;
using Jaltavan.Maths.Filters;
using static Jaltavan.Maths.Filters.DWTSys;
using Jaltavan.Data;

using Jaltavan.Core;

using System.Xml;



namespace Jaltavan.Plugins.Data
{   
    public class DWTFilter : CoreUnitFilter
    {

        #region Constructors
        /// <summary>
        /// Tag that keeps this instance's column names apart from other DWTFilter instances; it is
        /// set once, on the first BuildOutgoingInfo call.
        /// </summary>
        private int omgponies;

        private int lev = 2;
        
        private bool customWavelet = false;
        
        private ColumnInfo selected;
        private int selectedFeature = 0;

        /// <summary>
        /// Column infos cached by generated name, so repeated rebuilds reuse the same ColumnInfo
        /// objects instead of creating new ones.
        /// </summary>
        Dictionary<string, ColumnInfo> mrDick = new Dictionary<string, ColumnInfo>();
        FilterInfo info;
        public DWTFilter()
            : base()
        {
            
        }
        #endregion

        #region Properties
        // Property selection ------------------------------
        public ColumnInfo Selected
        {
            get { return selected; }
            set { selected = value; }
        }

        // Property Name ------------------------------
        public override string Name
        {
            get { return "Wavelet Filter"; }
        }

        // Property DecompLevel ------------------------------
        public int DecompLevel
        {
            get { return lev; }
            set { lev = value; }
        }

        // Property selectedFeature ------------------------------
        public int SelectedFeature
        {
            get { return selectedFeature; }
            set { selectedFeature = value; }
        }

        // Property OhMyGodPonies ------------------------------
        public int OhMyGodPonies
        {
            get { return omgponies; }
            set { omgponies = value; }
        }
        #endregion

        #region Methods

        // Method BuildOutgoingInfo  ------------------------------
        protected override FilterInfo BuildOutgoingInfo(FilterInfo incommingInfo)
        {
            info = incommingInfo.GClone();
            ColumnInfo targetColumn = incommingInfo[selectedFeature];

            // Runs once per instance. highest ends one above the largest OhMyGodPonies among the
            // other DWTFilter instances, in any order: values 0 then 2 give 1, then 3. zeindex
            // only ever grows.
            if (!mefixed)
            {
                int highest = 0;
                for (int j = 0; j < du.Filters.Count; j++)
                {
                    UnitFilter uf = du.Filters[j];
                    if (uf is DWTFilter && uf != this && (uf as DWTFilter).OhMyGodPonies >= highest)
                        highest = (uf as DWTFilter).OhMyGodPonies + 1;
                }
                if (highest > zeindex)
                    zeindex = highest;

                omgponies = zeindex; 
                mefixed = true;
            }

            // The suffix is added only when zeindex is positive. With lev 2 on column X and
            // zeindex 0 the names are X_A2, X_D2, X_D1; with zeindex 1 they become X(1)_A2 and so
            // on.
            string into = (zeindex > 0) ? "(" + omgponies + ")" : "";


            string ac = targetColumn.Name + into + "_A" + lev;
            ColumnInfo nci = mrDick.ContainsKey(ac) ? mrDick[ac] : new ColumnInfo(ac);
            info.Add(nci);
            mrDick[ac] = nci;


            // Detail names run from lev down to 1, matching the column order of the matrix Apply
            // concatenates.
            for (int level = lev; level >= 1; level--)
            {            
                string dc = targetColumn.Name + into + "_D" + level;
                ColumnInfo dnci = mrDick.ContainsKey(dc) ? mrDick[dc] : new ColumnInfo(dc);
                info.Add(dnci);
                mrDick[dc] = dnci;
            }

            return info;
        }

        DigitalFilter df;
        /// <summary>
        /// Set by BuildOutgoingInfo after omgponies is assigned, which stops the tag from being
        /// recomputed.
        /// </summary>
        bool mefixed;
        public DigitalFilter WaveletFilter
        {
            get
            {
                return df;
            }
            set
            {
                df = value;
            }
        }
        int zeindex;
        // Method Filter ------------------------------
        public override void Apply(DataUnit du)
        {
            Signal[] buffer = du.OutputBuffer;
            int n = buffer.Length;

            // With no filter assigned, the first wavelet of the first family reported by
            // WaveletManager is used and kept for later calls.
            if (df == null)
            {
                string[] fam = WaveletManager.GetFamilies();
                string[] wav = WaveletManager.GetWaveletNames(fam[0]);
                df = WaveletManager.Get(fam[0], wav[0]);
            }

            // Row counts for buffer slots 0 to 2; a null slot counts as 0 rows.
            int[] rowSizes = new int[3];

            for (int j = 0; j < buffer.Length; j++)
            {
                if (buffer[j] != null)
                    rowSizes[j] = buffer[j].Data.Rows;
            }

            int signalCount = rowSizes[0] + rowSizes[1] + rowSizes[2];
            // The selectedFeature slice of each signal is copied in slot order, so slot 1 starts
            // at rowSizes[0] and slot 2 at rowSizes[0] + rowSizes[1].
            double[] rows = new double[signalCount];
            if (rowSizes[0] > 0)
            {
                Matrix m = buffer[0].Data;
                Matrix im = m[false, selectedFeature];
                Array.Copy(im.Data,rows, rowSizes[0]);

                
            }

            if (rowSizes[1] > 0)
            {
                Matrix m = buffer[1].Data;
                Matrix im = m[false, selectedFeature];
                Array.Copy(im.Data, 0, rows, rowSizes[0], rowSizes[1]);
            }

            if (rowSizes[2] > 0)
            {
                Matrix m = buffer[2].Data;
                Matrix im = m[false, selectedFeature];
                Array.Copy(im.Data, 0, rows, rowSizes[0] + rowSizes[1], rowSizes[2]);

            }

            // The decomposition runs only with more than 2^lev samples; at lev 2 it needs 5 or
            // more. Otherwise Errors is set and the buffer is left unchanged.
            if (signalCount > 0 && signalCount > Math.Pow(2, lev))
            {
                WDecomp decomp = WaveDec(rows, lev, df);

                List<Matrix> matris = new List<Matrix>();
                double[] x1 = WRCoef(ReconstructionMode.Approximation, decomp, df, lev);
                Matrix m1 = new Matrix(signalCount, 1, x1, false);
                matris.Add(m1);

                for (int j = lev; j >= 1; j--)
                {
                    double[] x2 = WRCoef(ReconstructionMode.Detail, decomp, df, j);
                    Matrix m2 = new Matrix(signalCount, 1, x2, false);
                    matris.Add(m2);
                }

                // ms holds lev + 1 columns, one row per sample across all signals: the
                // approximation, then details lev down to 1.
                Matrix ms = Matrix.Concat(true, matris.ToArray());

                // Each signal gets back its own rows of ms, starting at the sum of the earlier
                // slots' row counts. With sizes 100, 20, 30, slot 2 starts at 120. A signal with
                // no rows is replaced by an empty matrix with ms.Columns columns.
                for (int i = 0; i < 3; i++)
                {
                    if (buffer[i] != null)
                        buffer[i] = buffer[i].Rows > 0 ? new Signal(Matrix.Concat(true, buffer[i].Data, ms[true, Integer.Array(rowSizes.Take(i).Sum(), rowSizes[i])])) : new Signal(new Matrix(0, ms.Columns));
                }
            }
            else
            {
                this.Errors = "Too few samples. At least 2^level samples needed.";
                return;
            }
            du.OutputBuffer = buffer;
            return;
        }
        #endregion
      
       
  
        #region Selection changed
        /// <summary>
        /// Forwards any column selection change as a filter change.
        /// </summary>
        void SelectionChangedListener(ColumnSelection s)
        {
            OnFilterChanged();
        }
        #endregion

        #region Loading and saving
        // Method ToXml ---------------------------------------
        public override XmlDocument ToXml()
        {
            
            
            XMLProducer x = new XMLProducer(guid, this.GetType(), false);
            x.EncloseBaseXML(base.ToXml());
            x.WriteElementString("Level", XmlConvert.ToString(lev));
            x.WriteElementString("Feature", XmlConvert.ToString(selectedFeature));
         
            // Only the second child node of the filter's own XML document is embedded, so the
            // wavelet is stored inside this filter's element.
            if (df != null)
            {
                XmlDocument xd = df.ToXml();
                x.WriteRaw(xd.ChildNodes[1].OuterXml);
            }

            return x.Close();
        }

        // Method loadXML ------------------------------
        public override void FromXml(XmlDocument xml)
        {
            try
            {
                base.FromXml(XMLProducer.ExtractBaseXML(xml));
            }
            catch
            {
                OnErrorDetected("XML Error.",
                "Can't load base class XML. Sorry.",
                ErrorAlert.notice, ErrorReportStyle.internalOnly);
            }

            // Level is required, and a failure here is reported through the outer catch. Feature
            // is optional and keeps its current value when it is absent.
            try
            {
                XmlNode xn = XMLProducer.RootNode(xml);
                lev = int.Parse(xn.SelectSingleNode("Level").InnerText);
                if (xn["Feature"] != null)
                    selectedFeature = XmlConvert.ToInt32(xn["Feature"].InnerText);
                // If the embedded DigitalFilter cannot be read, the db1 wavelet from the db family
                // is used instead, so Apply still has a filter.
                try
                {
                    df = new DigitalFilter();
                    df.FromXml(xn.SelectSingleNode("DigitalFilter"));
                }
                catch
                {
                    OnErrorDetected("Loading XML", "Could not properly extract \"Wavelet\", using default.", ErrorAlert.notice, ErrorReportStyle.internalOnly);
                    df = WaveletManager.Get("db", "db1");
                }


            }
            catch
            {
                OnErrorDetected("XML Error.",
               "Can't parse XML.",
               ErrorAlert.notice, ErrorReportStyle.internalOnly);
            }
        }
        #endregion
    }
}
