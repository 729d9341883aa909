/*
 * Copies a signal's matrix into a DataTable named Signal, one column per signal column and one row
 * per data row; a null signal gives an empty table.
 */
using System;
using System.Data;

using Jaltavan.Core;

namespace Jaltavan.Data
{
	public class IOUtil
	{
		public static DataUnitList DManager;

		public static DataTable SignalToDataTable(Signal s)
		{
			DataTable dt = new DataTable("Signal");
		
			if (s == null) return dt;
			for (int i = 0; i < s.Columns; i++)
			{
				if (s is NamedSignal)
				{
					string col = ((NamedSignal)s).ColumnDescriptors[i];
					// A repeated descriptor is renamed by position, e.g. x, x becomes x, Column1.
					dt.Columns.Add(dt.Columns.Contains(col) ? "Column" + i : col );
				}
				else
				{
					dt.Columns.Add("Column" + i);
				}
			}

			for (int row = 0; row < s.Data.Rows; row++)
			{
				DataRow dr = dt.NewRow();
				for (int col = 0; col < s.Data.Columns; col++)
					dr[col] = s.Data[row, col];
				dt.Rows.Add(dr);
			}
			return dt;
		}
	}
}
