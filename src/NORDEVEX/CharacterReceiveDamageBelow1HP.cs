/*
 * Item routine asset that, when the below-1-HP hook fires, can spend in-run meta currency to keep
 * the character going. With the ConvertTitaniteToLife type and enough currency it removes the
 * cost, grants temporary invulnerability, invokes the caller's callback and spawns a pooled break
 * effect. The tooltip shows the cost for that type and the plain description otherwise.
 */
using System;
using UnityEngine;

using NORDEVEX;
using VContainer;
using VContainer.Unity;
using NORDEVEX.UI;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/CharacterReceiveDamageBelow1HP")]
    public class CharacterReceiveDamageBelow1HP : ItemBehaviorRoutine
    {
        /// <summary>
        /// Only ConvertTitaniteToLife has behaviour; any other type does nothing in the hook.
        /// </summary>
        public ReceiveDamageBelow1HPType type;
        public GameObject _titaniteBreakPrefab;
        [Header("Description")]
        public string description;

        /// <summary>
        /// Currency cost per save; e.g. with 3 held and cost 2 the save goes ahead, with 1 held it
        /// does not.
        /// </summary>
        public int amountTitanite = 1;
        /// <summary>
        /// Seconds of invulnerability, also passed to the break effect so both use the same span.
        /// </summary>
        public float timeInvincibleHero = 2f;

        /// <summary>
        /// Nothing happens unless the type matches and enough currency is held; the callback runs
        /// only when the save succeeds.
        /// </summary>
        public override void OnReceiveDamageBelow1HP(ICharacterActor characterActor, ICharacterStatProvider statProvider, Action callback = null)
        {
            // With amountTitanite at 1 or more the first check is covered by the second; with 0 it
            // still requires at least one held.
            if (type == ReceiveDamageBelow1HPType.ConvertTitaniteToLife && (statProvider.MetaCurrencyInRun > 0 && statProvider.MetaCurrencyInRun >= amountTitanite))
            {
                characterActor.RemoveMetaCurrency(amountTitanite);
                characterActor.SetInvulnerability(timeInvincibleHero, true, false);
                // Runs only on this path, after the cost and invulnerability are applied; the
                // effect is spawned after it.
                callback?.Invoke();
                CreateTitaniteBreak();
            }
        }
        
        /// <summary>
        /// Takes an instance from the prefab's pool at the world origin; without a TitaniteBreak
        /// component it is left as retrieved.
        /// </summary>
        private void CreateTitaniteBreak()
        { 
            //recycle
            GameObject gameObject = PoolManager.GetPool(_titaniteBreakPrefab).RetrieveObject(Vector3.zero, Quaternion.identity);
            var sfxObj = gameObject.GetComponent<TitaniteBreak>();
            if (sfxObj) sfxObj.Break(timeInvincibleHero);
        }

        public override string Description()
        {
            var tooltipStyle = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            // A missing style manifest returns an empty string here, not the description field.
            if (tooltipStyle == null) return "";
            isTranslate = true;
            if (type == ReceiveDamageBelow1HPType.ConvertTitaniteToLife)
                return TranslationUtil.GetTermTranslationSafe("BEHAVIOR_CharacterReceiveDamageBelow1HP_ConvertTitaniteToLife").Replace("{0}", $"<color=#{(global::RGUtility.ColorToHex(tooltipStyle.colorPanelTextStatValueNegative))}>{amountTitanite}</color>");
            return description;
        }
    }
}
