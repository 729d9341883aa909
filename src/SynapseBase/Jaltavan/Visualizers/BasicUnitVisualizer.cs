using System;
using Jaltavan.Core;
using Jaltavan.Data;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml;

namespace Jaltavan.Visualizers
{
	/// <summary>
	/// This is the base class recommended for all visualizers based
	/// on the Map-Sort paradigm. Acts as a wrapper for a <c>IndexedDataUnit</c>,
	/// making it nicer to work with.
	/// </summary>
	public class BasicUnitVisualizer : UserControl, UnitVisualizer
	{
		protected event SingleEventHandler<bool> AttachEvent; // Only internal firing.
		private Version ver = new Version();
		private string description = "";
		protected IndexedDataUnit inUnit, outUnit;
		private Info[][] colInfo = null; // cache for row/column informations.
		private Guid id;

		public BasicUnitVisualizer()
		{
			// A new Guid per instance, so GUID differs between any two visualizers, even of the
			// same type.
			id = Guid.NewGuid();
		}

		#region Required interfaces
		/// <summary>
		/// Get the required version of Progalilei
		/// </summary>
		public Version RequiredVersion
		{
			get { return this.ver; }
			protected set { this.ver = value; }
		}

		/// <summary>
		/// Get the description of this <c>BasicUnitVisualizer</c>
		/// </summary>
		public string Description
		{
			get { return this.description; }
			protected set { this.description = value; }
		}

		/// <summary>
		/// Get the image of this <c>BasicUnitVisualizer</c>
		/// </summary>
		virtual public Image Image
		{
			get { return null; }
		}

		/// <summary>
		/// Get the panel typpically shows at startup.
		/// </summary>
		virtual public VisualizerSplashPanel SplashPanel
		{
			get { return null; }
		}

		/// <summary>
		/// Get the globally unique id for each <c>BasicUnitVisualizer</c>, to make
		/// monitoring the visualizer possible. 
		/// </summary>
		public string GUID
		{
			get { return id.ToString(); }
		}

		/// <summary>
		/// Forces the internal selection to be the one sent.
		/// </summary>
		/// <param name="selection">Selection to enforce.</param>
		virtual public void ForceSelection(IndexedDataUnit selection)
		{
			// Only the Training and Test selections are copied. AttachTo must have run first,
			// because inUnit is null before it and after Detach.
			this.inUnit.SetSelection(SetType.Training, selection.GetSelection(SetType.Training));
			this.inUnit.SetSelection(SetType.Test, selection.GetSelection(SetType.Test));
		}
		#endregion

		#region Overridables
		/// <summary>
		/// Gets called whenever a new selection is done in the incomming data unit.
		/// </summary>
		protected virtual void OnSelectionChanged(IndexedDataUnit unit, bool[] e)
		{
		}

		/// <summary>
		/// Gets called whenever the incomming data unit was changed.
		/// </summary>
		protected virtual void OnDataChanged(IndexedDataUnit unit, DataUnitChangedEventArgs e)
		{
		}
		#endregion

		#region Protected methods
		/// <summary>
		/// A cached info array. Why not just use the DataUnit ? Because we can add more
		/// information in this array. Also, caching gets really fast this way.
		/// </summary>
		protected Info[][] IncommingColumns
		{
			get
			{
				if (colInfo == null)
				{
					// when caching, insert attributes in the datatype here. The three sets a unit
					// holds: SetType's other names repeat them, and None is no set.
					Array tmp = new SetType[] { SetType.Training, SetType.Validation, SetType.Testing };
					// The cache is indexed by (int)SetType, so the enum values must run from 0 to
					// Length - 1.
					colInfo = new Info[tmp.Length][];
					foreach (SetType t in tmp)
					{
						Signal s = inUnit[t];
						if (s != null)
						{
							colInfo[(int)t] = new Info[s.Columns];
							NamedSignal ns = s as NamedSignal;
							if (ns != null)
							{
								// The array is sized by Columns but filled per descriptor, so
								// ColumnDescriptors is expected to hold one name per column.
								string[] tdsg = ns.ColumnDescriptors;
								for (int i = 0; i < tdsg.Length; i++)
								{
									colInfo[(int)t][i] = new Info(t, i, tdsg[i]);
								}
							}
							else
							{
								for (int i = 0; i < s.Columns; i++)
								{
									// Labels count from 1, so column 0 becomes "Feature 1".
									colInfo[(int)t][i] = new Info(t, i, "Feature " + (i + 1));
								}
							}
						}
						else{
							// A missing signal gets an empty array, never null, so callers can
							// index by any SetType and loop without checks.
							colInfo[(int)t] = new Info[0];
						}
					}
				}
				return colInfo;
			}
		}

