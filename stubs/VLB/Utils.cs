// Stand-in for VLB.Utils (Volumetric Light Beam): the material keyword helper the game calls.
using UnityEngine;

namespace VLB
{
    public static class Utils
    {
        public static void SetKeywordEnabled(this Material mat, string name, bool enabled)
        {
            if (enabled) mat.EnableKeyword(name);
            else mat.DisableKeyword(name);
        }
    }
}
