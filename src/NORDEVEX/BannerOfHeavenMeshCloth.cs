/*
 * Weapons borrow the banner prefab's parts through this component. SaveState records the root,
 * blade and cloth scales. Setup gives the weapon the root as its attack transform, detaches the
 * cloth object to the scene root and reports the root and blade x scales. ResetState reparents the
 * cloth and restores the saved pose, so it relies on an earlier SaveState.
 */
using UnityEngine;
using MagicaCloth;

namespace NORDEVEX
{
    // this component save data for initial state blade data
    public class BannerOfHeavenMeshCloth : MonoBehaviour
    {
        [SerializeField]
        private Transform root, blade, flag, magicaCloth;

        [SerializeField]
        private MagicaMeshCloth magicaMeshCloth;
        
        private Vector3 bladeLocalScaleSave;

        private Vector3 rootLocalScaleSave;

        private Vector3 magicaLocalScaleSave;

        public void SaveState()
        {
            rootLocalScaleSave = root.transform.localScale;
            bladeLocalScaleSave = blade.transform.localScale;
            magicaLocalScaleSave = magicaCloth.transform.localScale;
        }
        
        public void ResetState()
        {
            // Reparenting keeps the world position, so the local pose is zeroed explicitly
            // afterwards. Sibling index 0 puts the cloth back first among the children.
            magicaCloth.SetParent(transform, true);

            magicaCloth.SetSiblingIndex(0);
            
            root.transform.localPosition = Vector3.zero;
            root.transform.localRotation = Quaternion.identity;
            root.transform.localScale = rootLocalScaleSave;
            
            blade.transform.localPosition = Vector3.zero;
            blade.transform.localRotation = Quaternion.identity;
            blade.transform.localScale = bladeLocalScaleSave;
            
            magicaCloth.transform.localPosition = Vector3.zero;
            magicaCloth.transform.localRotation = Quaternion.identity;
            magicaCloth.transform.localScale = magicaLocalScaleSave;
        }

        /// <summary>
        /// The weapon is passed by ref only so its AttackTransform can be set. The x scales are
        /// read before any attack rescales the root or blade.
        /// </summary>
        public void Setup(out Vector2 defaultScaleInfo, ref StandardMeleeWeapon standardMeleeWeapon, out Transform magicaClothTrans, out MagicaMeshCloth magicaMeshCloth, out Transform flagTrans)
        {
            defaultScaleInfo.x = this.root.transform.localScale.x;

            defaultScaleInfo.y = this.blade.transform.localScale.x;

            standardMeleeWeapon.AttackTransform = root;

            magicaClothTrans = this.magicaCloth;

            magicaMeshCloth = this.magicaMeshCloth;

            magicaClothTrans.SetParent(null);

            flagTrans = flag;
        }
    } 
}
