// Stand-in for BackendlessAPI.Backendless (Backendless .NET SDK): the app's id and key kept; no server, Data keeps saved objects in memory.
using UnityEngine;
using BackendlessAPI.Service;

namespace BackendlessAPI
{
    public static class Backendless
    {
        static Backendless() { Host.ResetHooks.Add(() => { AppId = null; APIKey = null; URL = DefaultURL; Data = new PersistenceService(); }); }

        // No host: the stand-in never connects anywhere.
        const string DefaultURL = "in-memory";

        public static string URL { get; set; } = DefaultURL;
        public static string AppId { get; private set; }
        public static string APIKey { get; private set; }
        public static PersistenceService Data { get; private set; } = new PersistenceService();

        public static void InitApp(string applicationId, string apiKey)
        {
            AppId = applicationId;
            APIKey = apiKey;
        }
    }
}
