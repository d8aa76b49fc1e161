using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using NORDEVEX;
using NORDEVEX.UI;
using UnityEngine;
using VContainer;
using Xunit;

// The shop and bag between floors as a user plays them in Player: the floor is won, the shop shows its offers,
// the reroll button rolls new ones for gold, an offer's buy button puts the item in the bag (or uses it up, for a
// consumable), the keys move and turn bag items, and a bag item's menu sells it or combines it with its twin.
public class ShopJobTests
{
    const string Screen = "Game/Canvas/InventoryManagementScreen";
    const string Offers = "Game/Canvas/ShopItem3DPosition";

    internal static IEnumerable<string> ToTheGate()
    {
        yield return "frames 10";
        yield return "click Game/MainMenuRoot/MenuCanvas/MainMenuScreen/Buttons/Start";
        yield return "frames 60";
        foreach (var c in FromTheHubIntoTheGate()) yield return c;
    }

    // From the hub's spawn into the tower gate.
    internal static IEnumerable<string> FromTheHubIntoTheGate()
    {
        for (int i = 0; i < 16; i++) yield return "press Left Vertical+";
        yield return "frames 2";
        yield return "press EnterGate";
    }

    // The floor's level-up points are spent: the bag takes no clicks until then.
    internal static IEnumerable<string> SpendPoints()
    {
        for (int i = 0; i < 5 && Host.FindByPath(Screen + "/LevelUp/Panel")?.activeInHierarchy == true; i++)
        {
            yield return "click " + Screen + "/LevelUp/Panel/Buttons/ExpansionButton(Clone)";
            yield return "frames 60";
        }
    }

    static IEnumerable<string> ToTheShop()
    {
        foreach (var c in ToTheGate()) yield return c;
        for (int n = 0; n < 6000 && Host.FindByPath(Screen)?.activeInHierarchy != true; n += 30) yield return "frames 30";
        foreach (var c in LootLanded()) yield return c;
    }

    // The floor's loot, drawn to the hero when it is won, lands before the test counts gold.
    internal static IEnumerable<string> LootLanded()
    {
        var em = Unity.Entities.World.DefaultGameObjectInjectionWorld.EntityManager;
        for (int n = 0; n < 600 && em.CreateEntityQuery(typeof(AttractorComponent)).ToEntityArray(Unity.Collections.Allocator.Temp)
            .ToArray().Any(e => em.GetComponentData<AttractorComponent>(e).attracted); n += 30) yield return "frames 30";
    }

    // "Bow1(Clone) 12g": each offer's model (without the place `show` prints after it) and the price on its buy button.
    static List<string> OffersShown(string show)
    {
        var lines = show.Split('\n').Select(l => l.Trim()).ToList();
        var offers = new List<string>();
        for (int i = 0; i < lines.Count; i++)
            if (lines[i] == "Container") offers.Add(lines[i + 1].Split("  at ")[0] + " " + lines.Skip(i).First(l => l.StartsWith("Price")).Split('"')[1]);
        return offers;
    }

    static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    static SuperInventoryGrid Bag => Host.FindByPath(Screen + "/InventoryGrid").GetComponent<SuperInventoryGrid>();
    static CharacterManager Hero => UnityEngine.Object.FindObjectOfType<CharacterManager>();
    static int Gold => Hero.Gold;
    static UIShopItem3D Offer(ItemID id, ItemRarity tier) => Host.FindByPath(Offers).GetComponentsInChildren<UIShopItem3D>()
        .FirstOrDefault(o => o.InstancedItem.ItemData.ItemID == id && o.InstancedItem.Rarity == tier);

    // A developer build (the game's own keys: V wins the floor, G gives 1000 gold, Minus hurts the hero) at its first
    // shop with the floor's level-up points spent; combining on as --enableCombining turns it on; hurt hits taken on the
    // floor first (a hit that is not dodged makes the hero immune for a second).
    internal static IEnumerable<string> ToTheDevShop(bool combining = false, int hurt = 0)
    {
        var config = Resources.Load<GameConfig>("GameConfig");
        config.isReleaseBuild = false;
        config.enableItemCombining = combining;
        foreach (var c in ToTheGate()) yield return c;
        yield return "frames 200";
        for (int i = 0; i < hurt; i++)
        {
            yield return "key Minus";
            yield return "frames 70";
        }
        yield return "key V";
        for (int n = 0; n < 600 && Host.FindByPath(Screen)?.activeInHierarchy != true; n += 30) yield return "frames 30";
        foreach (var c in SpendPoints()) yield return c;
        foreach (var c in LootLanded()) yield return c;
        yield return "key G";
    }

