using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using NORDEVEX;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using UnityEngine;
using VContainer;
using Xunit;

// The item power-ups as a user meets them: from the scene as Player loads it into the first shop (a developer build:
// V wins the floor, G gives gold), each item in turn is bought and dropped on the bag cell beside the sword (or its
// partner) through the shop screen's own purchase and placing calls, as a shop item dragged onto the bag is; the bag
// rebuilds the hero's stats, and the stat, weapon value or item state that the item's resolvers, dynamic power-ups,
// tags and set bonuses promise is read from the game, and its tooltip reads in the game's language. The gloves (after
// a dodge) and the banner (after its kills) are tried on the next floor.
public class ItemPowerUpJobTests
{
    const string Screen = "Game/Canvas/InventoryManagementScreen";

    static CharacterManager Hero => UnityEngine.Object.FindObjectOfType<CharacterManager>();
    static UIInventoryManagementScreen Shop => Host.FindByPath(Screen).GetComponent<UIInventoryManagementScreen>();
    static SuperInventoryGrid Bag => Host.FindByPath(Screen + "/InventoryGrid").GetComponent<SuperInventoryGrid>();
    static InventoryItemManifest Items => Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest");

    static InstancedItem sword;

    // Paid and dropped on the cell (InventoryDragDropManager3D's drop of a shop item on the bag).
    static InstancedItem Drop(ItemID id, int x, int y)
    {
        var item = new InstancedItem(Items.GetItem(id), ItemRarity.Tier1);
        Assert.True(Shop.CheckCanPurchaseItem(item, true), id + " not affordable");
        Shop.PlaceItem(item, new Vector2Int(x, y), Dir.Down, true);
        Assert.Contains(item, Bag.AllInstancedItems());
        return item;
    }

    static void Empty()
    {
        foreach (var p in Bag.AllPlacedItems().ToList()) Bag.RemoveItem(p);
    }

    static float Speed(InstancedItem w) => Hero.GetWeaponAttackSpeed((InventoryWeaponData)w.ItemData, w.Rarity, w);
    static float Stat(PowerUpStatID id) => Hero.CharacterStat.GetStatByID(id);
    static readonly Func<float> SwordSpeed = () => Speed(sword), Armor = () => Hero.Armor, Melee = () => Hero.MeleePower,
        MaxHealth = () => Hero.MaxHealth, Luck = () => Stat(PowerUpStatID.Luck), Tier = () => (float)sword.Rarity,
        SwordCrit = () => Hero.GetWeaponCritChance((InventoryWeaponData)sword.ItemData, sword.Rarity, sword),
        SwordMagicScale = () => sword.DynamicTieredDamage.Sum(d => d.magicScale), Trinket = () => sword.HasTag(Resources.Load<ItemTag>("Manifests/Tags/Trinket")) ? 1 : 0;

    // Each item beside the sword, and what it changes from the value before it came (b).
    static readonly (ItemID item, (Func<float> read, Func<float, float> expected)[] checks)[] Cases =
    {
        (ItemID.Boot_1, new[] { (SwordSpeed, new Func<float, float>(b => b * 100 / 105)) }),   // AcceleratorSpeedResolver at rest: +5%
        (ItemID.Belt_1, new[] { (Armor, new Func<float, float>(b => b + 2)), (MaxHealth, b => b + 10) }),   // ItemStatResolver: its 10 vitality x 0.2
        (ItemID.TurtleShell, new[] { (Armor, new Func<float, float>(b => b + 5)), (Melee, b => b + Hero.Armor) }),   // HeroStationary(+ConvertStat)Resolver: +1 melee per armor
        (ItemID.Amulet_1, new[] { (MaxHealth, new Func<float, float>(b => b + 20)), (Luck, b => b + 2) }),   // StaticCharacterStatResolver; ItemCount x 1
        (ItemID.Dice, new[] { (SwordCrit, new Func<float, float>(b => 0.25f)) }),   // FixedStatResolver
        (ItemID.Crown_1, new[] { (Luck, new Func<float, float>(b => b + 10 * 1.5f)) }),   // DynamicAddSetBonusResolver: a Trinket pair, 50% stronger
        (ItemID.Rune1, new[] { (Luck, new Func<float, float>(b => b + 10)), (Trinket, b => 1) }),   // DynamicAddTagResolver: the sword a Trinket
        (ItemID.Grimoire, new[] { (SwordMagicScale, new Func<float, float>(b => b + 0.5f)) }),   // DynamicAddTieredDamageResolver: half its strength scale
    };

