using System;
using System.Xml;
using Jaltavan.Data;
using Jaltavan.Maths;
namespace Jaltavan.Core {
  /// <summary> Contains data arranged in rows and columns.</summary>
  public class Signal: ICloneable, XmlSerializable {
/// <summary> data wired inside the signal</summary>
    protected Matrix data;
    
    /// <summary> Who sent this signal</summary>
    protected Atom br;

    /// signal merging style
    protected MergeStyles mergeStyle;
    
    public Signal(Matrix data) {
      this.data=data;
    }

    /// <summary> creates a new one-sample signal with the given size .</summary>
    public Signal(int rows, int cols){
      // Zero is allowed and gives an empty signal.
      if(rows<0)
        throw new ArgumentOutOfRangeException("rows "+rows,"rows < 0");
      if(cols<0)
        throw new ArgumentOutOfRangeException("cols "+cols,"cols < 0");

      data=new Matrix(rows, cols);
    }

    /// <summary> creates an empty signal.</summary>
    public Signal(): this(0, 0) {}

    public Signal(XmlDocument xml): this(0, 0) {
      FromXml(xml);
    }

    public int Rows {
      get { return data.Rows; }
    }
    
    public int Columns {
      get { return data.Columns; }
    }
    /// <summary> [this.Data] property</summary>
    public Matrix Data {
      set { data=value; }
      get { return data; }
    }

    public static Matrix[] ToMatrixArray(params Signal[] s) {
      Matrix[] r=new Matrix[s.Length];
      for(int i=0; i<s.Length; i++)
	r[i]=s[i].Data;

      return r;
    }

    /// <summary> gets the atom that created this signal (that sent it) </summary>
    public Atom Sender {
      get					{ return br; }
      set					{ br=value; }
    }
    // Auto: the signals' rows follow one another, as for signals of one sample each.
    public enum Dir: byte
    { Rows=0, Columns=1, Auto=Rows };
    /// <summary> concatenates all signals. signals must be of the same type.</summary>
    public virtual Signal Concat(Dir dir, Signal[] signals)
    {  
      return new Signal((dir==Dir.Columns ? Matrix.Concat(true, ToMatrixArray(signals)) :
			                    Matrix.Concat(false, ToMatrixArray(signals))
			  )
			 );
    }

    /// <summary>extracts the given rows of the signal into a new signal</summary>
    public virtual Signal Extract(params int[] idxs) {
      Signal sig=ShallowClone();
      sig.data=sig.data[false, idxs];
      return sig;
    }

    /// <summary>flip the signal  up -> down, in place</summary>
    public virtual void Reverse() {
      // This mutates the matrix shared with any shallow clones.
      data.FlipRows();
    }
    
    public virtual Signal ReverseOf() {
      // The deep clone is taken first so flipping it leaves this signal untouched.
      Signal signal=SClone();
      if(Rows>1)
        signal.data.FlipRows();
      return signal;
    }
    /// <summary>return the signal merging style</summary>
    public MergeStyles MergeStyle{
      set{mergeStyle=value;}
      get{return mergeStyle;}
    }

    //concatenation of data
    public static Signal operator |(Signal s1, Signal s2) {
      if(s1.Columns!=s2.Columns)
	throw new ArgumentException("Signals must have same number of columns");

      // The result keeps s1's Sender and gets its own matrix.
      Signal s3=s1.SClone();
      Matrix m=(s1.Data | s2.Data);
      
      s3.Data=m;
      return s3;
    }
    //adds
    public static Signal operator +(Signal s1, Signal s2) {
      // Same shape adds elementwise. A one-row signal is tiled down the other's rows, e.g. 1x3 +
      // 4x3 becomes 4x3 + 4x3. Otherwise only the shared top-left block is added. The result never
      // carries a Sender.
      if(s1.Rows==s2.Rows && s1.Columns==s2.Columns)
	return new Signal(s1.data + s2.data);
      else if(s1.Rows==1 && s1.Columns==s2.Columns) {
	Matrix m=Matrix.Tile(s1.Data, s2.Rows, 1);
	return new Signal(m.Plus(s2.Data));
      }
      else if(s2.Rows==1 && s1.Columns==s2.Columns) {
	return new Signal(Matrix.Tile(s2.Data, s1.Rows, 1)
			  .Plus(s1.Data));
      }
      else if(s1.Rows>s2.Rows && s1.Columns>s2.Columns)
	return new Signal(s1.data[0, s2.data.Rows, 0, s2.data.Columns] + s2.Data);
      else if(s2.Rows>s1.Rows && s2.Columns>s1.Columns)
	return new Signal(s2.data[0, s1.data.Rows, 0, s1.data.Columns] + s1.Data);
      else
	return new Signal(s2.data[0, System.Math.Min(s1.data.Rows, s2.data.Rows),
				  0, System.Math.Min(s1.data.Columns, s2.data.Columns)] 
			  +
			  s1.data[0, System.Math.Min(s1.data.Rows, s2.data.Rows), 
				  0, System.Math.Min(s1.data.Columns, s2.data.Columns)]);
    }

