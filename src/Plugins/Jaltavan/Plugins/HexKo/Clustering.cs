using System;
using System.Collections.Generic;
using Jaltavan.Core;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.HexKo
{
    public class Clustering
    {

        /// <summary>
        /// Utlöses efter varje träningsintervall
        /// </summary>
        public event SomeEventHandler<int, int> TrainingIntervalDone;
        /// <summary>
        /// One generator is shared by all instances and calls.
        /// </summary>
        static Random rg = new Random();

        /// <summary>
        /// Utlöser TrainingIntervalDone
        /// </summary>
        /// <param name="epoch"></param>
        /// <param name="maxEpoch"></param>
        public void OnTrainingIntervalDone(int epoch, int maxEpoch)
        {

            if (TrainingIntervalDone != null)
            {
                // Exceptions thrown by subscribers are swallowed, so a failing progress handler
                // cannot stop a clustering run.
                try
                {
                    TrainingIntervalDone.Invoke(epoch, maxEpoch);
                }
                catch { }
            }
        }

        /// <summary>
        /// Klasar instansernas vikter med hjälp av neural gas och slår ihop
        /// det sämsta klustret med sin närmaste granne.
        /// </summary>
        /// <param name="weights">Matris med vikter i grafnoder</param>
        /// <param name="gas">matris med positioner i grafen för klusterna</param>
        /// <param name="settings">Controluppsättning för graf och neuronträning</param>
        /// <returns>Matris med klusterindex för varje instans i inmatningsmatrisen</returns>
        public static Matrix AutoFindClustersGas2(Matrix weights, out Matrix gas, SomSettings settings)
        {
            int maxClusters = 10;
            Matrix clusters = FindClustersGas(weights, maxClusters, out gas, settings);
            double quality = double.MaxValue;
            double curQ = double.MaxValue;

            int worstCluster;

            // The per-cluster Davies-Bouldin row is averaged into a single score for the whole
            // clustering.
            Matrix db = Stats.Mean(Matrix.TransposeOf(DBIndex(weights, clusters)));

            curQ = db[0, 0];
            // quality starts at double.MaxValue, so the loop body always runs at least once. After
            // that, it repeats while the newly computed mean index is below the previous one.
            while (curQ < quality)
            {

               quality = curQ;
               worstCluster = GetWorstCluster(clusters, weights);
               clusters = JoinCluster(worstCluster, clusters, weights);
               curQ = Stats.Mean(Matrix.TransposeOf(DBIndex(weights, clusters)))[0, 0];
               
            }
            
            return clusters;
        }

        /// <summary>
        /// Provar olika antal kluster med neural gas och väljer det antal som
        /// ger lägst Davies-Bouldin index. Kluster utan träffar i histogrammet straffas.
        /// </summary>
        /// <param name="weights">Matris med vikter i grafnoder</param>
        /// <param name="histogram">Antal träffar per nod</param>
        /// <param name="gas">matris med positioner i grafen för det valda antalet kluster</param>
        /// <param name="settings">Controluppsättning för graf och neuronträning</param>
        /// <returns>Matris med klusterindex för varje instans i inmatningsmatrisen</returns>
        public Matrix AutoFindClustersGas(Matrix weights, Matrix histogram, out Matrix gas, SomSettings settings)
        {
            int maxClusters = 10;
            double bestQuality = double.MaxValue;
            Matrix bestClusters = default(Matrix);
            Matrix bestGas = default(Matrix);
            // Cluster counts 2 through 9 are tried, because the loop stops before maxClusters.
            for (int n = 2; n < maxClusters; n++)
            {
                Matrix clusters = FindClustersGas(weights, n, out gas, settings);
                Matrix db = DBIndex(weights, clusters);

                // Zero entries are left out of the mean. A cluster with no other cluster to pair
                // with gets a zero entry.
                List<int> nonZero = new List<int>();
                for (int m = 0; m < db.Columns; m++)
                {
                    if (db[0, m] != 0)
                    {
                        nonZero.Add(m);
                    }
                }
                double quality = Stats.Mean(Matrix.TransposeOf(db[false, nonZero.ToArray()]))[0, 0];

                int[] clusterIds = Unique(clusters);
                foreach (int clusterId in clusterIds)
                {
                    int hits = 0;
                    for (int q = 0; q < weights.Columns; q++)
                    {
                        if (clusterId == (int)clusters[0, q])
                        {
                            hits += (int)histogram[0, q];
                        }
                    }
                    // Each cluster whose nodes together have no histogram hits multiplies the
                    // score by 100. With two empty clusters, a score of 0.8 becomes 8000.
                    if (hits == 0)
                    {
                        quality = 100 * quality;
                    }
                }

                // Only a strictly lower score replaces the best, so on a tie the smaller cluster
                // count is kept.
                if (quality < bestQuality)
                {
                    bestQuality = quality;
                    bestClusters = clusters;
                    bestGas = gas;
                }
                // Progress is reported once per tried count, as (n, maxClusters).
                OnTrainingIntervalDone(n, maxClusters);
            }
            // gas is overwritten on every trial, so it is reset here to the units of the chosen
            // count.
            gas = bestGas;
            return bestClusters;
        }

        /// <summary>
        /// Hittar kluster med hjälp av growing neural gas
        /// </summary>
        /// <param name="weights">Vikter</param>
        /// <param name="neurons">Antal kluster att undersöka</param>
        /// <param name="gas">Kluster positioner i grafen</param>
        /// <param name="settings">graf och neuro settings</param>
        /// <returns>matris med kluster indexering för varje rad i weights</returns>
        public static Matrix FindClustersGas(Matrix weights, int neurons, out Matrix gas, SomSettings settings)
        {
            // Each gas unit is one column with as many rows as a weight vector, and the units
            // start from random positions.
            gas = new Matrix(weights.Rows, neurons);
            gas.Randomize();

            int tmax = settings.GTMax;


            double li = settings.Gli;
            double lf = settings.Glf;

            double ei = settings.Gei;
            double ef = settings.Gef;
            int i;
            for (i = 0; i < tmax; i++)
            {
                // Each step draws one random column of weights as the sample, so the result
                // depends on the shared generator and differs between calls.
                Matrix sample = weights[false, new int[] { rg.Next(weights.Columns) }];
                // The units are ranked before any of them moves, so all ranks in this step come
                // from the positions before the step.
                int[] index = SortUnits(sample.Transpose(), gas);
                for (int j = 0; j < index.Length; j++)
                {
                    int minIndex = index[j];

                    // The neighbourhood width falls geometrically from Gli towards Glf over the
                    // run, as li * (lf/li)^(i/tmax). With the defaults 0.5 and 0.001 it is 0.5 at
                    // the start and about 0.022 halfway through. Gli must be nonzero and share its
                    // sign with Glf, or the ratio and the power break down.
                    double lr_i = li * Math.Pow(lf / li, (double)i / tmax);
                    // The step size falls the same way from Gei to Gef, so with the defaults it
                    // goes from 0.1 down towards 0.001.
                    double lr_n = ei * Math.Pow(ef / ei, (double)i / tmax);
                    // The unit at rank j gets a pull of exp(-j/lr_i). The nearest unit (j = 0)
                    // always gets the full step. At the start, rank 1 gets exp(-2), about 0.135,
                    // and late in the run every rank but the nearest gets almost nothing.
                    double neighb = Math.Exp(-j / lr_i);
                    Matrix gasVec = gas[false, new int[] { minIndex }];
                    Matrix delta = (sample - gasVec).Product(neighb * lr_n);
                    gas[false, new int[] { minIndex }] = gasVec.Plus(delta);
                }
            }

            // After training, every weight column is labelled with its nearest unit. Because the
            // test is a strict <, a tie goes to the lower unit index.
            Matrix idx = new Matrix(1, weights.Columns);
            for (int j = 0; j < weights.Columns; j++)
            {
                double minDist = double.MaxValue;
                int minI = 0;
                for (int i2 = 0; i2 < gas.Columns; i2++)
                {
                    double dist = HexKo.Euclidian(weights[false, new int[] { j }], gas[false, new int[] { i2 }]);
                    if (dist < minDist)
                    {
                        minDist = dist;
                        minI = i2;
                    }
                }
                idx[0, j] = minI;
            }
            return idx;

        }

        /// <summary>
        /// Sorterar gasens enheter efter avstånd till provet.
        /// </summary>
        /// <param name="sample">Provvektorn</param>
        /// <param name="gas">Enheternas vikter</param>
        /// <returns>Enheternas index, närmast först</returns>
        public static int[] SortUnits(Matrix sample, Matrix gas)
        {
            List<UnitHolder> sorted = new List<UnitHolder>();
            for (int j = 0; j < gas.Columns; j++)
            {
                sorted.Add(new UnitHolder(j, HexKo.EuclidianFast(ref sample, 0, ref gas, j)));
            }
            sorted.Sort();
            int[] source = new int[gas.Columns];
            for (int i = 0; i < source.Length; i++)
            {
                source[i] = sorted[i].index;
            }
            return source;
        }

        /// <summary>
        /// This holds a unit index together with its distance to the current sample, so the units
        /// can be sorted by distance.
        /// </summary>
        private class UnitHolder : IComparable<UnitHolder>
        {
            public int index;
            public double distance;

            public UnitHolder(int index, double distance)
            {
                this.index = index;
                this.distance = distance;
            }

            /// <summary>
            /// This orders units by ascending distance. Equal distances compare as 0, and since
            /// List.Sort is unstable, tied units may come out in any order.
            /// </summary>
            public int CompareTo(UnitHolder other)
            {
                if (other.distance < this.distance)
                {
                    return 1;
                }
                else if (other.distance > this.distance)
                {
                    return -1;
                }
                return 0;
            }

            public bool Equals(UnitHolder other)
            {
                if (other.distance == this.distance)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Compares clustersvalues
        /// </summary>
        private class CpSorter:IComparer<ClusterPoint>
        {
            /// <summary>
            /// The order is descending by Quality, so after sorting the first point is the cluster
            /// with the highest index, that is, the worst.
            /// </summary>
            public int Compare(ClusterPoint x, ClusterPoint y)
            {
                if (x.Quality == y.Quality)
                {
                    return 0;
                }
                if (x.Quality > y.Quality)
                {
                    return -1;
                }
                return 1;
            }
        }
        /// <summary>
        /// Beräknar davies bouldin index för varje kluster.
        /// </summary>
        /// <param name="weights">Vikter</param>
        /// <param name="clusters">Klassning av indata</param>
        /// <returns>Index per kluster</returns>
        public static Matrix DBIndex(Matrix weights, Matrix clusters)
        {
            int[] clusterIds = Unique(clusters);

            Matrix centroids = new Matrix(clusterIds.Length, weights.Rows);

            Dictionary<int, Matrix> clusterData = new Dictionary<int, Matrix>();

            for (int i = 0; i < clusterIds.Length; i++)
            {
                Matrix clusterCluster;
                Matrix centroid = GetCentroid(weights, clusters, clusterIds[i], out clusterCluster);
                centroids[true, new int[] { i }] = centroid;
                clusterData[i] = clusterCluster;
            }

            Matrix sigmaI = new Matrix(clusterIds.Length, 1);

            for (int i = 0; i < clusterIds.Length; i++)
            {
                Matrix centroid = centroids[true, new int[] { i }];
                Matrix cluster = Matrix.TransposeOf(clusterData[i]);

                // me repeats the centroid once per member row, so that the centroid can be
                // subtracted from every member at once.
                Matrix me = new Matrix(cluster.Rows, 1);
                    me.Fill(1);
                    me *= centroid;

                // sigma is the root of the mean squared distance of the members to their centroid.
                // For members at distances 1 and 3 it is sqrt((1 + 9) / 2), about 2.24.
                Matrix dif = (cluster - me);
                dif = Matrix.Pow(dif, 2);
                dif = Matrix.Sum(false, dif);
                dif = Stats.Mean(dif);
                dif = Matrix.Pow(dif, 0.5);
                sigmaI[i] = dif[0, 0];
            }

            // Only the upper triangle (j > i) is filled. Other pairs keep zero and are never read.
            Matrix managedDist = new Matrix(clusterIds.Length, clusterIds.Length);
            for (int i = 0; i < clusterIds.Length; i++)
            {
                for (int j = i + 1; j < clusterIds.Length; j++)
                {
                    double dist = HexKo.Euclidian(centroids[true, new int[] { i }], centroids[true, new int[] { j }]);
                    managedDist[i, j] = dist;
                }
            }

            Matrix maxDBI = new Matrix(1, clusterIds.Length);
            Matrix DBI = new Matrix(clusterIds.Length, clusterIds.Length);
            for (int i = 0; i < clusterIds.Length; i++)
            {
                for (int j = i + 1; j < clusterIds.Length; j++)
                {
                    // The ratio is the spread of the pair divided by the distance between their
                    // centroids, so close and wide clusters score high.
                    DBI[i, j] = (sigmaI[i, 0] + sigmaI[j, 0]) / managedDist[i, j];
                    DBI[j, i] = DBI[i, j];
                }
                // Each cluster keeps its largest ratio over all other clusters. Higher means
                // worse.
                maxDBI[0, i] = DBI[false, new int[] { i }].Max();
            }
            
            return maxDBI;

        }

        public static Matrix PruneClusters(Matrix clusters, Matrix weights, int numcluster) {
            // Merging stops once numcluster + 1 distinct labels remain, so passing 3 leaves four
            // clusters.
            while (Unique(clusters).Length > numcluster + 1)
            {
                int worstCluster = GetWorstCluster(clusters, weights);
                clusters = JoinCluster(worstCluster, clusters, weights);
            }
            return clusters;
        }
        /// <summary>
        /// Joinar klusteret med det närmaste intillgände klustret
        /// </summary>
        /// <param name="worstCluster"></param>
        /// <param name="clusters"></param>
        /// <param name="weights"></param>
        /// <returns></returns>
        private static Matrix JoinCluster(int worstCluster, Matrix clusters, Matrix weights)
        {

            Matrix old;
            Matrix myCentroid = GetCentroid(weights, clusters, worstCluster, out old);
            double minDist = double.MaxValue;
            int minIndex = 0;
            int[] clusterIds = Unique(clusters);
            for (int i = 0; i < clusterIds.Length; i++)
            {
                if (clusterIds[i] != worstCluster)
                {
                    Matrix hisCentroid = GetCentroid(weights, clusters, clusterIds[i], out old);
                    double dist = HexKo.Euclidian(myCentroid, hisCentroid);

                    if (dist < minDist)
                    {
                        minDist = dist;
                        minIndex = clusterIds[i];
                    }
                }
            }

            // Every member of the worst cluster takes the label of the cluster whose centroid is
            // nearest.
            for (int i = 0; i < clusters.Columns; i++)
            {
                if (worstCluster == (int)clusters[0, i])
                {
                    clusters[0, i] = minIndex;
                }
            }


            // The labels are renumbered to 0..k-1 in order of first appearance, which is the order
            // Unique and DBIndex use. For example, remaining ids {0, 2, 3} become 0, 1, 2.
            Dictionary<int, int> newClusters = new Dictionary<int, int>();

            int[] clusterValues = Unique(clusters);

            for (int i = 0; i < clusterValues.Length; i++)
            {
                newClusters[clusterValues[i]] = i;
            }

            for (int i = 0; i < clusters.Columns; i++)
            {
                clusters[0, i] = newClusters[(int)clusters[0, i]];
            }

            return clusters;
        }

        /// <summary>
        /// Finner klustret som har sämst kvalité enligt davies bouldin index
        /// </summary>
        /// <param name="clusters"></param>
        /// <param name="weights"></param>
        /// <returns>Indexet på det sämsta klustret</returns>
        private static int GetWorstCluster(Matrix clusters, Matrix weights)
        {
            Matrix mydb = DBIndex(weights, clusters);
            int[] clusterIds = Unique(clusters);
            List<ClusterPoint> points = new List<ClusterPoint>();

            for (int i = 0; i < mydb.Columns; i++)
            {
                ClusterPoint cp = new ClusterPoint();
                cp.Cluster = clusterIds[i];
                cp.Quality = mydb[i];
                points.Add(cp);
            }
            points.Sort(new CpSorter());
            
            // The returned value is the cluster id for a column of the DBIndex result, found
            // through Unique, which uses the same order as DBIndex.
            return points[0].Cluster;
        }


        /// <summary>
        /// Behåller de första klustren och slår ihop resten med närmaste behållna kluster.
        /// </summary>
        /// <param name="clusters"></param>
        /// <param name="weights"></param>
        /// <param name="cValues"></param>
        /// <param name="data"></param>
        /// <param name="cluster"></param>
        /// <returns></returns>
        private static Matrix ReCluster(Matrix clusters, Matrix weights, Matrix cValues, Matrix data, int cluster)
        {


            // This returns the input unchanged when more clusters are asked to be kept than there
            // are columns.
            if (cluster > clusters.Columns)
            {
                return clusters;
            }
            List<ClusterPoint> points = new List<ClusterPoint>();
            for (int i = 0; i < cValues.Columns; i++)
            {
                ClusterPoint cp = new ClusterPoint();
                cp.Cluster = i;
                cp.Quality = cValues[i];
                points.Add(cp);
            }
            points.Sort(new CpSorter());

            Dictionary<int, Matrix> centroids = new Dictionary<int, Matrix>();

            // The first cluster positions keep their own centroids. Every later position is merged
            // into the nearest of those kept centroids.
            for (int i = 0; i < points.Count; i++)
            {
                if(i < cluster )
                {
                    Matrix dummy;
                    Matrix globCentroid = GetCentroid(weights, clusters, i, out dummy);
                    centroids[i] = globCentroid;
                }
                if (i >= cluster)
                {
                    clusters = MergeCluster(i, clusters, centroids, weights);
                }
            }
            return clusters;

        }

        /// <summary>
        /// Merga ett kluster med det närmaste av de givna centroiderna
        /// </summary>
        /// <param name="clustIdx"></param>
        /// <param name="clusters"></param>
        /// <param name="centroids"></param>
        /// <param name="weights"></param>
        /// <returns></returns>
        private static Matrix MergeCluster(int clustIdx, Matrix clusters, Dictionary<int, Matrix> centroids, Matrix weights)
        {

             Matrix old;
            Matrix myCentroid = GetCentroid(weights, clusters, clustIdx, out old);
            double dist = double.MaxValue;
            int neigborIndex = 0;
            // The strict < keeps the first centroid found when two are equally near.
            foreach (int idx in centroids.Keys)
            {
                double curDist = HexKo.Euclidian(myCentroid, centroids[idx]);
                if (curDist < dist)
                {
                    dist = curDist;
                    neigborIndex = idx;
                }
            }
            for (int i = 0; i < clusters.Columns; i++)
            {
                if (clustIdx == (int)clusters[0,i])
                {
                    clusters[0, i] = neigborIndex;
                }
            }
            return clusters;
        }

        /// <summary>
        /// The distinct labels are returned in order of first appearance, not in sorted order.
        /// Other methods rely on this order matching the columns of DBIndex.
        /// </summary>
        private static int[] Unique(Matrix clusters)
        {
            List<int> r = new List<int>();
            for (int i = 0; i < clusters.Columns; i++)
            {
                int clusterVal = (int)clusters[0, i];
                if (!r.Contains(clusterVal))
                {
                    r.Add(clusterVal);
                }
            }
            return r.ToArray();

        }

        /// <summary>
        /// Beräknar centroiden på data med relevant indexering i klustret
        /// </summary>
        /// <param name="weights">Vikterna i datan</param>
        /// <param name="clusters">Clusterindex för vikterna</param>
        /// <param name="cluster">Cluster att beräkna med</param>
        /// <returns></returns>
        private static Matrix GetCentroid(Matrix weights, Matrix clusters, int cluster, out Matrix clusterData)
        {
            // The members are gathered first, then averaged over the transposed matrix, giving one
            // mean value per weight dimension.
            Matrix clusterCluster = GetClusterPoints(ref weights, ref clusters, cluster); 
            clusterData = clusterCluster;
            Matrix centroid = Stats.Mean(Matrix.TransposeOf(clusterCluster));
            return centroid;
        }

        /// <summary>
        /// Hämtar alla med matchande cluster index
        /// </summary>
        /// <param name="weights">Vikterna</param>
        /// <param name="clusters">Clusterindexet</param>
        /// <param name="cluster">Clusteret</param>
        /// <returns>Matrisen med relevanta vektorer</returns>
        private static Matrix GetClusterPoints(ref Matrix weights, ref Matrix clusters, int cluster)
        {
            Matrix retVal;
            List<Matrix> tmp = new List<Matrix>();
            
            for (int i = 0; i < clusters.Columns; i++)
            {
                if (cluster == (int)clusters[0,i])
                {
                    tmp.Add(weights[false, new int[] { i }]);
                }
            }
            retVal = Matrix.Concat(true, tmp.ToArray());
            return retVal;
        }

        /*********************FOCUS*******************************/
        /// <summary>
        /// FOCUS
        /// Hittar clustren i den clusterlandskap som finns i weights och 
        /// returnera clusterindexeringen för varje rad i weights i en matris
        /// </summary>
        /// <param name="weights"></param>
        /// <param name="umatrix"></param>
        /// <param name="histmap"></param>
        /// <param name="data"></param>
        /// <param name="width"></param>
        /// <param name="minima"></param>
        /// <returns></returns>
        public static Matrix FindClusters(Matrix weights, Matrix umatrix, Matrix histmap, Matrix data, int width, out List<int> minima)
        {
            //Try to detect clusters
            minima = new List<int>();
            FindLocalMinima(ref weights, ref umatrix, width, minima);

            minima = PurgeNeighbours(minima, width, weights.Columns / width);

            Matrix sourceClusterIndex = new Matrix(1, weights.Columns);

            int index = 0;
            //Fill the sourceclusterindex with data
            for (int i = 0; i < sourceClusterIndex.Columns; i++)
            {
                // The minima are numbered in node order here. Nodes that are not minima keep label
                // 0 until the reassignment below.
                if (minima.Contains(i))
                {
                    sourceClusterIndex[0, i] = index++;
                }
            }

            //Remove clusters with not even one match in the data
            List<int> oldMinima = new List<int>();

            for (int i = 0; i < minima.Count; i++)
            {
                // A minimum is kept only with more than one hit, so a single hit is not enough.
                if (histmap[0, minima[i]] > 1)
                {
                    oldMinima.Add(minima[i]);
                }
            }

            if (oldMinima.Count > 0)
            {
                minima = oldMinima;
            }


            //cluster the rest
            Cluster[] clusters = new Cluster[minima.Count];
            for (int i = 0; i < weights.Columns; i++)
            {
                //Vikten för punkten
                Matrix pV = weights[false, new int[] { i }];
                double dist = double.MaxValue;
                int closestCluster = 0;
                for (int j = 0; j < minima.Count; j++)
                {
                    // Clusters are created lazily on the first pass over the nodes, one per kept
                    // minimum.
                    if (clusters[j] == null)
                    {
                        clusters[j] = new Cluster();
                    }
                    Matrix mV = weights[false, new int[] { minima[j] }];
                    double pdist = HexKo.Euclidian(pV, mV);
                    // The strict < sends a node that is equally close to two minima to the one
                    // listed first.
                    if (pdist < dist)
                    {
                        dist = pdist;
                        closestCluster = j;
                    }
                }
                clusters[closestCluster].Children.Add(i);
            }


            //FInd non-zeror clusters
            List<Cluster> myClusters = new List<Cluster>();
            // Only clusters with members are kept, so the labels below are compact in this list's
            // order.
            foreach (Cluster c in clusters)
            {
                if (c.Children.Count > 0)
                {
                    myClusters.Add(c);
                }


            }

            //Assign the cluster index to each node.

            for (int i = 0; i < myClusters.Count; i++)
            {
                for (int j = 0; j < weights.Columns; j++)
                {
                    if (myClusters[i].Children.Contains(j))
                    {
                        sourceClusterIndex[0, j] = i;
                    }
                }
            }


            //Slå ihop de sämsta klustren tills högst fyra återstår
            sourceClusterIndex = PruneClusters(sourceClusterIndex, weights, 3);

            return sourceClusterIndex;
        }

        /// <summary>
        /// FOCUS
        /// Ger noder utan träffar i histogrammet det vanligaste klustret bland hexgrannarna.
        /// </summary>
        /// <param name="clusters"></param>
        /// <param name="histmap"></param>
        /// <param name="weights"></param>
        /// <param name="mapWidth"></param>
        /// <returns></returns>
        private static Matrix PurgeSingularities(Matrix clusters, Matrix histmap, Matrix weights, int mapWidth)
        {
            int[] clusterIndex = Unique(clusters);

            for (int i = 0; i < clusterIndex.Length; i++)
            {
                if(histmap[0, i] < 1)
                {
                    int closestCluster = FindClosest(i, clusters, mapWidth);
                    clusters[0, i] = closestCluster;
                }
            }
            return clusters;

        }

        /// <summary>
        /// FOCUS
        /// Hittar det vanligaste klustret bland hexgrannarna till en nod.
        /// </summary>
        /// <param name="clustIndex"></param>
        /// <param name="clusters"></param>
        /// <param name="mapWidth"></param>
        /// <returns></returns>
        private static int FindClosest(int clustIndex, Matrix clusters, int mapWidth)
        {
            // Neighbours are looked up on the hex grid from the node's column and row. The height
            // is derived as Columns / mapWidth.
            int[] neighbours = HexKo.GetHexNeighbours(clustIndex % mapWidth, clustIndex / mapWidth, mapWidth, clusters.Columns / mapWidth);
            Dictionary<int, int> distances = new Dictionary<int, int>();
            for (int i = 0; i < neighbours.Length; i++)
            {
                int positionValue = (int)clusters[0, neighbours[i]];
                if (distances.ContainsKey(positionValue))
                {
                    distances[positionValue]++;
                }
                else
                {
                    distances[positionValue] = 1;
                }
            }
            int maxValue = 0;
            int maxIndex = 0;
            // The most frequent label among the neighbours wins. On a tie, the first key in
            // enumeration order wins.
            foreach (int v in distances.Keys)
            {
                if (distances[v] > maxValue)
                {
                    maxValue = distances[v];
                    maxIndex = v;
                }
            }
            return maxIndex;
        }

        /// <summary>
        /// Enkel checksumma över en lista med heltal
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private static int ghc(int[] list)
        {
            int ghc = 0;
            int ghc2 = 0;
            for (int i = 0; i < list.Length; i++)
            {
                // The checksum wraps silently on int overflow, since C# arithmetic is unchecked by
                // default. It serves only as a dictionary key, not as an identity.
                ghc += 1 + (list[i] % (i + 1)) + list[i];
                ghc2 += (int)Math.Pow(list[i], 2);
            }
            ghc *= 1 + (ghc % (list.Length + 1)) + ghc2;
            return ghc;
        }

        /// <summary>
        /// Utspädar tätt sammanhållna kluster
        /// </summary>
        /// <param name="minima"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        private static List<int> PurgeNeighbours(List<int> minima, int width, int height)
        {
            // Minima whose neighbour lists give the same checksum share one dictionary key, so
            // only one of them survives.
            List<int> myList = new List<int>();
            Dictionary<int, int> myDictionary = new Dictionary<int, int>();

            for (int i = 0; i < minima.Count; i++)
            {
                int[] neighbours = HexKo.GetHexNeighbours(minima[i] % width, minima[i] / width, width, height);
                myDictionary[ghc(neighbours)] = 0;
            }
            // The first loop only creates the keys. This second loop overwrites them, so the last
            // minimum with a given checksum wins. The result follows the dictionary's key order.
            for (int i = 0; i < minima.Count; i++)
            {
                int[] neighbours = HexKo.GetHexNeighbours(minima[i] % width, minima[i] / width, width, height);
                myDictionary[ghc(neighbours)] = minima[i];
            }
            foreach (int key in myDictionary.Keys)
            {
                myList.Add(myDictionary[key]);
            }
            return myList;
        }


        /// <summary>
        /// FOCUS
        /// Hittar lokala minima bland noder.
        /// </summary>
        /// <param name="weights"></param>
        /// <param name="umatrix"></param>
        /// <param name="width"></param>
        /// <param name="minima"></param>
        private static void FindLocalMinima(ref Matrix weights, ref Matrix umatrix, int width, List<int> minima)
            {
            for (int i = 0; i < umatrix.Columns; i++)
            {
                // Nodes are stored row-major, so column = i % width and row = i / width.
                int[] neighbours = HexKo.GetHexNeighbours(i % width, i / width, width, weights.Columns / width);
                double val = umatrix[0, i];
                bool flag = true;
                foreach (int j in neighbours)
                {
                    double compVal = umatrix[0, j];
                    // On a flat stretch of the distance map, an equal neighbour counts against
                    // node i only if it has a lower index. This way a plateau gives minima only
                    // where no equal neighbour comes before the node.
                    if (compVal == val)
                    {
                        flag &= i < j;
                    }
                    else
                    {
                        flag &= compVal > val;
                    }
                }
                if (flag)
                {
                    minima.Add(i);
                }
            }
        }
        /// <summary>
        /// FOCS
        /// Hjälpklass med enkel struct.
        /// </summary>
        private struct ClusterPoint
        {
            private double quality;
            private int cluster;

            public double Quality
            {
                get { return quality; }
                set { this.quality = value; }
            }
            public int Cluster
            {
                get { return cluster; }
                set { this.cluster = value; }
            }
        }
        /// <summary>
        /// FOCUS
        /// Används av åtskilliga FOCUS-metoder
        /// </summary>
        private class Cluster
        {
            public List<int> Children = new List<int>();
        }
    }
        
    /// <summary>
    /// Settings class that holds all the somsettings.
    /// </summary>
    public class SomSettings
    {
        private double ei = 0.5;

        public double Ei
        {
            get { return ei; }
            set { ei = value; }
        }
        private double ef = 0.001;

        public double Ef
        {
            get { return ef; }
            set { ef = value; }
        }
        private double isf = 5.0;

        public double Isf
        {
            get { return isf; }
            set { isf = value; }
        }
        private double fsf = 50;

        public double Fsf
        {
            get { return fsf; }
            set { fsf = value; }
        }
        private int tmax = 5000;

        public int Tmax
        {
            get { return tmax; }
            set { tmax = value; }
        }
        //Gng neuro
        private int gas_tmax = 14000;

        /// <summary>
        /// This is the number of sampling steps in one neural-gas run. Each step moves every unit,
        /// so the cost grows with steps times units.
        /// </summary>
        public int GTMax
        {
            get { return gas_tmax; }
            set { gas_tmax = value; }
        }
        /// <summary>
        /// This is the starting neighbourhood width. It must be nonzero, since the width is divided
        /// by it and used as the base of the decay ratio.
        /// </summary>
        private double gas_li = 0.5;

        public double Gli
        {
            get { return gas_li; }
            set { gas_li = value; }
        }
        private double gas_lf = 0.001;

        public double Glf
        {
            get { return gas_lf; }
            set { gas_lf = value; }
        }
        /// <summary>
        /// This is the starting step size. It must be nonzero for the same reason.
        /// </summary>
        private double gas_ei = 0.1;

        public double Gei
        {
            get { return gas_ei; }
            set { gas_ei = value; }
        }
        private double gas_ef = 0.001;

        public double Gef
        {
            get { return gas_ef; }
            set { gas_ef = value; }
        }
    }
}
