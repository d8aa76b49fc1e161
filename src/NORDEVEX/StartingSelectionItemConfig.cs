/*
 * Serializable transforms for an icon and an image, each a 2D position with 3D scale and rotation.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct StartingSelectionItemConfig
    {
        [Header("Icon")]
        public Vector2 iconPos;
        public Vector3 iconScale;
        public Vector3 iconRotation;
        [Header("image")]
        public Vector2 imagePos;
        public Vector3 imageScale;
        public Vector3 imageRotation;
    }
}
