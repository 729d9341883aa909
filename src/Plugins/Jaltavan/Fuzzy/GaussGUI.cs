using System;
using System.Windows.Forms;

namespace Jaltavan.Fuzzy
{
	using PropertySetting = Jaltavan.GLib.Gui.FusingPropertySetting;

	/// <version>1.1 (an extension to the Fuzzy-lib)</version>
	/// <summary>
	/// A controllable gauss shaped member class.
	/// </summary>
	public class GaussGUI : GaussMF, MFunctionGui
	{
		/// <summary>
		/// Creates a gauss shaped member with initial values.
		/// </summary>
		/// <param name="x0">Mean control point.</param>
		/// <param name="x1">Sigma control point.</param>
		public GaussGUI( double x0, double x1 )
		{
			// Sigma is taken as given, with no check for zero or negative spread.
			sigma = x1;
			mean = x0;
		}
        
		/// <summary>
		/// Registers the GaussGUI type.
		/// </summary>
		public GaussGUI()
		{
			// The check keeps the shared type list free of duplicates when several instances are
			// built with this constructor.
			if( !Jaltavan.Core.TypeHolder.LoadedTypes.Contains( typeof( GaussGUI ) ) )
				Jaltavan.Core.TypeHolder.LoadedTypes.Add( typeof( GaussGUI ) );
		}
        
		/// <summary>
		/// Returns GaussMF as type for all GUI objects.
		/// </summary>
		/// <returns>Base type as System.Type.</returns>
		public override System.Type GetBaseType()
		{
			return typeof( GaussMF );
		}

		private Jaltavan.GLib.Gui.SettingsTable settings;

		/// <summary>
		/// Return the object's settings controls.
		/// </summary>
		/// <returns>This object as SettingsFormatted.</returns>
		/// <seealso cref="Jaltavan.Core.SettingsFormatted"/>
		public Jaltavan.Core.SettingsFormatted SettingsObject
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Gets the setting, called from SettingsFormatted.
		/// </summary>
		/// <returns>SettingsTable.</returns>
		/// <seealso cref="Jaltavan.Core.SettingsFormatted"/>
		public Jaltavan.GLib.Gui.SettingsTable GetSettings()
		{
			settings = new Jaltavan.GLib.Gui.SettingsTable();

			EventHandler handler = new EventHandler( Update );
			settings["Class"] = new PropertySetting( "FuzzySet", "Class", "General",
				handler, false );

			// X0 holds the mean and X1 the sigma, matching the order of the two-argument
			// constructor.
			settings["X0"] = new PropertySetting( mean, "x0 Control point", "Settings",
				handler, true );
			settings["X1"] = new PropertySetting( sigma, "x1 Control point", "Settings",
				handler, true );

			return settings;

		}

		/// <summary>
		/// Called whenever a value is updated.
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="args">Event args.</param>
		public void Update( Object sender, EventArgs args )
		{
			PropertyValueChangedEventArgs propArgs = (PropertyValueChangedEventArgs) args;
			// Labels other than X0 and X1, including Class, are ignored; a non-double value makes
			// the cast throw.
			switch( propArgs.ChangedItem.Label)
			{
				case "X0":
					Mean = ( double )propArgs.ChangedItem.Value;
					break;
				case "X1":
					Sigma = ( double )propArgs.ChangedItem.Value;
					break;
			}
		}
	}
}
