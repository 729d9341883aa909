/*
 * Holds a Function and a channel count and exposes a single output signal slot that subclasses
 * fill in. RenderFunction samples the held function over an interval for every channel at once.
 */
using Jaltavan.Maths;
using Jaltavan.Core;
using static Jaltavan.Core.SysLib;
using Jaltavan.Functions;

namespace Jaltavan.Plugins
{
	public class FunctionBase : Atom, SignalEmitter
	{
		protected Signal outSignal;
		protected Function f;
		protected int chn = 1;

		public FunctionBase()
		{
			f = FunctionLib.GetDefault();
		}

		public virtual Signal[] GetSignal()
		{
			Signal[] ret = new Signal[1];
			ret[0] = outSignal;
			return ret;
		}

		public virtual int[] Outputs
		{
			get
			{
				int[] ret = new int[1];
				ret[0] = chn;
				return ret;
			}
			set
			{
				if (value[0] > 0)
				{
					chn = value[0];
				}
				else
				{
					OnErrorDetected(IDTag, "Inputs must be greater than 0", ErrorAlert.Error, ErrorReportStyle.Text);
				}
			}
		}


		public virtual Function Function
		{
			get
			{
				return f;
			}
			set
			{
				f = value;
			}
		}

		protected virtual Matrix RenderFunction(int samples, double minx, double maxx)
		{
			return RenderFunction(chn, samples, minx, maxx);
		}

		protected virtual Matrix RenderFunction(int channels, int samples, double minx, double maxx)
		{
			// A sample count below 1 falls back to 10. The step divides by the sample count, so
			// maxx itself is never sampled: 4 samples over 0..1 give 0, 0.25, 0.5 and 0.75.
			samples = (samples < 1) ? 10 : samples;
			Matrix ret = new Matrix(samples, 1);
			double step = (maxx - minx) / samples;
			double tmp = minx;
			for (int i = 0; i < ret.data.Length; i++)
			{
				ret.data[i] = tmp + (i * step);
			}
			// Repeats the sample column once per channel, so f evaluates a samples × channels
			// matrix.
			ret = Matrix.Tile(ret, 1, channels);
			return f.Evaluate(ret);
		}

	}
}