    // Rerolls until the item is offered (one of about fifty: a hundred rolls at most, the developer key's gold paying for
    // those the gold does not), then buys it.
    static IEnumerable<string> Buy(ItemID id, ItemRarity tier = ItemRarity.Tier1)
    {
        for (int i = 0; i < 100 && Offer(id, tier) == null; i++)
        {
            if (Gold < Host.FindByPath(Screen).GetComponent<UIInventoryManagementScreen>().RollCost() + 100) yield return "key G";
            yield return "click " + Screen + "/BtnRoll";
            yield return "frames 2";
        }
        yield return "click " + PathOf(Offer(id, tier).GetComponentInChildren<ButtonBuy>().transform);
        yield return "frames 2";
    }

    [Fact]
    public void AfterAFloorTheShopShowsPricedOffersRerollChargesGoldForNewOnesAndBuyingPutsTheItemInTheBag()
    {
        PlayerSession.NewSaveFolder();
        int goldBeforeBuy = 0, price = 0, bagBefore = 0;
        ItemID bought = default;
        IEnumerable<string> Script()
        {
            foreach (var c in ToTheShop()) yield return c;
            yield return "show " + Offers;
            yield return "show " + Screen + "/Gold";
            yield return "click " + Screen + "/BtnRoll";
            yield return "frames 2";
            yield return "show " + Offers;
            yield return "show " + Screen + "/Gold";
            // Not a consumable, which is used up as it lands in the bag, and one the gold pays for.
            var screen = Host.FindByPath(Screen).GetComponent<UIInventoryManagementScreen>();
            var offer = Host.FindByPath(Offers).GetComponentsInChildren<UIShopItem3D>().First(o => !o.InstancedItem.ItemData.isConsumable && screen.GetBuyPrice(o.InstancedItem) <= Gold);
            goldBeforeBuy = Gold;
            price = screen.GetBuyPrice(offer.InstancedItem);
            bought = offer.InstancedItem.ItemData.ItemID;
            bagBefore = Bag.AllPlacedItems().Count();
            yield return "click " + PathOf(offer.GetComponentInChildren<ButtonBuy>().transform);
            yield return "frames 2";
            yield return "show " + Screen + "/Gold";
        }
        var shows = PlayerSession.Shows(PlayerSession.Play(Script()));

        var first = OffersShown(shows[0]);
        var rolled = OffersShown(shows[2]);
        Assert.NotEmpty(first);
        var items = Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest").items.Select(i => i.ItemID.ToString());
        Assert.All(first.Concat(rolled), o => Assert.Matches(@"^(" + string.Join("|", items) + @")(\(Clone\))? \d+g$", o));
        int gold = int.Parse(shows[1].Split('"')[1]), afterRoll = int.Parse(shows[3].Split('"')[1]);
        Assert.Equal(gold - 2, afterRoll);   // the first paid reroll on floor 0 costs the table's base cost
        Assert.Equal(afterRoll - price, int.Parse(shows[4].Split('"')[1]));
        Assert.Equal(goldBeforeBuy - price, Gold);
        Assert.Equal(bagBefore + 1, Bag.AllPlacedItems().Count());
        Assert.Contains(Bag.AllPlacedItems(), p => p.ItemData.ItemID == bought);
        Assert.Equal(rolled.Count - 1, Host.FindByPath(Offers).GetComponentsInChildren<UIShopItem3D>().Length);
    }

