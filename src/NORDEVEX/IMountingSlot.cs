/*
 * Read-only view of a mounting slot: its transforms, its item and whether it is free.
 */
using UnityEngine;

namespace NORDEVEX
{
	public interface IMountingSlot
	{
		Transform Transform { get; }
		Transform MountedItemTransform { get; }
		Transform ItemTransform { get; }
		InstancedItem InstancedItem { get; }
		bool IsFree { get; }
	}
}
