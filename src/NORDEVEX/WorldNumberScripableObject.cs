/*
 * Asset holding one WorldNumberSetting, made from the editor's Create menu entry declared below.
 */
using UnityEngine;


namespace NORDEVEX
{
    [CreateAssetMenu(fileName = "WorldNumberScripableObject", menuName = "WaifuSurvivors/WorldNumberScripableObject", order = 0)]
    public class WorldNumberScripableObject : ScriptableObject
    {
        public WorldNumberSetting worldNumberSetting;
    }
}
