/*
 * A melee weapon behavior whose speed, damage and blade placement depend on the hero. Attack speed
 * gets the item's AttackSpeedRating only while the hero moves. Damage gets DamageReduction only
 * while the hero stands still. Both write the bonus onto the instanced item just before asking the
 * stat provider. HandlePositionAttack clamps the reach toward the attack point into rangeAttack.
 * UpdateWeaponTransOnCurve then uses it to push the blade out along the cached slash curve and to
 * scale the trail. Setup supplies _meleeWeapon and the cached slash parameters the curve update
 * reads.
 */
using Unity.Mathematics;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class DualSickleBehavior : MeleeWeaponBehavior
    {
        [SerializeField] private float weaponLenght;
        [SerializeField] private float rotationWeaponAxisZ = 90f;
        [SerializeField] private float defaultTrailScale = 2f;
        [SerializeField] private float trailScale = 1f;
        [SerializeField] private float minRadius = 1f;
        [SerializeField] private float maxRaius = 3f;

        private StandardMeleeWeapon _meleeWeapon;
        private CachedSlashAttack cachedSlashAttackParam;
        private Transform _attackTrans;
        private float rangeAttack;
        [VContainer.Inject] IHeroMovementProvider _movementProvider;
        [VContainer.Inject] protected IHeroPositionProvider _heroPositionProvider;


        public override float CustomCooldown()
        {
            ItemRarity insRarity = weapon.InstancedItem.Rarity;
            var instancedItem = weapon.InstancedItem;

            // When moving, the AttackSpeedRating value is truncated to int (12.8 becomes 12). When
            // stationary, or when the stat is absent, the bonus is 0.
            if (!_movementProvider.IsStationary)
            {
                if (InventoryItemData.GetKeyedTieredValue(weapon.WeaponData.secondaryStats,
                    insRarity, ItemStatID.AttackSpeedRating, out float coolDownBonus))
                {
                    instancedItem.AttackSpeedBonus = (int) coolDownBonus;
                }
                else
                {
                    instancedItem.AttackSpeedBonus = 0;
                }
            }
            else
            {
                instancedItem.AttackSpeedBonus = 0;
            }


            return weapon.WeaponStatProvider.GetWeaponAttackSpeed(weapon.WeaponData,
                insRarity, instancedItem);
        }

        public override void OnBeginAttack()
        {
            _attackTrans = null;
            // Captured per attack. UpdateWeaponTransOnCurve only moves the blade and sets the
            // trail pose while this is non-null.
            _attackTrans = _meleeWeapon.AttackTransform;
        }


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

            // The slash curves and pivot are cached once here and sampled on every curve update.
            cachedSlashAttackParam = _meleeWeapon.CachedSlashAttackParam();
        }

        public override void PostProcessAttackComponent(ref AttackComponent attackComponent)
        {
            float damage = CalcDamage();
            attackComponent.damage = damage;
        }

        private float CalcDamage()
        {
            ItemRarity insRarity = weapon.InstancedItem.Rarity;

            var instancedItem = weapon.InstancedItem;

            // The opposite of CustomCooldown: damage reduction applies only while stationary, and
            // the value is truncated to int.
            if (_movementProvider.IsStationary)
            {
                if (InventoryItemData.GetKeyedTieredValue(weapon.WeaponData.secondaryStats,
                    insRarity, ItemStatID.DamageReduction, out float damageReduction))
                {
                    instancedItem.DamageReduced = (int) damageReduction;
                }
                else
                {
                    instancedItem.DamageReduced = 0;
                }
            }
            else
            {
                instancedItem.DamageReduced = 0;
            }


            return weapon.WeaponStatProvider.GetWeaponDamage(weapon.WeaponData,
                insRarity, instancedItem);
        }

        public override bool UseProcBehavior()
        {
            return true;
        }

        public override Vector3 HandlePositionAttack(Vector3 position)
        {
            // Always returns the hero's position. The passed position only feeds the reach clamp.
            Vector3 targetPos = _heroPositionProvider.TargetPosition3;
            CalcRangeAttack(position);
            return targetPos;
        }

        public override void UpdateWeaponTransOnCurve(float x, Quaternion slashRot,
            ref WeaponTrailInfo trailInfo)
        {
            // Example: trailScale 1, rangeAttack 2, weaponLenght 0.5 and defaultTrailScale 2 give
            // a trail scale of 1.25.
            trailInfo.scale = trailScale * (rangeAttack + weaponLenght) / defaultTrailScale;
            float3 attackTrans = cachedSlashAttackParam.slashCurveCached.Sample(x);
            Vector3 pos = _heroPositionProvider.TargetPosition3;

            // Curve samples are local. This matrix places them at the hero plus the pivot offset,
            // rotated by slashRot, with no scaling.
            Matrix4x4 m = Matrix4x4.TRS(
                pos + cachedSlashAttackParam.curveConfigurationCached.pivotTranslation,
                slashRot, Vector3.one
            );

            Vector3 attack =
                m.MultiplyPoint3x4(
                    attackTrans);

            float3 target = cachedSlashAttackParam.slashLookAtCurveCached.Sample(x);
            Vector3 currentPos =
                m.MultiplyPoint3x4(target);

            // A look-at sample 0.05 away gives the up direction. Near the end (x ≥ 0.95) it
            // samples behind instead and swaps the subtraction. Either way dirTarget points back
            // along the curve, and the sample stays inside it.
            float t1 = 0.05f;
            float xp = x >= 0.95f ? x - t1 : x + t1;

            float3 target1 =
                cachedSlashAttackParam.slashLookAtCurveCached.Sample(xp);
            Vector3 dir =
                m.MultiplyPoint3x4(target1);
            Vector3 dirTarget = x >= 0.95f ? dir - currentPos : currentPos - dir;

            // Forward runs from the look-at point to the blade point and up is dirTarget. The
            // weapon is then rolled about its own Z by rotationWeaponAxisZ.
            Quaternion weaponRot = Quaternion.LookRotation(attack - currentPos, dirTarget)
                                   * Quaternion.Euler(0f, 0f, rotationWeaponAxisZ);
            if (_attackTrans != null)
            {
                // The blade is pushed along its own forward by the clamped reach. The trail stays
                // anchored at the hero position, not at the blade.
                _attackTrans.position =
                    attack + _meleeWeapon.FollowTranslation + weaponRot * Vector3.forward *
                    rangeAttack;
                trailInfo.position = pos;
                _attackTrans.rotation = weaponRot;
                trailInfo.rotation = weaponRot;
            }
        }


        /// <summary>
        /// Example: distance 5 with a max range of 4 gives 4. Subtracting weaponLenght 0.5 gives
        /// 3.5, which is clamped to maxRaius 3. A distance of 1 gives 0.5, which is raised to
        /// minRadius 1.
        /// </summary>
        private void CalcRangeAttack(Vector3 targetPos)
        {
            Vector3 pos = _heroPositionProvider.TargetPosition3;

            Vector3 attack = targetPos;
            float maxRange = _meleeWeapon.WeaponStatProvider.GetWeaponRange(
                _meleeWeapon.WeaponData, _meleeWeapon.InstancedItem.Rarity,
                _meleeWeapon.InstancedItem);

            float dis = Vector3.Distance(attack, pos);

            rangeAttack = dis < maxRange ? dis : maxRange;

            rangeAttack -= weaponLenght;
            if (rangeAttack < minRadius)
            {
                rangeAttack = minRadius;
            }
            
            if (rangeAttack > maxRaius)
            {
                rangeAttack = maxRaius;
            }
        }
    }
}
