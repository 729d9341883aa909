/*
 * Extends the DynamicXProp control system with a lazily created Gui panel and with two ways of
 * exposing its training options for editing. DynamicXPropGUI hands out settings through
 * DynamicSettingsRedux, which builds a fresh SettingTable whose entries start from the host's
 * current values and write edits back through delegates. DynamicSettings is a property-grid style
 * table whose editable entries share one Update handler that maps the changed item's label back
 * onto a host property. Both paths write straight to the host, so the host's properties are the
 * only state they share; ReCalc lets the panel recompute chain lengths while training is paused.
 */
using System;
using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.Learning;
using Jaltavan.GLib.Gui;

using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins.ControlSystems
{
	public class DynamicXPropGUI : DynamicXProp, GControlSystem, SettingProvider, XPropPanelHost
	{
		/// <summary>
		/// Null until Gui is first read, then reused for every later read.
		/// </summary>
		Gui gui;

		public DynamicXPropGUI()
		{
		}
			
		protected override void RunSample()
		{
			// Yields the rest of the current time slice to another ready thread before the base
			// class runs each sample.
			System.Threading.Thread.Sleep( 0 );
			base.RunSample ();
		}

		// ################## GUI EXTENSION ###########################

		public Control Gui { 
			// Created on first access with this host passed in; there is no locking, so two
			// threads reading at once could each create a panel.
			get { if( gui == null ) return gui = new Gui( this ); else return gui; }
		}

		/// <summary>
		///		Help function to the Gui to make the training react at once
		///		when the configuration is changed.
		/// </summary>
		public void ReCalc()
		{
			// Recomputes only while paused and once a chain exists; any exception from calcLengths
			// is discarded and never reaches the caller.
			if( paused && chain != null )
			{
				try{ calcLengths( false ); }
				catch{}
			}
		}

		/// <summary>
		/// Bootstrap sampling of the sources, as the panel sets it.
		/// </summary>
		public bool BootStrap
		{
			get { return bootStrap; }
			set { bootStrap = value; }
		}

		/// <summary>
		/// Writes the execution chain to the error output (the panel's debug button).
		/// </summary>
		public void debchain()
		{
			// Requires chain to be non-null, unlike ReCalc, which checks it first.
			Console.Error.WriteLine( chain.Count > 0 ? "-= Chain =-" : "-= Empty Chain =-" );
			// Prints each entry as its index and its string form, for example "0: " followed by
			// the first element.
			for( int i = 0; i < chain.Count; i++ ) Console.Error.WriteLine( "" + i + ": " + chain[i] );
		}

		public SettingTable GetSettings()
		{
			// A new builder is made on each call, so the returned table's initial values are those
			// the host holds at that moment.
			return new DynamicSettingsRedux( this ).GetSettings();
		}
	}

	class DynamicSettingsRedux: SettingProvider
	{
		DynamicXPropGUI target;

		public DynamicSettingsRedux( DynamicXPropGUI target )
		{
			this.target = target;
		}

		/// <summary>
		/// Entries are keyed by a category and a name; each starts from a snapshot of the target's
		/// value and its delegate writes later edits back to the target.
		/// </summary>
		public SettingTable GetSettings()
		{
			SettingTable ret = new SettingTable();

			ret["Control System", "MaxEpochs"]			 = new SettingInt( target.MaxEpochs,
																		"Maximum number of epochs. Set to negative for unlimited.",
																		delegate( int a )
																		{
																			target.MaxEpochs = a;
																		} );

			ret["Control System", "Batch Length"]		 = new SettingInt( target.BatchLength,
																		"Accumulate all updates and apply them after \"Batch Length\" samples.",
																		delegate( int a )
																		{
																			target.BatchLength = a;
																		} );

			ret["Control System", "NoUpdate"]			 = new SettingBool( target.NoUpdate, 
																		"Enables or disables update for all adaptive components.",
																		delegate( bool a )
																		{
																			target.NoUpdate = a;
																		} );

			ret["Control System", "NoBackpass"]			 = new SettingBool( target.DisableBackPass, 
																		"Enables or disables the back pass flow.",
																		delegate( bool a )
																		{
																			target.DisableBackPass = a;
																		} );

			ret["Control System", "Reset Memories"]			 = new SettingBool( target.ResetMemories, 
																		"Reset Memories after each epoch.",
																		delegate( bool a )
																		{
																			target.ResetMemories = a;
																		} );

			ret["Control System - Validation", "Mode"]			 = new SettingEnum<ModusOperandi>( target.Mode, 
																		"This setting refers to the data sets delivered by the sources. TrainingAndValidation is Training with one epoch of Validation every Cross Interval epoch.",
																		delegate( ModusOperandi a )
																		{
																			target.Mode = a;
																		} );
			ret["Control System - Validation", "Validation Interval"]		 = new SettingInt( target.CrossValidationIntervall,
																		"The interval between validation epochs.",
																		delegate( int a )
																		{
																			target.CrossValidationIntervall = a;
																		} );

			ret["Verification", "Repair Policy"]		 = new SettingEnum<RepairPolicy>( target.RepairPolicy,
																		"Determines how to respond to an invalid system.",
																		delegate( RepairPolicy a )
																		{
																			target.RepairPolicy = a;
																		} );

			ret["Verification", "Channel Policy"]		 = new SettingEnum<ChannelPolicy>( target.ChannelPolicy,
																		"Determines how to treat channels on mapped ports on adjacent components.",
																		delegate( ChannelPolicy a )
																		{
																			target.ChannelPolicy = a;
																		} );

			// A button holds no value; pressing it runs the target's Validate.
			ret["Verification", "Verify"]		 = new SettingButton( "Verify",
																		"Invoke explicit verification of system",
																		delegate
																		{
																			target.Validate();
																		} );

			return ret;
		}
	}


	#region Molecule Part

	class DynamicSettings : SettingsTable, Jaltavan.Core.SettingsFormatted
	{
		DynamicXPropGUI host;

		/// <summary>
		/// Initial values are read from the host once here; later host changes made elsewhere are
		/// not reflected in this table.
		/// </summary>
		public DynamicSettings( DynamicXPropGUI host ) : base()
		{
			this.host = host;

			EventHandler update = new EventHandler( Update );

			// The Type entry shows the host's name and gets no update handler, so Update never
			// sees it.
			this[ "Type"	] = new FusingPropertySetting( host.Name, "Type of control system", "Control", null, false );

			this[ "MaxEpochs"	] = new FusingPropertySetting( host.MaxEpochs, "Max number of epochs. Set to negative for infinity.", "Control", update, true );

			// Shown inverted: NoUpdate true appears as Off, and Update turns Off back into
			// NoUpdate true.
			this[ "Learning"] = new FusingPropertySetting( host.NoUpdate?OnOff.Off:OnOff.On, 
				"False only runs the forward pass (and without learning).", "Learning", update, true );

			this[ "No Backprop"] = new FusingPropertySetting( host.DisableBackPass, 
				"False only runs the forward pass.", "Learning", update, true );

			this[ "Batch Length"	] = new FusingPropertySetting( host.BatchLength, 
				"Accumulate all updates and apply them after \"Batch Length\" samples.", "Learning", update, true );

			// Shown directly: ResetMemories true appears as On, and Update maps On back to true.
			this[ "Reset Memories"] = new FusingPropertySetting( host.ResetMemories?OnOff.On:OnOff.Off,
				"Reset Memories after each epoch", "Learning", update, true );

			this[ "Mode"	] = new FusingPropertySetting( host.Mode,
				"This setting refers to the data sets delivered by the sources. TrainingAndValidation is Training with one epoch of Validation every Cross Interval epoch.", "Control", update, true );
			this[ "Validation Interval"	] = new FusingPropertySetting( host.CrossValidationIntervall,
									"The interval for Validation.", "Control", update, true );

			this[ "Repair Policy"	] = new FusingPropertySetting( host.RepairPolicy,
										"How to respond to an invalid system.", "Validation", update, true );

			this[ "Match Channels"	] = new FusingPropertySetting( host.ChannelPolicy,
																	"How to treat channels on mapped ports on adjacent components.",
																	"Validation", update, true );

		}

		private enum Method { Online, Batch, Custom };
		private enum OnOff { Off, On };


		public void Update( object sender, EventArgs args )
		{
   			// The cast requires property-grid change arguments; any other EventArgs type throws
   			// InvalidCastException.
   			PropertyValueChangedEventArgs iargs = (PropertyValueChangedEventArgs)args;

			// Dispatch is by label, which must match the keys used in the constructor exactly;
			// labels with no case, such as Type, are ignored.
			switch( iargs.ChangedItem.Label )
			{
			case "MaxEpochs":			host.MaxEpochs=(int)iargs.ChangedItem.Value;		break;

			case "Learning":			host.NoUpdate=(OnOff)iargs.ChangedItem.Value==OnOff.Off; break;	

			// Unlike Learning, this entry holds a plain bool, so it is cast directly without
			// mapping.
			case "No Backprop":			host.DisableBackPass=(bool)iargs.ChangedItem.Value; break;

			case "Batch Length":		host.BatchLength=(int)iargs.ChangedItem.Value;		break;

			case "Reset Memories":		host.ResetMemories= (OnOff)iargs.ChangedItem.Value==OnOff.On? true: false;
																		break;
			case "Mode":				host.Mode=(ModusOperandi)iargs.ChangedItem.Value;	break;

			case "Validation Interval":	host.CrossValidationIntervall =  (int)iargs.ChangedItem.Value;	break;

			case "Repair Policy":		host.RepairPolicy= (RepairPolicy)iargs.ChangedItem.Value; break;
			case "Match Channels":		host.ChannelPolicy = (ChannelPolicy)iargs.ChangedItem.Value; break;
			}
		}

		/// <summary>
		/// The table is its own settings, so callers get this same instance and the handlers bound
		/// to it.
		/// </summary>
		public SettingsTable GetSettings()
		{
			return this;
		}
	}
	#endregion
}
