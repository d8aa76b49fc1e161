using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    /// <summary>
    /// An enemy's animation states as authored; AnimatorSystem bakes it into an AnimationDataDesc blob.
    /// </summary>
    [Serializable]
    public class EnemyAnimationData
    {
        public AnimStateID initialState;
        public List<AnimationStateInfo> states = new List<AnimationStateInfo>();
    }
}
