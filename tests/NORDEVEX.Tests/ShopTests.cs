/*
 * Exercises the shop screen's money and bag rules on a ShopScene, along with the manifest's rarity
 * table. It covers reroll costs and free rolls, buying into and selling out of the bag,
 * stat-scaled and inflating prices, row lookups, tier odds under luck, weapon and accessory rolls
 * that skip held unique items, insert positions and combine checks. Items come from the manifest
 * asset in Resources, so their prices and shapes are those of that asset.
 */
using System.Collections.Generic;
using System.Linq;
using NORDEVEX;
using NORDEVEX.UI;
using UnityEngine;
using Xunit;

public class ShopTests
{
    /// <summary>
    /// Resources.Load returns the loaded asset itself, so any change to its item data outlasts the
    /// test unless it is undone.
    /// </summary>
    static InventoryItemManifest Items => Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest");
    static InstancedItem Item(ItemID id, ItemRarity rarity = ItemRarity.Tier1) => new InstancedItem(Items.GetItem(id), rarity);

    [Fact]
    public void RerollsChargeTheFloorsRisingPriceSpendFreeRollsFirstAndRefuseWhenGoldIsShort()
    {
        var shop = new ShopScene(gold: 6);

        // A zero-cost roll leaves gold at 6. The paid rolls then cost 2 and 3 (6 to 4, then 4 to
        // 1), after which the roll button is no longer interactable.
        shop.Screen.RollShopItemsWithCost(0);
        Assert.Equal(6, shop.Gold);
        shop.Screen.RollShopItems();
        Assert.Equal(4, shop.Gold);
        Assert.Equal(3, shop.Screen.RollCost());
        shop.Screen.RollShopItems();
        Assert.Equal(1, shop.Gold);
        Assert.False(shop.RollButton.IsInteractable);

        // With 1 gold the roll is refused: gold is unchanged and the last PlayUISound call carries
        // GenericError.
        shop.Screen.RollShopItems();
        Assert.Equal(1, shop.Gold);
        Assert.Equal(GameSoundID.GenericError, shop.Sound.CallsTo("PlayUISound").Last()[0]);

        // A free roll is spent instead of gold: FreeRoll drops from 1 to 0 and gold stays at 1.
        // The cost reads 4 afterwards.
        ShopScene.Set(shop.Screen, "_freeRoll", 1);
        shop.Screen.RollShopItems();
        Assert.Equal(1, shop.Gold);
        Assert.Equal(0, shop.Screen.FreeRoll);
        Assert.Equal(4, shop.Screen.RollCost());
    }

    [Fact]
    public void BuyingPlacesTheItemInTheBagChargesItsPriceAndFailsWithoutGoldOrRoom()
    {
        // In a 1x3 bag, Sword1 costs 10 (25 to 15). Bow1 is then refused with 15 gold still in
        // hand.
        var shop = new ShopScene(gold: 25, width: 1, height: 3);
        var sword = Item(ItemID.Sword1);

        Assert.True(shop.Screen.PurchaseItem(sword));
        Assert.Equal(15, shop.Gold);
        Assert.Same(sword, Assert.Single(shop.Bag.AllInstancedItems()));
        // The grid cell at the placed item's origin holds the same data, so the purchase landed in
        // the cells and not only in the item list.
        Assert.Same(sword.ItemData, shop.Bag.FirstItemAtPosition(shop.Bag.PlacedItems[0].GridOrigin).ItemData);

        Assert.False(shop.Screen.PurchaseItem(Item(ItemID.Bow1)));
        Assert.Equal(15, shop.Gold);
        shop.Gold = 7;
        // Ring_1 costs 8: it is refused at 7 gold with the bag unchanged, then accepted at exactly
        // 8, leaving 0.
        Assert.False(shop.Screen.PurchaseItem(Item(ItemID.Ring_1)));
        Assert.Single(shop.Bag.AllInstancedItems());
        shop.Gold = 8;
        Assert.True(shop.Screen.PurchaseItem(Item(ItemID.Ring_1)));
        Assert.Equal(0, shop.Gold);
    }

