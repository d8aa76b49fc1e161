/*
 * Places the final boss's weapon mount points along a configured curve and turns each point
 * according to the configured look-at mode. SetBossConfig supplies the curve data and optional
 * rotation-cycle overrides. GeneratePoints then samples the curve at parameters spread evenly on
 * both sides of 0.5. It stores each position and its parameter at the same index in two parallel
 * lists. UpdateLookAt reads both lists by point index, so the two lists must stay in step.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace NORDEVEX
{
    public class FinalBossPointContainer : PointContainer
    {
        [Header("Boss Setup")] 
        public FinalBossPointContainerConfig _config;
        private bool cachedHasRotationCurve;

        private readonly List<float> times = new List<float>();

        public void SetBossConfig(FinalBossPointContainerConfig config)
        {
            _config = config;  
            // The null check is cached here and is only refreshed by this method, so a config
            // assigned any other way leaves the cached value unchanged.
            cachedHasRotationCurve = _config.rotationCurve != null;
            if(config.overrideRotationCycle)
            {
                rotationCycleAxis = config.rotationCycleAxis;
                rotationCycleRemapMax = config.rotationCycleRemapMax;
            }
        }

        
        public override void Initialization()
        {
            base.Initialization();
            _lookAtTransform.localPosition = Vector3.zero;
        }
        
        
        protected override void GeneratePoints()
        {
            if(_pointCount <= 0) return;

            _convertedPoints.Clear();
            times.Clear();
            // This is the spacing between neighbouring parameters across 0..1. With one point the
            // division gives infinity, but no pair is generated, so only t = 0.5 is added.
            var typeStep = 1 / (float)(_pointCount - 1);

            int pairCount = Mathf.FloorToInt(_pointCount / 2.0f);
            bool isOdd = (_pointCount % 2 == 1);
            // Even counts shift the pairs by half a step because no point sits at the centre. For
            // 4 points the step is 1/3 and the order is 1/3, 2/3, 0, 1. For 3 points the order is
            // 0.5, 0, 1.
            float odd = isOdd ? 0 : -0.5f;

            if (isOdd)
            {
                AddPoint(0.5f);
            }

            for (int i = 1; i <= pairCount; i++)
            {
                AddPoint(0.5f - (i + odd) * typeStep);
                AddPoint(0.5f + (i + odd) * typeStep);
            }
        }
        
        private void AddPoint(float t)
        {
            // The curve sample is scaled per axis and then offset, so a negative scale component
            // mirrors the layout on that axis.
            Vector3 convertedPosition = Vector3.Scale(_config.positionCurve.Sample(t), _config.scale) + _config.additionDirection;
            _convertedPoints.Add(convertedPosition);
            times.Add(t);
        }

        protected override void UpdateLookAt(PointTransform pointTf, int index)
        {
            Transform targetTf = pointTf.mountTransform;
            // Points left of the centre get -1 and all others get +1. The modes below use this
            // sign to mirror rotations between the two sides.
            var lookAtDirection = Mathf.Sign(_convertedPoints[index].x);

            switch (_config.lookAtType)
            {
                case BossWeaponLookAtType.Base:
                    base.UpdateLookAt(pointTf, index);
                    break;
                case BossWeaponLookAtType.PresetCurve:
                    if (cachedHasRotationCurve)
                    {
                        var originRotation =
                            Quaternion.Euler(_config.rotationCurve.Sample(times[index]));
                        var rotation = Quaternion.Euler(lookAtDirection * _config.additionYAngle * Vector3.up) * originRotation;
                        targetTf.localRotation = rotation;
                    }
                    break;
                case BossWeaponLookAtType.TowardSpine:
                    var convertedPosition = _convertedPoints[index];
                    var sign_x = Mathf.Sign(convertedPosition.x);
                    var sign_scaleZ = Mathf.Sign(_config.scale.z);
                    convertedPosition.x = 0;
                    convertedPosition.y += _config.spineYDelta;

                    // The weight is 1 at the centre parameter and falls to 0 at either end, and
                    // the bound term is added before clamping. For example, with 0.2 added, t =
                    // 0.25 gives 1 - 0.5 + 0.2 = 0.7.
                    var valueDelta = Mathf.Clamp01(1 - Math.Abs(times[index] - 0.5f) * 2 + _config.additionRotationEffectNearBound);
                    
                    var baseForwardDirection = -sign_x * (Vector3.forward + Vector3.up * (sign_scaleZ * _config.spineForwardDelta));
                    // The up vector runs from the spine point toward the point's middle joint. The
                    // spine point is the mount position moved to x = 0 and raised by spineYDelta.
                    var upwardDirection = pointTf.localMidJointPosition - convertedPosition;
                    var rot = Quaternion.LookRotation(baseForwardDirection, upwardDirection) * 
                              Quaternion.Euler(sign_x * valueDelta * _config.additionRotation);
                    targetTf.localRotation = rot;
                    break;
                case BossWeaponLookAtType.AnimationCurve:
                    var forwardDirection = lookAtDirection * Vector3.forward;
                    var upDirection = lookAtUpwardDir;

                    // Curve values are in full turns, so a value of 0.25 becomes a 90 degree
                    // rotation on that axis.
                    var rotationAngleCurveDelta = 360f * new Vector3(_config.xRotationCurve.Evaluate(times[index]),
                        _config.yRotationCurve.Evaluate(times[index]), _config.zRotationCurve.Evaluate(times[index]));
                    var lookRotation = Quaternion.LookRotation(forwardDirection, upDirection) *
                                       Quaternion.Euler(rotationAngleCurveDelta);
                    targetTf.localRotation = lookRotation;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
