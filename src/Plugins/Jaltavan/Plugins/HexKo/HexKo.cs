/*
 * Trains a self-organising map on a hexagonal grid and maps samples onto it. Train scales the
 * data, then repeatedly pulls node weight columns toward randomly drawn samples; the pull decays
 * with time and with hex distance from the best-matching node. After training, NodeSampleMap,
 * Histmap and Histmap2 assign samples to nodes through GetBestUnit, and Umatrix measures how
 * different neighbouring nodes are. Progress and weight snapshots go out through the two events,
 * and any exception a handler throws is swallowed.
 */
using System;
using System.Collections.Generic;
using Jaltavan.Maths;
using Jaltavan.Plugins;
using Jaltavan.Core;

namespace Jaltavan.Plugins.HexKo
{
	public class HexKo
	{
		/// <summary>
		/// Shared by all instances; it picks which sample trains each iteration.
		/// </summary>
		static Random rg = new Random();
		public event SingleEventHandler<Matrix> WeightsUpdated;
		public event SomeEventHandler<int, int> TrainingIntervalDone;

		/// <summary>
		/// Supplies Tmax, Ei, Ef, Isf and Fsf, which Train reads.
		/// </summary>
		SomSettings settings;

		public HexKo()
		{
			settings = new SomSettings();
		}

		public HexKo(SomSettings settings)
		{
			this.settings = settings;
		}

		public Matrix Train(int width, int height, Matrix data, int iterations, double[] featureWeights, out ScaleInfo[] scaling)
		{
			// Each column is scaled to [-1, 1], and then its output range is multiplied by its
			// feature weight, so a weight of 2 gives [-2, 2] and makes that feature count more in
			// distances.
			ScaleInfo[] scaleInfo = ScaleInfo.FromMatrix(data, -1, 1);
			for (int i = 0; i < scaleInfo.Length; i++)
			{
				scaleInfo[i].MaxOut *= featureWeights[i];
				scaleInfo[i].MinOut *= featureWeights[i];
			}
			scaling = scaleInfo;
			MatrixOperator.Operate(data, scaleInfo);

			// One row per feature and one column per node, with node index x + y * width.
			Matrix weights = new Matrix(data.Columns, width * height);

			int tMax = this.settings.Tmax;
			double ei = this.settings.Ei;
			double ef = this.settings.Ef;
			// Starting neighbourhood sigma; for example, 100 nodes with Isf 2 give sigma 10 / 2 =
			// 5.
			double isf = Math.Sqrt(weights.Columns) / this.settings.Isf; // sigma0;
			double fsf = Math.Sqrt(weights.Columns) / this.settings.Fsf; // sigma1;
			weights.NoiseLevel = 1.1;
			weights.Randomize();
			OnWeightsUpdated(weights);

			for (int t = 0; t < tMax; t++)
			{
				int randVect = rg.Next(data.Rows);
				int bnode = GetBestUnit(ref data, ref weights, randVect);

				// The learning rate decays geometrically from Ei at t = 0 toward Ef as t nears
				// tMax; the sigma below shrinks the same way from isf to fsf.
				double ef2 = ei * Math.Pow(ef / ei, (double)t / tMax);
				// a(col) = ei * (ef / ei) ^ (t / tMax) --> (t / tmax)
				// hsig(col) = isf * (fsf / isf)^(t/tmax)
				double ef1 = isf * Math.Pow(fsf / isf, (double)t / tMax);

				for (int n = 0; n < weights.Columns; n++)
				{
					double uDist = UnitDistance(bnode, n, width);
					double nf = NFunction(uDist, ef1);

					// Each node moves by rate × Gaussian(hex distance) × (sample − node), so the
					// best node moves most.
					weights[false, new int[] { n }] = weights[false, new int[] { n }].Plus((data[true, new int[] { randVect }].Transpose().Minus(weights[false, new int[] { n }])).Product(ef2 * nf));
				}
				if (t % 50 == 0)
				{
					OnTrainingIntervalDone(t, tMax);
					// Weight snapshots are sent every 1000 iterations, and progress every 50.
					if (t % 1000 == 0)
					{
						OnWeightsUpdated(weights);
					}
				}
			}
			return weights;
		}

		

