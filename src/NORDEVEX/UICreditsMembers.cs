/*
 * Holds serialized references to a credits root and two name-text prefabs, and defines no
 * behavior.
 */
using UnityEngine;
using TMPro;

namespace NORDEVEX
{
    public class UICreditsMembers : MonoBehaviour
    {
        [SerializeField] private RectTransform root;
        [SerializeField] private TextMeshProUGUI nameMemberPrefab;
        [SerializeField] private TextMeshProUGUI nameMemberI2Prefab;
    }
}
