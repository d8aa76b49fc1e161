/*
 * Runs a chain of explosions while the hero dashes, each with damage, pooled visual effect, sound,
 * a damaging caster entity and optionally a ground crack entity. OnDashing decides from dash
 * progress when the next link in the chain fires and calls SpawnExplosion, which scales later
 * links up through the chain multipliers. spawnedExplosionCount is shared state: it counts links
 * within the current dash, drives the chain scaling and the shrink-over-time factor, and OnDashEnd
 * resets it. OnLevelStart must build the ground crack entity list before any crack can spawn,
 * OnUpdate releases particle systems whose time has run out, and OnRunEnd or OnDisable release
 * them all and drop the cached entities.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.AddressableAssets;
using VContainer;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/Stage/DashExplosionRoutine")]
	public class DashExplosionRoutine : ItemBehaviorRoutine
	{
		public float explosionBaseDamage = 1f;
		public PowerUpStatID explosionDamageFirstStat;
		public float explosionDamageFirstStatScale = 1f;
		public PowerUpStatID explosionDamageSecondStat;
		public float explosionDamageSecondStatScale = 1f;
		/// <summary>
		/// Lifetime in seconds given to each damaging caster entity, separate from how long the
		/// visual lasts.
		/// </summary>
		public float lifeTime = 0.2f;
		public float vfxDuration = 2f;
		public PowerUpStatID explosionRadiusStat;
		/// <summary>
		/// Visual radius is explosionRadiusFXBase plus the radius stat times this scale; the same
		/// radius also shrinks the level bound the explosion is clamped into.
		/// </summary>
		public float explosionRadiusFXScale = 0.05f;
		public float explosionRadiusFXBase = 0.5f;
		/// <summary>
		/// Scale for the cylinder collider of the caster entity, built the same way as the visual
		/// radius but with its own base and multiplier.
		/// </summary>
		public float castingEntityScaleStatMultiplier = 0.05f;
		public float castingEntityScaleBase = 0.5f;

		[Header("Dash explosion FX and caster")]
		public float explosionFxOffsetForward = 0f;

		public AudioBundle explosionSfx;

		[SerializeField]
		private GameObject explosionVFX;

		[SerializeField]
		private GameObject castingEntityPrefab;

		[Header("Dash explosion chain")]
		public float explosionChainDmgScale = 0.25f;
		/// <summary>
		/// Per-link multipliers: link n (counting from 0) gets damage times (1 + n *
		/// explosionChainDmgScale) and radius growth times (1 + n * explosionChainRadiusScale), so
		/// with 0.25 the second link deals 1.25 times the stat part of the damage.
		/// </summary>
		public float explosionChainRadiusScale = 0.25f;
		/// <summary>
		/// Number of explosions per dash; values of 1 or less put the single trigger point at the
		/// start of the dash.
		/// </summary>
		public int explosionCount = 2;

		[NonSerialized]
		private Entity _castingEntity;

		[NonSerialized]
		private List<ExplosionVFXData> spawnedExplosions = new List<ExplosionVFXData>();

		[NonSerialized]
		private int spawnedExplosionCount;

		[Header("Ground Crack")]
		public bool isScaleOverTime;
		public float groundCrackScaleBase = 1f;
		public float groundCrackStatScaleMultiplier = 0.01f;
		public float groundCrackPinY;
		public float crackLifeTime = 1f;
		[SerializeField]
		private float crackLifeTimeOnGround = 2f;
		[SerializeField]
		private float crackGroundFrameCount = 30f;
		public float groundCrackOffsetForward = 0f;
		[SerializeField]
		[ColorUsage(showAlpha: true, hdr: true)]
		public Color colorBase;
		[SerializeField]
		private List<CustomObjectCrack> listPrefabs;
		/// <summary>
		/// Converted crack entities, index-aligned with listPrefabs because OnLevelStart adds one
		/// per prefab in list order.
		/// </summary>
		private List<Entity> _listEntities;
		private Entity groundCrackEntity;
		/// <summary>
		/// Static, so one collider helper is shared by every instance of this routine.
		/// </summary>
		private static ColliderCachetor _colliderCachetor = new ColliderCachetor();

		public override bool IsContinuousUpdating => true;

		[Serializable]
		public class CustomObjectCrack
		{
			public AssetReference prefabRef;
			public EntityPropID propID;
		}

		public struct ExplosionVFXData
		{
			public ParticleSystem explosionSystem;
			public float expireTime;
		}

		/// <summary>
		/// Releases only effects whose expireTime has passed; called every update so effects live
		/// about vfxDuration seconds.
		/// </summary>
		private void ReturnSpawnedExplosionToPool()
		{
			for (int num = 0; num < spawnedExplosions.Count; num++)
			{
				if (Time.time >= spawnedExplosions[num].expireTime)
				{
					spawnedExplosions[num].explosionSystem.Stop();
					PoolManager.Release(spawnedExplosions[num].explosionSystem.gameObject);
					spawnedExplosions.RemoveAt(num);
					// Stepping back after RemoveAt keeps the element that shifted into this slot
					// from being skipped.
					num--;
				}
			}
		}

		/// <summary>
		/// Stops and releases every tracked effect regardless of expiry, then empties the list so
		/// nothing is released twice.
		/// </summary>
		private void ForceReturnExplosionToPool()
		{
			for (int i = 0; i < spawnedExplosions.Count; i++)
			{
				spawnedExplosions[i].explosionSystem.Stop();
				PoolManager.Release(spawnedExplosions[i].explosionSystem.gameObject);
			}
			spawnedExplosions.Clear();
		}

		/// <summary>
		/// scaleDmg and scaleRange are the extra fractions for this link, zero for the first
		/// explosion of a dash.
		/// </summary>
		private void SpawnExplosion(ICharacterStatProvider statProvider, int itemStackCount, float scaleDmg, float scaleRange)
		{
			// Stat part of the damage: (10 * 1 + 4 * 0.5) * 2 stacks * (1 + 0.25) = 30 for the
			// second link with those stats and scales.
			float num = (statProvider.CharacterStat.GetStatByID(explosionDamageFirstStat) * explosionDamageFirstStatScale + statProvider.CharacterStat.GetStatByID(explosionDamageSecondStat) * explosionDamageSecondStatScale) * (float)itemStackCount * (1f + scaleDmg);
			float statByID = statProvider.CharacterStat.GetStatByID(explosionRadiusStat);
			
			// Negative stat totals are floored at 0, so damage never drops below
			// explosionBaseDamage; the example gives 1 + 30 = 31.
			num = explosionBaseDamage + Mathf.Max(num, 0f);

			// With isScaleOverTime the size factor falls linearly from 1 at the first link toward
			// 0.5 at explosionCount, e.g. 1 then 0.75 for two links; otherwise it stays 1.
			float num2 = (isScaleOverTime ? math.remap(0f, explosionCount, 1f, 0.5f, spawnedExplosionCount) : 1f);
			// A radius stat of 20 with base 0.5 and scale 0.05 gives 0.5 + 20 * 0.05 = 1.5 for the
			// first link.
			float num3 = explosionRadiusFXBase + statByID * explosionRadiusFXScale * (1f + scaleRange);
			float num4 = castingEntityScaleBase + statByID * castingEntityScaleStatMultiplier * (1f + scaleRange);
			Vector3 vector = statProvider.HeroPosition;
			float3 appliedForward = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>().GetTargetForward() * 5f * Time.deltaTime;
			// The extra 180 degree yaw flips local +Z to point against the hero's target forward,
			// so the local -Z offset below moves the point forward.
			Quaternion quaternion = Quaternion.LookRotation(appliedForward, Vector3.up) * Quaternion.Euler(0f, 180f, 0f);
			if (explosionFxOffsetForward != 0f)
			{
				// Moves the explosion point explosionFxOffsetForward units ahead of the hero along
				// the target forward.
				vector = math.transform(new float4x4(quaternion, vector), new float3(0f, 0f, -explosionFxOffsetForward));
			}
			float4 levelLayoutRect = CoreLifetimeScope.SharedContainer.Resolve<ILevelLayoutProvider>().GetLevelLayoutRect();
			// The layout rect is read as origin xy and size zw; the bound is shrunk on every side
			// by the visual radius minus a 0.5 margin.
			LevelLayoutBound lb = new LevelLayoutBound
			{
				min = levelLayoutRect.xy + num3 - 0.5f,
				max = levelLayoutRect.xy + levelLayoutRect.zw - num3 + 0.5f
			};
			if (!lb.Contains(vector))
			{
				// Points outside the shrunk bound are pulled back inside it before the visual and
				// the damage entity are placed.
				vector = lb.Clamp(vector);
			}
			GameObject gameObject = PoolManager.GetPool(explosionVFX).RetrieveObject(vector, Quaternion.identity);
			ParticleSystem explosionSystem = gameObject.GetComponent<ParticleSystem>();
			// Visual scale combines stat radius and the shrink-over-time factor, e.g. 1.5 * 0.75 =
			// 1.125.
			gameObject.transform.localScale = Vector3.one * num3 * num2;
			explosionSystem.Play();
			// Tracking the expiry here is what lets OnUpdate return the effect to the pool later.
			spawnedExplosions.Add(new ExplosionVFXData
			{
				explosionSystem = explosionSystem,
				expireTime = Time.time + vfxDuration
			});
			if (explosionSfx != null)
			{
				CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>().PlayThrottledSFXSound(explosionSfx);
			}
			IEntityPropProvider entityPropProvider = CoreLifetimeScope.SharedContainer.Resolve<IEntityPropProvider>();
			EntityManager entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
			if (_castingEntity == Entity.Null)
			{
				_castingEntity = entityPropProvider.ConvertManagedEntity(castingEntityPrefab);
			}
			// A crack spawns only when crack prefabs are configured; the random index picks both
			// the entity and its prop ID from lists built in the same order.
			if (listPrefabs != null && listPrefabs.Count > 0)
			{
				int index = UnityEngine.Random.Range(0, listPrefabs.Count);
				groundCrackEntity = _listEntities[index];
				EntityPropID propID = listPrefabs[index].propID;
				float scaleBase = groundCrackScaleBase + statByID * groundCrackStatScaleMultiplier * (1f + scaleRange);
				// The crack starts at the hero position, not at the offset and clamped explosion
				// point, and applies its own offset and clamp.
				SpawnGroundCrack(statProvider.HeroPosition, propID, entityManager, scaleBase, num2, appliedForward, levelLayoutRect);
			}
			Entity entity = entityManager.Instantiate(_castingEntity);
			AttackComponent component = new AttackComponent
			{
				weapon = ItemID.Unknown,
				itemInstanceID = 0,
				impactType = ImpactType.Worst,
				alwayPassthrough = true,
				passthroughCount = 0,
				manually = true
			};
			// Damage is set after the initializer; force 10 pushes away from the clamped explosion
			// point.
			component.damage = num;
			component.force = 10f;
			component.forceOrigin = vector;
			entityManager.SetComponentData(entity, component);
			entityManager.SetComponentData(entity, new Translation
			{
				Value = vector
			});
			entityManager.SetComponentData(entity, new LifeTimeComponent
			{
				lifetime = lifeTime,
				totalLifetime = lifeTime,
				keepAlive = false
			});
			// The collider size comes from num4, independent of the visual scale.
			_colliderCachetor.UpdateCylinderCollider(entityManager, entity, num4);
		}

		public override void OnDashing(ICharacterStatProvider statProvider, float dashProgress, int itemStackCount)
		{
			// Trigger points are spread evenly over dash progress: with 3 links they are 0, 0.5
			// and 1; with 2 links, 0 and 1.
			float num = ((explosionCount <= 1) ? 0f : (1f / (float)(explosionCount - 1) * (float)spawnedExplosionCount));
			// At most one link fires per call, so several thresholds crossed in one frame fire on
			// consecutive calls.
			if (spawnedExplosionCount < explosionCount && dashProgress >= num)
			{
				SpawnExplosion(statProvider, itemStackCount, explosionChainDmgScale * (float)spawnedExplosionCount, explosionChainRadiusScale * (float)spawnedExplosionCount);
				spawnedExplosionCount++;
			}
		}

		public override void OnDashEnd(ICharacterStatProvider statProvider)
		{
			// Resetting here starts the next dash from the first link with no chain bonus.
			spawnedExplosionCount = 0;
		}

		public override void OnLevelStart(InstancedItem sourceItem)
		{
			// The crack entity list is built only once while it is empty; OnRunEnd clears it so
			// the next level start rebuilds it.
			if (_listEntities == null || _listEntities.Count == 0)
			{
				if (_listEntities == null)
				{
					_listEntities = new List<Entity>();
				}
				foreach (CustomObjectCrack listPrefab in listPrefabs)
				{
					IEntityPropProvider entityPropProvider = CoreLifetimeScope.SharedContainer.Resolve<IEntityPropProvider>();
					GameObject obj = DataManager.Instance.AssetService.LoadTemporarily(listPrefab.prefabRef);
					_listEntities.Add(entityPropProvider.ConvertManagedEntity(obj));
				}
			}
		}

		public override void OnRunEnd(InstancedItem sourceItem)
		{
			ForceReturnExplosionToPool();
			// Clearing the caches makes the next explosion convert the caster prefab again.
			_castingEntity = Entity.Null;
			groundCrackEntity = Entity.Null;
			_listEntities?.Clear();
		}

		public override void OnUpdate(ICharacterStatProvider statProvider, ICharacterActor characterActor, InstancedItem instancedItem)
		{
			ReturnSpawnedExplosionToPool();
		}

		public override string Description()
		{
			// The result is a format string whose {0}, {1} and {2} receive the translated names of
			// the two damage stats and the radius stat.
			isTranslate = true;
			string iInfo = TranslationUtil.GetTermTranslationSafe("BEHAVIOR_DashExplosion");
			var j = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(explosionDamageFirstStat.ToString()));
			var ex = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(explosionDamageSecondStat.ToString()));
			var thig = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(explosionRadiusStat.ToString()));
			return string.Format(iInfo, j, ex, thig);
		}

		private void OnDisable()
		{
			ForceReturnExplosionToPool();
		}

		private void SpawnGroundCrack(Vector3 pos, EntityPropID propID, EntityManager em, float scaleBase, float sizeOverTime, float3 heroDir, float4 levelLayoutRect)
		{
			// Nothing spawns unless a crack entity is selected and it carries both the frame
			// control and albedo color components written below.
			if (!(groundCrackEntity == Entity.Null) && em.HasComponent<FrameControlComponent>(groundCrackEntity) && em.HasComponent<AlbedoColorComponent>(groundCrackEntity))
			{
				Entity entity = em.Instantiate(groundCrackEntity);
				// Called with useMapColor false, so the configured colorBase is used.
				Color color = GetColorTexture(useMapColor: false);
				float4 value = new float4(color.r, color.g, color.b, color.a);
				float num = scaleBase * sizeOverTime;
				float3 @float = pos;
				// The pin height shrinks with the size factor along with the scale.
				@float.y = groundCrackPinY * sizeOverTime;
				Quaternion quaternion = Quaternion.LookRotation(heroDir, Vector3.up) * Quaternion.Euler(0f, 180f, 0f);
				if (groundCrackOffsetForward != 0f)
				{
					@float = math.transform(new float4x4(quaternion, @float), new float3(0f, 0f, -groundCrackOffsetForward));
				}
				// Same bound as the explosion, but shrunk by the crack scale instead of the visual
				// radius.
				LevelLayoutBound lb = new LevelLayoutBound
				{
					min = levelLayoutRect.xy + num - 0.5f,
					max = levelLayoutRect.xy + levelLayoutRect.zw - num + 0.5f
				};
				if (!lb.Contains(@float))
				{
					@float = lb.Clamp(@float);
				}
				FrameControlComponent componentData = em.GetComponentData<FrameControlComponent>(entity);
				// Playback speed makes crackGroundFrameCount frames at 60 per second last
				// crackLifeTimeOnGround seconds: 30 / 60 / 2 = 0.25; a zero duration falls back to
				// speed 1.
				componentData.trackSpeeds.y = ((crackLifeTimeOnGround != 0f) ? (crackGroundFrameCount / 60f / crackLifeTimeOnGround) : 1f);
				em.SetComponentData(entity, new AlbedoColorComponent
				{
					Value = value
				});
				em.SetComponentData(entity, new Translation
				{
					Value = @float
				});
				em.SetComponentData(entity, new Rotation
				{
					Value = quaternion
				});
				em.SetComponentData(entity, new NonUniformScale
				{
					Value = num
				});
				// The lifetime component also receives the scale and color, with changeColor set
				// and forceClean on.
				em.SetComponentData(entity, new LifeTimeComponent
				{
					lifetime = crackLifeTime,
					totalLifetime = crackLifeTime,
					forceClean = true,
					scale = num,
					color = value,
					changeColor = true
				});
				// The frame control data was read before the other writes and is written back last
				// with the new track speed.
				em.SetComponentData(entity, componentData);
			}
		}

		/// <summary>
		/// useMapColor true returns the default (all-zero) color instead of colorBase.
		/// </summary>
		private Color GetColorTexture(bool useMapColor)
		{
			if (useMapColor)
			{
				return default(Color);
			}
			return colorBase;
		}
	}
}
