using System.Collections.Generic;
using System.Linq;
using NORDEVEX;
using NORDEVEX.UI;
using Unity.Entities;
using UnityEngine;
using Xunit;

// The ranged weapons as a user gets them: from the scene as Player loads it into a floor, each weapon item in turn is
// put alone in the hero's bag through the shop screen's own placing call, the hero's weapons are synchronised with the
// bag as a new floor does, and the floor is played until the hit system (CastingSystem) has credited that item with a
// kill, which it does only for damage the item's own attacks dealt. When a floor ends, the shop's Next Floor brings
// the next one.
public class RangedWeaponJobTests
{
    const string Screen = "Game/Canvas/InventoryManagementScreen";

    // The items that carry the ranged weapon classes (model controller + behaviour on StandardRangedWeapon).
    static readonly ItemID[] Weapons =
    {
        ItemID.CrossBow1,           // AdvancedCrossbowController + PassthroughOnCritBehavior
        ItemID.CrossBow2,           // CrossvolverController + ReloadBehavior
        ItemID.CrossBow5,           // RangedWeaponController + MultipleProjectilesBehavior
        ItemID.CrossbowMinigun,     // LoopingRangedWeaponController, burst shot
        ItemID.Staff1,              // StaffController
        ItemID.Staff3,              // StaffController + StaffOfFireballBehavior
        ItemID.Cannon,              // RangedWeaponController + OnImpactBehavior
        ItemID.Wand1,               // BeamBehavior (BeamEmitterV2)
        ItemID.Wand2,               // IceWandBehavior
        ItemID.Wand3,               // FlameBehavior
        ItemID.Wand4,               // BeamCastingWeaponBehavior (BeamController)
        ItemID.Throw1,              // ThrowingDaggerController + ThrowDaggerBehavior
        ItemID.Throw2,              // ThrowingStarController
        ItemID.Throw3,              // ThrowHammerController
        ItemID.AlchemyLauncher,     // AlchemyLauncherController + AlchemyLauncherBehavior
    };

    static int EnemiesAlive() => World.DefaultGameObjectInjectionWorld.EntityManager.CreateEntityQuery(typeof(UnitMoveComponent)).CalculateEntityCount();
    static bool Shown(string path) => Host.FindByPath(path)?.activeInHierarchy == true;

    static IEnumerable<string> IntoTheGate() => new[] { "frames 10", "click Game/MainMenuRoot/MenuCanvas/MainMenuScreen/Buttons/Start", "frames 60" }
        .Concat(Enumerable.Repeat("press Left Vertical+", 16)).Concat(new[] { "frames 2", "press EnterGate" });

    // The bag emptied, then the item placed where the bag finds room, through the shop screen's placing call.
    static void PutAloneInTheBag(InstancedItem item)
    {
        var bag = Host.FindByPath(Screen + "/InventoryGrid").GetComponent<SuperInventoryGrid>();
        foreach (var placed in bag.AllPlacedItems().ToList()) bag.RemoveItem(placed);
        var at = bag.FindInsertPosition(item.ItemData);
        Host.FindByPath(Screen).GetComponent<UIInventoryManagementScreen>().PlaceItem(item, at.position, at.dir, true);
    }

    [Fact]
    public void EachRangedWeaponAloneInTheBagKillsAFloorsCreepThroughTheHitSystem()
    {
        PlayerSession.NewSaveFolder();
        var kills = new Dictionary<ItemID, int>();
        var items = Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest");
        IEnumerable<string> Script()
        {
            foreach (var c in IntoTheGate()) yield return c;
            foreach (var id in Weapons)
            {
                var item = new InstancedItem(items.GetItem(id), ItemRarity.Tier1);
                for (int tries = 0; tries < 3 && item.KillCount == 0; tries++)
                {
                    for (int n = 0; n < 3000 && EnemiesAlive() == 0; n += 30)
                        yield return Shown(Screen + "/BtnNextLevel") ? "click " + Screen + "/BtnNextLevel" : "frames 30";
                    PutAloneInTheBag(item);
                    UnityEngine.Object.FindObjectOfType<CharacterManager>().SynchronizeWeapons();
                    for (int n = 0; n < 600 && item.KillCount == 0 && !Shown(Screen); n += 10) yield return "frames 10";
                }
                kills[id] = item.KillCount;
            }
        }
        PlayerSession.Play(Script());

        Assert.All(Weapons, id => Assert.True(kills[id] > 0, $"{id} killed no creep"));
    }
}
