/*
 * Keeps a 0–100 slider in step with the sound-effect volume in SoundManager, which stores it as
 * 0–1, and shows a rounded-up percentage label. Next and Previous move the slider by offset, and
 * its change event applies and logs the new volume.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class UISettingsSound : MonoBehaviour, IUISettingsToggleController
    {
        [SerializeField]
        private Slider slider;
        [SerializeField]
        private TextMeshProUGUI percentage;

        [SerializeField, Range(0, 5)] private float offset = 1f;

        private void Awake()
        {
            float volume = SoundManager.Instance.Volume * 100;
            percentage.text = Mathf.CeilToInt(volume) + "%";

            slider.value = volume;
            // Applied directly because the slider listener only exists after OnEnable.
            UpdateSound(volume);
        }
        private void OnEnable()
        {
            slider.onValueChanged.AddListener(UpdateSound);
        }
        private void OnDisable()
        {
            slider.onValueChanged.RemoveListener(UpdateSound);
        }

        private void UpdateSound(float value)
        {
            percentage.text = Mathf.CeilToInt(value) + "%";
            SoundManager.Instance.Volume = value / 100;
            Debug.Log("Current sound volume is: " + (value / 100).ToString());
        }

        public void Next()
        {
            // The slider clamps the result to its own minimum and maximum.
            slider.value += offset;
        }

        public void Previous()
        {
            slider.value -= offset;
        }

        /// <summary>
        /// Does nothing on press; this row is driven only by Next and Previous.
        /// </summary>
        public void Action(int indexItem) { }
    }
}
