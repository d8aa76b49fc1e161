/*
 * Builds the dependency-injection container for the game scene by finding scene MonoBehaviours and
 * registering each live instance under interfaces, so other code receives them by interface rather
 * than by searching the scene. Configure first publishes this scope through the static base field.
 * It then registers every component on the listed transforms whose class carries the auto-register
 * attribute. Next it looks up each manager once and registers it, either under all its interfaces
 * or under one named interface. It ends with two container-built singletons: a no-op shared-link
 * manager and the master game state machine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NORDEVEX;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using UnityEngine;
using VContainer;
using VContainer.Unity;

/// <summary>
/// GameLifetimeScope class that handled how scope container for all GameManager Scripts
/// </summary>
public class GameLifetimeScope : NORDEVEX.CoreLifetimeScope
{
    /// <summary>
    /// Transforms whose components are scanned for the auto-register attribute; only the components
    /// on each transform itself are read, not those on its children.
    /// </summary>
    [SerializeField]
    List<Transform> autoRegisterComponents;

    /// <summary>
    /// Runs while the scope builds its container, so every lookup below reflects the scene as
    /// loaded at that moment.
    /// </summary>
    protected override void Configure(IContainerBuilder builder)
    {


        Debug.Log($"GameLifeTimeScope Configure..");

        // Published before any registration, so code that reaches the scope statically sees this
        // instance once building begins.
        CoreLifetimeScope._Instance = this;

        foreach (Transform kv in autoRegisterComponents)
        {
            foreach (MonoBehaviour mb in kv.GetComponents<MonoBehaviour>())
            {
                // Components without the attribute are skipped, so placing a script on a listed
                // transform does not register it by itself.
                if (Attribute.GetCustomAttribute(mb.GetType(), typeof(AutoContainerRegisterAttribute)) != null)
                {
                    // Registered under every interface the component implements; the concrete type
                    // itself is not registered.
                    builder.RegisterInstance(mb).AsImplementedInterfaces();
                }
            }
        }

        var propProvider = FindObjectOfType<EntityPropProvider>();
        var providers = FindObjectsOfType<NORDEVEX.EntityPropProvider>();
        // With exactly one provider in the scene it is taken as is; otherwise the first whose name
        // starts with "GLOBAL_" wins, and none matching, or no provider at all, yields null.
        if (providers.Length == 1)
        {
            propProvider = providers[0];
        }
        else
        {
            propProvider = providers.ToList().Find(x => x.name.StartsWith("GLOBAL_"));
        }

        // Lookups without a true argument only find active objects, so a manager that is disabled
        // at load is not found.
        var gameManager = FindObjectOfType<TAGameManager>();
        var characterManager = FindObjectOfType<CharacterManager>();
        var dpsTracker = FindObjectOfType<DPSTracker>();
        var soundManager = FindObjectOfType<SoundManager>();
        var impactManager = FindObjectOfType<ImpactManager>();
        var autoSpawnManager = FindObjectOfType<AutoSpawnManager>();

        var inventoryManager = FindObjectOfType<UIInventoryManagementScreen>();
        var dragDropManager = FindObjectOfType<InventoryDragDropManager>();
        var mapGenerator = FindObjectOfType<MapGenerator>();
        var lightEffecManager = FindObjectOfType<LightEffectManager>();
        var breakableDropRuleProcessor = FindObjectOfType<BreakableDropRuleProcessor>();
        var playerDamageNumber = FindObjectOfType<PlayerDamageNumber>();

        var breakableManager = FindObjectOfType<BreakablePropManager>();
        var chestPropSpawner = FindObjectOfType<ChestSpawner>();
        var spawnPropManager = FindObjectOfType<SpawnPropManager>();
        var inventoryMovement = FindObjectOfType<InventoryMovement>();
        // The true argument also searches inactive objects, for components that start hidden, such
        // as this highlighter and the shop, temporary-inventory, ghosting and settings objects
        // below.
        var inventoryHighlighter = FindObjectOfType<InventoryHighlighter>(true);
        var cursorManager = FindObjectOfType<CursorManager>();

        var shop3dPosition = FindObjectOfType<ShopItem3DPosition>(true);
        var inventoryTemporary = FindObjectOfType<InventoryTemporaryPosition>(true);
        var inventoryTemporaryMovement = FindObjectOfType<InventoryTemporaryMovement>(true);
        var placementGhosting = FindObjectOfType<PlacementGhosting>(true);
        var uIItemInfo = FindObjectOfType<NORDEVEX.UI.UIItemInfo>();
        var uiSettingsController = FindObjectOfType<NORDEVEX.UI.UISettingsController>(true);
        var armoryManager = FindObjectOfType<UIArmoryRoomManagementScreen>();
        var trapManager = FindObjectOfType<TrapManager>();
        var dotweenECSCleaner = FindObjectOfType<DOTweenECSCleaner>(true);

        var armoryShopHighlighter = FindObjectOfType<ArmoryShopHighlighter>(true);
        var bonusPowerUpRuntimeManager = FindObjectOfType<BonusPowerUpRuntimeManager>();
        var screenSettingsManager = FindObjectOfType<ScreenSettingsManager>();
        var popUpManager = FindObjectOfType<PopUpManager>();
        var combineItemManager = FindObjectOfType<InventoryCombiner>();
        var mapGeneratorV2 = FindObjectOfType<NORDEVEX.DungeonGenerator.MapGeneratorV2>();
        var elevatorManager = FindObjectOfType<ElevatorManager>();
        var uiControllerManager = FindObjectOfType<UIControllerManager>();
        var featureManager = FindObjectOfType<FeatureManager>();
        var cameraProfileManager = FindObjectOfType<CameraProfileManager>();
        var inventoryDissolver = FindObjectOfType<InventoryDissolver>();
        var startAreaManager = FindObjectOfType<StartAreaManager>();

        builder.RegisterInstance(startAreaManager).AsImplementedInterfaces();   //StartAreaManager

        builder.RegisterInstance(gameManager).AsImplementedInterfaces();    //TAGameManager

        builder.RegisterInstance(characterManager).AsImplementedInterfaces();//CharacterManager

        builder.RegisterInstance(dpsTracker).AsImplementedInterfaces();//DPSTracker

        // Exposed only under these three interfaces, so any other interface the screen implements
        // cannot be resolved from this registration.
        builder.RegisterInstance(inventoryManager)
            .As<IInventoryTooltipManager, IInventoryManager, IInventoryActionManager>();

        builder.RegisterInstance(autoSpawnManager).AsImplementedInterfaces();//AutoSpawnManager

        builder.RegisterInstance(soundManager).AsImplementedInterfaces();//SoundManager

        builder.RegisterInstance(impactManager).AsImplementedInterfaces();//ImpactManager

        builder.RegisterInstance(dragDropManager)
            .AsImplementedInterfaces();//InventoryDragDropManager

        builder.RegisterInstance(mapGenerator).AsImplementedInterfaces();//MapGenerator

        builder.RegisterInstance(lightEffecManager).AsImplementedInterfaces();//LightEffectManager

        builder.RegisterInstance(breakableDropRuleProcessor).AsImplementedInterfaces();//BreakableDropRuleProcessor

        // Single-interface registrations like this one hide the instance's other interfaces from
        // the container.
        builder.RegisterInstance(playerDamageNumber).As<IDamageNumberProvider>();//PlayerDamageNumber

        builder.RegisterInstance(breakableManager).As<IBreakablePropManager>();//BreakablePropManager

        builder.RegisterInstance(chestPropSpawner).As<IChestSpawner>();//ChestSpawner

        builder.RegisterInstance(spawnPropManager).As<ISpawnPropManager>();//SpawnPropManager

        builder.RegisterInstance(inventoryMovement).As<IInventoryMovement>();//InventoryMovement

        builder.RegisterInstance(inventoryHighlighter).As<IInventoryHighlighter>();//InventoryHighlighter

        builder.RegisterInstance(cursorManager).As<ICursorManager>();//CursorManager
        
        builder.RegisterInstance(trapManager).As<ITrapManager>();//TrapManager

        builder.RegisterInstance(dotweenECSCleaner).As<IDOTweenECSCleaner>();//DOTweenECSCleaner

        builder.RegisterInstance(shop3dPosition).As<IShopItem3DProvider>();//ShopItem3DPosition

        builder.RegisterInstance(inventoryTemporary).As<IInventoryTemporary>();//InventoryTemporaryPosition

        builder.RegisterInstance(inventoryTemporaryMovement).As<IInventoryTemporaryMovement>();//InventoryTemporaryMovement

        builder.RegisterInstance(placementGhosting).As<IPlacementGhosting>();//PlacementGhosting

        builder.RegisterInstance(uIItemInfo).As<ITooltip>();//UIItemInfo

        builder.RegisterInstance(uiSettingsController).As<IUISettingsController>();//SettingsController

        builder.RegisterInstance(armoryManager).AsImplementedInterfaces();//UIArmoryRoomManagementScreen

        builder.RegisterInstance(armoryShopHighlighter).As<IArmoryShopHighlighter>();

        builder.RegisterInstance(bonusPowerUpRuntimeManager).As<IBonusPowerUpRuntimeProvider>();//BonusPowerUpRuntimeManager

        builder.RegisterInstance(combineItemManager).As<IInventoryCombiner>();//InventoryCombiner

        builder.RegisterInstance(mapGeneratorV2)
            .AsImplementedInterfaces();//mapGenerator

        builder.RegisterInstance(uiControllerManager).As<IUIControllerProvider>();//UIControllerManager

        builder.RegisterInstance(elevatorManager).As<IStageController>();//ElevatorManager

        builder.RegisterInstance(featureManager).As<IFeatureManager>(); //FeatureManager

        builder.RegisterInstance(inventoryDissolver).As<IInventoryDissolver>();//InventoryDissolver

        // The container creates this type once and shares it; it stands behind the shared-link
        // interface so that consumers can resolve it.
        builder.Register<DummySharedLinkManager>(Lifetime.Singleton).AsImplementedInterfaces();

        builder.RegisterInstance(cameraProfileManager).As<ICameraProfileManager>();

        // entity prop provider
        builder.RegisterInstance(propProvider).AsImplementedInterfaces();

        // Found and registered in one step, and exposed under all of its interfaces.
        var levelManager = FindObjectOfType<LevelManager>();
        builder.RegisterInstance(levelManager).AsImplementedInterfaces();

        builder.RegisterInstance(screenSettingsManager).AsImplementedInterfaces();

        builder.RegisterInstance(popUpManager).As<IPopUpManager>(); //PopUpManager

        // Registered by concrete type only, so consumers must ask for MasterGameStateMachine
        // itself; the container builds it once per scope.
        builder.Register<NORDEVEX.FSM.MasterGameStateMachine>(Lifetime.Singleton)
            .AsSelf(); // So we can inject the state machine throughout the game
    }

    /// <summary>
    /// No-op implementation: hit processing ignores its input and link creation always returns 0,
    /// whatever health, position or radius is passed.
    /// </summary>
    public class DummySharedLinkManager : ISharedLinkManager
    {
        public void ProcessHealthLinkHits(Unity.Collections.NativeList<HealthLinkHit> hits) { }
        public int CreateHealthLink(float totalHealth, Unity.Mathematics.float3 position, BuffDomainType buffDomainType, float buffDomainRadius) => 0;
    }
}
