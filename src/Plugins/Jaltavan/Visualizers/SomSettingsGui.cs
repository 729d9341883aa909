/*
 * Extends SomSettings with display and clustering options: colormaps and their reverse flags,
 * which maplets to show, maplet width, component limit, a manual-clustering switch and a Reboot
 * flag. These are plain stored fields with pass-through properties. The defaults show all three
 * maplet kinds at width 180, and only the U-Matrix colormap starts reversed.
 */
using Jaltavan.Plugins.HexKo;
using Jaltavan.GLib;

namespace Jaltavan.Visualizers
{
	public class SomSettingsGui : SomSettings
	{
        private ColorMap mainColormap = ColorMap.TriJet;
        private ColorMap uColormap = ColorMap.Bone;
        private ColorMap cColromap = ColorMap.FiveJet;

        private bool invertUC = true;
        private bool invertMC = false;
        private bool invertCC = false;
        private bool reboot = false;
        /// <summary>
        /// Backs GManual.
        /// </summary>
        private bool gas_manual = false;

		public bool GManual
		{
			get { return gas_manual; }
			set { gas_manual = value; }
		}

		/// <summary>
		/// Stored without bounds; the default is 70.
		/// </summary>
		public int ComponentLimit
		{
			get { return componentLimit; }
			set { componentLimit = value; }
		}
        
        /// <summary>
        /// Default width in pixels. The property setter accepts any value; the 100 to 1000 clamp is
        /// applied only by the settings-table callback.
        /// </summary>
        private int mapWidth = 180;
        /// <summary>
        /// Set to true by the Show toggles in the settings table, and never reset by any code in
        /// this class.
        /// </summary>
        public bool Reboot
        {
            get { return reboot; }
            set { reboot = value; }
        }

        private bool showUmatrix = true;
        private bool showClusters = true;
        private bool showComponents = true;
        private int componentLimit = 70;

        public bool ShowComponents
        {
            get { return showComponents; }
            set { showComponents = value; }
        }
        public bool ShowClusters
        {
            get { return showClusters; }
            set { showClusters = value; }
        }
        public bool ShowUmatrix
        {
            get { return showUmatrix; }
            set { showUmatrix = value; }
        }
        public int MapletWidth
        {
            get { return mapWidth; }
            set { mapWidth = value;}
        }
        public bool InvertUC
        {
            get { return invertUC; }
            set { invertUC = value; }
        }

        public bool InvertCC
        {
            get { return invertCC; }
            set { invertCC = value; }
        }
        public ColorMap MainColormap
        {
            get { return mainColormap; }
            set { mainColormap = value; }
        }
        public ColorMap ClusterColormap
        {
            get { return cColromap; }
            set { cColromap = value; }
        }
        public ColorMap UColormap
        {
            get { return uColormap; }
            set { uColormap = value; }
        }
        public bool InvertMC
        {
            get { return invertMC; }
            set { invertMC = value; }
        }

	}
}
