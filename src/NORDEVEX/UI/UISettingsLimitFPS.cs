/*
 * Lets a slider pick a frame-rate cap, shows it as "N FPS", applies it to
 * Application.targetFrameRate and saves it as JSON in PlayerPrefs under "FrameRateCap". The cap
 * and enable flag are static, so all instances share them; OnEnable redraws the slider and label
 * from them, and every slider change reaches UpdateFPS through the listener added in Awake.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace NORDEVEX.UI
{
    public class UISettingsLimitFPS : MonoBehaviour, IUISettingsToggleController
    {
        [SerializeField] private Slider slider;
        [SerializeField] private TextMeshProUGUI valueFPS;
        [SerializeField, Range(0, 5)] private float offset = 1f; // Offset regulator
        public static bool enable;
        public static int value;

        void Awake()
        {
            slider.onValueChanged.AddListener(UpdateFPS);
        }

        void OnEnable()
        {
            UpdateSlider(value);
            // SetValueWithoutNotify keeps this refresh from calling UpdateFPS and saving again.
            slider.SetValueWithoutNotify(value);
        }

        private void OnDestroy()
        {
            slider.onValueChanged.RemoveListener(UpdateFPS);
        }

        public void UpdateSlider(float newValue)
        {
            valueFPS.text = ((int)newValue).ToString() + " FPS";
        }

        public void SetVisible()
        {
            if (enable) Show();
            else Hide();
        }
        public void UpdateFPS(float newValue)
        {
            UpdateSlider(newValue);
            // With enable false, -1 is written, which leaves Unity on its platform default rate
            // instead of a cap.
            Application.targetFrameRate = enable ? (int)newValue : -1;
            value = (int)newValue;
            var dataFPS = new DataFPS(true, value);
            string json = JsonUtility.ToJson(dataFPS);
            PlayerPrefs.SetString("FrameRateCap", json);
            SetVisible();
        }
        public void Show() => gameObject.SetActive(true);
        public void Hide() => gameObject.SetActive(false);


        /// <summary>
        /// Changing slider.value fires onValueChanged, so each step of offset runs UpdateFPS.
        /// </summary>
        public void Next() => slider.value += offset;
        public void Previous() => slider.value -= offset;
        public void Action(int indexItem)
        {
        }
    }
}
