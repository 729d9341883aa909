/*
 * Handler given the unit, a bool array of affected entries, and whether selection was manual.
 */
namespace Jaltavan.Data
{
	public delegate void IndexedDataUnitSelectionEventHandler(IndexedDataUnit unit, bool[] affectedSet, bool manualy);
}
