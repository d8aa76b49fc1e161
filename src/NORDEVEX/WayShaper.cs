/*
 * Creates a fork in the path by swapping the elevator piece with the floor piece closest to the
 * hero. Awake resolves the map generator and hero position provider from the shared container, so
 * it must run before BeginFork. BeginFork exchanges the two pieces' X and Z positions and raises
 * OnPathConfirmed two seconds later. When there is no floor, it raises the event at once.
 */
using System.Collections;
using System.Collections.Generic;
using NORDEVEX.DungeonGenerator;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class WayShaper : MonoBehaviour
    {
        private IMapGenerator        _mapGenerator;
        private IHeroPositionProvider _heroPositionProvider;

        // ── Events ────────────────────────────────────────────────────────────
        public event System.Action OnPathConfirmed;

        // ── Lifecycle ─────────────────────────────────────────────────────────
        private void Awake()
        {
            _mapGenerator        = CoreLifetimeScope.SharedContainer.Resolve<IMapGenerator>();
            _heroPositionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
        }

        // ── Logic ─────────────────────────────────────────────────────────────
        public bool ShouldForkWay(int currentLevel)
        {
            // Returns true for every level.
            return true;
        }

        // ── Helpers ───────────────────────────────────────────────────────────
        private PieceKey NearestFloorObject(List<PieceKey> floorKeys, Dictionary<PieceKey, Transform> transformMap)
        {
            Vector3 heroPos             = _heroPositionProvider.TargetPosition3;
            float   nearestDist         = float.MaxValue;
            bool    hasAvailableFloor   = false;
            PieceKey nearestFloorObject = default;

            foreach (var key in floorKeys)
            {
                // Every key in floorKeys must be in transformMap, or the lookup throws
                // KeyNotFoundException.
                float distance = Vector3.Distance(transformMap[key].position, heroPos);
                if (distance < nearestDist)
                {
                    nearestDist         = distance;
                    nearestFloorObject  = key;
                    hasAvailableFloor   = true;
                }
            }

            // This is false only when no distance compares below float.MaxValue, such as infinite
            // or NaN positions. In that case a random floor key is used.
            if (hasAvailableFloor)
                return nearestFloorObject;

            // Fallback: random floor
            return RGUtility.Pick(floorKeys);
        }

        // ── Entry point ───────────────────────────────────────────────────────
        public void BeginFork()
        {
            _mapGenerator.GetElevatorKey(out Vector3 elevatorPosition);
            // The elevator key is rebuilt from the rounded position plus the Elevator piece ID so
            // it can be looked up like any other piece.
            var elevatorKey = new PieceKey{key = elevatorPosition.ToRounded(), piece = PieceID.Elevator};

            List<PieceKey> allFloorKeys = _mapGenerator.GetMainFloorObjects(out Dictionary<PieceKey, Transform> transformMap);
            if (allFloorKeys.Count == 0)
            {
                Debug.LogError("No floor available, fork failed");
                // The event still fires on failure, so listeners waiting for the fork are not left
                // hanging.
                OnPathConfirmed?.Invoke();
                return;
            }

            var nearestFloorKey = NearestFloorObject(allFloorKeys, transformMap);
            var elevatorData    = _mapGenerator.GetInstancedPieceData(elevatorKey);
            var floorData       = _mapGenerator.GetInstancedPieceData(nearestFloorKey);

            var elevatorObject = elevatorData;
            var floorObject    = floorData;

            // Swap X/Z positions, each object keeps its own Y
            var elevatorPos = elevatorObject.transform.position;
            var floorPos    = floorObject.transform.position;
            // For example, an elevator at (0,2,0) and a floor at (4,0,6) end up at (4,2,6) and
            // (0,0,0).
            elevatorObject.transform.position = new Vector3(floorPos.x,    elevatorPos.y, floorPos.z);
            floorObject.transform.position    = new Vector3(elevatorPos.x,  floorPos.y,    elevatorPos.z);

            StartCoroutine(DelayFork());
        }

        private IEnumerator DelayFork()
        {
            // WaitForSeconds uses scaled time, and the coroutine stops if this object is disabled
            // or destroyed, in which case the event is never raised.
            yield return new WaitForSeconds(2f);
            EmitForkComplete();
        }

        private void EmitForkComplete()
        {
            OnPathConfirmed?.Invoke();
        }
    }
}
