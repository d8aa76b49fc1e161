using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// The chest that holds the bag in the inventory view. It grows with the bag, so its extent
    /// is read from its colliders whenever it is asked for.
    /// </summary>
    public class DynamicChestController : MonoBehaviour
    {
        /// <summary>
        /// The world box around the chest's colliders; a point at the chest when it has none.
        /// </summary>
        public Bounds CurrentBounds
        {
            get
            {
                var bounds = new Bounds(transform.position, Vector3.zero);
                var first = true;
                foreach (var childCollider in GetComponentsInChildren<Collider>())
                {
                    if (!childCollider.enabled) continue;
                    if (first)
                    {
                        bounds = childCollider.bounds;
                        first = false;
                    }
                    else
                    {
                        bounds.Encapsulate(childCollider.bounds);
                    }
                }

                return bounds;
            }
        }
    }
}
