/*
 * Turns a DateTime into one or more doubles for use as data, in one of four ways. It can give a
 * total count of a time unit since DateTime's zero point, or the same count measured from a
 * reference date. It can also write the calendar fields side by side as digits, or give a
 * cosine/sine pair for the phase within a period. GeneralConverter holds the Interval, Mode and
 * Reference that the subclasses read in Convert, and its static GetTotal does the unit conversion
 * for the two counting converters. Interval and Reference, the latter as ticks, are written to XML
 * and read back.
 */
using System;
using Jaltavan.Core;
using Jaltavan.Data;
using System.Xml;
using System.Globalization;

namespace Jaltavan.Plugins.Data
{
	/// <summary>
	/// Each value names one converter subclass; SQLFormat compares the stored mode text with these
	/// names to choose which converter to rebuild.
	/// </summary>
	public enum ConversionMode
	{
		Absolute,
		Relative,
		Direct,
		Periodic
	}

	public enum TimeInterval
	{
		Tick,
		Millisecond,
		Second,
		Minute,
		Hour,
		Day,
		Week,
		Month,
		Year
	};

	public interface DTConverter: XmlSerializable
	{
		/// <summary>
		/// Returns an array because a converter may yield more than one value per date:
		/// PeriodicConverter gives two.
		/// </summary>
		double[] Convert(DateTime dt);
	}
	
	// general abstract base class for converters
	public abstract class GeneralConverter : DTConverter
	{
		private System.Guid guid;
		private TimeInterval interval;

		public TimeInterval Interval
		{
			get { return interval; }
			set { interval = value; }
		}
		private ConversionMode mode;

		public ConversionMode Mode
		{
			get { return mode; }
			set { mode = value; }
		}

		private DateTime reference;

		public DateTime Reference
		{
			get { return reference; }
			set { reference = value; }
		}
	

		abstract public double[] Convert(DateTime dt);

		#region XmlSerializable Members

		public void FromXml(XmlDocument doc)
		{
			XmlNode node = XMLProducer.RootNode(doc);
			// Enum.Parse throws on an interval name it does not know; Reference is stored as a
			// tick count, so it reads back exactly as written.
			interval = (TimeInterval)Enum.Parse(typeof(TimeInterval),node.SelectSingleNode("Interval").InnerText);
			reference = new DateTime(XmlConvert.ToInt64(node.SelectSingleNode("Reference").InnerText));
		}

		public XmlDocument ToXml()
		{
			Jaltavan.Core.XMLProducer xml = new Jaltavan.Core.XMLProducer(guid.ToString(), typeof(GeneralConverter), true);
			xml.WriteElementString("Interval", interval.ToString());
			xml.WriteElementString("Reference", XmlConvert.ToString(reference.Ticks));
			return xml.Close();
		}

		#endregion
		/// <summary>
		/// Treats the date's ticks as a span from DateTime.MinValue, so the result is the total
		/// count of the unit since the start of year 1.
		/// </summary>
		public static double GetTotal(DateTime dt, TimeInterval iv)
		{
			TimeSpan ts = new TimeSpan(dt.Ticks);
			return GetTotal(ts, iv);
		}
		public static double GetTotal(TimeSpan ts, TimeInterval iv)
		{
			switch (iv)
			{
				case TimeInterval.Tick: return (double)ts.Ticks;
				case TimeInterval.Millisecond: return ts.TotalMilliseconds;
				case TimeInterval.Second: return ts.TotalSeconds;
				case TimeInterval.Minute: return ts.TotalMinutes;
				case TimeInterval.Hour: return ts.TotalHours;
				case TimeInterval.Day: return ts.TotalDays;
				// Week, Month and Year are fixed divisions of the day count (7, 30.42 and 365
				// days), so they ignore real month lengths and leap years.
				case TimeInterval.Week: return ts.TotalDays/7.0;
				case TimeInterval.Month: return ts.TotalDays/30.42;
				case TimeInterval.Year: return ts.TotalDays/365.0;
			}
			// Reached only for a value outside the enum, since every named interval returns above.
			throw new Exception();
		}
	}
	
