/*
 * Keeps a status domain and its ring visual centred on the hero during a level. OnLevelStart
 * creates the visual once, scales its named indicator parts to the domain radius, and instantiates
 * one domain entity from a cached converted prefab; OnUpdate then rewrites the domain component
 * each frame at the hero position. In victory only the visual follows the hero. Entering inventory
 * management or ending the run destroys the visual and the instance, while the converted prefab
 * stays cached so the next level start re-creates both; OnDomainEnemyCountUpdated records how many
 * enemies the domain reports.
 */
using System;
using NORDEVEX;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{


	[CreateAssetMenu(menuName = "Database/Stage/SlowEnemyDomainRoutine")]
	public class HolyRelicDomainRoutine : ItemBehaviorRoutine
	{
		[SerializeField] private GameObject domainPrefab;        // Prefab for entity-based effects
		[SerializeField] private GameObject vfxPrefab;           // Prefab for instantiated VFX
		[SerializeField]private string defaultDescription;
		/// <summary>
		/// Domain radius in world units; the visual parts are scaled by this divided by
		/// vfxPrefabRadius.
		/// </summary>
		[SerializeField] private float domainRadius = 0f;
		
		[Tooltip("Radius of the VFX circle in the prefab")]
		[SerializeField] private float vfxPrefabRadius = 2f;
		[SerializeField] private Vector3 vfxLocalOffset = new Vector3(0, 0.1f, 0);
		[SerializeField] private string[] indicatorParticleNames;
		[SerializeField] private string[] indicatorDecalNames;
		
		/// <summary>
		/// Converted domain prefab, kept across levels and used as the template for currentEntity.
		/// </summary>
		[NonSerialized]private Entity _domainEntity;
		/// <summary>
		/// Live domain instance; Entity.Null means none exists and OnLevelStart should create one.
		/// </summary>
		[NonSerialized]private Entity currentEntity;
		[NonSerialized]private GameObject areaVFX;
		
		[NonSerialized]private int _enemyInDomainCount;
		public int EnemyInDomainCount => _enemyInDomainCount;

		public override bool IsContinuousUpdating => true;
		public override bool IsContinuousUpdatingInVictory => true;

		public override void OnLevelStart(InstancedItem sourceItem)
		{
			// Spawn VFX if assigned
			if (areaVFX == null && vfxPrefab != null)
			{
				areaVFX = UnityEngine.Object.Instantiate(vfxPrefab);
			}

			foreach (var particleName in indicatorParticleNames)
			{
				var particle = areaVFX.transform.Find(particleName);
				if (particle != null)
				{
					// Radius 4 with a prefab radius of 2 scales each named particle child to 2 on
					// every axis.
					particle.transform.localScale = Vector3.one * domainRadius / vfxPrefabRadius;
				}
			}
			
			foreach (var decalName in indicatorDecalNames)
			{
				var decal = areaVFX.transform.Find(decalName);
				if (decal != null)
					decal.transform.localScale = new Vector3(domainRadius / vfxPrefabRadius, domainRadius / vfxPrefabRadius, 1f);
			}
			
			
			// Spawn entity-based effects if assigned
			EntityManager entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
			// Skipping creation when an instance exists keeps a single domain entity alive.
			if (currentEntity == Entity.Null)
			{

				if(_domainEntity == Entity.Null)
				{
					IEntityPropProvider entityPropProvider = CoreLifetimeScope.SharedContainer.Resolve<IEntityPropProvider>();
					_domainEntity = entityPropProvider.ConvertEntity(domainPrefab);
				}
				Entity eZone = entityManager.Instantiate(_domainEntity);
				currentEntity = eZone;
			}
		}

		public override void OnUpdate(ICharacterStatProvider statProvider, ICharacterActor characterActor, InstancedItem instancedItem)
		{

			if (currentEntity != Entity.Null)
			{
				EntityManager entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
				// The whole component is rewritten every update, so position, radius and effect
				// settings always follow the hero's current position and the configured radius.
				entityManager.SetComponentData(currentEntity, new DebuffDomainComponent
				{
					position = statProvider.HeroPosition,
					radius = domainRadius,
					debuffID = StatusEffectID.ConquerorsBlessing_Indicator,
					domainID = DebuffDomainID.ConquerorsBlessing,
					availableEffects = DebuffDomainEffectType.Status
				});
			}

			// Update VFX position if spawned
			if (areaVFX != null)
			{
				areaVFX.transform.position = statProvider.HeroPosition + vfxLocalOffset;
			}
		}

		public override void OnUpdateVictory(ICharacterStatProvider statProvider)
		{
			if (areaVFX != null)
			{
				areaVFX.transform.position = statProvider.HeroPosition+ vfxLocalOffset;
			}
		}

		/// <summary>
		/// Both parts are nulled after destruction so the next OnLevelStart sees they are gone and
		/// recreates them.
		/// </summary>
		private void CleanupVFXAndEntity()
		{
			if (areaVFX != null)
			{
				UnityEngine.Object.Destroy(areaVFX);
				areaVFX = null;
			}
			if (currentEntity != Entity.Null)
			{
				EntityManager entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
				entityManager.DestroyEntity(currentEntity);
				currentEntity = Entity.Null;
			}
		}

		public override void OnInventoryManagementEnter(InstancedItem instancedItem)
		{
			CleanupVFXAndEntity();
		}

		public override void OnRunEnd(InstancedItem instancedItem)
		{
			CleanupVFXAndEntity();
		}

		public override void OnDomainEnemyCountUpdated(ICharacterStatProvider statProvider, DebuffDomainID domainID, int enemyCount)
		{
			if (domainID == DebuffDomainID.ConquerorsBlessing)
			{
				// Counts reported for other domains are ignored.
				_enemyInDomainCount = enemyCount;
			}
		}
		public override string Description()
		{
			isTranslate = true;
			return "";
		}
	}
}
