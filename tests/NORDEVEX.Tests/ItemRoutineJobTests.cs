using System;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX;
using NORDEVEX.FSM;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;
using Xunit;

// The items whose routines do their work as a user gets them: bought in the shop between floors (the buy button's
// PurchaseItem), a consumable used up as it lands in the bag (its NodeRoutine), a passive one working from the bag
// through CharacterManager's hooks (its ItemBehaviorRoutine) on the next floor; and a weapon's status proc put on the
// creep it hits, where StatusEffectSystem burns it.
public class ItemRoutineJobTests
{
    const string Screen = "Game/Canvas/InventoryManagementScreen";

    static T Get<T>() => CoreLifetimeScope.SharedContainer.Resolve<T>();
    static CharacterManager Hero => UnityEngine.Object.FindObjectOfType<CharacterManager>();
    static UIInventoryManagementScreen Shop => Host.FindByPath(Screen).GetComponent<UIInventoryManagementScreen>();
    static EntityManager Em => World.DefaultGameObjectInjectionWorld.EntityManager;
    static Entity[] All(params ComponentType[] types) => Em.CreateEntityQuery(types).ToEntityArray(Allocator.Temp).ToArray();
    static bool Playing => GameStateMachine.Instance.IsState(StateID.GamePlaying) && Get<ILevelSpawner>().IsLevelStarted;
    static float Stat(PowerUpStatID id) => Hero.GetRealCharacterStat().GetStatByID(id);
    static bool Buy(ItemID id) => Shop.PurchaseItem(new InstancedItem(Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest").GetItem(id), ItemRarity.Tier1));
    static bool InBag(ItemID id) => Shop.AllInstancedItems().Any(i => i.ItemData.ItemID == id);

    // The explosions an item's routine sets off: attack entities of no weapon, hitting by hand.
    static AttackComponent[] Explosions() => All(typeof(AttackComponent)).Select(e => Em.GetComponentData<AttackComponent>(e))
        .Where(a => a.weapon == ItemID.None && a.manually).ToArray();

    static readonly PowerUpStatID[] Powers = { PowerUpStatID.MeleePower, PowerUpStatID.ProjectilePower, PowerUpStatID.MagicPower };
    static readonly PowerUpStatID[] Rainbow = { PowerUpStatID.Damage, PowerUpStatID.AttackSpeed, PowerUpStatID.CritChance };

    // Each consumable as its data promises: what it changes, taken before it is bought and compared after (the stat
    // rebuilt on the purchase), and the commands its effect asks for.
    static readonly (ItemID item, string[] then, Func<Func<bool>> promise)[] Consumables =
    {
        // +2 to one power, by the Knight's bonus on it (melee power +50%).
        (ItemID.PotionStatUpgrade, new string[0], () =>
        {
            var before = Powers.Select(Stat).ToArray();
            return () =>
            {
                var raised = Powers.Select((id, i) => (id, by: Stat(id) - before[i])).Where(r => r.by != 0).ToArray();
                return raised.Length == 1 && raised[0].by == 2 * (raised[0].id == PowerUpStatID.MeleePower ? 1.5f : 1f);
            };
        }),
        (ItemID.PotionLiquidRainbow, new string[0], () =>
        {
            var before = Rainbow.Select(Stat).ToArray();
            return () =>
            {
                var raised = Rainbow.Select((id, i) => Stat(id) - before[i]).Where(d => d != 0).OrderBy(d => d).ToArray();
                return raised.Length == 2 && raised[0] >= 1 && raised[1] >= 2 && raised[1] <= 4;
            };
        }),
        // It opens the level-up panel with one point: the expansion unlocks one more cell.
        (ItemID.PotionInventoryUpgrade, new[] { "click " + Screen + "/LevelUp/Panel/Buttons/ExpansionButton(Clone)", "frames 60" },
            () => { var cells = Shop.AllCellUnLockInventory(); return () => Shop.AllCellUnLockInventory() == cells + 1; }),
        (ItemID.LifeStone, new string[0], () => { var before = Hero.RevivalCount; return () => Hero.RevivalCount == before + 1; }),
        (ItemID.CoinBurnt, new string[0], () => { var gold = Hero.Gold; return () => Hero.Gold == gold - 1; }),
        // For the next floor only: the temporary power-ups come on top of the rebuilt stat.
        (ItemID.Wineflask, new string[0], () =>
        {
            var before = Stat(PowerUpStatID.Damage);
            return () => Hero.GetRealCharacterStat().GetStatByID(PowerUpStatID.Damage) == before + 20;
        }),
    };

    [Fact]
    public void EachItemsRoutineDoesItsWorkFromTheBagAndAWeaponsBurnBurnsTheCreepItHits()
    {
        PlayerSession.NewSaveFolder();
        var failed = new List<string>();
        var heals = new List<(HealthRestorationSource source, int amount)>();
        var dodgeBlasts = new List<float>();
        var seen = new HashSet<ItemID>();
        bool drained = false;
        var healthsAtStart = "";
        IEnumerable<string> Script()
        {
            foreach (var c in ShopJobTests.ToTheDevShop(hurt: 4)) yield return c;   // the hero hurt on the floor
            foreach (var (item, then, promise) in Consumables)
            {
                var kept = promise();
                if (!Buy(item)) failed.Add(item + ": not bought");
                yield return "frames 2";
                foreach (var c in then) yield return c;
                if (InBag(item) || !kept()) failed.Add(item + ": " + (InBag(item) ? "left in the bag" : "promise not kept"));
            }

            // The healing items: more from every source, the normal source capped (the hero was hurt on the floor).
            Buy(ItemID.HerbPack);
            Buy(ItemID.DevilHorn);
            yield return "frames 2";
            var health = Hero.Health;
            Hero.RestoreHealthpoint(4, false, false, HealthRestorationSource.Pickup);
            if (Hero.Health != health + 5) failed.Add($"HerbPack: a heal of 4 gave {Hero.Health - health}");
            health = Hero.Health;
            Hero.RestoreHealthpoint(4, false, false, HealthRestorationSource.Normal);
            if (Hero.Health != health + 2) failed.Add($"DevilHorn: a normal heal of 4 gave {Hero.Health - health}");

            // The passive items and a weapon whose fireball leaves burning ground, for the next floor.
            foreach (var item in new[] { ItemID.Shield2, ItemID.Staff3, ItemID.SacredLeaf, ItemID.VampireHeart, ItemID.TurtleShell, ItemID.Barrel,
                         ItemID.HolyRelic, ItemID.Boot_Stomping, ItemID.AssassinMask, ItemID.SmokePellets })
                if (!Buy(item)) failed.Add(item + ": not bought");
            yield return "frames 2";
            Hero.eventCharacterHealed += (source, amount) => heals.Add((source, amount));
            Hero.eventCharacterDodged += () => dodgeBlasts.AddRange(Explosions().Select(x => x.damage));
            yield return "click " + Screen + "/BtnNextLevel";
            for (int n = 0; n < 100 && !Playing; n++) yield return "frames 10";

            var stat = Hero.CharacterStat;
            float melee = stat.GetStatByID(PowerUpStatID.MeleePower), armor = stat.GetStatByID(PowerUpStatID.Armor);
            // Each floor starts healing by the leaf's stat (times the herbs' healing), and with the shell's glow.
            if (heals.Contains((HealthRestorationSource.HolyRelic, Mathf.FloorToInt(stat.GetStatByID(PowerUpStatID.Recovery) * 1.25f)))) seen.Add(ItemID.SacredLeaf);
            if (Hero.SetShieldVFX && Hero.HaveShield) seen.Add(ItemID.TurtleShell);
            // A chest falls as a barrel of one hit point holding its bombs: two, and one more for each 10 luck.
            yield return "key C";
            yield return "frames 2";
            var level = Get<ILevelSpawner>().CurrentLevelData.level;
            if (All(typeof(BreakablePropComponent)).Select(e => Em.GetComponentData<BreakablePropComponent>(e)).Any(b => b.type == BreakableEntityType.ItemBarrelWood
                    && b.hp == 1 && b.parameters.x == 2 + Mathf.Clamp(Mathf.FloorToInt(0.1f * Hero.Luck), 0, 5) && b.parameters.z == 5 * (level + 1) * 0.5f))
                seen.Add(ItemID.Barrel);
            // A creep beside the hero, inside the relic's domain.
            var heroAt = Get<IHeroPositionProvider>().TargetPosition3;
            var marked = Get<ISpawnerManager>().ExecuteSpawnCommand(EnemyID.Creep1, heroAt + new float3(2f, 0, 0));
            yield return "frames 2";
            if (Em.Exists(marked) && Em.GetBuffer<StatusEffectComponent>(marked).AsEnumerable().Any(e => e.statusID == StatusEffectID.ConquerorsBlessing_Indicator)) seen.Add(ItemID.HolyRelic);
            // The dash sets off its explosion: its damage by melee power and armor.
            yield return "press Skill";
            yield return "frames 1";
            if (Explosions().Any(x => x.impactType == ImpactType.Worst && x.damage == 2 + melee + armor)) seen.Add(ItemID.Boot_Stomping);

            // The floor goes on: the heart drains health while no hit reaches it (the shield pool stays), and a creep
            // in the fireball's burning ground burns.
            var (lastHealth, lastShield) = (Hero.Health, Hero.CurrentShieldValue);
            var burning = Entity.Null;
            for (int f = 0; f < 1200 && !(drained && seen.Contains(ItemID.Staff3)); f++)
            {
                yield return "frames 1";
                if (Hero.CurrentShieldValue == lastShield && lastShield > 0 && Hero.Health < lastHealth) drained = true;
                (lastHealth, lastShield) = (Hero.Health, Hero.CurrentShieldValue);
                // The burning ground once the fireball's blast is over.
                var staff = All(typeof(AttackComponent), typeof(Translation)).Where(e => Em.GetComponentData<AttackComponent>(e).weapon == ItemID.Staff3).ToArray();
                var fire = staff.Any(e => !Em.GetComponentData<AttackComponent>(e).hasProc) ? Entity.Null
                    : staff.FirstOrDefault(e => Em.GetComponentData<AttackComponent>(e).procData.statusEffectID == StatusEffectID.Burn);
                if (burning != Entity.Null && !Em.Exists(burning)) burning = Entity.Null;
                if (burning == Entity.Null && fire != Entity.Null) burning = Get<ISpawnerManager>().ExecuteSpawnCommand(EnemyID.Creep1, Em.GetComponentData<Translation>(fire).Value);
                if (burning != Entity.Null && Em.GetBuffer<StatusEffectComponent>(burning).AsEnumerable().Any(e => e.statusID == StatusEffectID.Burn && e.isEnemy && e.accumulatedValue > 0))
                    seen.Add(ItemID.Staff3);
            }
            if (drained) seen.Add(ItemID.VampireHeart);
            // A critical kill of the bag's weapons gives the spent dash back before its cooldown is over: the weapons
            // kill the creeps that come, the hero dashing again whenever the dash is back of itself.
            var dash = UnityEngine.Object.FindObjectOfType<DashAction>();
            bool Spent() => dash.CooldownRecoverProgress.Any(p => p < 1);
            var dashedAt = float.MinValue;   // a dash of this loop's
            for (int frame = 0; frame < 7200 && !seen.Contains(ItemID.AssassinMask); frame += 4)
            {
                if (!Playing) dashedAt = float.MinValue;
                else if (!Spent() && Time.time < dashedAt + dash.Cooldown - 0.1f) seen.Add(ItemID.AssassinMask);
                else if (!Spent())
                {
                    yield return "press Skill";
                    dashedAt = Spent() ? Time.time : float.MinValue;
                }
                yield return WeaponJobTests.Hunt(frame);
            }

            // Hits until one is dodged (the pellets' explosion, by melee power) and one is blocked (the shield's, by
            // armor). A hit that is not dodged makes the hero immune for a second. A floor the weapons have cleared
            // meanwhile is left for the next, where the hero takes hits again.
            for (int i = 0; i < 40 && !(dodgeBlasts.Count > 0 && seen.Contains(ItemID.Shield2)); i++)
            {
                for (int n = 0; n < 300 && !Playing; n++) yield return WeaponJobTests.Hunt(n);
                var dodges = dodgeBlasts.Count;
                Hero.AddDamage(1);
                if (Explosions().Any(x => x.impactType == ImpactType.Strong && x.damage == 5 + armor)) seen.Add(ItemID.Shield2);
                yield return dodgeBlasts.Count > dodges ? "frames 1" : "frames 65";
            }
            if (dodgeBlasts.Contains(5 + melee)) seen.Add(ItemID.SmokePellets);

            // The elixir: the floor after the one it was bought on starts with the hero at 1 health (the leaf, which
            // would heal at the start, is taken out).
            yield return "key V";
            for (int n = 0; n < 600 && Host.FindByPath(Screen)?.activeInHierarchy != true; n += 30) yield return "frames 30";
            var bag = Host.FindByPath(Screen + "/InventoryGrid").GetComponent<NORDEVEX.UI.InventoryGrid>();
            bag.RemoveItem(bag.AllPlacedItems().First(p => p.ItemData.ItemID == ItemID.SacredLeaf));
            if (!Buy(ItemID.ElixirLastBreath)) failed.Add("ElixirLastBreath: not bought");
            var healths = new List<float>();
            Hero.eventCharacterHealthUpdated += () => healths.Add(Hero.Health);
            yield return "click " + Screen + "/BtnNextLevel";
            for (int n = 0; n < 100 && !Playing; n++) yield return "frames 10";
            healthsAtStart = string.Join(",", healths);
            if (healths.Contains(1)) seen.Add(ItemID.ElixirLastBreath);
        }
        var output = PlayerSession.Play(Script());

        Assert.Contains("AddGoldRoutine...", output);   // the burnt coin's routine only logs
        foreach (var item in new[] { ItemID.SacredLeaf, ItemID.TurtleShell, ItemID.Barrel, ItemID.Boot_Stomping, ItemID.AssassinMask, ItemID.VampireHeart,
                     ItemID.Shield2, ItemID.HolyRelic, ItemID.Staff3, ItemID.SmokePellets, ItemID.ElixirLastBreath })
            if (!seen.Contains(item)) failed.Add(item + ": not shown");
        Assert.True(failed.Count == 0, string.Join("\n", failed) + $"\nheals {string.Join(",", heals)}, dodge blasts {string.Join(",", dodgeBlasts)}, health as the last floor started {healthsAtStart}");
    }
}
