/*
 * Serializable pair of ECS entities: a non-physics entity and its physics conversion.
 */
using System;
using Unity.Entities;

namespace NORDEVEX
{
    [Serializable]
    public struct PhysicsPropData
    {
        public Entity entityNonPhysics;
        public Entity entityPhysicsConvert;
    }
}
