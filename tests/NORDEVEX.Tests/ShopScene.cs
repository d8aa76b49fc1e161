/*
 * Builds the shop screen through reflection instead of a scene file. Set writes private serialized
 * fields, and the constructor uses it to wire the bag grid, context menu, data manager, roll
 * button and screen to fake providers. Gold is kept in the Hero fake's Values table, and the Actor
 * fake's RemoveGold and AddGold delegates change it, so tests read every payment through the Gold
 * property. Objects are created inactive and switched on only after their fields are set, because
 * Unity runs Awake for an inactive GameObject only when it is activated.
 */
using System.Collections.Generic;
using System.Reflection;
using MoreMountains.Tools;
using NORDEVEX;
using NORDEVEX.UI;
using UnityEngine;
using UnityEngine.UI;

// The between-floor shop as the game's scene wires it: the screen with its bag (a SuperInventoryGrid of 3D slots),
// roll service, presenter and reroll button; the hero, the floor and the other scene managers are fakes.
public class ShopScene
{
    public readonly Fake<ICharacterStatProvider> Hero = Fake<ICharacterStatProvider>.Make();
    public readonly Fake<ICharacterActor> Actor = Fake<ICharacterActor>.Make();
    public readonly Fake<ILevelSpawner> Floor = Fake<ILevelSpawner>.Make();
    public readonly Fake<ISoundPlayer> Sound = Fake<ISoundPlayer>.Make();
    public readonly Fake<IUnlockStatusProvider> Unlocks = Fake<IUnlockStatusProvider>.Make();
    public readonly Fake<IInventoryTemporary> Shelf = Fake<IInventoryTemporary>.Make();
    public readonly Fake<IShopItem3DProvider> Positions = Fake<IShopItem3DProvider>.Make();
    public UIInventoryManagementScreen Screen;
    public SuperInventoryGrid Bag;
    public UberButton RollButton;
    public UIContextMenu Menu;

