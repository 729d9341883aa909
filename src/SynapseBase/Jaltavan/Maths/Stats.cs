using Jaltavan.Maths;
using System;
using System.Collections.Generic;

namespace Jaltavan.Maths
{
	/// <summary>
	/// Class for handling statistics and filtering
	/// </summary>
	public class Stats
	{
		/// <summary>
		/// Calculates the covariance matrix given a matrix with features in columns.
		/// </summary>		
		public static Matrix Cov(Matrix m)
		{ 
			Matrix mean = Stats.Mean(m);			
			Matrix q = Matrix.Tile(mean,m.Rows,1);
			Matrix d = q.PreMinus(m);		
			// Sample covariance divides by n - 1. With one row the divisor is zero.
			Matrix c = (Matrix.TransposeOf(d)*d).DivideBy((double)(m.Rows-1));
			// Averaging with the transpose makes the result exactly symmetric despite rounding.
			c = c.Plus(Matrix.TransposeOf(c)).Product(0.5);
			return c;
		}
		/// <summary>
		/// Calculates the correlation matrix given a matrix with features in columns.
		/// </summary>		
		public static Matrix Correlation(Matrix m)
		{ 
			Matrix c = Stats.Cov(m);
			Matrix cvar = c.DiagAsRow();
			// Entry (i,j) becomes sqrt(var_i * var_j). Example: variances 4 and 9 give 6.
			cvar = Matrix.TransposeOf(cvar) * cvar;
			cvar = Matrix.Sqrt(cvar);
			return c.DivideBy(cvar);
		}
		/// <summary>
		/// Kalman filter with fading memory.  Features to be filtered on rows!
		/// </summary>
		/// <param name="input">Input vector, time in columns</param>
		/// <param name="gain">Constant gain for filtering</param>
		/// <param name="percentvar">Percent variance that the filter discard at each step.</param>
		/// <returns>A matrix containing the input vector filtered in each row.</returns>
		public static Matrix KalmanFilter(Matrix input, double gain, double percentvar)
		{
			Matrix output = new Matrix(input.Rows,input.Columns);
			Matrix va = new Matrix(1,input.Columns);
			Matrix measpred = new Matrix(1,input.Columns);
			Matrix kg = new Matrix(1,input.Columns); //Kalman gain
			Matrix var = new Matrix(1,input.Columns);
			Matrix meas = new Matrix(1,input.Columns);
			Matrix st = new Matrix(1,input.Columns);
			Matrix P = new Matrix(1,input.Columns);
			va.Fill(percentvar);
			measpred = input[true,new int[]{0}].MClone();
			output[true,new int[]{0}] = input[true,new int[]{0}];
			var = va.MClone();
			for(int i = 0; i < input.Rows-1;i++){
				meas = input[true,new int[]{i+1}];
				// The gain follows 1/2, 1/3, 1/4 and so on, because var shrinks to va/n. It does
				// not depend on percentvar unless that value is zero.
				kg = var/(var+va);
				// Blends the previous estimate with the measurement by gain, then adds the
				// gain-weighted innovation.
				st = gain*measpred + (1-gain)*meas + (kg.MClone()).Pointprod(meas - measpred);
				P = var.MClone().Pointprod(1-kg);
				var = P.MClone();
				measpred = st.MClone();
				output[true, new int[]{i+1}] = measpred.MClone();
			}
			return output;
		}
		/// <summary>
		/// Calculates the moving average for a matrix
		/// </summary>
		/// <param name="m">Matrix with features in columns</param>
		/// <param name="window">Window of vector to be averaged over</param>
		/// <returns></returns>
		public static Matrix MovingAverage(Matrix m,int window){
			Matrix avgmatrix = new Matrix(m.Rows,m.Columns);
			for(int i=0; i < m.Rows; i++){
				// The first rows average the prefix that exists. Example: window 3 gives rows 0
				// and 1 means of 1 and 2 rows; row 4 averages rows 2 to 4.
				if(i < window){
					avgmatrix[true,new int[] {i}] = Stats.Mean(m[0,i+1,0,m.Columns]);
				}else{
					Matrix mtmp = m[i-window+1,window,0,m.Columns];
					avgmatrix[true,new int[] {i}] = Stats.Mean(mtmp);
				}
					
			}
			return avgmatrix;
		}
		/// <summary>
		/// Trims normally distributed data using given sigma
		/// </summary>		
		public static Matrix TrimNormal(Matrix m,double sigma){
			Matrix mean = Stats.Mean(m);
			Matrix sig = Stats.Stdev(m);
			List<int> goodr = new List<int>();
			// A row is dropped when any column lies below mean - sigma*sd (max) or above mean +
			// sigma*sd (min).
			Matrix max = mean - sigma*sig;
			Matrix min = mean + sigma*sig;
			for(int c=0;c<m.Columns;c++)
			{
				for(int i=0; i<m.Rows;i++)
				{
					if(m[i,c]<max[0,c] || m[i,c]>min[0,c]){
						goodr.Add(i);
					}
				}
			}
			List<int> uniquerows = new List<int>();
			for(int i=0;i<goodr.Count;i++){
				// Each row index is kept once, so DropRows never receives duplicates.
				if(uniquerows.IndexOf(goodr[i]) == -1) //if not found
					uniquerows.Add(goodr[i]);
			}
			return Matrix.DropRows(m, uniquerows.ToArray());
		}
		/// <summary>
		/// Trims normally distributed data using given sigma
		/// </summary>		
		public static Matrix TrimNormal(Matrix m,double sigma, params int[] columns){
			Matrix mean = Stats.Mean(m);
			Matrix sig = Stats.Stdev(m);
			List<int> goodr = new List<int>();
			Matrix max = mean - sigma*sig;
			Matrix min = mean + sigma*sig;
			for(int c=0;c<m.Columns;c++)
			{
				// Only the listed columns are tested, though mean and deviation are computed for
				// all columns.
				if(Array.IndexOf(columns,c) >= 0){
					for(int i=0; i<m.Rows;i++)
					{
						if(m[i,c]<max[0,c] || m[i,c]>min[0,c]){
							goodr.Add(i);
						}
					}
				}
			}
			if(goodr.Count > 1){
				goodr.Sort();
				for(int i=1;i<goodr.Count;i++){
					if(goodr[i] == goodr[i-1]){
						// After sorting, duplicates are adjacent. i-- rechecks the same position
						// after each removal.
						goodr.RemoveAt(i--);						
					}
				}				
			}
			return Matrix.DropRows(m, goodr.ToArray());
		}

