/*
 * Byte-backed damage shapes: 0..4 plus PhysicsCollider at 64, with SPHERE, Circle, Cube and
 * Cylinder as aliases.
 */
using Unity.Mathematics;
using Unity.Entities;

namespace NORDEVEX
{
    public enum DamageShape : byte
    {
        Sphere = 0,
        Box = 1,
        Hemisphere = 2,
        CylinderBeam = 3,
        Cone = 4,

        PhysicsCollider = 64,
        SPHERE = Sphere,
        Circle = Sphere,
        Cube = Box,
        Cylinder = CylinderBeam
    }
}
