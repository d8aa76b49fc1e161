/*
 * Contract for handing out anchors: temporary ones as plain vectors, and persistent ones as
 * handles tied to an item. Handles are returned through ReleasePersistentAnchor, and can be
 * mounted onto a transform or given a lock-on point. The usage modifier defaults to 1.
 */
using UnityEngine;

namespace NORDEVEX
{
	public interface IAnchorProvider
	{
		IRingProvider GetRingProvider();

		Vector3 GetTemporaryAnchor(float usageTimeModifier = 1f);
		AnchorHandle GetPersistentAnchor(IAnchoredItem item);
		void ReleasePersistentAnchor(AnchorHandle anchorHandle);

		void Mount(AnchorHandle anchorHandle, Transform weaponTransform);
		void SetAnchorLockOnTarget(AnchorHandle anchorHandle, Vector3 position);

		float GetSimulationSpeed();
	}
}
