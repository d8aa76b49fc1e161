// Stand-in for TrailsFX.TrailEffect (Trails FX): the on/off flag kept, no trail drawn.
using UnityEngine;

namespace TrailsFX
{
    public class TrailEffect : MonoBehaviour
    {
        public bool active = true;
    }
}
