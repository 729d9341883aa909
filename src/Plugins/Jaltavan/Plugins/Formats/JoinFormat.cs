/*
 * Joins the output buffers of the units held in this collection into one three-set input for a
 * host unit. FillData first recalculates the units if data is pending, then picks the feature or
 * sample path from the mode; each path validates every unit, collects one matrix per non-empty
 * set, concatenates them with Matrix.Concat and writes the host's InputBuffer before clearing
 * DataPending. Validate rejects a host reached back through sentinel formats and, in sample mode,
 * units whose channel counts differ. The mode is stored in XML alongside the base class data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Jaltavan.Core;
using Jaltavan.Data;

using Jaltavan.Maths;

namespace Jaltavan.Plugins.Formats
{
    public class JoinFormat : MultiUnitInputFormat, Validatable, IPlugin, NamedItem
    {
        #region enum Mode
        public enum Mode { Features, Samples };
        #endregion enum Mode

        #region field Mode mode
        /// <summary>
        /// Defaults to Features, the enum's first value, until set or loaded from XML.
        /// </summary>
        private Mode mode;
        #endregion field

        #region Properties
        public Mode JoinMode
        {
            get { return mode; }
            set { mode = value; }
        }
        #endregion Properties

        #region constructor JoinFormat()
        public JoinFormat()
        {
            this.Name = "Join Format";
            this.IDTag = "Joined";
        }
        #endregion constructor JoinFormat()

        #region function FillData(DataUnit d)
        public override void FillData(DataUnit d)
        {
            // Recalculating first makes sure the loops below enumerate the current set of units.
            if (DataPending)
                ReCalcUnits();

            if (mode == Mode.Features)
                FillDataF(d);
            else
                FillDataS(d);
        }

        private void FillDataF(DataUnit d)
        {
            List<Matrix>[] matrixes = new List<Matrix>[3];
            for (int i = 0; i < 3; ++i)
                matrixes[i] = new List<Matrix>(Count);

            // Starting at -1 lets the post-increment test below seed the sizes from the first unit
            // only, then take the minimum for the rest.
            int count = -1;
            // Minimum row count per set across all units; a null buffer or one with zero columns
            // counts as 0, e.g. units with 100 and 80 rows give 80, and any empty unit makes the
            // whole set 0.
            int[] size = new int[3];
            foreach (DataUnit du in this)
            {
                if (!du.Validate())
                    throw new InvalidOperationException("Unit not valid. unit: " + du.Name);

                if (count++ == -1)
                    for (int i = 0; i < 3; ++i)
                        size[i] = (du.OutputBuffer[i] == null || du.OutputBuffer[i].Columns == 0 ? 0 : du.OutputBuffer[i].Rows);
                else
                    for (int i = 0; i < 3; ++i)
                        size[i] = Math.Min(size[i], (du.OutputBuffer[i] == null || du.OutputBuffer[i].Columns == 0 ? 0 : du.OutputBuffer[i].Rows));
            }

            FilterInfo newinfo = new FilterInfo();
            for (int i = 0; i < Count; ++i)
            {
                int counter = 0;
                for (int j = 0; j < 3; ++j)
                    if (size[j] > 0)
                    {
                        // Every unit's set is indexed with the same shared size[j], so all pieces
                        // use the smallest row count found above.
                        matrixes[j].Add(this[i][(SetType)j].Data[0, size[j], 0]);
                        // A unit's info is added once, on its first non-empty set, so names are
                        // not repeated per set; units whose sets are all empty add no info.
                        if (counter++ == 0)
                            newinfo.AddRange(this[i].Info);
                    }
            }

            Signal[] outputs = new Signal[3];
            for (int i = 0; i < 3; ++i)
                if (matrixes[i].Count > 0)
                    outputs[i] = new NamedSignal(Matrix.Concat(true, matrixes[i].ToArray()), newinfo.GetNames());

            d.InputBuffer = outputs;
            DataPending = false;
        }

        private void FillDataS(DataUnit d)
        {
            List<Matrix>[] matrixes = new List<Matrix>[3];
            for (int i = 0; i < 3; ++i)
                matrixes[i] = new List<Matrix>(Count);

            int count = -1;
            string[] columnNames = null;
            foreach (DataUnit du in this)
            {
                if (!du.Validate())
                    throw new InvalidOperationException("Unit not valid. unit: " + du.Name);

                // The first unit fixes the channel count; any later unit that differs aborts the
                // join.
                if (count < 0)
                    count = du.Channels;
                else if (count != du.Channels)
                    throw new InvalidOperationException("All units do not have the same number of features. unit: " + du.Name);

                Signal[] temp = du.OutputBuffer;
                for (int i = 0; i < 3; ++i)
                {
                    if (temp[i] != null && temp[i].Rows > 0)
                    {
                        // Column names come from the first NamedSignal met and are reused for
                        // every set; names on later units are not compared.
                        if (columnNames == null && temp[i] is NamedSignal)
                            columnNames = (temp[i] as NamedSignal).ColumnDescriptors;
                        // Unlike feature mode, whole matrices are taken without trimming.
                        matrixes[i].Add(temp[i].Data);
                    }
                }
            }

            Signal[] outputs = new Signal[3];
            for (int i = 0; i < 3; ++i)
                if (matrixes[i].Count > 0)
                    outputs[i] = new NamedSignal(Matrix.Concat(false, matrixes[i].ToArray()), columnNames);
            d.InputBuffer = outputs;
            DataPending = false;
        }
        #endregion function FillData(DataUnit d)

        #region Validatable members

        public bool Acceptable(IEnumerable<DataUnit> dus)
        {
            // Loop through any predecessors as long as they are not part of the collector.
            Stack<DataUnit> preds = new Stack<DataUnit>(dus);
            // Walks the given units and, through sentinel formats, the units they target, failing
            // as soon as one of them takes its input from this format.
            while (preds.Count > 0)
            {
                DataUnit du = preds.Pop();
                if (du != null)
                {
                    if (du.InputFormat == this)
                    {
                        OnErrorDetected("Configuration", "The host unit can not be part of the collection. Nor any unit dependent on the hos unit.",
                            ErrorAlert.Error, ErrorReportStyle.Default);
                        return false;
                    }

                    // Only sentinel targets are followed further; other input formats end that
                    // branch.
                    if (du.InputFormat is SentinellFormat)
                        preds.Push((du.InputFormat as SentinellFormat).Target);
                }
            }

            return true;
        }

        public virtual bool Validate()
        {
            // The collection itself is the starting set of units for the loop check.
            if (!Acceptable(this))
                return false;

            // check that all input units are valid.
            if (Count == 0)
                return false;
            // Only sample mode needs equal channel counts, matching the check FillDataS makes
            // before joining.
            if (mode == Mode.Samples)
            {
                int count = -1;
                foreach (DataUnit unit in this)
                {
                    if (!unit.Validate())
                        return false;
                    if (count < 0)
                        count = unit.Channels;
                    else if (count != unit.Channels)
                        return false;
                }
            }
            else
            {
                foreach (DataUnit unit in this)
                    if (!unit.Validate())
                        return false;
            }

            return true;
        }
        #endregion

        #region IPlugin Members

        public Version RequiredVersion
        {
            // Version 3.1 is reported as the required host version.
            get { return new Version(3, 1); }
        }

        #endregion

        #region XML stuff

        public override System.Xml.XmlDocument ToXml()
        {
            XMLProducer xc = new XMLProducer(guid, typeof(JoinFormat), true);
            xc.WriteElementString("Mode", mode.ToString());
            // The mode element is written before the base XML is enclosed.
            xc.EncloseBaseXML(base.ToXml());
            return xc.Close();
        }

        public override void FromXml(System.Xml.XmlDocument xml)
        {
            // Base data is restored from the enclosed XML first, then the Mode element is read
            // from the root node.
            base.FromXml(XMLProducer.ExtractBaseXML(xml));
            mode = XMLProducer.ParseEnum<Mode>(XMLProducer.RootNode(xml)["Mode"].InnerText);
        }
        #endregion XML stuff
    }
}
