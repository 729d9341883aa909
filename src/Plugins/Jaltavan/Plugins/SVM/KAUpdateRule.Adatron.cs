using Jaltavan.Maths;

namespace Jaltavan.Plugins.SVM
{
	public partial class KAUpdateRule
	{
		/// <summary>
		/// One Kernel Adatron pass over the samples of the machine. Each alpha moves by
		/// (1 - y_i z_i) / K(x_i, x_i), where z_i is the decision value of sample i, and is kept
		/// non-negative; the threshold is then set halfway between the lowest decision value of
		/// class +1 and the highest of class -1.
		/// </summary>
		private void UpdateKa(SVMKA ka)
		{
			SVMSet set = ka.theSet;
			float[] alphas = ka.Alphas;
			Kernel k = ka.Kernel.Evalute;
			int n = set.Samples;

			SVMUpdates upd = new SVMUpdates();
			upd.dW = new Matrix(n, 1);
			for (int i = 0; i < n; i++)
			{
				double z = Decision(set, alphas, k, i) - ka.PTresh;
				double kii = k(set[i], set[i]);
				double d = (1.0 - set[i].ClassField * z) / (kii > 0 ? kii : 1.0);
				if (alphas[i] + d < 0)
					d = -alphas[i];
				upd.dW[i, 0] = d;
				alphas[i] += (float)d;
			}

			double lowPlus = double.MaxValue, highMinus = double.MinValue;
			for (int i = 0; i < n; i++)
			{
				double z = Decision(set, alphas, k, i);
				if (set[i].ClassField > 0)
					lowPlus = System.Math.Min(lowPlus, z);
				else
					highMinus = System.Math.Max(highMinus, z);
			}
			// With only one class present the threshold stays where it is.
			upd.B = (lowPlus == double.MaxValue || highMinus == double.MinValue)
				? ka.PTresh : (lowPlus + highMinus) / 2;
			ka.PTresh = (float)upd.B;
		}

		/// <summary>
		/// Sum of alpha_j y_j K(x_i, x_j) over the samples, without the threshold.
		/// </summary>
		private static double Decision(SVMSet set, float[] alphas, Kernel k, int i)
		{
			double z = 0;
			for (int j = 0; j < set.Samples; j++)
				if (alphas[j] != 0f)
					z += alphas[j] * set[j].ClassField * k(set[i], set[j]);
			return z;
		}
	}
}
