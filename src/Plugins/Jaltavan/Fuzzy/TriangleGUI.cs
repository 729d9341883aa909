using System;
using System.Windows.Forms;

namespace Jaltavan.Fuzzy
{
	using PropertySetting = Jaltavan.GLib.Gui.FusingPropertySetting;

	/// <version>1.1 (an extension to the Fuzzy-lib)</version>
	/// <summary>
	/// A controllable triangle shaped fuzzy set (membership function).
	/// </summary>
	public class TriangleGUI : TriangleMF, MFunctionGui
	{
		/// <summary>
		/// Creates a triangle shaped member with initial values.
		/// </summary>
		/// <param name="x0">Left-most control point.</param>
		/// <param name="x1">Peak control point.</param>
		/// <param name="x2">Right-most control point.</param>
		public TriangleGUI( double x0, double x1, double x2 )
		{
			// The fields are written directly, so no range or ordering check applies here; the
			// caller must supply x0 <= x1 <= x2.
			this.x1 = x1;
			this.x2 = x2;
			this.x0 = x0;
		}
        
		/// <summary>
		/// Registers the TriangleGUI type.
		/// </summary>
		public TriangleGUI()
		{
			// The check keeps the shared type list free of duplicates when several instances are
			// built with this constructor.
			if( !Jaltavan.Core.TypeHolder.LoadedTypes.Contains( typeof( TriangleGUI ) ) )
				Jaltavan.Core.TypeHolder.LoadedTypes.Add( typeof( TriangleGUI ) );
		}

		/// <summary>
		/// Returns TriangleMF as type for all GUI objects.
		/// </summary>
		/// <returns>Base type as System.Type.</returns>
		public override System.Type GetBaseType()
		{
			return typeof( TriangleMF );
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

			// One handler instance serves every row, so Update must tell rows apart by their
			// label.
			EventHandler handler = new EventHandler( Update );
			// The class row is passed false, unlike the point rows, so it only names the kind of
			// set.
			settings["Class"] = new PropertySetting( "FuzzySet", "Class", "General",
				handler, false );

			// Values are copied into the table when it is built; later changes to the points show
			// only after GetSettings is called again.
			settings["X0"] = new PropertySetting( x0, "x0 Control point", "Settings",
				handler, true );
			settings["X1"] = new PropertySetting( x1, "x1 Control point", "Settings",
				handler, true );
			settings["X2"] = new PropertySetting( x2, "x2 Control Point", "Settings",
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
			// The cases must match the table keys X0, X1 and X2; any other label, including Class,
			// falls through and changes nothing.
			switch( propArgs.ChangedItem.Label)
			{
				case "X0":
					// The cast throws if the editor hands back anything other than a boxed double.
					Left = ( double )propArgs.ChangedItem.Value;
					break;
				case "X1":
					Center = ( double )propArgs.ChangedItem.Value;
					break;
				case "X2":
					Right = ( double )propArgs.ChangedItem.Value;
					break;
			}
		}
	}
}
