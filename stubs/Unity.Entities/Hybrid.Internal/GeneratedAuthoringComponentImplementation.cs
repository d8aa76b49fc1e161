// Stand-in for Unity.Entities.Hybrid.Internal.GeneratedAuthoringComponentImplementation (Unity Entities 0.51): helpers that
// generated authoring components call.
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Entities.Hybrid.Internal
{
    public static class GeneratedAuthoringComponentImplementation
    {
        public static void AddReferencedPrefab(this List<GameObject> referencedPrefabs, GameObject gameObject)
        {
            if (gameObject != null && !referencedPrefabs.Contains(gameObject)) referencedPrefabs.Add(gameObject);
        }
    }
}
