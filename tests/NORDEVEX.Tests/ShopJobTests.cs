using System;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX;
using NORDEVEX.UI;
using UnityEngine;
using Xunit;

// The shop and bag between floors as a user plays them in Player: the floor is won, the shop shows its offers,
// the reroll button rolls new ones for gold, and an offer's buy button puts the item in the bag.
public class ShopJobTests
{
    const string Screen = "Game/Canvas/InventoryManagementScreen";
    const string Offers = "Game/Canvas/ShopItem3DPosition";

    static IEnumerable<string> ToTheShop()
    {
        yield return "frames 10";
        yield return "click Game/MainMenuRoot/MenuCanvas/MainMenuScreen/Buttons/Start";
        yield return "frames 60";
        for (int i = 0; i < 16; i++) yield return "press Left Vertical+";
        yield return "frames 2";
        yield return "press EnterGate";
        for (int n = 0; n < 6000 && Host.FindByPath(Screen)?.activeInHierarchy != true; n += 30) yield return "frames 30";
    }

    // "Bow1(Clone) 12g": each offer's model and the price on its buy button, as `show` prints them.
    static List<string> OffersShown(string show)
    {
        var lines = show.Split('\n').Select(l => l.Trim()).ToList();
        var offers = new List<string>();
        for (int i = 0; i < lines.Count; i++)
            if (lines[i] == "Container") offers.Add(lines[i + 1] + " " + lines.Skip(i).First(l => l.StartsWith("Price")).Split('"')[1]);
        return offers;
    }

    static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    static SuperInventoryGrid Bag => Host.FindByPath(Screen + "/InventoryGrid").GetComponent<SuperInventoryGrid>();
    static int Gold => UnityEngine.Object.FindObjectOfType<CharacterManager>().Gold;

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
            var screen = Host.FindByPath(Screen).GetComponent<UIInventoryManagementScreen>();
            var offer = Host.FindByPath(Offers).GetComponentsInChildren<UIShopItem3D>().First(o => screen.GetBuyPrice(o.InstancedItem) <= Gold);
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
        Assert.All(first.Concat(rolled), o => Assert.Matches(@"^\w+(\(Clone\))? \d+g$", o));
        int gold = int.Parse(shows[1].Split('"')[1]), afterRoll = int.Parse(shows[3].Split('"')[1]);
        Assert.Equal(gold - 2, afterRoll);   // the first paid reroll on floor 0 costs the table's base cost
        Assert.Equal(afterRoll - price, int.Parse(shows[4].Split('"')[1]));
        Assert.Equal(goldBeforeBuy - price, Gold);
        Assert.Equal(bagBefore + 1, Bag.AllPlacedItems().Count());
        Assert.Contains(Bag.AllPlacedItems(), p => p.ItemData.ItemID == bought);
        Assert.Equal(rolled.Count - 1, Host.FindByPath(Offers).GetComponentsInChildren<UIShopItem3D>().Length);
    }

    [Fact]
    public void RightClickOnABagItemOpensItsMenuWhoseSellButtonPaysTheSellPriceAndTakesTheItemOut()
    {
        PlayerSession.NewSaveFolder();
        const string Sword = Screen + "/InventoryGrid/Items/Item_Sword1/Sword1(Clone)";
        int goldBefore = 0, sellPrice = 0;
        IEnumerable<string> Script()
        {
            foreach (var c in ToTheShop()) yield return c;
            // The floor's level-up point is spent first; the bag takes no clicks until then.
            yield return "click " + Screen + "/LevelUp/Panel/Buttons/ExpansionButton(Clone)";
            yield return "frames 60";
            goldBefore = Gold;
            sellPrice = Host.FindByPath(Screen).GetComponent<UIInventoryManagementScreen>().GetSellPrice(Bag.AllPlacedItems().Single(p => p.ItemData.ItemID == ItemID.Sword1).InstancedItem);
            yield return "rclick " + Sword;
            yield return "frames 2";
            yield return "show Game/Canvas/ItemInfo/ContextMenu";
            yield return "click Game/Canvas/ItemInfo/ContextMenu/Root/ContextMenuButton(Clone)";
            yield return "frames 2";
        }
        var menu = PlayerSession.Shows(PlayerSession.Play(Script()))[0];

        Assert.Contains("+" + sellPrice + "\"", menu);
        Assert.True(sellPrice > 0);
        Assert.Equal(goldBefore + sellPrice, Gold);
        Assert.DoesNotContain(Bag.AllPlacedItems(), p => p.ItemData.ItemID == ItemID.Sword1);
        Assert.Null(Host.FindByPath(Sword));
    }
}