		public void OnTrainingIntervalDone(int epoch, int maxEpoch)
		{
			if (TrainingIntervalDone != null)
			{
				try
				{
					TrainingIntervalDone.Invoke(epoch, maxEpoch);
				}
				catch { }
			}
		}

		public Dictionary<int, List<int>> NodeSampleMap(Matrix weights, Matrix data, int[] indexes)
		{
			Dictionary<int, List<int>> map = new Dictionary<int, List<int>>();
			for (int v = 0; v < data.Rows; v++)
			{
				int index = GetBestUnit(ref data, ref weights, v);
				int row = v;
				// When indexes is given, it maps each data row to the id stored in the map, so it
				// needs at least data.Rows entries.
				if (indexes != null && indexes.Length > 0)
				{
					row = indexes[v];
				}
				if (v % 100 == 0)
				{
					OnTrainingIntervalDone(v, data.Rows);
				}
				if (!map.ContainsKey(index))
				{
					map[index] = new List<int>();
				}
				map[index].Add(row);
			}
			return map;
		}

		private static double NFunction(double dist)
		{
			// A Gaussian with a fixed sigma of √2, because 2σ² = 4.
			return Math.Exp(-(Math.Pow(Math.Abs(dist), 2) / 4));
		}

		private static double NFunction(double dist, double sigma)
		{
			// For example, dist 2 and sigma 1 give exp(-4 / 2) ≈ 0.135.
			return Math.Exp(-(Math.Pow(Math.Abs(dist), 2) / (2 * Math.Pow(sigma, 2))));
		}

		/// <summary>
		/// http://www.redblobgames.com/grids/hexagons/#map-storage
		/// </summary>
		private static double UnitDistance(int bnode, int n, int width)
		{
			// Row y comes from integer division, so for width 10, index 23 is x 3, y 2.
			double bnodeX = bnode % width;
			double bnodeY = bnode / width;
			double nX = n % width;
			double nY = n / width;

			double dx = Math.Abs(nX - bnodeX);
			double dy = Math.Abs(nY - bnodeY);
			double dz = dx - dy / 2.0;

			double nz = dy + Math.Max(0, dz);
			double nx = nz + 0.5 * Math.Sign(nX - bnodeX) * (nY % 2 - bnodeY % 2);
			// Adjacent nodes come out as 1; for example, width 10 with nodes 0 and 1 gives dx 1,
			// dy 0, nz 1, nx 1.
			return Math.Floor(nx);
		}

		private void OnWeightsUpdated(Matrix weights)
		{
			if (WeightsUpdated != null)
			{
				try
				{
					WeightsUpdated(weights);
				}
				catch { }
			}
		}

		/// <summary>
		/// Initializes the first two weight rows linearly between [-1 1]
		/// </summary>
		private Matrix InitWeights(Matrix weights, Matrix data)
		{
			for (int c = 0; c < weights.Columns; c++)
			{
				// For 4 columns this gives -1, -0.5, 0, 0.5.
				weights[0, c] = 2.0 / weights.Columns * c - 1;
				weights[1, c] = 2.0 / weights.Columns * c - 1;
			}
			return weights;
		}

		/// <summary>
		/// Returns column index (nearest neighbor) in the source matrix, given row index in the data matrix
		/// </summary>
		public static int GetBestUnit(ref Matrix data, ref Matrix weights, int row)
		{
			double dist = Double.MaxValue;
			int id = -1;
			for (int i = 0; i < weights.Columns; i++)
			{
				double dt = EuclidianFast(ref data, row, ref weights, i);
				// The strict comparison sends ties to the lowest column, and the result is -1 when
				// weights has no columns.
				if (dist > dt)
				{
					dist = dt;
					id = i;
				}
			}

			return id;
		}

