/*
 * Shows a shield visual on the hero for each level in which the hero holds a shield. At level
 * start it sets the provider's shield-VFX flag and writes emission-noise material properties from
 * shieldVFXData onto the character. At level end it clears the flag and switches the
 * emission-noise toggle off. Both hooks resolve ICharacterStatProvider from the shared container
 * and do nothing when HaveShield is false, so the visual is only touched while a shield exists.
 * The other noise properties written at start are not reset at end.
 */
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/ShieldStartFloorRoutine")]
    public class ShieldStartFloorRoutine : ItemBehaviorRoutine
    {
        public HeroVFXData shieldVFXData;

        public override void OnLevelStart(InstancedItem instancedItem)
        {
            var characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            
            if (characterStatProvider.HaveShield)
            {
                EnableShieldVFX(characterStatProvider);
            }
        }
        
        public override void OnLevelEnd(InstancedItem sourceItem) {
            var characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            if (characterStatProvider.HaveShield) {
                DisableShieldVFX(characterStatProvider);
            }
        }
        
        private void EnableShieldVFX(ICharacterStatProvider characterStatProvider)
        {
            // The flag is set even when no character object exists yet, so the provider still
            // records that the shield visual is on.
            characterStatProvider.SetShieldVFX = true;
            if (characterStatProvider.Character != null)
            {
                var character = characterStatProvider.Character;

                character.SetMaterialProperty("_ENABLEEMISSIONNOISE2" , shieldVFXData.enableEmissionNoise);
                character.SetMaterialProperty("_ENABLEEMISSIONNOISE2", shieldVFXData.enableEmissionNoise ? 1f : 0f);
                character.SetMaterialProperty("_EmissionNoise2Power", shieldVFXData.noiseEmissionPower);
                character.SetMaterialProperty("_EmissionNoise2Color", shieldVFXData.noiseEmissionColor);
                character.SetMaterialProperty("_EmissionNoise2Speed", shieldVFXData.noiseSpeed);
            }
        }
        
        private void DisableShieldVFX(ICharacterStatProvider characterStatProvider) {
            characterStatProvider.SetShieldVFX = false;
            if (characterStatProvider.Character != null) {
                var character = characterStatProvider.Character;

                // Only the toggle is switched off; the power, color and speed values stay on the
                // material until the next enable overwrites them.
                character.SetMaterialProperty("_ENABLEEMISSIONNOISE2" , false);
            }
        }
        
    }
}
