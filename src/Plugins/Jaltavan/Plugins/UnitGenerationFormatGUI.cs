namespace Jaltavan.Plugins
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using Jaltavan.Core;
	using Jaltavan.Data;

	/// <summary>
	/// The unit generation format as the designer lists it: its settings are made in
	/// <see cref="UnitGenerationControl"/>.
	/// </summary>
	public class UnitGenerationFormatGUI : UnitGenerationFormat, GInputFormat, IPlugin
	{
		public event AnyEventHandler FinishedLoading;

		/// <summary>
		/// Called by the wizard once every setting is written; tells the host to load the unit.
		/// </summary>
		public void OnFinishedLoading()
		{
			if (FinishedLoading != null)
				FinishedLoading(this, new AnyEventArgs(true));
		}

		public override Type GetBaseType()
		{
			return typeof(UnitGenerationFormat);
		}

		public Control Wizard
		{
			get { return new UnitGenerationControl(this); }
		}

		/// <summary>
		/// A blank placeholder.
		/// </summary>
		public Image Icon
		{
			get { return new Bitmap(32, 32); }
		}

		public int Rows
		{
			get { return rows; }
			set { rows = value; }
		}

		public int Cols
		{
			get { return cols; }
			set { cols = value; }
		}

		/// <summary>
		/// The share of the rows that goes to the validation set, 0 to 1.
		/// </summary>
		public double ValPerc
		{
			get { return valperc; }
			set { valperc = value; }
		}

		public bool Custom
		{
			get { return custom; }
			set { custom = value; }
		}

		public bool ZeroAll
		{
			get { return zeroAll; }
			set { zeroAll = value; }
		}

		public FeatureCapsule[] FeatureCapsules
		{
			get { return featureCapsules; }
			set { featureCapsules = value; }
		}
	}
}
