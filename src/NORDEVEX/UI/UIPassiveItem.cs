/*
 * One upgrade card for a passive. SetupPassive binds PassiveData, builds one level pip per
 * maxLevel, and fills in the text, price and icon. Prices, levels and materials come from
 * DataManager, and the upgrade is requested through DataManager.UpgradePassive. The card redraws
 * through UpdateData and through the material change event it follows while enabled. Text uses I2
 * localization terms whose {0} and {1} placeholders are filled with formatted passive values.
 */
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIPassiveItem : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI textName;
        [SerializeField] private TextMeshProUGUI textDes;
        [SerializeField] private TextMeshProUGUI textPrice;
        [SerializeField] private UIUpgradeLevel upgradeLevelPrefab;
        [SerializeField] private Transform upgradeLevelContainer;
        [SerializeField] private Button upgradeButton;
        [SerializeField] private UIHandlePointer _handlePointer;

        [Header("text next rank")]
        [SerializeField] private TextMeshProUGUI textNextRank;
        [SerializeField] private Color colorLabelNextRank;
        [SerializeField] private Color colorValueNextRank;
        [Header("Feedback")]
        [SerializeField] private MMFeedbacks feedbackUpgradeButton;
        [SerializeField] private MMFeedbacks feedbackUpgradeLevel;
        [Header("Icon")]
        [SerializeField] private Image icon;
        [SerializeField] private bool isUpdateIcon;

        /// <summary>
        /// One pip per level, in order; index i is lit when the level is above i.
        /// </summary>
        private List<UIUpgradeLevel> listUpgradeLevels = new List<UIUpgradeLevel>();
        public PassiveData PassiveData { get; set; }
        private bool isHover;

        private ISoundPlayer _soundPlayer;
        private IGameStateProvider _stateProvider;
        public UIHandlePointer HandlePointer => _handlePointer;
        void Start()
        {
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _stateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
        }

        public void SetupPassive(PassiveData passive, int upgradeLevel)
        {
            // SetupPassive can run before Start, for example right after Instantiate, so the
            // provider is resolved here when still unset.
            if(_stateProvider == null)
                _stateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            this.PassiveData = passive;

            // The listener is removed first, so setting up again still runs PerformUpgrade once
            // per click.
            upgradeButton.onClick.RemoveListener(PerformUpgrade);
            upgradeButton.onClick.AddListener(PerformUpgrade);
            // Old pips are removed and the list emptied, so a second setup doesn't stack pips.
            upgradeLevelContainer.ClearChildren();
            listUpgradeLevels.Clear();
            for (int i = 0; i < passive.maxLevel; i++)
            {
                UIUpgradeLevel levelInstance = Instantiate(upgradeLevelPrefab, upgradeLevelContainer);
                // Example: upgradeLevel 2 with maxLevel 4 lights pips 0 and 1 and leaves 2 and 3
                // off.
                levelInstance.IsOn = upgradeLevel > i;
                listUpgradeLevels.Add(levelInstance);
            }
            UpdatePrice();
            UpdateIcon(passive);
        }

        public void UpdateData(int level)
        {
            // Nothing to redraw before SetupPassive has built pips.
            if (listUpgradeLevels.Count <= 0)
                return;

            for (int i = 0; i < listUpgradeLevels.Count; i++)
            {
                listUpgradeLevels[i].IsOn = level > i;
                // Only the pip for the newest level plays the feedback: level 3 plays it on index
                // 2, and level 0 on none.
                if (i == level - 1)
                    listUpgradeLevels[i].PlayFeedBacks(feedbackUpgradeLevel);
            }
            UpdatePrice();
        }

        public void UpdatePrice()
        {
            int price = DataManager.Instance.GetUpgradePrice(PassiveData.passiveID);
            // A price of -1 hides the button, and the price text keeps its last value.
            if (price == -1)
            {
                upgradeButton.gameObject.SetActive(false);
            }
            else
            {
                textPrice.text = price.ToString();
                upgradeButton.gameObject.SetActive(true);
            }
            UpdateText();
            UpdateNextRank();
            // Affordability is checked against material1 only; with -1 the button is hidden
            // anyway.
            upgradeButton.interactable = DataManager.Instance.GlobalGameData.material1 >= price;
        }

        public void PerformUpgrade()
        {
            // Clicks only count while UIHandlePointer reports the pointer over the card.
            if(!_handlePointer.IsHover)
                return;
            int price = DataManager.Instance.GetUpgradePrice(PassiveData.passiveID);
            // Sound and feedback only play when the button is enabled and a price exists; the
            // upgrade call below runs either way.
            if (upgradeButton.interactable && price != -1)
            {
                _soundPlayer.PlayUISound(GameSoundID.UIUpgrade);
                feedbackUpgradeButton.PlayFeedbacks();
            }
            DataManager.Instance.UpgradePassive(PassiveData.passiveID);
        }

        public void TestGetPrice(int level)
        {
            Debug.LogError(PassiveData.GetUpgradePrice(level));
        }

        private void OnEnable()
        {
            UpdatePrice();
            // UpdatePrice runs once on enable and again on each material change until disable, so
            // the button state follows the player's materials.
            DataManager.Instance.OnChangeMaterialValue += UpdatePrice;
        }

        private void OnDisable()
        {
            DataManager.Instance.OnChangeMaterialValue -= UpdatePrice;
        }

        private void UpdateText()
        {
            var currentUpgradeLv = DataManager.Instance.GetCurrentUpgradeLevel(PassiveData.passiveID);
            var newInventorySpace = _stateProvider.GameConfig.numberInventorySpace;
            string keyName = PassiveData.GetPassiveKeyName(PassiveData.passiveID);
            
            // The description term is built from the passive id, e.g.
            // UI_Upgrade_Character_<id>_Description.
            var term = "UI_Upgrade_Character_" + PassiveData.passiveID + "_Description";
            var labelName = textName.GetComponent<I2.Loc.Localize>();
            var labelDescription = textDes.GetComponent<I2.Loc.Localize>();

            // Unity bool check: a label without a Localize component just gets its text set below.
            if (labelName)
            {
                labelName.SetTerm(keyName);
            }

            if (labelDescription)
            {
                labelDescription.SetTerm(term);
            }
            
            var des = TranslationUtil.GetTermTranslationSafe(term);
            
            if (PassiveData.passiveID == PassiveID.MoreInventorySpace)
            {
                if (currentUpgradeLv > 0)
                {
                    var plusValueBuilder = new System.Text.StringBuilder();
                    // Joins the values of levels 1 to the current one with slashes: at level 3
                    // this gives value1/value2/value3, which replaces {1}, while {0} gets
                    // +numberInventorySpace from the game config.
                    for (var i = 1; i <= currentUpgradeLv; i++)
                    {
                        plusValueBuilder.Append($"{(i == 1 ? "" : "/")}{PassiveData.GetValuePassive(i)}");
                    }

                    des = des.Replace("{0}", $"+{newInventorySpace}");
                    des = des.Replace("{1}", plusValueBuilder.ToString());
                }
                else
                {
                    // At level 0 a separate term is used and {0} becomes a colored +0.
                    des = TranslationUtil.GetTermTranslationSafe("UI_Upgrade_Character_MoreInventorySpace_LV0");
                    des = des.Replace("{0}", $"<color=#{RGUtility.ColorToHex(colorValueNextRank)}>+0</color>");
                }
            }
            else
            {
                // Other passives show only the current level's value, colored, with the positive
                // sign string before it and shortFormat after it.
                var plusValue = FormatValue(PassiveData, PassiveData.GetValuePassive(currentUpgradeLv));
                des = des.Replace("{0}", $"<color=#{RGUtility.ColorToHex(colorValueNextRank)}>{PassiveData.GetStringPositive()}{plusValue}{PassiveData.shortFormat}</color>");
            }
            
            textName.text = TranslationUtil.GetTermTranslationSafe(keyName);
            textDes.text = des;
        }

        string FormatValue(PassiveData passiveData, float valuePassive)
        {
            // Percentage passives are scaled by 100 and shown with two decimals, so 0.15 becomes
            // 15.00; others use the plain float string.
            return passiveData.usePercentageFormat 
                ? (valuePassive * 100).ToString("F2") 
                : valuePassive.ToString();
        }

        private void UpdateNextRank()
        {
            var currentUpgradeLv = DataManager.Instance.GetCurrentUpgradeLevel(PassiveData.passiveID);
            // At maxLevel there is no next rank, so the line is hidden.
            if (currentUpgradeLv == PassiveData.maxLevel)
            {
                textNextRank.gameObject.SetActive(false);
                return;
            }
            textNextRank.gameObject.SetActive(true);
            
            var term = "UI_Upgrade_Character_Next_Rank";
            var label = textNextRank.GetComponent<I2.Loc.Localize>();
            if (label)
            {
                label.SetTerm(term);
            }

            var des = TranslationUtil.GetTermTranslationSafe(term);
            // Shows the value the next level would give, formatted like the current one.
            var nextValue = FormatValue(PassiveData, PassiveData.GetValuePassive(currentUpgradeLv + 1));
            textNextRank.text =
                $"<color=#{RGUtility.ColorToHex(colorLabelNextRank)}>{des}:</color> " +
                $"<color=#{RGUtility.ColorToHex(colorValueNextRank)}>{nextValue}{PassiveData.shortFormat}";
        }

        private void UpdateIcon(PassiveData passiveData)
        {
            if (icon != null)
            {
                icon.sprite = passiveData.icon;
                var rectTranform = icon.GetComponent<RectTransform>();
                if (rectTranform)
                {
                    rectTranform.anchoredPosition = passiveData.positionIcon;
                    rectTranform.localRotation = Quaternion.Euler(PassiveData.rotationIcon);
                    // A scaleIcon of 0 counts as unset and keeps scale 1.
                    rectTranform.localScale = passiveData.scaleIcon == 0 ? Vector3.one : new Vector3(passiveData.scaleIcon, passiveData.scaleIcon, passiveData.scaleIcon);
                }
            }
        }
    }
}
