// Stand-in for Unity.Physics.Authoring.PhysicsBodyAuthoring (Unity Physics 0.51): the body a prefab's entity gets when it is
// converted (motion type, mass, gravity factor); the conversion is in Unity.Entities' GameObjectConversionUtility stand-in.
using UnityEngine;

namespace Unity.Physics.Authoring
{
    public enum BodyMotionType { Dynamic, Kinematic, Static }

    public sealed class PhysicsBodyAuthoring : MonoBehaviour
    {
        [SerializeField] BodyMotionType m_MotionType;
        [SerializeField] float m_Mass = 1f;
        [SerializeField] float m_GravityFactor = 1f;

        public BodyMotionType MotionType => m_MotionType;
        public float Mass => m_Mass;
        public float GravityFactor => m_GravityFactor;
    }
}
