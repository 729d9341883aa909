using System.Windows.Forms;
using System.ComponentModel;

namespace Jaltavan.GLib.Gui {
	/// <summary>
	/// A hack implementation of GridItem used to retrieve events from PropertyGrid located in a different assembly.
	/// </summary>
	public class HackGridItem : GridItem {
		FusingPropertySetting fps;
		public HackGridItem(FusingPropertySetting fps) {
			this.fps = fps;
		}

		/// <summary>
		/// Only Label and Value carry data; the other members are fixed stubs.
		/// </summary>
		public override string Label{	get{	return fps.SortKey;}}

		public override GridItemCollection GridItems {	get { return null; }}

		public override object Value{get {return fps.Value;	}}

		public override GridItem Parent{get {return null;}}

		public override GridItemType GridItemType{get {return GridItemType.Property;	}}

		public override PropertyDescriptor PropertyDescriptor{get {return null;}}

		public override bool Select() {
			return false;
		}
	}
}
