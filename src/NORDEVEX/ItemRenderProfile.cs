/*
 * Per-item camera and rotation settings for rendering an item. Each flag turns on the value that
 * follows it.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
  [Serializable]
  public class ItemRenderProfile
  {
    public bool overrideCameraAngle;
    public float cameraAngle;
    public bool enableRotation;
    public Vector3 rotation;
    public bool overrideCamLocalPosition;
    public Vector3 camLocalPosition;
    public bool overrideCameraSize;
    public float cameraSizeScale;
  }
}
