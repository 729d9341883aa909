/*
 * A two-pane canvas: a horizontal SplitContainer holds an upper and a lower tabbed visualizer
 * cell. Dropping a data unit on either cell opens a SplashSelector dialog that can add a
 * visualizer tab to that cell. When a tab with a visualizer is added, its unit's selection and
 * change events are hooked and re-raised as DataUnitSelectionChanged and DataUnitChanged. When the
 * tab is removed, they are unhooked and a null DataUnitChanged follows. Raising Sync refreshes
 * both cells, and most Canvas overrides do nothing.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using Jaltavan.Data;
using Jaltavan.Core;
using Jaltavan.Helpers;
using Jaltavan.GLib.Gui;

namespace Jaltavan.Synapse.Preprocess
{
	public class PreprocessCanvas : Canvas
	{
		/// <summary>
		/// Backing delegate for DataUnitChanged; it stays null until something subscribes, which
		/// UnitChanged checks before invoking.
		/// </summary>
		private SomeEventHandler<IndexedDataUnit, bool> dataUnitChangedHandler;

		public event SomeEventHandler<IndexedDataUnit, bool> DataUnitChanged
		{
			// Synchronized accessors lock on the instance, so concurrent add and remove calls
			// cannot lose a combined delegate.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				dataUnitChangedHandler = (SomeEventHandler<IndexedDataUnit, bool>)System.Delegate.Combine(dataUnitChangedHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				dataUnitChangedHandler = (SomeEventHandler<IndexedDataUnit, bool>)System.Delegate.Remove(dataUnitChangedHandler, value);
			}
		}

		private DataUnitSelectionEventHandler dataUnitSelectionChangedHandler;
		/// <summary>
		/// UnitSelectionChanged always passes false for actual and forwards manualy from the source
		/// event.
		/// </summary>
		public delegate void DataUnitSelectionEventHandler(IndexedDataUnit unit, bool actual, bool manualy);
		public event DataUnitSelectionEventHandler DataUnitSelectionChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				dataUnitSelectionChangedHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				dataUnitSelectionChangedHandler -= value;
			}
		}

		private SplitContainer splitter;
		private TabedVisualizerCell upperCell;
		private TabedVisualizerCell lowerCell;

		private IndexedDataUnit tracked;

		public PreprocessCanvas()
			: base()
		{
			// Must run first: it creates splitter and both cells, which every following line
			// dereferences.
			InitializeComponent();

			upperCell.AttachTo(splitter.Panel1);
			lowerCell.AttachTo(splitter.Panel2);

			upperCell.DropableDataDropt += new SomeEventHandler<TabedVisualizerCell, DataUnit>(DropableDataDropt);
			upperCell.FocusAltered += new SingleEventHandler<Control>(HokusPokus);
			// Both cells share the same add and remove handlers; the handlers use the sender cast
			// to tell which cell raised the event.
			upperCell.ControlAdded += new ControlEventHandler(upperCell_ControlAdded);
			upperCell.ControlRemoved += new ControlEventHandler(upperCell_ControlRemoved);

			lowerCell.DropableDataDropt += new SomeEventHandler<TabedVisualizerCell, DataUnit>(DropableDataDropt);
			lowerCell.FocusAltered += new SingleEventHandler<Control>(HokusPokus);
			lowerCell.ControlAdded += new ControlEventHandler(upperCell_ControlAdded);
			lowerCell.ControlRemoved += new ControlEventHandler(upperCell_ControlRemoved);

			// Each raise of Sync calls SyncGui on both cells, upper first.
			Sync += new DeSyncedHandeler(upperCell.SyncGui);
			Sync += new DeSyncedHandeler(lowerCell.SyncGui);
		}

		private void upperCell_ControlRemoved(object sender, ControlEventArgs e)
		{
			// Only the first control of the removed tab is treated as the visualizer. An empty
			// tab is skipped.
			if (e.Control != null && e.Control.Controls.Count > 0)
			{
				((UnitVisualizer)(e.Control.Controls[0])).DataUnit.SelectionChanged -= new IndexedDataUnitSelectionEventHandler(UnitSelectionChanged);
				((DataUnit)((UnitVisualizer)(e.Control.Controls[0])).DataUnit).DataUnitChangedEvent -= new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(UnitChanged);
				// Runs after unhooking and gives subscribers a null unit, so they can clear
				// whatever they showed for the removed tab.
				UnitChanged(null, null);
			}
		}

		private void upperCell_ControlAdded(object sender, ControlEventArgs e)
		{
			// Reads the cell's SelectedTab rather than e.Control, and skips a tab with no
			// controls. The first control is taken as the visualizer, its unit is hooked, and its
			// selection is announced as manual.
			if (((TabedVisualizerCell)sender).SelectedTab.Controls.Count > 0)
			{
				IndexedDataUnit unit = ((UnitVisualizer)(((TabedVisualizerCell)sender).SelectedTab.Controls[0])).DataUnit;
				unit.SelectionChanged += new IndexedDataUnitSelectionEventHandler(UnitSelectionChanged);
				((DataUnit)unit).DataUnitChangedEvent += new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(UnitChanged);
				UnitSelectionChanged(unit, null, true);
			}
		}

		#region drawing

		private void InitializeComponent()
		{
			this.splitter = new SplitContainer();
			this.upperCell = new TabedVisualizerCell();
			this.lowerCell = new TabedVisualizerCell();
			this.splitter.Panel1.SuspendLayout();
			this.splitter.Panel2.SuspendLayout();
			this.splitter.SuspendLayout();
			this.upperCell.SuspendLayout();
			this.lowerCell.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitter
			// 
			this.splitter.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitter.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.splitter.Panel1.Controls.Add(this.upperCell);
			this.splitter.Panel2.Controls.Add(this.lowerCell);
			// 
			// upperCell
			// 
			this.upperCell.Dock = System.Windows.Forms.DockStyle.Fill;
			// 
			// lowerCell
			// 
			this.lowerCell.Dock = System.Windows.Forms.DockStyle.Fill;
			// 
			// Canvas
			// 
			this.Controls.Add(this.splitter);
			this.splitter.Panel1.ResumeLayout(false);
			this.splitter.Panel2.ResumeLayout(false);
			this.splitter.ResumeLayout(false);
			this.upperCell.ResumeLayout(false);
			this.lowerCell.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion drawing

		#region inherited

		public override void SelectChangeListener(Structure sender, StructureSelection a)
		{
		}

		public override void StructureChangeListener(Structure sender, StructureChangedEventArgs a)
		{
		}

		public override MouseModes MouseMode
		{
			// Always reports MoveSelect; the setter ignores any value.
			get { return MouseModes.MoveSelect; }
			set { }
		}

		public override void ReDraw()
		{
		}

		public override void Copy()
		{
		}

		public override void Paste(PasteStyle style)
		{
		}

		public override void Paste(Point p)
		{
		}

		public override void AttachTo(Commander c)
		{
		}

		public override void Detach()
		{
		}

		#endregion inherited

		#region events

		private void DropableDataDropt(TabedCell sender, DataUnit unit)
		{
			// ShowDialog is modal, so this returns only after the dialog closes; the callback adds
			// to the cell that received the drop.
			new SplashSelector(unit, new SplashCallBack(((TabedVisualizerCell)sender).Add)).ShowDialog();
		}

		public void DoSomeShit(DataUnit sUnit, IndexedDataUnit selection)
		{
			// Tab count before the dialog. If it was 2 and is 3 afterwards, a tab was added, and
			// only then is the selection forced on the selected visualizer.
			int i = this.upperCell.TabCount;
			DropableDataDropt(upperCell, sUnit);
			if (this.upperCell.TabCount != i)
			{
				UnitVisualizer vi = this.upperCell.SelectedVisualizer;
				if (vi != null) vi.ForceSelection(selection);
			}
		}

		private void FocusOn(Control c)
		{
			// Moves both subscriptions from the previously tracked unit to the focused
			// visualizer's unit and reports it. Focus on a non-visualizer control clears tracked
			// and reports null.
			UnitVisualizer v = c as UnitVisualizer;
			if (v != null)
			{
				if (this.tracked != v.DataUnit)
				{
					if (this.tracked != null)
					{
						this.tracked.SelectionChanged -= new IndexedDataUnitSelectionEventHandler(UnitSelectionChanged);
						((DataUnit)this.tracked).DataUnitChangedEvent -= new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(UnitChanged);
					}

					this.tracked = v.DataUnit;
					this.tracked.SelectionChanged += new IndexedDataUnitSelectionEventHandler(UnitSelectionChanged);
					((DataUnit)this.tracked).DataUnitChangedEvent += new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(UnitChanged);
					UnitChanged(this.tracked, null);
				}
			}
			else if (this.tracked != null)
			{
				this.tracked.SelectionChanged -= new IndexedDataUnitSelectionEventHandler(UnitSelectionChanged);
				((DataUnit)this.tracked).DataUnitChangedEvent -= new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(UnitChanged);
				this.tracked = null;
				UnitChanged(this.tracked, null);
			}
		}

		private void HokusPokus(Control c)
		{
			UnitVisualizer v = c as UnitVisualizer;
			// Focus landing on a visualizer is reported as a manual selection of its unit; other
			// controls are ignored.
			if (v != null) UnitSelectionChanged(v.DataUnit, null, true);
		}

		private void UnitSelectionChanged(IndexedDataUnit sender, bool[] e, bool man)
		{
			if (dataUnitSelectionChangedHandler != null)
			{
				try
				{
					// The bool[] argument is not forwarded. Exceptions from subscribers are caught
					// and dropped, so the unit raising the event still completes.
					dataUnitSelectionChangedHandler(sender, false, man);
				}
				catch (Exception)
				{}
			}
		}

		private void UnitChanged(DataUnit sender, DataUnitChangedEventArgs e)
		{
			if (dataUnitChangedHandler != null)
			{
				try
				{
					// The cast uses as, so a DataUnit that is not an IndexedDataUnit reaches
					// subscribers as null.
					dataUnitChangedHandler(sender as IndexedDataUnit, true);
				}
				catch (Exception)
				{}
			}
		}

		#endregion events
	}
}
