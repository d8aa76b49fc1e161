/*
 * A texture with its Vector2 tiling and offset.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct TextureProperty
    {
        public Texture texture;
        public Vector2 tiling;
        public Vector2 offset;
    }
}
