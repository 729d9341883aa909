using System;
using System.Data;
using System.Data.Common;
using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Data;

namespace Jaltavan.Plugins.Data
{
	/// <summary>
	/// Summary description for SelectFilter.
	/// </summary>
	public class SelectFilter : Jaltavan.Data.CoreUnitFilter
	{
		// Mode for the filter.
		public enum OpMode : byte{Keep=0,Remove=1};
		/// <summary> The select-string that the .NET DataTable.Select use to determine rows the filter select.
		/// / X>5 OR X<8 /
		///</summary>
		public string Select
		{
			get => select;
			set => select = value;
		}
		/// <summary> The Sort-string that the .NET DataTable.Select use to determine which order
        /// the data will appear in.
		/// / X DESC /
		///</summary>
		public string Sort
		{
            get => sort;
			set => sort = value;
		}
		/// <summary> If this signal was used during Learning. Default:true</summary>
		public bool Training
		{
            get => set[0];
			set => set[0] = value;
		}
		/// <summary> If this signal was used during Validation. Default:false</summary>
		public bool Validation
		{
            get => set[1];
			set => set[1] = value;
		}
		/// <summary> If the Filter should Keep or Remove the rows that are selected by the Select-string
        /// </summary>
		public OpMode Mode 
		{
			get 
			{
					return keep ? OpMode.Keep : OpMode.Remove ;
			}
			set
			{
					keep = value==OpMode.Keep;
			}
		}

		public override void Apply(DataUnit du)
		{
			Signal[] o = du.OutputBuffer;
			for (int j = 0; j < o.Length; j++)
			{
				Signal s2 = o[j];
				// Index 0 is the training signal and index 1 the validation signal; the third flag
				// is never set through a property, so that output stays unfiltered.
				if (set[j] && s2 != null) o[j] = Filter(s2);
			}
		}
		// Build a datatable with the same signals as the signal contains, then do the actual selections.
        private Signal Filter(Signal s2)
        {
            Jaltavan.Data.FilterInfo incommingInfo = this.IncommingInfo;
            System.Data.DataTable dataTable = new System.Data.DataTable();
            // The "Row" column comes first so that signal column c maps to DataTable column c+1 in
            // both the copy-in and copy-out loops.
            dataTable.Columns.Add("Row", typeof(System.Int32));
            int index;
            for (index = 0; index < incommingInfo.Count; index++)
            dataTable.Columns.Add(incommingInfo[index].Name, typeof(double));
            Matrix input = s2.Data;
            for (int row = 0; row < input.Rows; ++row)
            {
                System.Data.DataRow tempRow = dataTable.NewRow();
                tempRow[0] = row;
                for (int col = 0; col < input.Columns; ++col) tempRow[col + 1] = input[row, col];
                dataTable.Rows.Add(tempRow);
            }

            try
            {
                // In Remove mode the user expression is wrapped in NOT (...), so it must be a
                // complete boolean expression; an empty Select gives "NOT ()", which
                // DataTable.Select rejects and the catch reports.
                string selectString = this.keep ? this.select : "NOT ("+ this.select + ")";
                // With no Sort string the rows are ordered by the original row number, so
                // surviving rows keep their input order.
                DataRow[] list = dataTable.Select(selectString, this.sort == "" ? "Row" : this.sort);
                    
                int cols = s2.Columns;
                Matrix output = new Jaltavan.Maths.Matrix(list.Length, cols);
                for (int listIndex = 0; listIndex < list.Length; ++listIndex)
                {
                    // Column 0 of each DataRow holds the original row number, so ++col reads
                    // DataRow column col+1 into output column col; the increment sits inside the
                    // indexer, not in the loop header.
                    for (int col = 0; col < cols;) output[listIndex, col] = (double)list[listIndex][++col];
                }

                s2.Data = output;
            }
            catch (System.Exception ie)
            {
                    // On failure the signal is returned with its data unchanged and only the error
                    // is recorded.
                    SetError((ie.Message!=null && ie.Message.CompareTo("")!=0) ? ie.Message : "Error");
            }
            return s2;
        }
		
        /// <summary> Name of this filter. The Neural Network will present this name to the user.
        /// </summary>
		public override string Name 
		{
			get { return "Selector"; }
		}

		// Functions to make it possible to store the filter's settings.
         public override System.Xml.XmlDocument ToXml()
        {
           Jaltavan.Core.XMLProducer x=new Jaltavan.Core.XMLProducer(this.guid,typeof(SelectFilter),true);
           x.EncloseBaseXML(base.ToXml());
           x.WriteElementStringCD("Mode", Mode.ToString());
           x.WriteElementStringCD("SelectString", this.select);
           x.WriteElementStringCD("SortString", this.sort);
           x.WriteElementString("Training", this.Training.ToString());
           x.WriteElementString("Validation", this.Validation.ToString());
           return x.Close();
        }
        /// <summary> Reconstructs a SelectFilter from a XML-array. This method will restore all parameters
        /// to the exact same status as they where when the XML-document was generated.
        /// </summary>
        /// <param name="xml">An XmlDocument that was produced by the SelectFilter.ToXml method.</param>
        public override void FromXml(System.Xml.XmlDocument xml)
        {
            try		// Try to use the base behaviour first
            {
                // A base-class load failure is only written to the console; the filter's own
                // settings are still read.
                base.FromXml(Jaltavan.Core.XMLProducer.ExtractBaseXML(xml));
            }
            catch // if it fails, report it on the console and go on
            {
                System.Console.WriteLine("Can't load base class XML. Sorry.");
            }
            try
            {
                System.Xml.XmlNode XMLRoot=Jaltavan.Core.XMLProducer.RootNode(xml);
                try
                {
                    // Mode is set through the property, which stores it as the keep flag.
                    this.Mode=Jaltavan.Core.XMLProducer.ParseEnum<OpMode>(XMLRoot["Mode"].InnerText);
                    this.select = XMLRoot.SelectSingleNode("SelectString").InnerText;
                    this.sort = XMLRoot.SelectSingleNode("SortString").InnerText;;
                    
                    this.Training=System.Boolean.Parse(XMLRoot.SelectSingleNode("Training").InnerText);
                    this.Validation=System.Boolean.Parse(XMLRoot.SelectSingleNode("Validation").InnerText);
                }
                catch
                {
                    // Any missing element or unparsable value aborts the rest, so settings read
                    // before it stay updated.
                    this.OnErrorDetected("XML Error.", "Parse error.",Jaltavan.Core.ErrorAlert.Serious, Jaltavan.Core.ErrorReportStyle.Throw);
                }
            }
            catch
            {
                this.OnErrorDetected("XML Error.", "Can't find correct root node.",Jaltavan.Core.ErrorAlert.Serious, Jaltavan.Core.ErrorReportStyle.Throw);
            }
        }

		private string select="";
		private string sort="";
		private bool keep=true;
		/// <summary>
		/// Defaults: training filtered, validation and the third output not.
		/// </summary>
		private bool[] set = new bool[] {true, false,false};

	}
}
