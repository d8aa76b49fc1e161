using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    /// <summary>
    /// Runs the settings screen: its tabs (General, Gameplay, Graphics) and, for the pad and keys,
    /// the selected row of the open tab. Rows are the tab content's children that carry an
    /// IUISettingsToggleController; a row's index is its sibling index, the same index the rows
    /// compare in Action. Index -1 is the back button.
    /// </summary>
    public class UISettingsController : MonoBehaviour, IUISettingsController
    {
        [Serializable]
        public class SettingsTab
        {
            public UISettingScreenTabID tabID;
            public Button button;
            public Image background;
            public CanvasGroup content;
        }

        [SerializeField] private UISettings uiSettings;
        [SerializeField] private List<SettingsTab> tabs = new List<SettingsTab>();
        [SerializeField] private Button btnBack;
        [SerializeField] private RectTransform selector;
        [SerializeField] private Color colorTabSelect = Color.white;
        [SerializeField] private Color colorTabUnSelect = Color.gray;
        [SerializeField] private float tweenDuration = 0.2f;

        public bool IsControlElement { get; set; }

        private UISettingScreenTabID _currentTab;
        private int _currentIndex = -1;
        private readonly List<int> _items = new List<int>();
        private Tween _tween;

        void Awake()
        {
            foreach (var tab in tabs)
            {
                var tabID = tab.tabID;
                tab.button.onClick.AddListener(() => SwitchTab(tabID, true));
            }
        }

        void OnEnable()
        {
            IsControlElement = false;
            if (tabs.Count > 0) SwitchTab(tabs[0].tabID, false);
        }

        void OnDisable()
        {
            _tween?.Kill();
        }

        void Update()
        {
            var input = UIGetInputRewired.Instance;
            if (input == null || (uiSettings != null && !uiSettings.IsShown())) return;

            // While a row's dropdown is open it takes the input; Select or Back closes it.
            if (IsControlElement)
            {
                if (input.GetButtonDown("Select") || input.GetButtonDown("Back")) IsControlElement = false;
                return;
            }

            if (input.GetButtonDown("Switch Right")) SwitchTab(NextTab(1), true);
            else if (input.GetButtonDown("Switch Left")) SwitchTab(NextTab(-1), true);
            else if (input.GetButtonDown("DPad Down")) MoveSelection(1);
            else if (input.GetButtonDown("DPad Up")) MoveSelection(-1);
            else if (input.GetButtonDown("DPad Right")) CurrentItem()?.Next();
            else if (input.GetButtonDown("DPad Left")) CurrentItem()?.Previous();
            else if (input.GetButtonDown("Select"))
            {
                if (_currentIndex < 0) btnBack.onClick.Invoke();
                else CurrentItem()?.Action(_currentIndex);
            }
        }

        public void SwitchTab(UISettingScreenTabID tabID, bool useTween)
        {
            _currentTab = tabID;
            _tween?.Kill();
            foreach (var tab in tabs)
            {
                bool selected = tab.tabID == tabID;
                if (tab.background != null) tab.background.color = selected ? colorTabSelect : colorTabUnSelect;
                tab.content.gameObject.SetActive(selected);
                if (selected)
                {
                    tab.content.alpha = useTween ? 0f : 1f;
                    if (useTween) _tween = tab.content.DOFade(1f, tweenDuration).SetUpdate(true);
                }
            }
            UpdateItemInTab();
        }

        /// <summary>
        /// Rebuilds the rows of the open tab and selects the first one.
        /// </summary>
        public void UpdateItemInTab()
        {
            CollectItems();
            _currentIndex = _items.Count > 0 ? _items[0] : -1;
            UpdateSelector();
        }

        /// <summary>
        /// Re-reads which rows are shown (rows hide each other, e.g. VSync and the FPS limit) and
        /// keeps the selection, or moves it to the nearest row above when its row is hidden.
        /// </summary>
        public void UpdateCurrentItemsInTab()
        {
            CollectItems();
            if (_currentIndex >= 0 && !_items.Contains(_currentIndex))
            {
                int previous = _items.FindLastIndex(i => i < _currentIndex);
                _currentIndex = previous >= 0 ? _items[previous] : (_items.Count > 0 ? _items[0] : -1);
            }
            UpdateSelector();
        }

        public void OnHoverButtonBack()
        {
            _currentIndex = -1;
            UpdateSelector();
        }

        private void CollectItems()
        {
            _items.Clear();
            var content = CurrentContent();
            if (content == null) return;
            for (int i = 0; i < content.transform.childCount; i++)
            {
                var child = content.transform.GetChild(i);
                if (child.gameObject.activeSelf && child.GetComponent<IUISettingsToggleController>() != null) _items.Add(i);
            }
        }

        /// <summary>
        /// Steps through the rows; past either end it goes to the back button, then wraps.
        /// </summary>
        private void MoveSelection(int step)
        {
            CollectItems();
            if (_items.Count == 0) return;
            int position = _items.IndexOf(_currentIndex);
            if (position < 0) position = step > 0 ? 0 : _items.Count - 1;
            else
            {
                position += step;
                if (position < 0 || position >= _items.Count) position = -1;
            }
            _currentIndex = position < 0 ? -1 : _items[position];
            UpdateSelector();
            SoundManager.Instance.PlayUISound(GameSoundID.ClickUI);
        }

        /// <summary>
        /// The tab step places away in the list, wrapping at both ends.
        /// </summary>
        private UISettingScreenTabID NextTab(int step)
        {
            int index = tabs.FindIndex(t => t.tabID == _currentTab);
            index = ((index + step) % tabs.Count + tabs.Count) % tabs.Count;
            return tabs[index].tabID;
        }

        private IUISettingsToggleController CurrentItem()
        {
            var content = CurrentContent();
            if (content == null || _currentIndex < 0 || _currentIndex >= content.transform.childCount) return null;
            return content.transform.GetChild(_currentIndex).GetComponent<IUISettingsToggleController>();
        }

        private CanvasGroup CurrentContent()
        {
            var tab = tabs.Find(t => t.tabID == _currentTab);
            return tab?.content;
        }

        private void UpdateSelector()
        {
            if (selector == null) return;
            var content = CurrentContent();
            Transform target = _currentIndex < 0 ? btnBack.transform
                : (content != null && _currentIndex < content.transform.childCount ? content.transform.GetChild(_currentIndex) : null);
            selector.gameObject.SetActive(target != null);
            if (target != null) selector.position = target.position;
        }
    }
}
