/*
 * Replaces each non-null signal in a data unit's output buffer with a column-by-column Fourier
 * transform of its matrix, keeping column descriptors for named signals. Each column becomes
 * complex values with zero imaginary part, is transformed forward or inverse per the Inverse flag,
 * then reduced to real part, imaginary part or magnitude. Outtype is stored in XML alongside the
 * base filter state.
 */
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Maths;
namespace Jaltavan.Plugins.Data
{
	public enum DFTOutputType{Re,Im,Abs};
	/// <summary>
	/// Applies the Discrete Fourier Transform (DFT) on incoming data.
	/// </summary>
	public class DFTFilter : CoreUnitFilter
	{
		bool inverse=false;
		DFTOutputType    outype=DFTOutputType.Abs;

		public DFTFilter()
		{
		}
		#region Public Properties
		/// <summary>
		/// When true: apply inverse DFT
		/// </summary>
		public bool Inverse
		{
			get{return inverse;}
			set{inverse=value;}
		}
		/// <summary>
		/// Specifies what output to produce
		/// </summary>
		public DFTOutputType Outtype
		{
			get{return outype;}
			set{outype=value;}
		}
		#endregion
		
		#region IDataFilter Members
		public override void Apply(DataUnit du)
		{
			Signal[] input=du.OutputBuffer;
			// Null input entries stay null, since the new array starts empty and only non-null
			// positions are filled.
			Signal[] output=new Signal[input.Length];
			for(int j=0;j<input.Length;j++)
				if(input[j]!=null)
				{
					// Named signals are rebuilt as NamedSignal so their column descriptors carry
					// over.
					if(input[j]is NamedSignal)
						output[j]=new NamedSignal(DoDft(input[j].Data,outype),(input[j]as NamedSignal).ColumnDescriptors);
					else
						output[j]=new Signal(DoDft(input[j].Data,outype));
				}
			// The buffer is swapped only after every signal has been transformed.
			du.OutputBuffer=output;
		}

		/// <summary>
		/// Does the science.
		/// </summary>
		public Matrix DoDft(Matrix m, DFTOutputType typ)
		{
			// Columns are transformed independently: a 4x2 matrix gives two 4-point transforms and
			// a 4x2 result.
			Complex[][] sp = new Complex[m.Columns][];
			Matrix rMatrix = new Matrix(m.Rows, m.Columns);
			for (int j = 0; j < m.Columns; j++)
			{
				sp[j] = new Complex[m.Rows];
				for (int i = 0; i < m.Rows; i++)
				{
					sp[j][i] = new Complex(m[i, j], 0.0);
				}
			}
			for (int j = 0; j < m.Columns; j++)
			{
				// The direction comes from the instance field, not from a parameter.
				Complex[] fs = this.inverse? Fourier.IDFT(sp[j]) : Fourier.DFT(sp[j]);
				for (int i = 0; i < m.Rows; i++)
				{
					switch (typ)
					{
						case DFTOutputType.Re:
							rMatrix[i, j] = fs[i].Re;
							break;
						case DFTOutputType.Im:
							rMatrix[i, j] = fs[i].Im;
							break;
						case DFTOutputType.Abs:
							// For a value 3+4i the magnitude written is 5.
							rMatrix[i, j] = fs[i].Magnitude;
							break;
					}
				}
			}
			return rMatrix;
		}
		/// <summary>
		/// Name
		/// </summary>
		public string Name
		{
			get{return("DFT");}
		}
		/// <summary>
		/// Required version
		/// </summary>
		public System.Version RequiredVersion
		{
			get{return new System.Version(2, 3);}
		}
		/// <summary>
		/// To XML
		/// </summary>
		public override XmlDocument ToXml()
		{
			// this is a plugin
			XMLProducer xprod=new XMLProducer(guid,typeof(DFTFilter), true);
			// basic attributes
			xprod.EncloseBaseXML(base.ToXml());
			
			xprod.WriteElementString("Outtype",Outtype.ToString());
		
			return(xprod.Close());
		}
		/// <summary>
		/// From XML
		/// </summary>
		public override void  FromXml(XmlDocument xml)
		{
			try
			{
				// A failed base load is reported, and Outtype is still parsed afterwards.
				base.FromXml(XMLProducer.ExtractBaseXML(xml));
			}
			catch
			{
				OnErrorDetected("XML Error.","Can't load base class XML. Sorry.",ErrorAlert.Critical,ErrorReportStyle.ActivateErrorTab);
			}
			try
			{
				// Parsing ignores case, so "abs" maps to Abs; a missing element or unknown name is
				// reported and leaves Outtype unchanged.
				Outtype=(DFTOutputType) System.Enum.Parse(typeof(DFTOutputType),XMLProducer.RootNode(xml).SelectSingleNode("Outtype").InnerText,true);
			}
			catch
			{
				OnErrorDetected("XML Error.","Can't parse XML",ErrorAlert.Critical,ErrorReportStyle.ActivateErrorTab);
			}
		}
		#endregion
	}
}
