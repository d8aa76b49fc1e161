// Stand-in for UnityEngine.Application (Unity engine): paths from the host, player settings kept, Quit and OpenURL logged.
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static Application() { Host.ResetHooks.Add(() => { targetFrameRate = -1; quitRequested = false; }); }

        public static string persistentDataPath
        {
            get
            {
                var path = Host.PersistentDataPath;
                Directory.CreateDirectory(path);
                return path;
            }
        }
        public static bool isPlaying => true;
        public static string version => "1.0";
        public static int targetFrameRate { get; set; } = -1;

        // Set by Quit(): the host reads it to end its loop.
        public static bool quitRequested { get; private set; }
        public static void Quit()
        {
            quitRequested = true;
            Debug.Log("[Application] Quit");
        }
        public static void OpenURL(string url) => Debug.Log("[Application] OpenURL " + url);
    }
}
