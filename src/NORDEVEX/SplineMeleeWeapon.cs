/*
 * Plays a melee slash by moving a weapon model along a spline curve toward a target within range.
 * Start copies each configured curve and optional look-at curve as inactive objects, and converts
 * one weapon prefab into both a visible transform and an ECS attack entity. Activate picks one
 * curve pair at random, finds a target and calls Attack, which places, rotates and aligns the
 * curves at the target and then runs a DOTween sequence: anticipate, slash with the attack entity
 * enabled, blend back toward the mounting slot, then hide everything. Shutdown kills any running
 * sequence and destroys the curve copies, the entity and the model.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unity.Mathematics;
using Unity.Entities;
using Unity.Transforms;
using VContainer;
using Random = UnityEngine.Random;
using Dreamteck.Splines;
using System.Linq.Expressions;

namespace NORDEVEX
{
    /// <summary>
    /// Serialized settings pairing an on/off flag with a height for pinning a Y coordinate.
    /// </summary>
    [Serializable]
    public class TargetingConfiguration
    {
        [SerializeField] public bool enableYPinning = false;
        [SerializeField] public float pinYPosition;
    }

    /// <summary>
    /// Serialized tuning values for a slash curve: handle distance, pivot offset, an anchor value
    /// and a two-component rotation range.
    /// </summary>
    [Serializable]
    public class CurveConfiguration
    {
        [SerializeField] public float handleAdjustmentDistance = 0f;
        [SerializeField] public Vector3 pivotTranslation = Vector3.zero;
        [SerializeField] public float anchorValue = 0.5f;
        [SerializeField] public Vector2 rotationRandomRange = Vector2.zero;
    }

    public class SplineMeleeWeapon : ItemPlayerBase
    {

        /// <summary>
        /// Selects the shape data fetched from the stat provider in Start; its enum name also
        /// prefixes the names of the curve copies.
        /// </summary>
        [SerializeField] SplineShapeID attackShapeID;
        /// <summary>
        /// Read by DetermineMirrorState: None never mirrors, Alternative flips side on each attack,
        /// Random mirrors about half the time.
        /// </summary>
        [SerializeField] SlashMirrorMode mirrorMode = SlashMirrorMode.None;
        [SerializeField] protected GameObject protoPrefab;
        /// <summary>
        /// Overwritten with the stat provider's range on every Activate, before the target search
        /// reads it.
        /// </summary>
        [SerializeField] protected float protoAttackRange;
        [SerializeField] protected float rotationWeaponAxisZ = 90;
        [SerializeField] protected float protoCooldownSpeed = 1;
        /// <summary>
        /// Euler offset added axis by axis to the spline data's offsetEulerAngle whenever the model
        /// is oriented from a look-at curve.
        /// </summary>
        [SerializeField] Vector3 offsetRotationWeapon = Vector3.zero;

        /// <summary>
        /// World height used for the curves and the model's start position, in place of the
        /// target's own Y.
        /// </summary>
        [SerializeField] private float attackPositionY = 1f;
        [Header("Prototype Slash Curve")]
        [SerializeField] protected AttackTimingProfile slashTimingProfile;

        private SplineShapeData splineShapeData;
        /// <summary>
        /// One entry per spline in the shape data, in the same order; a null curve or look-at field
        /// means that prefab was not set.
        /// </summary>
        List<RuntimeSplineData> splineDatas;
        SplineComputer splineComputeCurve;
        SplineComputer splineComputeLookAt;
        protected EntityManager entityManager;
        private IEntityPropProvider entityPropProvider;
        protected Vector3 _defaultScale;
        protected Entity _attackEntity;
        protected Transform _attackTransform;
        protected Material _weaponMaterial;
        protected Sequence _sequence;
        /// <summary>
        /// Set by Activate and read by Attack, so Attack relies on Activate having chosen the curve
        /// pair first.
        /// </summary>
        private int randomAttackSplineIndex;
        /// <summary>
        /// Mirror flag of the previous attack; the Alternative mode inverts it, so consecutive
        /// slashes swap sides.
        /// </summary>
        private bool _currentMirrorState;
        /// <summary>
        /// When true, every tween step shifts the model by how far Origin has moved since the
        /// curves were placed, so the slash travels with the hero.
        /// </summary>
        private bool _followHero = true;
        /// <summary>
        /// Origin captured when the curves are placed or when StartTracking runs; displacement is
        /// measured from it.
        /// </summary>
        private Vector3 _followOrigin;
        /// <summary>
        /// Model position recorded by StartTracking at the end of the slash, used by TrackHero as
        /// its base.
        /// </summary>
        private Vector3 _endAttackOrigin;
        /// <summary>
        /// Created in Start, passed to the prefab conversion settings, and disposed in OnDestroy.
        /// </summary>
        protected BlobAssetStore _blobAssetStore;

        /// <summary>
        /// Cached shader property ID; Attack resets this dissolve value to 0 at the start of each
        /// slash.
        /// </summary>
        protected static int DissolveIntensityID = Shader.PropertyToID("_DissolveIntensity");

        Transform splineContainer;

        /// <summary>
        /// The shape data and the spline container are fetched before CreateDataWeaponSpline, which
        /// reads both.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            _currentMirrorState = false;
            _blobAssetStore = new BlobAssetStore();
            entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            // Resolved from the shared container rather than through an injected field.
            entityPropProvider = CoreLifetimeScope.SharedContainer.Resolve<IEntityPropProvider>();

            splineShapeData = _statProvider.GetSplineShapeData(attackShapeID);

            splineContainer = _statProvider.GetWeaponSplineContainer();

            CreateDataWeaponSpline();
            CreateWeaponInstance();
        }

        protected virtual void OnDestroy()
        {
            _blobAssetStore.Dispose();
        }

        /// <summary>
        /// This function instantiates a curve and a look at curve for each spline curve in container
        /// </summary>
        void CreateDataWeaponSpline()
        {
            // A new list is built, so the entries line up with the current shape data.
            splineDatas = new List<RuntimeSplineData>();
            for (int i = 0; i < splineShapeData.splines.Count; i++)
            {
                var splineData = splineShapeData.splines[i];

                // For index 2 the copies are named "<shape> 2 Curve" and "<shape> 2 Look At",
                // where <shape> is the enum name.
                var newName = attackShapeID.ToString() + " " + i.ToString();

                GameObject splineCurve;
                GameObject splineLookAtCurve;

                if (splineData.splineCurve != null)
                {
                    splineCurve = Instantiate(splineData.splineCurve, splineContainer.transform);
                    splineCurve.name = newName + " Curve";
                    var splineComputer = splineCurve.GetComponent<SplineComputer>();
                    if (splineComputer)
                    {
                        // Update mode None stops the spline computer's automatic updates, so fresh
                        // positions depend on the explicit RebuildImmediate calls in AlignToAnchor
                        // and Attack.
                        splineComputer.updateMode = SplineComputer.UpdateMode.None;
                    }
                    // Copies stay inactive until Activate selects them.
                    splineCurve.SetActive(false);
                }
                else
                {
                    splineCurve = null;
                }

                if (splineData.splineLookAt != null)
                {
                    splineLookAtCurve = Instantiate(splineData.splineLookAt, splineContainer.transform);
                    splineLookAtCurve.name = newName + " Look At";
                    var splineComputer = splineLookAtCurve.GetComponent<SplineComputer>();
                    if (splineComputer)
                    {
                        splineComputer.updateMode = SplineComputer.UpdateMode.None;
                    }
                    splineLookAtCurve.SetActive(false);
                }
                else
                {
                    splineLookAtCurve = null;
                }

                // An entry is added even when both copies are null, which keeps each list index
                // equal to its spline index in the shape data.
                splineDatas.Add(new RuntimeSplineData() { splineData = splineData, splineCurve = splineCurve, splineLookAt = splineLookAtCurve });
            }
        }


        public override bool Activate()
        {
            // The integer overload excludes the upper bound, so with 3 curves the index is 0, 1 or
            // 2.
            randomAttackSplineIndex = UnityEngine.Random.Range(0, splineDatas.Count);

            splineComputeCurve = splineDatas[randomAttackSplineIndex].splineCurve.GetComponent<SplineComputer>();
            // The look-at curve is optional; setting the field to null otherwise prevents Attack
            // from using a curve chosen by an earlier activation.
            if (splineDatas[randomAttackSplineIndex].splineLookAt != null)
            {
                splineComputeLookAt = splineDatas[randomAttackSplineIndex].splineLookAt.GetComponent<SplineComputer>();
                splineComputeLookAt.gameObject.SetActive(true);
            }
            else
            {
                splineComputeLookAt = null;
            }

            splineComputeCurve.gameObject.SetActive(true);

            // Recomputed per activation so range changes from stats apply to the next target
            // search.
            protoAttackRange = _statProvider.GetWeaponRange(_weaponData, _instancedItem.Rarity, _instancedItem);

            // A null result means no target in range; Activate then returns false and no attack
            // runs.
            var target = _targetFinder.FindInitialTarget(currentPrioritySpotPriority, 0, protoAttackRange);
            if (target != null)
            {
                var enemyPosition = target.Value.position;

                _proximityProvider.AddProximitySpot(enemyPosition, 1, 0, GetCooldown());

                Attack(enemyPosition);

                return true;
            }
            else
            {
                return false;
            }
        }
        protected void CreateWeaponInstance()
        {
            // The model is instantiated once and reused for every slash.
            var protoInstance = Instantiate(protoPrefab);
            _defaultScale = protoInstance.transform.localScale;

            var renderer = protoInstance.GetComponentInChildren<MeshRenderer>();
            // Reading renderer.material gives this renderer its own material instance, so dissolve
            // changes stay on this weapon; DestroyLater receives that instance.
            _weaponMaterial = renderer.material;
            // The renderer is off only around the conversion call, so the entity is built from the
            // hierarchy with it disabled while the GameObject model keeps rendering afterward.
            renderer.enabled = false;

            var settings = GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld, _blobAssetStore);
            _attackEntity = GameObjectConversionUtility.ConvertGameObjectHierarchy(protoInstance, settings);
            _attackTransform = protoInstance.transform;
            _attackTransform.localPosition = ContainerTransform.TransformPoint(AnchoredPosition);

            renderer.enabled = true;

            // Both the model and the entity start off and are switched on only during an attack.
            TurnOffEntities(true, true);

            ConfigureTrails(_attackTransform.gameObject);
            ConfigureMaterial(_weaponMaterial);
            DestroyLater(_weaponMaterial);
        }


        /// <summary>
        /// A running sequence is killed without completing, so its final callback never runs;
        /// EndAction is called here instead to close the action.
        /// </summary>
        public override void Shutdown()
        {
            gameObject.SetActive(false);
            _isShutdown = true;

            if (_isInAction && _sequence != null)
            {
                _sequence.Kill(false);
                EndAction();
            }

            // Curve copies are destroyed before the entity and the model, leaving splineDatas
            // empty.
            ClearDataSplines();
            
            entityManager.DestroyEntity(_attackEntity);
            Destroy(_attackTransform.gameObject);
        }
        
        void ClearDataSplines()
        {
            foreach (var splineData in splineDatas)
            {
                if (splineData.splineCurve != null)
                {
                    Destroy(splineData.splineCurve.gameObject);
                }
                if(splineData.splineLookAt != null)
                {
                    Destroy(splineData.splineLookAt.gameObject);
                }
            }
            splineDatas.Clear();
        }

        public override AttackComponent CreateAttackComponent()
        {
            // Most values come from the stat provider by item rarity, while forceOrigin takes
            // Origin at call time, once per slash from Attack.
            var attackComponent = new AttackComponent
            {
                weapon = _instancedItem.ItemData.ItemID,
                itemInstanceID = _instancedItem.InstanceID,
                damage = _statProvider.GetWeaponDamage(_weaponData, _instancedItem.Rarity, _instancedItem),
                force = _statProvider.GetWeaponKnockback(_weaponData, _instancedItem.Rarity),
                forceOrigin = Origin,
                impactType = ImpactType.Piercing,
                shakeType = shakeType,
                alwayPassthrough = true,
                passthroughCount = 0,
                critChance = _statProvider.GetWeaponCritChance(_weaponData, _instancedItem.Rarity, _instancedItem),
                critModifier = _statProvider.GetWeaponCritModifier(_weaponData, _instancedItem.Rarity, _instancedItem),
                lifesteal = _statProvider.GetWeaponLifeStealChance(_weaponData, _instancedItem.Rarity, _instancedItem),
                multihit = false,
                stampReset = true,
                isHit = false,
                manually = true,
                chanceGiveItemOnHit = GetChanceGiveItemOnHit(),
                procData2 = GetAdditionProcData(),
                killTrack = KillTrack,
                superCritChance = _statProvider.GetWeaponSuperCritChance(_weaponData, _instancedItem.Rarity, _instancedItem),
                superCritModifier = _statProvider.GetWeaponSuperCritModifier(_weaponData, _instancedItem.Rarity, _instancedItem)
            };

            return attackComponent;
        }

        /// <summary>
        /// Marks the current attack position in the editor while an action is in progress.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (_isInAction)
            {
                Gizmos.color = UnityEngine.Color.red;
                Gizmos.DrawSphere(_attackPosGizmo, 0.15f);
            }
        }

        /// <summary>
        /// Aligns the calculated attack position (attackPos) to a predefined anchor point in a spline curve (splineData).
        /// The alignment is done by adjusting the position of the spline curve so that it visually matches the attack position.
        /// This method is currently used so that the animation of the weapon (slash curve) match the position of the character.
        /// </summary>
        private Vector3 AlignToAnchor(SplineData splineData, SplineComputer splineComputeCurve, Vector3 attackPos)
        {
            // Each mode finds a reference point on the curve and returns attackPos minus that
            // point, both passed through ToPinnedY, as a world translation; an unmatched mode
            // returns zero and leaves the curve where it is.
            if (splineData.anchorMode == SplineAnchorMode.PointAtIndex)
            {
                var splineNode = splineComputeCurve.GetNode(splineData.anchorNodeIndex);

                var nodePos = splineNode.transform.position;

                return attackPos.ToPinnedY() - nodePos.ToPinnedY();
            }

            else if (splineData.anchorMode == SplineAnchorMode.PointIndex)
            {
                // PointIndex reads a spline control point's position, whereas PointAtIndex reads
                // the transform of a node object.
                var splineNode = splineComputeCurve.GetPoint(splineData.anchorPointIndex);

                var nodePos = splineNode.position;

                return attackPos.ToPinnedY() - nodePos.ToPinnedY();
            }

            else if (splineData.anchorMode == SplineAnchorMode.Percent)
            {
                // The curve was just moved and rotated and does not update itself, so it is
                // rebuilt before the percent position is evaluated.
                splineComputeCurve.RebuildImmediate();
                var singularity = splineComputeCurve.EvaluatePosition(splineData.anchorValue);

                return attackPos.ToPinnedY() - singularity.ToPinnedY();
            }

            return Vector3.zero;
        }

        /// <summary>
        /// This method encapsulates mirror strategy.
        /// </summary>
        private bool DetermineMirrorState()
        {
            // Returns the mirror state for the next attack; the caller stores it in
            // _currentMirrorState.
            switch (mirrorMode)
            {
                case SlashMirrorMode.None: return false;
                case SlashMirrorMode.Alternative: return !_currentMirrorState;
                case SlashMirrorMode.Random: return RGUtility.Chancef(0.5f);
                default: return false;
            }
        }

        /// <summary>
        /// Keeps the model at its end-of-slash position offset by the hero's movement since
        /// StartTracking.
        /// </summary>
        private void TrackHero()
        {
            if (_followHero)
            {
                var displacement = Origin - _followOrigin;
                _attackTransform.position = _endAttackOrigin + displacement;
            }
        }

        private void StartTracking()
        {
            // Run from the slash's OnComplete so TrackHero has a fixed base to offset from.
            _endAttackOrigin = _attackTransform.position;
            _followOrigin = Origin;
        }

        /// <summary>
        /// Executes an attack on a specified position.
        /// The method applies all the data and animations to the spline and the weapon model in order to create an attack with such settings.
        /// </summary>
        protected void Attack(Vector3 position)
        {
            var enemyPosition = position;
            // Uses the index Activate chose for this attack.
            var splineData = splineDatas[randomAttackSplineIndex].splineData;

            // Horizontal direction from hero to enemy; the slash center is pulled back toward the
            // hero by handleAdjustmentDistance. For an enemy 5 units straight ahead at the same
            // height and a distance of 2, the center lies 3 units ahead.
            var adjust = (enemyPosition.ToPinnedY() - Origin.ToPinnedY()).normalized;
            var attackPos = enemyPosition + (-adjust * splineData.handleAdjustmentDistance);

            //Set at middle point of spline 
            _attackPosGizmo = attackPos;
            // Places the curve at the attack point at the fixed attackPositionY height.
            splineComputeCurve.gameObject.transform.position = new Vector3(attackPos.x, attackPositionY, attackPos.z);

            //Check mirror
            bool mirror = DetermineMirrorState();
            // Stored so the Alternative mode can flip it on the next attack.
            _currentMirrorState = mirror;

            //Rotation of the weapon curve
            float randRotAngle = Random.Range(splineData.rotationRandomRange.x, splineData.rotationRandomRange.y);
            // A mirrored slash negates the random roll and adds a 180° turn about z, placing the
            // curve on the opposite side.
            if (mirror) randRotAngle = randRotAngle * -1;
            var randRotWeapon = Quaternion.Euler(0, 0, randRotAngle); //z
            var zaxisRot = Quaternion.Euler(0, 0, 180);

            // LookRotation(adjust) points the curve's forward axis at the enemy; the look-at curve
            // gets the same transform so the two stay paired.
            splineComputeCurve.transform.rotation = (mirror ? Quaternion.LookRotation(adjust) * zaxisRot : Quaternion.LookRotation(adjust)) * randRotWeapon;
            if(splineComputeLookAt != null)
            {
                splineComputeLookAt.gameObject.transform.position = new Vector3(attackPos.x, attackPositionY, attackPos.z);
                splineComputeLookAt.transform.rotation = (mirror ? Quaternion.LookRotation(adjust) * zaxisRot : Quaternion.LookRotation(adjust)) * randRotWeapon;
            }

            //Align the singularity to the attack position
            var offsetAnchorSingularity = AlignToAnchor(splineData, splineComputeCurve, attackPos);
            // Translate is in world space, applied equally to both curves so they
            // stay aligned.
            splineComputeCurve.transform.Translate(offsetAnchorSingularity, Space.World);
            if (splineComputeLookAt != null)
            {
                splineComputeLookAt.transform.Translate(offsetAnchorSingularity, Space.World);
            }
            // Resetting the follow origin makes the hero displacement start at zero for this
            // slash.
            _followOrigin = Origin;

            //Blend between source pose and target animation position/rotation
            var mountingSlot = _statProvider.GetMountingSlot(_instancedItem);

            // Paired with EndAction, either in the sequence's final callback or in Shutdown.
            BeginAction();
            //Transfer Initialization
            var attackPosition = splineComputeCurve.EvaluatePosition(0);
            splineComputeCurve.RebuildImmediate();

            if (splineComputeLookAt != null)
            {
                splineComputeLookAt.RebuildImmediate();
                var lookAtPosition = splineComputeLookAt.EvaluatePosition(0);
                var weaponOffset = splineData.offsetEulerAngle;
                // Initial orientation faces from the look-at curve's start toward the main curve's
                // start, plus the combined Euler offsets.
                _attackTransform.rotation = Quaternion.LookRotation(attackPosition - lookAtPosition) * Quaternion.Euler(offsetRotationWeapon.x + weaponOffset.x, offsetRotationWeapon.y + weaponOffset.y, offsetRotationWeapon.z + weaponOffset.z);
            }

            _attackTransform.position = new Vector3(attackPosition.x, attackPositionY, attackPosition.z);

            // Scale and dissolve are reset on each slash, so any changes from an earlier attack do
            // not carry over.
            _attackTransform.localScale = _defaultScale;
            _attackTransform.gameObject.SetActive(true);

            _weaponMaterial.SetFloat(DissolveIntensityID, 0);

            // The blend weight starts at 1, tweens to 0 during anticipation, returns to 1 after
            // the slash, and is forced to 0 at the end.
            var blender = new ItemTransformBlend(_attackTransform, mountingSlot);
            blender.UpdateTarget = true;
            blender.Rebuild();
            blender.ApplyWeight(1f);

            //Send Attack Information to Checkspline
            var attackComponent = CreateAttackComponent();
            // The attack data is written to the entity while it is still disabled;
            // TurnOnCastingEntity enables it once anticipation completes.
            entityManager.SetComponentData(_attackEntity, attackComponent);

            //Animate
            _sequence = DOTween.Sequence();

            TimingProfile profile = slashTimingProfile.tween;

            // Four steps run in order: the model moves backward along the curve from
            // anticipateStart to 0 while the blend drops over half that time, then slashes from 0
            // to 1, then the blend rises back, then a cleanup callback.
            _sequence
                .Append(DOTween.To(() => profile.anticipateStart, x =>
                {
                    Vector3 position = splineComputeCurve.EvaluatePosition(x);
                    Vector3 displacement = Origin - _followOrigin;

                    if (_followHero)
                    {
                        _attackTransform.position = position + displacement;
                    }
                    else
                    {
                        _attackTransform.position = position;
                    }

                    if (splineComputeLookAt != null)
                    {
                        var offset = splineData.offsetEulerAngle;
                        var lookAtPosition = splineComputeLookAt.EvaluatePosition(x);
                        // The rotation combines a roll of randRotAngle about the look direction, a
                        // look from the look-at point to the curve point, the weapon offsets, and
                        // a 180° roll when mirrored.
                        var lookMode = Quaternion.AngleAxis(randRotAngle, position - lookAtPosition) * Quaternion.LookRotation(position - lookAtPosition) * Quaternion.Euler(offsetRotationWeapon.x + offset.x, offsetRotationWeapon.y + offset.y, offsetRotationWeapon.z + offset.z) * Quaternion.Euler(0, 0, mirror ? 180 : 0);
                        _attackTransform.rotation = lookMode;
                    }
                }, 0f, profile.anticipateSpeed).SetEase(profile.anticipateEase)
                .OnComplete(TurnOnCastingEntity))
                .Join(DOTween.To(() => { return 1f; }, x => blender.ApplyWeight(x),
                        0f, profile.anticipateSpeed / 2).SetEase(profile.anticipateEase))
                .Append(DOTween.To(() => { return 0f; }, x =>
                {
                    Vector3 position = splineComputeCurve.EvaluatePosition(x);
                    Vector3 displacement = Origin - _followOrigin;

                    if (_followHero)
                    {
                        _attackTransform.position = position + displacement;
                    }
                    else
                    {
                        _attackTransform.position = position;
                    }

                    if (splineComputeLookAt != null)
                    {
                        var offset = splineData.offsetEulerAngle;
                        var lookAtPosition = splineComputeLookAt.EvaluatePosition(x);
                        var lookMode = Quaternion.AngleAxis(randRotAngle, position - lookAtPosition) * Quaternion.LookRotation(position - lookAtPosition) * Quaternion.Euler(offsetRotationWeapon.x + offset.x, offsetRotationWeapon.y + offset.y, offsetRotationWeapon.z + offset.z) * Quaternion.Euler(0, 0, mirror ? 180 : 0);
                        _attackTransform.rotation = lookMode;
                    }

                }, 1f, profile.attackSpeed / splineData.speed).SetEase(profile.attackEase)
                .OnStart(() =>
                {
                    // Trails and the attack sound start with the slash segment, not during
                    // anticipation.
                    ActivateTrails();
                    PlayAttackSFX();
                })
                .OnComplete(() =>
                {
                    // The entity turns off when the slash ends, while the model stays visible and
                    // starts tracking the hero during the blend back.
                    TurnOffEntities(false, true);
                    StopTrails();
                    StartTracking();
                }))
                .Append(DOTween.To(() => { return 0f; }, x => blender.ApplyWeight(x),
                        1f, profile.disappearSpeed).SetEase(profile.disappearEase))
                .AppendCallback(() =>
                {
                    // Final cleanup hides the model and entity, ends the action, and clears
                    // _sequence so Shutdown does not kill a finished sequence; the curves are
                    // deactivated until the next Activate.
                    TurnOffEntities(true, true);
                    blender.ApplyWeight(0f); //To terminate the Blend Pass...
                    EndAction();
                    _sequence = null;
                    if (splineComputeCurve != null)
                    {
                        splineComputeCurve.gameObject.SetActive(false);
                    }

                    if (splineComputeLookAt != null)
                    {
                        splineComputeLookAt.gameObject.SetActive(false);
                    }
                });
        }

        /// <summary>
        /// The flags turn off the model and the attack entity independently; the slash end uses
        /// this to disable only the entity.
        /// </summary>
        protected void TurnOffEntities(bool turnOffGameObject, bool turnOffCastingEntity)
        {
            if (turnOffCastingEntity)
            {
                entityManager.SetEnabled(_attackEntity, false);
            }

            if (turnOffGameObject)
            {
                _attackTransform.gameObject.SetActive(false);
            }
        }

        protected void TurnOnCastingEntity()
        {
            entityManager.SetEnabled(_attackEntity, true);
        }
    }
}
