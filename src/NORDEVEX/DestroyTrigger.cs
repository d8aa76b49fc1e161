/*
 * Destroys its own GameObject when DestroyNow is called; Unity finishes the destruction at the end
 * of the frame.
 */
using UnityEngine;

namespace NORDEVEX
{
    public class DestroyTrigger : MonoBehaviour
    {
        public void DestroyNow()
        {
            Destroy(gameObject);
        }
    }
}
