/*
 * Serializable animation tracks for a prop id; copies share the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct EntityAnimationTrackInfo
    {
        public EntityPropID propID;
        public List<AnimationTrackInfo> tracks;
    }
}
