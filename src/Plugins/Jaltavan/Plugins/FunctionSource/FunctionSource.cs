/*
 * Produces a signal by sampling a function over the range min to max, divided into `samples` equal
 * steps. SetActiveRange renders one slice of that range and stores it as outSignal. Dither
 * settings given through Dither persist across calls until ResetDither clears them. ToXml and
 * FromXml round-trip the function, range, sample count and channel count.
 */
using System;
using System.Xml;
using Jaltavan.Core;
using static Jaltavan.Core.SysLib;
using Jaltavan.Data;
using Jaltavan.Functions;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.FunctionSource
{
	public class FunctionSource:FunctionBase, IPlugin, Source, Ditherer
	{
	    protected int samples = 50;
		protected double min;
		protected double max;
		/// <summary>
		/// A value of -1 means no dithering is applied.
		/// </summary>
		private int ditherFeature = -1;
		private double ditherLevel;

	    public FunctionSource()
	    {
	        // The range is only initialised when a default function exists; otherwise min and max
	        // stay zero.
	        f = FunctionLib.GetDefault();
	        if (f != null)
	        {
	            min = f.DefaultMin;
	            max = f.DefaultMax;
	        }
	    }

		public int Samples
		{
			get { return samples; }
			set { samples = value; }
		}


		public double Min
		{
			get { return min; }
			set { min = value; }
		}


		public double Max
		{
			get { return max; }
			set { max = value; }
		}


		public override Function Function
		{
			get { return f; }
			set
			{
			    f = value;
			    // Assigning a function overwrites any custom range, so set Min and Max after
			    // Function.
			    max = f.DefaultMax;
			    min = f.DefaultMin;
			}
		}


		public void SetActiveRange(SetType set, int index, int count)
		{
            // Example: min 0, max 10, samples 50 give step 0.2; index 5 and count 10 give start
            // 1.0 and stop 3.0.
            double stepsize = (max - min) / samples;
            double start = min + index * stepsize;
            double stop = start + count * stepsize;

            Matrix m = RenderFunction(count, start, stop);

            if (ditherFeature == -1)
                outSignal = new Signal(m);
            else
            {
                // The feature index must be below the matrix column count.
                if (ditherFeature > m.Columns - 1)
                    throw new ArgumentOutOfRangeException("Dither Feature", "Feature out of range");

                Matrix m1 = m[false, ditherFeature] * ditherLevel;

                // Adding the scaled copy multiplies the feature's values by 1 plus level, so with
                // level 0.1 a value of 2.0 becomes 2.2.
                m[false, ditherFeature] = m[false, ditherFeature] + m1;
                outSignal = new Signal(m);
            }

		}


		public int StepToNextEpoch(SetType set)
		{
			// The step equals the epoch length, so each epoch advances by its full length.
			return samples;
		}


		public int GetEpochLength(SetType set)
		{
			return samples;
		}


		public Version RequiredVersion
		{
			get { return new Version(3, 0); }
		}


		public string Name
		{
			get { return "Function Source"; }
		}


		public override XmlDocument ToXml()
		{
		    XMLProducer xw = new XMLProducer(guid, typeof(FunctionSource), true);
			xw.EnclosePlugin(f, "Function");

			xw.WriteStartElement("Min");
			xw.WriteString(XmlConvert.ToString(min));
			xw.WriteEndElement();

			xw.WriteStartElement("Max");
			xw.WriteString(XmlConvert.ToString(max));
			xw.WriteEndElement();
				
			xw.WriteStartElement("Samples");
			xw.WriteString(XmlConvert.ToString(samples));
			xw.WriteEndElement();
				
			xw.WriteStartElement("Channels");
			xw.WriteString(XmlConvert.ToString(chn));
			xw.WriteEndElement();

			return xw.Close();
		}

		public override void FromXml(XmlDocument xml)
		{
			// Reads back what ToXml writes.
			XmlNode parentnode = XMLProducer.RootNode(xml);
			f = XMLProducer.GetLoadedPlugin<Function>(parentnode.SelectSingleNode("Function"), new ReportErrorEventHandler(this.OnErrorDetected));
			min = XmlConvert.ToDouble(parentnode.SelectSingleNode("Min").InnerText);
			max = XmlConvert.ToDouble(parentnode.SelectSingleNode("Max").InnerText);
			samples = XmlConvert.ToInt32(parentnode.SelectSingleNode("Samples").InnerText);
			chn = XmlConvert.ToInt32(parentnode.SelectSingleNode("Channels").InnerText);
		}

		public void Dither(double level, int feature)
		{
			// Save level and feature to use when SetActiveRange is called.
			ditherFeature = feature;
			ditherLevel = level;
		}

		public void ResetDither()
		{
			ditherLevel = 0;
			ditherFeature = -1;
		}
	}
}
