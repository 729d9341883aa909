using System;
using System.Globalization;
using System.IO;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Maths;

namespace Jaltavan.Extras
{
	/// <summary>
	/// Writes data as separated text.
	/// </summary>
	public static class SimpleCsv
	{
		/// <summary>
		/// Writes the training, validation and test sets of the unit, one row per line with the
		/// values split by separator. With headers the column names head the first set, or every
		/// set with repeatHeaders. decimalComma writes the decimals with a comma, as for the ';'
		/// separated files of Microsoft programs.
		/// </summary>
		public static void ToCSV(TextWriter w, DataUnit unit, string separator, bool decimalComma, bool repeatHeaders, bool headers)
		{
			NumberFormatInfo nf = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
			if (decimalComma)
				nf.NumberDecimalSeparator = ",";
			FilterInfo info = unit.Info;
			bool first = true;
			foreach (SetType set in new SetType[] { SetType.Training, SetType.Validation, SetType.Testing })
			{
				if (!unit.HasData(set))
					continue;
				Matrix m = unit[set].Data;
				if (headers && (first || repeatHeaders))
				{
					string[] names = info != null ? info.GetNames() : null;
					for (int c = 0; c < m.Columns; c++)
					{
						if (c > 0)
							w.Write(separator);
						w.Write(names != null && c < names.Length ? names[c] : "Column " + (c + 1));
					}
					w.WriteLine();
				}
				first = false;
				for (int r = 0; r < m.Rows; r++)
				{
					for (int c = 0; c < m.Columns; c++)
					{
						if (c > 0)
							w.Write(separator);
						w.Write(m[r, c].ToString("R", nf));
					}
					w.WriteLine();
				}
			}
		}

		/// <summary>
		/// The matrices as tab separated text, one after another, under a line of the column
		/// names (none when headers is null), as the plots copy their data to the clipboard.
		/// </summary>
		public static string ToCSVString(string[] headers, params Matrix[] data)
		{
			StringWriter w = new StringWriter();
			if (headers != null)
				w.WriteLine(string.Join("\t", headers));
			foreach (Matrix m in data)
			{
				for (int r = 0; r < m.Rows; r++)
				{
					for (int c = 0; c < m.Columns; c++)
					{
						if (c > 0)
							w.Write("\t");
						w.Write(m[r, c].ToString("R", CultureInfo.InvariantCulture));
					}
					w.WriteLine();
				}
			}
			return w.ToString();
		}

		/// <summary>
		/// The signal as tab separated text under its column names.
		/// </summary>
		public static string ToCSVString(NamedSignal signal)
		{
			return ToCSVString(signal.ColumnDescriptors, signal.Data);
		}
	}
}