    [Fact]
    public void SellingFromTheContextMenuPaysTheSellPriceAndEmptiesTheCells()
    {
        var shop = new ShopScene(gold: 0, width: 2, height: 3);
        var shield = Item(ItemID.Shield1, ItemRarity.Tier2);
        Assert.True(shop.Bag.PlaceItem(shield, Vector2Int.zero, Dir.Up, true));

        // A Tier2 Shield1 sells for 15, and the menu is built with that price and int.MaxValue.
        var price = shop.Screen.GetSellPrice(shield);
        Assert.Equal(15, price);
        shop.Menu.BuildContents(new List<TooltipBuilder.ContextButton> { TooltipBuilder.ContextButton.Sell }, price, int.MaxValue, shield);
        shop.Menu.ShowContextMenu();
        shop.Menu.UpdateInteractableListButtons(true);
        // Clicking the single Sell button must report the click. It then pays 15 and clears
        // HasPlacedItem on every grid cell, not only the item list.
        Assert.True(shop.Menu.ListBtn[0].EmitOnClick());

        Assert.Equal(15, shop.Gold);
        Assert.Empty(shop.Bag.AllInstancedItems());
        Assert.All(shop.Bag.Grid.AllCells(), c => Assert.False(shop.Bag.Grid[c].HasPlacedItem));
    }

    [Fact]
    public void BuyPriceScalesWithTheItemPriceStatAndConsumablesInflateWithEachPurchase()
    {
        var shop = new ShopScene(gold: 100);
        // With these stats, Sword1 (10 gold with default stats above) costs 12. The potion costs 9
        // before a purchase and 13 after one purchase at inflationRate 0.5, and gold goes from 100
        // to 91.
        shop.Hero.Values["CharacterStat"] = new CharacterStat { itemPrice = 20, consumableItemsPrice = 50 };
        var potion = Item(ItemID.PotionHealth);
        // inflationRate is set on the shared manifest asset, so the finally block puts it back to
        // 0 for every other use of that data.
        potion.ItemData.inflationRate = 0.5f;
        try
        {
            Assert.Equal(12, shop.Screen.GetBuyPrice(Item(ItemID.Sword1)));
            Assert.Equal(9, shop.Screen.GetBuyPrice(potion));
            Assert.True(shop.Screen.PurchaseItem(potion));
            Assert.Equal(91, shop.Gold);
            Assert.Equal(13, shop.Screen.GetBuyPrice(Item(ItemID.PotionHealth)));
        }
        finally { potion.ItemData.inflationRate = 0; }
    }

    [Fact]
    public void RollCostLuckBracketAndAccessoryCountComeFromTheRowAtOrBelowTheValue()
    {
        // Each lookup takes the row at or below the value. Luck 9 still reads the 0.0 row, 10
        // moves to 0.2, 99 reads the top row at 0.5, and a negative luck gets the lowest row.
        var table = Items.itemRarityTable;

        // Levels 1 and 7 give the same cost with the same second argument, so they fall in one
        // row.
        Assert.Equal(2, table.GetRollCostForLevel(0, 0));
        Assert.Equal(8, table.GetRollCostForLevel(1, 2));
        Assert.Equal(8, table.GetRollCostForLevel(7, 2));
        Assert.Equal(0f, table.GetLuckChance(9).bonusRatio);
        Assert.Equal(0.2f, table.GetLuckChance(10).bonusRatio);
        Assert.Equal(0.5f, table.GetLuckChance(99).bonusRatio);
        Assert.Equal(0f, table.GetLuckChance(-5).bonusRatio);
        Assert.Equal((1, 2), (table.GetItemCountRange(1).itemMin, table.GetItemCountRange(1).itemMax));
        Assert.Equal((2, 3), (table.GetItemCountRange(4).itemMin, table.GetItemCountRange(4).itemMax));
    }

    [Fact]
    public void TiersRollOnlyFromTheFloorsRowAndLuckShiftsTheOddsTowardTheRarerTiers()
    {
        var table = Items.itemRarityTable;
        var rand = URandom.CreateSeeded();
        // Counts the non-Tier1 results among 4000 rolls at the given level and luck.
        int Rare(int level, ItemRarityTable.LuckChance luck, bool ignoreLuck) =>
            Enumerable.Range(0, 4000).Count(_ => table.RollTier(level, luck, rand, ignoreLuck) != ItemRarity.Tier1);

        // Over 2000 rolls, floor 0's row yields exactly Tier1 and Tier2, while floor 9's row
        // reaches Tier4.
        var floor0 = Enumerable.Range(0, 2000).Select(_ => table.RollTier(0, null, rand, false)).ToHashSet();
        Assert.Equal(new HashSet<ItemRarity> { ItemRarity.Tier1, ItemRarity.Tier2 }, floor0);
        Assert.Contains(ItemRarity.Tier4, Enumerable.Range(0, 2000).Select(_ => table.RollTier(9, null, rand, false)));

        // With bonusRatio 4, rare rolls at floor 0 rise from 250–550 out of 4000 to 1100–1700.
        // Passing ignoreLuck as true returns them to the no-luck range.
        var lucky = new ItemRarityTable.LuckChance { minLuck = 0, bonusRatio = 4 };
        Assert.InRange(Rare(0, null, false), 250, 550);
        Assert.InRange(Rare(0, lucky, false), 1100, 1700);
        Assert.InRange(Rare(0, lucky, true), 250, 550);
    }

