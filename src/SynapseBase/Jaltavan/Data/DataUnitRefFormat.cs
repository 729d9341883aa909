using System.Collections.Generic;
using Jaltavan.Core;

namespace Jaltavan.Data
{
	/// <summary>
	/// Does not gurantee that the data returned as per <see cref="IOFormat.FillData"/> is from the referenced <see cref="DataUnit"/> - unless specificly stated so.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Important this is a reference wich is used by derivering types, if it changes not all derived types will notice the change
	/// </para>
	/// <para>
	/// To gurantee a secteretly hooked nodedata calls it's ReCalc function and filles data from <see cref="SourceUnit"/>'s InputBuffer, perform a late binding to that reference
	/// </para>
	/// </remarks>
	public class DataUnitRefFormat : Atom, InputFormat, IOFormat
	{
		private DataUnit refUnit;
		bool byRef = true;
		bool dataPending = false;
		bool active = true;
		SingleEventHandler<InputFormat> newDataPendingHandlers;
		string name = "Imported";

		public DataUnitRefFormat()
		{ }

		public DataUnitRefFormat(DataUnit dref)
		{
			refUnit = dref;
		}

		public bool ByRef
		{
			get { return byRef; }
			set { byRef = value; }
		}

		public DataUnit SourceUnit
		{
			get { return refUnit; }
			set { refUnit = value; }
		}

		public event SingleEventHandler<InputFormat> NewDataPending
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { newDataPendingHandlers += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { newDataPendingHandlers -= value; }
		}

		/// <summary>
		/// Nothing here sets the flag or raises NewDataPending, so it stays false unless a derived
		/// type sets it.
		/// </summary>
		public bool DataPending { get { return dataPending; } protected set { dataPending = value; } }

		/// <summary>
		/// Shares the source's OutputBuffer as is, with no ReCalc unlike DataUnitFormat. SourceUnit
		/// must be set, else this throws.
		/// </summary>
		public void FillData(DataUnit d)
		{
			d.InputBuffer = refUnit.OutputBuffer;
			// The name follows the last filled unit, replacing any name set through Name.
			name = d.Name + " :Imp";
		}

		public bool Active { get { return active; } set { active = value; } }

		public string Description
		{
			get { return "DataUnit Format"; }
		}

		public virtual IEnumerable<DataUnit> Dependencies
		{
			get { return null; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Always true; assignments are ignored.
		/// </summary>
		public bool Autoload { get { return true; } set { } }
	}
}
