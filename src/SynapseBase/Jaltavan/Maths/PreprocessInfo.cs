/*
 * Describes per-column linear preprocessing steps for matrices and how to fit, invert, merge and
 * persist them. ScaleInfo maps an input range [MinIn, MaxIn] linearly onto [MinOut, MaxOut], with
 * input bounds taken from Matrix.Bounds. NormalizeInfo subtracts a mean and divides by a multiple
 * N of the standard deviation, with mean and variance taken from Stats. Static FromMatrix
 * overloads fit one info per column, per selected column or per range start, and OneFromMatrix
 * fits a single info over all columns lying in given ranges. Each operation has an inverse,
 * AdaptTo merges statistics from another info, and both classes write and read their values as XML
 * child elements.
 */
using System;
using Jaltavan.Core;
using System.Xml;
using Jaltavan.Learning;

namespace Jaltavan.Maths {

	/// <summary>
	/// ScaleInfo
	/// </summary>

	public class ScaleInfo : InvertableColumnOperatorInfo, XMLAddable, XmlSerializable, ICloneable, GClonable<ScaleInfo> {
		/// <summary>
		/// Input bounds seen in the data and the output range they are mapped onto; Operate, Scale
		/// and the spans all derive from these four values.
		/// </summary>
		public double MinIn, MaxIn, MinOut, MaxOut;

		public ScaleInfo() { }
		
		public ScaleInfo(XmlNode x) { 
			LoadFromNode(x);
		}

		public ScaleInfo(double minIn, double maxIn, double minOut, double maxOut) {
			this.MinIn  = minIn;
			this.MaxIn  = maxIn;
			this.MinOut = minOut;
			this.MaxOut = maxOut;
		}

		#region PreProc
		//	 (a-MinIn)*Scale + MinOut
		public void Operate(Matrix m) {
			// Check for constant in - we still want to use the middle out value.
			if (MinIn==MaxIn) {
				// Equal input bounds would make Scale divide by zero, so every entry becomes the
				// middle of the output range, e.g. output [-1, 1] gives 0.
				m.Fill(MinOut+OutSpan/2);
				return;
			}			

			// Applies (a - MinIn) * Scale + MinOut; with input [0, 10] and output [-1, 1], Scale
			// is 0.2 and 5 maps to 0.
			Matrix m2 = m.Minus(MinIn);
			m2.Product(Scale).Plus(MinOut);
		}
		#endregion

		/// <summary>
		/// Undoes Operate by applying a ScaleInfo whose input and output ranges are swapped.
		/// </summary>
		public void InvertOperation(Matrix m) {Inverse.Operate(m);}

		public ScaleInfo Inverse { get { return new ScaleInfo(MinOut, MaxOut, MinIn, MaxIn); } }
		/// <summary>
		/// Returns the inverse of each element of the given array, in the same order; the instance
		/// it is called on is not used.
		/// </summary>
		public ScaleInfo[] Inverce(ScaleInfo[] info) {
			ScaleInfo[] s = new ScaleInfo[info.Length];
			for (int i = 0; i<info.Length; i++) s[i] = info[i].Inverse;

			return s;
		}

		public double InSpan { get { return MaxIn  - MinIn; } }

		public double OutSpan { get { return MaxOut  - MinOut; } }

		public double Scale { get { return (MaxOut  - MinOut) / (MaxIn  - MinIn); } }

		/// <param name="m">Matrix created with stats information on each column.</param>
		public static ScaleInfo[] FromMatrix(Matrix m, double minOut, double maxOut) {
			// Fits one ScaleInfo per column of m, pairing that column's bounds with the shared
			// output range.
			double[] min, max;
			
			m.Bounds(out min, out max);
			ScaleInfo[] si = new ScaleInfo[min.Length];

			for (int i = 0; i<min.Length; i++) si[i]= new ScaleInfo(min[i], max[i], minOut, maxOut);

			return si;
		}

