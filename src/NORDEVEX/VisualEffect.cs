using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A visual that is shown and hidden by gameplay code and sized in world units.
    /// </summary>
    public abstract class VisualEffect : MonoBehaviour
    {
        public abstract bool Showing { get; }

        public abstract Vector3 Size { get; set; }

        public abstract void Show();

        public abstract void Hide();
    }
}
