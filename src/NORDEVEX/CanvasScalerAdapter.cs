/*
 * Sets the CanvasScaler reference resolution to a width of 3840 and a height that follows the
 * current aspect ratio, with 2160 as the lowest height. It computes this once in Awake and again
 * on each OnResolutionChange event, and it unsubscribes in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using VContainer;
namespace NORDEVEX
{
    [RequireComponent(typeof(CanvasScaler))]
    public class CanvasScalerAdapter : MonoBehaviour
    {
        //1 / 1.777f = 0.562f
        //1 / 1.777_777 = 0.5625
        [SerializeField] private float tolerance = 0.001f;
        private IScreenSettingsManager _screenSettingsManager;
        private CanvasScaler canvasScaler;

        public ResolutionMode ResolutionMode
        {
            get { return ResolutionUtility.GetResolutionMode(new ScreenshotResolution(Screen.width, Screen.height, false)); }
        } 
        private void Awake()
        {
            _screenSettingsManager = CoreLifetimeScope.SharedContainer.Resolve<IScreenSettingsManager>();
            // GetComponentInParent checks this GameObject first, and RequireComponent puts a
            // CanvasScaler here.
            canvasScaler = GetComponentInParent<CanvasScaler>();
            _screenSettingsManager.OnResolutionChange += OnResolutionChange;
            OnResolutionChange();
        }

        private void OnResolutionChange()
        {
            // 3840f is multiplied first, so the division is done in floating point. At 1920x1200
            // the height is 3840*1200/1920 = 2400. At 2560x1080 it comes to 1620, so it is raised
            // to 2160.
            canvasScaler.referenceResolution = new Vector2(3840f,
                Mathf.Max(3840f * _screenSettingsManager.CurrentResolution.m_Height / _screenSettingsManager.CurrentResolution.m_Width, 2160f));
        }

        private void OnDestroy()
        {
            _screenSettingsManager.OnResolutionChange -= OnResolutionChange;
        }
    }
}