		public static ScaleInfo[] FromMatrix(Matrix m, int[] indexs, double minOut, double maxOut) {
			if (indexs.Length > m.Columns) throw new ArgumentException("indexs.Length > m.Columns");
			// Extracts the requested columns first only when they are under 60% of all columns;
			// e.g. 5 of 10 gives 0.5 and extraction, while 6 of 10 gives 0.6 and bounds over the
			// whole matrix, picked by index. Either way si[i] describes column indexs[i].
			bool onCol =  ((double)indexs.Length / m.Columns < 0.6);
			if (onCol) m =  m.GetColumns(indexs);

			double[] min, max;
			m.Bounds(out min, out max);
			ScaleInfo[] si = new ScaleInfo[indexs.Length];
			if (onCol)
				for (int i = 0; i<indexs.Length; i++) si[i]= new ScaleInfo(min[i], max[i], minOut, maxOut);
			else
				for (int i = 0; i<indexs.Length; i++) si[i]= new ScaleInfo(min[indexs[i]], max[indexs[i]], minOut, maxOut);

			return si;
		}

		public static ScaleInfo[] FromMatrix(Matrix m, ScaleInfo[] minMaxOut) {
			// Same as the first overload, but each column gets the output range of the matching
			// entry of minMaxOut.
			if (minMaxOut.Length != m.Columns) throw new ArgumentException("minMaxOut.Length != m.Columns");

			double[] min, max;
			m.Bounds(out min, out max);
			ScaleInfo[] si = new ScaleInfo[min.Length];
			for (int i = 0; i<min.Length; i++) si[i]= new ScaleInfo(min[i], max[i], minMaxOut[i].MinOut, minMaxOut[i].MaxOut);

			return si;
		}
		public static Data.RangedOperation<ScaleInfo>[] FromMatrix(Matrix m, params Data.RangedOperation<ScaleInfo>[] minMaxOut) {
			double[] min, max;
			m.Bounds(out min, out max);
			Data.RangedOperation<ScaleInfo>[] si = new Data.RangedOperation<ScaleInfo> [minMaxOut.Length];
			// Walks columns while advancing mmi only when the current entry's range starts at
			// column i, so entries must be ordered by ascending Start; each gets the bounds of its
			// start column alone, and an entry whose start is never reached stays null.
			for (int mmi = 0, i = 0; i<min.Length && mmi < minMaxOut.Length; i++) {
				if (minMaxOut[mmi].R.Start == i) 
					si[mmi]= new Data.RangedOperation<ScaleInfo>(i, new ScaleInfo(min[i], max[i], minMaxOut[mmi].Info.MinOut, minMaxOut[mmi++ ].Info.MaxOut) );
			}
			return si;
		}

		public static ScaleInfo OneFromMatrix(Matrix m, ScaleInfo minMaxOut, params Data.RangedOperation<InvertableColumnOperatorInfo>.Range[] index) {			
			// Collects every column outside the ranges so they can be removed; the ranges are
			// walked in order, filling the gap before each Start and resuming at its AfterEnd.
			// E.g. 6 columns and one range from 2 to AfterEnd 4, with FullCount giving 2, yield
			// rAlloc {0, 1, 4, 5}.
			int[] rAlloc = new int[m.Columns-Data.RangedOperation<InvertableColumnOperatorInfo>.Range.FullCount(index)];
			int i = 0, j = 0;
			for (int rangI = 0; rangI<index.Length; j = index[rangI].AfterEnd, rangI++) 
				while (j<index[rangI].Start) rAlloc[i++] = j++;
			while (j<m.Columns) rAlloc[i++] = j++;
			m = m.RemoveColumns(rAlloc);
			double min, max;
			// Bounds here returns single values, so one ScaleInfo covers the remaining range
			// columns together.
			m.Bounds(out min, out max);
			return new ScaleInfo(min, max, minMaxOut.MinOut, minMaxOut.MaxOut);
		}

