/*
 * Places a Setting in a PropertyBag and reads its value, chooses one by index, or gives it as a
 * string.
 */
namespace Jaltavan.Settings {
	public interface BagEmbedder {
		void EmbedSetting(PropertyBag bag, Setting setting);
		object GetValue(Setting setting);
		void ChooseValue(Setting setting, int index);
		string GetValueAsString(Setting setting);
	}

}
