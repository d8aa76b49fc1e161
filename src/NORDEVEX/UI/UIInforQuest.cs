/*
 * Fills a quest info panel for one condition and fades it in or out. Show stores the condition,
 * lock flag and animation choice, then ShowAnimated rebuilds the content from them. An unlocked
 * condition gets its localized name, description, a reward line and progress rows; a locked or
 * missing one gets a prerequisite list instead. Each rebuild first removes the height added by the
 * previous build, then adds the height its own rows need, so the panel size never accumulates
 * across calls. Resolve and GetNameAndDes turn a Condition into localized text by filling
 * placeholders.
 */
using I2.Loc;
using System;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using NORDEVEX.Collector;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIInforQuest : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;

        [Header("Infor Quest")]
        [SerializeField] private TextMeshProUGUI nameQuest;

        [SerializeField] private TextMeshProUGUI descriptionQuest;

        [SerializeField] private TextMeshProUGUI rewardQuest;

        [SerializeField] private UIProgressQuest uiProgressQuestPrefabs;

        [SerializeField] private Transform uiProgressQuestContain;

        [SerializeField] private RectTransform rectTransformRewardQuest;

        [SerializeField] private UITooltipStyleManifest styleManifest;

        [Header("Tween")]
        [SerializeField] private float tweenHideDuration = 0.2f;

        [SerializeField] private Ease tweenHideEase = Ease.OutQuad;

        /// <summary>
        /// Multiplied by 100 for TMP line-height tags, so 1.25 becomes 125%.
        /// </summary>
        [SerializeField] private float prerequisiteLineHeight = 1.25f;

        /// <summary>
        /// Sprite names inserted into the reward text for the two material rewards.
        /// </summary>
        private const string iconMeta0 = "IconsRes_0";

        private const string iconMeta1 = "IconsRes_1";

        private bool _useAnimation;

        private ConditionData _data;

        private bool _isLock;
        /// <summary>
        /// Height currently added to the panel beyond its single-row size; the next rebuild
        /// subtracts it before adding a new value.
        /// </summary>
        private float offsetHeight;
        private RectTransform _rectTransform;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            // Starts the panel hidden and non-interactive, with no stored data.
            HideInfor();
        }

        public void ShowAnimated()
        {
            // Content is rebuilt even when the early return below is taken.
            BuildContent(_data, _isLock);


            // Skips the fade when the panel is already interactable yet alpha is still zero, so a
            // repeated call does not start another fade on top of one that has begun.
            if (canvasGroup.interactable && canvasGroup.alpha == 0) return;
            canvasGroup.interactable = true;
            if (_useAnimation)
            {
                // The fade-in reuses the hide duration and ease fields.
                canvasGroup.DOFade(1, tweenHideDuration).SetEase(tweenHideEase);
            }
            else
            {
                canvasGroup.alpha = 1;
            }
        }

        private void BuildContent(ConditionData data, bool isLock)
        {
            // Locked conditions take the prerequisite branch even when data is present.
            var hasData = data != null && !isLock;
            OnLockContext(hasData);
            if (hasData)
            {
                Resolve(data.condition, out var name, out var des);

                BuildReward(data);

                nameQuest.text = name;
                descriptionQuest.text = des;

                uiProgressQuestContain.ClearChildren();
                // Shrinks the panel back by the height added last time before any new rows are
                // created.
                UpdateUIInforQuest(-offsetHeight);
                offsetHeight = 0f;
                // Default row spacing, replaced by the container's VerticalLayoutGroup spacing
                // when one exists.
                float spacing = 20;
                VerticalLayoutGroup verticalLayout = uiProgressQuestContain.GetComponent<VerticalLayoutGroup>();
                if (verticalLayout != null)
                {
                    spacing = verticalLayout.spacing;
                }

                bool createProgressQuest = true;

                bool areSubConditionsValid = false;
                // Only a CombinedCondition that is not yet unlocked can get one row per child;
                // every other case gets a single row for the whole condition.
                if (data.condition is CombinedCondition && !data.isUnlocked)
                {
                    createProgressQuest = false;
                    if (data.childrenConditionData != null)
                    {
                        int count = data.childrenConditionData.Length;
                        if (count > 0)
                        {
                            // Computed over every child, ANY_KILL_COMBO ones included, and passed
                            // to each child row.
                            bool isAlltimeCondition = data.childrenConditionData.All(condition => condition.condition.eventType == CollectorEventType.TIME_ALLTIME);
                            // Counts the children that get a row by dropping ANY_KILL_COMBO ones
                            // from the total.
                            foreach (var childrenCondition in data.childrenConditionData)
                            {
                                if (childrenCondition.condition.eventType == CollectorEventType.ANY_KILL_COMBO)
                                {
                                    count--;
                                    continue;
                                }
                            }
                            // With exactly one counted child, the condition is shown as a single
                            // row with areSubConditionsValid set instead of one row per child.
                            if (count == 1)
                            {
                                createProgressQuest = true;
                                areSubConditionsValid = true;
                            }
                            else
                            {
                                offsetHeight = 0;
                                foreach (var childrenCondition in data.childrenConditionData)
                                {
                                    if (childrenCondition.condition.eventType == CollectorEventType.ANY_KILL_COMBO)
                                    {
                                        continue;
                                    }

                                    var slot = Instantiate(uiProgressQuestPrefabs, uiProgressQuestContain);
                                    slot.BuildContent(childrenCondition, false, isAlltimeCondition);
                                    // The first nonzero slot height is taken as the height of
                                    // every child row.
                                    if (offsetHeight == 0)
                                    {
                                        offsetHeight = slot.OffsetHeight;
                                    }
                                }
                                // Extra height beyond one row; for 3 rows of height 40 with
                                // spacing 20 it is (2 × 40) + (20 × 2) = 120.
                                offsetHeight = ((count - 1) * offsetHeight) + (spacing * (count - 1));
                            }
                        }
                    }
                }

                // Reached for non-combined conditions, unlocked combined ones and the single-child
                // case.
                if (createProgressQuest)
                {
                    var slot = Instantiate(uiProgressQuestPrefabs, uiProgressQuestContain);
                    slot.BuildContent(data, areSubConditionsValid, false);
                }

                // Applies the new extra height; it stays zero unless rows were created per child.
                UpdateUIInforQuest(offsetHeight);
            }
            else
            {
                const string overrideName = "COND_Requirement_Tile";
                const string overrideDesc = "COND_Requirement_Complete_Quest";

                var requirementTitle = TranslationUtil.GetTermTranslationSafe(overrideName);
                // Collects each prerequisite's localized name; the description part is discarded.
                var requirements = data.prerequisiteConditions.Select(cond =>
                {
                    Resolve(cond.condition, out var name, out _);
                    return name;
                })
                .ToArray();
                nameQuest.text = requirementTitle;

                // A condition-specific description term, built from the upper-cased condition
                // name, takes precedence over the generic text.
                var i2Key = data.condition.name.ToUpper() + "_PREREQUISITE_DESCRIPTION";
                if (TranslationUtil.HasI2Key(i2Key))
                {
                    descriptionQuest.text = TranslationUtil.GetTermTranslationSafe(i2Key);
                }
                else if (requirements.Length == 1)
                {
                    // The generic single-requirement text is formatted with the requirement name
                    // as {0}, wrapped in the manifest's description colour.
                    var description = TranslationUtil.GetTermTranslationSafe(overrideDesc);
                    descriptionQuest.text =
                        string.Format(
                            description,
                            $"<color=#{styleManifest.colorTextDescriptionDefault.ColorToHex()}>" + requirements[0] + "</color>"
                        );
                }
                else
                {
                    // Several requirements produce a header line followed by one indented,
                    // coloured bullet per requirement.
                    var description = $"<line-height={prerequisiteLineHeight * 100}%>" +
                        TranslationUtil.GetTermTranslationSafe(overrideDesc + "_Multiple") +
                        "<br>";
                    foreach (var cond in requirements)
                    {
                        description +=
                            $"<line-height={prerequisiteLineHeight * 100}%><margin-left=0.5em>•<indent=1em><color=#{styleManifest.colorTextDescriptionDefault.ColorToHex()}>{cond}</color></indent></margin><br>";
                    }

                    descriptionQuest.text = description;
                }

                // The locked view has no progress rows, so any earlier rows and their added height
                // are removed.
                uiProgressQuestContain.ClearChildren();
                UpdateUIInforQuest(-offsetHeight);
                offsetHeight = 0;
            }
        }

        /// <summary>
        /// Grows the panel by the given height and moves the reward block down by the same amount;
        /// a negative value shrinks it and moves the reward block back up.
        /// </summary>
        private void UpdateUIInforQuest(float offsetHeight)
        {
            // Fetched here as well as in Awake so a call that comes before Awake still has the
            // RectTransform.
            if (_rectTransform == null)
            {
                _rectTransform = GetComponent<RectTransform>();
            }
            // Without the reward rect the method logs an error and leaves both sizes unchanged.
            if (rectTransformRewardQuest == null)
            {
                Debug.LogError($"{nameof(rectTransformRewardQuest)} is null");
                return;
            }

            _rectTransform.sizeDelta = new Vector2(_rectTransform.sizeDelta.x, _rectTransform.sizeDelta.y + offsetHeight);
            rectTransformRewardQuest.anchoredPosition = new Vector2(rectTransformRewardQuest.anchoredPosition.x, rectTransformRewardQuest.anchoredPosition.y - offsetHeight);
        }

        /// <summary>
        /// Builds a comma-separated reward line: the unlocked item's name first, then each material
        /// amount with its icon; for example an unlocked item plus rewardMaterial1 = 5 gives "name,
        /// 5 &lt;sprite name=IconsRes_0&gt;".
        /// </summary>
        private void BuildReward(ConditionData data)
        {
            StringBuilder sbuilder = new StringBuilder();
            if (data.unlockItem != null)
            {
                // The unlock item's data type decides which localized name to look up; other types
                // add no name.
                Type type = CollectorManager.Instance.GetTypeOfDataUnlock(data.unlockItem);
                if (type == typeof(CharacterData))
                {
                    var nameChar = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetCharacterClass(
                            CollectorManager.Instance.GetDataUnlockItem<CharacterData>(data.unlockItem).characterID.ToString()
                    ));
                    sbuilder.Append(nameChar);
                }
                else if ((type == typeof(InventoryItemData) || type == typeof(InventoryWeaponData)))
                {
                    // Item and weapon unlocks are both read as InventoryItemData.
                    var itemName = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetTermItemName(
                        CollectorManager.Instance.GetDataUnlockItem<InventoryItemData>(data.unlockItem)
                    ));
                    sbuilder.Append(itemName);
                }
                else if (type == typeof(FeatureData))
                {
                    var featureData = CollectorManager.Instance.GetDataUnlockItem<FeatureData>(data.unlockItem);
                    var name = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetTermFeatureName(featureData), featureData.featureName);
                    sbuilder.Append(name);
                }
            }
            // Amounts of zero or less are left out of the line.
            if (data.rewardMaterial1 > 0)
            {
                var text = $"{data.rewardMaterial1} <sprite name={iconMeta0}>";
                sbuilder.Append(sbuilder.Length > 0 ? $", {text}" : text);
            }
            if (data.rewardMaterial2 > 0)
            {
                var text = $"{data.rewardMaterial2} <sprite name={iconMeta1}>";
                sbuilder.Append(sbuilder.Length > 0 ? $", {text}" : text);
            }

            // Hides the reward container, the text's parent object, when there is nothing to list.
            if (sbuilder.Length == 0)
            {
                rewardQuest.transform.parent.gameObject.SetActive(false);
                return;
            }

            rewardQuest.transform.parent.gameObject.SetActive(true);
            rewardQuest.text = $"{sbuilder}";
        }


        /// <summary>
        /// Only hides the reward container; when data is present, BuildReward decides whether it
        /// shows.
        /// </summary>
        private void OnLockContext(bool hasData)
        {
            if (!hasData)
            {
                rewardQuest.transform.parent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Hides the panel at once without a tween and clears the stored data; the lock flag is
        /// kept.
        /// </summary>
        public void HideInfor()
        {
            canvasGroup.alpha = 0;
            canvasGroup.interactable = false;

            _useAnimation = false;
            _data = null;
        }
        /// <summary>
        /// Stores all three arguments before ShowAnimated, which reads them back from the fields.
        /// </summary>
        public void Show(bool useAnimation, ConditionData data, bool isLock)
        {
            _useAnimation = useAnimation;
            _data = data;
            _isLock = isLock;

            ShowAnimated();
        }

        /// <summary>
        /// Resolves a condition's localized name and description. When a name or description field
        /// starts with "COND_" it is used directly as the term; otherwise the key is the
        /// upper-cased i2Key plus a suffix, with the raw field passed as the second argument. For a
        /// CombinedCondition each "{i}" in the description is replaced by the description of child
        /// i, in child order; child names are not used.
        /// </summary>
        public static void Resolve(Condition condition, out string name, out string des)
        {
            name = "";
            des = "";

            var achievementKey = condition.i2Key + "_ACHIEVEMENT_NAME";
            var descriptionKey = condition.i2Key + "_DESCRIPTION";

            if (condition is CombinedCondition combinedCondition)
            {

                // The name is resolved before the children are checked, so it is set even when the
                // description reports missing children.
                name = combinedCondition.achievementName.StartsWith("COND_") // DO NOT LOCALIZE
                    ? TranslationUtil.GetTermTranslationSafe(combinedCondition.achievementName)
                    : TranslationUtil.GetTermTranslationSafe(achievementKey.ToUpper(), combinedCondition.achievementName);

                // A null or empty child array leaves "Child not found" as the description.
                if (combinedCondition.childrenConditions != null)
                {
                    int lenthChild = combinedCondition.childrenConditions.Length;
                    if (lenthChild > 0)
                    {
                        des = combinedCondition.description.StartsWith("COND_") // DO NOT LOCALIZE
                            ? TranslationUtil.GetTermTranslationSafe(combinedCondition.description)
                            : TranslationUtil.GetTermTranslationSafe(descriptionKey.ToUpper(), combinedCondition.description);


                        for (int i = 0; i < lenthChild; i++)
                        {
                            GetNameAndDes(combinedCondition.childrenConditions[i], out var _name, out var _des);
                            // For example, "{0} and {1}" with two children receives the first
                            // child's description at {0} and the second's at {1}.
                            des = des.Replace("{" + i + "}", _des);
                        }
                    }
                    else
                    {
                        des = "Child not found";
                    }
                }
                else
                {
                    des = "Child not found";
                }
            }
            else
            {
                GetNameAndDes(condition, out name, out des);
            }
        }

        /// <summary>
        /// Gives the text for a single condition. TIME_ALLTIME conditions that require a character
        /// use fixed win-with-character terms; all others use the condition's own terms, with {0}
        /// replaced by targetValue, so a target of 50 turns "{0}" into "50".
        /// </summary>
        private static void GetNameAndDes(Condition condition, out string name, out string des)
        {
            name = "";
            des = "";
            if (condition.eventType == CollectorEventType.TIME_ALLTIME && condition.parameters.requireCharacter)
            {
                CharacterDataManifest characterDataManifest;
                try
                {
                    // Uses the container's manifest and falls back to loading it from Resources if
                    // resolving throws for any reason.
                    characterDataManifest = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>().CharacterDataManifest;
                }
                catch
                {
                    characterDataManifest = Resources.Load<CharacterDataManifest>("Manifests/CharacterDataManifest");
                }

                // xx holds the localized character class name, which fills {0} in both name and
                // description.
                var xx = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetCharacterClass(condition.parameters.characterID.ToString()));


                var archetypeData = characterDataManifest.FindArchetype(condition.parameters.characterID);
                // An unknown archetype returns with name and description still empty.
                if (archetypeData == null)
                {
                    return;
                }

                name = TranslationUtil.GetTermTranslationSafe("COND_RUN_VICTORY_WITH_CHAR_NAME");
                // The archetype's isFemale flag picks which description term is used.
                if (archetypeData.isFemale)
                {
                    des = TranslationUtil.GetTermTranslationSafe("COND_RUN_VICTORY_WITH_CHAR_DESCRIPTION_Female");
                }
                else
                {
                    des = TranslationUtil.GetTermTranslationSafe("COND_RUN_VICTORY_WITH_CHAR_DESCRIPTION");
                }



                if (name.Contains("{0}"))
                {
                    name = name.Replace("{0}", xx);
                }
                if (des.Contains("{0}"))
                {
                    des = des.Replace("{0}", xx);
                }

                // {1} is filled with the archetype's localized name only when the description
                // contains it.
                if (des.Contains("{1}"))
                {
                    var archetypeName = TranslationUtil.GetTermTranslationSafe($"Character_{archetypeData.archetypeID}_Name");
                    // For the "Brazil" language every "O " and "A " in the archetype name is
                    // removed before it is inserted.
                    if (LocalizationManager.CurrentLanguage == "Brazil")
                    {
                        if (archetypeName.Contains("O "))
                        {
                            archetypeName = archetypeName.Replace("O ", "");
                        }
                        if (archetypeName.Contains("A "))
                        {
                            archetypeName = archetypeName.Replace("A ", "");
                        }
                    }

                    des = des.Replace("{1}", archetypeName);
                }
            }
            else
            {
                var achievementKey = condition.i2Key + "_ACHIEVEMENT_NAME";
                var descriptionKey = condition.i2Key + "_DESCRIPTION";

                name = condition.achievementName.StartsWith("COND_") // DO NOT LOCALIZE
                    ? TranslationUtil.GetTermTranslationSafe(condition.achievementName)
                    : TranslationUtil.GetTermTranslationSafe(achievementKey.ToUpper(), condition.achievementName);

                des = condition.description.StartsWith("COND_") // DO NOT LOCALIZE
                    ? TranslationUtil.GetTermTranslationSafe(condition.description)
                    : TranslationUtil.GetTermTranslationSafe(descriptionKey.ToUpper(), condition.description);

                // Only {0} is replaced here; other placeholders stay in the text.
                if (des.Contains("{0}"))
                {
                    des = des.Replace("{0}", condition.parameters.targetValue.ToString());
                }
            }
        }



    }

}
