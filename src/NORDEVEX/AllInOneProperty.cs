/*
 * Serializable material property entry: typeProperty names one of eight kinds, and the value
 * fields from Bool through Color match those kinds by name, alongside enableKeyword and
 * renderQueue.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct AllInOneProperty
    {
        public AllInOneTypeProperty typeProperty;
        [Tooltip("Reference of material")]
        public string reference;
        public bool enableKeyword;
        public bool boolReference;
        public float floatReference;
        public Vector2 vector2Reference;
        public Vector3 vector3Reference;
        public int renderQueue;
        public TextureProperty textureProperty;
        /// <summary>
        /// ColorUsage(true, true) gives the inspector color picker both alpha and HDR.
        /// </summary>
        [ColorUsage(true, true)]
        public Color color;
    }

    [Serializable]
    public enum AllInOneTypeProperty
    {
        Keyword,
        Bool,
        Float,
        Vector2,
        Vector3,
        RenderQueue,
        Texture,
        Color
    }
}
