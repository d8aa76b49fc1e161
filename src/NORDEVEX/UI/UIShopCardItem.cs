/*
 * Fills a shop card from an InstancedItem and builds the tooltip for that item. Setup stores the
 * item, and ShowTooltip uses it later to resolve a tooltip through the shared container and fill
 * it with BuildTooltip. The Emit methods raise the internal events, which do nothing when no
 * handler is attached.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using VContainer;

namespace NORDEVEX.UI
{
    /// <summary>
    /// A 2D shop card showing one item. UIItemTooltip on the same GameObject shows its tooltip on
    /// hover; the Emit methods ask for it from elsewhere (a pad selection), through the same delay.
    /// </summary>
    public class UIShopCardItem : MonoBehaviour
    {
        [SerializeField] private Image icon;
        [SerializeField] private TextMeshProUGUI textName;

        private InstancedItem _instancedItem;
        /// <summary>
        /// One buffer is reused by every WorldCorners read. Each read overwrites it, so a caller
        /// holding the array sees it change.
        /// </summary>
        private readonly Vector3[] _worldCorners = new Vector3[4];

        public event Action OnInternalShowTooltip;
        public event Action OnInternalHideTooltip;

        public InstancedItem InstancedItem => _instancedItem;

        /// <summary>
        /// The card's corners in world space: bottom-left, top-left, top-right, bottom-right.
        /// </summary>
        public Vector3[] WorldCorners
        {
            get
            {
                // The corners are recomputed on every read, so they follow the card if it moves or
                // scales.
                GetComponent<RectTransform>().GetWorldCorners(_worldCorners);
                return _worldCorners;
            }
        }

        public void Setup(InstancedItem instancedItem)
        {
            _instancedItem = instancedItem;
            var itemData = instancedItem.ItemData;
            // Icon and name fields are optional; a card without one of them still stores the item.
            if (icon)
            {
                icon.sprite = itemData.sprite;
            }

            if (textName)
            {
                // The same term and itemName pair is used for the tooltip title, so card and
                // tooltip show the same name.
                textName.text = TranslationUtil.GetTermTranslationSafe(itemData.GetTermItemName(), itemData.itemName);
            }
        }

        public void EmitOnShowTooltip()
        {
            OnInternalShowTooltip?.Invoke();
        }

        public void EmitOnHideTooltip()
        {
            OnInternalHideTooltip?.Invoke();
        }

        public void ShowTooltip(bool show)
        {
            // Before Setup there is no item, and both showing and hiding do nothing.
            if (_instancedItem == null)
                return;

            // The tooltip is chosen per ItemData; when none is found, nothing is shown or hidden.
            var tooltip = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>().ResolveTooltip(_instancedItem.ItemData);
            if (tooltip == null)
                return;

            if (show)
                tooltip.ShowTooltip<UIShopCardItem>(BuildTooltip, this);
            else
                tooltip.Hide();
        }

        private void BuildTooltip(TooltipBuilder builder)
        {
            var itemData = _instancedItem.ItemData;
            // Order fixes the layout: item header, name title, tag subtitle, a 16-unit spacer, one
            // stat line per powerup, then the description if the item has one.
            builder.AddItem(_instancedItem, true);
            builder.AddLine(TranslationUtil.GetTermTranslationSafe(itemData.GetTermItemName(), itemData.itemName), UILineStyle.Title);
            builder.AddLine(Utilities.TagString(itemData.ListKeyTag()), UILineStyle.Subtitle);

            builder.AddSpacer(16);
            foreach (var powerup in itemData.powerups)
            {
                // The powerup's stat id, as a string, builds its name term and is also passed as
                // the second argument.
                var powerupName = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(powerup.powerupStatID.ToString()),
                    powerup.powerupStatID.ToString());
                builder.AddFormattedStatLine(powerupName, powerup, Powerup.GetDisplayMode(powerup.powerupStatID), UILineStyle.Default);
            }

            if (itemData.hasDescription)
            {
                builder.AddLine(TranslationUtil.GetTermDescription(itemData, _instancedItem), UILineStyle.Description);
            }
        }
    }
}