    // Pointing at the bag item at (x, 0) opens its tooltip after half a second.
    static IEnumerable<string> PointAt(ItemID id, int x) => new[] { $"click {Screen}/InventoryGrid/Items/Item_{id}_{x}_0/{id}(Clone)", "frames 40" };

    [Fact]
    public void EachItemInTheBagGivesWhatItsPowerUpsTagsAndSetBonusesPromise()
    {
        PlayerSession.NewSaveFolder();
        var failed = new List<string>();
        void Check(string what, float expected, float actual)
        {
            if (Mathf.Abs(expected - actual) > 1e-3f) failed.Add($"{what}: expected {expected}, got {actual}");
        }
        var shown = new List<ItemID>();
        bool unlocked = false;
        IEnumerable<string> ShowTooltip(ItemID id, int x)
        {
            foreach (var c in PointAt(id, x)) yield return c;
            yield return "show Game/Canvas/ItemInfo/Content";
            shown.Add(id);
        }
        IEnumerable<string> Script()
        {
            foreach (var c in ShopJobTests.ToTheDevShop()) yield return c;
            yield return "frames 2";

            foreach (var (item, checks) in Cases)
            {
                Empty();
                sword = Drop(ItemID.Sword1, 0, 0);
                var before = checks.Select(c => c.read()).ToList();
                Drop(item, 1, 0);
                for (int i = 0; i < checks.Length; i++) Check($"{item} #{i}", checks[i].expected(before[i]), checks[i].read());
                foreach (var c in ShowTooltip(item, 1)) yield return c;
                foreach (var c in PointAt(ItemID.Sword1, 0)) yield return c;   // off the item, so the next one's tooltip opens
            }

            // The anvil's menu upgrades the sword a tier, without item combining, and the anvil is used up.
            Empty();
            sword = Drop(ItemID.Sword1, 0, 0);
            var tier = Tier();
            Drop(ItemID.ArcaneAnvil, 1, 0);
            foreach (var c in ShowTooltip(ItemID.ArcaneAnvil, 1)) yield return c;
            yield return $"rclick {Screen}/InventoryGrid/Items/Item_ArcaneAnvil_1_0/ArcaneAnvil(Clone)";
            yield return "click Game/Canvas/ItemInfo/ContextMenu/Root/Upgrade";
            foreach (var c in PointAt(ItemID.Sword1, 0)) yield return c;
            yield return "click Game/Canvas/InventoryCombiner/Controller/Combine";
            for (int n = 0; n < 100 && Host.FindByPath("Game/Canvas/InventoryCombiner").GetComponent<InventoryCombiner>().IsCombining(); n++) yield return "frames 10";
            Check("anvil's upgrade", tier + 1, Tier());
            Check("anvil used up", 0, Bag.AllPlacedItems().Count(p => p.ItemData.ItemID == ItemID.ArcaneAnvil));

            // The boots' bonus stops while the sword touches a shield (MatchRuleResolver).
            Empty();
            sword = Drop(ItemID.Sword1, 0, 0);
            Drop(ItemID.Boot_1, 1, 0);
            var speed = SwordSpeed();
            Drop(ItemID.Shield1, 1, 1);
            Check("boots beside shield", speed * 105 / 100, SwordSpeed());

            // The cleaver gains its hero's armor as damage; beside the punisher the hero gains damage for crit chance.
            Empty();
            var cleaver = Drop(ItemID.WP_U_AbyssalCleaver, 0, 0);
            var data = (InventoryWeaponData)cleaver.ItemData;
            Check("cleaver", Stat(PowerUpStatID.Armor), Hero.GetWeaponDamage(data, cleaver.Rarity, cleaver)
                - Hero.GetScaledDamage(InventoryItemData.GetTieredDamage(data.damage, cleaver.Rarity)));
            var damage = Stat(PowerUpStatID.Damage);
            Drop(ItemID.WP_U_DivinePunisher, 1, 0);
            Check("punisher beside cleaver", damage + Stat(PowerUpStatID.CritChance), Stat(PowerUpStatID.Damage));
            foreach (var c in ShowTooltip(ItemID.WP_U_DivinePunisher, 1).Concat(ShowTooltip(ItemID.WP_U_AbyssalCleaver, 0))) yield return c;

            // On the next floor: a dodge speeds the gloves' neighbour up for two seconds, and the banner's kills pay.
            Empty();
            sword = Drop(ItemID.Sword1, 0, 0);
            Drop(ItemID.Glove_1, 1, 0);
            var banner = Drop(ItemID.WP_U_BannerOfHeaven, 2, 0);
            foreach (var c in ShowTooltip(ItemID.WP_U_BannerOfHeaven, 2).Concat(ShowTooltip(ItemID.Glove_1, 1))) yield return c;
            // All of them in the shop's pool without an armory unlock.
            var unlocks = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
            unlocked = shown.All(id => unlocks.IsItemUnlocked(Items.GetItem(id), out _));
            yield return "click " + Screen + "/BtnNextLevel";
            for (int n = 0; n < 100 && !(GameStateMachine.Instance.IsState(StateID.GamePlaying) && CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>().IsLevelStarted); n++)
                yield return "frames 10";
            var bannerData = (InventoryWeaponData)banner.ItemData;
            damage = Hero.GetWeaponDamage(bannerData, banner.Rarity, banner);   // on the floor, before its first kill
            // The floor's weapon sync has loaded the banner, and a dodge the floor's creeps caused is over.
            var weapons = CoreLifetimeScope.SharedContainer.Resolve<IWeaponPlayerManager>();
            for (int n = 0; n < 60 && (!weapons.WeaponPlayers.Any(w => w.InstancedItem.InstanceID == banner.InstanceID) || Time.time < Hero.DodgeTime + 2); n++) yield return "frames 10";
            Check("gloves' damage on the sword", 2, sword.PowerUps.Where(p => p.itemStatID == ItemStatID.Damage).Sum(p => p.value));
            speed = SwordSpeed();
            var dodgedAt = Hero.DodgeTime;
            for (int i = 0; i < 120 && Hero.DodgeTime == dodgedAt; i++)
            {
                Hero.AddDamage(1);
                yield return "frames 20";
            }
            Check("gloves after a dodge", speed * 100 / 125, SwordSpeed());
            // The banner and the sword kill the creeps that come until the banner has ten kills.
            for (int frame = 0; frame < 7200 && banner.KillCount < 10; frame += 4) yield return WeaponJobTests.Hunt(frame);
            if (banner.KillCount < 10) failed.Add($"banner: {banner.KillCount} kills");
            Check("banner after 10 kills", damage + 5, Hero.GetWeaponDamage(bannerData, banner.Rarity, banner));
            Check("banner's stat gain", 2, banner.runtimeBonusPowerup?.Values.Sum() ?? 0);
        }
        var shows = PlayerSession.Shows(PlayerSession.Play(Script()));

        Assert.True(failed.Count == 0, string.Join("\n", failed));
        Assert.True(unlocked);
        Assert.Equal(shown.Count, shows.Count);
        for (int i = 0; i < shown.Count; i++)
        {
            Assert.DoesNotContain("[", shows[i]);
            Assert.Contains(LocalizationManager.GetTranslation(Items.GetItem(shown[i]).GetTermItemName()), shows[i]);
            // Name, tag and at least one line of what the item does.
            Assert.True(shows[i].Split('\n').Count(l => l.Contains("TooltipLine(Clone)  \"")) >= 3, shows[i]);
        }
        // The punisher's own resolver tells of the cleaver beside it.
        Assert.Contains(LocalizationManager.GetTranslation("Weapon_WP_U_AbyssalCleaver_Name"), shows[shown.IndexOf(ItemID.WP_U_DivinePunisher)]);
    }
}
