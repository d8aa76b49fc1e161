/*
 * Keeps a UI slider in step with a caster's health and pins it over the caster in screen space.
 * The slider is supplied later by SetProgressBar. Each LateUpdate copies HealthProgress into it
 * and moves it to the projected position plus an offset.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX
{
    public class HealthBar : MonoBehaviour
    {
        [SerializeField]
        private Vector3 offsetHealthBarPosition;

        private Slider _progressBar;
        
        [CasterProvider(true)]
        private ITransformProvider _transformProvider;

        [CasterProvider(true)]
        private IHealthProvider _healthProvider;
        /// <summary>
        /// The main camera is cached once in Awake; if none exists then, the bar value updates but
        /// its position never does.
        /// </summary>
        private Camera cachedCam;
        private bool hasCam;
        private bool hasBar;

        void Awake()
        {
            RefreshCamera();
        }

        void LateUpdate()
        {
            UpdateHealthBar();
        }

        public void SetProgressBar(Slider bar)
        {
            // A null bar is ignored, and hasBar stays false so the show, hide and destroy calls do
            // nothing.
            if (bar == null) return;
            _progressBar = bar;
            hasBar = true;
        }

        private void UpdateHealthBar()
        {
            // Hidden or missing bars are not updated.
            if (_progressBar == null || !_progressBar.gameObject.activeInHierarchy)
                return;

            if (_healthProvider == null)
                return;
            
            // SetValueWithoutNotify changes the slider without raising its change event.
            _progressBar.SetValueWithoutNotify(_healthProvider.HealthProgress);
            UpdateHealthBarPosition();
        }

        private void UpdateHealthBarPosition()
        {
            if (!hasCam || _transformProvider is null)
                return; 
            
            // Projects the caster position plus the offset to screen pixels and places the slider
            // there.
            _progressBar.transform.position = cachedCam.WorldToScreenPoint(_transformProvider.Position + offsetHealthBarPosition);
        }

        private void RefreshCamera()
        {
            cachedCam = Camera.main;
            hasCam = cachedCam != null;
        }

        public void SetActiveTrue()
        {
            if (!hasBar) return;
            _progressBar.gameObject.SetActive(true);
        }

        public void SetActiveFalse()
        {
            if (!hasBar) return;
            _progressBar.gameObject.SetActive(false);
        }

        public void DestroyBar()
        {
            if (!hasBar) return;
            Destroy(_progressBar.gameObject);
        }
    }
}