    /// <summary>
    /// Walks from the runtime type up through each base type using DeclaredOnly, because a plain
    /// GetField call does not return private fields declared on a base class. The first match wins,
    /// so a field redeclared by a derived class is the one written. If no class in the chain
    /// declares the field, it throws MissingFieldException naming the runtime type.
    /// </summary>
    public static void Set(object target, string field, object value)
    {
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var f = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (f != null) { f.SetValue(target, value); return; }
        }
        throw new System.MissingFieldException(target.GetType().Name, field);
    }

    /// <summary>
    /// Reads and writes the Values entry "Gold". The cast throws if that entry was never set, which
    /// is why the constructor assigns Gold before anything reads it.
    /// </summary>
    public int Gold { get => (int)Hero.Values["Gold"]; set => Hero.Values["Gold"] = value; }

    public ShopScene(int gold, int width = 4, int height = 4)
    {
        Host.Reset();
        Gold = gold;
        Hero.With("CharacterStat", new CharacterStat()).With("GoldToHpRatio", Vector2.zero);
        // Both delegates take the amount from argument 0 and return null, so every charge or
        // payout shows up in Gold.
        Actor.With("RemoveGold", (System.Func<object[], object>)(a => { Gold -= (int)a[0]; return null; }))
            .With("AddGold", (System.Func<object[], object>)(a => { Gold += (int)a[0]; return null; }));
        // Writes false into the second argument slot (an out or ref value) and returns true.
        Unlocks.With("IsItemUnlocked", (System.Func<object[], object>)(a => { a[1] = false; return true; }));
        Positions.With("Items3DPositionSpawn", new List<PositionShop3DData>());

        var root = new GameObject("Shop");
        // Root is never activated in this class, so Unity runs no Awake, OnEnable or Start on the
        // screen, roll service, presenter or combiner attached to it. Their fields come only from
        // the Set calls below.
        root.SetActive(false);
        var dragDrop = root.AddComponent<InventoryDragDropManager>();
        Screen = root.AddComponent<UIInventoryManagementScreen>();
        TestLifetimeScope.Start(Hero.Object, Actor.Object, Floor.Object, Sound.Object, Unlocks.Object, Shelf.Object, Positions.Object,
            dragDrop, Screen, Fake<IInventoryMovement>.Make().Object, Fake<ICursorManager>.Make().Object, Fake<IGameStateProvider>.Make().Object,
            Fake<IInventoryTemporaryMovement>.Make().Object, Fake<ITooltip>.Make().Object, Fake<IInventoryCombiner>.Make().Object,
            Fake<IInventoryHighlighter>.Make().Object);

        // Template objects for the grid's slotPrefab and placedItemPrefab fields. The slot view is
        // given a child background transform that carries a MeshRenderer.
        var slot = new GameObject("Slot");
        var view = slot.AddComponent<GridSlotView3D>();
        var background = new GameObject("Background");
        background.AddComponent<MeshRenderer>();
        background.transform.SetParent(slot.transform);
        Set(view, "backgroundTransform", background.transform);
        var placed = new GameObject("Placed").AddComponent<GridPlacedItem>();

        var bagObject = new GameObject("Bag");
        // The bag stays inactive until width, height, cell size, prefabs, container, type and
        // highlighter are all set. Its Unity messages therefore run against this configuration
        // only when it is activated at the end of the block.
        bagObject.SetActive(false);
        Bag = bagObject.AddComponent<SuperInventoryGrid>();
        Set(Bag, "gridWidth", width);
        Set(Bag, "gridHeight", height);
        Set(Bag, "cellSize", 1f);
        Set(Bag, "slotPrefab", slot);
        Set(Bag, "placedItemPrefab", placed);
        Set(Bag, "itemContainerTransform", bagObject.transform);
        Set(Bag, "inventoryType", InventoryGridType.PlayerInventory);
        Set(Bag, "inventoryHighlighter", bagObject.AddComponent<InventoryHighlighter>());
        bagObject.SetActive(true);

        var rollService = root.AddComponent<ItemRollService>();
        var presenter = root.AddComponent<UIShopPresenter>();
        var menu = new GameObject("ContextMenu");
        // Same pattern as the bag: the menu is activated only after its root and button template
        // are assigned.
        menu.SetActive(false);
        var button = new GameObject("MenuButton");
        var menuButton = button.AddComponent<UIContextMenuButton>();
        Set(menuButton, "button", button.AddComponent<Button>());
        Set(menuButton, "text", button.AddComponent<TMPro.TextMeshProUGUI>());
        Menu = menu.AddComponent<UIContextMenu>();
        Set(Menu, "root", new GameObject("Root"));
        Set(Menu, "buttonPrefab", menuButton);
        menu.SetActive(true);

        // DataManager's Awake needs the build's GameConfig; the shop only asks it for the meta upgrades.
        var data = new GameObject("Data");
        // Left inactive for good, so DataManager's Awake never runs. Only the passive manifest is
        // filled in.
        data.SetActive(false);
        var dataManager = data.AddComponent<DataManager>();
        Set(dataManager, "passiveDataManifest", Resources.Load<PassiveDataManifest>("Manifests/PassiveDataManifest"));
        // Writes the static _Instance field directly, so code that reads it finds this DataManager
        // even though its Awake never ran.
        typeof(DataManager).GetField("_Instance", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, dataManager);

        // The roll button gets a Button and a child TextMeshProUGUI label. The reroll test reads
        // its IsInteractable.
        RollButton = new GameObject("Roll").AddComponent<UberButton>();
        RollButton.gameObject.AddComponent<Button>();
        new GameObject("Label").AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(RollButton.transform);

        Set(Screen, "itemRollService", rollService);
        Set(Screen, "characterInventoryGrid", Bag);
        Set(Screen, "shopPresenter", presenter);
        Set(Screen, "inventoryItemManifest", Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest"));
        Set(Screen, "btnRoll", RollButton);
        Set(Screen, "inventoryCombiner", root.AddComponent<InventoryCombiner>());
        Set(Screen, "_characterStatProvider", Hero.Object);
        Set(Screen, "_characterActor", Actor.Object);
        Set(Screen, "_levelSpawner", Floor.Object);
        Set(Screen, "_soundPlayer", Sound.Object);
        Set(Screen, "_unlockStatusProvider", Unlocks.Object);
        // The machine is moved to ItemManagement before the screen receives it, so the screen
        // starts in that state.
        var fsm = new MMStateMachine<InventoryState>(root, false);
        fsm.ChangeState(InventoryState.ItemManagement);
        Set(Screen, "_fsm", fsm);
    }
}
