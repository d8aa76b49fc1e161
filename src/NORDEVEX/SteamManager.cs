using Steamworks;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Starts the Steam API once for the whole game and keeps its callbacks running. Without a
    /// running Steam client Initialized stays false, and the Steam calls are skipped by their callers.
    /// </summary>
    [DisallowMultipleComponent]
    public class SteamManager : MonoBehaviour
    {
        private static SteamManager s_instance;
        private bool m_bInitialized;

        public static bool Initialized => s_instance != null && s_instance.m_bInitialized;

        public static bool IsSteamDeck => Initialized && SteamUtils.IsSteamRunningOnSteamDeck();

        /// <summary>
        /// The Steam persona name; empty while Steam is not initialized.
        /// </summary>
        public static string GetUser()
        {
            return Initialized ? SteamFriends.GetPersonaName() : "";
        }

        private void Awake()
        {
            // Only one instance lives; a second copy destroys itself.
            if (s_instance != null)
            {
                Destroy(gameObject);
                return;
            }

            s_instance = this;
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Initializes the Steam API the first time; returns whether it is ready.
        /// </summary>
        public bool CheckInit()
        {
            if (s_instance != this)
            {
                return Initialized;
            }

            if (!m_bInitialized)
            {
                m_bInitialized = SteamAPI.Init();
                if (!m_bInitialized)
                {
                    Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Is the Steam client running?");
                }
            }

            return m_bInitialized;
        }

        private void Update()
        {
            if (m_bInitialized)
            {
                SteamAPI.RunCallbacks();
            }
        }

        private void OnDestroy()
        {
            if (s_instance != this)
            {
                return;
            }

            s_instance = null;
            if (m_bInitialized)
            {
                SteamAPI.Shutdown();
                m_bInitialized = false;
            }
        }
    }
}
