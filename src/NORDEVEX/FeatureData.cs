/*
 * Asset that ties a feature identifier to its display name.
 */
using UnityEngine;

namespace NORDEVEX
{
  [CreateAssetMenu(menuName = "Database/FeatureData")]
  public class FeatureData : UnlockableScriptableObject
  {
    public FeatureID featureID;
    public string featureName;
  }
}
