/*
 * Applies and reverses per-column operations on a Matrix, and saves or restores those operations
 * as XML. Operations are InvertableColumnOperatorInfo objects, either paired with column ranges in
 * RangedOperation or held in arrays where entry i acts on column i. Each one runs on the slice
 * m[0, -1, i, 1], and the result is assigned back into the matrix. The writers nest InfoRange or
 * InfoArray elements (with a Port attribute) around Info elements, and the readers walk the same
 * layout. They rebuild each operation as ScaleInfo when its Type attribute names ScaleInfo and as
 * NormalizeInfo otherwise.
 */
using System;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Util;
using System.Xml;

namespace Jaltavan.Maths
{
    public class MatrixOperator
    {

        #region Standard Matrix Operators

        /// <summary>
        /// Operates the Matrix column by column.
        /// Only use RangedOperation with the same ranges for all columns of the matrix!
        /// </summary>
        public static void Operate<T>(Matrix m, params RangedOperation<T>[] rop) where T : InvertableColumnOperatorInfo
        {
            Matrix mm;
            for (int ir = 0; ir < rop.Length; ir++)
            {
                T t = rop[ir].Info;
                foreach (int i in rop[ir].R.Indexes)
                {
                    // Assigning mm back stores the operated column in m. The same Info object is
                    // used for every index of the range.
                    t.Operate(mm = m[0, -1, i, 1]);
                    m[0, -1, i, 1] = mm;
                }
            }
        }

        /// <summary>
        /// Operates the Matrix column by column using the same ColOp for all ranges.
        /// </summary>
        public static void Operate<T>(Matrix m, T info, params RangedOperation<T>.Range[] r) where T : InvertableColumnOperatorInfo
        {
            Matrix mm;
            for (int ir = 0; ir < r.Length; ir++)
            {
                foreach (int i in r[ir].Indexes)
                {
                    info.Operate(mm = m[0, -1, i, 1]);
                    m[0, -1, i, 1] = mm;
                }
            }
        }

        /// <summary>
        /// Operates the Matrix column by column, info[i] on column i.
        /// </summary>
        public static void Operate(Matrix m, InvertableColumnOperatorInfo[] info)
        {
            Matrix mm;
            for (int i = 0; i < info.Length; i++)
                if (info[i] != null)
                {
                    // Null entries leave their column unchanged.
                    info[i].Operate(mm = m[0, -1, i, 1]);
                    m[0, -1, i, 1] = mm;
                }
        }

        /// <summary>
        /// Uses the method InvertOperation to return matrix to former state.
        /// </summary>
        public static void InvertOperation(Matrix m, InvertableColumnOperatorInfo[] info)
        {
            // Entry i undoes the operation on column i, so info may not be longer than the matrix
            // is wide. Fewer entries leave the trailing columns alone.
            if (info.Length > m.Columns)
                throw new ArgumentException("Matrix has too few columns");
            Matrix mm;
            for (int i = 0; i < info.Length; i++)
                if (info[i] != null)
                {
                    info[i].InvertOperation(mm = m[0, -1, i, 1]);
                    m[0, -1, i, 1] = mm;
                }
        }

        /// <summary>
        /// Deep clones an array of InvertableColumnOperatorInfo.
        /// </summary>
        public static InvertableColumnOperatorInfo[] Clone(InvertableColumnOperatorInfo[] info)
        {
            // Array.Clone copies only references, so each non-null entry is then replaced by its
            // own Clone to make the copy independent.
            InvertableColumnOperatorInfo[] ret = (InvertableColumnOperatorInfo[])info.Clone();
            for (int i = 0; i < ret.Length; i++)
                if (ret[i] != null)
                    ret[i] = (InvertableColumnOperatorInfo)(ret[i].Clone());
            return ret;
        }

