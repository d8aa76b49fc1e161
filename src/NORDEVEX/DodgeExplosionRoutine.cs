/*
 * On each dodge, spawns a short-lived explosion visual at the hero and a damaging caster entity at
 * the same spot. Damage comes either from melee power or from a chosen power-up stat; the caster
 * prefab is converted once and cached until OnDisable clears it. Description picks a translation
 * term that depends on whether and how the damage scales with the stat.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/Stage/DodgeExplosionRoutine")]
	public class DodgeExplosionRoutine : ItemBehaviorRoutine
	{
		public float lifeTime = 0.2f;

		public float damageBase;

		public float damageScale;

		public bool scaleWithPowerUpStat;

		public PowerUpStatID powerUpStatID;

		[SerializeField]
		private GameObject explosionVFX;

		[SerializeField]
		private GameObject castingEntityPrefab;

		/// <summary>
		/// Converted caster prefab, created lazily on the first dodge and reused for later
		/// instances.
		/// </summary>
		private Entity _castingEntity;

		public override void OnDodge(ICharacterStatProvider statProvider, ICharacterActor characterActor, InstancedItem instancedItem)
		{
			Vector3 position = statProvider.HeroPosition;
			GameObject gameObject = GameObject.Instantiate(explosionVFX, null);
			gameObject.transform.position = position;
			// The visual is a plain instance, not pooled, and is destroyed after 2 seconds.
			GameObject.Destroy(gameObject, 2f);
			// Default damage path: damageBase plus melee power times damageScale.
			float damage = damageBase + statProvider.CharacterStat.meleePower * damageScale;
			if (scaleWithPowerUpStat)
			{
				// Stat path replaces the melee result; negative stat values count as 0, so base 5,
				// scale 0.5 and stat 20 give 5 + 20 * 0.5 = 15.
				damage = damageBase + Mathf.Max(0f, statProvider.CharacterStat.GetStatByID(powerUpStatID)) * damageScale;
			}
			EntityManager entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
			if (_castingEntity == Entity.Null)
			{
				IEntityPropProvider entityPropProvider = CoreLifetimeScope.SharedContainer.Resolve<IEntityPropProvider>();
				_castingEntity = entityPropProvider.ConvertEntity(castingEntityPrefab);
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
			// The attack hits with force 10 pushing away from the hero position and passes through
			// targets.
			component.damage = damage;
			component.force = 10f;
			component.forceOrigin = position;
			entityManager.SetComponentData(entity, component);
			entityManager.SetComponentData(entity, new Translation
			{
				Value = position
			});
			// The caster entity lasts lifeTime seconds and is not kept alive.
			entityManager.SetComponentData(entity, new LifeTimeComponent
			{
				lifetime = lifeTime,
				totalLifetime = lifeTime,
				keepAlive = false
			});
		}

		public override string Description()
		{
			isTranslate = true;
			if (scaleWithPowerUpStat)
			{
				// Scales above 1 on the stat path have no description term and return fixed
				// placeholder text.
				if (damageScale > 1f)
				{
					return "[Not have Description]";
				}
				if (damageScale == 1f)
				{
					// A scale of exactly 1 uses the term that puts the translated stat name into
					// {0}.
					string bInfo = "BEHAVIOR_DodgeExplosion_PowerUpStat_Equal";
					string powerupName = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(powerUpStatID.ToString()));
					return TranslationUtil.GetTermTranslationSafe(bInfo).Replace("{0}", powerupName);
				}
			}
			// Reached when not scaling with the stat or when the scale is below 1.
			return TranslationUtil.GetTermTranslationSafe("BEHAVIOR_DodgeExplosion");
		}

		private void OnDisable()
		{
			Debug.Log("DodgeExplosionRoutine OnDisable");
			// Clearing the cache makes the next dodge convert the caster prefab again.
			_castingEntity = Entity.Null;
		}
	}
}
