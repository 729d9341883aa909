/*
 * Trains an attached SOM in place. AttachTo keeps the atom only if it is a SOM. Each Update call
 * reads the map's input buffer, may draw a random subset of its rows, and for every sample finds
 * the best unit and pulls each weight column toward it, writing straight into the map's data
 * matrix. ToXml and FromXml persist the four tuning settings around the base atom's XML.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Jaltavan.Core;
using Jaltavan.Learning;
using Jaltavan.Maths;

namespace Jaltavan.Plugins
{
    /// <summary>
    /// Kohonen learning for a SOM: for each sample the winning unit is found, and every unit moves
    /// towards the sample by Step times its neighbourhood strength to the winner.
    /// </summary>
    public class KohonenUpdateRule : Atom, UpdateRule, IPlugin
    {
        /// <summary>
        /// Shared by every instance, so subsampling in several rules draws from one sequence.
        /// </summary>
        private static Random rg = new Random();
        private double step = 0.1;
        private bool learnon = true;
        private bool subsample = false;
        private int samples = 100;
        private SOM map;

        public KohonenUpdateRule()
        {
        }

        public bool LearningOn
        {
            get { return learnon; }
            set { learnon = value; }
        }

        public double Step
        {
            get { return step; }
            set { step = value; }
        }

        public bool Subsample
        {
            get { return subsample; }
            set { subsample = value; }
        }

        public int Samples
        {
            get { return samples; }
            set { samples = value; }
        }

        public string Name
        {
            get { return "Kohonen"; }
        }

        public Version RequiredVersion
        {
            get { return new Version(2, 2); }
        }

        public bool IsCompatible(Atom atom, ControlSystem cs)
        {
            return atom is SOM;
        }

        public void AttachTo(Atom atom)
        {
            map = atom as SOM;
        }

        public void Detach()
        {
        }

        public object Update(bool update)
        {
            // Nothing is trained while learning is off or before AttachTo has supplied a SOM; the
            // update flag is not consulted and the result is always null.
            if (!learnon || map == null) return null;
            Matrix input = map.InputBuffer.Data;
            Matrix weights = map.DataMatrix;
            if (subsample)
            {
                List<int> rows = new List<int>();
                // Rows are drawn with replacement, so the subset always has Samples rows and may
                // repeat some: 30 input rows with Samples 100 still yield 100 draws.
                for (int i = 0; i < samples; i++) rows.Add(rg.Next(0, input.Rows));
                input = input[true, rows.ToArray()];
            }
            for (int s = 0; s < input.Rows; s++)
            {
                Matrix x = input[true, s];
                int win = map.GetBestUnit(x);
                // Each column of the weight matrix is one unit, indexed k to match the neighbour
                // function.
                for (int k = 0; k < weights.Columns; k++)
                {
                    double h = map.NeighborFunction.GetNeighbourStrength(k, win, map);
                    // Units with zero strength are left untouched, which skips the matrix
                    // arithmetic for units outside the winner's neighbourhood.
                    if (h == 0) continue;
                    // The sample is transposed to match the column. With weight 2, sample 4, step
                    // 0.1 and strength 0.5 this gives 2 + 0.05 * (4 - 2) = 2.1. Later samples see
                    // the weights already moved by earlier ones.
                    weights[false, k] = weights[false, k] + step * h * (x.Transpose() - weights[false, k]);
                }
            }
            return null;
        }

        public void Update(object[] updates)
        {
        }

        public override XmlDocument ToXml()
        {
            XMLProducer xp = new XMLProducer(guid, typeof(KohonenUpdateRule), true);
            xp.WriteElementString("LearningOn", XmlConvert.ToString(learnon));
            xp.WriteElementString("Step", XmlConvert.ToString(step));
            xp.WriteElementString("Subsample", XmlConvert.ToString(subsample));
            xp.WriteElementString("Samples", XmlConvert.ToString(samples));
            xp.EncloseBaseXML(base.ToXml());
            return xp.Close();
        }

        public override void FromXml(XmlDocument xml)
        {
            XmlNode rt = XMLProducer.RootNode(xml);
            // A missing or unreadable LearningOn or Step keeps the current value and is reported
            // to standard error.
            try { learnon = XmlConvert.ToBoolean(rt.SelectSingleNode("LearningOn").InnerText); }
            catch { Console.Error.WriteLine("Can't find Learning On in XML. using default: " + learnon); }
            try { step = XmlConvert.ToDouble(rt.SelectSingleNode("Step").InnerText); }
            catch { Console.Error.WriteLine("Can't find Step in XML. using default: " + step); }
            // Subsample and Samples are read together: if either fails, both fall back to false
            // and 100, even when Subsample itself parsed.
            try
            {
                subsample = XmlConvert.ToBoolean(rt.SelectSingleNode("Subsample").InnerText);
                samples = XmlConvert.ToInt32(rt.SelectSingleNode("Samples").InnerText);
            }
            catch
            {
                subsample = false;
                samples = 100;
            }
            try { XmlDocument basexml = XMLProducer.ExtractBaseXML(xml); if (basexml != null) base.FromXml(basexml); }
            catch { Console.Error.WriteLine("Can't extract Base-XML. Sorry."); }
        }
    }
}
