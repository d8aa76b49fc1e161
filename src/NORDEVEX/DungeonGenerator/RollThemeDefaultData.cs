/*
 * Empty RollThemeData subclass with its own asset menu entry.
 */
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
    [CreateAssetMenu(fileName = "RollThemeDefaultData", menuName = "Map Generator Graph /Roll Theme Default Data")]
    public class RollThemeDefaultData : RollThemeData
    {
    }
}
