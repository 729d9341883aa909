/*
 * Holds the labelled samples used by the SVM and persists them as a matrix, one row per sample:
 * its Features values followed by its integer class label in the last column. ToXml builds that
 * matrix with ToMatrix and embeds the matrix serializer's root element inside an SVMSetData
 * element. FromXml reads it back through MatrixSerializer and FromMatrix, which resets Features
 * from the column count and appends the rows.
 */
using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Data;

namespace Jaltavan.Plugins.SVM
{
    /// <summary>
    /// Collection of instances for the SVM
    /// </summary>
    public class SVMSet : Jaltavan.Core.Atom
    {
        /// <summary>
        /// Samples are kept in insertion order, which the indexer and the matrix conversion both
        /// follow. The capacity of 1000 only preallocates space.
        /// </summary>
        private System.Collections.Generic.List<SVMSample> instances;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="features">Features in the instances</param>
        public SVMSet(int features)
        {
            instLength = features;
            instances = new System.Collections.Generic.List<SVMSample>(1000);
        }

        /// <summary>
        /// The number of feature values per sample. The parameterless constructor leaves it at 0
        /// until it is set or loaded, and it is never checked against the samples' array lengths.
        /// </summary>
        private int instLength;
        public virtual int Features
        {
            get { return instLength; }
            set { instLength = value; }
        }

        public virtual int Samples
        {
            get { return instances.Count; }
        }

        public SVMSet()
        {
            instances = new System.Collections.Generic.List<SVMSample>(1000);
        }

        public virtual void addInstance(SVMSample inst)
        {
            instances.Add(inst);
        }

        public virtual SVMSample this[int index]
        {
            get { return (instances[index]); }
        }

        /// <summary>
        /// Convert to ordinary matrix
        /// </summary>
        private Matrix ToMatrix()
        {
            // One extra column holds the label, so 3 samples with 4 features give a 3×5 matrix
            // with labels in column 4. Each sample's Data must hold at least Features values.
            Matrix mat = new Matrix(Samples, Features + 1);

            for (int i = 0; i < Samples; i++)
            {
                for (int j = 0; j < Features; j++) mat[i, j] = this[i].Data[j];
                mat[i, Features] = this[i].ClassField;
            }
            return mat;
        }

        /// <summary>
        /// Load from matrix
        /// </summary>
        private void FromMatrix(Matrix m)
        {
            Features = m.Columns - 1;
            // Rows are appended to any samples already present, since nothing is cleared first.
            for (int i = 0; i < m.Rows; i++)
            {
                float[] data = new float[m.Columns - 1];
                int j;
                for (j = 0; j < m.Columns - 1; j++) data[j] = (float)m[i, j];
                // The label column is cast to int, which truncates any fractional part.
                SVMSample sample = new SVMSample(data, (int)m[i, Features]);
                this.addInstance(sample);
            }
        }

        #region Serialization
        public override XmlDocument ToXml()
        {
            XMLProducer data = new XMLProducer(guid, typeof(SVMSet), true);
            data.WriteStartElement("SVMSetData");

            XmlNode node = MatrixSerializer.ToXml(this.ToMatrix(), true).SelectSingleNode("/*");
            if (node != null)
            {
                data.WriteRaw(node.OuterXml);
            }
            data.WriteEndElement();
            return data.Close();
        }

        public override void FromXml(XmlDocument xml)
        {
            XmlNode root = Jaltavan.Core.XMLProducer.RootNode(xml);
            try
            {
                // SVMSetData is expected under the first child of the root. Any failure, including
                // a missing node, is reported as a user-level info error instead of throwing, and
                // rows added before the failure stay.
                XmlNode svmNode = root.ChildNodes[0].SelectSingleNode("SVMSetData");
                XmlDocument mat = new XmlDocument();
                mat.LoadXml(svmNode.InnerXml);
                FromMatrix(MatrixSerializer.FromXml(mat));
            }
            catch
            {
                this.OnErrorDetected("XML Error.", "Could not load SVMSet", ErrorAlert.Info, ErrorReportStyle.User);
            }
        }
        #endregion
    }
}
