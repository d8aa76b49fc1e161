/*
 * Keeps the player's persistent meta-progression for the whole session and writes it through Easy
 * Save (ES3) as it changes. Awake makes the first instance a scene-surviving singleton and loads
 * the config and manifests from Resources. It then starts the optional Steam and backend prefabs,
 * repairs a corrupt save, reads the saved values into fields and applies command-line switches to
 * the config. After that it loads the settings screens' saved values and starts enemy asset
 * loading. Most mutators update the in-memory field, save it at once under its key and raise an
 * event. The cutscene and run-count helpers skip the fields and read or write ES3 directly on
 * every call.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;

namespace NORDEVEX;

[DefaultExecutionOrder(-102)]
public partial class DataManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in the inspector; LoadAssets reads every enemy ID from it, so it must be set on the
    /// instance that survives Awake.
    /// </summary>
    [SerializeField] private EnemyManifest enemyManifest;
    /// <summary>
    /// Set only by the first Awake; later instances destroy themselves, and it stays null until
    /// that Awake has run.
    /// </summary>
    private static DataManager _Instance;

    /// <summary>
    /// Held in memory only and never saved, so it resets on each launch.
    /// </summary>
    private CharacterData _selectedCharacter;

    private DifficultyModifierData _selectedDifficultyModifier;

    private GameConfig _gameConfig;
    private AssetService _assetService;
    private PassiveDataManifest passiveDataManifest;
    /// <summary>
    /// Unlocked armory items stored as ItemID names, not enum values; readers parse them back with
    /// Enum.TryParse and skip names that no longer parse.
    /// </summary>
    private List<string> _unlockItems;
    private GlobalGameData _globalGameData;
    /// <summary>
    /// At most one entry per characterID when only SaveStarterSelectionData adds, because it
    /// replaces an existing match instead of appending.
    /// </summary>
    private List<StarterSelectionData> _starterSelectionDatas;
    /// <summary>
    /// One record per characterID holding that character's best difficulty; SaveDifficulty only
    /// ever raises it.
    /// </summary>
    private List<DifficultyCharacterData> _difficultyCharacterDatas;
    private bool _armoryUnlocked;
    private bool _monolithActivated;
    private int _keyGuideCount;
    /// <summary>
    /// One entry per PassiveID, created at level 1 by the first UpgradePassive call for that
    /// passive.
    /// </summary>
    private List<GlobalPassiveUpgrade> _passiveUpgrades;

    private InventoryItemManifest _inventoryItemManifest;
    public const int DefaultFPSLimitValue = 60;
    public const bool DefaultFPSLimitEnabled = false;
    public const int DefaultVSyncValue = 1;

    private const string saveGameFileName = "SaveGame.es3";
    /// <summary>
    /// These strings are the keys in the save file, so renaming one makes data saved under the old
    /// key look absent and load its default.
    /// </summary>
    private const string saveKeyGameData = "gameData";
    private const string saveKeyUnlockedItems = "unlockedItems";
    private const string saveKeyArmory = "armory";
    private const string saveKeyMonolith = "monolith";
    private const string saveKeyPassiveUpgrades = "passiveUpgrades";
    private const string saveKeyRefundDataPassiveUpgrades = "refundDataPassiveUpgrades";
    private const string saveKeyDifficultyCharacter = "characterProgress";
    private const string saveKeyStarterSelection = "characterStaterSelection";
    private const string saveKeyUnlockStatue = "unlockStatue";
    private const string saveKeyKeyGuide = "keyGuide";
    private const string saveKeyTotalNumberRun = "totalNumberRun";
    private const string saveKeyPlayArmoryCutScene = "hadPlayArmoryCutScene";
    private const string saveKeyHadEnterArmory = "hadEnterArmoryRoom";
    private const string saveKeyHadActivateArmoryTable = "hadActivateArmoryTable";
    private const string saveKeyDebugBuild = "debugBuild";

    /// <summary>
    /// DefaultExecutionOrder(-102) runs this Awake before scripts with a higher order, so they can
    /// read Instance in their own Awake.
    /// </summary>
    public static DataManager Instance => _Instance;

    public CharacterData SelectedCharacter
    {
        get => _selectedCharacter;
        set => _selectedCharacter = value;
    }

    public bool IsArmoryUnlocked => _armoryUnlocked;

    public bool IsMonolithActivated => _monolithActivated;

    public DifficultyModifierData SelectedDifficultyModifier => _selectedDifficultyModifier;

    public GameConfig GameConfig => _gameConfig;

    public List<GlobalPassiveUpgrade> PassiveUpgrades => _passiveUpgrades;

    public AssetService AssetService => _assetService;

    public GlobalGameData GlobalGameData => _globalGameData;

    public List<StarterSelectionData> StarterSelectionDatas => _starterSelectionDatas;

    public List<DifficultyCharacterData> DifficultyCharacterDatas => _difficultyCharacterDatas;

    public event System.Action OnChangeMaterialValue;
    public event System.Action OnUnlockItem;

    public event System.Action<DifficultyModifierData> OnDifficultyUpdate;
    /// <summary>
    /// A public delegate field, not an event, so any caller can invoke it, and assigning it with =
    /// replaces all other handlers.
    /// </summary>
    public System.Action<PassiveID> eventPassiveUpdated;

    /// <summary>
    /// A duplicate instance returns from Awake before LoadAssets, so its _assetService is null and
    /// the ?. skips the release.
    /// </summary>
    private void OnDestroy()
    {
        _assetService?.ReleaseResouces();
    }

    private void Awake()
    {
        Debug.Log("[DataManager] Awake");

        if (_Instance == null)
        {
            _Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // Returning here keeps a duplicate from reloading data or starting a second Steam or
            // backend object.
            Destroy(gameObject);
            return;
        }

        // Must load: the log line below and everything after it read _gameConfig.
        _gameConfig = Resources.Load<GameConfig>("GameConfig");

        _inventoryItemManifest = Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest");
        passiveDataManifest = Resources.Load<PassiveDataManifest>("Manifests/PassiveDataManifest");


        Debug.Log($"Target {_gameConfig.buildTarget}, Using Armory Manifest {_gameConfig.ArmoryManifest}");

        InitSteam();
        InitBackend();
        // Runs before LoadData so the values read next come from the restored backup or the
        // emptied file, not the corrupt one.
        CheckSaveIntegrity();
        LoadData(true);
        // Runs after LoadData and changes the loaded config asset in memory, so anything that read
        // those flags earlier saw the original values.
        CheckInject();

        UI.UISettingsShowDamageNumber.LoadSaveShowDamageNumber();
        UI.UISettingsGraphics.LoadSaveGraphics();
        UI.UISettingsVSync.LoadSaveVsync();
        UI.UISettingsFrameRateCap.LoadSaveFrameRateCap();

        UI.UISettingsCameraAngle.LoadSaveCameraAngle();

        // Last step, so OnDestroy has an asset service to release only after a full Awake.
        LoadAssets();
    }

    /// <summary>
    /// Falls back to an empty array, which makes CheckInject's loop do nothing.
    /// </summary>
    private string[] GetArgs()
    {
        try
        {
            return System.Environment.GetCommandLineArgs();
        }
        catch (System.Exception)
        {
            Debug.Log("GetArgs err");
        }
        return new string[0];
    }

    #region inject

    /// <summary>
    /// Matching is exact and case-sensitive. --enableCombining alone switches combining on.
    /// --debugBuild turns off the release flag only when the save also holds the string "debug"
    /// under the debugBuild key. Any exception from that load is logged and leaves the release flag
    /// unchanged.
    /// </summary>
    private void CheckInject()
    {
        var args = GetArgs();
        bool debugBuild = false;
        bool enableCombining = false;
        bool debugEnable = false;
        foreach (var s in args)
        {
            Debug.Log("arg = " + s);
            if (s == "--debugBuild")
            {
                debugBuild = true;
            }
            if (s == "--enableCombining")
            {
                enableCombining = true;
            }
        }
        if (debugBuild)
        {
            try
            {
                var res = ES3.Load<string>(saveKeyDebugBuild);
                if (res == "debug")
                {
                    debugEnable = true;
                }
            }
            catch (System.Exception e)
            {
                Debug.Log("Error" + e);
            }
        }

        if (debugEnable)
        {
            _gameConfig.isReleaseBuild = false;
        }
        if (enableCombining)
        {
            _gameConfig.enableItemCombining = true;
        }
    }
    #endregion inject

    /// <summary>
    /// The instantiated prefab is not kept; it runs on its own.
    /// </summary>
    private void InitBackend()
    {
        if (_gameConfig.isUsingBackendService)
        {
            var prefabService = Resources.Load<GameObject>("BackendService");
            Instantiate(prefabService);
        }
    }

    private void InitSteam()
    {
        if (_gameConfig.isSteamBuild)
        {
            var prefabInit = Resources.Load<GameObject>("SteamManager");
            // GetComponent returns null if the prefab lacks SteamManager, and the Unity bool check
            // below then skips the log.
            var steamManager = Instantiate(prefabInit).GetComponent<SteamManager>();
            if (steamManager)
            {
                Debug.Log("SteamManager initialized? " + steamManager.CheckInit());
            }
        }
    }

    /// <summary>
    /// Nothing is clamped, so negative arguments subtract: TryUnlockArmory passes -1 to spend one
    /// material2. The whole GlobalGameData is saved before listeners are told.
    /// </summary>
    public void AddMaterial(int m1, int m2)
    {
        _globalGameData.material1 += m1;
        _globalGameData.material2 += m2;

        ES3.Save(saveKeyGameData, _globalGameData);
        OnChangeMaterialValue?.Invoke();

        Debug.Log("Global Game Data => " + JsonUtility.ToJson(_globalGameData));
    }

    /// <summary>
    /// Clamps each total at zero instead of failing. With material1 = 5, SubMaterial(8, 0) gives
    /// -3, which becomes 0. Callers that must not overspend check the price first, as
    /// UpgradePassive does.
    /// </summary>
    public void SubMaterial(int m1, int m2)
    {
        _globalGameData.material1 -= m1;
        _globalGameData.material2 -= m2;
        if (_globalGameData.material1 < 0)
        {
            _globalGameData.material1 = 0;
        }

        if (_globalGameData.material2 < 0)
        {
            _globalGameData.material2 = 0;
        }

        ES3.Save(saveKeyGameData, _globalGameData);
        OnChangeMaterialValue?.Invoke();

        Debug.Log("Global Game Data => " + JsonUtility.ToJson(_globalGameData));
    }

    /// <summary>
    /// Both amounts must be covered; one shortfall returns false.
    /// </summary>
    public bool CheckConditionMaterial(int material1, int material2)
    {
        return _globalGameData.material1 >= material1 && _globalGameData.material2 >= material2;
    }

    /// <summary>
    /// Unlocks armory item.
    /// </summary>
    public void UnlockItem(ItemID itemID)
    {
        // Items outside the armory lock list already count as unlocked, so they are never stored,
        // and a repeated unlock neither saves nor raises OnUnlockItem.
        if (IsItemUnlocked(itemID))
        {
            return;
        }

        var itemKey = itemID.ToString();
        _unlockItems.Add(itemKey);
        ES3.Save(saveKeyUnlockedItems, _unlockItems);
        OnUnlockItem?.Invoke();

        Debug.Log($"Unlock Item {itemID}");
    }

    /// <summary>
    /// Upsert that keeps only improvements. With Hard (2) stored, a new value of 1 or 2 returns
    /// without saving, while 3 passes. CheckUnlockDifficulty runs before the list changes, so it
    /// compares against the old highest value. The first-record branch returns without logging.
    /// </summary>
    public void SaveDifficulty(DifficultyCharacterData data)
    {
        int index = _difficultyCharacterDatas.FindIndex(x => x.characterID == data.characterID);
        if (index == -1)
        {
            CheckUnlockDifficulty((int)data.maxDifficulty);
            //First Kill
            _difficultyCharacterDatas.Add(data);
            ES3.Save(saveKeyDifficultyCharacter, _difficultyCharacterDatas);
            return;
        }

        if ((int)_difficultyCharacterDatas[index].maxDifficulty >= (int)data.maxDifficulty)
        {
            return;
        }

        CheckUnlockDifficulty((int)data.maxDifficulty);

        _difficultyCharacterDatas[index] = data;
        ES3.Save(saveKeyDifficultyCharacter, _difficultyCharacterDatas);

        Debug.Log($"Difficulty {data.characterID} {data.maxDifficulty}");
    }

    /// <summary>
    /// Finds the highest difficulty recorded for any character, 0 when none. A new value one above
    /// the config maximum only logs. Otherwise a new overall best sets the PlayerPrefs flag
    /// UnlockDiff. Example: best 2, new 3, config max 5: 3 - 1 ≠ 5 and 3 &gt; 2, so the flag is
    /// set. It lives in PlayerPrefs, so the ES3 reset methods leave it set.
    /// </summary>
    public void CheckUnlockDifficulty(int maxDifficulty)
    {
        var maxDifficultyCharacter = 0;
        if (_difficultyCharacterDatas != null && _difficultyCharacterDatas.Count > 0)
        {
            foreach (var itemDif in _difficultyCharacterDatas)
            {
                if ((int)itemDif.maxDifficulty > maxDifficultyCharacter)
                {
                    maxDifficultyCharacter = (int)itemDif.maxDifficulty;
                }
            }
        }

        var isUnlock = maxDifficulty > maxDifficultyCharacter;
        //công thức check masterDif
        if (maxDifficulty - 1 == (int)_gameConfig.maxDifficulty)
        {
            var test = (DifficultyID)(maxDifficulty - 1);
            Debug.Log(test);
        }
        else if (isUnlock)
        {
            PlayerPrefs.SetInt("UnlockDiff", 1);
            PlayerPrefs.Save();
        }

    }

    /// <summary>
    /// Unlike SaveDifficulty, an existing entry is always overwritten, whatever it held; only that
    /// update path logs.
    /// </summary>
    public void SaveStarterSelectionData(StarterSelectionData data)
    {
        int index = _starterSelectionDatas.FindIndex(x => x.characterID == data.characterID);
        if (index == -1)
        {
            _starterSelectionDatas.Add(data);
            ES3.Save(saveKeyStarterSelection, _starterSelectionDatas);
            return;
        }

        _starterSelectionDatas[index] = data;
        ES3.Save(saveKeyStarterSelection, _starterSelectionDatas);

        Debug.Log($"Difficulty {data.characterID} {data.weaponID} {data.itemID}");
    }

    /// <summary>
    /// Armory manifest will lock items.
    /// </summary>
    public bool IsItemUnlocked(ItemID itemID)
    {
        // Scans the whole lock list on each call.
        if (!_gameConfig.ArmoryManifest.lockItems.Any(itemLock => itemLock.itemID == itemID))
        {
            return true;
        }

        var itemKey = itemID.ToString();
        return _unlockItems.Contains(itemKey);
    }

    /// <summary>
    /// Returns the union of the parsed saved unlocks, with duplicates dropped, and every manifest
    /// item absent from the lock list. Saved unlocks come first, in save order. A saved ID missing
    /// from the manifest is still returned.
    /// </summary>
    public List<ItemID> GetAllItemUnlock()
    {
        var listItemUnlock = new List<ItemID>();
        if (_unlockItems.Count > 0)
        {
            foreach (var itemID in _unlockItems)
            {
                if (System.Enum.TryParse<ItemID>(itemID, out var itemIDParsed))
                {
                    if (!listItemUnlock.Contains(itemIDParsed))
                    {
                        listItemUnlock.Add(itemIDParsed);
                    }
                }
            }
        }

        foreach (var item in _inventoryItemManifest.items)
        {
            if (!listItemUnlock.Contains(item.ItemID))
            {
                if (_gameConfig.ArmoryManifest.lockItems.Any(lockItem => lockItem.itemID == item.ItemID))
                {
                    continue;
                }
                listItemUnlock.Add(item.ItemID);
            }

        }
        return listItemUnlock;
    }

    /// <summary>
    /// Unlike the overload above, this covers only saved unlocks, so items that were never locked
    /// are not returned even when they carry the tag.
    /// </summary>
    public List<ItemID> GetAllItemUnlock(ItemTag itemTag)
    {
        List<ItemID> listItemUnlock = new List<ItemID>();

        foreach (var itemID in _unlockItems)
        {
            // A saved name that no longer matches an ItemID is skipped, as in the overload above.
            if (!System.Enum.TryParse<ItemID>(itemID, out var itemUnlock))
            {
                continue;
            }

            // The match needs both the tag and the same ID, so a saved unlock with no manifest
            // entry is dropped.
            var itemsUnlockWithTagItem = _inventoryItemManifest.items
                .FindAll(item => item.HasTag(itemTag) && item.ItemID == itemUnlock);

            if (itemsUnlockWithTagItem.Count > 0)
            {
                listItemUnlock.Add(itemUnlock);
            }

        }

        return listItemUnlock;
    }

    /// <summary>
    /// Same effect as ResetUnlockedItem: it clears the list and saves the empty list.
    /// </summary>
    public void ResetDataItemUnlock()
    {
        _unlockItems.Clear();
        ES3.Save(saveKeyUnlockedItems, _unlockItems);
    }

    #region Asset loading

    private void LoadAssets()
    {
        _assetService = new AssetService();

        // The set removes duplicate enemy IDs before they reach the asset service; AddRange here
        // is the Sirenix extension for collections.
        HashSet<EnemyID> idSet = new();
        List<EnemyID> list = enemyManifest.GetAllEnemyIDs();
        idSet.AddRange(list);

        _assetService.LoadEnemyAssets(enemyManifest, idSet);
        // Loading begins only after all enemy IDs are queued.
        _assetService.StartLoading();
    }

    #endregion

    /// <summary>
    /// Costs one material2. With material2 = 1, the flag is set, AddMaterial saves the data at 0
    /// and raises OnChangeMaterialValue, then the armory flag is saved and true is returned. With 0
    /// nothing changes and it returns false. Once unlocked, later calls return true for free.
    /// </summary>
    public bool TryUnlockArmory()
    {
        if (_armoryUnlocked)
        {
            return true;
        }

        if (_globalGameData.material2 > 0)
        {
            _armoryUnlocked = true;
            AddMaterial(0, -1);
            ES3.Save(saveKeyArmory, true);
            return true;
        }

        return false;
    }

    public void ActivateMonolith()
    {
        // One-way flag: nothing in this class sets it back to false.
        if (_monolithActivated)
        {
            return;
        }

        _monolithActivated = true;
        ES3.Save(saveKeyMonolith, true);
    }

    public int KeyGuideCount
    {
        get => _keyGuideCount;
        // Every assignment writes to disk, even when the value is unchanged.
        set
        {
            _keyGuideCount = value;
            ES3.Save(saveKeyKeyGuide, _keyGuideCount);
        }
    }

    #region Save/Load

    /// <summary>
    /// The first block loads five values together; if any load throws, the other four reset to
    /// defaults, including values that had already loaded. The key-guide count is not reset in the
    /// catch and keeps whatever it held. The remaining lists load in separate methods so one bad key does not
    /// clear the others.
    /// </summary>
    private void LoadData(bool migrate)
    {
        // ES3.Load with a default returns that default when the key is absent, so a fresh save
        // loads as zeros, falses and empty lists.
        try
        {
            _globalGameData = ES3.Load(saveKeyGameData, new GlobalGameData());
            _monolithActivated = ES3.Load(saveKeyMonolith, false);
            _armoryUnlocked = ES3.Load(saveKeyArmory, false);
            _passiveUpgrades = ES3.Load(saveKeyPassiveUpgrades, new List<GlobalPassiveUpgrade>());

            _keyGuideCount = ES3.Load(saveKeyKeyGuide, 0);
        }
        catch (System.Exception e)
        {
            _globalGameData = new GlobalGameData();
            _monolithActivated = false;
            _armoryUnlocked = false;
            _passiveUpgrades = new List<GlobalPassiveUpgrade>();

            Debug.LogError("DataManager LoadData exception " + e);
        }

        LoadUnlockItem();
        LoadDifficultyCharacterData();
        LoadCharacterStarterSelection();
    }

    private void LoadUnlockItem()
    {
        try
        {
            // A failed load falls back to an empty list, so nothing counts as unlocked except
            // items outside the lock list.
            _unlockItems = ES3.Load(saveKeyUnlockedItems, new List<string>());
        }
        catch (System.Exception e)
        {
            _unlockItems = new List<string>();

            Debug.LogError("DataManager loadUnlockedItem exception " + e);
        }
    }

    private void LoadDifficultyCharacterData()
    {
        try
        {
            _difficultyCharacterDatas = ES3.Load(saveKeyDifficultyCharacter, new List<DifficultyCharacterData>());
        }
        catch (System.Exception e)
        {
            _difficultyCharacterDatas = new List<DifficultyCharacterData>();

            Debug.LogError("DataManager LoadDifficultyCharacterData exception " + e);
        }
    }

    private void LoadCharacterStarterSelection()
    {
        try
        {
            _starterSelectionDatas = ES3.Load(saveKeyStarterSelection, new List<StarterSelectionData>());
        }
        catch (System.Exception e)
        {
            _starterSelectionDatas = new List<StarterSelectionData>();

            Debug.LogError("DataManager LoadDifficultyCharacterData exception " + e);
        }
    }

    #endregion

    #region CUTSCENE

    /// <summary>
    /// Always the negation of HadPlayedUnlockStatue; both read the file on each call.
    /// </summary>
    public bool CanPlayUnlockStatue()
    {
        var hadPlay = ES3.Load<bool>(saveKeyUnlockStatue, false);
        if (hadPlay)
        {
            return false;
        }

        return true;
    }

    public bool HadPlayedUnlockStatue()
    {
        return ES3.Load<bool>(saveKeyUnlockStatue, false);
    }

    public void SaveKeyUnlockedStatue(bool unlocked)
    {
        ES3.Save(saveKeyUnlockStatue, unlocked);
    }

    public int GetTotalNumberRun()
    {
        return ES3.Load<int>(saveKeyTotalNumberRun, 0);
    }

    /// <summary>
    /// Adds number to the stored total instead of replacing it: with 3 stored,
    /// SaveKeyTotalNumberRun(1) saves 4.
    /// </summary>
    public void SaveKeyTotalNumberRun(int number)
    {
        int totalNumber = GetTotalNumberRun() + number;
        ES3.Save(saveKeyTotalNumberRun, totalNumber);
    }

    public bool HadEnterArmoryRoom()
    {
        return ES3.Load<bool>(saveKeyHadEnterArmory, false);
    }

    public bool HadActivateArmoryTable()
    {
        return ES3.Load<bool>(saveKeyHadActivateArmoryTable, false);
    }

    public void SaveKeyHadEnterArmoryRoom(bool hadEnter)
    {
        ES3.Save(saveKeyHadEnterArmory, hadEnter);
    }

    public void SaveKeyHadActivateArmoryTable(bool hadActive)
    {
        ES3.Save(saveKeyHadActivateArmoryTable, hadActive);
    }

    /// <summary>
    /// True only when the armory room was never entered, at least one run is recorded and the
    /// cutscene has not played. A new save has 0 runs, so it returns false.
    /// </summary>
    public bool CanPlayArmoryCutScene()
    {
        if (HadEnterArmoryRoom())
        {
            return false;
        }

        int numberRun = GetTotalNumberRun();
        if (numberRun >= 1 && !HadPlayArmoryCutScene())
        {
            return true;
        }

        return false;
    }

    public bool HadPlayArmoryCutScene()
    {
        return ES3.Load<bool>(saveKeyPlayArmoryCutScene, false);
    }

    public void SaveKeyPlayArmoryCutScene(bool hadPlay)
    {
        ES3.Save(saveKeyPlayArmoryCutScene, hadPlay);
    }

    #endregion

    /// <summary>
    /// The selection is always stored, and null clears it; isShowHUD false only suppresses the
    /// OnDifficultyUpdate notification.
    /// </summary>
    public void UpdateDifficultyModifier(DifficultyModifierData difficultyModifierData = null, bool isShowHUD = true)
    {
        _selectedDifficultyModifier = difficultyModifierData;
        if (!isShowHUD)
        {
            return;
        }

        OnDifficultyUpdate?.Invoke(difficultyModifierData);
    }

    #region Reset saved status functions

    public void ResetUnlockedItem()
    {
        _unlockItems.Clear();
        ES3.Save(saveKeyUnlockedItems, _unlockItems);
    }

    /// <summary>
    /// Also clears the starter selections, which are saved under their own key before the
    /// difficulty list.
    /// </summary>
    public void ResetSaveDifficulty()
    {
        _difficultyCharacterDatas.Clear();
        ResetStarterSelectionData();
        ES3.Save(saveKeyDifficultyCharacter, _difficultyCharacterDatas);
    }

    #region Upgrade Passive

    /// <summary>
    /// Order matters. At max level GetUpgradePrice returns -1, which passes the affordability
    /// check, and the max-level check then returns before anything is spent. Example with maxLevel
    /// 3: at level 2 it charges the level-3 price and increments; the next call sees price -1, then
    /// level 3 &gt;= 3, and stops. Gold and passives are saved in two separate writes.
    /// </summary>
    public void UpgradePassive(PassiveID pid)
    {
        var data = passiveDataManifest.GetData(pid);

        if (data == null)
        {
            return;
        }

        var passiveUpgrade = _passiveUpgrades.Find(x => x.passiveID == pid);
        int price = GetUpgradePrice(pid);

        if (price > _globalGameData.material1)
        {
            Debug.Log("Not enough gold to upgrade.");
            return;
        }

        if (passiveUpgrade == null)
        {
            GlobalPassiveUpgrade temp = new()
            {
                passiveID = pid,
                upgradeLevel = 1,
            };

            _passiveUpgrades.Add(temp);

            SubMaterial(price, 0);
            SavePassives();

            eventPassiveUpdated?.Invoke(pid);

            return;
        }

        if (passiveUpgrade.upgradeLevel >= data.maxLevel)
        {
            Debug.Log("Passive " + pid.ToString() + " is maxed");
            return;
        }

        passiveUpgrade.upgradeLevel++;

        SubMaterial(price, 0);
        SavePassives();
        eventPassiveUpdated?.Invoke(pid);
    }

    /// <summary>
    /// Returns -1 both for a passive missing from the manifest and for one already at max level,
    /// otherwise the price of the next level.
    /// </summary>
    public int GetUpgradePrice(PassiveID pid)
    {
        var data = passiveDataManifest.GetData(pid);

        if (data == null)
        {
            return -1;
        }

        var passiveUpgrade = _passiveUpgrades.Find(x => x.passiveID == pid);

        if (passiveUpgrade != null)
        {
            if (passiveUpgrade.upgradeLevel >= data.maxLevel)
            {
                return -1;
            }

            return data.GetUpgradePrice(passiveUpgrade.upgradeLevel + 1);
        }

        return data.GetUpgradePrice(1);
    }

    /// <summary>
    /// Sums the refund for each saved passive's level, skipping passives the manifest no longer
    /// has, credits material1, then wipes all upgrades.
    /// </summary>
    public void RefundUpgradePassive()
    {
        int totalPrice = 0;
        foreach (var item in _passiveUpgrades)
        {
            var data = passiveDataManifest.GetData(item.passiveID);
            if (data != null)
            {
                totalPrice += data.GetPriceRefund(item.upgradeLevel);
            }
        }

        AddMaterial(totalPrice, 0);
        ResetUpgradePassive();
    }

    public void ResetUpgradePassive()
    {
        // The level is zeroed before each notification and the list is cleared only afterwards, so
        // a listener that queries during the event still finds the entry, now at level 0.
        foreach (var item in _passiveUpgrades)
        {
            item.upgradeLevel = 0;
            eventPassiveUpdated?.Invoke(item.passiveID);
        }

        _passiveUpgrades.Clear();
        ES3.Save(saveKeyPassiveUpgrades, new List<GlobalPassiveUpgrade>());
    }

    /// <summary>
    /// A passive never upgraded reports level 0, the same as one reset.
    /// </summary>
    public int GetCurrentUpgradeLevel(PassiveID pid)
    {
        var passiveUpgrade = _passiveUpgrades.Find(x => x.passiveID == pid);
        if (passiveUpgrade != null)
        {
            return passiveUpgrade.upgradeLevel;
        }

        return 0;
    }

    public float GetCurrentUpgradeValue(PassiveID pid)
    {
        var data = passiveDataManifest.GetData(pid);

        if (data == null)
        {
            return 0;
        }

        // An unupgraded passive is evaluated at level 0.
        return data.GetValuePassive(GetCurrentUpgradeLevel(pid), false);
    }

    private void SavePassives()
    {
        ES3.Save(saveKeyPassiveUpgrades, _passiveUpgrades);
    }

    #endregion Upgrade Passive

    public bool TryGetDifficultyCharacterData(CharacterID characterID, out DifficultyCharacterData data)
    {
        int index = _difficultyCharacterDatas.FindIndex(x => x.characterID == characterID);
        if (index == -1)
        {
            // On a miss the out value is a placeholder with CharacterID.None, never null, and the
            // method returns false.
            data = new DifficultyCharacterData()
            {
                characterID = CharacterID.None,
            };

            return false;
        }

        data = _difficultyCharacterDatas[index];
        return true;
    }

    public bool TryGetStarterSelectionData(CharacterID characterID, out StarterSelectionData data)
    {
        int index = _starterSelectionDatas.FindIndex(x => x.characterID == characterID);
        if (index == -1)
        {
            data = new StarterSelectionData()
            {
                characterID = CharacterID.None,
                itemID = ItemID.None,
                weaponID = ItemID.None
            };

            return false;
        }

        data = _starterSelectionDatas[index];
        return true;
    }

    /// <summary>
    /// Saves a fresh empty list instead of the cleared field; the file ends up with the same empty
    /// content.
    /// </summary>
    public void ResetStarterSelectionData()
    {
        _starterSelectionDatas.Clear();
        ES3.Save(saveKeyStarterSelection, new List<StarterSelectionData>());
    }

    #endregion

    #region Save Integrity

    /// <summary>
    /// The check reads an int under CorruptCheck with default 0. Only a FormatException is handled
    /// here. A failed restore deletes the default save file, so LoadData then loads defaults for
    /// everything.
    /// </summary>
    private void CheckSaveIntegrity()
    {
        try
        {
            ES3.Load<int>("CorruptCheck", 0);
            Debug.Log("CheckSaveIntegrity: OK");
        }
        catch (System.FormatException)
        {
            Debug.Log("CheckSaveIntegrity: Failed");

            bool restored = ES3.RestoreBackup(new ES3Settings());
            Debug.Log("CheckSaveIntegrity - Restore backup, success? " + restored);

            if (!restored)
            {
                ES3.DeleteFile(new ES3Settings());
                Debug.Log("CheckSaveIntegrity - Reset All Data");
            }
        }
    }


    /// <summary>
    /// Makes the backup that CheckSaveIntegrity tries to restore from; a failure is only logged.
    /// </summary>
    public void CreateBackupSave()
    {
        try
        {
            ES3.CreateBackup();
        }
        catch (System.Exception)
        {
            Debug.Log("Can't create backup save ");
        }
    }

    #endregion
}
