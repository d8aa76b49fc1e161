using System.Collections.Generic;
using MoreMountains.Tools;
using NORDEVEX.UI;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// The hub between runs. LoadArea shows the area and spawns the hero at its spawn point.
    /// Walking into a character statue selects that character (when unlocked) and swaps the hero
    /// in place; walking into the seal statue steps the difficulty to the next unlocked one and
    /// shows it on the difficulty panel until the hero steps off; walking into the monolith opens
    /// the passive upgrades (GameConfig.useUIUpgrade), where the hero stands until their Back.
    /// The "EnterGate" event of the tower gate starts the run with the chosen character.
    /// </summary>
    public class StartAreaManager : MonoBehaviour, IStartAreaManager, MMEventListener<MMGameEvent>
    {
        [SerializeField] private GameObject areaRoot;
        [SerializeField] private Transform heroSpawnPoint;
        [SerializeField] private List<CharacterSelectSlot> characterSlots = new List<CharacterSelectSlot>();
        [SerializeField] private StatueSealController difficultyStatue;
        [SerializeField] private DifficultyManifest difficultyManifest;
        [SerializeField] private UIDifficultyInfoPanel difficultyInfoPanel;
        [SerializeField] private MonolithController monolith;
        [SerializeField] private UIUpgradeCharacter upgradeScreen;

        private IGameStateProvider _gameStateProvider;
        private IUnlockStatusProvider _unlockStatusProvider;
        private bool _enteredFloor;
        private bool _enteredArmory;
        private bool _isLoaded;

        public bool EnteredFloor => _enteredFloor;
        public bool EnteredArmory => _enteredArmory;

        private void Start()
        {
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _unlockStatusProvider = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();

            if (difficultyManifest == null)
            {
                difficultyManifest = Resources.Load<DifficultyManifest>("Manifests/DifficultyManifest");
            }

            foreach (var slot in characterSlots)
            {
                var selectSlot = slot;
                selectSlot.Statue.eventOnTrigger += (isEnter, action, _) =>
                {
                    if (isEnter && action == HeroActions.Statue) SelectCharacter(selectSlot);
                };
            }

            if (difficultyStatue)
            {
                difficultyStatue.eventOnTrigger += (isEnter, action, _) =>
                {
                    if (isEnter && action == HeroActions.StatueSeal) SelectNextDifficulty();
                    if (!difficultyInfoPanel) return;
                    // The panel builds its lines while it is shown, so it opens first.
                    if (isEnter) difficultyInfoPanel.gameObject.SetActive(true);
                    difficultyInfoPanel.UpdateData(isEnter ? GameStateProvider.CurrentDifficultyModifier : null);
                };
            }

            if (monolith && upgradeScreen)
            {
                monolith.eventOnTrigger += (isEnter, action, _) =>
                {
                    if (isEnter && action == HeroActions.Monolith) OpenUpgradeScreen();
                };
                upgradeScreen.OnHide += () => CharacterActor.IsMovementLocked = false;
            }
        }

        private void OnEnable()
        {
            this.MMEventStartListening<MMGameEvent>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<MMGameEvent>();
        }

        private IGameStateProvider GameStateProvider =>
            _gameStateProvider ??= CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();

        private ICharacterActor CharacterActor => CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();

        /// <summary>
        /// Called with the master state already at StartArea and no character selected, so the
        /// hero spawned here is the default one; it becomes the selection, which leaving the hub
        /// (for a run or the main menu) needs.
        /// </summary>
        public void LoadArea()
        {
            _enteredFloor = false;
            _enteredArmory = false;
            _isLoaded = true;

            if (areaRoot) areaRoot.SetActive(true);

            GameStateProvider.ReloadCharacter(true);
            DataManager.Instance.SelectedCharacter = GameStateProvider.CurrentCharacterData;
            if (heroSpawnPoint)
            {
                var heroPositionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
                heroPositionProvider.SetTargetPosition(heroSpawnPoint.position);
                heroPositionProvider.SetTargetRotation(heroSpawnPoint.rotation);
            }

            DataManager.Instance.UpdateDifficultyModifier(GameStateProvider.CurrentDifficultyModifier);
            // The hub's music and floor label listen for this.
            MMGameEvent.Trigger("EnterStartZone");
        }

        private void SelectCharacter(CharacterSelectSlot slot)
        {
            var characterData = slot.CharacterData;
            if (!_isLoaded || characterData == null || DataManager.Instance.SelectedCharacter == characterData)
            {
                return;
            }

            if (!_unlockStatusProvider.IsCharacterUnlocked(characterData))
            {
                return;
            }

            DataManager.Instance.SelectedCharacter = characterData;
            GameStateProvider.ReloadCharacter(true, true, true);
        }

        private void OpenUpgradeScreen()
        {
            if (!_isLoaded || !GameStateProvider.GameConfig.useUIUpgrade) return;
            CharacterActor.IsMovementLocked = true;
            upgradeScreen.Show();
        }

        /// <summary>
        /// A difficulty is open up to one step past the best one the character has cleared.
        /// Past the last open one it wraps to the first.
        /// </summary>
        private void SelectNextDifficulty()
        {
            if (!_isLoaded || difficultyManifest == null || difficultyManifest.levels.Count == 0)
            {
                return;
            }

            var difficulties = difficultyManifest.levels[0].difficulties;
            if (difficulties.Count == 0) return;

            var characterID = GameStateProvider.CurrentCharacterData.characterID;
            var record = DataManager.Instance.DifficultyCharacterDatas.Find(x => x.characterID == characterID);
            var maxOpen = record.characterID == characterID ? (int)record.maxDifficulty + 1 : 0;

            var current = difficulties.IndexOf(GameStateProvider.CurrentDifficultyModifier);
            for (var step = 1; step <= difficulties.Count; step++)
            {
                var next = difficulties[(current + step) % difficulties.Count];
                if ((int)next.difficultyID <= maxOpen)
                {
                    DataManager.Instance.UpdateDifficultyModifier(next);
                    return;
                }
            }
        }

        public void OnMMEvent(MMGameEvent gameEvent)
        {
            switch (gameEvent.EventName)
            {
                case "EnterGate":
                    if (!_isLoaded) return;
                    _isLoaded = false;
                    _enteredFloor = true;
                    if (areaRoot) areaRoot.SetActive(false);
                    GameStateProvider.StartRun();
                    break;
                case "EnterGateArmoryRoom":
                    _enteredArmory = true;
                    break;
                case "ExitArmoryRoom":
                    _enteredArmory = false;
                    break;
                case "ExitArea":
                    _isLoaded = false;
                    if (areaRoot) areaRoot.SetActive(false);
                    break;
            }
        }
    }
}
