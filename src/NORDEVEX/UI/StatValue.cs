/*
 * One row of a stat panel that shows a stat's translated name and its value, and takes part in the
 * hover highlighting run by a UIDescriptionStatManager. Setup must come first, since it stores the
 * stat, the manager and the first value and clears the selection frame. Entering the row tells the
 * manager which row is current by its index in the manager's list. Leaving it asks the manager to
 * hide the description and fades the frame out. DOTween runs the fade and flicker tweens with
 * SetUpdate(true), and each new tween kills the previous one.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    /// <summary>
    /// One row of a stat panel: the stat's name and value, a selection frame that fades in while
    /// the row is hovered or highlighted, and a flicker when the stat changes.
    /// </summary>
    public class StatValue : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private TextMeshProUGUI txtName;
        [SerializeField] private TextMeshProUGUI txtValue;
        [SerializeField] private Image imgSelectable;
        /// <summary>
        /// Serves as the frame's fade time when there is no manager, and always as the length of
        /// each flicker half-cycle.
        /// </summary>
        [SerializeField] private float fadeDuration = 0.2f;
        [SerializeField] private int flickerLoops = 3;

        private StructStatValue _stat;
        private object _value;
        private UIDescriptionStatManager _descriptionManager;
        private Tween _fadeTween;
        private Tween _flickerTween;

        public string _ID => _stat.key;
        public object Value => _value;
        public bool HasOneDescription => _stat.haveOneDescription;
        public PowerUpStatID PowerUpStatID => _stat.statID;

        public void Setup(StructStatValue stat, object value, UIDescriptionStatManager descriptionManager)
        {
            _stat = stat;
            _descriptionManager = descriptionManager;
            // A stat name without a translation key is shown as it is.
            txtName.text = TranslationUtil.HasI2Key(stat.name) ? TranslationUtil.GetTermTranslationSafe(stat.name) : stat.name;
            SetValue(value);
            SetSelectableAlpha(0f);
        }

        public void SetValue(object value)
        {
            _value = value;
            // Floats are rounded to whole numbers for display, so 12.6 shows as 13; other values
            // use Convert.ToString.
            txtValue.text = value is float f ? Mathf.RoundToInt(f).ToString() : Convert.ToString(value);
        }

        public int ObjectToInt(object value)
        {
            if (value is string s)
            {
                // Strings are parsed with the invariant culture, so "3.7" becomes 4 in any locale;
                // a string that cannot be parsed gives 0.
                return float.TryParse(s, System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out var parsed) ? Mathf.RoundToInt(parsed) : 0;
            }

            // Null gives 0; other values go through Convert.ToSingle and are rounded, so a value
            // that cannot be converted throws.
            return value == null ? 0 : Mathf.RoundToInt(Convert.ToSingle(value));
        }

        public void TweenFadeSelectable(float alpha)
        {
            if (imgSelectable == null) return;
            // The running fade is killed so two fades don't pull the alpha toward different
            // targets.
            _fadeTween?.Kill();
            // The manager's duration takes priority, so all rows under one manager fade at the
            // same speed.
            var duration = _descriptionManager != null ? _descriptionManager.Duration : fadeDuration;
            _fadeTween = imgSelectable.DOFade(alpha, duration).SetUpdate(true);
        }

        public void Flicker()
        {
            _flickerTween?.Kill();
            var color = txtValue.color;
            // Alpha is set to full first, so every flicker starts visible even if an earlier one
            // was cut off halfway.
            color.a = 1f;
            txtValue.color = color;
            // Twice the loop count in yoyo mode ends back at full alpha; with 3 loops and 0.2s
            // that is 6 half-cycles, 1.2s in all.
            _flickerTween = txtValue.DOFade(0f, fadeDuration).SetLoops(flickerLoops * 2, LoopType.Yoyo).SetUpdate(true);
        }

        private void SetSelectableAlpha(float alpha)
        {
            if (imgSelectable == null) return;
            var color = imgSelectable.color;
            color.a = alpha;
            imgSelectable.color = color;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_descriptionManager == null) return;
            _descriptionManager.IsMoveStatPanel = true;
            // IndexOf gives -1 when this row is not in the manager's list.
            _descriptionManager.UpdateCurrentStat(_descriptionManager.StatValues.IndexOf(this));
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_descriptionManager == null) return;
            _descriptionManager.HideDes();
            TweenFadeSelectable(0f);
        }

        private void OnDestroy()
        {
            // Running tweens are killed so they never touch this row's components after
            // destruction.
            _fadeTween?.Kill();
            _flickerTween?.Kill();
        }
    }
}
