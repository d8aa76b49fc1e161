using System.Collections.Generic;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Obstacles the units walk around: global blocks (traps, added and removed by owner key and
    /// position) and the props of the rooms (added by the map generators, removed by owner id).
    /// Each frame a unit standing inside a block is pushed out to its edge: out of a square through
    /// the nearest side, out of a circle along the block's vector when it has one. Square sizes are
    /// full extents; circle sizes hold the diameter in x.
    /// </summary>
    [UpdateAfter(typeof(SeekTargetSystem))]
    public partial class VectorFieldSystem : SystemBase
    {
        public List<VectorBlock> vectorBlockList = new List<VectorBlock>();
        public List<VectorBlock> vectorBlockPropInRoomList = new List<VectorBlock>();

        public void AddPropInRoom(float3 center, int ownerId, float3 size, Vector3 vector, BlockShape shape)
        {
            vectorBlockPropInRoomList.Add(new VectorBlock
            {
                ownerId = ownerId, center = center, size = size, vector = vector, shape = shape
            });
        }

        public void RemoveProps(int ownerId)
        {
            vectorBlockPropInRoomList.RemoveAll(x => x.ownerId == ownerId);
        }

        /// <summary>
        /// A square block keyed by ownerVectorID; a non-zero turnVector is stored as its vector in
        /// place of vector. Square blocks push units straight out either way.
        /// </summary>
        public void AddBoxBlock(Vector2Int ownerVectorID, float3 center, float3 size, Vector3 vector, Vector3 turnVector)
        {
            vectorBlockList.Add(new VectorBlock
            {
                ownerVectorID = ownerVectorID, shape = BlockShape.Square, center = center, size = size,
                vector = turnVector != Vector3.zero ? turnVector : vector,
                dynamicTurnVector = turnVector != Vector3.zero
            });
        }

        public void RemoveBoxBlockV2(Vector2Int ownerVectorID, float3 center)
        {
            vectorBlockList.RemoveAll(x => x.ownerVectorID == ownerVectorID && math.distancesq(x.center.xz, center.xz) < 0.0001f);
        }

        static bool PushOut(in VectorBlock block, ref float3 position)
        {
            var offset = new float2(position.x - block.center.x, position.z - block.center.z);
            if (block.shape == BlockShape.Circle)
            {
                var radius = block.size.x * 0.5f;
                var distance = math.length(offset);
                if (distance >= radius) return false;
                var direction = distance > 1e-4f ? offset / distance : new float2(1f, 0f);
                if (math.lengthsq(block.vector.xz) > 0f) direction = math.normalize(block.vector.xz);
                var edge = block.center.xz + direction * radius;
                position = new float3(edge.x, position.y, edge.y);
                return true;
            }
            var half = block.size.xz * 0.5f;
            if (math.abs(offset.x) >= half.x || math.abs(offset.y) >= half.y) return false;
            // Out through the nearest side.
            var gapX = half.x - math.abs(offset.x);
            var gapZ = half.y - math.abs(offset.y);
            if (gapX < gapZ) position.x = block.center.x + (offset.x >= 0f ? half.x : -half.x);
            else position.z = block.center.z + (offset.y >= 0f ? half.y : -half.y);
            return true;
        }

        protected override void OnUpdate()
        {
            if (vectorBlockList.Count == 0 && vectorBlockPropInRoomList.Count == 0) return;
            var global = vectorBlockList;
            var inRoom = vectorBlockPropInRoomList;
            Entities.ForEach((ref UnitMoveComponent move, ref Translation translation) =>
            {
                if (move.die || move.isBoss) return;
                var position = translation.Value;
                var hit = false;
                for (var i = 0; i < global.Count; i++) hit |= PushOut(global[i], ref position);
                for (var i = 0; i < inRoom.Count; i++) hit |= PushOut(inRoom[i], ref position);
                move.collideVectorField = hit;
                if (hit) translation.Value = position;
            }).WithoutBurst().Run();
        }
    }
}
