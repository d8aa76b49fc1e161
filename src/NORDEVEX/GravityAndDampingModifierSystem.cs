/*
 * Each update first turns an entity to face its movement since the previous frame. Once the entity
 * has started to fall and dropped below yPosStartModifyPhysics, it eases the gravity factor and
 * linear damping from their start values to their end values, each over its own duration.
 * previousPos, the enable flags and the two timers persist in the component between frames. The
 * stages therefore latch: nothing here clears a flag once it is set.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.Physics.Extensions;
using Unity.Physics;

namespace NORDEVEX
{
	public partial class GravityAndDampingModifierSystem : SystemBase
	{
		protected override void OnUpdate()
		{
			float deltaTime = Time.DeltaTime;
			this.Entities
				.ForEach((Entity Entities, ref Translation trans, ref Rotation rot, ref GravityAndDampingModifierComponent gravityAndDampingModifierComponent, ref PhysicsGravityFactor gravityFactor, ref PhysicsDamping physicsDamping) =>
				{
					// The rotation is recomputed only when the position changed, because
					// normalizing a zero vector would give NaN.
					if (gravityAndDampingModifierComponent.disableModifyRotation == false && math.any(trans.Value != gravityAndDampingModifierComponent.previousPos))
					{
						float3 forwardDir = math.normalize(trans.Value - gravityAndDampingModifierComponent.previousPos);
						rot.Value = quaternion.LookRotation(forwardDir, math.up());
					}

					if (gravityAndDampingModifierComponent.enableModify == false)
					{
						// The first frame with a lower height than the previous one, the apex of
						// an upward arc, arms the modifiers.
						if (gravityAndDampingModifierComponent.previousPos.y > trans.Value.y)
						{
							gravityAndDampingModifierComponent.enableModify = true;
						}
					}
					else
					{
						if (trans.Value.y < gravityAndDampingModifierComponent.yPosStartModifyPhysics)
						{
							gravityAndDampingModifierComponent.enableModifyGravity = true;
							gravityAndDampingModifierComponent.enableModifyLinearDamping = true;
						}

						// The timer is tested before it is advanced, so the ramp runs one more
						// frame and the clamped alpha reaches exactly 1, leaving the end value;
						// e.g. a 2 s duration at timer 1 s gives alpha 0.5 before easing.
						if ((gravityAndDampingModifierComponent.enableModifyGravity && gravityAndDampingModifierComponent.timerGravityModify <= gravityAndDampingModifierComponent.durationGravityModify))
						{
							gravityAndDampingModifierComponent.timerGravityModify += deltaTime;
							float alpha = math.clamp(gravityAndDampingModifierComponent.timerGravityModify / gravityAndDampingModifierComponent.durationGravityModify, 0f, 1f);
							float easedAlpha = InterpolationKit.Ease(gravityAndDampingModifierComponent.gravityEase, alpha);
							float newValue = math.remap(0f, 1f, gravityAndDampingModifierComponent.gravityFactorStart, gravityAndDampingModifierComponent.gravityFactorEnd, easedAlpha);
							gravityFactor.Value = newValue;
						}

						if ((gravityAndDampingModifierComponent.enableModifyLinearDamping && gravityAndDampingModifierComponent.timerDampingLinearModify <= gravityAndDampingModifierComponent.durationDampingLinearModify))
						{
							gravityAndDampingModifierComponent.timerDampingLinearModify += deltaTime;
							float alpha = math.clamp(gravityAndDampingModifierComponent.timerDampingLinearModify / gravityAndDampingModifierComponent.durationDampingLinearModify, 0f, 1f);
							float easedAlpha = InterpolationKit.Ease(gravityAndDampingModifierComponent.dampingLinearEase, alpha);
							float newValue = math.remap(0f, 1f, gravityAndDampingModifierComponent.dampingLinearStart, gravityAndDampingModifierComponent.dampingLinearEnd, easedAlpha);
							physicsDamping.Linear = newValue;
						}
					}

					// It is stored last so that next frame's direction and falling checks compare
					// against this frame.
					gravityAndDampingModifierComponent.previousPos = trans.Value;
					return;
				}).ScheduleParallel();
		}
	}

}
