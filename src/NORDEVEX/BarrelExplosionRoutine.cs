/*
 * Makes chests spawned during a level into exploding wooden barrels and writes the tooltip text
 * for that behaviour. OnLevelStart subscribes SetBarrelHp to the chest spawner's spawn event once.
 * OnLevelEnd and OnRunEnd unsubscribe it, and the private flag keeps the two balanced. For each
 * spawned chest entity, SetBarrelHp rewrites its breakable component: it sets the hit points and
 * the barrel type, and builds bomb-scatter parameters from a bomb count driven by the Luck stat
 * and from damages that scale with level. Description and DescriptionInGame show the same numbers
 * for the tooltip, and each lazily resolves its services and the tooltip style manifest.
 */
using UnityEngine;
using NORDEVEX;
using NORDEVEX.UI;
using VContainer;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/BarrelExplosionRoutine")]
    public class BarrelExplosionRoutine : ItemBehaviorRoutine
    {
        [SerializeField] private float barrelHp = 1;
        [SerializeField] private float luckToBombCountMultiplier = 0.1f;
        [SerializeField] private int baseBombCount = 2;
        [SerializeField] private int maxExtraBombCount = 5;
        [SerializeField] private float damageMultiplier = 5;
        [SerializeField] private float heroDamageReductionPercentage = 50;

        public string defaultDescription;
        
        /// <summary>
        /// Excluded from serialization, so the flag is not written into the asset. It guards
        /// against subscribing SetBarrelHp twice, and against unsubscribing when nothing was
        /// subscribed.
        /// </summary>
        [System.NonSerialized]
        private bool _chestSpawnListenerRegistered;

        public override void OnLevelStart(InstancedItem sourceItem)
        {
            if (!_chestSpawnListenerRegistered)
            {
                var chestSpawner = VContainer.IObjectResolverExtensions.Resolve<IChestSpawner>(CoreLifetimeScope.SharedContainer);
                chestSpawner.OnChestSpawned += SetBarrelHp;
                _chestSpawnListenerRegistered = true;
            }
        }

        private void UnregisterChestSpawnListener()
        {
            if (_chestSpawnListenerRegistered)
            {
                var chestSpawner = VContainer.IObjectResolverExtensions.Resolve<IChestSpawner>(CoreLifetimeScope.SharedContainer);
                chestSpawner.OnChestSpawned -= SetBarrelHp;
                _chestSpawnListenerRegistered = false;
            }
        }

        public override void OnLevelEnd(InstancedItem a)
        {
            UnregisterChestSpawnListener();
        }

        public override void OnRunEnd(InstancedItem sourceItem)
        {
            UnregisterChestSpawnListener();
        }

        /// <summary>
        /// Reads the component, changes it, then writes it back with SetComponentData, because
        /// GetComponentData returns a value. Without that last write the entity keeps its old
        /// values.
        /// </summary>
        void SetBarrelHp(Unity.Entities.Entity entity)
        {
            var eManager = Unity.Entities.World.DefaultGameObjectInjectionWorld.EntityManager;
            var statProvider = VContainer.IObjectResolverExtensions.Resolve<ICharacterStatProvider>(CoreLifetimeScope.SharedContainer);

            var breakableComp = eManager.GetComponentData<BreakablePropComponent>(entity);
            breakableComp.hp = barrelHp;
            breakableComp.type = BreakableEntityType.ItemBarrelWood;
            // Luck adds bombs in steps, capped at maxExtraBombCount. With a multiplier of 0.1 and
            // a cap of 5: Luck 23 gives floor(2.3)=2, so 2+2=4 bombs. Luck 80 gives 8, clamped to
            // 5, so 7 bombs. Negative Luck clamps to 0, which leaves the base 2.
            int explosionCount = Mathf.Clamp(Mathf.FloorToInt(luckToBombCountMultiplier * statProvider.Luck), 0, maxExtraBombCount) + baseBombCount;
            var levelSpawner = VContainer.IObjectResolverExtensions.Resolve<ILevelSpawner>(CoreLifetimeScope.SharedContainer);
            var gameStateProvider = VContainer.IObjectResolverExtensions.Resolve<IGameStateProvider>(CoreLifetimeScope.SharedContainer);
            // The difficulty's enemy health modifier scales only the level term, not damageBase.
            // With base 0, multiplier 5, level 2 and modifier 0.5: 5*3*1.5 = 22.5.
            var explosionDamage = damageBase + damageMultiplier * (levelSpawner.CurrentLevelData.level + 1) * (1 + gameStateProvider.CurrentDifficultyModifier.enemyHealthModifier); 
            // Damage to the hero when it triggers the barrel. It ignores difficulty and is cut by
            // the reduction percentage, clamped to 0–100. With the numbers above and 50%: 15*0.5 =
            // 7.5.
            var triggerDamage = (damageBase + damageMultiplier * (levelSpawner.CurrentLevelData.level + 1)) * (1 - Mathf.Clamp(heroDamageReductionPercentage, 0, 100) / 100f);
            BombScatterParameterBuilder.Build(explosionCount, explosionDamage, triggerDamage, ref breakableComp.parameters); 
            eManager.SetComponentData(entity, breakableComp);
        }
        
        [SerializeField] private float damageBase;

        private NORDEVEX.UI.UITooltipStyleManifest _tooltipStyle;
        private ICharacterStatProvider _statProvider;
        private ILevelSpawner _levelSpawner;
        private IGameStateProvider _gameStateProvider;
        public override string Description()
        {
            isTranslate = true;
            // 延迟获取ICharacterStatProvider
            _statProvider ??= VContainer.IObjectResolverExtensions.Resolve<ICharacterStatProvider>(CoreLifetimeScope.SharedContainer);
            if (_statProvider == null) return "";
            // 延迟加载
            if (_tooltipStyle == null)
            {
                _tooltipStyle = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            }
            if (_tooltipStyle == null) return "";
           // Repeats the bomb-count formula from SetBarrelHp with the current Luck, so the tooltip
           // shows the count a barrel would get now.
           int a = Mathf.Clamp(Mathf.FloorToInt(luckToBombCountMultiplier * _statProvider.Luck), 0, maxExtraBombCount) + baseBombCount;
            Color colorNegative = _tooltipStyle.colorPanelTextStatValueNegative;
            Color colorTextStatValue = _tooltipStyle.colorTextStatValue;
            Color colorTextStatBonus = _tooltipStyle.colorTextStatBonus;
            var isCondition = a > baseBombCount;
            var defaultValue = $"<color=#{(global::RGUtility.ColorToHex(colorTextStatValue))}>{baseBombCount}</color>";
            // When Luck adds no bombs, only the base count is shown. Otherwise the text shows the
            // current count, then " | ", then the base count in the plain value colour.
            string baseValue = baseBombCount == a ? defaultValue: $"<color=#{(global::RGUtility.ColorToHex(isCondition ? colorNegative:colorTextStatBonus))}>{a}</color> | {defaultValue}";
            var luckValue = TranslationUtil.GetTermTranslationSafe(global::I2TermsUtility.GetPowerup(PowerUpStatID.Luck.ToString()));
            // The Luck needed per extra bomb. A multiplier of 0.1 shows as 10.
            var luckUnit = 1/luckToBombCountMultiplier;
            // The placeholders are: {0} the bomb count, {1} the cap on extra bombs, {2} a fixed 1
            // bomb per step, {3} the Luck per step with the translated stat name, and {4} the hero
            // damage reduction.
            var text = TranslationUtil.GetTermTranslationSafe("BEHAVIOR_BarrelExplosion",defaultDescription).Replace("{0}", baseValue).Replace("{1}", $"{maxExtraBombCount:F0}").Replace("{2}", $"{1:F0}").Replace("{3}", $"{luckUnit} {luckValue}").Replace("{4}", $"{heroDamageReductionPercentage}%");
            return text;
        }
        
        public override string DescriptionInGame()
        {
            _levelSpawner ??= VContainer.IObjectResolverExtensions.Resolve<ILevelSpawner>(CoreLifetimeScope.SharedContainer);
            if (_levelSpawner == null) return "";
            _gameStateProvider ??= VContainer.IObjectResolverExtensions.Resolve<IGameStateProvider>(CoreLifetimeScope.SharedContainer);
            if (_gameStateProvider == null) return "";
            // 延迟加载
            if (_tooltipStyle == null)
            {
                _tooltipStyle = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            }
            if (_tooltipStyle == null) return "";
            var text = TranslationUtil.GetTermTranslationSafe("BEHAVIOR_BarrelExplosion_InGame");
            // A translated term that starts with "[" is treated as unusable, and no in-game text
            // is shown.
            if (text.StartsWith("[")) return "";
            // Same formulas as SetBarrelHp, but with level + 2 instead of level + 1, and floored
            // to whole numbers for display.
            var explosionDamage = Mathf.FloorToInt(damageBase + damageMultiplier * (_levelSpawner.CurrentLevelData.level + 2) * (1 + _gameStateProvider.CurrentDifficultyModifier.enemyHealthModifier));
            var triggerDamage = Mathf.FloorToInt((damageBase + damageMultiplier * (_levelSpawner.CurrentLevelData.level + 2)) * (1 - Mathf.Clamp(heroDamageReductionPercentage, 0, 100)/100f));
            // The trigger damage ({0}) is in the negative colour, or in the plain value colour
            // when it floors to 0. The explosion damage ({1}) follows the same rule with the bonus
            // colour.
            var failStr =$"<color=#{(global::RGUtility.ColorToHex(triggerDamage == 0? _tooltipStyle.colorTextStatValue: _tooltipStyle.colorPanelTextStatValueNegative))}>{triggerDamage}</color>";
            var successStr = $"<color=#{(global::RGUtility.ColorToHex(explosionDamage == 0? _tooltipStyle.colorTextStatValue: _tooltipStyle.colorTextStatBonus))}>{explosionDamage}</color>";
            text = text.Replace("{0}", failStr).Replace("{1}", successStr);
            return text;
        }
    }
}
