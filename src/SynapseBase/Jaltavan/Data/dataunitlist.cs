/*
 * List contract whose only member, RefreshList, refreshes its list.
 */
namespace Jaltavan.Data
{
	public interface DataUnitList
	{
		void RefreshList();
	}
}