		/// <summary>
		/// Calculates the U-Matrix distance between all nodes
		/// </summary>
		public static Matrix Umatrix(Matrix weights, int width)
		{
			Matrix m = new Matrix(1, weights.Columns);
			for (int c = 0; c < weights.Columns; c++)
			{
				for (int r = 0; r < weights.Columns; r++)
				{
					double uDist = UnitDistance(c, r, width);
					uDist = NFunction(uDist);
					// Every node pair adds to the sum, weighted by a Gaussian of their hex
					// distance, so distant nodes add little.
					m[0, c] += uDist * ((weights[false, new int[] { c }] - weights[false, new int[] { r }]).Sum(true)).Abs()[0, 0];
				}
			}
			return m;
		}

		/// http://www.redblobgames.com/grids/hexagons/
		public static int[] GetHexNeighbours(int x, int y, int width, int height)
		{
			int[] hexind = new int[12];
			// When this flag is true (odd y), the diagonal neighbours sit at x and x+1; otherwise
			// they sit at x-1 and x.
			bool even = !(y % 2 == 0);

			hexind[0] = even ? x : x - 1;
			hexind[1] = y - 1;
			hexind[2] = even ? x + 1 : x;
			hexind[3] = y - 1;
			hexind[4] = x + 1;
			hexind[5] = y;
			hexind[6] = even ? x + 1 : x;
			hexind[7] = y + 1;
			hexind[8] = even ? x : x - 1;
			hexind[9] = y + 1;
			hexind[10] = x - 1;
			hexind[11] = y;

			List<int> indexes = new List<int>();
			for (int i = 0; i < hexind.Length; i += 2)
			{
				// Off-grid neighbours are dropped; for example, (0, 0) on a 3×3 grid yields only 1
				// and 3.
				if (hexind[i] >= 0 && hexind[i] < width && hexind[i + 1] >= 0 && hexind[i + 1] < height)
				{
					indexes.Add(hexind[i] + hexind[i + 1] * width);
				}
			}
			return indexes.ToArray();
		}

		/// <summary>
		/// Calculates euclidian distance between each value
		/// </summary>
		public static double Euclidian(Matrix a, Matrix b)
		{
			return Math.Sqrt(Matrix.Sum(Matrix.Pow(a - b, 2)));
		}

		/// <summary>
		/// A faster implementation of euclidian, data iteration done on rawdata,
		/// avoids subtraction and data allocation
		/// </summary>
		public static double EuclidianFast(ref Matrix a, int ai, ref Matrix b, int bi)
		{
			double dist = 0;
			double sub;

			// a is read row-major, with its row starting at ai × a.Columns; b's column bi is read
			// with stride b.Columns, so b needs a.Columns rows.
			int ailen = ai * a.Columns;
			int bilen = b.Columns;

			for (int c = 0; c < a.Columns; c++)
			{
				sub = a.data[ailen + c] - b.data[c * bilen + bi];
				dist += sub * sub;
			}
			return Math.Sqrt(dist);
		}
		
		/// <summary>
		/// Returns number of samples per node without help of string tags
		/// </summary>
		public Matrix Histmap2(Dictionary<int, List<int>> nodeMap, int nodes)
		{
			Matrix histmap = new Matrix(1, nodes);
			for (int n = 0; n < nodes; n++)
			{
				if (nodeMap.ContainsKey(n))
				{
					// Nodes missing from the map keep the value the new matrix started with.
					histmap[0, n] = nodeMap[n].Count;
				}
			}
			return histmap;
		}

		/// <summary>
		/// Counts the amount of overlapping labels, index must be used to look up corresponding string tag
		/// </summary>
		public Matrix Histmap(Matrix weights, Matrix data)
		{
			Matrix histmap = new Matrix(1, weights.Columns);
			for (int v = 0; v < data.Rows; v++)
			{
				int index = GetBestUnit(ref data, ref weights, v);
				histmap[index]++;
			}
			return histmap;
		}
	}
}
