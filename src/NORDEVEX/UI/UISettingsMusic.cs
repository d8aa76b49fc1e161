/*
 * Binds a slider holding the music volume as a 0–100 percentage to MusicManager, which stores it
 * as 0–1. It shows the rounded-up percentage beside the slider. Next and Previous nudge the slider
 * by offset, and the slider's change event applies the new volume.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class UISettingsMusic : MonoBehaviour,IUISettingsToggleController
    {
        [SerializeField]
        private Slider slider;
        [SerializeField]
        private TextMeshProUGUI percentage;
        [SerializeField, Range(0, 5)] private float offset = 1f;

        private void Awake()
        {
            float volume = MusicManager.Instance.Volume * 100;
            // CeilToInt rounds up: a stored 0.423 becomes 42.3 and displays as 43%.
            percentage.text = Mathf.CeilToInt(volume) + "%";

            slider.value = volume;
            // Applied explicitly because the slider listener is only attached in OnEnable.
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
            MusicManager.Instance.Volume = value / 100;
        }

        public void Next()
        {
            slider.value += offset;
        }

        public void Previous()
        {
            slider.value -= offset;
        }

        public void Action(int indexItem) { }
    }
}
