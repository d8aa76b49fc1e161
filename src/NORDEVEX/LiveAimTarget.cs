/*
 * Pairs a Vector3 position with an ECS Entity.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    public struct LiveAimTarget
    {
        public Vector3 position;

        public Entity entity;
    }

}
