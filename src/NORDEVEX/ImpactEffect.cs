/*
 * Prefab chosen by impact type, with a duration that is not serialized.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
  [Serializable]
  public class ImpactEffect
  {
    public ImpactType impactType;
    public GameObject prefab;
    [NonSerialized]
    public float duration;
  }
}