		public static ScaleInfo[] FromMatrix(Matrix m, int[] indexs, ScaleInfo[] minMaxOut) {
			if (minMaxOut.Length != indexs.Length) throw new ArgumentException("minMaxOut.Length != indexs.Length");
			if (indexs.Length > m.Columns) throw new ArgumentException("indexs.Length > m.Columns");
			
			// Same column-extraction choice as the other indexed overload; minMaxOut[i] supplies
			// the output range for column indexs[i].
			bool onCol =  ((double)indexs.Length / m.Columns < 0.6);
			if (onCol) m =  m.GetColumns(indexs);

			double[] min, max;
			m.Bounds(out min, out max);
			ScaleInfo[] si = new ScaleInfo[indexs.Length];
			if (onCol)
				for (int i = 0; i<indexs.Length; i++) si[i]= new ScaleInfo(min[i], max[i], minMaxOut[i].MinOut, minMaxOut[i].MaxOut);
			else
				for (int i = 0; i<indexs.Length; i++) si[i]= new ScaleInfo(min[indexs[i]], max[indexs[i]], minMaxOut[i].MinOut, minMaxOut[i].MaxOut);

			return si;
		}

		/// <summary>
		/// Widens the input range to cover both infos; the output range is kept.
		/// </summary>
		public void AdaptTo(ScaleInfo info) {
			MinIn  = Math.Min(MinIn, info.MinIn );
			MaxIn  = Math.Max(MaxIn, info.MaxIn );
		}

		public void AddXML(XmlTextWriter x, string TagName, params string[] atrib) {
			if (TagName != null) x.WriteStartElement(TagName);
			// Attributes come as name, value pairs; a trailing name without a value is written
			// with a null value.
			for(int j = 0; j<atrib.Length;) 
				x.WriteAttributeString(atrib[j++], j < atrib.Length ? atrib[j++] : null );
				
			x.WriteElementString("MinIn", XmlConvert.ToString(MinIn));
			x.WriteElementString("MaxIn", XmlConvert.ToString(MaxIn));
			x.WriteElementString("MinOut", XmlConvert.ToString(MinOut));
			x.WriteElementString("MaxOut", XmlConvert.ToString(MaxOut));
			if (TagName != null) x.WriteEndElement();
		}

		public static ScaleInfo LoadFNode(XmlNode x) {
			ScaleInfo ni = new ScaleInfo();
			ni.LoadFromNode(x);
			return ni;
		}

		/// <summary>
		/// Each of the four child elements must be present; values are parsed with XmlConvert,
		/// matching how AddXML writes them.
		/// </summary>
		public void LoadFromNode(XmlNode x) {
			MinIn = XmlConvert.ToDouble(x.SelectSingleNode("MinIn").InnerText);
			MaxIn = XmlConvert.ToDouble(x.SelectSingleNode("MaxIn").InnerText);
			MinOut = XmlConvert.ToDouble(x.SelectSingleNode("MinOut").InnerText);
			MaxOut = XmlConvert.ToDouble(x.SelectSingleNode("MaxOut").InnerText);
		}

		/// <summary>
		/// Wraps each info in a ScaleInfo element with an Nr attribute holding its array position
		/// so FromNode can restore the order.
		/// </summary>
		public static void AddXml(XmlTextWriter x, string TagName, params ScaleInfo[] info) {
			if (TagName != null) x.WriteStartElement(TagName);
			for (int i = 0; i < info.Length; i++) {
				x.WriteStartElement("ScaleInfo");
				x.WriteAttributeString("Nr", i.ToString());			
				info[i].AddXML(x, null);
				x.WriteEndElement();
			}
			if (TagName != null) x.WriteEndElement();
		}
		public static ScaleInfo[] FromNode(XmlNode x) {
			XmlNodeList nodes = x.SelectNodes("ScaleInfo");
			ScaleInfo[] res = new ScaleInfo[nodes.Count];
			// Places each node by its Nr attribute rather than document order; Nr values outside 0
			// to count - 1 throw, and slots no node names stay null.
			foreach (XmlNode n in nodes) res[Int32.Parse(n.Attributes.GetNamedItem("Nr").Value)] = new ScaleInfo(n);
			return res;
		}

