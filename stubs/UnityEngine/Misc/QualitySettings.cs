// Stand-in for UnityEngine.QualitySettings (Unity engine): values kept.
namespace UnityEngine
{
    public static class QualitySettings
    {
        static int level;
        static QualitySettings() { Host.ResetHooks.Add(() => { vSyncCount = 1; level = 0; }); }

        public static int vSyncCount { get; set; } = 1;
        /// <summary>
        /// Only stores the index, whereas Unity also applies that quality level's settings.
        /// </summary>
        public static void SetQualityLevel(int index) => level = index;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
    }
}
