/*
 * Describes an animation set as a blob-backed array of state records plus the state to start in.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    public struct AnimationDataDesc
    {
        public AnimStateID initialState;
        public BlobArray<AnimationStateInfo> states;

        /// <summary>
        /// Linear search that returns the first matching index, or -1.
        /// </summary>
        public int GetStateIndex(AnimStateID stateID)
        {
            for (var i = 0; i < states.Length; i++)
            {
                var state = states[i];
                if (state.stateID == stateID)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
