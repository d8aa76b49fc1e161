/*
 * Plain serializable data: the weapon pose and scale that trail behaviors read each frame, plus
 * material property settings applied to a Material.
 */
using UnityEngine;

namespace NORDEVEX
{
    [System.Serializable]
    public class WeaponTrailInfo
    {
        public Vector3 position;
        public Vector3 direction;
        public Vector3 axisAngle;
        public Quaternion rotation;
        public TrailPattern pattern;
        /// <summary>
        /// SlashTrailBehavior keeps the prefab's own scale on activation when this is 0.
        /// </summary>
        public float scale;
    }

    [System.Serializable]
    public class MaterialConfiguration
    {
        public string propertyName;
        public float initialValue;
        public float fadeDuration;

        public bool isVectorProperty;
        public bool isColorProperty;
        public bool isTextureProperty;

        [ColorUsage(true, true)] public Color color;
        public Vector4 vectorMask;
        public Texture2D texture;

        /// <summary>
        /// Writes exactly one property, checking texture, then color, then vector, then float, so
        /// when several flags are set the earliest wins; the vector case writes vectorMask
        /// unscaled.
        /// </summary>
        public void Apply(Material mat)
        {
            if (isTextureProperty)
            {
                mat.SetTexture(propertyName, texture);
            }
            else if (isColorProperty)
            {
                mat.SetColor(propertyName, color);
            }
            else if (isVectorProperty)
            {
                mat.SetVector(propertyName, vectorMask);
            }
            else
            {
                mat.SetFloat(propertyName, initialValue);
            }
        }
    }

    [System.Serializable]
    public class MaterialConfigurationSet
    {
        public System.Collections.Generic.List<MaterialConfiguration> configs;
    }
}
