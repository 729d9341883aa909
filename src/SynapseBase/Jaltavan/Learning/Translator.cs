using System;
using Jaltavan.Core;

namespace Jaltavan.Learning
{
	/// <summary>
	/// A simple optimization translator that translates an OptimizationSetting to an object, of 
	/// appropriate, manageable type and produces a name. Could be a textbox translator,
	/// numeric up/down translator and so on. Also, extracts values from it and creates
	/// an OptimizationSetting from a type.
	/// </summary>
	public interface Translator : CompatibleTwo<OptimizationSetting, Type>, NamedItem {
		/// <summary>
		/// Translate back from object to the OptimizationSetting
		/// </summary>
		/// <param name="setting">The object to translate into setting</param>
		/// <returns></returns>
		object FromSetting(OptimizationSetting setting);

		/// <summary>
		/// Make new OptimizationSetting from data object
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		OptimizationSetting ToSetting(object o);
	}
}
