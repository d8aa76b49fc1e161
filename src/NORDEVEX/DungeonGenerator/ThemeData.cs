/*
 * Empty ScriptableObject base for RollThemeData and SideRoomThemeData.
 */
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
    public class ThemeData : ScriptableObject
    {
    }
}