		public void FromXml(XmlDocument xml) {LoadFromNode(XMLProducer.RootNode(xml));}
		public XmlDocument ToXml() {
			XMLProducer xp = new XMLProducer( "" , GetType(), true);
			AddXML(xp, null);
			return xp.Close();
		}

		public ScaleInfo GClone() { return new ScaleInfo(MinIn, MaxIn, MinOut, MaxOut); }
		public object Clone() { return GClone(); }
		/// <summary>
		/// Equal only when the other info is a ScaleInfo with exactly the same four bounds.
		/// </summary>
		public bool SameAs(InvertableColumnOperatorInfo info) {
			ScaleInfo si = info as ScaleInfo;
			return si != null &&
				si.MinIn == MinIn &&
				si.MaxIn == MaxIn &&
				si.MinOut == MinOut &&
				si.MaxOut == MaxOut;
		}
	}

	/// <summary>
	/// NormalizeInfo
	/// </summary>
	public class NormalizeInfo : InvertableColumnOperatorInfo, XMLAddable, XmlSerializable, GClonable<NormalizeInfo>, ICloneable {
		/// <summary>
		/// Column mean and variance the normalization is fitted to.
		/// </summary>
		public double Mean;
		public double Variance;
		/// <summary>
		/// Multiplier on the standard deviation in the divisor; it is stored in XML under the Exp
		/// element.
		/// </summary>
		public double N;
		/// <summary>
		/// Number of rows the statistics came from, used as a weight by AdaptTo.
		/// </summary>
		public int Size;
		/// <summary>
		/// Multiplier used when none is given.
		/// </summary>
		const double Xs = 2.2;
		
		public NormalizeInfo() { }
		
		public NormalizeInfo(double mean, double variance, int size) : this(mean, variance, size, Xs) {}
		public NormalizeInfo(double mean, double variance, int size, double stdvMultiplyer) {
			this.Mean = mean;
			this.Variance = variance;
			this.N = stdvMultiplyer;
			this.Size = size;
		}

		public NormalizeInfo(XmlNode x) { 
			LoadFromNode(x);
		}

		#region Preproc      (m - mean)/(N * Stdv)
		public void Operate(Matrix m) {
			// Computes (m - Mean) / (N * Stdv); with Mean 5, Variance 4 and N 2.2 the divisor is
			// 4.4 and 9.4 maps to 1. A zero divisor, from zero variance or zero N, leaves only the
			// mean subtracted.
			double ns = N * Stdv;
			if (ns == 0) m.Minus(Mean);
			else m.Minus(Mean).DivideBy( ns );
		}
		#endregion

		/// <summary>
		/// Reverses Operate by multiplying by N * Stdv and adding Mean back.
		/// </summary>
		public void InvertOperation(Matrix m) { m.Product(N * Stdv).Plus(Mean); }

		public double NxStdv { get { return N * Stdv; } }

		public double Stdv { get { return Math.Sqrt(Variance); } }

		public static NormalizeInfo[] FromMatrices(Matrix mean, Matrix variance, int size) {
			return FromMatrices(mean,  variance, size, Xs);
		}
		public static NormalizeInfo[] FromMatrices(Matrix mean, Matrix variance, int size, params double[] stdvMultiplyer) {
			if (mean.Columns != variance.Columns) throw new ArgumentException("Same size please.");// Or error in code.
			// A single multiplier applies to every column; otherwise there must be exactly one per
			// column.
			if (stdvMultiplyer.Length != 1 && stdvMultiplyer.Length != mean.Columns) throw new ArgumentException("exp.length must be 1 or == mean.Columns");
			NormalizeInfo[] info = new NormalizeInfo[mean.Columns];
			if (stdvMultiplyer.Length >1)
				for (int i = 0; i<info.Length; i++) info[i] = new NormalizeInfo(mean[i], variance[i], size, stdvMultiplyer[i]);
			else
				for (int i = 0; i<info.Length; i++) info[i] = new NormalizeInfo(mean[i], variance[i], size, stdvMultiplyer[0]);

			return info;
		}

