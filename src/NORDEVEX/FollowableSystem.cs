/*
 * Caches each followable entity's translation and rotation, then moves each follower to its
 * target's cached position plus offset with the target's rotation. The second job reads what the
 * first writes, so it must run after it.
 */
using Unity.Entities;

namespace NORDEVEX{
	//记录主目标的位置信息
	public partial class FollowableSystem:SystemBase
	{
		protected override void OnUpdate()
		{
			Entities
				.WithBurst()
				.ForEach((Entity Entities, ref Unity.Transforms.Translation trans, ref Unity.Transforms.Rotation rot,
					ref FollowableComponent followable) =>
				{
					followable.position = trans.Value;
					followable.rotation = rot.Value;
				}).ScheduleParallel();

			var followableGroup = GetComponentDataFromEntity<FollowableComponent>();
			Entities.WithBurst().WithReadOnly(followableGroup)
				.ForEach(
					(Entity Entities, ref Unity.Transforms.Translation trans, ref Unity.Transforms.Rotation rot,
						ref FollowerComponent follower) =>
					{
						// Followers with no target, or whose target is not followable, keep their
						// transform.
						if (follower.entity == Entity.Null || !followableGroup.HasComponent(follower.entity)) return;
						trans.Value = followableGroup[follower.entity].position + follower.offset;
						rot.Value = followableGroup[follower.entity].rotation;

					}).ScheduleParallel();
		}
	}

}
