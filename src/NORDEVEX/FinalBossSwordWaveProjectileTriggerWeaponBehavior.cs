/*
 * Makes a boss melee attack fire a sword-wave projectile on each attack trigger. The projectile
 * moves in a straight line for a fixed time and is then destroyed. Each spawn creates the prefab,
 * attaches a damage collider component, and starts a DOTween used only as a timer whose update
 * callback moves the projectile every frame. Spawned objects and their tweens are kept in two
 * lists, so DestroyAllSwordWave can stop and remove everything still in flight. Only that method
 * empties the lists.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class FinalBossSwordWaveProjectileTriggerWeaponBehavior : MeleeWeaponBehavior
    {
        [Header("Projectile")] 
        [SerializeField] private float projectileDuration = 2f;
        [SerializeField] private float speed = 24f;
        [SerializeField] private GameObject projectilePrefab;
        [SerializeField] private bool enablePinYPosition;
        [SerializeField] private float pinYPosition = 1f;
        
        private float _damage;
        private BossData_SO _bossData;

        private List<GameObject> _swordsWave = new();
        private List<Tween> _tween = new();
        
        private IGameStateProvider _gameStateProvider;

        public float Damage
        {
            set => _damage = value;
        }

        public BossData_SO BossData
        {
            set => _bossData = value;
        }

        public float Duration
        {
            get => projectileDuration;
            set => projectileDuration = value;
        }
        
        public float Speed
        {
            // The update callback reads this field every frame, so changing Speed also affects
            // waves already in flight. Duration only applies to waves spawned later.
            get => speed;
            set => speed = value;
        }

        public override void AttackTrigger(AttackTrigger trigger, AttackTriggerData triggerData)
        {
            SpawnProjectile(triggerData);
        }

        private void SpawnProjectile(AttackTriggerData triggerData)
        {
            // When pinning is on, the wave travels at a fixed height instead of the attack
            // position's height.
            var spawnPosition = new Vector3(
                triggerData.attackPosition.x, 
                enablePinYPosition ? pinYPosition : triggerData.attackPosition.y, 
                triggerData.attackPosition.z);

            var projectile = Instantiate(projectilePrefab);
            projectile.transform.position = spawnPosition;
            projectile.transform.rotation = triggerData.slashRotation;
            _swordsWave.Add(projectile);
            
            FinalBossCheckWeaponCollider compTrigger = projectile.AddComponent<FinalBossCheckWeaponCollider>();
            compTrigger.Damage = _damage;

            if (_bossData is FinalBossData config)
            {
                _gameStateProvider ??= CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
                var difficulty = _gameStateProvider.CurrentDifficultyModifier.difficultyID;
                // Difficulty scaling multiplies the base damage, so 100 with a skill2 scaling of
                // 0.5 gives 150. For other boss data the unscaled damage set above stays.
                compTrigger.Damage = _damage * 
                                     (1 + config.GetSkillConfigByDifficult(difficulty).skillDamageScaling.skill2);
            }

            // The tweened value is thrown away; the tween only supplies the duration and the
            // per-frame callbacks. The travel distance is speed times duration times the length of
            // attackDirection, so 24 × 2 gives 48 for a unit direction.
            var tween = DOTween.To(() => 0f, value => value = 0f, 1f, projectileDuration)
                .OnUpdate(() =>
                {
                    // This check handles a projectile destroyed elsewhere, since Unity's
                    // overloaded null check treats destroyed objects as null.
                    if (projectile != null)
                    {
                        projectile.transform.position += triggerData.attackDirection * (speed * Time.deltaTime);
                    }
                })
                .OnComplete(() =>
                {
                    if (projectile != null)
                    {
                        Destroy(projectile);
                    }
                });
            _tween.Add(tween);
        }

        public void DestroyAllSwordWave()
        {
            // Tweens are killed before their objects are destroyed, so no update or completion
            // callback runs on them afterward.
            if (_tween.Count > 0)
            {
                for (int i = 0; i < _tween.Count; i++)
                {
                    if (_tween[i] != null) _tween[i].Kill();
                }
                _tween.Clear();
            }
            
            if (_swordsWave.Count > 0)
            {
                for (int i = _swordsWave.Count - 1; i >= 0; i--)
                {
                    // Entries already destroyed by their completion callback count as null and are
                    // skipped.
                    if (_swordsWave[i] == null) continue;
                    Destroy(_swordsWave[i]);
                }
                _swordsWave.Clear();
            }
        }
    }
}
