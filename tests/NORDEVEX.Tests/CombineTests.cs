using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MoreMountains.Tools;
using NORDEVEX;
using NORDEVEX.UI;
using UnityEngine;
using VContainer;
using Xunit;

public class CombineTests
{
    static InventoryItemManifest Items => Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest");

    // The shop's combiner with what its Initialization resolves and the assets the scene gives it (the combine panel is
    // not built), the bag's highlighter drawing its pins; item combining on, as the --enableCombining launch option sets it.
    static InventoryCombiner Combiner(ShopScene shop)
    {
        var highlighter = (InventoryHighlighter)shop.Bag.InventoryHighlighter;
        ShopScene.Set(highlighter, "targetInventory", shop.Bag);
        ShopScene.Set(highlighter, "highlightPrefab", Resources.Load<GameObject>("Scene/Blank"));
        ShopScene.Set(highlighter, "highlightCellPrefab", Resources.Load<GameObject>("Scene/Blank"));
        ShopScene.Set(highlighter, "renderMaterial", Resources.Load<Material>("Weapons/WeaponMaterial"));
        ShopScene.Set(highlighter, "_initialized", false);
        highlighter.Initialization();
        Host.Frame();

        var config = ScriptableObject.CreateInstance<GameConfig>();
        config.enableItemCombining = true;
        var state = (Fake<IGameStateProvider>)(object)CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
        state.With("GameConfig", config);
        ShopScene.Set(shop.Screen, "_gameConfig", config);

        var combiner = shop.Screen.GetComponent<InventoryCombiner>();
        ShopScene.Set(combiner, "_soundPlayer", shop.Sound.Object);
        ShopScene.Set(combiner, "_inventoryManager", shop.Screen);
        ShopScene.Set(combiner, "_gameStateProvider", state.Object);
        ShopScene.Set(combiner, "_characterActor", shop.Actor.Object);
        ShopScene.Set(combiner, "colorScheme", Resources.Load<ColorSchemeCollection>("TierColorSchemes"));
        ShopScene.Set(combiner, "trailParticalPrefab", new GameObject("Trail"));
        var curves = ScriptableObject.CreateInstance<BezierCurveDataManifest>();
        curves._bezierCurveDatas = new List<BezierCurveData>();
        ShopScene.Set(combiner, "_bezierCurveDataManifest", curves);
        // The screen's HandleBeginCombine enters ItemCombining, where its clicks pick partners.
        var fsm = (MMStateMachine<InventoryState>)typeof(UIInventoryManagementScreen)
            .GetField("_fsm", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(shop.Screen);
        combiner.OnBeginCombine += () => fsm.ChangeState(InventoryState.ItemCombining);
        return combiner;
    }

    [Fact]
    public void CombiningTwoSameTierSwordsFromTheMenuLeavesOneSwordATierUpChargesTheNextTiersPriceAndEmptiesThePartnersCells()
    {
        var shop = new ShopScene(gold: 100, width: 3, height: 2);
        var combiner = Combiner(shop);
        // A plain weapon: the shipped weapons are all flagged isUpgradeable, which makes them free upgrade items.
        var data = UnityEngine.Object.Instantiate(Items.GetItem(ItemID.Sword1));
        data.isUpgradeable = false;
        var sword = new InstancedItem(data, ItemRarity.Tier1) { KillCount = 3 };
        var other = new InstancedItem(data, ItemRarity.Tier1) { KillCount = 4 };
        Assert.True(shop.Bag.PlaceItem(sword, new Vector2Int(0, 0), Dir.Up, true));
        Assert.True(shop.Bag.PlaceItem(other, new Vector2Int(2, 0), Dir.Up, true));
        var partner = shop.Bag.PlacedItems.Single(p => p.InstancedItem == other);
        var gridUpdates = 0;
        shop.Bag.OnGridUpdated += () => gridUpdates++;

        // UIItemInfo prices the Upgrade entry at the next tier's buy price.
        var price = shop.Screen.GetBuyPrice(new InstancedItem(data, ItemRarity.Tier2));
        Assert.Equal(20, price);
        shop.Menu.BuildContents(new List<TooltipBuilder.ContextButton> { TooltipBuilder.ContextButton.Upgrade }, 0, price, sword);
        shop.Menu.ShowContextMenu();
        shop.Menu.UpdateInteractableListButtons(true);
        Assert.True(shop.Menu.ListBtn[0].EmitOnClick());
        Assert.Same(sword, combiner.CombiningItem.InstancedItem);
        Assert.Equal(price, combiner.GetPriceCombine());

        shop.Screen.HandlePlacedItemClick(partner);
        shop.Screen.EmitCombine();
        Assert.True(combiner.IsLock);
        Assert.Equal(2, shop.Bag.AllInstancedItems().Count());
        Host.Frames(120);

        Assert.Same(sword, Assert.Single(shop.Bag.AllInstancedItems()));
        Assert.Equal(ItemRarity.Tier2, sword.Rarity);
        Assert.Equal(7, sword.KillCount);
        Assert.Equal(80, shop.Gold);
        Assert.False(shop.Bag.Grid[new Vector2Int(2, 0)].HasPlacedItem);
        Assert.True(gridUpdates > 0);
        Assert.False(combiner.IsCombining() || combiner.IsLock);
    }
}
