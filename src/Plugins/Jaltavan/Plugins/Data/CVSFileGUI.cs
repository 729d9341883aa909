using System;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Runtime.CompilerServices;

using Jaltavan.Core;
using Jaltavan.Data;


namespace Jaltavan.Plugins.Data
{
	/// <summary>
	/// A reader for input to Fabric from CVS files.
	/// </summary>
	public class CVSFileGUI : CVSFile, GInputFormat, IPlugin{
		
		private AnyEventHandler FinishedLoadingEvent;
		public event AnyEventHandler FinishedLoading{
			// Synchronized locks on this instance, so adding and removing handlers are serialised
			// against each other.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{FinishedLoadingEvent+=value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{FinishedLoadingEvent-=value;}
		}
		public string Loadedfile;
		/// <summary>
		/// Delimiter defaults are read from the configuration when each instance is created.
		/// </summary>
		private bool space=ConfigManager.GetParam("CSVFileFormat_spaceDelimiterActive",true),
			tab=ConfigManager.GetParam("CSVFileFormat_tabDelimiterActive",true),
			comma=ConfigManager.GetParam("CSVFileFormat_commaDelimiterActive",true),
			other=ConfigManager.GetParam("CSVFileFormat_otherDelimiterActive",false),
			semicolon=ConfigManager.GetParam("CSVFileFormat_semicolonDelimiterActive",false);
		private string osymb="";
		private string regexbyrow=@"[^\r|^\n]+";
		private string regexbycol=@"[\t^\r^\n*]+";
		private CVSFileControl control;
		private bool advanced=false;
		public CVSFileGUI(){
			ValPercent=ConfigManager.GetParam("Formats_ValidationPercent",0.15);
		}
		/// <summary>
		/// Called when a read is done. Sets the description and tag
		/// and raises FinishedLoading.
		/// </summary>
		public void OnFinishedLoading(bool success){
			// Any exception here, including one thrown by a handler, is swallowed, and later
			// handlers in the chain are then skipped.
			try{
				description=Filename;

				this.IDTag="CSV";
				if(FinishedLoadingEvent!=null)FinishedLoadingEvent.Invoke(this,new AnyEventArgs(success));
				// Loadedfile is cleared only after the handlers have run, so they can still read
				// it.
				Loadedfile=null;
			}catch{}
		}

		public override System.Type GetBaseType(){return(typeof(CVSFile));}

		public DataTable ReadText(string inputString){return ReadText(inputString,-1);}		
		/// <summary>
		/// Parse a string into rows, creating a datatable.
		/// </summary>
		/// <param name="inputString">string to parse.</param>
		/// <param name="maxrows">Maximum number of rows to read. Use -1 to read all (=default).</param>
		/// <returns>A table with the parsed string.</returns>
		public DataTable ReadText(string inputString, int maxrows){

			DataTable table=new DataTable();

			// A null input returns a table with no columns, because the columns are only added
			// below.
			if(inputString==null)return(table);
			string str=(string) inputString;
			string[] lines;
			// Only '\n' splits lines, so with CRLF input every line keeps its trailing '\r'. A
			// trailing newline also gives an empty last row: "a\nb\n" becomes 3 rows, "a", "b" and
			// "".
			lines=str.Split('\n');
			table.Columns.Add("Line");
			table.Columns.Add("File");
			// A negative or too-large maxrows reads every line, and 0 gives an empty table that
			// still has both columns. For example, maxrows 10 on 4 lines reads 4.
			if(maxrows<0 || maxrows>lines.Length){
				maxrows=lines.Length;
			}
			for(int i=0;i<maxrows;i++){
				DataRow tableRow=table.NewRow();
				// Line numbers start at 1, not at the array index.
				tableRow[0]=i+1;
				tableRow[1]=lines[i];
				table.Rows.Add(tableRow);				
			}
			return table;
		}
		
		/// <summary>
		/// Every read builds a new wizard control and replaces the stored one.
		/// </summary>
		public Control Wizard{get{return(control=new CVSFileControl(this));}}
		public IODataType IOType{get{return(IODataType.Both);}}

