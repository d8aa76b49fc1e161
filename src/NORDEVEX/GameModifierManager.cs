using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The game's modifier manager handed out by IGameModifierProvider. Nothing in the game reads
    /// a member of it yet.
    /// </summary>
    public class GameModifierManager : MonoBehaviour
    {
    }
}
