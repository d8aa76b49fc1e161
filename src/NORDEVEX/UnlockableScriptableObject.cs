/*
 * Empty ScriptableObject base type with no fields or behavior of its own.
 */
using UnityEngine;

namespace NORDEVEX
{
    public class UnlockableScriptableObject : ScriptableObject
    {
    }
}
