/*
 * Runs the description tooltip for a list of stat entries that callers register with AddStatValue.
 * ShowDes records the stat and its y position, then shows the tooltip at once or after m_Delay;
 * HideDes cancels a pending show and hides the tooltip. UpdateCurrentStat moves the selection by
 * index, fading the chosen entry in and the rest out. HighlightItemModifiedStats fades in entries
 * whose power-up ID matches, unless the panel is in move mode. Two events let other panels show or
 * hide class perk information.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.UI
{
    public class UIDescriptionStatManager : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("How long of a delay to expect before showing the tooltip.")]
        [Range(0f, 10f)] private float m_Delay = 0.5f;

        [SerializeField] private UIDescriptionStat _descriptionStat;
        
        [Header("Tween")] 
        [SerializeField] private float duration = 0.2f;

        /// <summary>
        /// Order matters: the indexes used by UpdateCurrentStat and by the highlight list are
        /// positions in this list.
        /// </summary>
        private List<StatValue> _statValues = new List<StatValue>();

        public List<StatValue> StatValues => _statValues;

        public float Duration => duration;
        /// <summary>
        /// Positions in _statValues, so they refer to the same entries only while that list is
        /// unchanged.
        /// </summary>
        private List<int> _highlightedItemModifiedStatIndexes = new List<int>();

        private bool _isTooltipShown;
        private float currentPosY;
        private StatValue currentStat;
        private int currentIndex;
        private bool isMoveStatPanel;
        private bool entered;

        private bool isRegionInforPerk;
        
        public event Action OnShowCharacterClassInforPerk;
        public event Action OnHideCharacterClassInforPerk;
        
        public bool Entered
        {
            get => entered;
            set => entered = value;
        }

        public int CurrentIndex
        {
            get => currentIndex;
            set => currentIndex = value;
        }

        public bool IsMoveStatPanel
        {
            get => isMoveStatPanel;
            // Switching into move mode fades out the item-modified highlights first. While move
            // mode is on, HighlightItemModifiedStats does nothing.
            set {
                if (isMoveStatPanel == value)
                {
                    return;
                }

                if (value)
                {
                    ClearItemModifiedStatsHighlight();
                }
                
                isMoveStatPanel = value;
            }
        }
        
        public bool IsRegionInforPerk
        {
            get => isRegionInforPerk;
            set => isRegionInforPerk = value;
        }

        private void Start()
        {
            _descriptionStat.Hide();
        }

        public void ShowDes(StatValue statValue, float posY)
        {
            // Stored before the delay so the coroutine shows whichever stat was requested last.
            currentPosY = posY;
            currentStat = statValue;
            
            if (m_Delay > 0f)
           {
              // Started by name so that HideDes can stop it with the same string.
              this.StartCoroutine("DelayedShow");
              return;
           }
           
            this.InternalShowDescriptionStat();
        }

        public void HideDes()
        {
            this.StopCoroutine("DelayedShow");
            
            if (_isTooltipShown)
            {
                _isTooltipShown = false;
                OnDescriptionStat(false);
            }
        }

        private void InternalShowDescriptionStat()
        {
            // Keeps a repeated show from calling Show again while the tooltip is up. HideDes
            // clears the flag.
            if (_isTooltipShown)
            {
                return;
            }
            
            _isTooltipShown = true;
           OnDescriptionStat(true);
        }

        
        private void OnDescriptionStat(bool show)
        {
            if (show)
            {
                _descriptionStat.Show(currentStat, currentPosY);
            }
            else
            {
                _descriptionStat.Hide();
            }
        }
    
        // Shows the tooltip after a delay.
        private IEnumerator DelayedShow()
        {
            yield return new WaitForSeconds(m_Delay);  
            
            this.InternalShowDescriptionStat();
        }
        
        public void AddStatValue(StatValue statValue)
        {
            _statValues.Add(statValue);
        }

        public void CleanStatValues()
        {
            _statValues.Clear();
        }

        public void UpdateCurrentStat(int nextIndex)
        {
            // Hiding first cancels any delayed show for the previous stat before the new one
            // starts.
            HideDes();

            for (int i=0; i < _statValues.Count; i++)
            {
                // An index outside the list fades every entry out, shows nothing and leaves
                // currentIndex unchanged.
                if (i == nextIndex)
                {
                    currentIndex = i;
                    var rect = _statValues[i].GetComponent<RectTransform>();
                    ShowDes(_statValues[i], rect.anchoredPosition.y);
                    _statValues[i].TweenFadeSelectable(1f);
                    
                    SoundManager.Instance.PlayUISound(GameSoundID.StatPanel_Button_Hover);
                }
                else
                {
                    _statValues[i].TweenFadeSelectable(0f);
                }
            }
        }

        public void ClearItemModifiedStatsHighlight()
        {
            foreach (var index in _highlightedItemModifiedStatIndexes)
            {
                _statValues[index].TweenFadeSelectable(0f);
            }
            
            _highlightedItemModifiedStatIndexes.Clear();
        }
        
        public void HighlightItemModifiedStats(List<PowerUpStatID> modifiedPowerUps)
        {
            if (isMoveStatPanel)
            {
                return;
            }
            
            _highlightedItemModifiedStatIndexes.Clear();
            
            // Each entry matching any ID is faded in and recorded. An entry matched by two IDs is
            // recorded twice, and ClearItemModifiedStatsHighlight just fades it twice.
            foreach (var powerUpID in modifiedPowerUps)
            {
                for (int i = 0; i < _statValues.Count; i++)
                {
                    if (_statValues[i].PowerUpStatID == powerUpID)
                    {
                        _statValues[i].TweenFadeSelectable(1f);
                        _highlightedItemModifiedStatIndexes.Add(i);
                    }
                }
            }
        }

        public void OutStatPanel()
        {
            // Writes the field directly, which bypasses the setter's highlight clear. Every entry
            // is faded out below anyway.
            isMoveStatPanel = false;
            
            HideDes();
            EmitHideCharacterClassInforPerk();

            for (int i = 0; i < _statValues.Count; i++)
            {
                _statValues[i].TweenFadeSelectable(0f);
            }
        }

        public void EmitOnShowCharacterClassInforPerk()
        {
            OnShowCharacterClassInforPerk?.Invoke();
        }
        
        public void EmitHideCharacterClassInforPerk()
        {
            OnHideCharacterClassInforPerk?.Invoke();
        }
    }


}
