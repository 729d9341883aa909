using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Maths;

namespace Jaltavan.Data 
{
    /// <summary>
    /// Finds BMU from a Trained SOM and creates a column of one-out-of-N-coded 
    /// cluster data. Preceeding columns are passed through unchanged. 
    /// </summary>
    public class SOMClusterFilter : CoreUnitFilter
	{
    	private Matrix clusters;
    	private Matrix weights;
    	private int count;
    	private ScaleInfo[] scale;
    	private ColumnInfo[] CInfos;
		
		/// <summary>
		/// Constructor
		/// </summary>
		public SOMClusterFilter() 
		{
		}

        /// <summary>
		/// Constructor
		/// </summary>
		/// <param name="weights">Weights (A SOM) stored in a matrix</param>
		/// <param name="clusters">Clusters (cluster ids) stored in a matrix </param>
        /// <param name="scaling">Scaling vector. (Typicaly the training data should be orignaly stored in a DataUnit with scaling and then the scale vector obtained ref (MotherDU.ParentDU.RawSampler.CoreDU.Scaling); Prior to using this filter disable scaling before creating child subunits.) </param>
        public SOMClusterFilter(Matrix weights, Matrix clusters,ScaleInfo[] scaling)
		{
        	this.Weights = weights;
        	this.Clusters = clusters;
            scale = scaling;
		}

        public override string Name
        {
            get { return "Cluster Filter"; }
        }

        protected override FilterInfo BuildOutgoingInfo(FilterInfo incommingInfo)
        {
            FilterInfo info = incommingInfo.GClone();
            // The cluster columns go after the incoming columns, in the same order as SetClusters
            // concatenates them.
            info.AddRange(CInfos);
            return info;
        }

        public override void Apply(DataUnit du)
        {
            // The channel count must equal the SOM input size; otherwise the sets are left
            // unchanged and only the error is recorded.
            if (du.Channels == weights.Rows)
            {
                if (du.HasData(SetType.Training) == true)
                    du[SetType.Training] = SetClusters(du[SetType.Training], count);
                if (du.HasData(SetType.Validation) == true)
                    du[SetType.Validation] = SetClusters(du[SetType.Validation], count);
                if (du.HasData(SetType.Test) == true)
                    du[SetType.Test] = SetClusters(du[SetType.Test], count);
            }
            else
            {
                Errors = "The number of columns required by the SOM Filter has not been supplied";
                HasErrors = true; 
            }
                    
        }

        /// <summary>
        /// Number of clusters, this is the number of chanels after the filter has been applied 
        /// </summary>
        public int Count
        {
            get { return count; }
        }

        private Signal SetClusters(Signal signal, int newCol)
        {
            Matrix M = new Matrix(signal.Rows, newCol);
            Matrix data = signal.Data.MClone();
            // Scaling is applied to a copy, so the distance uses scaled values while the original
            // columns are passed through unscaled.
            MatrixOperator.Operate(data, scale);
            // A cluster's column is its id's place among the ids in use, lowest first, so ids
            // that skip a number (a cluster no unit won) still give each cluster its own column.
            int[] ids = Unique(clusters);
            Array.Sort(ids);
            
            for (int r = 0; r < signal.Rows; r++)
            {
                int unit = GetBestUnit(ref data, ref weights, r);
                int cluster = Array.IndexOf(ids, (int)clusters[unit]);
                M[r, cluster] = 1;
            }
            
            // The one-out-of-N block is appended after the existing columns, matching the order in
            // which BuildOutgoingInfo appends CInfos.
            return new Signal(Matrix.Concat(true, signal.Data, M));
        }

        /// <summary>
        /// Finds all uniqe clusters id:s from a one-dimensional vector
        /// </summary>
        /// <param name="clusters"></param>
        private static int[] Unique(Matrix clusters)
        {
            List<int> items = new List<int>();

            // Only row 0 is read, so clusters is expected as a single-row vector; for example,
            // [0,1,1,2] gives three distinct ids.
            for (int i = 0; i < clusters.Columns; i++)
            {
                int number = (int)clusters[0,i];
                if (items.Contains(number) == false)
                    items.Add(number);
            }
            return items.ToArray();
        }
    
        private static int GetBestUnit(ref Matrix data,ref Matrix weights,int row)
        {
            double min = Double.MaxValue;
            int index = -1;
            for (int i = 0; i < weights.Columns; i++)
            {
                double dist = EuclidianFast(ref data, row, ref weights, i);
                // The strict comparison keeps the first unit on ties; with no weight columns the
                // result stays -1.
                if (min > dist)
                {
                    min = dist;
                    index = i;
                }
            }
            return index;
        }

        private static double EuclidianFast(ref Matrix a, int ai, ref Matrix b, int bi)
        {
            double sum = 0;
            double diff;

            int j =  ai *  a.Columns;
            int k = b.Columns;
            for (int i = 0; i < a.Columns; i++)
            {
                // a is read row-major as row ai, and b as column bi with k columns, so each SOM
                // unit is one column of weights and a.Columns must equal weights.Rows.
                diff = a.data[j + i] - b.data[i * k + bi];
                sum += diff * diff;
            }
            return Math.Sqrt(sum);
        }

        public Matrix Weights
        {
             get { return weights; }
             set { weights = value; }
        }
        
        public Matrix Clusters
        {
             get { return clusters; }
             set 
             {
                 clusters = value;
                 // count and the column names are derived here, so cluster ids must be assigned
                 // through this property rather than the field.
                 count = Unique(value).Length;
                 CInfos = new ColumnInfo[count];
                 for (int i = 0; i < CInfos.Length; i++)
                 {
                     CInfos[i] = new ColumnInfo("Cluster_" + i);
                 }
             }
        }

        public override XmlDocument ToXml()
        {
            XMLProducer producer = new XMLProducer(guid, typeof(SOMClusterFilter), true);
            producer.EncloseBaseXML(base.ToXml());
            producer.WriteStartElement("Clusters");
            producer.WriteRaw(MatrixSerializer.ToXml(Clusters,true).LastChild.OuterXml);
            producer.WriteEndElement();
            
            producer.WriteStartElement("Weights");
            producer.WriteRaw(MatrixSerializer.ToXml(Weights, true).LastChild.OuterXml);
            producer.WriteEndElement();
            
            // The element is always written, even with no scaling, so FromXml finds it and
            // restores a zero-length array.
            producer.WriteStartElement("ScaleInfo");
            if (scale != null)
            {
                foreach (ScaleInfo info in scale)
                {
                    producer.WriteRaw(info.ToXml().LastChild.OuterXml);
                }    
            }
            
            producer.WriteEndElement();

            return producer.Close();
        }

        public override void FromXml(XmlDocument xml)
        {
            base.FromXml(XMLProducer.ExtractBaseXML(xml));
            
            XmlNode root = XMLProducer.RootNode(xml);
            XmlDocument xmld = new XmlDocument();
            
            xmld.LoadXml(root.SelectSingleNode("Clusters").InnerXml);
            // Assigning through the property rebuilds count and CInfos for the restored clusters.
            Clusters = MatrixSerializer.FromXml(xmld);

            xmld.LoadXml(root.SelectSingleNode("Weights").InnerXml);
            weights = MatrixSerializer.FromXml(xmld);

            XmlNode scalenode = root.SelectSingleNode("ScaleInfo");
            scale = new ScaleInfo[scalenode.ChildNodes.Count];
            int i = 0;
            foreach (XmlNode node in scalenode)
            {
                scale[i++] = ScaleInfo.LoadFNode(node);
            }
        }
	}
}
