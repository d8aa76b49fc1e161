using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// One character statue of the start area: the character it offers and the statue whose
    /// trigger selects it. The StartAreaManager listens to the statue for it.
    /// </summary>
    public class CharacterSelectSlot : MonoBehaviour
    {
        [SerializeField] private CharacterData characterData;
        [SerializeField] private StatueController statue;

        public CharacterData CharacterData => characterData;

        public StatueController Statue => statue ? statue : statue = GetComponent<StatueController>();
    }
}
