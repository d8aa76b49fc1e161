/*
 * Fades a floor-entrance prompt in and out, keeping its icon matched to the current controller
 * type on every frame. It follows the pause service: pausing hides the prompt at once, and
 * unpausing fades it back in only if it was showing. The isShowing flag carries that state across
 * pauses and turns false only when a hide fade completes. Hiding can run a callback once, halfway
 * through the fade.
 */
using NORDEVEX.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

using NORDEVEX;
public class UiEntranceFloor : MonoBehaviour
{
    [SerializeField] private Vector2 viewportPosOffset;
    [SerializeField] private Image currentIcon;
    [SerializeField] private CanvasGroup canvasGroup;
    [Header("Icon")]
    [SerializeField] private Sprite iconKeyboard;
    [SerializeField] private Sprite iconXbox;
    [SerializeField] private Sprite iconPS;
    [Inject] private IPauseGame _pauseGame;

    [SerializeField] private float durationTween = 0.2f;
    [SerializeField] private Ease easeTween = Ease.OutQuad;

    private bool isShowing = false;
    public Tween _fadeTween;
    public bool IsShowing => isShowing;

    private void Awake()
    {

        // Overwrites the injected field with the instance from the shared container, then
        // subscribes before deactivating the object, so pause events still arrive while it is
        // hidden.
        _pauseGame = CoreLifetimeScope.SharedContainer.Resolve<IPauseGame>();
        _pauseGame.OnPauseGame += OnPauseGame;
        _pauseGame.OnUnpauseGame += OnUnPauseGame;
        gameObject.SetActive(false);
        isShowing = false;
    }
    private void OnEnable()
    {
        UpdateUIIcon();
    }
    private void Update()
    {
        UpdateUIIcon();
    }
    public void ShowAnimation()
    {
        // Only acts when the object is inactive; while a hide fade is still running the object is
        // active, so this call does nothing.
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            canvasGroup.alpha = 0;
            _fadeTween?.Kill();
            _fadeTween = canvasGroup.DOFade(1f, durationTween).SetEase(easeTween);
            isShowing = true;
        }
    }
    /// <summary>
    /// Fades to zero, then deactivates and clears isShowing. The callback runs once when the fade
    /// passes half its duration, e.g. 0.1s of the 0.2s default. When the object is already inactive
    /// nothing happens and the callback is never run.
    /// </summary>
    public void HideAnimation(System.Action callback = null)
    {
        float halfTime = durationTween / 2;
        bool isHalfwayPassed = false;

        if (gameObject.activeSelf)
        {
            _fadeTween?.Kill();
            var tween = canvasGroup.DOFade(0f, durationTween).SetEase(easeTween);
            _fadeTween = tween;
            tween.OnUpdate(() => {
                if (tween.position >= halfTime && !isHalfwayPassed)
                {
                    Debug.Log($"Half way passed");
                    isHalfwayPassed = true;
                    callback?.Invoke();
                }
            }).OnComplete(() => {
                gameObject.SetActive(false);
                isShowing = false;
            });
        }
    }
    private void UpdateUIIcon()
    {
        var controller = ControllerMapManager.Instance.GetControllerMapType();
        // Assigns only on change, so the image is not set again every frame.
        if (currentIcon.sprite != SwitchIcon(controller))
        {
            currentIcon.sprite = SwitchIcon(controller);
        }
    }
    private Sprite SwitchIcon(ControllerMapType controllerMapType)
    {
        switch (controllerMapType)
        {
            case ControllerMapType.Keyboard:
                return iconKeyboard;
            case ControllerMapType.Xbox:
                return iconXbox;
            case ControllerMapType.PS:
                return iconPS;
        }
        // Unlisted controller types fall back to the keyboard icon.
        return iconKeyboard;
    }
    private void OnUnPauseGame()
    {
        if (!isShowing)
        {
            return;
        }
        ShowAnimation();
    }
    private void OnPauseGame()
    {
        // Leaves isShowing unchanged, so unpausing can restore the prompt.
        gameObject.SetActive(false);
    }
    private void OnDestroy()
    {
        // Unsubscribes so the pause service holds no handlers for a destroyed object.
        _pauseGame.OnPauseGame -= OnPauseGame;
        _pauseGame.OnUnpauseGame -= OnUnPauseGame;
    }
}
