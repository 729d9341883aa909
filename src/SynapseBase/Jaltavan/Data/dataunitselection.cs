/*
 * Selection given as an int array of indexes, with an emptiness flag.
 */
namespace Jaltavan.Data
{
	public interface DataUnitSelection
	{
		int[] GetIndexes();

		bool IsEmpty {
			get;
		}
	}
}
