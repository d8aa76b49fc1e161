/*
 * Tests the item layer directly, with no scene or script: tiered stat lookup, price, grid
 * rotation, power-up merging, combination rules, debuff timing and the tooltip text an item
 * produces. Item data comes from the shipped InventoryItemManifest through the two helpers below.
 * The tooltip and debuff checks build their own TooltipBuilder or DebuffManager and assert on what
 * it exposes. Tests that read item assets call Host.Reset first. Terms registers only the
 * localization terms a test's text needs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using I2.Loc;
using NORDEVEX;
using NORDEVEX.UI;
using UnityEngine;
using Xunit;

public class ItemTests
{
    /// <summary>
    /// Loads the manifest again on every access. Weapon casts whatever GetItem returns, so an id
    /// whose data is not InventoryWeaponData throws InvalidCastException.
    /// </summary>
    static InventoryItemManifest Items => Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest");
    static InventoryWeaponData Weapon(ItemID id) => (InventoryWeaponData)Items.GetItem(id);

    // Terms of one language for the tooltips under test.
    static void Terms(params (string term, string text)[] terms)
    {
        // Each call adds one more source holding a single English language, so each term's
        // Languages array has one entry, at index 0, to match it.
        var source = new LanguageSourceData();
        source.mLanguages.Add(new LanguageData { Name = "English", Code = "en" });
        foreach (var (term, text) in terms) source.mTerms.Add(new TermData { Term = term, Languages = new[] { text } });
        LocalizationManager.AddSource(source);
    }

    [Fact]
    public void ItemTooltipShowsTieredStatWithItsBonusTheConverterTextAndTheButtonsAnOwnedItemOffers()
    {
        Host.Reset();
        Terms(("PowerUp_Converter", "{0} per {1}"), ("PowerUpStat_Damage", "Damage"), ("PowerUpStat_Luck", "Luck"));
        var style = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
        var swordData = Weapon(ItemID.Sword1);
        var sword = new InstancedItem(swordData, ItemRarity.Tier3);
        var builder = new TooltipBuilder(style, null);
        builder.AddItem(sword, false);
        // The sword's base crit chance of 10% at Tier3 is shown in white, and the 0.02 power-up on
        // CritChance is appended in green as (+2%).
        TooltipBuilder.AppendDetailedStatLine("Crit", StatDisplayMode.Chance, builder, swordData.critChance, sword,
            new List<ItemPowerUp> { new ItemPowerUp { itemStatID = ItemStatID.CritChance, value = 0.02f } }, ItemStatID.CritChance, true, null, WeaponStatType.None);
        // The sword has a bounces value and no power-ups, but the call adds no line: Assert.Single
        // below holds only the Crit line.
        TooltipBuilder.AppendDetailedStatLine("Bounces", StatDisplayMode.Float, builder, swordData.bounces, sword, new List<ItemPowerUp>(),
            ItemStatID.CritChance, true, null, WeaponStatType.None);

        Assert.Equal("Crit <color=#FFFFFF>10%</color> <color=#33CC33>(+2%)</color>", Assert.Single(builder.Lines).left);
        // AddItem re-derives the buttons for each item it is given. An owned weapon offers Sell
        // and Upgrade; the potion that follows leaves only Sell.
        Assert.Equal(new[] { TooltipBuilder.ContextButton.Sell, TooltipBuilder.ContextButton.Upgrade }, builder.ListButtons);
        builder.AddItem(new InstancedItem(Items.GetItem(ItemID.PotionHealth)), false);
        Assert.Equal(new[] { TooltipBuilder.ContextButton.Sell }, builder.ListButtons);

        // The description is built from the "{0} per {1}" converter term and the stat names
        // registered above: the green bonus comes first, then the white per-amount and the Luck
        // stat.
        var text = Items.GetItem(ItemID.Ring_1).nativeResolvers[0].GetDescription(PowerUpStatID.Damage);
        Assert.StartsWith("<color=#33CC33>+1", text);
        Assert.EndsWith("Damage per <color=#FFFFFF>5</color> Luck", text);
    }

    [Fact]
    public void DebuffsTickDownAndTheSlowLiftsAsTheyExpire()
    {
        var debuffs = new DebuffManager();
        // The timeline runs as follows. With the Root (2 s) and the MoveSpeed bonus of 20 (1 s),
        // the slow reads 0.3. After 1 s the bonus is gone and the Root's 0.5 is left. At 2 s the
        // Root expires as well and the slow reads 0.
        debuffs.AddDebuff(DebuffID.Root, 2f);
        debuffs.AddPowerupBonus(new Powerup { powerupStatID = PowerUpStatID.MoveSpeed, value = 20 }, 1f);
        Assert.Equal(0.3f, debuffs.SpeedMod, 4);

        debuffs.Update(1f);
        Assert.Equal(0f, debuffs.GetPowerupBonus(PowerUpStatID.MoveSpeed));
        Assert.Equal(0.5f, debuffs.SpeedMod, 4);

        debuffs.Update(1f);
        Assert.Equal(0f, debuffs.SpeedMod);
    }

    [Fact]
    public void TheStrongestSlowWinsReapplyingRestartsItsTimerAndACooldownDebuffEndsWhenItsItemIsReady()
    {
        var debuffs = new DebuffManager();
        // SpiderWeb (1 s) and Root (3 s) overlap, and the 0.65 of the stronger slow is the one
        // reported. Reapplying SpiderWeb for 5 s restarts its timer. At 3 s the Root has ended but
        // SpiderWeb has 2 s left, so the slow still reads 0.65. It reaches 0 only at 5 s.
        debuffs.AddDebuff(DebuffID.SpiderWeb, 1f);
        debuffs.AddDebuff(DebuffID.Root, 3f);
        Assert.Equal(0.65f, debuffs.SpeedMod, 4);
        debuffs.AddDebuff(DebuffID.SpiderWeb, 5f);
        debuffs.Update(3f);
        Assert.Equal(0.65f, debuffs.SpeedMod, 4);
        debuffs.Update(2f);
        Assert.Equal(0f, debuffs.SpeedMod);

        Host.Reset();
        var shield = new InstancedItem(Weapon(ItemID.Shield1));
        // The -5 Armor stays in force while the shield reports NotReady and is removed on the
        // first update that reports Ready.
        debuffs.AddDebuffDuringCooldown(new Powerup { powerupStatID = PowerUpStatID.Armor, value = -5 }, 10f, shield);
        debuffs.UpdateDebuffDuringCooldowns(shield, ItemPlayStatus.NotReady);
        Assert.Equal(-5f, debuffs.GetPowerupBonus(PowerUpStatID.Armor));
        debuffs.UpdateDebuffDuringCooldowns(shield, ItemPlayStatus.Ready);
        Assert.Equal(0f, debuffs.GetPowerupBonus(PowerUpStatID.Armor));
    }

    [Fact]
    public void TieredValuesFallBackToTheNearestLowerTierAndPriceFollowsTheCappedRaisedTier()
    {
        Host.Reset();
        var sword = Weapon(ItemID.Sword1);
        // Tier2 has its own attack speed of 1.2. Tier5 has none, so it takes the 1.0 of the
        // nearest lower tier that has one. For lifeSteal the asserted 7 equals the fallback passed
        // as the third argument.
        Assert.Equal(1.2f, InventoryItemData.GetTieredValue(sword.attackSpeed, ItemRarity.Tier2));
        Assert.Equal(1.0f, InventoryItemData.GetTieredValue(sword.attackSpeed, ItemRarity.Tier5));
        Assert.Equal(7f, InventoryItemData.GetTieredValue(sword.lifeSteal, ItemRarity.Tier3, 7f));
        Assert.Equal(22f, InventoryItemData.GetTieredDamage(sword.damage, ItemRarity.Tier3).baseDamage);
        Assert.Equal(3f, InventoryItemData.GetTieredBlock(Weapon(ItemID.Shield1).blockValues, ItemRarity.Tier2, 0f).value);

        var item = new InstancedItem(sword, ItemRarity.Tier2);
        Assert.Equal(20, item.Price);
        // A modifier of 9 lifts Tier2 past the top tier, so the rarity stops at Tier5. The price
        // follows that capped tier, going from 20 to 80.
        item.TierModifier = 9;
        Assert.Equal(ItemRarity.Tier5, item.Rarity);
        Assert.Equal(80, item.Price);
    }

    [Fact]
    public void ItemCellsTurnAQuarterPerRotationAroundTheirOrigin()
    {
        Host.Reset();
        var bow = Weapon(ItemID.Bow1);
        var at = new Vector2Int(2, 2);
        // The bow is three cells long. Facing Down, it runs from its origin (2,2) along +y. Turned
        // Left, it runs along +x and its size swaps to (3,1). Four GetNextDir steps come back to
        // Down.
        Assert.Equal(new[] { new Vector2Int(2, 2), new Vector2Int(2, 3), new Vector2Int(2, 4) }, bow.GetGridPositionList(at, Dir.Down));
        Assert.Equal(new[] { new Vector2Int(2, 2), new Vector2Int(3, 2), new Vector2Int(4, 2) }, bow.GetGridPositionList(at, Dir.Left));
        Assert.Equal(new Vector2Int(3, 1), bow.GetGridSize(Dir.Left));
        var dir = Dir.Down;
        for (int i = 0; i < 4; i++) dir = InventoryItemData.GetNextDir(dir);
        Assert.Equal(Dir.Down, dir);
    }

    [Fact]
    public void MergingPowerUpsSumsEachStatOnceInFirstSeenOrderAndLeavesTheItemAssetsUntouched()
    {
        Host.Reset();
        var ring = Items.GetItem(ItemID.Ring_1);
        // The ring's powerups are CritChance 3 and Luck 5. Listed twice, plus CritChance -1, they
        // merge to CritChance 3+3-1 = 5 and Luck 5+5 = 10, each stat once, in the order it was
        // first seen. The last assert checks that the ring's own list still reads 3 and 5.
        var list = new List<Powerup>(ring.powerups);
        list.AddRange(ring.powerups);
        list.Add(new Powerup { powerupStatID = PowerUpStatID.CritChance, value = -1 });

        var merged = RGUtility.MergePowerUps(list);

        Assert.Equal(new[] { PowerUpStatID.CritChance, PowerUpStatID.Luck }, merged.ConvertAll(p => p.powerupStatID));
        Assert.Equal(new[] { 5f, 10f }, merged.ConvertAll(p => p.value));
        Assert.Equal(new[] { 3f, 5f }, ring.powerups.ConvertAll(p => p.value));
    }

    [Fact]
    public void CombinationRulesMatchByTagOrItemAndAnExclusionWinsOverAnyTarget()
    {
        Host.Reset();
        var sword = new InstancedItem(Weapon(ItemID.Sword1));
        var bow = new InstancedItem(Weapon(ItemID.Bow1));
        var shield = new InstancedItem(Weapon(ItemID.Shield1));
        var ringRule = Items.GetItem(ItemID.Ring_1).combinationData.rules[0];
        // The ring's first rule accepts the sword and the bow but not the shield.
        Assert.True(ringRule.Match(sword));
        Assert.True(ringRule.Match(bow));
        Assert.False(ringRule.Match(shield));

        var allButSword = new CombinationRule
        {
            targets = new List<CombinationTarget> { new CombinationTarget { targetType = CombinationTarget.TargetType.All } },
            exclusiveTargets = new List<CombinationTarget> { new CombinationTarget { targetType = CombinationTarget.TargetType.Item, item = sword.ItemData } }
        };
        // The All target covers every item, yet the sword listed in exclusiveTargets is rejected.
        Assert.False(allButSword.Match(sword));
        Assert.True(allButSword.Match(shield));
    }
}
