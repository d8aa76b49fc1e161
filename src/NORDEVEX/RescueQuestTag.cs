/*
 * An empty tag component: an entity is marked just by having it, so queries can filter on its
 * presence.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct RescueQuestTag : IComponentData
    {
    }
}