		/// <summary>
		/// Image that represents the CVS type
		/// </summary>
		public Image Icon{get {return(Jaltavan.Plugins.Data.Res.res.csv32);}}
		///<summary>
		/// Representing spacedelimited activation.
		///</summary>
		public bool Space{get{return(space);}set{space=value;}}
		///<summary>
		/// Representing tabdelimited activation.
		///</summary>
		public bool Tab{get{return(tab);}set{tab=value;}}
		///<summary>
		/// Representing commadelimited activation.
		///</summary>
		public bool Comma{get{return(comma);}set{comma=value;}}
		///<summary>
		/// Representing othersymbol activation.
		///</summary>
		public bool Other{get{return(other);}set{other=value;}}
		///<summary>
		/// Representing semicolondelimited delimiter activation.
		///</summary>
		public bool Semicolon{get{return(semicolon);}set{semicolon=value;}}
		///<summary>
		/// Representing symbol which delimiter like.
		///</summary>
		public string Osymb{get{return(osymb);}set{osymb=value;}}
		///<summary>
		/// Representing advanced row/col delimiter activation.
		///</summary>
		public bool Advanced{get{return(advanced);}set{advanced=value;}}
		///<summary>
		/// Representing regular expression for a row.
		///</summary>
		public string Regexbyrow{get{return(regexbyrow);}set{regexbyrow=value;}}
		///<summary>
		/// Representing regular expression for a col.
		///</summary>
		public string Regexbycol{get{return(regexbycol);}set{regexbycol=value;}}

		///<summary>
		///Returns current XML description for CVSFile
		///</summary>
		///<returns>A special XML desc. for the separators.</returns>
		public override XmlDocument ToXml(){
			XMLProducer xmlp=new XMLProducer(guid,typeof(CVSFileGUI),false);
			xmlp.WriteStartElement("Separators");
			xmlp.WriteAttributeString("space",XmlConvert.ToString(space));
			xmlp.WriteAttributeString("tab",XmlConvert.ToString(tab));
			xmlp.WriteAttributeString("comma",XmlConvert.ToString(comma));
			xmlp.WriteAttributeString("semicolon",XmlConvert.ToString(semicolon));
			xmlp.WriteAttributeString("other",XmlConvert.ToString(other));
			// EncodeName escapes characters that are not valid in an XML name, and FromXml
			// reverses this with DecodeName.
			xmlp.WriteAttributeString("symbol",XmlConvert.EncodeName(osymb));
			xmlp.WriteEndElement();
			xmlp.WriteStartElement("Advanced");
			xmlp.WriteAttributeString("active",XmlConvert.ToString(advanced));
			xmlp.WriteStartElement("ByRow");
			xmlp.WriteCData(regexbyrow);
			xmlp.WriteEndElement();
			xmlp.WriteStartElement("ByCol");
			xmlp.WriteCData(regexbycol);
			xmlp.WriteEndElement();
			xmlp.WriteEndElement();
			
			// The base settings are nested after this class's own elements, and FromXml restores
			// them last.
			xmlp.EncloseBaseXML(base.ToXml());
			return(xmlp.Close());
		}

		///<summary>
		///Restores one CVSFile object from a given XML desc. and inheritated objectsXML desc.
		///</summary>
		public override void FromXml(XmlDocument xml){
			XmlNode root=XMLProducer.RootNode(xml);
			// A missing Separators node or attribute throws here, before the base settings are
			// restored.
			space=XmlConvert.ToBoolean(root.SelectSingleNode("Separators").Attributes["space"].Value);
			tab=XmlConvert.ToBoolean(root.SelectSingleNode("Separators").Attributes["tab"].Value);
			comma=XmlConvert.ToBoolean(root.SelectSingleNode("Separators").Attributes["comma"].Value);
			semicolon=XmlConvert.ToBoolean(root.SelectSingleNode("Separators").Attributes["semicolon"].Value);
			other=XmlConvert.ToBoolean(root.SelectSingleNode("Separators").Attributes["other"].Value);
			// The symbol is only restored when other is true. Otherwise the current osymb is kept.
			if(other==true)osymb=XmlConvert.DecodeName(root.SelectSingleNode("Separators").Attributes["symbol"].Value);
			advanced=XmlConvert.ToBoolean(root.SelectSingleNode("Advanced").Attributes["active"].Value);
			// The regexes are only restored when advanced is true. Otherwise the current or
			// default patterns stay.
			if(advanced==true){
				regexbyrow=root.SelectSingleNode("Advanced").SelectSingleNode("ByRow").InnerText;
				regexbycol=root.SelectSingleNode("Advanced").SelectSingleNode("ByCol").InnerText;
			}
			base.FromXml(XMLProducer.ExtractBaseXML(xml));
		}
	}
}