		public static NormalizeInfo[] FromMatrix(Matrix m) {
			return FromMatrix(m, Xs);
		}

		/// <summary>
		/// Only the N of each given info is used; means and variances are recomputed from m.
		/// </summary>
		public static NormalizeInfo[] FromMatrix(Matrix m, params NormalizeInfo[] stdvMultiplyer) {
			double[] mult = new double[stdvMultiplyer.Length];
			for (int i = 0; i<mult.Length; i++) mult[i] = stdvMultiplyer[i].N;
			return FromMatrix(m, mult);
		}

		public static NormalizeInfo[] FromMatrix(Matrix m, params double[] stdvMultiplyer) {
			Matrix mean, variance;
			// With no rows there are no statistics, so each column gets mean 0, variance 1 and
			// Size 0.
			if (m.Rows == 0) {
				mean = new Matrix(1, m.Columns, 0);
				variance = new Matrix(1, m.Columns, 1);
			} else {
				mean = Stats.Mean(m);
				variance = Stats.Var(m.MClone(), mean); // hackish..
			}
			return FromMatrices(mean, variance, m.Rows, stdvMultiplyer);
		}
		public static Data.RangedOperation<NormalizeInfo>[] FromMatrix(Matrix m, params Data.RangedOperation<NormalizeInfo>[] stdvMultiplyer) {
			Matrix mean = Stats.Mean(m);
			Matrix variance = Stats.Var(m.MClone(), mean); // hackish..
			int size = m.Rows;
			Data.RangedOperation<NormalizeInfo>[] info = new Data.RangedOperation<NormalizeInfo>[stdvMultiplyer.Length];
			// Same pairing as the ranged ScaleInfo overload: entries must be in ascending Start
			// order, each gets the mean and variance of its start column and the N of the entry,
			// and an unmatched entry stays null.
			for (int ri = 0, i = 0; i<mean.Columns && ri < stdvMultiplyer.Length; i++) {
				if (stdvMultiplyer[ri].R.Start == i) 
					info[ri] = new Data.RangedOperation<NormalizeInfo>( i, new NormalizeInfo(mean[i], variance[i], size, stdvMultiplyer[ri++].Info.N) );
			}
			return info;
		}

		public static NormalizeInfo OneFromMatrix(Matrix m, double stdvMultiplyer, params Data.RangedOperation<InvertableColumnOperatorInfo>.Range[] index) {
			int[] rAlloc = new int[m.Columns-Data.RangedOperation<InvertableColumnOperatorInfo>.Range.FullCount(index)];
			int i = 0, j = 0;
			for (int rangI = 0; rangI<index.Length; j = index[rangI].AfterEnd, rangI++) 
				while (j<index[rangI].Start) rAlloc[i++] = j++;
			while (j<m.Columns) rAlloc[i++] = j++;
			Matrix m2 = m.RemoveColumns(rAlloc);
			// The kept range columns are flattened into one column, so mean and variance are
			// pooled over every value in them and Size is the row count after reshaping.
			m = m2.ReshapeToCol();
			Matrix mean = Stats.Mean(m);
			return new NormalizeInfo(mean[0], Stats.Var(m, mean)[0], m.Rows, stdvMultiplyer);
		}


		/// <summary>
		/// Builds a one-row matrix with one column per info holding N * Stdv; MeanMatrix does the
		/// same with the means.
		/// </summary>
		public static Matrix NxStdvMatrix(NormalizeInfo[] info) {
			double[] x = new double[info.Length];
			for (int i = 0; i<x.Length; i++) x[i] = info[i].NxStdv;
			return new Matrix(1, x.Length, x, false);
		}

		public static Matrix MeanMatrix(NormalizeInfo[] info) {
			double[] x = new double[info.Length];
			for (int i = 0; i<x.Length; i++) x[i] = info[i].Mean;
			return new Matrix(1, x.Length, x, false);
		}

