// Stand-in for MagicaCloth.MagicaMeshCloth (Magica Cloth): the blend weight kept, no cloth simulated.
using UnityEngine;

namespace MagicaCloth
{
    public class MagicaMeshCloth : MonoBehaviour
    {
        [SerializeField] float userBlendWeight = 1f;

        public float UserBlendWeight { get => userBlendWeight; set => userBlendWeight = Mathf.Clamp01(value); }
    }
}
