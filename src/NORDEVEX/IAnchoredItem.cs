/*
 * Contract an anchored item fulfils: aim target state, update flags, a rotation modifier, aim and
 * clear calls, and a nullable speed computed from the distance to its anchor.
 */
using UnityEngine;

namespace NORDEVEX
{
	public interface IAnchoredItem
	{
		bool HasAimLiveTarget { get; }
		LiveAimTarget AimLiveTarget { get; }

		bool UpdateAimLiveTarget { get; }
		bool FreeUpdateAnchorOnAction { get; }

		float RotationModifier { get; }

		void ClearAim();
		void AimAt(Vector3 position);
		float? CustomSpeedSimulation(float magnitudeToAnchor);
	}
}
