/*
 * Extends Signal with one name per data index, keeps those names aligned when Extract selects
 * indices, and passes them on to clones. ToXml wraps the base XML through XMLProducer and adds a
 * ColumnNames element holding the names joined by newlines and then compressed. FromXml reads the
 * base part first, then decompresses that element and splits it back into names.
 */
#region # USING DIRECTIVES

using System.Xml;
using Jaltavan.Maths;
using Jaltavan.Core;
using Jaltavan.Util;
using System.Text;
using System.Collections.Generic;

#endregion


namespace Jaltavan.Core
{
    public class NamedSignal : Signal
    {
        #region # FIELDS #

        /// <summary>
        /// Looked up by index in Extract, so it must hold an entry for every index passed there;
        /// the parameterless constructor leaves it empty.
        /// </summary>
        private string[] descriptors;
        #endregion

        #region # PROPERTIES #
        public string[] ColumnDescriptors
        {
            get { return descriptors; }
            set { descriptors = value; }
        }        
        #endregion
        
        #region # CTOR'S AND DTOR #

        /// <summary>
        /// Stores the caller's array reference itself, not a copy.
        /// </summary>
        public NamedSignal(Matrix data, string[] columnNames) : base(data) 
        {             
            this.descriptors = columnNames;
        }

        /// <summary>
        /// The base parameterless constructor runs first, then FromXml fills the data and the
        /// names.
        /// </summary>
        public NamedSignal(XmlDocument xml) 
        {            
            FromXml(xml);            
        }

        public NamedSignal()
        {          
            this.descriptors=new string[0];
        }
        #endregion

        #region # METHODS #

        /// <summary>
        /// The names are taken at the same indices and in the same order as the data; for example
        /// idxs {2,0} over names {"a","b","c"} gives {"c","a"}.
        /// </summary>
        public override Signal Extract(int[] idxs)
        {
            Signal s = base.Extract(idxs);
            List<string> temp = new List<string>();
            for (int i = 0; i < idxs.Length; i++)
            {
                temp.Add(descriptors[idxs[i]]);
            }
            return new NamedSignal(s.Data, temp.ToArray());
        }

        /// <summary>
        /// Only the data goes through the base clone; the clone shares this signal's descriptors
        /// array.
        /// </summary>
        public override Signal SClone() {
            return new NamedSignal( base.SClone().Data, this.descriptors );  
        }

        public override Signal ShallowClone() {
            return new NamedSignal( base.ShallowClone().Data, this.descriptors );  
        }
       
        #endregion

        #region # SERIALIZATION #

        public override void FromXml(System.Xml.XmlDocument doc)
        {
            base.FromXml( XMLProducer.ExtractBaseXML(doc));
            XmlNode csNode = XMLProducer.RootNode(doc);
            // The ColumnNames element must be present under the root node; its text is the
            // compressed form that SerCol writes.
            ColumnDescriptors = DeSerCol(csNode.SelectSingleNode("ColumnNames").InnerText);
        }

        public override System.Xml.XmlDocument ToXml()
        {
            XMLProducer xp = new XMLProducer("Signal", typeof(NamedSignal), false);
            xp.EncloseBaseXML(base.ToXml());

            xp.WriteElementString("ColumnNames", SerCol(ColumnDescriptors));
            return xp.Close();
        }

        private string SerCol(string[] names)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < names.Length; i++)
            {
                // Puts a newline between names and none after the last, so {"x","y"} becomes
                // "x\ny" before compression.
                sb.Append(names[i] + (i < names.Length - 1 ? "\n" : ""));
            }
            return Compressor.Compress(sb.ToString());
        }

        private string[] DeSerCol(string compressed)
        {
            string decompressed = Compressor.Decompress(compressed);
            return Strings.SplitAndRemoveEmptyEntries(decompressed, "\n".ToCharArray());
        }
        #endregion
    }  
}
