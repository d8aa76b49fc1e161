/*
 * Shows the main menu and hides the change with a fade. LoadMenu creates the menu under the root,
 * turns off the global volume, adds the menu layers to the camera and fades the overlay from 1 to
 * 0. StartGame fades the overlay to 1, raises OnStartGame, then CleanUp destroys the menu, puts
 * the volume and camera mask back and fades out again. Fades drive the Overlay intensity in both
 * volume profiles together.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using MoreMountains.Tools;
using NORDEVEX.FSM;
using UnityEngine;
using SCPE;
using UnityEngine.Events;
using UnityEngine.Rendering;
using VContainer;

namespace NORDEVEX
{
    [AutoContainerRegister]
    public class MainMenuManager : MonoBehaviour, IMainMenuManager
    {
        public event Action OnStartGame;
        public event Action<bool> eventShowMainMenu;

        [SerializeField] private GameObject compositionPrefab;
        [SerializeField] private Volume globalVolume;
        [SerializeField] private Volume mainMenuVolume;
        [SerializeField] private Camera camera;
        [SerializeField] private LayerMask cullingToggleMaskMainMenu;
        [SerializeField] private Transform _rootTransform;

        [Header("Transition")] 
        [SerializeField] private float fadeDuration = 0.25f;
        [SerializeField] private Ease fadeEase = Ease.OutQuad;
        
        private GameObject mainMenu;

        private MasterGameStateMachine _masterStateMachine;
        /// <summary>
        /// Filled from whichever of the two profiles has an Overlay; if neither has one, the fades
        /// only time their callbacks.
        /// </summary>
        private List<Overlay> _overlays = new List<Overlay>();

        // Cached properties.
        private bool isShowMainMenu;
        private bool isStartGame;
        public bool IsShowMainMenu => isShowMainMenu;
        public bool IsStartGame => isStartGame;

        /// <summary>
        /// Saved in LoadMenu before the menu layers are added, and put back in CleanUp.
        /// </summary>
        private int _originalCullingMask;

        private void Awake()
        {
            _masterStateMachine = CoreLifetimeScope.SharedContainer.Resolve<MasterGameStateMachine>();
            if (mainMenuVolume.profile.TryGet<Overlay>(out var mainMenuOverlay))
            {
                _overlays.Add(mainMenuOverlay);
            }
            if (globalVolume.profile.TryGet<Overlay>(out var globalOverlay))
            {
                _overlays.Add(globalOverlay);
            }
        }

        public void LoadMenu()
        {
            mainMenu = Instantiate(compositionPrefab, _rootTransform);
            MMGameEvent.Trigger("MainMenu");
            // Passes false while the menu is shown; CleanUp passes true.
            eventShowMainMenu?.Invoke(false);
            isShowMainMenu = true;
            isStartGame = false;

            _rootTransform.gameObject.SetActive(true);
            globalVolume.gameObject.SetActive(false);

            _originalCullingMask = camera.cullingMask;
            // The bitwise OR adds the menu layers and keeps the layers already shown.
            camera.cullingMask |= cullingToggleMaskMainMenu.value;

            FadeOut(null);
        }

        public void StartGame()
        {
            isStartGame = true;
            // OnStartGame runs only once the overlay is fully opaque, so the listeners' scene
            // changes happen under cover before CleanUp fades back in.
            FadeIn(() =>
            {
                OnStartGame?.Invoke();
                CleanUp();
            });
        }

        private void CleanUp()
        {
            Destroy(mainMenu);
            _rootTransform.gameObject.SetActive(false);
            globalVolume.gameObject.SetActive(true);

            camera.cullingMask = _originalCullingMask;

            eventShowMainMenu?.Invoke(true);
            isShowMainMenu = false;

            FadeOut(null);
        }

        private void FadeIn(Action callbackAction)
        {
            // Each fade starts from a fixed value rather than the current intensity, so a fade cut
            // short by another one jumps.
            _overlays.ForEach(o => o.intensity.Override(0f));
            DOTween.To(() => 0f, value =>
            {
                _overlays.ForEach(o => o.intensity.Override(value));
            }, 1f, fadeDuration).SetEase(fadeEase).OnComplete(() =>
            {
                callbackAction?.Invoke();
            });
        }

        private void FadeOut(Action callbackAction)
        {
            _overlays.ForEach(o => o.intensity.Override(1f));
            DOTween.To(() => 1f, value =>
            {
                _overlays.ForEach(o => o.intensity.Override(value));
            }, 0f, fadeDuration).SetEase(fadeEase).OnComplete(() =>
            {
                callbackAction?.Invoke();
            });
        }
    }
}