		public void AdaptTo(NormalizeInfo info) {
			// An empty info takes the other's statistics outright; N is left unchanged on both
			// paths.
			if (Size == 0) { 
				Mean = info.Mean;
				Variance = info.Variance;
				Size = info.Size;
				return;
			}
			// Mean is weighted by sample size: sizes 10 and 30 with means 1 and 3 give sfactor 3
			// and mean (1 + 9) / 4 = 2.5. Variance is the (Size - 1)-weighted average of the two
			// variances.
			double sfactor = (double)info.Size/(double)this.Size;
			Mean = (this.Mean + info.Mean * sfactor)/(1+sfactor);
			Variance = ((this.Size-1)*this.Variance + (info.Size-1)*info.Variance)/(this.Size+info.Size-2);
			Size += info.Size;
		}
	
		/// <summary>
		/// Size is not part of the comparison.
		/// </summary>
		public bool SameAs(InvertableColumnOperatorInfo info) {
			NormalizeInfo i = info as NormalizeInfo;
			return i != null && i.Mean == Mean && i.Variance == Variance && i.N == N;
		}

		public void AddXML(XmlTextWriter x, string TagName, params string[] atrib) {
			if (TagName != null) x.WriteStartElement(TagName);
			for(int j = 0; j<atrib.Length;) x.WriteAttributeString(atrib[j++], j < atrib.Length ? atrib[j++] : null );
			x.WriteElementString("Mean", XmlConvert.ToString(Mean));
			x.WriteElementString("Variance", XmlConvert.ToString(Variance));
			x.WriteElementString("Exp", XmlConvert.ToString(N));
			x.WriteElementString("Size", Size.ToString());
			if (TagName != null) x.WriteEndElement();
		}

		public static NormalizeInfo LoadFNode(XmlNode x) {
			NormalizeInfo ni = new NormalizeInfo();
			ni.LoadFromNode(x);
			return ni;
		}

		/// <summary>
		/// Reads N from the Exp element, mirroring AddXML.
		/// </summary>
		public void LoadFromNode(XmlNode x) {
			Mean = XmlConvert.ToDouble(x.SelectSingleNode("Mean").InnerText);
			Variance = XmlConvert.ToDouble(x.SelectSingleNode("Variance").InnerText);
			N = XmlConvert.ToDouble(x.SelectSingleNode("Exp").InnerText);
			Size = Int32.Parse(x.SelectSingleNode("Size").InnerText);
		}

		public static void AddXml(XmlTextWriter x, string TagName, params NormalizeInfo[] info) {
			if (TagName != null) x.WriteStartElement(TagName);
			for (int i = 0; i < info.Length; i++) {
				x.WriteStartElement("NormalizeInfo");
				x.WriteAttributeString("Nr", i.ToString());			
			    info[i].AddXML(x, null );
				x.WriteEndElement();
			}
			if (TagName != null) x.WriteEndElement();
		}
		public static NormalizeInfo[] FromNode(XmlNode x) {
			XmlNodeList nodes = x.SelectNodes("NormalizeInfo");
			NormalizeInfo[] res = new NormalizeInfo[nodes.Count];
			// Restores order from the Nr attribute as ScaleInfo.FromNode does; slots without a
			// matching node stay null.
			foreach (XmlNode n in nodes) res[ Int32.Parse( n.Attributes.GetNamedItem("Nr").Value)] = new NormalizeInfo(n);
			return res;
		}

		public void FromXml(XmlDocument xml) {LoadFromNode(XMLProducer.RootNode(xml));}
		public XmlDocument ToXml() {
			XMLProducer xp = new XMLProducer( "" , GetType(), true);
			AddXML(xp, null);
			return xp.Close();
		}
		/// <summary>
		/// Arguments are reordered to match the constructor, which takes size before the
		/// multiplier.
		/// </summary>
		public NormalizeInfo GClone() { return new NormalizeInfo(Mean, Variance, Size, N); }

		public object Clone() { return GClone(); }
	}
}
