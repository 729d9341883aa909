namespace Jaltavan.Plugins.PostProcess.Properties {

	using System;

	/// <summary>
	/// The deployment's images, read from the .resx beside this file.
	/// </summary>
	internal class Resources {

		private static global::System.Resources.ResourceManager resourceMan;

		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if ( object.ReferenceEquals( resourceMan, null ) ) {
					resourceMan = new global::System.Resources.ResourceManager( "Jaltavan.Plugins.PostProcess.Properties.Resources", typeof( Resources ).Assembly );
				}
				return resourceMan;
			}
		}

		internal static System.Drawing.Bitmap Deploy32 {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject( "Deploy32" ); }
		}

		internal static System.Drawing.Bitmap Deploy64 {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject( "Deploy64" ); }
		}
	}
}
