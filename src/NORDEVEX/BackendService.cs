/*
 * Records one game run and sends it to a Backendless data table. RunData holds the run's values,
 * and each attribute sets the column name the value is stored under. BackendService is a
 * MonoBehaviour kept across scene loads: Start initializes Backendless with the serialized app
 * settings and binds the "RunData" table to RunData. SaveRun then sends a run asynchronously, so
 * it needs Start to have run first.
 */
using BackendlessAPI;
using BackendlessAPI.Async;
using BackendlessAPI.Exception;
using UnityEngine;
using Weborb.Service;

namespace NORDEVEX{
    /// <summary>
    /// The mapping from this type to its table is made in BackendService.Start, so saves before
    /// that are not mapped.
    /// </summary>
    public class RunData{
        [SetClientClassMemberName("player")]
        public string Player { get; set; }

        [SetClientClassMemberName("character")]
        public string Character { get; set;}

        [SetClientClassMemberName("win")]
        public bool Win { get; set;}

        [SetClientClassMemberName("defeatBoss")]
        public bool DefeatBoss { get; set;}

        [SetClientClassMemberName("difficulty")]
        public int Difficulty { get; set;}

        [SetClientClassMemberName("enemyKilled")]
        public int EnemyKilled { get; set;}


        [SetClientClassMemberName("finalDps")]
        public int FinalDPS { get; set;}

        [SetClientClassMemberName("floor")]
        public int Floor { get; set;}

        [SetClientClassMemberName("goldEarned")]
        public int GoldEarned { get; set;}

        [SetClientClassMemberName("inventorySize")]
        public int InventorySize { get; set;}

        [SetClientClassMemberName("totalDamage")]
        public int TotalDamage { get; set;}

        [SetClientClassMemberName("startingWeapon")]
        public string StartingWeapon { get; set;}

        [SetClientClassMemberName("uniqueItem")]
        public string UniqueItem { get; set;}
    }

    public class BackendService : MonoBehaviour
    {
        [SerializeField]
        private string appID;
        [SerializeField]
        private string appServer;
        [SerializeField]
        private string appKey;

        private static BackendService _Instance;
        /// <summary>
        /// The first instance to wake is kept and marked to survive scene loads. Any later copy,
        /// such as one in a reloaded scene, destroys its own GameObject.
        /// </summary>
        private void Awake() {
            Debug.Log("[BackendService] Awake");
            if (_Instance == null) {
                _Instance = this;
                DontDestroyOnLoad(gameObject);
            } else {
                Destroy(gameObject);
            }

        }

        /// <summary>
        /// Stays null until some instance's Awake has run.
        /// </summary>
        public static BackendService Instance{
            get{
                return _Instance;
            }
        }

        void Start()
        {
            Backendless.InitApp(appID, appKey);
            Backendless.Data.MapTableToType("RunData", typeof(RunData));
            Debug.Log("Initialized backend: " + Backendless.URL);
        }

        /// <summary>
        /// Static, so it does not go through Instance. If the app id is null or empty, it logs a
        /// warning and sends nothing. The call returns before the save completes, and success or
        /// fault is only logged from the callbacks. Exceptions thrown by Save itself are caught and
        /// logged, not passed to the caller.
        /// </summary>
        public static void SaveRun(RunData runData) {
            if(string.IsNullOrEmpty(Backendless.AppId)) {
                Debug.LogWarning("BackendService not initialized");
                return;
            }

            var handler = new AsyncCallback<RunData>(
                (RunData response) => {
                    Debug.Log("Data Saved");
                },
                (BackendlessFault fault) => {
                Debug.Log("Error During save " + fault);
                });

                try{
                    Backendless.Data.Of<RunData>().Save(runData, handler);
                }catch (System.Exception e){
                    Debug.Log("Exception found " + e);
                }
        }

        /// <summary>
        /// Only four fields are set. The rest keep their defaults: null strings, 0 and false.
        /// </summary>
        private void TestAddData(string character, int dps, int floor) {
            var runData = new RunData();
            runData.Player = SystemInfo.deviceName;
            runData.Character = character;
            runData.FinalDPS = dps;
            runData.Floor = floor;
            SaveRun(runData);
        }
    }
}
