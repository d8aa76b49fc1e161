using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// 일정한 궤적으로 움직이는 오브젝트에 사용되는 컴포넌트
    /// </summary>
    [GenerateAuthoringComponent]
    public struct ScriptedShotComponent : IComponentData
    {
        public float3 destination;      //목적지
        public float angle;         //높이 각도
        public float force;
        public float rotationSpeed; //탄 자체 회전속도
        public int animationType;

        //State
        public float gravity;
        public ScriptedShotState state;
        public float passedDuration;
        public float duration;
        [HideInInspector] public float3 startingPosition;

        /// <summary>
        /// Any state other than Ready counts as started, so Ended also reports Started.
        /// </summary>
        public bool Started => state != ScriptedShotState.Ready;
        public bool Ended => state == ScriptedShotState.Ended;
    }
}
