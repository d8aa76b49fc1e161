/*
 * Keeps anchor points beside the hero for floating items. Temporary anchors are fixed offsets that
 * GetTemporaryAnchor hands out for a while, tracked by busy-until times that Awake sizes from the
 * offset list. Persistent anchors are separate scene objects made by GetPersistentAnchor; each
 * LateUpdate steers every one towards its slot spot, turns it by its own yaw and re-aims its item
 * at a live target read from the default ECS world. Mount, SetAnchorLockOnTarget and
 * ReleasePersistentAnchor find anchors by handle id and ignore unknown ids, and release or
 * OnDestroy destroys the anchor objects.
 */
using System.Collections.Generic;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Anchor points around the hero for items that float beside it. Temporary anchors are points
    /// handed out for one action; persistent anchors are world-space transforms that trail their
    /// spot beside the hero at the simulation speed, turn towards their item's aim and keep the
    /// item aiming at its live target. Ring anchors come from a RingAnchorController in the
    /// children.
    /// </summary>
    public class AnchoringManager : MonoBehaviour, IAnchorProvider
    {
        [Header("Temporary Anchors")]
        [SerializeField] private List<Vector3> temporaryAnchorOffsets = new List<Vector3>
        {
            new Vector3(-1f, 1f, -0.5f), new Vector3(1f, 1f, -0.5f), new Vector3(-1.5f, 1.2f, 0.5f), new Vector3(1.5f, 1.2f, 0.5f)
        };
        [SerializeField] private float temporaryAnchorUsageTime = 1f;

        [Header("Persistent Anchors")]
        [SerializeField] private List<Vector3> persistentAnchorOffsets = new List<Vector3>
        {
            new Vector3(-1.2f, 1.2f, 0f), new Vector3(1.2f, 1.2f, 0f), new Vector3(-0.8f, 1.5f, -1f), new Vector3(0.8f, 1.5f, -1f)
        };
        /// <summary>
        /// Fraction of the remaining distance covered per second: at 12 and 60 frames a second an
        /// anchor closes about 0.2 of its gap each frame.
        /// </summary>
        [SerializeField] private float simulationSpeed = 12f;
        /// <summary>
        /// Degrees per second, scaled by each item's RotationModifier.
        /// </summary>
        [SerializeField] private float rotationSpeed = 360f;
        [SerializeField] private float lockOnTargetDuration = 0.5f;

        private IRingProvider _ringProvider;
        /// <summary>
        /// One Time.time per temporary offset until which it is taken; an offset is free once this
        /// is not after the current time.
        /// </summary>
        private float[] _temporaryAnchorBusyUntil;
        private readonly List<PersistentAnchor> _persistentAnchors = new List<PersistentAnchor>();
        /// <summary>
        /// Increases with each persistent anchor, so handle ids are not reused by this manager.
        /// </summary>
        private int _nextAnchorID;

        private class PersistentAnchor
        {
            public int id;
            /// <summary>
            /// Index into persistentAnchorOffsets; several anchors can hold the same slot once all
            /// slots are taken.
            /// </summary>
            public int slot;
            public Transform transform;
            public IAnchoredItem item;
            /// <summary>
            /// Degrees about world up that the spot offset and the anchor's rotation use, turned
            /// gradually towards the facing.
            /// </summary>
            public float yaw;
            public Vector3? lockTarget;
            public float lockTimer;
        }

        private void Awake()
        {
            // Null when no RingAnchorController is among the children.
            _ringProvider = GetComponentInChildren<RingAnchorController>();
            _temporaryAnchorBusyUntil = new float[temporaryAnchorOffsets.Count];
        }

        private void OnDestroy()
        {
            // Anchor objects are created unparented, so they would outlive the manager unless
            // destroyed here.
            foreach (var anchor in _persistentAnchors)
            {
                if (anchor.transform != null)
                {
                    Destroy(anchor.transform.gameObject);
                }
            }

            _persistentAnchors.Clear();
        }

        public IRingProvider GetRingProvider()
        {
            return _ringProvider;
        }

        public float GetSimulationSpeed()
        {
            return simulationSpeed;
        }

        /// <summary>
        /// A free temporary anchor, chosen at random, or the one that frees first when all are in
        /// use. It stays taken for temporaryAnchorUsageTime × usageTimeModifier seconds.
        /// </summary>
        public Vector3 GetTemporaryAnchor(float usageTimeModifier = 1f)
        {
            if (temporaryAnchorOffsets.Count == 0)
            {
                return transform.position;
            }

            var free = new List<int>();
            // Ties keep the lower index. Example at time 2 with busy times [5, 3, 3, 7]: none is
            // free, earliest ends at 1.
            var earliest = 0;
            for (var i = 0; i < temporaryAnchorOffsets.Count; i++)
            {
                if (_temporaryAnchorBusyUntil[i] <= Time.time)
                {
                    free.Add(i);
                }

                if (_temporaryAnchorBusyUntil[i] < _temporaryAnchorBusyUntil[earliest])
                {
                    earliest = i;
                }
            }

            var index = free.Count > 0 ? free[Random.Range(0, free.Count)] : earliest;
            _temporaryAnchorBusyUntil[index] = Time.time + temporaryAnchorUsageTime * usageTimeModifier;
            // TransformPoint makes the offset follow the hero's position, rotation and scale.
            return transform.TransformPoint(temporaryAnchorOffsets[index]);
        }

        /// <summary>
        /// Takes the first free persistent spot; when every spot is taken, spots are shared.
        /// </summary>
        public AnchorHandle GetPersistentAnchor(IAnchoredItem item)
        {
            var slot = 0;
            // At least one spot keeps the modulo below from dividing by zero when no offsets are
            // set.
            var spots = Mathf.Max(1, persistentAnchorOffsets.Count);
            // With four spots all taken the loop stops at 4, and 4 % 4 puts the new anchor on slot
            // 0; every further extra anchor also lands on slot 0.
            while (slot < spots && _persistentAnchors.Exists(x => x.slot == slot))
            {
                slot++;
            }

            var anchor = new PersistentAnchor
            {
                id = _nextAnchorID++,
                slot = slot % spots,
                item = item,
                yaw = transform.eulerAngles.y
            };
            anchor.transform = new GameObject("PersistentAnchor_" + anchor.id).transform;
            // Starts on its spot so it does not trail in from the world origin.
            anchor.transform.SetPositionAndRotation(SpotPosition(anchor), Quaternion.Euler(0f, anchor.yaw, 0f));
            _persistentAnchors.Add(anchor);

            return new AnchorHandle
            {
                id = anchor.id,
                transform = anchor.transform
            };
        }

        public void ReleasePersistentAnchor(AnchorHandle anchorHandle)
        {
            var index = _persistentAnchors.FindIndex(x => x.id == anchorHandle.id);
            if (index == -1)
            {
                return;
            }

            var anchor = _persistentAnchors[index];
            _persistentAnchors.RemoveAt(index);
            if (anchor.transform != null)
            {
                Destroy(anchor.transform.gameObject);
            }
        }

        /// <summary>
        /// Places the weapon on the anchor; the item keeps it there and aims it from then on.
        /// </summary>
        public void Mount(AnchorHandle anchorHandle, Transform weaponTransform)
        {
            var anchor = _persistentAnchors.Find(x => x.id == anchorHandle.id);
            if (anchor == null)
            {
                return;
            }

            // Sets the position only once; keeping the weapon there is the item's job.
            weaponTransform.position = anchor.transform.position;
        }

        /// <summary>
        /// Turns the anchor to face the position for lockOnTargetDuration seconds.
        /// </summary>
        public void SetAnchorLockOnTarget(AnchorHandle anchorHandle, Vector3 position)
        {
            var anchor = _persistentAnchors.Find(x => x.id == anchorHandle.id);
            if (anchor == null)
            {
                return;
            }

            anchor.lockTarget = position;
            anchor.lockTimer = lockOnTargetDuration;
        }

        private void LateUpdate()
        {
            foreach (var anchor in _persistentAnchors)
            {
                UpdateAnchor(anchor, Time.deltaTime);
            }
        }

        private void UpdateAnchor(PersistentAnchor anchor, float deltaTime)
        {
            var item = anchor.item;
            // Live target aim is refreshed only while the item both has a target and asks for
            // updates.
            if (item.HasAimLiveTarget && item.UpdateAimLiveTarget)
            {
                var target = item.AimLiveTarget;
                if (TryGetEntityPosition(target.entity, out var entityPosition))
                {
                    // Horizontal position comes from the entity, height from the stored target
                    // position.
                    item.AimAt(new Vector3(entityPosition.x, target.position.y, entityPosition.z));
                }
                else if (target.entity != Entity.Null)
                {
                    // The target died: the item looks for a new one.
                    item.ClearAim();
                }
                else
                {
                    // A target without an entity is a fixed point.
                    item.AimAt(target.position);
                }
            }

            if (anchor.lockTarget.HasValue)
            {
                anchor.lockTimer -= deltaTime;
                // An item that is not free to move during its action stays where the lock found it.
                if (!item.FreeUpdateAnchorOnAction && anchor.lockTimer > 0f)
                {
                    // Returning here skips both turning and moving, so the anchor holds still
                    // until the lock runs out.
                    return;
                }
            }

            // Facing: the locked target, else the aim, else the hero's forward.
            Vector3 facing;
            if (anchor.lockTarget.HasValue && anchor.lockTimer > 0f)
            {
                facing = anchor.lockTarget.Value - transform.position;
            }
            else
            {
                // An expired lock is cleared, so the next frame no longer counts it down.
                anchor.lockTarget = null;
                facing = item.HasAimLiveTarget ? item.AimLiveTarget.position - transform.position : transform.forward;
            }

            // Facing is flattened, and a near-zero vector (shorter than 0.001) keeps the current
            // yaw instead of feeding LookRotation nothing.
            facing.y = 0f;
            if (facing.sqrMagnitude > 1e-6f)
            {
                var targetYaw = Quaternion.LookRotation(facing, Vector3.up).eulerAngles.y;
                // MoveTowardsAngle takes the short way round; at 360 degrees per second, modifier
                // 1 and 0.02 s it turns at most 7.2 degrees.
                anchor.yaw = Mathf.MoveTowardsAngle(anchor.yaw, targetYaw, rotationSpeed * item.RotationModifier * deltaTime);
            }

            var spot = SpotPosition(anchor);
            var toSpot = spot - anchor.transform.position;
            // The item may pick a speed from the remaining distance; null falls back to
            // simulationSpeed.
            var speed = item.CustomSpeedSimulation(toSpot.magnitude) ?? simulationSpeed;
            // Moves a share of the gap each frame, an easing that slows near the spot; the clamp
            // stops it from overshooting when speed × deltaTime reaches 1.
            anchor.transform.position += toSpot * Mathf.Clamp01(speed * deltaTime);
            anchor.transform.rotation = Quaternion.Euler(0f, anchor.yaw, 0f);
        }

        private Vector3 SpotPosition(PersistentAnchor anchor)
        {
            var offset = persistentAnchorOffsets.Count > 0 ? persistentAnchorOffsets[anchor.slot] : Vector3.up;
            // The offset turns with the anchor's own yaw, not the hero's rotation, and is not
            // scaled.
            return transform.position + Quaternion.Euler(0f, anchor.yaw, 0f) * offset;
        }

        private static bool TryGetEntityPosition(Entity entity, out Vector3 position)
        {
            position = default;
            var world = World.DefaultGameObjectInjectionWorld;
            if (entity == Entity.Null || world == null)
            {
                return false;
            }

            var entityManager = world.EntityManager;
            // False here for a non-null entity makes UpdateAnchor treat the target as dead and
            // clear the item's aim.
            if (!entityManager.Exists(entity) || !entityManager.HasComponent<Translation>(entity))
            {
                return false;
            }

            position = entityManager.GetComponentData<Translation>(entity).Value;
            return true;
        }
    }
}
