/*
 * Turns a button click into an OnClick callback carrying ExpansionPosition, read at click time
 * rather than when Start registers the listener.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    [RequireComponent(typeof(Button))]
    public class UIInventoryExpansionButton : MonoBehaviour
    {
        [SerializeField] private Button btnClick; 
        public System.Action<Vector2Int> OnClick;
        public Vector2Int ExpansionPosition { get; set; }

        void Start()
        {
            btnClick.onClick.AddListener(() =>
            {
                OnClick?.Invoke(ExpansionPosition);
            });
        }
    }
}
