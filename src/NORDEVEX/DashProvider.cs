using System.Collections.Generic;
using TrailsFX;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Sits on a boss model and hands its dash trails to the controller, which shows them only
    /// while dashing. Without a list set, every trail under the model is used.
    /// </summary>
    public class DashProvider : MonoBehaviour
    {
        [SerializeField] private List<TrailEffect> trailsEffects = new List<TrailEffect>();

        public List<TrailEffect> TrailsEffects
        {
            get
            {
                if (trailsEffects.Count == 0)
                {
                    trailsEffects.AddRange(GetComponentsInChildren<TrailEffect>(true));
                }
                return trailsEffects;
            }
        }
    }
}
