/*
 * On Start, loads the serialized scene name through UILoadingScreen.LoadScene, passing the
 * loading-screen prefab's GameObject.
 */
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    public class UILoadingScreenManager : MonoBehaviour
    {    
        [SerializeField] private string sceneNane;
        [SerializeField] private UILoadingScreen loadingScreenPrefab;

        void Start()
        {
            UILoadingScreen.LoadScene(sceneNane, loadingScreenPrefab.gameObject);
        }
    }
}