		/// <summary>
		/// Calculates the mean value in each column of the matrix m.
		/// </summary>
		/// <param name="values">Matrix with input.</param>
		/// <returns>Returns 1-by-n vector with mean's from each column.</returns>
		public static Matrix Mean(Matrix values)
		{
			Int32 n = values.Rows;

			// An empty matrix throws instead of dividing by zero.
			if(n < 1)
			{
				throw new ArgumentException("The number of values to process must be one or larger.");
			}

			Matrix sum = Matrix.Sum(true,values);

			return sum / n;
		}

		/// <summary>
		/// Calculates the standard deviation of each column in matrix m
		/// </summary>		
		public static Matrix Stdev(Matrix values)
		{
			return Stdev(values, Mean(values));
		}

		/// <summary>
		/// Calculates the standard deviation of each column in matrix m
		/// </summary>		
		/// <param name="values">Matrix for which we calculate the standard deviation</param>
		/// <param name="mean">Mean of each column of the values</param>
		public static Matrix Stdev(Matrix values, Matrix mean)
		{
			return Matrix.Sqrt(Var(values, mean));
		}

		/// <summary>
		/// Calculates the normalized variance of each column in the matrix m
		/// </summary>
		public static Matrix Var(Matrix values)
		{
			return Var(values, Mean(values));
		}

		public static Matrix Var(Matrix values, Matrix mean)
		{
			if(values.Rows==0)
			{
				throw new ArgumentException("The number of values to process must be one or larger.");
			}
			// Sample variance divides by n - 1, for example values 1 and 3 give 2. A single row
			// skips this and returns a fixed 1-by-columns matrix.
			return values.Rows>1?Matrix.Pow(values-Matrix.Tile(mean, values.Rows, 1), 2.0).Sum(true)/(values.Rows-1):new Matrix(1, values.Columns, 1);
		}



	}


}
