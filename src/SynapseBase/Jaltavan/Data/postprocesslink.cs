/*
 * Raises SelectionMade with a DataUnit and an IndexedDataUnit.
 */
namespace Jaltavan.Data
{
	public interface PostProcessLink
	{
        event Jaltavan.Core.SomeEventHandler<DataUnit, IndexedDataUnit> SelectionMade;
	}
}
