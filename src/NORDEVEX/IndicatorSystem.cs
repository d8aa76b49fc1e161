/*
 * Moves each indicator through a timed appear, wait and disappear sequence, scaling it uniformly
 * and spinning it about Y in step with an eased progress value. When the sequence ends it clears
 * keepAlive on the indicator's LifeTimeComponent.
 */
using Unity.Burst;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace NORDEVEX
{
	public partial class IndicatorSystem : SystemBase
	{
		protected override void OnUpdate()
		{
			var dt = Time.DeltaTime;

			this.Entities
				.ForEach((ref IndicatorComponent indi, ref Rotation rot, ref NonUniformScale sca, ref LifeTimeComponent lt) =>
				{
					indi.time -= dt;
					switch (indi.state)
					{
						case IndicatorStates.Appear:
							{
								// Progress rises from 0 to 1 as time counts down to 0; e.g.
								// transitionTime 0.5 and time 0.125 give 0.75 before easing.
								float alpha = InterpolationKit.Ease(indi.appearEase, 1 - (indi.time / indi.transitionTime));
								float newSize = indi.size * alpha;
								sca.Value = new float3(newSize, newSize, newSize);
								float rotationAmount = indi.rotation * alpha;
								rot.Value = Quaternion.Euler(0, rotationAmount, 0) * indi.offsetRotation;

								if (indi.time <= 0)
								{
									indi.state = IndicatorStates.Waiting;
									indi.time = indi.delayTime;
								}
								break;
							}

						case IndicatorStates.Waiting:
							{
								if (indi.time <= 0)
								{
									indi.state = IndicatorStates.Disappear;
									indi.time = indi.transitionTime;
								}
								break;
							}

						case IndicatorStates.Disappear:
							{
								// This mirrors Appear: progress falls from 1 to 0 as time counts
								// down, shrinking and unwinding the indicator.
								float alpha = InterpolationKit.Ease(indi.disappearEase, indi.time / indi.transitionTime);
								float newSize = indi.size * alpha;
								sca.Value = new float3(newSize, newSize, newSize);
								float rotationAmount = indi.rotation * alpha;
								rot.Value = Quaternion.Euler(0, rotationAmount, 0) * indi.offsetRotation;

								if (indi.time <= 0)
								{
									lt.keepAlive = false;
								}
								break;
							}
					}
				}).ScheduleParallel();
		}
	}

}