	// convert to year/month/... from year as double
	public class AbsoluteConverter: GeneralConverter
	{
		public AbsoluteConverter(TimeInterval ti)
		{
			Interval = ti;
		}
		public override double[] Convert(DateTime dt)
		{
			return new double[]{GeneralConverter.GetTotal(dt,this.Interval )};
		}
	}
	// convert to ts relative a reference
	public class RelativeConverter : GeneralConverter
	{
		public RelativeConverter(DateTime refd, TimeInterval ti)
		{
			Reference = refd;
			Interval = ti;
		}
		public override double[] Convert(DateTime dt)
		{
			// Dates before Reference give a negative count; with SQLFormat's default reference at
			// the Unix epoch and Millisecond, this is Unix time in milliseconds.
			return new double[] { GeneralConverter.GetTotal(dt - Reference,this.Interval) };
		}
	}
	// covert directly to double 
	public class DirectConverter : GeneralConverter
	{

		public DirectConverter(TimeInterval iv) 
		{
			Interval = iv;
		}
		/// <summary>
		/// Builds a number whose digits are the calendar fields from year down to the chosen
		/// Interval, e.g. Interval Hour gives the ten digits yyyyMMddHH. Tick, Millisecond and Week
		/// match none of the checks, so they go all the way down and add milliseconds after a
		/// decimal point.
		/// </summary>
		public override double[] Convert(DateTime d)
		{
			string num = "";
			num += fsl(d.Year, 4);
			if (Interval != TimeInterval.Year)
			{
				num += fsl(d.Month, 2);
				if (Interval != TimeInterval.Month)
				{
					num += fsl(d.Day, 2);
					if (Interval != TimeInterval.Day)
					{
						num += fsl(d.Hour,2);
						if (Interval != TimeInterval.Hour)
						{
							num += fsl(d.Minute, 2);
							if (Interval != TimeInterval.Minute)
							{
								num += fsl(d.Second, 2);
								if (Interval != TimeInterval.Second)
									num = num + "." + fsl(d.Millisecond, 3);
							}
						}
					}

				}
			}
			// The invariant culture keeps '.' as the decimal separator whatever the machine's
			// locale.
			double a = double.Parse(num, CultureInfo.InvariantCulture);
			return new double[] { a};
		}
		/// <summary>
		/// Left-pads with zeros to len digits: fsl(7, 2) gives "07", while a number already longer,
		/// as fsl(123, 2), comes back unchanged.
		/// </summary>
		private string fsl(int num, int len)
		{
			string a = "";
			for (int i = 0; i < len - num.ToString().Length; i++)
				a += "0";
			return a + num;
		}
	}
	// translate to sine and cosine periodics based on the interval...
	public class PeriodicConverter : GeneralConverter
	{
		public PeriodicConverter(TimeInterval p) 
		{
			Interval = p;
		}
		/// <summary>
		/// Takes the remainder of the ticks after whole periods as a fraction of the period and
		/// maps it onto the unit circle. With Interval Day, a time six hours past midnight gives
		/// fraction 0.25, so cos 0 and sin 1. Times on either side of a period boundary get close
		/// values, where a plain count would jump.
		/// </summary>
		public override double[] Convert(DateTime dt)
		{
			long p = InTicks(this.Interval);
			long ticks = dt.Ticks;
			long newtic = ticks % p;
			double c = Math.Cos(2 * Math.PI * ((double)newtic / p));
			double s = Math.Sin(2 * Math.PI * ((double)newtic / p));

			return new double[] { c,s };
		}
		/// <summary>
		/// Month and Year are fixed 30- and 365-day periods. Tick falls through to 0, which makes
		/// the modulo in Convert throw DivideByZeroException.
		/// </summary>
		private long InTicks(TimeInterval ti)
		{
			switch (ti)
			{
				case TimeInterval.Millisecond: return new TimeSpan(0, 0, 0, 0, 1).Ticks;
				case TimeInterval.Second: return new TimeSpan(0, 0, 1).Ticks;
				case TimeInterval.Minute: return new TimeSpan(0, 1, 0).Ticks;
				case TimeInterval.Hour: return new TimeSpan(1, 0, 0).Ticks;
				case TimeInterval.Day: return new TimeSpan(1, 0, 0, 0).Ticks;
				case TimeInterval.Week: return new TimeSpan(7, 0, 0, 0).Ticks;
				case TimeInterval.Month: return new TimeSpan(30, 0, 0, 0).Ticks;
				case TimeInterval.Year: return new TimeSpan(365, 0, 0, 0).Ticks;
			}
			return 0;
		}
	}
		
}
