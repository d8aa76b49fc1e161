/*
 * Empty RollThemeData subclass, created from a separate asset menu entry.
 */
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
    [CreateAssetMenu(fileName = "RollThemeLibraryData", menuName = "Map Generator Graph /Roll Theme Library Data")]
    public class RollThemeLibraryData : RollThemeData
    {
    }
}
