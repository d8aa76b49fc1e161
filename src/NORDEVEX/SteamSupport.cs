/*
 * Adjusts a UI element for Steam Deck, or when the game config's test flag is on. It can scale the
 * RectTransform uniformly and set the listed TextMeshPro texts to a fixed font size. UpdateObject
 * runs once at Start and is public; it resolves its own dependencies if Awake has not run yet.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class SteamSupport : MonoBehaviour
    {
        [Header("Steam Support Information")] [SerializeField]
        private bool isScaleObject;

        [SerializeField] private float scale;

        [SerializeField] private bool isUpdateSizeText;

        /// <summary>
        /// Each entry pairs a font size with the texts that receive it; entries whose text list is
        /// null are skipped.
        /// </summary>
        [SerializeField] private List<SteamSupportFontSize> _steamSupportFontSizes;

        private RectTransform _rectTransform;
        private IGameStateProvider _gameStateProvider;

        void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
        }

        private void Start()
        {
            UpdateObject();
        }

        public void UpdateObject()
        {
            if (_rectTransform == null)
            {
                _rectTransform = GetComponent<RectTransform>();
            }

            if (_gameStateProvider == null)
            {
                _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            }

            // Off that device and without the test flag nothing changes, and no values are
            // restored if the condition later turns false.
            if (_gameStateProvider.GameConfig.isTestSteamDeck || SteamAchievement.IsSteamDeck())
            {
                if (isScaleObject)
                {
                    // The same value goes to all three axes, so a scale of 0 collapses the
                    // element.
                    _rectTransform.localScale = new Vector3(scale, scale, scale);
                }

                if (isUpdateSizeText)
                {
                    if (_steamSupportFontSizes != null)
                    {
                        foreach (var e in _steamSupportFontSizes)
                        {
                            if (e.texts != null)
                            {
                                if (e.texts.Count >= 0)
                                {
                                    foreach (var txt in e.texts)
                                    {
                                        txt.fontSize = e.fontSize;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    
}
