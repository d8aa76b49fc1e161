/*
 * Holds the game's tunable settings in a ScriptableObject asset made from the Database/GameConfig
 * menu. It covers build flags, start mode, item, chest, movement, currency, UI and difficulty
 * values. Other code reads the public fields directly. The few properties only combine fields: a
 * release build always reports the main menu as its start mode, and ArmoryManifest picks the item
 * manifest that matches buildTarget.
 */
using UnityEngine;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/GameConfig")]
	public class GameConfig : ScriptableObject
	{
		#region Define Variables

		// Reference for Link
		public string appSteamURL = "https://store.steampowered.com/app/0000000";
		public string discordURL = "https://discord.gg/example-invite";
		public string otherGameURL = "https://store.steampowered.com/app/0000001/Other_Game";


		[Header("Build Config")]
		[Tooltip("Should Always Be checked before Building")]
		public bool isReleaseBuild;
		[Tooltip("Using Steam API for Validation, Achievements")]
		public bool isSteamBuild;
		[Tooltip("Using Analytic Backend")]
		public bool isUsingBackendService;
		[Tooltip("Show Beta Logo in Main Menu")]
		public bool isBetaBuild;
		
		
		/// <summary>
		/// Selects which of the two armory manifests the ArmoryManifest property returns.
		/// </summary>
		public BuildTarget buildTarget;

		public bool enabledStageEnemies;
		
		public ItemFilter itemFilter;
		
		[Header("Armory Manifest")]
		public ArmoryRoomItemManifest armoryRoomItemManifestMain;
		public ArmoryRoomItemManifest armoryRoomItemManifestDemo;

		/// <summary>
		/// True only in a non-release build whose gameStartMode is Gameplay, so a release build
		/// never starts in gameplay through this flag.
		/// </summary>
		public bool StartModeIsGameplay
		{
			get { return isReleaseBuild == false && gameStartMode == GameSceneStartMode.Gameplay; }
		}

		public bool StartModeIsStartArea
		{
			// Same rule as StartModeIsGameplay, for the StartArea mode.
			get { return isReleaseBuild == false && gameStartMode == GameSceneStartMode.StartArea; }
		}
		
		public bool StartModeIsMainMenu
		{
			// Release builds return true whatever gameStartMode holds. The second clause repeats
			// the non-release check, so the result equals isReleaseBuild || gameStartMode ==
			// MainMenu. For example, a non-release build set to StartArea gives false here and
			// true only from StartModeIsStartArea.
			get { return isReleaseBuild || ( isReleaseBuild == false && gameStartMode == GameSceneStartMode.MainMenu); }
		}

		/// <summary>
		/// Consulted by the three StartMode properties only when isReleaseBuild is false.
		/// </summary>
		public GameSceneStartMode gameStartMode;
		public bool manualSwitchNextStage;
		public bool useInventoryTemporaryPosition;
		public int numberTemporaryPosition = 3;

		/// <summary>
		/// Marked Serializable so its max, min and reduceStep values show and save together as one
		/// field in the inspector.
		/// </summary>
		[System.Serializable]
		public class ProximitySpotFindingDelayConfig
		{
			public float max;
			public float min;
			public float reduceStep;
		}

		public ProximitySpotFindingDelayConfig proximitySpotFindingDelay;

		public float heroDamageInvulnerablePeriod = 0.25f;

		#region Item Combine
		[Header("Item Combine")]
		public bool enableItemCombining;
		public bool enableShowPriceInButtonCombine;
		#endregion

		#region Shop Lock Item
		[Header("Shop Lock Item")] 
		public bool enableLockItemRoll;
		#endregion

		#region Chest Config
		/// <summary>
		/// This class only stores the pair. Read by the tooltip formula, a value of (20, 50) gives
		/// a level 3 chest 3 * 20 + 50 = 110 health.
		/// </summary>
		[Header("Chest Config")]
		[Tooltip("Chest Health = Level * chestHealthConfig.x + chestHealthConfig.y")]
		public Vector2 chestHealthConfig;
		
		[Tooltip("Bomb Damage Enemy = Level * itemBombDamageConfig.x + itemBombDamageConfig.y")]
		public Vector2 itemBombDamageEnemyConfig;
		[Tooltip("Bomb Damage Enemy = Level * itemBombDamageConfig.x + itemBombDamageConfig.y")]
		public Vector2 itemBombDamageHeroConfig;
		
		public Vector2Int numberGoldInChest;
		#endregion

		#region Game System Config
		[Header("Game System Config")]
		public int physic_SolverIterationCount = 2;
		public float ucCleanSystem_StaleAge = 30f;
		public float ucCleanSystem_StaleDist = 60f;
		public float ucCleanSystem_CrystalVelocityModifier = 0.6f;
		public float ucCleanSystem_ForceMod = 2f;
		
		public float buffDomain_speedModifier = 1.5f;
		#endregion

		#region Attractor System Config
		[Header("Attractor System Config")]
		public float attractorStandardSpeed = 8f;
		public float attractorHighSpeed = 16f;
		public float attractorMaxSpeed = 60f;
		#endregion
		
		#region Proximity System Config
		[Header("Proximity System Config")]
		public float proximitySpotDefaultLife = 0.25f;
		public float proximitySpotScale = 1.5f;
		#endregion

		#region Unit Move System Config

		[Header("Unit Move System Config")]
		public float stSystem_heroPushBackSpeedMod = 3f;

		public float avoidanceSmoothSpeed = 30f;
		/// <summary>
		/// Range limits only the inspector slider to 0 to 1. Values assigned from code are not
		/// clamped.
		/// </summary>
		[Range(0f, 1f)]
		public float bossAvoidanceModifier = 0.5f;
		public float um_ForceDepositRatio = 0.4f;
		public float um_ForceRetainRatio = 0.5f;
		public float vectorSpeed = 5f;
		public float vectorSpeed2 = 5f;
		public float vectorSideSpeed = 2f;
		public float vectorPropSpeed = 2f;
		public float vectorTurnSideSpeed = 2f;
		public float vectorExtraPadding = 2f;
		public float speedBlockHeroMove = 2f;
		[Range(0f, 10f)]
		public float regularAvoidanceModifier = 0.25f;
		/// <summary>
		/// Unlike the neighbouring modifiers, this range allows negative values.
		/// </summary>
		[Range(-10f, 10f)]
		public float regularAvoidanceForwardModifier = 1f;
		[Range(0f, 10f)]
		public float regularCollideSpeedModifier = 0.5f;
		#endregion
		
		#region Meta Currency config
		[Header("Meta Currency config")]
		public Vector2Int numberMetaCurrencyFinalBossDrop;
		public Vector2Int numberMetaCurrencyNormalBossDrop;
		public float scaleMetaCurrencyEliteDrop;
		public int pricePassiveRefund;
		#endregion
		
		#region Starting Area Config
		[Header("Starting Area Config")]
		public bool useUIEntranceFloorToEnterGame;
		#endregion

		#region Config Armory Room Using
		[Header("Armory Room Config")]
		public bool useUIArmoryRoom;
		#endregion

		#region UI setting 

		// language control option 
		[Header("UI Settings Option")]
		public bool useLanguageControl;

		[Tooltip("The Korean option is included in language control if useLanguageKorean setting is True")]
		public bool useLanguageKorean;
		#endregion

		#region UI Upgrade
		
		[Header("UI Upgrade")] 
		public bool useUIUpgrade;
		#endregion
		
		#region UI starting select 
		// Using in start menu territory 
		[Header("UI Starting select Option")] 
		public bool useStartingSelectOption;
		#endregion
		
		#region Item Roll Assist Service

		[Header("Item Roll Assist Service")]
		public ItemRarity rollMaxTier = ItemRarity.Tier2;

		public float rollAssist_MedianModifier = 2f;

		public float rollAssist_UniqueItemChanceModifier = 0.5f;

		public float rollAssist_PreferredTagChanceFactor = 0.15f;

		#endregion

		#region Passive upgrade config
		[Header("Passive upgrade config")] public int numberInventorySpace;
		#endregion
		#region Revive Config
		
		[Header("Revive Config")]
		public float ratioReduceHealth;
		
		#endregion

		#region Difficulty Config

		[Header("Difficulty Config")]
		public DifficultyID maxDifficulty;

		#endregion
		
		#region Steam deck Test

		[Header("Steam deck Test")]
		public bool isTestSteamDeck;

		#endregion
		
		#region Config Armory Item Review

		[Header("Config Armory Item Review")] 
		public bool isArmoryItemReview;
		public Vector3 offsetConfigItemReview = new Vector3(0.1f, 90f, 0.05f);
		
		public int standardFloorCount = 20;

		public float attractDistanceBase = 3f;
		public float heroMovementSpeedBase = 5f;
		
		public float heroMovementSpeedIncreaseMultiplier = 1f;
		#endregion
		

		#endregion

		#region Define Methods

		private void ConfigureBuilds()
		{
		}


		#endregion
		
		#region Inner
		
		/// <summary>
		/// Main and any target not listed both map to the main manifest, so only Demo selects the
		/// demo manifest.
		/// </summary>
		public ArmoryRoomItemManifest ArmoryManifest
		{
			get
			{
				return buildTarget switch
				{
					BuildTarget.Main => armoryRoomItemManifestMain,
					BuildTarget.Demo => armoryRoomItemManifestDemo,
					_ => armoryRoomItemManifestMain
				};
			}
		}
		
		#endregion
	}
}
