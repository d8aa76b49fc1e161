// Stand-in for UnityEngine.Cursor, CursorMode and CursorLockMode (Unity engine): values kept.
namespace UnityEngine
{
    public enum CursorMode { Auto = 0, ForceSoftware = 1 }
    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        static Cursor() { Host.ResetHooks.Add(() => { visible = true; lockState = CursorLockMode.None; texture = null; }); }

        static Texture2D texture;
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        /// <summary>
        /// Only keeps the texture; Unity also applies hotspot and cursorMode.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => Cursor.texture = texture;
    }
}
