using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/TrapData")]
	public class TrapData : ScriptableObject, ISerializationCallbackReceiver
	{
  		[Header("General")]
		public TrapID trapID;
		public Vector2 damageToHero;
		public Vector2 damageToEnemy;
		public List<TrapDamageByDiff> multiplierByDiffs;
		public float radiusOfHeroDamage;
		public float areaOfEnemyDamage;
		public float cooldown;
		public float actionTime;
		public bool randomTimeStart;
		public float randomTime;
		public float posYOffsetWhenSpawn;
		public float rotationSpeed;
		public bool inverseSpeed;
		public float defaultScale;
		public float2 posYRemap;
		public float radius;
		public TrapActivationType activationType;
		public TrapShape shape;
		public float range;
		public bool hasSound;
		public GameSoundID soundID;
		
		[Header("Child Rotation Config")]
		public StreamAnimationType easingType;
		public float2 additionalDuration;
		public int2 angle;
		public float height;
		public float speed;
		[Space]
		public GameObject castingAttackPlayerPrefab;
		public GameObject castingAttackEnemyPrefab;

		[Space]
		public bool hasBlock;
		public GameObject trapBlockPrefab;

		[Space]
		public bool hasMuzzle;
		[FormerlySerializedAs("muzzle")]
		public GameObject muzzlePrefab;

		[Space]
		public bool hasIndicator;
		[FormerlySerializedAs("indicator")]
		public GameObject indicatorPrefab;
		public float fadeInDuration;
		public float fadeOutDuration;
		public float targetDuration;
		public float indicatorRadius;
		public float indicatorRange;
		public float indicatorDefaultScale;
		public float indicatorHeightConfig;
		
		[Space]
		public bool hasAdditionalPf;
		public float durationBonusPf;
		public int countBonusPf;

		public List<FallingObjectInfo> fallingObjects;
		/// <summary>
		/// Runs whenever Unity serializes the asset. In the editor it schedules a resize of the enemy
		/// attack prefab to areaOfEnemyDamage / defaultScale; for example 6 / 2 gives a scale of
		/// (3,3,3). A zero defaultScale skips this to avoid dividing by zero.
		/// </summary>
		public void OnBeforeSerialize()
		{
#if UNITY_EDITOR
			UnityEditor.EditorApplication.delayCall += () =>
			{
			if (this == null || castingAttackEnemyPrefab == null) return;
			if (defaultScale != 0f)
			{
				Vector3 scaleValue = Vector3.one * (areaOfEnemyDamage / defaultScale);
				var currentValue = castingAttackEnemyPrefab.transform.localScale;
				// Writes only when the value differs, so the prefab is not touched on every save.
				if (scaleValue != currentValue)
				{
					castingAttackEnemyPrefab.transform.localScale = scaleValue;
				}
			}
			};
#endif
		}

		public void OnAfterDeserialize()
		{
		}
	}
	
	[System.Serializable]
	public class TrapDamageByDiff
	{
		public DifficultyID diffID;
		public float value;
	}
}
