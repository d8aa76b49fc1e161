/*
 * Keeps a TextMeshPro label showing the current floor as a localized string. HandleLoadLevel
 * rebuilds the text at Start, on the spawner's load-level event, on the language-change atom
 * event, and on an "EnterStartZone" MMGameEvent. The spawner subscription lasts from Awake to
 * OnDestroy. The game-event and language listeners last from OnEnable to OnDisable.
 */
using NORDEVEX;
using DuloGames.UI;
using I2.Loc;
using MoreMountains.Tools;
using TMPro;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class UILevelInfo : MonoBehaviour, MMEventListener<MMGameEvent>
    {
        [SerializeField]
        private TextMeshProUGUI txtLevel;
        [SerializeField]
        private VoidEvent OnLanguageChange;

        private ILevelSpawner _levelSpawner;

        private void Awake()
        {
            _levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            _levelSpawner.eventLoadLevel += HandleLoadLevel;
        }

        private void HandleLoadLevel()
        {
            int currentLevel = _levelSpawner.CurrentLevel;
            // The label must have a Localize component, because SetTerm is called on it below.
            Localize localize = txtLevel.GetComponent<Localize>();
            // A level of -1 shows the starting-area term. Other levels are shown counting from 1,
            // so CurrentLevel 0 puts "1" in place of "{0}".
            if (currentLevel == -1)
            {
                string translation2 = TranslationUtil.GetTermTranslationSafe("UI_HUD_Floor_Starting_Area");
                // The term goes on the Localize component, but the text is also set right away
                // from the translation.
                localize.SetTerm("UI_HUD_Floor_Starting_Area");
                txtLevel.text = translation2;
            }
            else
            {
                string translation = TranslationUtil.GetTermTranslationSafe("UI_HUD_Floor_Gameplay");
                localize.SetTerm("UI_HUD_Floor_Gameplay");

                string value = translation;
                // If the translation has no "{0}", the text is the translation left as it is.
                txtLevel.text = value.Replace("{0}", (currentLevel + 1).ToString());
            }
        }

        private void Start()
        {
            HandleLoadLevel();
        }

        private void OnDestroy()
        {
            _levelSpawner.eventLoadLevel -= HandleLoadLevel;
        }

        private void OnEnable()
        {
            this.MMEventStartListening<MMGameEvent>();
            OnLanguageChange.Register(HandleLoadLevel);
        }

        private void OnDisable()
        {
            this.MMEventStopListening<MMGameEvent>();
            OnLanguageChange.Unregister(HandleLoadLevel);
        }

        public void OnMMEvent(MMGameEvent gameEvent)
        {
            if (gameEvent.EventName == "EnterStartZone")
            {
                HandleLoadLevel();
            }
        }

    }
}
