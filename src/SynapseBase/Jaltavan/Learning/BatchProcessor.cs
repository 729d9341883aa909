using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.Settings;

namespace Jaltavan.Learning
{
	/// <summary>
	/// Utilized by GTickingEngines to run different kind of debugging and analysis prior to training. Can also be utilized
	/// to optimize the learning problem for multiple systems at once.
	/// </summary>
    public interface BatchProcessor : Core.UniqueItem, DescribedItem, Attachable<Structure>, NamedItem, IconProvider, CompatibleOne<OptimizationSetting>, Validatable, SettingProvider
    {
		/// <summary>
		/// Gets the gui that is to be shown.
		/// </summary>
		Control Control {get;}

		/// <summary>
		/// Terminates the batch
		/// </summary>
		void Terminate();
	}
}
