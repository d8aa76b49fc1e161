/*
 * At start, resolves the cursor manager from the shared container, finds a CharacterManager in the
 * scene and records the current mouse position.
 */
using NORDEVEX;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class CursorDisplay : MonoBehaviour
    {
        private ICursorManager cursorManager;
        private Vector2 lastMousePosition;
        private CharacterManager characterManager;

        void Start()
        {
            cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            characterManager = FindObjectOfType<CharacterManager>();
            lastMousePosition = Input.mousePosition;
        }

        void Update()
        {
        }
    }
}
