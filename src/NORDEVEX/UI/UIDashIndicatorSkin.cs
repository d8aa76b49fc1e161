/*
 * Asset describing one dash indicator look, chosen by the container when its type matches
 * activeStyle. An indicator copies its sprites, fill color and mask texture, and uses the two
 * activate alphas as flash targets.
 */
using UnityEngine;

namespace NORDEVEX.UI
{
    [CreateAssetMenu(menuName = "Database/UI/DashIndicatorSkin")]
    public class UIDashIndicatorSkin: ScriptableObject
    {
        public UIDashIndicatorType type;
        
        [Header("Background layer")]
        public Sprite backgroundSprite;
        
        [Header("Fill layer")]
        public Sprite fillSprite;
        
        public Sprite fillMask;
        
        public Color fillColor;
        
        [Header("Activation layer")]
        public Sprite highlightOuterSprite;
        public float highlightOuterActivateAlpha;
        
        
        [Tooltip("Inner is for effect like glow")]
        public Sprite highlightInnerSprite;
        public float highlightInnerActivateAlpha;
    }
}
