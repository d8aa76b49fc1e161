/*
 * Holds inspector-set references to a target character prefab and a blueprint object, plus public
 * per-module toggles, and can copy a light from a blueprint onto a target object. The copy finds
 * the first Light on the blueprint or its children, clones that light's whole GameObject as a
 * child of the target's transform, and logs the outcome either way.
 */
using NORDEVEX;
using UnityEngine;

namespace NORDEVEX
{
    public class CharacterCreator : MonoBehaviour
    {
        [SerializeField]
        private string gameObjectName;
        [SerializeField]
        private GameObject targetCharacterPrefab;
        [SerializeField]
        private GameObject blueprintObject;

        /// <summary>
        /// Public fields are serialized by Unity anyway, so each toggle shows in the inspector
        /// under the Modules header and can also be set from other scripts.
        /// </summary>
        [Header("Modules")]
        [SerializeField]
        public bool stripHiddenSkinnedMeshes;
        [SerializeField]
        public bool enableAnchorMap;
        [SerializeField]
        public bool enablePointLight;
        [SerializeField]
        public bool enablePhysicComponents;
        [SerializeField]
        public bool enableHeroComponents;
        [SerializeField]
        public bool enableMountingComponents;
        [SerializeField]
        public bool enableDashComponents;

        private void CreateCharacter()
        {

        }

        private void AddDashTrailToCharacterPrefab()
        {
            GameObject targetObject = targetCharacterPrefab;
        }

        private void CopyMountingComponents(GameObject sourceBlueprintObject, GameObject targetObject)
        {

        }

        private void CopyLight(GameObject sourceBlueprintObject, GameObject targetObject)
        {
            // GetComponentInChildren checks the source object itself before its descendants and by
            // default skips inactive objects, so a light on a disabled object is not found.
            Light targetLight = sourceBlueprintObject.GetComponentInChildren<Light>();
            if (targetLight)
            {
                GameObject lightObject = GameObject.Instantiate(targetLight.gameObject, targetObject.transform);
                Debug.Log("Light copied " + lightObject);
            }
            else
            {
                Debug.Log("Light not copied");
            }
        }

        private void CopyHeroComponents(GameObject sourceBlueprintObject, GameObject targetObject)
        {

        }

        private void CopyPhysicComponents(GameObject sourceBlueprintObject, GameObject targetObject)
        {

        }

        private void CopyAnchorComponents(GameObject sourceBlueprintObject, GameObject targetObject)
        {

        }
    }
}
