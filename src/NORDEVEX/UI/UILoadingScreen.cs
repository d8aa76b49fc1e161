using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace NORDEVEX.UI
{
    /// <summary>
    /// A screen that covers a scene change: it fades in, loads the scene, waits a few frames for
    /// the new scene to start, then fades out and destroys itself.
    /// </summary>
    public class UILoadingScreen : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private float fadeDuration = 0.3f;
        [SerializeField] private int framesAfterLoad = 2;

        private string _sceneName;

        public static void LoadScene(string sceneName, GameObject loadingScreenPrefab)
        {
            var instance = Instantiate(loadingScreenPrefab);
            DontDestroyOnLoad(instance);
            var loadingScreen = instance.GetComponent<UILoadingScreen>();
            loadingScreen._sceneName = sceneName;
            loadingScreen.StartCoroutine(loadingScreen.Load());
        }

        private IEnumerator Load()
        {
            yield return Fade(0f, 1f);
            SceneManager.LoadScene(_sceneName);
            for (int i = 0; i < framesAfterLoad; i++)
            {
                yield return null;
            }

            yield return Fade(1f, 0f);
            Destroy(gameObject);
        }

        // Unscaled time, so a paused game still sees the fade.
        private IEnumerator Fade(float from, float to)
        {
            if (canvasGroup == null)
                yield break;

            float time = 0f;
            while (time < fadeDuration)
            {
                canvasGroup.alpha = Mathf.Lerp(from, to, time / fadeDuration);
                time += Time.unscaledDeltaTime;
                yield return null;
            }

            canvasGroup.alpha = to;
        }
    }
}
