/*
 * Gives a melee weapon a charged state that switches on once a dynamic character stat reaches
 * burstDamageOnTakeDamageCount. Update first switches off the particle systems under the weapon's
 * attack transform and its mounting slot. It then polls the stat each frame and, the first time
 * the threshold is met, turns those particles on. While charged, OnBeginAttack applies the
 * configured trail pattern, PostProcessAttackComponent adds status-effect proc data and
 * PlayCustomAttackSound picks the fire sound. All of these share takeDamagedCount, which is
 * refreshed by Update and at the start of each attack.
 */
using UnityEngine;
using VContainer;
using Unity.Entities;

namespace NORDEVEX
{
    public class PunisherBehavior : MeleeWeaponBehavior
    {
        [SerializeField] private int burstDamageOnTakeDamageCount = 5;
        [SerializeField] private DynamicStatID dynamicStatID;
        [SerializeField] private TrailPattern trailPattern;
        [SerializeField] private PowerUpStatID secondaryStatID;
        [SerializeField] private float secondaryValue;
        [SerializeField] private ProcConfiguration procConfiguration;
        [SerializeField] private ImpactType impactType;

        [SerializeField] private AudioBundle audioBundleFire;
        [SerializeField] private AudioBundle audioBundle;

        [Inject] protected IWeaponStatProvider _statProvider;

        /// <summary>
        /// Last value read from the dynamic stat, truncated to int and compared against
        /// burstDamageOnTakeDamageCount throughout.
        /// </summary>
        private int takeDamagedCount;
        /// <summary>
        /// Lets the particle switch-on in Update happen only once per Setup.
        /// </summary>
        private bool canActiveParticleSystem;
        private bool onUpdate;
        /// <summary>
        /// These two flags are set once the matching switch-off has run, so Update performs it only
        /// once.
        /// </summary>
        private bool resetStateAttack;
        private bool resetStateMount;

        private ICharacterStatProvider _charStatProvider;
        private CachedSlashAttack cachedSlashAttackParam;
        private StandardMeleeWeapon _meleeWeapon;

        public override void Setup(ItemPlayerBase weaponPlayer)
        {
            base.Setup(weaponPlayer);

            if (weaponPlayer is StandardMeleeWeapon)
            {
                _meleeWeapon = weaponPlayer as StandardMeleeWeapon;
            }
            else
            {
                Debug.LogWarning("Invalid player");
            }

            // Resolved from the shared container rather than injected; Update returns early while
            // it is null.
            _charStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            // The slash parameters are cached once here and reused by every OnBeginAttack.
            cachedSlashAttackParam = _meleeWeapon.CachedSlashAttackParam();
            takeDamagedCount = 0;
            canActiveParticleSystem = true;
            onUpdate = true;
            resetStateAttack = false;
            resetStateMount = false;
        }

        private void Update()
        {
            if (!onUpdate)
                return;

            // ActiveParticleSystemAttackTrans returns without setting the flag while the attack
            // transform is null, so this retries each frame until the transform exists.
            if (!resetStateAttack)
                ActiveParticleSystemAttackTrans(false);

            if (!resetStateMount)
                ActiveParticleSystemMounting(false, false);

            // Polling stops once the threshold is reached; after that, only OnBeginAttack
            // refreshes the count.
            if (takeDamagedCount < burstDamageOnTakeDamageCount)
            {
                if (_charStatProvider == null)
                    return;
                takeDamagedCount = (int)_charStatProvider.SolveDynamicStat(dynamicStatID);
            }

            // With the default threshold of 5, the stat might read 3, then 4, then 5; on that last
            // frame both particle groups are enabled and set to play on awake.
            if (canActiveParticleSystem && takeDamagedCount >= burstDamageOnTakeDamageCount)
            {
                canActiveParticleSystem = false;
                ActiveParticleSystemAttackTrans(awake: true, active: true);
                ActiveParticleSystemMounting(awake: true, active: true);
            }
        }

        public override void Shutdown()
        {
            base.Shutdown();
            canActiveParticleSystem = false;
            onUpdate = false;
        }

        public override void OnBeginAttack()
        {
            // Re-read at each attack start so that the trail, proc and sound choices match the
            // current stat.
            takeDamagedCount = (int)_charStatProvider.SolveDynamicStat(dynamicStatID);

            // Below the threshold the trail falls back to TrailPattern value 1.
            int trailPatternCached = takeDamagedCount >= burstDamageOnTakeDamageCount ? (int)trailPattern : 1;

            CurveConfiguration curveConfiguration = cachedSlashAttackParam.curveConfigurationCached;
            VectorStream3 slashCurve = cachedSlashAttackParam.slashCurveCached;
            VectorStream3 slashLookAtCurve = cachedSlashAttackParam.slashLookAtCurveCached;
            TimingProfile timingProfile = cachedSlashAttackParam.timingProfileCached;
            SlashMirrorMode slashMirrorMode = cachedSlashAttackParam.slashMirrorCached;
            TrailPattern recoveryTrailPattern = ((TrailPattern)trailPatternCached);
            // Reapplies the cached slash with only the recovery trail pattern changed.
            _meleeWeapon.SetSlashCurve(curveConfiguration, slashCurve, slashLookAtCurve, timingProfile, slashMirrorMode, recoveryTrailPattern);
        }

