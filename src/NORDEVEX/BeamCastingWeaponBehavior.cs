/*
 * Fires one main beam and a randomized fan of extra beams per shot. Each beam does a physics cast,
 * then shows a pooled beam, muzzle and impact, and spawns an ECS attack entity stretched to the
 * beam's length. SpawnProjectile queues the main cast on the TaskMasterSystem and fills
 * _beamPositionDatas with extra beams, which Update releases one at a time after their delays.
 * CastLater casts and hands off to SpawnBeam. Setup must run first, since it resolves the task
 * system, entity manager and prototype entity. Update steers each MuzzleData's entity toward the
 * weapon mount, and Shutdown cancels queued casts and clears those entries.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Systems;
using UnityEngine;
using VContainer;
using Unity.Transforms;

namespace NORDEVEX
{
	public class BeamCastingWeaponBehavior : RangedWeaponBehavior
	{
		/// <summary>
		/// A pending cast. A null sourcePos marks an extra beam whose source is read from the
		/// weapon spawn position at cast time, while the main beam carries its source explicitly.
		/// </summary>
		private class BeamPositionData
		{
			public float delayTime;
			public Vector3? sourcePos; // nullable
			public Vector3 targetPos;
			public BeamPositionData(Vector3? sourcePos, Vector3 targetPos, float delayTime = 0f)
			{
				this.sourcePos = sourcePos;
				this.targetPos = targetPos;
				this.delayTime = delayTime;
			}
		}

		/// <summary>
		/// Links one pooled muzzle object to the attack entity it steers when entity following is
		/// on. The entry stays in _muzzleDatas until muzzleDuration runs out.
		/// </summary>
		private class MuzzleData
		{
			public GameObject obj;
			public float muzzleDuration;
			public readonly Vector3 targetPosition;
			public int currentCountUpdateEntity;
			public int countUpdateEntity;
			public float entityDuration;
			public float entityTimer;
			public Entity attackEntity;
			public bool clear;

			public MuzzleData(GameObject obj, float muzzleDuration, Vector3 targetPosition)
			{
				this.obj = obj;
				this.muzzleDuration = muzzleDuration;
				this.targetPosition = targetPosition;
				// Starting at float.MinValue makes entityTimer >= entityDuration true on the first
				// Update, so entries without tracking are marked clear at once.
				entityDuration = float.MinValue;
				attackEntity = Entity.Null;
			}

			public void SetEntityTracking(float entityDuration, Entity attackEntity, int countUpdateEntity)
			{
				this.entityDuration = entityDuration;
				this.attackEntity = attackEntity;
				this.countUpdateEntity = countUpdateEntity;
				// Keeps the muzzle entry alive just past the entity's lifetime, so Update still
				// holds the entry when the entity's time ends. For example, a 0.2 entity duration
				// and a 0.2 muzzle duration give 0.21.
				if (muzzleDuration <= entityDuration)
				{
					muzzleDuration = entityDuration + 0.01f;
				}
			}
		}
		[SerializeField] private float muzzleDuration = 0.5f;
		[SerializeField] private float impactDuration = 0.5f;
		[SerializeField] private float beamDuration = 0.2f;

		[SerializeField] private float castingEntityDefaultLength = 10;

		/// <summary>
		/// Inclusive range for the total beam count per shot, including the main beam. OnValidate
		/// keeps both ends at least 1.
		/// </summary>
		[SerializeField] private Vector2Int amount = new(3, 4);

		[SerializeField] private bool enableDiscardOverlapMuzzle = true;
		/// <summary>
		/// A new muzzle within this squared distance of an existing one replaces it.
		/// </summary>
		[SerializeField, Range(0, 0.25f)] private float distancesqThresholdMuzzle = 0.01f;

		[SerializeField] private float coneAngle = 20;
		[SerializeField, Range(0, 1)] private float scaleWeaponAppearDuration = 1;
		[SerializeField] private float minTargetPosY = 0.3f;

		[SerializeField] private bool boxCast = true;
		[SerializeField] private float3 centerBoxCast = new float3(0.3f, 1, 0.005f);
		[SerializeField] private float3 sizeBoxCast = new float3(0.3f, 1, 0.01f);
		[SerializeField] private bool beamFollowable = true;
		[SerializeField] private bool entityFollowable = true;
		/// <summary>
		/// How many times Update re-aims each tracked attack entity over its lifetime.
		/// </summary>
		[SerializeField] private int countEntityUpdate = 3;
		[SerializeField] private float distanceForward = 0.2f;
		[SerializeField] private float distanceOffsetForward = 0.2f;
		[Inject]
		private IImpactSpawner _impactSpawner;
		[Inject]
		private IEntityPropProvider _entityPropProvider;
		[Inject]
		private ISoundPlayer _soundPlayer;
		
		[SerializeField]
		private BeamController beamPrefab;
		[SerializeField]
		private GameObject muzzlePrefab;
		[SerializeField]
		private AudioBundle attackSfx;
		[SerializeField]
		private GameObject impactPrefab;
		[SerializeField]
		private GameObject castingEntityPrefab;

		[SerializeField]
		private bool useProcAmount;
		[SerializeField]
		private Vector2 timeDelay;
		[SerializeField]
		private bool useTotalAngle;
		[SerializeField]
		private Vector2 angleBw;
		[Range(0, 1), SerializeField]
		float ratioAngleMin;

		private TaskMasterSystem _taskMasterSystem;
		private EntityManager _entityManager;
		private List<BeamPositionData> _beamPositionDatas = new();
		private List<MuzzleData> _muzzleDatas = new();
		private List<Action> _taskMasterCallback = new();
		private Entity attackEntity;
		/// <summary>
		/// Aim or hit point of the latest main beam. Beam start positions subtract an offset along
		/// the horizontal direction toward it.
		/// </summary>
		private Vector3 targetPosOriginal;
		private BoxColliderDynamic _boxColliderDynamic;
		private RangedWeaponControllerBase _rangedWeaponController;
		#region Unity Methods
		void OnValidate()
		{
			amount.x = Mathf.Clamp(amount.x, 1, int.MaxValue);
			amount.y = Mathf.Clamp(amount.y, 1, int.MaxValue);
			// Entity following only runs inside Update's beamFollowable branch, so it is switched
			// off with beam following.
			if (!beamFollowable)
			{
				entityFollowable = false;
			}
		}
		#endregion

		#region OOP Methods
		public override void Setup(StandardRangedWeapon rangedWeapon)
		{
			base.Setup(rangedWeapon);
			_taskMasterSystem = World.DefaultGameObjectInjectionWorld.GetExistingSystem<TaskMasterSystem>();
			_entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
			// A prototype entity converted once; SpawnCastingEntity instantiates a copy of it for
			// every beam.
			attackEntity = _entityPropProvider.ConvertEntity(castingEntityPrefab);
			_boxColliderDynamic = new BoxColliderDynamic();
			_boxColliderDynamic.GetDefaultBoxGeometry(_entityManager, attackEntity, 1f);
			_rangedWeaponController = rangedWeapon.RangedWeaponController;
		}

		public override void Shutdown()
		{
			base.Shutdown();
			// Every queued cast callback is tracked in _taskMasterCallback so none can fire after
			// shutdown.
			_taskMasterCallback.ForEach((callback) =>
			{
				_taskMasterSystem.RemoveUpdateCallback(callback);
			});
			_taskMasterCallback.Clear();
			// Extra beams that have not fired yet are dropped.
			_beamPositionDatas.Clear();
			_muzzleDatas.ForEach((muzzleData) =>
			{
				// An entity not yet cleared is destroyed through a deferred callback. The Exists
				// check covers an entity already gone by the time it runs.
				if (!muzzleData.clear)
				{
					muzzleData.clear = true;
					if (muzzleData.attackEntity != Entity.Null)
					{
						var atkEntity = muzzleData.attackEntity;
						_taskMasterSystem.AddUpdateCallback(() =>
						{
							if (_entityManager.Exists(atkEntity))
							{
								_entityManager.DestroyEntity(atkEntity);
							}
						});
					}
				}
				if (muzzleData.obj != null)
				{
					PoolManager.Release(muzzleData.obj);
					muzzleData.obj = null;
				}
			});
			_muzzleDatas.Clear();
		}
		#endregion

		#region Projectile Methods
		public override void SpawnProjectile(Vector3 sourcePosition, Vector3 targetPosition, bool spawnMuzzle, int projectileIdx)
		{
			// The explicit source makes CastLater treat this as the main beam, which updates
			// targetPosOriginal and snaps to the hit entity.
			var beamPosDataFirst = new BeamPositionData(sourcePosition, targetPosition);
			Action fn = () =>
			{
				CastLater(beamPosDataFirst);
			};
			_taskMasterCallback.Add(fn);
			// The main cast is deferred to the task system, while the extras are only queued and
			// wait for Update.
			_taskMasterSystem.AddUpdateCallback(fn);
			CreateProjectilesSequence(sourcePosition, targetPosition);
		}

		private void CreateProjectilesSequence(Vector3 sourcePosition, Vector3 targetPosition)
		{
			// compute projectiles amount
			int projectilesRemain = UnityEngine.Random.Range(amount.x, amount.y + 1) - 1;
			if (useProcAmount)
			{
				// The stat value replaces the random count; a missing stat gives 1, which leaves
				// no extras.
				projectilesRemain = (int)(InventoryItemData.GetKeyedTieredValue(rangedWeapon.WeaponData.secondaryStats, rangedWeapon.InstancedItem.Rarity, ItemStatID.ProjectilesProcCount, out float procAmountValue) ? procAmountValue : 1f) - 1;
			}
			// With exactly one extra, the first half is 0, the float division for angleStepFirst
			// gives infinity, and Min picks the second step.
			if (projectilesRemain < 1)
			{
				return;
			}

			// compute damage area
			var weaponRange = rangedWeapon.WeaponStatProvider.GetWeaponRange(rangedWeapon.WeaponData, rangedWeapon.InstancedItem.Rarity, rangedWeapon.InstancedItem);
			var forward = math.normalizesafe((targetPosition - sourcePosition).ToFloat3(), math.forward());

			float weaponAppearDuration = rangedWeapon.WeaponShotType.weaponAppearDuration;

			List<float> angles = new(), delayTimers = new();
			int projectilesFirstHalf = projectilesRemain / 2, projectilesSecondHalf = projectilesRemain - projectilesFirstHalf;
			// Splits the cone between the two sides. For example, coneAngle 20 with 3 extras gives
			// halves of 1 and 2, steps of 10 and 5, and angleStep 5.
			float angleStepFirst = coneAngle / (2 * projectilesFirstHalf);
			float angleStepSecond = coneAngle / (2 * projectilesSecondHalf);
			float angleStep = Mathf.Min(angleStepFirst, angleStepSecond);
			if (!useTotalAngle)
			{
				// The step is random here, so the fan's width is no longer bounded by coneAngle.
				angleStep = UnityEngine.Random.Range(angleBw.x, angleBw.y);
			}
			
			// Each angle on a side lands between the previous angle plus this margin and i times
			// the step, so angles grow outward. With step 5 and ratio 0.5, the first falls in
			// [2.5, 5].
			var minAngle = ratioAngleMin * angleStep;
			float lastAngle = 0;
			for (int i = 1; i <= projectilesFirstHalf; ++i)
			{
				var maxAngle = i * angleStep;
				var curAngle = UnityEngine.Random.Range(lastAngle + minAngle, maxAngle);
				lastAngle = curAngle;
				angles.Add(curAngle);
				delayTimers.Add(UnityEngine.Random.Range(timeDelay.x, timeDelay.y));
			}
			float lastAngleSecond = 0;
			// Mirrors the first side with negated angles.
			for (int i = 1; i <= projectilesSecondHalf; ++i)
			{
				var maxAngle = i * angleStep;
				var curAngle = UnityEngine.Random.Range(lastAngleSecond + minAngle, maxAngle);
				lastAngleSecond = curAngle;
				angles.Add(-curAngle);
				delayTimers.Add(UnityEngine.Random.Range(timeDelay.x, timeDelay.y));
			}
			// Random order mixes the sides when firing. Delays stay index-paired, but they were
			// drawn independently anyway.
			RGUtility.Shuffle(URandom.CreateSeeded(), angles);

			float totalDelayTime = delayTimers.Sum();
			// Update only counts down the head of the queue, so delays add up, and the sum is the
			// time until the last extra fires. The ratio squeezes that into the weapon's appear
			// window: a 0.6 sum against a 0.3 window halves every delay, and the cap at 1 never
			// stretches them.
			float ratio = Mathf.Min(1.0f, weaponAppearDuration * rangedWeapon.SequenceTimeScale * scaleWeaponAppearDuration / totalDelayTime);
			for (int i = 0; i < delayTimers.Count; ++i)
			{
				delayTimers[i] *= ratio;
			}

			for(int i = 0; i < angles.Count; ++i)
			{
				var angle = angles[i];
				var delayTime = delayTimers[i];
				// Rotates the aim direction about Y and places the target at full weapon range; Y
				// is then held at no less than minTargetPosY.
				Vector3 targetPos = sourcePosition + Quaternion.Euler(0, angle, 0) * (Vector3)forward * weaponRange;
				targetPos.y = Mathf.Clamp(targetPos.y, minTargetPosY, float.MaxValue);
				
				var beamPos = new BeamPositionData(null, targetPos, delayTime);
				_beamPositionDatas.Add(beamPos);
			}
		}

		/// <summary>
		/// Returns the first entity hit between the two points with its hit position, or
		/// Entity.Null with a zero hitPos. In box mode, both points are flattened to y = 0 and a
		/// box is swept facing the horizontal direction. The created collider is disposed on both
		/// the hit and the miss path.
		/// </summary>
		public Entity Cast(float3 RayFrom, float3 RayTo, out float3 hitPos)
		{
			hitPos = float3.zero;
			var physicsWorldSystem = World.DefaultGameObjectInjectionWorld.GetExistingSystem<BuildPhysicsWorld>();
			var collisionWorld = physicsWorldSystem.PhysicsWorld.CollisionWorld;
			var collisionFilter = new CollisionFilter()
			{
				BelongsTo = 2u,
				CollidesWith = 65u, GroupIndex = 0
			};

			if (!boxCast)
			{
				RaycastInput input = new RaycastInput()
				{
					Start = RayFrom,
					End = RayTo,
					Filter = collisionFilter
				};
				Unity.Physics.RaycastHit hit = new Unity.Physics.RaycastHit();
				if (collisionWorld.CastRay(input, out hit))
				{
					Entity hitEntity = physicsWorldSystem.PhysicsWorld.Bodies[hit.RigidBodyIndex].Entity;
					hitPos = hit.Position;
					return hitEntity;
				}
			}
			else
			{
				RayTo.y = 0;
				RayFrom.y = 0;
				var direction = RayTo - RayFrom;
				direction = math.normalizesafe(direction, math.forward());
				var collider = Unity.Physics.BoxCollider.Create(new BoxGeometry
				{
					BevelRadius = 0,
					Center = centerBoxCast,
					Size = sizeBoxCast,
					Orientation = quaternion.identity
				}, collisionFilter);
				var colliderCastInput = ColliderCachetor.GetColliderCastInput(RayFrom, RayTo, Quaternion.LookRotation(direction, math.up()), collider);
				ColliderCastHit hit = new ColliderCastHit();
				if (collisionWorld.CastCollider(colliderCastInput, out hit))
				{
					Entity hitEntity = physicsWorldSystem.PhysicsWorld.Bodies[hit.RigidBodyIndex].Entity;
					hitPos = hit.Position;
					collider.Dispose();
					return hitEntity;
				}
				collider.Dispose();
			}
			return Entity.Null;
		}

		void Update()
		{
			var dt = Time.deltaTime;
			if (_beamPositionDatas.Count > 0)
			{
				// Only the head entry counts down, so each delay is measured from the previous
				// extra beam's firing.
				var beamPosData = _beamPositionDatas[0];
				beamPosData.delayTime -= dt;
				if (beamPosData.delayTime <= 0)
				{
					Action fn = () =>
					{
						CastLater(beamPosData);
					};
					_taskMasterCallback.Add(fn);
					_taskMasterSystem.AddUpdateCallback(fn);
					_beamPositionDatas.RemoveAt(0);
				}
			}
			// Reverse order keeps RemoveAt(i) from skipping the entry after a removed one.
			for (int i = _muzzleDatas.Count - 1; i >= 0; --i)
			{
				var muzzleData = _muzzleDatas[i];
				muzzleData.muzzleDuration -= dt;
				muzzleData.entityTimer += dt;
				if (beamFollowable && _rangedWeaponController)
				{
					// Same start-offset formula as SpawnBeam, applied to the current mount
					// position, so the muzzle and entity follow the moving weapon.
					var projectileMountingPosition = _rangedWeaponController.ProjectileMountingTransform.position;
					var direction = (muzzleData.targetPosition - projectileMountingPosition);
					direction.y = 0;
					direction = math.normalizesafe(direction.ToFloat3(), math.forward());
					var direction2 = (targetPosOriginal - projectileMountingPosition);
					direction2.y = 0;
					direction2 = math.normalizesafe(direction2.ToFloat3(), math.forward());
					var beamPosition = projectileMountingPosition +
															direction * distanceForward - direction2 * distanceOffsetForward;
					
					if (muzzleData.obj != null)
					{
						muzzleData.obj.transform.position = beamPosition;
					}

					if (entityFollowable)
					{
						if (!muzzleData.clear && muzzleData.attackEntity != Entity.Null &&
						    muzzleData.currentCountUpdateEntity + 1 <= muzzleData.countUpdateEntity)
						{
							var cur = InterpolationKit.Ease(InterporlationEases.linear,
								math.clamp(muzzleData.entityTimer / muzzleData.entityDuration, 0, 1));

							// Spreads updates evenly over the entity lifetime: with 3 updates,
							// thresholds fall at 0.33, 0.66 and 0.99 of elapsed over duration. The
							// 0.99 factor lets the last one fire before the ratio is clamped at 1,
							// and at most one update happens per frame.
							if (cur >= (muzzleData.currentCountUpdateEntity + 1) * 0.99f / muzzleData.countUpdateEntity * 1.0f)
							{
								var bPX = beamPosition;
								var bPX2 = muzzleData.targetPosition;
								bPX.y = 0;
								bPX2.y = 0;
								// Z scale factor relative to the prefab's length. For example, a
								// 15-unit flat distance with a default of 10 gives 1.5.
								var dsCE = Vector3.Distance(bPX, bPX2) / castingEntityDefaultLength;
							
								var directionCE = math.normalizesafe(VectorExtensions.toPinnedY((bPX2 - bPX).ToFloat3()), math.forward());
								_entityManager.SetComponentData(muzzleData.attackEntity, new Translation()
								{
									Value = bPX
								});
								_entityManager.SetComponentData(muzzleData.attackEntity, new Rotation()
								{
									Value = quaternion.LookRotation(directionCE, math.up())
								});
								_boxColliderDynamic.ChangeOneDimensionEntityColliderMany(_entityManager,
									muzzleData.attackEntity, BoxColliderDynamic.Dimension.Z, dsCE);
								muzzleData.currentCountUpdateEntity++;
							}
						}
					}
				}

				// The clear flag makes destruction happen once. Entries without tracking pass this
				// check on their first frame.
				if (muzzleData.entityTimer >= muzzleData.entityDuration)
				{
					if (!muzzleData.clear)
					{
						muzzleData.clear = true;
						if (muzzleData.attackEntity != Entity.Null)
						{
							var atkEntity = muzzleData.attackEntity;
							_taskMasterSystem.AddUpdateCallback(() =>
							{
								if (_entityManager.Exists(atkEntity))
								{
									_entityManager.DestroyEntity(atkEntity);
								}
							});
						}
					}
				}

				// The entry is dropped only after its entity step above has run this frame.
				if (muzzleData.muzzleDuration <= 0)
				{
					if (muzzleData.obj != null)
					{
						PoolManager.Release(muzzleData.obj);
						muzzleData.obj = null;
					}
					_muzzleDatas.RemoveAt(i);
				}
			}
		}
		#endregion

		#region Casting Methods
		/// <summary>
		/// For the main beam, the hit X and Z snap to the hit entity's Translation while the cast's
		/// Y is kept, and the point becomes targetPosOriginal. Extra beams start from the weapon
		/// spawn position, leave targetPosOriginal alone, and are the only ones that request the
		/// attack sound. On a miss, the beam runs to the aim point.
		/// </summary>
		private void CastLater(BeamPositionData beamPositionData)
		{
			Vector3 sourcePosition = beamPositionData.sourcePos ?? rangedWeapon.GetSpawnPosition();
			var targetPosition = beamPositionData.targetPos;
			// cast & spawn beam
			Vector3 sourcePosition2 = sourcePosition, targetPosition2 = targetPosition;
			var hitEntity = Cast(sourcePosition2, targetPosition2, out var hitPos);
			if (hitEntity != Entity.Null)
			{
				if (beamPositionData.sourcePos.HasValue)
				{
					if (_entityManager.Exists(hitEntity) && _entityManager.HasComponent<Translation>(hitEntity))
					{
						var pos = _entityManager.GetComponentData<Translation>(hitEntity).Value;
						hitPos.x = pos.x;
						hitPos.z = pos.z;
					}
				}
				if (beamPositionData.sourcePos.HasValue)
				{
					targetPosOriginal = hitPos.ToVector3();
				}
				SpawnBeam(sourcePosition, hitPos.ToVector3(), !beamPositionData.sourcePos.HasValue);
			}
			else
			{
				if (beamPositionData.sourcePos.HasValue)
				{
					targetPosOriginal = targetPosition;
				}
				SpawnBeam(sourcePosition, targetPosition, !beamPositionData.sourcePos.HasValue);
			}
		}
		#endregion

		#region Spawn Methods
		private void SpawnBeam(Vector3 sourcePosition, Vector3 targetPosition, bool playSfx)
		{
			// pool beam
			var beamObj = PoolManager.GetPool(beamPrefab.gameObject).RetrieveObject(targetPosition);
			
			BeamController beam = beamObj.GetComponent<BeamController>();
			beam.BeamTarget = targetPosition;
			var direction = (targetPosition - sourcePosition);
			direction.y = 0;
			direction = math.normalizesafe(direction.ToFloat3(), math.forward());
			var direction2 = (targetPosOriginal - sourcePosition);
			direction2.y = 0;
			direction2 = math.normalizesafe(direction2.ToFloat3(), math.forward());
			// Shifts the start forward toward this target and back along the main beam's
			// direction. For the main beam, the two directions match, so with the default 0.2 for
			// both distances the offsets cancel and the beam starts at the source.
			var beamPosition = sourcePosition + direction * distanceForward - direction2 * distanceOffsetForward;
			beam.transform.position = beamPosition;
			beam.StartBeam(_rangedWeaponController, beamFollowable, distanceForward, targetPosOriginal, distanceOffsetForward);
			// Tweens from 0 to BeamDuration over BeamDuration seconds, refreshing the width and
			// fade curves each step; the beam returns to its pool on completion.
			var tween = DOTween.To(() =>
			{
				return 0f;
			}, (x) =>
			{
				beam.ElapsedTime = x;
				beam.UpdateBeam();
			}, beam.BeamDuration, beam.BeamDuration).OnComplete(() =>
			{
				PoolManager.GetPool(beamPrefab.gameObject).ReleaseObject(beamObj);
			});

			// pool muzzle
			var muzzleData = SpawnMuzzle(beamPosition, targetPosition);

			// pool impact
			SpawnBeamImpact(beamPosition, targetPosition);

			// spawn attack entity
			SpawnCastingEntity(beamPosition, targetPosition, muzzleData);
			
			if (playSfx && attackSfx != null)
			{
				_soundPlayer.PlayThrottledSFXSound(attackSfx);
			}
		}

		/// <summary>
		/// Places a copy of the prototype at the flattened start and faces it toward the target.
		/// Its collider is stretched along Z by the flat distance over castingEntityDefaultLength,
		/// and within 1% of the default length the resize is skipped.
		/// </summary>
		private void SpawnCastingEntity(Vector3 sourcePosition, Vector3 beamTargetPos, MuzzleData muzzleData)
		{
			var forward = (beamTargetPos - sourcePosition).ToPinnedY();
			var directionController = forward.normalized;
			var attackEntity2 = _entityManager.Instantiate(attackEntity);
			sourcePosition.y = 0;
			beamTargetPos.y = 0;
			var ds = Vector3.Distance(sourcePosition, beamTargetPos) / castingEntityDefaultLength;
			_entityManager.SetComponentData(attackEntity2, new Translation()
			{
				Value = sourcePosition
			});
			_entityManager.SetComponentData(attackEntity2, new Rotation()
			{
				Value = quaternion.LookRotation(directionController.ToFloat3(), math.up())
			});
			if (Mathf.Abs(ds - 1.0f) > 0.01f)
			{
				_boxColliderDynamic.ChangeOneDimensionEntityColliderMany(_entityManager,
					attackEntity2, BoxColliderDynamic.Dimension.Z, ds);
			}

			// adding entity attack component
			var attackComponent = rangedWeapon.CreateAttackComponent();
			attackComponent.impactType = ImpactType.Contact;
			attackComponent.alwayPassthrough = false;
			// A following entity sweeps along with the weapon, so it gets a large passthrough
			// count; a fixed one stops after one hit.
			attackComponent.passthroughCount = entityFollowable ?  10000 : 1;
			attackComponent.manually = true;
			attackComponent.multihit = false;
			attackComponent.forceOrigin = sourcePosition.ToFloat3();
			PostprocessBehaviorAttackComponent(ref attackComponent);
			_entityManager.SetComponentData(attackEntity2, attackComponent);
			// beam được vẽ từ nguyên cái đoạn đó, nếu dài ra mà ko tracking entity thì gây ảo giác ngầu + ko hit target
			_entityManager.SetComponentData(attackEntity2, new LifeTimeComponent()
			{
				lifetime = beamDuration,
				totalLifetime = beamDuration,
				keepAlive = entityFollowable
			});
			// Only following entities are handed to the muzzle entry, whose timer in Update
			// re-aims them and later destroys them.
			if (entityFollowable)
			{
				muzzleData.SetEntityTracking(beamDuration, attackEntity2, countEntityUpdate);
			}
		}
		/// <summary>
		/// When discarding is on, any live muzzle within the threshold is released. Without entity
		/// following its entry is removed; with following, the entry stays so its entity is still
		/// steered and destroyed. A new entry is always added and returned.
		/// </summary>
		private MuzzleData SpawnMuzzle(Vector3 sourcePosition, Vector3 targetPosition)
		{
			if (enableDiscardOverlapMuzzle)
			{
				for (int i = _muzzleDatas.Count - 1; i >= 0; --i)
				{
					var muzzleData = _muzzleDatas[i];
					if (muzzleData.obj != null &&
					    math.distancesq(muzzleData.obj.transform.position.ToFloat3(), sourcePosition.ToFloat3()) <
					    distancesqThresholdMuzzle)
					{
						PoolManager.Release(muzzleData.obj);
						muzzleData.obj = null;
						if (!entityFollowable)
						{
							_muzzleDatas.RemoveAt(i);
						}
					}
				}
			}

			Quaternion lookRotation =
				Quaternion.LookRotation((targetPosition - sourcePosition).ToPinnedY().normalized);
			var muzzleData2 = new MuzzleData(PoolManager.GetPool(muzzlePrefab).RetrieveObject(sourcePosition, lookRotation),
				muzzleDuration, targetPosition);
			_muzzleDatas.Add(muzzleData2);
			return muzzleData2;
		}
		/// <summary>
		/// The impact faces along the flat beam direction at the target and returns to its pool
		/// after impactDuration.
		/// </summary>
		private void SpawnBeamImpact(Vector3 sourcePosition, Vector3 targetPosition)
		{
			Quaternion lookRotation =
				Quaternion.LookRotation((targetPosition - sourcePosition).ToPinnedY().normalized);
			var impactObj = PoolManager.GetPool(impactPrefab).RetrieveObject(targetPosition, lookRotation);
			DelayedPoolManager.Instance.AddToPoolLater(impactObj, impactDuration);
		}
		#endregion
	}
}
