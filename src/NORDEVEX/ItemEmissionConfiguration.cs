/*
 * Stores an emission intensity and color that Unity can serialize and edit.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public class ItemEmissionConfiguration
    {
        public float intensity = 0f;
        /// <summary>
        /// HDR color picker with alpha.
        /// </summary>
        [ColorUsage(true, true)]
        public Color emissionColor;
    }
}
