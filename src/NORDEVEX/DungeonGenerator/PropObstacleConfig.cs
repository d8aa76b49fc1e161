/*
 * Component that turns obstacle shapes described relative to a prop into world-space footprints.
 * It uses the object's current position and rotation at the time of each call. Boxes get a
 * rotated, non-negative size and a shifted center; circles get a rotated center and keep their
 * radius. Every call builds a fresh list, stores it in the private field and returns it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace NORDEVEX.DungeonGenerator
{
    public class PropObstacleConfig : MonoBehaviour
    {
        [SerializeField] List<ObstacleSetupData> obstacleSetupData;
        private List<ObstacleSetupData> _obstacleData;

        /// <summary>
        /// A null or empty setup list returns an empty list, and entries of any other obstacle type
        /// are dropped.
        /// </summary>
        public List<ObstacleSetupData> GetObstacleData()
        {
            List<ObstacleSetupData> newData = new List<ObstacleSetupData>();

            if (obstacleSetupData != null && obstacleSetupData.Count > 0)
            {
                Vector3 pos = transform.position;
                Quaternion rotation = transform.rotation;

                foreach (ObstacleSetupData data in obstacleSetupData)
                {
                    switch (data.obstacleType)
                    {
                        case ObstacleType.Box:
                            // Rotating the size can make components negative, so absSize holds the
                            // extents. Example: size (2,1,4) rotated 90 degrees about Y gives
                            // (4,1,-2), with extents (4,1,2).
                            Vector3 size = rotation * data.size;
                            Vector3 absSize = new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z));
                            Vector3 halfSize = absSize / 2;
                            // Half extents are added only on x and z, so y stays at the rotated
                            // offset's height.
                            Vector3 center = rotation * data.offsetPosition + new Vector3(halfSize.x, 0, halfSize.z);
                            // Negative rotated components pull the center back toward the side the
                            // box was rotated onto. In the example, z moves +1 and then -2, ending
                            // 1 below the rotated offset.
                            Vector3 offset = new Vector3(size.x < 0 ? size.x : 0, size.y < 0 ? size.y : 0, size.z < 0 ? size.z : 0);
                            Vector3 targetPosition = pos + center + offset;
                            // Authored fields are copied as they are; targetRadius is zero for
                            // boxes.
                            newData.Add(new ObstacleSetupData()
                            {
                                color = data.color,
                                obstacleType = data.obstacleType,
                                offsetPosition = data.offsetPosition,

                                size = data.size,
                                radius = data.radius,

                                targetPosition = targetPosition,
                                targetSize = absSize,
                                targetRadius = 0,
                            });
                            break;
                        case ObstacleType.Circle:
                            // The offset plus one radius on x and z is the circle's center, and
                            // both are rotated together with the object.
                            Vector3 centerR = rotation * (data.offsetPosition + new Vector3(data.radius, 0, data.radius));
                            Vector3 targetPositionR = pos + centerR;
                            float targetRadius = data.radius;
                            newData.Add(new ObstacleSetupData()
                            {
                                color = data.color,
                                obstacleType = data.obstacleType,
                                offsetPosition = data.offsetPosition,

                                size = data.size,
                                radius = data.radius,

                                targetPosition = targetPositionR,
                                targetSize = Vector3.zero,
                                targetRadius = targetRadius,
                            });
                            break;
                        default:
                            break;
                    }
                }
            }
            _obstacleData = newData;
            return newData;
        }
    }
}
