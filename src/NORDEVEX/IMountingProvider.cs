/*
 * Contract for hiding, showing and finding the mounting slot of an item instance.
 */
namespace NORDEVEX
{
	public interface IMountingProvider
	{
		void HideItem(InstancedItem item);
		void ShowItem(InstancedItem item);

		IMountingSlot GetMountingSlot(InstancedItem item);
	}
}
