using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The props spawned at random in a room (SpawnPropManager); a theme rule picks one such asset.
    /// </summary>
    public class SpawnPropData : ScriptableObject
    {
        public List<PropData> spawnData;
    }
}
