using Jaltavan.Core;

namespace Jaltavan.Learning {
	/// <summary>
	/// Supplies candidate populations of type S from type T and receives a fitness score for each
	/// tried population.
	/// </summary>
	public interface Optimizer<S, T> {
		S GetPopulation(T currentPopulation);
		void SetResult(double fitness, T population);
	}

	/// <summary>
	/// An optimizable is something that has a table of parameters that can be tweaked, as well as zero, 
	/// one or multiple children that are also optimizable. See the GA branch of this, which uses a different 
	/// system, for how this is used in practice to optimize the entire structure.
	/// </summary>
	public interface Optimizable : UniqueItem {
		/// <summary>
		/// Gets or sets optimization settings for this group. This table describes how each setting
		/// should be optimized (in which ranges, values etc. and so on)
		/// </summary>
		OptimizationTable OptTable { get; set; }
	}


	/// <summary>
	/// A table containing "things that can be optimized" together with things that are optimizable.
	/// This sets each item in the settings table and in children as appropriate.
	/// </summary>
	public interface OptimizationTable {
		/// <summary>
		/// Gets or sets the optimization settings, which is a listing of all values in the
		/// Optimizable that are to be optimized. Should not return any items for Propagators that
		/// have no parameters at all, only for those that do and which are of one of the compatible
		/// types for the Translator in use. 
		/// </summary>
		OptimizationSetting[] OptSettings { get; set; }

		/// <summary>
		/// Gets or sets optimizable children of this optimizable. This effectively nests OptimizationTables
		/// in a tree structure. Should not return any items for Propagators that do not contain any.
		/// </summary>
		Optimizable[] OptChildren { get; set; }
	}
}