    [Fact]
    public void RightClickOnABagItemOpensItsMenuOneBackClosesItAndItsSellButtonPaysTheSellPriceAndTakesTheItemOut()
    {
        PlayerSession.NewSaveFolder();
        const string Sword = Screen + "/InventoryGrid/Items/Item_Sword1_0_0/Sword1(Clone)";
        int goldBefore = 0, sellPrice = 0;
        IEnumerable<string> Script()
        {
            foreach (var c in ToTheShop()) yield return c;
            foreach (var c in SpendPoints()) yield return c;
            goldBefore = Gold;
            sellPrice = Host.FindByPath(Screen).GetComponent<UIInventoryManagementScreen>().GetSellPrice(Bag.AllPlacedItems().Single(p => p.ItemData.ItemID == ItemID.Sword1).InstancedItem);
            yield return "rclick " + Sword;
            yield return "frames 2";
            yield return "show Game/Canvas/ItemInfo/ContextMenu";
            // One Back closes the menu, and the bag takes the mouse again.
            yield return "press Back";
            yield return "frames 2";
            yield return "show Game/Canvas/ItemInfo/ContextMenu";
            yield return "rclick " + Sword;
            yield return "frames 2";
            yield return "click Game/Canvas/ItemInfo/ContextMenu/Root/Sell";
            yield return "frames 2";
        }
        var shows = PlayerSession.Shows(PlayerSession.Play(Script()));

        Assert.Contains("+" + sellPrice + "\"", shows[0]);
        Assert.DoesNotContain("Sell", shows[1]);
        Assert.True(sellPrice > 0);
        Assert.Equal(goldBefore + sellPrice, Gold);
        Assert.DoesNotContain(Bag.AllPlacedItems(), p => p.ItemData.ItemID == ItemID.Sword1);
        Assert.Null(Host.FindByPath(Sword));
    }
    // The item's cells at origin and dir: inside the bag, unlocked, and free or its own (a lifted item frees them).
    static bool Fits(GridPlacedItem item, Vector2Int origin, Dir dir) => item.ItemData.GetGridPositionList(origin, dir).All(c =>
        Bag.Grid.Contains(c) && !Bag.Grid[c].IsLocked && (!Bag.Grid[c].HasPlacedItem || Bag.Grid[c].PlacedItem == item));
    static bool Beside(IEnumerable<Vector2Int> cells, GridPlacedItem other) =>
        cells.Any(c => other.GetGridPositionList().Any(o => Mathf.Abs(o.x - c.x) + Mathf.Abs(o.y - c.y) == 1));

    // Presses of the left stick's actions, one cell each, until the cell the game reports is the target.
    static IEnumerable<string> Walk(Func<Vector2Int> at, Vector2Int target)
    {
        for (int i = 0; i < 20 && at() != target; i++)
        {
            var d = target - at();
            yield return d.x != 0 ? "press Left Horizontal" + (d.x > 0 ? "+" : "-") : "press Left Vertical" + (d.y > 0 ? "+" : "-");
            yield return "frames 15";
        }
    }

    // The value `show` printed under the stat panel row named name.
    static float StatShown(string show, string name)
    {
        var lines = show.Split('\n').Select(l => l.Trim()).ToList();
        return float.Parse(lines[lines.IndexOf($"Name  \"{name}\"") + 1].Split('"')[1]);
    }

