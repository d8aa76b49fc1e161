/*
 * Builds one UIPassiveItem per passive in the manifest and keeps them in ItemList for pad
 * navigation. Pointer enter and HoverPassiveItem both move the single hovered card, CurrentItem.
 * DataManager's passive event refreshes the matching card's level. While the refund popup is open,
 * _isConfirming blocks a second popup and makes CanMove false.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
    /// <summary>
    /// The meta-upgrade screen: a card per passive of the PassiveDataManifest, the back button and
    /// the refund button (which asks first, then gives back the materials spent). The hovered
    /// card, by pointer or by UIUpgradeCharacterController, is CurrentItem.
    /// </summary>
    public class UIUpgradeCharacter : UIScreenBase
    {
        [SerializeField] private UIPassiveItem passiveItemPrefab;
        [SerializeField] private Transform container;
        [SerializeField] private Button buttonBack;
        [SerializeField] private Button buttonRefund;

        private readonly List<UIPassiveItem> _itemList = new List<UIPassiveItem>();
        private UIPassiveItem _currentItem;
        private bool _isConfirming;
        private ISoundPlayer _soundPlayer;

        public Button ButtonBack => buttonBack;
        public Button ButtonRefund => buttonRefund;
        public List<UIPassiveItem> ItemList => _itemList;
        public UIPassiveItem CurrentItem => _currentItem;
        public bool CanMove => gameObject.activeInHierarchy && !_isConfirming;

        private void Awake()
        {
            // The sound player is resolved before BuildItems, because hover callbacks on the new
            // cards use it.
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            buttonBack.onClick.AddListener(Hide);
            buttonRefund.onClick.AddListener(AskRefund);
            BuildItems();
            // Subscribed once for the object's lifetime; OnDestroy unsubscribes, skipping that
            // when DataManager.Instance is already null.
            DataManager.Instance.eventPassiveUpdated += OnPassiveUpdated;
        }

        private void OnDestroy()
        {
            if (DataManager.Instance != null) DataManager.Instance.eventPassiveUpdated -= OnPassiveUpdated;
        }

        public override void Hide()
        {
            // Clearing the hover first turns off the last card's highlight, so it is not still
            // highlighted when the screen opens again.
            HoverPassiveItem(null);
            base.Hide();
        }

        private void BuildItems()
        {
            var manifest = Resources.Load<PassiveDataManifest>("Manifests/PassiveDataManifest");
            // Old cards and the list are cleared before the manifest check, so a missing manifest
            // leaves an empty screen rather than stale cards.
            container.ClearChildren();
            _itemList.Clear();
            if (manifest == null) return;
            // A card reads its passive when enabled, so the cards are enabled once set up.
            container.gameObject.SetActive(false);
            foreach (var passive in manifest.list)
            {
                var item = Instantiate(passiveItemPrefab, container);
                item.SetupPassive(passive, DataManager.Instance.GetCurrentUpgradeLevel(passive.passiveID));
                item.HandlePointer.OnEnter += () => HoverPassiveItem(item);
                // Exit clears CurrentItem only if it is still this card, so leaving one card never
                // undoes a hover that has already moved elsewhere.
                item.HandlePointer.OnExit += () =>
                {
                    if (_currentItem == item) _currentItem = null;
                };
                _itemList.Add(item);
            }
            container.gameObject.SetActive(true);
        }

        private void OnPassiveUpdated(PassiveID passiveID)
        {
            // Only the first card with that passive id is updated; an id with no card is ignored.
            var item = _itemList.Find(x => x.PassiveData.passiveID == passiveID);
            if (item != null) item.UpdateData(DataManager.Instance.GetCurrentUpgradeLevel(passiveID));
        }

        /// <summary>
        /// Moves the hover to item (null clears it).
        /// </summary>
        public void HoverPassiveItem(UIPassiveItem item)
        {
            // Hovering the card that is already current does nothing, so the hover sound is not
            // replayed.
            if (_currentItem == item) return;
            if (_currentItem != null) _currentItem.HandlePointer.IsHover = false;
            _currentItem = item;
            if (item != null)
            {
                item.HandlePointer.IsHover = true;
                // Clearing the hover with null plays no sound.
                _soundPlayer.PlayUISound(GameSoundID.Hover);
            }
        }

        private void AskRefund()
        {
            // Guards against a second popup while one is open. The flag also makes CanMove false
            // for pad navigation.
            if (_isConfirming) return;
            _isConfirming = true;
            var popUpManager = CoreLifetimeScope.SharedContainer.Resolve<IPopUpManager>();
            popUpManager.ShowPopUpConfirm(TranslationUtil.GetTermTranslationSafe("UI_PopUp_Message_Refund"),
                OnConfirm: () =>
                {
                    // Both confirm and cancel clear the flag, so the screen can move again
                    // whichever way the popup closes.
                    _isConfirming = false;
                    DataManager.Instance.RefundUpgradePassive();
                },
                Cancel: () => _isConfirming = false);
        }
    }
}