        private void ActiveParticleSystemAttackTrans(bool awake, bool active = false)
        {
            if (_meleeWeapon.AttackTransform == null)
                return;

            // Only children of the first child of the attack transform are touched, and only those
            // carrying a ParticleSystem are switched.
            Transform mainChild = _meleeWeapon.AttackTransform.GetChild(0);
            for (int i = 0; i < mainChild.childCount; i++)
            {
                ParticleSystem particleSystem = mainChild.GetChild(i).GetComponent<ParticleSystem>();
                Transform currentTrans = mainChild.GetChild(i);
                if (particleSystem != null)
                {
                    var main = particleSystem.main;
                    main.playOnAwake = awake;
                    currentTrans.gameObject.SetActive(active);
                }
            }

            if (active == false)
                resetStateAttack = true;
        }

        private void ActiveParticleSystemMounting(bool awake, bool active)
        {
            Transform mountingTrans = _statProvider.GetMountingSlot(_meleeWeapon.InstancedItem)
                                                       .ItemTransform.transform;

            Transform mainChild = mountingTrans.GetChild(0);
            if (mainChild == null)
                return;

            // Here the container itself is toggled, and its children only have playOnAwake
            // changed.
            mainChild.gameObject.SetActive(active);
            for (int i = 0; i < mainChild.childCount; i++)
            {
                ParticleSystem particleSystem = mainChild.GetChild(i).GetComponent<ParticleSystem>();
                if (particleSystem != null)
                {
                    var main = particleSystem.main;
                    main.playOnAwake = awake;
                }
            }

            if (active == false)
                resetStateMount = true;
        }

        public override void PostProcessAttackComponent(ref AttackComponent attackComponent)
        {
            // Uncharged attacks get no proc data and keep their impact type.
            if (takeDamagedCount < burstDamageOnTakeDamageCount)
                return;

            ProcConfiguration(ref attackComponent);
        }

        private void ProcConfiguration(ref AttackComponent attackComponent)
        {
            // A missing stat gives a base proc value of 1.
            var procChance = InventoryItemData.GetKeyedTieredValue(_meleeWeapon.WeaponData.secondaryStats, _meleeWeapon.InstancedItem.Rarity, ItemStatID.SecondaryDamageProcChance, out var value0) ? value0 : 1f;
            // Proc data is built only for a status-effect proc with at least one preset value;
            // impactType is applied below either way.
            if (procConfiguration.useStatusEffectProc && procConfiguration.usePresetProcValues &&
                (procConfiguration.procValues.Count > 0))
            {
                attackComponent.hasProc = true;

                var soilsProcChance = 0f;
                var foundSoilPowerup = false;
                if (_meleeWeapon.InstancedItem.DynamicPowerUps != null)
                {
                    // Takes the first dynamic power-up whose affected item is PutridSoils and
                    // whose source is BurnyBottle; its resolver value divides life steal below.
                    foreach (var powerup in _meleeWeapon.InstancedItem.DynamicPowerUps)
                    {
                        var affectedItem = powerup.affectedInstancedItem;
                        var sourceItem = powerup.sourceInstancedItem;

                        if (affectedItem != null && sourceItem != null)
                        {
                            if (affectedItem.ItemData.ItemID == ItemID.PutridSoils &&
                                sourceItem.ItemData.ItemID == ItemID.BurnyBottle)
                            {
                                soilsProcChance = powerup.dynamicPowerUpResolver.value;
                                foundSoilPowerup = true;
                                break;
                            }
                        }
                    }
                }

                // The value sums three terms. With procChance 1, Recovery 10 over secondaryValue
                // 5, and LifeSteal 6 over a soil value of 3, it is 1 + 2 + 2 = 5. The chance comes
                // from the first preset only.
                attackComponent.procData = new ProcData
                {
                    statusEffectID = procConfiguration.statusEffectID,
                    chance = procConfiguration.procValues[0].chance,
                    duration = InventoryItemData.GetKeyedTieredValue(_meleeWeapon.WeaponData.secondaryStats, _meleeWeapon.InstancedItem.Rarity, ItemStatID.PowerFistDuration, out var value1) ? value1 : 0f,
                    value = procChance + GetDamagedOnRegen() + (foundSoilPowerup ? GetDamagedOnLifeSteal(soilsProcChance) : 0.0f)
                };
            }

            attackComponent.impactType = impactType;
        }

        public override void PlayCustomAttackSound(ISoundPlayer soundPlayer)
        {
            var sfxBundle = takeDamagedCount >= burstDamageOnTakeDamageCount ? audioBundleFire : audioBundle;
            if (sfxBundle != null)
            {
                soundPlayer.PlayThrottledSFXSound(sfxBundle);
            }
        }

        private float GetDamagedOnRegen()
        {
            return _charStatProvider.Recovery/secondaryValue;
        }

        private float GetDamagedOnLifeSteal(float value)
        {
            // A power-up value of zero yields 0 instead of dividing by zero.
            if (value == 0.0f)
            {
                return 0.0f;
            }
            return _charStatProvider.LifeSteal / value;
        }
    }
}
