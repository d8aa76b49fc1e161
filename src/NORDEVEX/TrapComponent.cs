using Unity.Entities;

namespace NORDEVEX
{
    public struct TrapComponent : IComponentData
    {
        /// <summary>
        /// The easing for the appear phase that runs over displayFrame; secondAnimationType covers
        /// secondFrame.
        /// </summary>
        public StreamAnimationType appearAnimationType;
        public StreamAnimationType secondAnimationType;
        public TrapID trapID;
        public float actionTimer;
        public float timer;
        public float displayFrame;
        //for disappear
        public float secondFrame;

        public bool trigger;
        public TrapState currentState;

        //rotation
        public float rotateSpeed;
        //This flag will try rotate the object backwards to original position
        public bool tryRotateToOrigin;

        //Any additional frame the trap want to over display the final display frame   
        public float additionalTimer;

        //Trigger for the trap have additional animation that spend over the 'display frame' and 'secondary frame'
        public bool triggerAdditionalAction;

        //A flag to trigger the trap by the height change of the hero
        public bool triggerByHeight;

    }
}