    public static Signal operator -(Signal s) {
      s=s.ShallowClone(); s.data=-s.Data; return s;
    }
    //substracts
    public static Signal operator -(Signal s1, Signal s2) {
      // The result keeps s1's Sender.
      Signal s3=s1.ShallowClone(); s3.Data-=(s2.Data); return s3;
    }
    /// <summary> multiplies two signals elementwise</summary>
    public static Signal operator &(Signal s1, Signal s2) {
      return new Signal(s1.Data & s2.Data);
    }
    /***********************************************************************/
    public object Clone() {
      return SClone();
    }

    public virtual Signal ShallowClone() {
      // The clone shares this signal's Matrix instance, so in-place changes such as Reverse show
      // up in both.
      Signal s=new Signal(data); s.br=br;
      return s;
    }

    public virtual Signal SClone() { // deep
      Signal s=ShallowClone(); s.data=s.data.MClone(); return s;
    }
    /// <summary> this one is a faster clone - not as good.</summary>
    public virtual void CloneFast(out Signal s, double[] d) {
      // A caller-supplied buffer must hold at least Rows*Columns values, e.g. 12 for a 3x4 signal.
      if(d==null)
	d=new double[Rows*Columns];
      data.CopyTo(d, 0);
      s=new Signal(new Matrix(Rows, Columns, d, false));
    s.Sender=br;
    }

    /// <summary>deep clones an array of signals</summary>
    public static Signal[] Clone(Signal[] s) {
      // Array Clone copies only references. Each entry is then replaced by a deep clone, and null
      // entries stay null.
      Signal[] r=(Signal[])s.Clone();
	
      for(int i=0; i<r.Length; i++)
	if(r[i]!=null) r[i]=r[i].SClone();

      return r;
    }

    /// <summary>shallow clones an array of signals</summary>
    public static Signal[] ShallowClone(Signal[] s) {
      Signal[] r=(Signal[])s.Clone();
      for(int i=0; i<r.Length; i++)
	if(r[i]!=null) r[i]=r[i].ShallowClone();
      
      return r;
    }
    /***********************************************************************/
    /// <summary> just preaty printing. </summary>
    public override string ToString() {
      return data.ToTabedString();
    }
    #region array impl

    public int Count {
      get { return Rows; }
    }
   
    public bool IsSynchronized     { get { return true; } }
    public object SyncRoot         { get { return data.SyncRoot; } }
    #endregion
	/// <summary> just reverse the time </summary>
	public static Signal[] Reverse(Signal[] s) {
	  // The input signals are flipped in place and the same array is returned. A null entry
	  // throws.
	  for(int c=0; c<s.Length; c++) 
	    s[c].Reverse();
	  
	  return s;
	}
    /// <summary> also reverse the time</summary>
    public static Signal[] ReverseOf(Signal[] s) {
      // A new array is filled with reversed copies, and the inputs are unchanged.
      Signal[] signals=new Signal[s.Length];
	  for(int c=0; c<s.Length; c++) 
	    signals[c]=s[c].ReverseOf();
	  
	  return signals;
	}
    #region XMLisation
    public virtual void FromXml(XmlDocument xml) {
      XmlNode xmlNode=XMLProducer.RootNode(xml, typeof(Signal));
      if(xmlNode==null)
	throw new System.ArgumentException("Not my xml");
      
      XmlDocument xmlData=new XmlDocument();
      // The Data element's content is reparsed as its own document for MatrixSerializer.
      xmlData.LoadXml(xmlNode.SelectSingleNode("Data").InnerXml);
      Data=Jaltavan.Data.MatrixSerializer.FromXml(xmlData);
    }
    public virtual XmlDocument ToXml() {
      XMLProducer prod=new XMLProducer("Signal", typeof(Signal), true);
      string str= Jaltavan.Data.MatrixSerializer.ToXml(Data, true).LastChild.OuterXml;
      // The matrix markup is written raw so it nests unescaped inside Data.
      prod.WriteElementStringRaw("Data", str);

      return prod.Close();
    }
    #endregion
  }
}
