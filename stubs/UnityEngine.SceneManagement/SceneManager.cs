// Stand-in for UnityEngine.SceneManagement (Unity engine): one scene, the one Host.LoadScene builds; loads are only logged.
using System;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal string sceneName;
        internal int index;
        public string name => sceneName;
    }

    public static class SceneManager
    {
        static readonly Scene active = new Scene { sceneName = "Game", index = 0 };
        public static Scene GetActiveScene() => active;

        // The host has one scene and no engine scene files: a load request is logged and nothing else happens.
        public static void LoadScene(string sceneName) => Console.WriteLine($"[SceneManager] LoadScene(\"{sceneName}\") requested; the host keeps its scene.");
        public static void LoadScene(int sceneBuildIndex) => Console.WriteLine($"[SceneManager] LoadScene({sceneBuildIndex}) requested; the host keeps its scene.");
    }
}
