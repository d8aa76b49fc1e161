/*
 * Contract exposing a movement transform and four events, one of which carries a float progress.
 */
using System;

using UnityEngine;

namespace NORDEVEX
{
	public interface IMovementUpdate
	{
		event Action OnMovement;
		event Action OnStart;
		event Action<float> OnMovingWithProgress;
		event Action OnEnd;

		Transform MovementTransform { get; }
	}
}