        /// <summary>
        /// Deep clones a jagged array of InvertableColumnOperatorInfo.
        /// </summary>
        public static InvertableColumnOperatorInfo[][] Clone(InvertableColumnOperatorInfo[][] info)
        {
            // Each row is cloned through the single-array overload, which gives a new outer array
            // and new inner arrays.
            InvertableColumnOperatorInfo[][] ret = new InvertableColumnOperatorInfo[info.Length][];
            for (int i = 0; i < ret.Length; i++)
                ret[i] = Clone(info[i]);
            return ret;
        }
        #endregion

        #region extra XML handling

        #region XML writers
        /// <summary>
        /// Writes one InfoRange element per port, with Port set to the outer index. The inner call
        /// passes a null tag, so it writes no extra wrapper element. RangeFromNode reads this
        /// layout.
        /// </summary>
        public static void AddXML<T>(XmlTextWriter x, string TagName, params RangedOperation<T>[][] info) where T : InvertableColumnOperatorInfo
        {
            if (TagName != null)
                x.WriteStartElement(TagName);
            for (int i = 0; i < info.Length; i++)
            {
                x.WriteStartElement("InfoRange");
                x.WriteAttributeString("Port", i.ToString());
                AddXML(x, null, info[i]);
                x.WriteEndElement();
            }
            if (TagName != null)
                x.WriteEndElement();
        }

        public static void AddXML<T>(XmlTextWriter x, string TagName, params RangedOperation<T>[] info) where T : InvertableColumnOperatorInfo
        {
            if (TagName != null)
                x.WriteStartElement(TagName);
            for (int i = 0; i < info.Length; i++)
            {
                RangedOperation<T> rop = info[i];
                // An entry is written only when its Info is null or its type has a parameterless
                // constructor. Otherwise a note goes to standard error and the entry is skipped,
                // so the output has fewer Info elements.
                if (rop.Info == null || rop.Info.GetType().GetConstructor(new Type[0]) != null)
                {
                    x.WriteStartElement("Info");
                    // An empty Type marks a null Info. The i and c attributes hold the range's
                    // Start and Count, which FromRngNode reads back.
                    x.WriteAttributeString("Type", rop.Info == null ? "" : rop.Info.GetType().FullName);
                    x.WriteAttributeString("i", "" + rop.R.Start);
                    x.WriteAttributeString("c", "" + rop.R.Count);
                    if (rop.Info != null)
                        rop.Info.AddXML(x, null);
                    x.WriteEndElement();
                }
                else
                    Console.Error.WriteLine("BAD! xml is not complete! StageInfo for a " + info[i].GetType().FullName + " will not be written.");
            }
            if (TagName != null)
                x.WriteEndElement();
        }

        public static void AddXML(XmlTextWriter x, string TagName, params InvertableColumnOperatorInfo[][] info)
        {
            if (TagName != null)
                x.WriteStartElement(TagName);
            for (int i = 0; i < info.Length; i++)
            {
                x.WriteStartElement("InfoArray");
                x.WriteAttributeString("Port", i.ToString());
                AddXML(x, null, info[i]);
                x.WriteEndElement();
            }
            if (TagName != null)
                x.WriteEndElement();
        }

        /// <summary>
        /// Writes entries as Info elements with Nr set to the array index, which FromNode uses to
        /// place them back.
        /// </summary>
        public static void AddXML(XmlTextWriter x, string TagName, params InvertableColumnOperatorInfo[] info)
        {
            if (TagName != null)
                x.WriteStartElement(TagName);
            for (int i = 0; i < info.Length; i++)
            {
                // The first null entry ends the loop, so no later entry is written even if it is
                // non-null.
                if (info[i] == null)
                    break;
                if (info[i].GetType().GetConstructor(new Type[0]) != null)
                {
                    x.WriteStartElement("Info");
                    x.WriteAttributeString("Type", info[i].GetType().FullName);
                    x.WriteAttributeString("Nr", "" + i);
                    ((XMLAddable)info[i]).AddXML(x, null);
                    x.WriteEndElement();
                }
                else
                    Console.Error.WriteLine("BAD! xml is not complete! StageInfo for a " + info[i].GetType().FullName + " will not be written.");
            }
            if (TagName != null)
                x.WriteEndElement();
        }
        #endregion

