// Stand-in for Cinemachine 2.x pipeline components and extensions (Cinemachine): the transposer's offset and damping and the confiner's settings kept.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineComponentBase : MonoBehaviour { }

    public class CinemachineTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset = new Vector3(0f, 0f, -10f);
        public float m_XDamping = 1f;
        public float m_YDamping = 1f;
        public float m_ZDamping = 1f;
    }

    public abstract class CinemachineExtension : MonoBehaviour { }

    public class CinemachineConfiner : CinemachineExtension
    {
        public enum Mode { Confine2D, Confine3D }

        public Mode m_ConfineMode;
        public Collider m_BoundingVolume;
        public float m_Damping;

    }
}
