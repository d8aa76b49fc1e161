/*
 * Handles the hero passing through a tower gate trigger. If the game config enables the
 * entrance-floor panel, any collider entering shows that panel and locks the hero's actions. While
 * the panel is showing, the "EnterGate" button hides it, unlocks the hero and then raises the
 * "EnterGate" game event. If the panel is disabled, entering raises the event at once. Leaving the
 * trigger hides the panel and unlocks the hero. Services are resolved in Start, so they exist
 * before the first trigger or Update call.
 */
using System.Collections.Generic;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using MoreMountains.Tools;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class TowerGateController : MonoBehaviour
    {
        [SerializeField] private UiEntranceFloor entranceFloor;
        [SerializeField] private MeshFilter meshFilter;

        private Vector3 centerGate;
        private ISoundPlayer _soundPlayer;
        private IGameStateProvider _gameStateProvider;
        private IHeroMovementProvider _heroMovementProvider;
        private UIHUD _uiHud;

        private void Start()
        {
            // The centre comes from the shared mesh bounds, so it is in the mesh's local space.
            centerGate = meshFilter.sharedMesh.bounds.center;
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _heroMovementProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroMovementProvider>();
            // May be null if no HUD exists in the scene. Every use checks it first.
            _uiHud = FindObjectOfType<UIHUD>();
        }

        void OnTriggerEnter(Collider other)
        {
            if (_gameStateProvider.GameConfig.useUIEntranceFloorToEnterGame)
            {
                // Does nothing while the panel is already up, so re-entering does not repeat the
                // sound or the show animation.
                if (!entranceFloor.IsShowing)
                {
                    _soundPlayer.PlayUISound(GameSoundID.EarnGold);
                    entranceFloor.ShowAnimation();
                    _heroMovementProvider.IsActionLocked = true;
                }
            }
            else
            {
                // Without the panel, the event is raised before the HUD switches to showing meta
                // currency.
                MMGameEvent.Trigger("EnterGate");
                if (_uiHud)
                {
                    _uiHud.ShowMetaCurrency(true);
                    _uiHud.ShowUIHUDDifficulty(false);
                }
            }
        }


        private void OnTriggerExit(Collider other)
        {
            if (entranceFloor.IsShowing)
            {
                // The hero stays locked until the hide animation finishes.
                entranceFloor.HideAnimation(() =>
                {
                    _heroMovementProvider.IsActionLocked = false;
                });
            }
        }

        void Update()
        {
            // Input counts only while the panel is showing and the state machine is in Playing.
            if (entranceFloor.IsShowing && GameStateMachine.Instance.IsState(StateID.Playing) && UIGetInputRewired.Instance.GetButtonDown("EnterGate"))
            {
                _soundPlayer.PlayUISound(GameSoundID.ExitGate);
                // The unlock and the EnterGate event wait for the hide animation, but the HUD
                // changes below happen immediately.
                entranceFloor.HideAnimation(() =>
                {
                    _heroMovementProvider.IsActionLocked = false;
                    MMGameEvent.Trigger("EnterGate");
                });
                if (_uiHud)
                {
                    _uiHud.ShowUIHUDDifficulty(false);
                    _uiHud.ShowMetaCurrency(true);
                }
            }
        }

        //debug mesh
        void DebugMesh()
        {
            MeshFilter meshFilter = GetComponent<MeshFilter>();
            if (meshFilter)
            {
                MeshRenderer renderer = GetComponent<MeshRenderer>();
                Bounds bounds = meshFilter.sharedMesh.bounds;
                Vector3 temp = Vector3.zero;
                Vector3 temp2 = Vector3.zero;
                // These vectors keep x and z at zero and place y at the top and bottom of the
                // bounds. TransformPoint then maps them to world space.
                temp.y = bounds.center.y + bounds.extents.y;
                temp2.y = bounds.center.y - bounds.extents.y;
                Vector3 transformPoint = transform.TransformPoint(temp);
                Vector3 transformPoint2 = transform.TransformPoint(temp2);
                float yMax = transformPoint.y;
                float yMin = transformPoint2.y;

                Dictionary<string, Vector3> debugList = new Dictionary<string, Vector3>();
                debugList.Add("center", bounds.center);
                debugList.Add("extents", bounds.extents);
                debugList.Add("max", temp);
                debugList.Add("min", temp2);
                debugList.Add("transformPointMax", transformPoint);
                debugList.Add("transformPointMin", transformPoint2);

                debugList.Add("size", bounds.size);

                foreach (KeyValuePair<string, Vector3> pair in debugList)
                {
                    // Adds one small cube per entry, parented to the gate, named after its key and
                    // placed on the gate's layer.
                    GameObject primitive = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    primitive.transform.SetParent(transform);
                    primitive.transform.localPosition = pair.Value;
                    primitive.transform.localScale = new Vector3(0.05f, 0.05f, 0.05f);
                    primitive.name = pair.Key;
                    primitive.SetLayer(gameObject.layer);
                }
                // Projects the bounds centre through the main camera to screen space, then to
                // viewport space. The result is logged as an error so it stands out in the
                // console.
                Vector2 viewPoint = (Vector2)Camera.main.WorldToScreenPoint(transform.TransformPoint(bounds.center));
                Vector2 viewPort = (Vector2)Camera.main.ScreenToViewportPoint(viewPoint);
                Debug.LogError("viewport: " + viewPort);
            }
        }
    }
}