        #region XML readers
        /// <summary>
        /// Returns null when x has no InfoRange children. Otherwise each row lands at the index
        /// given by its Port attribute, so Port values must lie in 0..count-1.
        /// </summary>
        public static RangedOperation<InvertableColumnOperatorInfo>[][] RangeFromNode(XmlNode x)
        {
            XmlNodeList xl = x.SelectNodes("InfoRange");
            if (xl.Count == 0)
                return null;
            RangedOperation<InvertableColumnOperatorInfo>[][] r = new RangedOperation<InvertableColumnOperatorInfo>[xl.Count][];
            foreach (XmlNode n in xl)
                r[int.Parse(n.Attributes.GetNamedItem("Port").Value)] = FromRngNode(n);
            return r;
        }

        /// <summary>
        /// Rebuilds one RangedOperation per Info child, in document order.
        /// </summary>
        public static RangedOperation<InvertableColumnOperatorInfo>[] FromRngNode(XmlNode x)
        {
            XmlNodeList xl = x.SelectNodes("Info");
            RangedOperation<InvertableColumnOperatorInfo>[] r = new RangedOperation<InvertableColumnOperatorInfo>[xl.Count];
            int n = 0;
            string type;
            foreach (XmlNode n1 in xl)
            {
                try
                {
                    type = n1.Attributes.GetNamedItem("Type").Value;
                    // Type selects the operation: empty gives null, the ScaleInfo name gives a
                    // ScaleInfo built from the node, and any other name gives a NormalizeInfo. If
                    // building it throws, the error is logged and no new Info is set, but the
                    // range is still read below.
                    if (type == "")
                        r[n].Info = null;
                    else if (type == typeof(ScaleInfo).FullName)
                        r[n].Info = new ScaleInfo(n1);
                    else
                        r[n].Info = new NormalizeInfo(n1);
                }
                catch
                {
                    Console.Error.WriteLine("Couln't load XML to ColOp.");
                }
                // n advances here, after the range is set, so every Info node fills one slot even
                // when its operation failed to load.
                r[n++].R = new RangedOperation<InvertableColumnOperatorInfo>.Range(
                    int.Parse(n1.Attributes["i"].Value),
                    int.Parse(n1.Attributes["c"].Value)
                    );
            }
            return r;
        }

        /// <summary>
        /// Uses the same layout as RangeFromNode, but for InfoArray elements holding plain arrays.
        /// It returns null when there are none and places rows by Port.
        /// </summary>
        public static InvertableColumnOperatorInfo[][] ArrayFromNode(XmlNode x)
        {
            XmlNodeList xl = x.SelectNodes("InfoArray");
            if (xl.Count == 0)
                return null;
            InvertableColumnOperatorInfo[][] r = new InvertableColumnOperatorInfo[xl.Count][];
            foreach (XmlNode n in xl)
                r[int.Parse(n.Attributes.GetNamedItem("Port").Value)] = FromNode(n);
            return r;
        }

        public static InvertableColumnOperatorInfo[] FromNode(XmlNode x)
        {
            XmlNodeList xl = x.SelectNodes("Info");
            InvertableColumnOperatorInfo[] r = new InvertableColumnOperatorInfo[xl.Count];
            int n;
            foreach (XmlNode n1 in xl)
            {
                // The object is created and stored at slot Nr before loading, so if LoadFromNode
                // throws, the slot still holds a default-constructed operation.
                if (n1.Attributes.GetNamedItem("Type").Value == typeof(ScaleInfo).FullName)
                    r[n = int.Parse(n1.Attributes.GetNamedItem("Nr").Value)] = new ScaleInfo();
                else
                    r[n = int.Parse(n1.Attributes.GetNamedItem("Nr").Value)] = new NormalizeInfo();
                try
                {
                    r[n].LoadFromNode(n1);
                }
                catch
                {
                    Console.Error.WriteLine("Couln't load XML to ColOp.");
                }
            }
            return r;
        }
        #endregion
        #endregion
    }
}