    [Fact]
    public void TheKeysLiftMoveTurnAndDropABagItemTheArmorFromTheShieldsSwordNeighbourFollowsAndItsTooltipReads()
    {
        PlayerSession.NewSaveFolder();
        Vector2Int target = default;
        Dir turned = default;
        bool besideBefore = false;
        IEnumerable<string> Script()
        {
            foreach (var c in ToTheDevShop()) yield return c;
            foreach (var c in Buy(ItemID.Shield1)) yield return c;
            var shield = Bag.PlacedItems.Single(p => p.ItemData.ItemID == ItemID.Shield1);
            var sword = Bag.PlacedItems.Single(p => p.ItemData.ItemID == ItemID.Sword1);
            besideBefore = Beside(sword.GetGridPositionList(), shield);
            turned = InventoryItemData.GetNextDir(sword.Direction);
            target = Bag.Grid.AllCells().First(o => Fits(sword, o, turned) && Beside(sword.ItemData.GetGridPositionList(o, turned), shield) != besideBefore
                && sword.ItemData.GetGridPositionList(o, turned)[0] != sword.GetGridPositionList()[0]);
            yield return "show " + Screen + "/StatPanel";
            var movement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryMovement>();
            yield return "press Left Horizontal+";   // the first key moves the focus from the mouse to the bag
            yield return "frames 15";
            foreach (var c in Walk(() => movement.CurrentHighlightCellPosition, sword.GetGridPositionList()[0])) yield return c;
            // Lifted and put back first: after a drop by the keys, the keys must lift it again.
            yield return "press Select";
            yield return "frames 2";
            yield return "press Select";
            yield return "frames 2";
            yield return "press Select";
            yield return "frames 2";
            foreach (var c in Walk(() => InventoryDragDropManager.Instance.ControllerCurrentGridOrigin, target)) yield return c;
            yield return "press Switch Right";
            yield return "frames 15";
            yield return "press Select";
            yield return "frames 2";
            yield return "show " + Screen + "/StatPanel";
            // The sword's menu, opened with the mouse and closed with a Back, gives the keys back to the bag.
            yield return "rclick " + PathOf(Bag.PlacedItems.Single(p => p.ItemData.ItemID == ItemID.Sword1).transform) + "/Sword1(Clone)";
            yield return "frames 2";
            yield return "press Back";
            yield return "frames 2";
            foreach (var c in Walk(() => movement.CurrentHighlightCellPosition, shield.GridOrigin)) yield return c;
            yield return "frames 40";
            yield return "show Game/Canvas/ItemInfo/Content";
        }
        var output = PlayerSession.Play(Script());
        var shows = PlayerSession.Shows(output);

        var sword = Bag.PlacedItems.Single(p => p.ItemData.ItemID == ItemID.Sword1);
        Assert.Equal((target, turned), (sword.GridOrigin, sword.Direction));
        var armor = LocalizationManager.GetTranslation("PowerUpStat_Armor");
        Assert.Equal(StatShown(shows[0], armor) + (besideBefore ? -1 : 1), StatShown(shows[1], armor));
        Assert.DoesNotContain("at NORDEVEX.InventoryHighlighter", output);   // the keys' cell highlight threw without a material
        // The shield's tooltip, with its names and stats in the game's language.
        Assert.DoesNotContain("[", shows[2]);
        Assert.Contains($"Tier  \"{LocalizationManager.GetTranslation("Item_String_Tier")} 1\"", shows[2]);
        Assert.Contains($"(Clone)  \"{LocalizationManager.GetTranslation("Weapon_Shield1_Name")}\"", shows[2]);
        Assert.Contains($"(Clone)  \"{LocalizationManager.GetTranslation("Item_Tag_Shield")}\"", shows[2]);
        Assert.Contains($"(Clone)  \"{LocalizationManager.GetTranslation("Item_Stat_Block_Damage")} <color", shows[2]);
    }

