/*
 * Creates a ring of anchor transforms around this object, lends them out and animates the free
 * ones. ConfigureRingCapacity rebuilds the ring with evenly spaced anchors at jittered heights and
 * radii, each given random phases for its two animation timers. GetAnchor moves a free anchor to
 * the used list and returns its handle, or id -1 when none is free. ReleaseAnchor moves it back.
 * Update spins the whole ring about Y and bobs only the free anchors, so a borrowed anchor keeps
 * whatever local position it had.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace NORDEVEX {
    public class RingAnchorController : MonoBehaviour, IRingProvider {
        private int _capacity;

        [SerializeField] private float ringRadius = 1f;


        [SerializeField] private float ringHeight = 0.5f;

        /// <summary>
        /// Degrees accumulated over time; it only ever grows.
        /// </summary>
        private float angle = 0;


        [SerializeField] private float spinSpeed = 60;
        [Header("Jitter")]
        [SerializeField] private Vector2 jitterHeight = new Vector2(-0.1f, 0.1f);
        [SerializeField] private Vector2 jitterRadius = new Vector2(-0.05f, 0.05f);

        [Header("Animation")]
        [SerializeField] private AnimationCurve floatingCycleCurve;
        [SerializeField] private Vector2 jitterTime1 = new Vector2(0f, 1f);
        [SerializeField] private float floatingCycleDuration = 4;
        [SerializeField] private float floatingCycleRemapMax = 0.1f;
        [SerializeField] private float floatingCycleRemapMin;
        [SerializeField] private AnimationCurve extrudingCycleCurve;
        [SerializeField] private Vector2 jitterTime2 = new Vector2(0f, 1f);
        [SerializeField] private float extrudingCycleDuration = 4;
        [SerializeField] private float extrudingCycleRemapMax = 0.1f;
        [SerializeField] private float extrudingCycleRemapMin;

        /// <summary>
        /// After configuration, each anchor id from 0 to capacity-1 sits in exactly one of these
        /// two lists.
        /// </summary>
        private List<RingAnchorInfo> _anchorHandles = new();
        private List<RingAnchorInfo> _usedAnchorHandles = new();

        /// <summary>
        /// Re-spaces every anchor by the current total count. For example, 4 anchors give 90° steps
        /// and place id 2 at 180°. The stored localPosition is not changed, so the next animation
        /// frame moves free anchors back to their base.
        /// </summary>
        private void UpdatePosition() {
            List<RingAnchorInfo> list = new List<RingAnchorInfo>();
            list.AddRange(_anchorHandles);
            list.AddRange(_usedAnchorHandles);

            int count = list.Count;
            if (count == 0) {
                return;
            }

            float a = 360 / (float)count;

            foreach (RingAnchorInfo ringAnchor in list) {
                int id = ringAnchor.id;
                var direction = Quaternion.Euler(0, a * id, 0) * Vector3.forward;
                var randHeight = ringHeight + Random.Range(jitterHeight.x, jitterHeight.y);
                var randRadius = ringRadius + Random.Range(jitterRadius.x, jitterRadius.y);
                ringAnchor.transform.localPosition = direction * randRadius + new Vector3(0f, randHeight);
                Debug.Log("Update idx " + id + " handle " + ringAnchor);
            }
        }


        public void ConfigureRingCapacity(int capacity, bool clean) {
            RGUtility.ClearChildren(transform, false);
            _capacity = capacity;
            _anchorHandles.Clear();
            _usedAnchorHandles.Clear();

            // A capacity of zero or less leaves both lists empty, so GetAnchor then returns id -1.
            if (capacity <= 0) {
                return;
            }

            // For example, a capacity of 3 gives 120° steps, placing anchors at 0°, 120° and 240°
            // around Y, starting from +Z.
            float a = 360 / (float)capacity;
            for (var idx = 0; idx < _capacity; idx++) {
                var newTransform = new GameObject("RingAnchor_" + idx).transform;
                newTransform.SetParent(transform);
                var direction = Quaternion.Euler(0, a * idx, 0) * Vector3.forward;
                var randHeight = ringHeight + Random.Range(jitterHeight.x, jitterHeight.y);
                var randRadius = ringRadius + Random.Range(jitterRadius.x, jitterRadius.y);

                var localPosition = direction * randRadius + new Vector3(0f, randHeight);
                newTransform.localPosition = localPosition;

                // The random timer starts stop the anchors from bobbing in step. localPosition is
                // the base that ProcessFloatingAnimation adds its offsets to.
                _anchorHandles.Add(new RingAnchorInfo() {
                    id = idx,
                    transform = newTransform,
                    timer1 = Random.Range(floatingCycleDuration * jitterTime1.x, floatingCycleDuration * jitterTime1.y),
                    timer2 = Random.Range(extrudingCycleDuration * jitterTime2.x, extrudingCycleDuration * jitterTime2.y),
                    direction = direction,
                    localPosition = localPosition
                });
            }
        }

        /// <summary>
        /// Returns the first free anchor in list order. The list is modified inside the foreach,
        /// which is fine only because the method returns right away.
        /// </summary>
        public AnchorHandle GetAnchor() {
            foreach (RingAnchorInfo anchorHandle in _anchorHandles) {
                // Anchors are removed from the free list when handed out; this check also keeps
                // one anchor from going to two callers.
                if (_usedAnchorHandles.Any(x => x.id == anchorHandle.id)) {
                    continue;
                }

                _usedAnchorHandles.Add(anchorHandle);
                _anchorHandles.Remove(anchorHandle);
                return new AnchorHandle() {
                    id = anchorHandle.id,
                    transform = anchorHandle.transform
                };
            }

            // When every anchor is in use, this handle has id -1 and no transform.
            return new AnchorHandle() {
                id = -1
            };
        }

        /// <summary>
        /// Unknown or already released ids are ignored. A released anchor goes to the end of the
        /// free list, which changes the order of later handouts.
        /// </summary>
        public void ReleaseAnchor(AnchorHandle anchorHandle) {
            int index = _usedAnchorHandles.FindIndex(x => x.id == anchorHandle.id);
            if (index != -1) {
                RingAnchorInfo itemOut = _usedAnchorHandles[index];
                _usedAnchorHandles.RemoveAt(index);
                _anchorHandles.Add(itemOut);
            }
        }

        private void Update() {
            // Degrees per second, so 60 turns the ring once every 6 seconds.
            angle += spinSpeed * Time.deltaTime;
            transform.rotation = Quaternion.Euler(0, angle, 0);

            foreach (RingAnchorInfo anchorHandle in _anchorHandles) {
                ProcessFloatingAnimation(anchorHandle);
            }
        }

        /// <summary>
        /// Each timer wraps to 0 once it passes its duration. The position is the base, plus a
        /// vertical float, plus an outward push along the anchor's direction. For example, a min of
        /// 0, a max of 0.1 and a curve value of 0.5 lift the anchor by 0.05.
        /// </summary>
        private void ProcessFloatingAnimation(RingAnchorInfo anchorInfo) {
            anchorInfo.timer1 += Time.deltaTime;
            if (anchorInfo.timer1 > floatingCycleDuration) {
                anchorInfo.timer1 = 0;
            }

            anchorInfo.timer2 += Time.deltaTime;
            if (anchorInfo.timer2 > extrudingCycleDuration) {
                anchorInfo.timer2 = 0;
            }

            float t = Mathf.Clamp01(anchorInfo.timer1 / floatingCycleDuration);
            float curveValue = floatingCycleCurve.Evaluate(t);
            float animationValue = Mathf.Lerp(floatingCycleRemapMin, floatingCycleRemapMax, curveValue);

            float t2 = Mathf.Clamp01(anchorInfo.timer2 / extrudingCycleDuration);
            float curveValue2 = extrudingCycleCurve.Evaluate(t2);
            float animationValue2 = Mathf.Lerp(extrudingCycleRemapMin, extrudingCycleRemapMax, curveValue2);

            anchorInfo.transform.localPosition = anchorInfo.localPosition
                + new Vector3(0f, animationValue)
                + anchorInfo.direction * animationValue2;
        }

        /// <summary>
        /// A class rather than a struct, so timer changes made while looping over the lists persist
        /// in the stored entries.
        /// </summary>
        public class RingAnchorInfo {
            public int id;
            public Transform transform;
            public Vector3 direction;
            public Vector3 localPosition;
            public float timer1;
            public float timer2;
        }
    }
}
