/*
 * Asset listing the skins that the dash indicator container searches by type.
 */
using System.Collections.Generic;
using UnityEngine;


namespace NORDEVEX.UI
{
    [CreateAssetMenu(menuName = "Database/DashIndicatorSkinManifest")]
    public class UIDashIndicatorSkinManifest: ScriptableObject
    {
        public List<UIDashIndicatorSkin> dashIndicatorSkins;
    }
}