    [Fact]
    public void WithCombiningOnTheSwordsMenuCombinesItWithItsTwinIntoTheNextTierForThatTiersPrice()
    {
        PlayerSession.NewSaveFolder();
        const string Kept = Screen + "/InventoryGrid/Items/Item_Sword1_0_0";
        string partner = null;
        int goldBefore = 0, kills = 0, nextTierPrice = 0;
        IEnumerable<string> Script()
        {
            foreach (var c in ToTheDevShop(combining: true)) yield return c;
            foreach (var c in Buy(ItemID.Sword1)) yield return c;
            var swords = Bag.PlacedItems.Where(p => p.ItemData.ItemID == ItemID.Sword1).ToList();
            partner = PathOf(swords.Single(p => PathOf(p.transform) != Kept).transform);
            kills = swords.Sum(p => p.InstancedItem.KillCount);
            nextTierPrice = Host.FindByPath(Screen).GetComponent<UIInventoryManagementScreen>().GetBuyPrice(new InstancedItem(swords[0].ItemData, ItemRarity.Tier2));
            goldBefore = Gold;
            yield return "rclick " + Kept + "/Sword1(Clone)";
            yield return "frames 2";
            yield return "show Game/Canvas/ItemInfo/ContextMenu";
            // A Back cancels the combine and closes its panel; the next Upgrade opens it again.
            yield return "click Game/Canvas/ItemInfo/ContextMenu/Root/Upgrade";
            yield return "frames 2";
            yield return "show Game/Canvas/InventoryCombiner";
            yield return "press Back";
            yield return "frames 2";
            yield return "show Game/Canvas/InventoryCombiner";
            yield return "rclick " + Kept + "/Sword1(Clone)";
            yield return "frames 2";
            yield return "click Game/Canvas/ItemInfo/ContextMenu/Root/Upgrade";
            yield return "frames 2";
            yield return "click " + partner + "/Sword1(Clone)";
            yield return "frames 2";
            yield return "show Game/Canvas/InventoryCombiner";
            yield return "click Game/Canvas/InventoryCombiner/Controller/Combine";
            yield return "frames 120";
            yield return "show " + Screen + "/InventoryGrid/Items";
            yield return "show Game/Canvas/InventoryCombiner";
            yield return "show Game/Canvas/ItemInfo";
        }
        var shows = PlayerSession.Shows(PlayerSession.Play(Script()));

        Assert.Contains("Sell\n", shows[0]);
        Assert.Contains("Controller\n", shows[1]);
        Assert.DoesNotContain("Controller", shows[2]);
        Assert.Contains("Combine\n", shows[3]);
        Assert.DoesNotContain("Controller", shows[5]);
        Assert.Contains("alpha 0", shows[6].Split('\n')[0]);   // the pointer left the removed twin for Combine: no tooltip
        Assert.Contains($"Upgrade\n      Label  \"{LocalizationManager.GetTranslation("Button_ContextMenu_Combine")} -{nextTierPrice}\"", shows[0]);
        var sword = Assert.Single(Bag.PlacedItems);
        Assert.Equal((ItemID.Sword1, ItemRarity.Tier2, kills), (sword.ItemData.ItemID, sword.InstancedItem.Rarity, sword.InstancedItem.KillCount));
        Assert.Equal(goldBefore - nextTierPrice, Gold);
        Assert.StartsWith("Items\n  Item_Sword1_0_0\n", shows[4]);
        Assert.DoesNotContain(partner.Split('/').Last(), shows[4]);
    }

    [Fact]
    public void ABoughtPotionHealsTheHurtHeroAndLeavesTheBagAndABoughtWildCardDissolvesByItsStrategy()
    {
        PlayerSession.NewSaveFolder();
        float hurt = 0, max = 0, healed = 0;
        bool animating = false;
        List<GridPlacedItem> before = null;
        var screen = new Func<UIInventoryManagementScreen>(() => Host.FindByPath(Screen).GetComponent<UIInventoryManagementScreen>());
        IEnumerable<string> Script()
        {
            foreach (var c in ToTheDevShop()) yield return c;
            yield return "key Minus";
            yield return "key Minus";
            (hurt, max) = (Hero.Health, Hero.MaxHealth);
            foreach (var c in Buy(ItemID.PotionHealth)) yield return c;
            healed = Hero.Health;
            yield return "show " + Screen + "/InventoryGrid/Items";
            before = Bag.PlacedItems.ToList();
            foreach (var c in Buy(ItemID.WildCard)) yield return c;
            animating = screen().InventoryState == InventoryState.ItemAnimating;
            yield return "frames 120";
            yield return "show " + Screen + "/InventoryGrid/Items";
        }
        var shows = PlayerSession.Shows(PlayerSession.Play(Script()));

        Assert.True(hurt < max);
        Assert.Equal(Mathf.Min(max, hurt + 0.3f * max), healed, 3);
        Assert.DoesNotContain("PotionHealth", shows[0]);
        Assert.True(animating);
        Assert.DoesNotContain("WildCard", shows[1]);
        Assert.Equal(InventoryState.ItemManagement, screen().InventoryState);
        // The strategy either fails (the card only dissolves) or puts a unique item that is no weapon in its place.
        var added = Bag.PlacedItems.Except(before).ToList();
        Assert.True(added.Count <= 1);
        Assert.All(added, p => Assert.True(p.ItemData.isUnique && p.ItemData is not InventoryWeaponData));
    }
}
