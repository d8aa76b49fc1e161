/*
 * Contract with add methods taking DOTween tweeners or sequences, plus a parameterless
 * HandleCleanTween.
 */
using DG.Tweening;

using UnityEngine;

namespace NORDEVEX
{
	public interface IDOTweenECSCleaner
	{
		void AddCleanDoTween(Tweener tweener);
		void AddCleanSequence(Sequence sequence);
		void AddHandleCleanTween(Tweener tweener);
		void HandleCleanTween();
	}
}
