/*
 * Lays out anchor points on a horizontal plane and animates the points that hold an item.
 * Positions come from a SharpVoronoiLib plane: Gaussian random sites are tessellated and
 * optionally relaxed, and their cell centroids are centred on the container, jittered and stored
 * in _convertedPoints. Each point gets a root node and a child mount node under a generated
 * container node, plus random phase, look-at and angle values. Every frame, each point bound to an
 * occupied MountingSlot bobs and rotates its item along curves and follows a two-particle spring
 * that swings the root. MountingManager drives it through Initialization, PointCount, UnbindAll,
 * GetTransform and ConfigureSlot.
 */
using System;
using System.Collections.Generic;
using SharpVoronoiLib;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace NORDEVEX
{
    public class PointContainer : MonoBehaviour
    {
        /// <summary>
        /// Each frame a particle closes the fraction elasticity * speed * deltaTime of its gap to
        /// the joint, clamped to 0..1. With the defaults at 60 fps, 1 * 16 / 60 ≈ 0.27 of the gap
        /// is closed per frame.
        /// </summary>
        [Serializable]
        public class SimulationConfiguration
        {
            public float elasticity = 1.0f;
            public float speed = 16;
        }
        
        [SerializeField] private int initialPointCount = 1;
        [SerializeField] private Vector3 pointJitter = Vector3.zero;
        [SerializeField] private bool forceReGeneratePoints = false;
        [SerializeField] private int relaxIterationCount = 5;
        [SerializeField] private Vector2 areaScale = Vector2.one;
        [SerializeField] private Vector3 containerOrigin = new Vector3(0, 1.0f, -0.57f);
        [SerializeField] private Vector3 lookAtOrigin = new Vector3(0, -1.0f, 0.0f);
        [SerializeField] protected Vector3 lookAtUpwardDir = new Vector3(0, 1.0f, 0);
        [SerializeField] protected Vector3 lookAtEulerRotation = new Vector3(0, 90.0f, 0);
        [SerializeField] private bool autoLookAt = false;

        [SerializeField] private float lookAtAmount = 1.0f;
        [SerializeField] private float lookAtAmountJitter = 0.1f;

        [SerializeField] private AnimationCurve floatingCycleCurve;
        [SerializeField] private float floatingCycleDuration = 4.0f;
        [SerializeField] private float floatingCycleRemapMin;
        [SerializeField] private float floatingCycleRemapMax = 0.1f;
        [SerializeField] private AnimationCurve rotationCycleCurve;
        [SerializeField] private float rotationCycleDuration = 2.0f;
        [SerializeField] private float rotationCycleRemapMin;
        [SerializeField] protected float rotationCycleRemapMax = 4.0f;
        [SerializeField] protected Vector3 rotationCycleAxis = Vector3.right;

        [SerializeField] private float randomInitialRotation = 5.0f;
        [SerializeField] private float simulationAngleScale = 1.0f;
        [SerializeField] private SimulationConfiguration topJointConfiguration;
        [SerializeField] private SimulationConfiguration midJointConfiguration;

        /// <summary>
        /// Gap distance at which the drag factor fed to midJointDragCurve reaches 1.
        /// </summary>
        [SerializeField] private float midJointDragMaxDist;
        [SerializeField] private AnimationCurve midJointDragCurve;
        [SerializeField] private float simulationAngleJitter = 0.0f;

        /// <summary>
        /// Can be smaller than _transforms.Count, because UpdateTransforms only adds nodes. Loops
        /// use only the first _pointCount entries.
        /// </summary>
        protected int _pointCount = 0;
        private Vector2 _size;
        private VoronoiPlane _plane;
        protected Transform _rootTransform;
        protected Transform _lookAtTransform;

        private List<PointTransform> _transforms;
        private bool _initialized = false;
        private URandom _random;

        private void Awake()
        {
            Initialization();
        }

        /// <summary>
        /// The _initialized guard makes later calls no-ops, so MountingManager can call this before
        /// this component's Awake. The container node sits at containerOrigin, and the look-at node
        /// is its child at lookAtOrigin.
        /// </summary>
        public virtual void Initialization()
        {
            if (_initialized)
            {
                return;
            }
            
            _initialized = true;
            _random = URandom.CreateSeeded();
            _rootTransform = new GameObject().GetComponent<Transform>();
            _rootTransform.SetParent(transform);
            _rootTransform.localPosition = containerOrigin;
            _rootTransform.localRotation = Quaternion.identity;
            _rootTransform.gameObject.name = "PointContainer";
            
            _lookAtTransform = new GameObject().GetComponent<Transform>();
            _lookAtTransform.SetParent(_rootTransform);
            _lookAtTransform.localPosition = lookAtOrigin;
            _lookAtTransform.localRotation = Quaternion.identity;
            _lookAtTransform.gameObject.name = "Node_LookAt";

            _transforms = new List<PointTransform>();
            _pointCount = initialPointCount;

            ReGeneratePoints();
        }
        
        private void UpdateContainerTransform()
        {
            _rootTransform.localPosition = containerOrigin;
            _lookAtTransform.localPosition = lookAtOrigin;
        }

        private void ReGeneratePoints()
        {
            GeneratePoints();
            UpdateTransforms();
        }

        /// <summary>
        /// Setting a new value regenerates everything, including random positions and phases.
        /// Setting the same value regenerates only when forceReGeneratePoints is on.
        /// </summary>
        public int PointCount
        {
            get => _pointCount;
            set
            {
                if (_pointCount != value)
                {
                    _pointCount = value;
                    ReGeneratePoints();
                }
                else
                {
                    if (forceReGeneratePoints)
                    {
                        ReGeneratePoints();
                    }
                }
            }
        }

        /// <summary>
        /// Voronoi coordinates are doubles and are narrowed to float.
        /// </summary>
        private Vector2 GetPoint(int idx)
        {
            var pt = _plane.Sites[idx].Centroid;
            var coord = new Vector2((float)pt.X, (float)pt.Y);
            return coord;
        }

        /// <summary>
        /// Clears bindings on every created node, including nodes beyond the current count.
        /// </summary>
        public void UnbindAll()
        {
            foreach (var ptTf in _transforms)
            {
                ptTf.slot = null;
            }
        }

        public PointTransform GetTransform(int idx)
        {
            if (idx > _transforms.Count)
            {
                throw new ArgumentException("Exceeding index");
            }
            
            return _transforms[idx];
        }

        /// <summary>
        /// A single point gets a tiny 0.01 square plane, so its centroid lands almost at the
        /// container centre. Larger counts use CalcContainerSize. Relaxation runs only when
        /// relaxIterationCount is positive.
        /// </summary>
        protected virtual void GeneratePoints()
        {
            if (_pointCount == 1)
            {
                _size = new Vector2(0.01f, 0.01f);
            }
            else
            {
                _size = CalcContainerSize(_pointCount);
            }

            var pl = new VoronoiPlane(0.0, 0.0, _size.x, _size.y);
            pl.GenerateRandomSites(_pointCount, PointGenerationMethod.Gaussian);
            pl.Tessellate(BorderEdgeGeneration.MakeBorderEdges);

            if (relaxIterationCount > 0)
            {
                pl.Relax(relaxIterationCount, 1.0f, true);
            }

            _plane = pl;

            ConvertPoints();
        }

        private Vector3 PointTranslation => new Vector3(-_size.x * 0.5f,0, -_size.y * 0.5f);

        /// <summary>
        /// Returns without changes when the plane has no sites. Plane Y maps to local Z. For
        /// example, with size (0.8, 0.4), a centroid at (0.6, 0.1) becomes (0.2, -0.3) after
        /// centring, then (0.2, 0, -0.3), plus a random offset within ±pointJitter on each axis.
        /// </summary>
        protected void ConvertPoints()
        {
            if (_plane.Sites == null)
            {
                return;
            }

            // Rebuilt from scratch so that entry i always matches site i and node i.
            _convertedPoints.Clear();
            for (int i = 0; i < _pointCount; i++)
            {
                Vector2 coord = GetPoint(i);
                coord -= _size * 0.5f;
                Vector3 coord3 = new Vector3(coord.x, 0.0f, coord.y);

                coord3.x = coord3.x + _random.NextFloat(-pointJitter.x, pointJitter.x);
                coord3.y = coord3.y + _random.NextFloat(-pointJitter.y, pointJitter.y);
                coord3.z = coord3.z + _random.NextFloat(-pointJitter.z, pointJitter.z);

                _convertedPoints.Add(coord3);
            }
        }

        /// <summary>
        /// The area does not depend on the count, only on areaScale, multiplied per component. For
        /// example, areaScale (2, 1) gives 1.6 by 0.4.
        /// </summary>
        private Vector2 CalcContainerSize(int pointCount)
        {
            return new Vector2(0.8f, 0.4f) * areaScale;
        }

        /// <summary>
        /// First grows the node pool to _pointCount, naming each node by its index. Then each
        /// active point is placed at its converted position with both joints there, and gets new
        /// random phases and a look-at amount such as 1.0 ± 0.1, giving 0.9 to 1.1.
        /// ConfigureSlotPosition and UpdateLookAt then apply any bound slot and the aim.
        /// </summary>
        private void UpdateTransforms()
        {
            if (_transforms.Count < _pointCount)
            {
                int remainCount = _pointCount - _transforms.Count;

                for (int i = 0; i < remainCount; i++)
                {
                    GameObject go = new GameObject();
                    go.transform.SetParent(_rootTransform);
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localRotation = Unity.Mathematics.quaternion.identity;
                    go.name = "Node_Root_" + _transforms.Count;

                    GameObject go2 = new GameObject();
                    go2.transform.SetParent(go.transform);
                    go2.transform.localPosition = Vector3.zero;
                    go2.transform.localRotation = Unity.Mathematics.quaternion.identity;
                    go2.name = "Node_Mount_" + _transforms.Count;

                    _transforms.Add(new PointTransform(go.transform, go2.transform));
                }
            }

            for (int i = 0; i < _pointCount; i++)
            {
                var ptTf = _transforms[i];
                ptTf.transform.localPosition = _convertedPoints[i];
                
                _transforms[i].localMidJointPosition = _convertedPoints[i];
                _transforms[i].localTopJointPosition = _convertedPoints[i];
                ptTf.timer = _random.NextFloat(0, floatingCycleDuration);
                ptTf.timer2 = _random.NextFloat(0, rotationCycleDuration);
                ptTf.randRotation = _random.NextFloat(0, randomInitialRotation);
                ptTf.lookAtAmount = lookAtAmount + _random.NextFloat(-lookAtAmountJitter, lookAtAmountJitter);
                ptTf.simAngleScale = simulationAngleScale + _random.NextFloat(-simulationAngleJitter, simulationAngleJitter);
                ConfigureSlotPosition(ptTf);
                UpdateLookAt(ptTf, i);

            }
        }

        /// <summary>
        /// Aims the mount node from the mid joint toward the look-at node, then applies
        /// lookAtEulerRotation. Quaternion.Slerp clamps its factor to 0..1, so an amount of 0
        /// leaves the mount unrotated and a jittered 1.1 acts as 1.
        /// </summary>
        protected virtual void UpdateLookAt(PointTransform pointTf, int index)
        {
            var lookT = pointTf.mountTransform;

            var locPosFrom = _lookAtTransform.localPosition - pointTf.localMidJointPosition;
            var upDir = lookAtUpwardDir;

            var lookRot = Quaternion.LookRotation(locPosFrom, upDir) * Quaternion.Euler(lookAtEulerRotation);
            lookT.localRotation  = Quaternion.Slerp(Quaternion.identity, lookRot, pointTf.lookAtAmount);
        }
       
        /// <summary>
        /// With autoLookAt set, every active point is re-aimed each frame. Animation and simulation
        /// run only for points whose bound slot is occupied.
        /// </summary>
        private void Update()
        {
            if (autoLookAt)
            {
                for (int i = 0; i < _pointCount; i++)
                {
                    UpdateLookAt(_transforms[i], i);
                }
            }

            for (int i = 0; i < _pointCount; i++)
            {
                var ptTf = _transforms[i];

                var mountSlot = ptTf.slot;
                if (mountSlot == null || mountSlot.IsFree)
                {
                    continue;
                }

                ProcessAnimation(ptTf);
                UpdateSimulation(ptTf, Time.deltaTime);

            }
        }

        /// <summary>
        /// The targets are the joints in world space. The mid particle's step is scaled down by the
        /// drag curve: for example, with midJointDragMaxDist 0.5, a 0.25 gap gives a factor of 0.5
        /// for the curve. The root is moved to the top particle and tilted about local X by the
        /// angle between down and the top-to-mid direction. At rest the mid particle hangs directly
        /// below, giving 0°. If the two particles coincide, normalized yields zero and the angle
        /// evaluates to 90°.
        /// </summary>
        private void UpdateSimulation(PointTransform ptTf, float timeVar)
        {
            // mid joint
            var midJoint = _rootTransform.TransformPoint(ptTf.localMidJointPosition) + Vector3.zero;
            var midParticle = ptTf.midParticle;
            Vector3 pos1 = midJoint - midParticle.position;

            float dragFactor = Mathf.Clamp01(Mathf.InverseLerp(0, midJointDragMaxDist, pos1.magnitude));
            var midJointDrag = midJointDragCurve.Evaluate(dragFactor);
            
            midParticle.position +=
                pos1 * (Mathf.Clamp01(midJointConfiguration.elasticity * timeVar * midJointConfiguration.speed) * (1.0f - midJointDrag));

            // top joint
            var topJoint = _rootTransform.TransformPoint(ptTf.localTopJointPosition) + Vector3.zero;
            var topParticle = ptTf.topParticle;
            var pos2 = (topJoint - topParticle.position);
            topParticle.position += pos2 * (Mathf.Clamp01(topJointConfiguration.elasticity * timeVar * topJointConfiguration.speed));

            var angle = Mathf.Acos(Vector3.Dot(Vector3.down, (midParticle.position - topParticle.position).normalized)) *
                        Mathf.Rad2Deg;
            
            ptTf.transform.position = topParticle.position;
            ptTf.transform.localRotation = Quaternion.Euler(angle * ptTf.simAngleScale, 0, 0);
        }

        /// <summary>
        /// Each timer wraps to 0 once it passes its duration, and the normalized phase is evaluated
        /// on the curve. For example, with floatingCycleDuration 4 and timer 1, the phase is 0.25,
        /// and the curve value c gives a Y offset of Lerp(0, 0.1, c). These writes override the
        /// item's local position and rotation every frame.
        /// </summary>
        private void ProcessAnimation(PointTransform ptTransform)
        {
            // udpate float
            ptTransform.timer += Time.deltaTime;

            if (ptTransform.timer > floatingCycleDuration)
            {
                ptTransform.timer = 0;
            }

            float mortonValue = Mathf.Clamp01(ptTransform.timer / floatingCycleDuration);
            float curveAmount = floatingCycleCurve.Evaluate(mortonValue);
            if (ptTransform.slot.mountedItem != null)
            {
                ptTransform.slot.mountedItem.transform.localPosition = new Vector3(0,
                    Mathf.Lerp(floatingCycleRemapMin, floatingCycleRemapMax, curveAmount),
                    0);
            }

            // udpate rotation
            ptTransform.timer2 += Time.deltaTime;

            if (ptTransform.timer2 > rotationCycleDuration)
            {
                ptTransform.timer2 = 0;
            }

            float morton2Value = Mathf.Clamp01(ptTransform.timer2 / rotationCycleDuration);
            float curveAmount2 = rotationCycleCurve.Evaluate(morton2Value);
            if (ptTransform.slot.mountedItem != null)
            {
                // randRotation, drawn once per point in the range 0 to randomInitialRotation,
                // offsets the cycle so items don't share one angle.
                float val = Mathf.Lerp(rotationCycleRemapMin, rotationCycleRemapMax, curveAmount2) + ptTransform.randRotation;
                ptTransform.slot.mountedItem.transform.localRotation = Quaternion.AngleAxis(val, rotationCycleAxis);
            }
        }

        /// <summary>
        /// For a free slot, the top joint collapses onto the mid joint. For an occupied slot, the
        /// top joint is raised by the measured height, the root is placed there and the mount node
        /// is moved back down to the mid joint in world space, so the item hangs below the root.
        /// The particles are then reset to these positions, so the spring starts at rest.
        /// </summary>
        protected virtual void ConfigureSlotPosition(PointTransform ptTf)
        {
            var slot = ptTf.slot;
            if (slot == null || slot.IsFree)
            {
                ptTf.localTopJointPosition = ptTf.localMidJointPosition;
                return;
            }
            
            var itemHeight = slot.measuredHeight;
            ptTf.localTopJointPosition = ptTf.localMidJointPosition + new Vector3(0, itemHeight, 0);

            ptTf.transform.localRotation = Quaternion.identity;
            ptTf.transform.localPosition = ptTf.localTopJointPosition;

            ptTf.mountTransform.localRotation = Quaternion.identity;
            ptTf.mountTransform.position = _rootTransform.TransformPoint(ptTf.localMidJointPosition);
                
            ResetParticles();
            
             void ResetParticles()
            {
                ptTf.topParticle.position = ptTf.transform.position;
                ptTf.midParticle.position = ptTf.mountTransform.position;
            }
        }

        /// <summary>
        /// Finds the point bound to this exact slot instance. A slot that is not bound to any point
        /// is ignored.
        /// </summary>
        public void ConfigureSlot(MountingSlot slot)
        {
            var index = _transforms.FindIndex((x) =>
            {
                return ReferenceEquals(x.slot, slot);
            });

            if (index != -1)
            {
                ConfigureSlotPosition(_transforms[index]);
                UpdateLookAt(_transforms[index], index);
            }
        }

        /// <summary>
        /// Draws a green sphere of radius 0.1 at each active point's mid joint, once initialized.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (!_initialized)
            {
                return;
            }

            for (int i = 0; i < _pointCount; i++)
            {
                Vector3 coord3 = _rootTransform.TransformPoint(_transforms[i].localMidJointPosition);

                Gizmos.color = Color.green;
                Gizmos.DrawWireSphere(coord3, 0.1f);
            }
        }

        /// <summary>
        /// One entry per active point, index-aligned with _transforms, and rebuilt by every
        /// ConvertPoints call.
        /// </summary>
        protected List<Vector3> _convertedPoints = new List<Vector3>();
    }
}
