/*
 * Resolver that contributes no stat and instead pays gold. At level start it grants value times
 * the item's price to the character. Its in-game tooltip adds up that payout over every other
 * inventory item that carries an ItemGoldYielder power-up. The inventory manager is resolved
 * lazily from the shared container.
 */
using NORDEVEX.UI;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    [CreateAssetMenuAttribute(menuName = "Database/Resolver/ItemGoldYielder")]
    public class ItemGoldYielder : DynamicPowerUpResolver
    {
        public override bool IsDescriptionInGame => true;
        /// <summary>
        /// Cached on the first tooltip request and stays null until GetDescriptionInGame runs.
        /// </summary>
        private IInventoryManager _inventoryManager;

        public override float Resolve(
            ICharacterStatProvider statProvider,
            IHeroMovementProvider moveProvider,
            InstancedItem affectedInstancedItem,
            InstancedItem sourceInstancedItem)
        {
            return 0;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            return "";
        }

        public override string GetDescriptionInGame(InstancedItem instancedItem)
        {
            if (instancedItem == null)
                return "";
            if (_inventoryManager == null)
                _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();

            var tooltipStyleManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (tooltipStyleManifest == null)
            {
                return "";
            }
            var allInstancedItems = _inventoryManager.AllInstancedItems();
           
            var gold = 0;
            foreach (var item in allInstancedItems)
            {
                // The item being described is skipped, so only other gold yielders are counted.
                if (item == instancedItem)
                {
                    continue;
                }
                if(item.DynamicPowerUps != null && item.DynamicPowerUps.Count > 0)
                {
                    foreach (var powerup in item.DynamicPowerUps)
                    {
                        if(powerup.dynamicPowerUpResolver is ItemGoldYielder)
                        {
                            // Uses this asset's value with each other item's price, truncated per
                            // power-up. With value 0.1 and a price of 25 this adds 2, and an item
                            // with two yielder power-ups counts twice.
                            gold+=(int)(value*item.Price);
                        }
                    }
                }
            }
            Color color = gold > 0 ? tooltipStyleManifest.colorTextStatBonus : tooltipStyleManifest.colorTextStatValue;
            return $"<color=#{RGUtility.ColorToHex(color)}>{gold}</color>";
        }

        /// <summary>
        /// 在关卡开始时给金币
        /// </summary>
        /// <param name="instancedItem"></param>
        public override void OnLevelStart(InstancedItem instancedItem)
        {
            // The int cast truncates, so 0.1 times a price of 25 grants 2 gold. instancedItem must
            // be non-null here.
            var gold = value * instancedItem.Price;
            CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>().AddGold((int)gold);
        }
    }
}
