/*
 * Contract whose Dissolve takes an item collection and a placed item.
 */
namespace NORDEVEX
{
	public interface IInventoryDissolver
	{
		void Dissolve(IItemCollection itemCollection, PlacedItem placedItem);
    }
}
