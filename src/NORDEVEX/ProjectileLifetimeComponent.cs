/*
 * A one-field component, set in the editor, that holds the discardAttackAtLifetime value.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct ProjectileLifetimeComponent : IComponentData
    {
        public float discardAttackAtLifetime;
    }
}