		/// <summary>
		/// Access the incomming <c>IndexedDataUnit</c> - readonly!
		/// </summary>
		protected IndexedDataUnit IncommingData
		{
			get { return inUnit; }
		}
		#endregion

		#region private fun
		private void FireAttach(bool b)
		{
			if (AttachEvent != null)
			{
				try
				{
					// It might be nasty to pass exceptions around!
					AttachEvent(b);
				}
				catch (Exception e)
				{
					// A handler's exception is caught and only traced, so attaching or detaching
					// carries on.
					System.Diagnostics.Debug.WriteLine(e);
				}
			}
		}

		private void InUnitChanged(DataUnit sender, DataUnitChangedEventArgs e)
		{
			// The cache is cleared before OnDataChanged, so overrides that read IncommingColumns
			// rebuild it from the new data.
			colInfo = null; // clear the cache.
			OnDataChanged(inUnit, e);
		}

		private void InUnitSelectionChanged(IndexedDataUnit sender, bool[] e)
		{
			OnSelectionChanged(inUnit, e);
		}

		private void InUnitSelectionChanged(IndexedDataUnit sender, bool[]e, bool man)
		{
			OnSelectionChanged(inUnit, e);
		}
		#endregion

		#region AttachableProperty<DataUnit> Members

		/// <summary>
		/// Attach to host.
		/// </summary>
		/// <param name="host"></param>
		public void AttachTo(DataUnit host)
		{
			// An IndexedDataUnit host is used as it is, so selections are shared with it. Any
			// other unit gets a fresh wrapper.
			this.inUnit = (host is IndexedDataUnit ? (IndexedDataUnit)host : new IndexedDataUnit(host));
			this.outUnit = new IndexedDataUnit(inUnit);
			// The handlers are subscribed before the calls below, so later changes are not missed.
			inUnit.DataUnitChangedEvent += new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(InUnitChanged);
			inUnit.SelectionChanged += new IndexedDataUnitSelectionEventHandler(InUnitSelectionChanged);
			FireAttach(true);
			// These calls raise the data-change and selection hooks once with all three flags set,
			// so subclasses start up as if data had just arrived.
			InUnitChanged(inUnit, new DataUnitChangedEventArgs(inUnit, false));
			InUnitSelectionChanged(inUnit, new bool[]{true, true, true});
		}

		/// <summary>
		/// Detach.
		/// </summary>
		public void Detach()
		{
			// This fires while inUnit is still set. Calling Detach without a prior AttachTo throws
			// on inUnit.
			FireAttach(false);
			// Removing with a new delegate works, because delegates compare equal by target and
			// method.
			inUnit.DataUnitChangedEvent -= new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(InUnitChanged);
			inUnit.SelectionChanged -= new IndexedDataUnitSelectionEventHandler(InUnitSelectionChanged);
			inUnit = null;
			outUnit = null;
		}

		#endregion

		#region XmlSerializable Members

		/// <summary>
		/// Not implemented yet.
		/// </summary>
		public void FromXml(XmlDocument doc)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Not implemented yet.
		/// </summary>
		public XmlDocument ToXml()
		{
			throw new NotImplementedException();
		}
		#endregion

		#region UnitVisualizer Members

		/// <summary>
		/// Outlets are readonly
		/// </summary>
		public IndexedDataUnit DataUnit
		{
			get { return this.outUnit; }
		}

		string NamedItem.Name
		{
			// Returns the Control's Name.
			get { return base.Name; }
		}

		#endregion
	}
}