    [Fact]
    public void RollsSplitWeaponsFromAccessoriesAndNeverOfferAUniqueItemTheHeroHolds()
    {
        var shop = new ShopScene(gold: 0);
        var service = shop.Screen.GetComponent<ItemRollService>();
        var luck = new ItemRarityTable.LuckChance();
        var none = new List<InstancedItem>();

        // Rolls long enough that each unique item of the pool (about fifty items) is drawn in them.
        var weapons = service.Roll(none, 1000, 0, luck, none);
        Assert.Equal(1000, weapons.Count);
        Assert.DoesNotContain(weapons, x => x.ItemData is InventoryAccessoryData);
        // Every non-accessory unique item appears exactly once in 1000 rolls, so a unique item is
        // never drawn twice in one roll.
        Assert.All(Items.AllItems().Where(x => x.isUnique && x is not InventoryAccessoryData), u => Assert.Single(weapons, x => x.ItemData == u));
        Assert.All(service.RollAccessories(none, 5, 0, luck, none), x => Assert.IsType<InventoryAccessoryData>(x.ItemData));

        // Putting the potion in either the first or the last list keeps it out of 1000 rolls.
        var held = new List<InstancedItem> { Item(ItemID.PotionHealth) };
        Assert.DoesNotContain(service.Roll(held, 1000, 0, luck, none), x => x.ItemData.ItemID == ItemID.PotionHealth);
        Assert.DoesNotContain(service.Roll(none, 1000, 0, luck, held), x => x.ItemData.ItemID == ItemID.PotionHealth);
    }

    [Fact]
    public void InsertPositionTurnsTheItemToFitTheOnlyGapAndIsNullWhenNothingFits()
    {
        // After Sword1 is placed facing Right at (0,0) in a 3x2 bag, every cell the bow's insert
        // position covers lies on row y = 1. Once the bow fills that gap, a second sword gets
        // null.
        var shop = new ShopScene(gold: 0, width: 3, height: 2);
        Assert.True(shop.Bag.PlaceItem(Item(ItemID.Sword1), new Vector2Int(0, 0), Dir.Right, true));
        var bow = Items.GetItem(ItemID.Bow1);

        var at = shop.Screen.FindInsertPosition(bow);
        Assert.NotNull(at);
        Assert.All(bow.GetGridPositionList(at.position, at.dir), c => Assert.Equal(1, c.y));

        Assert.True(shop.Bag.PlaceItem(new InstancedItem(bow, ItemRarity.Tier1), at.position, at.dir, true));
        Assert.Null(shop.Screen.FindInsertPosition(Items.GetItem(ItemID.Sword1)));
    }

    [Fact]
    public void OnlyAnotherUnshieldedWeaponOfTheSameDataAndBaseTierCanBeCombined()
    {
        // One Tier1 sword with no partner cannot combine. Two Tier1 Shield1s are refused even
        // though they are a pair.
        var shop = new ShopScene(gold: 0, width: 4, height: 4);
        var sword = Item(ItemID.Sword1);
        var shield = Item(ItemID.Shield1);
        shop.Bag.PlaceItem(sword, new Vector2Int(0, 0), Dir.Up, true);
        shop.Bag.PlaceItem(shield, new Vector2Int(2, 0), Dir.Up, true);
        shop.Bag.PlaceItem(Item(ItemID.Shield1), new Vector2Int(2, 2), Dir.Up, true);
        Assert.False(shop.Screen.IsCanCombine(2, sword));
        Assert.False(shop.Screen.IsCanCombine(2, shield));

        // A Tier2 sword does not pair with the Tier1 one, but a second Tier1 Sword1 does.
        shop.Bag.PlaceItem(Item(ItemID.Sword1, ItemRarity.Tier2), new Vector2Int(1, 0), Dir.Up, true);
        Assert.False(shop.Screen.IsCanCombine(2, sword));
        shop.Bag.PlaceItem(Item(ItemID.Sword1), new Vector2Int(0, 2), Dir.Up, true);
        Assert.True(shop.Screen.IsCanCombine(2, sword));
    }
}
