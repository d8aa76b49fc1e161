using System.Linq;
using NORDEVEX.Collector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    /// <summary>
    /// One progress row of the quest panel: the condition's name, its progress as "current/max"
    /// with a fill bar, and a mark once it is met.
    /// </summary>
    public class UIProgressQuest : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI textName;
        [SerializeField] private TextMeshProUGUI textProgress;
        [SerializeField] private Image fillProgress;
        [SerializeField] private GameObject completedMark;

        /// <summary>
        /// The row's height; UIInforQuest grows its panel by it for each extra row.
        /// </summary>
        public float OffsetHeight => GetComponent<RectTransform>().rect.height;

        /// <summary>
        /// areSubConditionsValid: data is a combined condition whose one counted child drives the
        /// row, so the child's name and progress are shown. isAlltimeCondition: an all-time
        /// requirement (a run with some character) that is only met or not, so no numbers.
        /// </summary>
        public void BuildContent(ConditionData data, bool areSubConditionsValid, bool isAlltimeCondition)
        {
            var source = data;
            if (areSubConditionsValid && data.childrenConditionData != null)
            {
                source = data.childrenConditionData.FirstOrDefault(x => x.condition.eventType != CollectorEventType.ANY_KILL_COMBO) ?? data;
            }

            UIInforQuest.Resolve(source.condition, out var name, out _);
            if (textName)
            {
                textName.text = name;
            }

            int max = Mathf.Max(1, source.condition.MaxProgress);
            int current = source.isUnlocked ? max : Mathf.Clamp(source.progress, 0, max);
            bool completed = current >= max;

            if (textProgress)
            {
                textProgress.gameObject.SetActive(!isAlltimeCondition);
                textProgress.text = $"{current}/{max}";
            }

            if (fillProgress)
            {
                fillProgress.fillAmount = (float)current / max;
            }

            if (completedMark)
            {
                completedMark.SetActive(completed);
            }
        }
    }
}
