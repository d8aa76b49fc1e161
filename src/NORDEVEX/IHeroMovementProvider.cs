/*
 * Read-mostly view of hero movement: aim target, death and lock flags, speed values, acceleration
 * timer, and stop, stationary and dash states. Only IsActionLocked is settable.
 */
using UnityEngine;

using DG.Tweening;

namespace NORDEVEX
{
	public interface IHeroMovementProvider
	{
		Vector3 CurrentAimingTarget { get; }
		bool IsHeroDead { get; }
		bool IsMovementLocked { get; }
		bool IsActionLocked { get; set; }

		float MoveSpeed { get; }
		float MoveSpeedMultiplier { get; }
		float AccelerationTimer { get; }
		bool StopInput { get; }
		bool IsStationary { get; }
		bool IsDashing { get; }
	}
}
