/*
 * Plain holder for an attack's position, direction and slash rotation.
 */
using UnityEngine;

namespace NORDEVEX
{
    public class AttackTriggerData
    {
        public Vector3 attackPosition;
        public Vector3 attackDirection;
        public Quaternion slashRotation;
    }
}
