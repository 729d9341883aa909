using System.Collections.Generic;
using Jaltavan.Core;

namespace Jaltavan.Data
{
	/// <summary>
	/// DataUnitFormat only keeps a reference to a target DataUnit. When FillData is called the DataUnit is asked to recalculate itself
	/// via the DataUnit.ReCalc function
	/// </summary>
	public class DataUnitFormat : Atom, InputFormat
	{
		SingleEventHandler<InputFormat> newDataPendingHandlers;
		DataUnit refUnit;
		bool byRef = true;
		bool dataPending = false;
		bool active = true;
		string name = "Imported";

		/// <summary>
		/// Creates an emty InputFormat with no SourceUnit. Set the SourceUnit property to allow data retrival.
		/// </summary>
		public DataUnitFormat()
		{ }

		/// <summary>
		/// Creates a DataUnitFormat using the given DataUnit.
		/// </summary>
		public DataUnitFormat(DataUnit dref)
		{
			SourceUnit = dref;
		}

		/// <summary>
		/// Not really used.
		/// </summary>
		public bool ByRef
		{
			get { return byRef; }
			set { byRef = value; }
		}

		/// <summary>
		/// Sets or retrives the SourceUnit, the DataUnit which delievers data to this DataUnitFormat.
		/// When assigning a new SourceUnit the current becomes unhooked.
		/// </summary>
		public DataUnit SourceUnit
		{
			get { return refUnit; }
			set
			{
				// The old source is unhooked first so only the current source can raise
				// NewDataPending here. The flag resets because it referred to the old source.
				if (refUnit != null)
					refUnit.NewDataPending -= new SingleEventHandler<DataUnit>(refUnit_NewDataPending);

				refUnit = value;

				if (refUnit != null)
					refUnit.NewDataPending += new SingleEventHandler<DataUnit>(refUnit_NewDataPending);

				dataPending = false;
			}
		}

		public void refUnit_NewDataPending(DataUnit p)
		{
			OnNewDataPending();
		}

		protected void OnNewDataPending()
		{
			// The flag is set before handlers run so a handler reading DataPending sees true.
			// Handler exceptions are swallowed.
			dataPending = true;
			if (newDataPendingHandlers != null)
			{
				try { newDataPendingHandlers(this); }
				catch { }
			}
		}

		public event SingleEventHandler<InputFormat> NewDataPending
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { newDataPendingHandlers += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { newDataPendingHandlers -= value; }
		}

		/// <summary>
		/// Returns true of false depending upon if the SourceUnit has got new data pending since the last FillData which also fetched the new data.
		/// </summary>
		public bool DataPending
		{
			get
			{
				return dataPending;
			}
			protected set
			{
				// Setting true also notifies listeners. Setting false only clears the flag.
				if (value)
					OnNewDataPending();
				else
					dataPending = false;
			}
		}

		/// <summary>
		/// Calls the ReCalc function of the current source DataUnit to fetch new InputBuffer's and then assigns the
		/// current OutputBuffer from the SourceUnit to the InputBuffer of the given DataUnit.
		/// </summary>
		public void FillData(DataUnit d)
		{
			// Without a source, d is left untouched and DataPending keeps its value.
			if (refUnit == null)
				return;

			// The source recalculates first, so d receives the fresh OutputBuffer. The flag clears
			// only after the assignment.
			refUnit.ReCalc(true);
			d.InputBuffer = refUnit.OutputBuffer;
			name = d.Name + " :Imp";
			dataPending = false;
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
			// The suffix is added on read only; the stored name stays without it.
			get { return name + " (Don't use)"; }
			set { name = value; }
		}

		public bool Autoload { get { return true; } set { } }
	}
}
