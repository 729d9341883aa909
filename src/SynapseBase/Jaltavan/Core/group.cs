using System.Collections.Generic;
using Jaltavan.Maths;
using Jaltavan.Settings;

namespace Jaltavan.Core
{
    /// <summary>
    /// A Synapse group.
    /// </summary>
    public interface Group : UniqueItem, DNamedItem, XmlSerializable, Jaltavan.Settings.SettingProvider
    {
		
        /// <summary>
        /// Get the parent group.
        /// </summary>
        Group ParentGroup { get; set; }

        /// <summary>
        /// Get the members of this group.
        /// </summary>
        Group[] Members { get; }

        /// <summary>
        /// Returns the GPlugs Contained in this group's lowest level.
        /// </summary>
        GPlugBox[] GetLowestLevel();

		/// <summary>
		/// Returns a list of all direct members that are not subgroups
		/// </summary>
		/// <returns></returns>
		List<Group> GetBaselevel();

        /// <summary>
        /// True when this group holds no subgroups.
        /// </summary>
        bool IsBaseLevel {
			get;
		}

        /// <summary>
        /// True when this group has a parent group.
        /// </summary>
        bool IsSubGroup {
			get;
		}

        /// <summary>
        /// Get or set the location for this element within the surface.
        /// </summary>
        Vector Location { get; set; }

        /// <summary>
        /// Extent of the element on the surface, paired with Location.
        /// </summary>
        Vector Size { get;set;}

        IControl Control { get; }

        /// <summary>
        /// Get the input plugs for this group.
        /// </summary>
        List<PortRef> Inputs { get; }		  

        /// <summary>
        /// Get the output plugs for this group.
        /// </summary>
        List<PortRef> Outputs { get; }

        /// <summary>
        /// Rebuilds Inputs and Outputs after membership or links change.
        /// </summary>
        void UpdatePorts();

        /// <summary>
        /// Decides whether a link is drawn at this group's level.
        /// </summary>
        bool ShouldShow(GLink link);

		/// <summary>
		/// Assigns a fresh unique ID, for example after cloning.
		/// </summary>
		void GenerateNewID();

		string DefaultName { get ; }

	}
}
