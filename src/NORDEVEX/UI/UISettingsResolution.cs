/*
 * Lists the screen manager's filtered resolutions in a dropdown with left/right arrows and stores
 * the choice as JSON in a shared StringVariable. Awake resolves the manager, fills the options,
 * finds the saved resolution's index by comparing ToString forms and subscribes to monitor
 * changes. A monitor change rebuilds that same state. Start then selects the saved entry without
 * notifying. Dropdown changes and arrow presses both go through SetResolutionIndex, which updates
 * the arrows and writes the JSON.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityAtoms.BaseAtoms;
using VContainer;

namespace NORDEVEX.UI
{
    public class UISettingsResolution : MonoBehaviour,IUISettingsToggleController
    {
        [SerializeField]
        private TMP_Dropdown dropdown;
        [SerializeField]
        private Button left;
        [SerializeField]
        private Button right;
        [SerializeField]
        private StringVariable screenResolution;

        /// <summary>
        /// Index into FilteredResolutions; Next, Previous and SetResolutionIndex keep it in step
        /// with the dropdown value.
        /// </summary>
        private int currentIndexResolution = 0;
        private int maxNumberResolution = 0;

        private IScreenSettingsManager _screenSettingsManager;

        void Awake()
        {
            _screenSettingsManager = CoreLifetimeScope.SharedContainer.Resolve<IScreenSettingsManager>();
            dropdown.options.Clear();
            foreach (var item in _screenSettingsManager.FilteredResolutions)
            {
                var option = new TMP_Dropdown.OptionData(item.ToString());
                dropdown.options.Add(option);
            }

            ScreenshotResolution resolution = JsonUtility.FromJson<ScreenshotResolution>(screenResolution.Value);
            // FindIndex returns -1 when the saved resolution isn't listed, and Mathf.Max turns
            // that into 0 for the arrow state.
            currentIndexResolution = Mathf.Max(0, _screenSettingsManager.FilteredResolutions.FindIndex(x => x.ToString() == resolution.ToString()));
            maxNumberResolution = _screenSettingsManager.FilteredResolutions.Count;
            UISettings.SetVisibleButton(currentIndexResolution, maxNumberResolution, left, right);

            // Subscribed for the component's whole lifetime, not just while it is enabled; the
            // subscription is removed in OnDestroy.
            _screenSettingsManager.OnMonitorChange += OnMonitorChange;
        }

        void Start()
        {
            // Selection is made here, after Awake has built the options.
            SettingDropDownList();
        }

        private void OnMonitorChange()
        {
            // Rebuilds the options from scratch because the filtered list can differ on the new
            // monitor; this repeats the Awake setup.
            dropdown.options.Clear();
            foreach (var item in _screenSettingsManager.FilteredResolutions)
            {
                var option = new TMP_Dropdown.OptionData(item.ToString());
                dropdown.options.Add(option);
            }

            ScreenshotResolution resolution = JsonUtility.FromJson<ScreenshotResolution>(screenResolution.Value);
            currentIndexResolution = Mathf.Max(0, _screenSettingsManager.FilteredResolutions.FindIndex(x => x.ToString() == resolution.ToString()));
            maxNumberResolution = _screenSettingsManager.FilteredResolutions.Count;
            UISettings.SetVisibleButton(currentIndexResolution, maxNumberResolution, left, right);

            SettingDropDownList();
        }

        private void OnEnable()
        {
            dropdown.onValueChanged.AddListener(SetResolutionIndex);
            left.onClick.AddListener(Previous);
            right.onClick.AddListener(Next);
        }

        private void OnDisable()
        {
            dropdown.onValueChanged.RemoveListener(SetResolutionIndex);
            left.onClick.RemoveListener(Previous);
            right.onClick.RemoveListener(Next);
        }

        private void SettingDropDownList()
        {
            ScreenshotResolution resolution = JsonUtility.FromJson<ScreenshotResolution>(screenResolution.Value);

            for (var i = 0; i < _screenSettingsManager.FilteredResolutions.Count; i++)
            {
                if (_screenSettingsManager.FilteredResolutions[i].ToString() == resolution.ToString())
                {
                    dropdown.SetValueWithoutNotify(i);
                    return;
                }
            }

            // Fallback when the saved resolution isn't listed: the second-to-last entry is
            // selected, for example index 4 of 6. Only the dropdown moves; currentIndexResolution
            // keeps the 0 that Awake or OnMonitorChange set.
            int index = _screenSettingsManager.FilteredResolutions.Count - 2;
            dropdown.SetValueWithoutNotify(index);
        }

        private void SetResolutionIndex(int index)
        {
            // Any exception from these steps, such as an out-of-range index, is caught and logged.
            // Whatever was assigned before the failing line stays as it is.
            try
            {
                currentIndexResolution = index;
                UISettings.SetVisibleButton(currentIndexResolution, maxNumberResolution, left, right);

                ScreenshotResolution screenSize = _screenSettingsManager.FilteredResolutions[index];
                // Written with JsonUtility so it round-trips through the FromJson calls in Awake,
                // OnMonitorChange and SettingDropDownList.
                screenResolution.Value = JsonUtility.ToJson(screenSize);
            }
            catch (System.Exception)
            {
                Debug.LogError("Not found Resolution");
            }
        }

        public void Next()
        {
            if (currentIndexResolution < maxNumberResolution - 1)
            {
                currentIndexResolution++;
                SetResolutionIndex(currentIndexResolution);
                // Updated without notify because SetResolutionIndex has already run for this
                // index.
                dropdown.SetValueWithoutNotify(currentIndexResolution);
                SoundManager.Instance.PlayUISound(GameSoundID.ClickUI);
            }
        }

        public void Previous()
        {
            if (currentIndexResolution > 0)
            {
                currentIndexResolution--;
                SetResolutionIndex(currentIndexResolution);
                dropdown.SetValueWithoutNotify(currentIndexResolution);
                SoundManager.Instance.PlayUISound(GameSoundID.ClickUI);
            }
        }

        public void Action(int indexItem)
        {
            // Same claim-control rule as the language row: ignored while another element holds
            // control, otherwise only the row matching indexItem opens its dropdown.
            var setting = CoreLifetimeScope.SharedContainer.Resolve<IUISettingsController>();
            if (setting.IsControlElement) return;
            if (transform.GetSiblingIndex() == indexItem)
            {
                setting.IsControlElement = true;
                dropdown.OnSubmit(null);
            }
        }

        void OnDestroy()
        {
            // Unsubscribes so the manager stops calling into this destroyed component.
            _screenSettingsManager.OnMonitorChange -= OnMonitorChange;
        }
    }
}
