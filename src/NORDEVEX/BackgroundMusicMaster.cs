/*
 * Switches background music in response to game events. A run start picks a random gameplay clip
 * and keeps it for the whole run, and later floors reuse that same clip. The start zone and main
 * menu events each pick a random clip from their own bundles. Entering the main menu state stops
 * all music, and all playback and fading goes through the MusicManager on the same object.
 */
using NORDEVEX.FSM;
using MoreMountains.Tools;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace NORDEVEX
{

    [RequireComponent(typeof(MusicManager))]
    public class BackgroundMusicMaster : MonoBehaviour, MMEventListener<MMGameEvent>
    {

        [Header("Playlist")] 
        [SerializeField] private AudioBundle startAreaBGM;
        /// <summary>
        /// This bundle's volume is passed for every event below, including the start area and main
        /// menu clips.
        /// </summary>
        [SerializeField] private MusicClipBundle gameplayBGM;
        [SerializeField] private AudioBundle mainMenuBGM;
        [SerializeField] protected float defaultFadeDuration = 2f;

        private MusicManager _musicManager;
        /// <summary>
        /// Set only on StartRun and reused by NextFloor, so every floor of one run plays the same
        /// track with its own fade-in and fade-out times.
        /// </summary>
        private MusicClip _currentRunBattleClip;
        private URandom rand;

        private void Awake()
        {
            _musicManager = GetComponent<MusicManager>();
            rand = URandom.CreateSeeded();
        }

        private void OnEnable()
        {
            this.MMEventStartListening();
            // The handler is subscribed here and removed in OnDisable, so repeated enable cycles
            // never stack duplicate handlers.
            GameStateMachine.Instance.onStateEnter += HandleStateEnter;
        }

        private void OnDisable()
        {
            this.MMEventStopListening();
            // The state machine instance can already be gone when this component is disabled, so
            // the unsubscribe is skipped in that case.
            if (GameStateMachine.Instance != null)
            {
                GameStateMachine.Instance.onStateEnter -= HandleStateEnter;
            }
        }

        private void HandleStateEnter(StateID stateID)
        {
            if (stateID == StateID.MAIN_MENU)
            {
                _musicManager.StopMusics();
            }
        }

        public void OnMMEvent(MMGameEvent gameEvent)
        {
            Debug.Log("BackgroundmusicMaster event " + gameEvent.EventName);
            
            // Event names are matched as exact strings; the names are distinct, so at most one
            // branch runs per event.
            if (gameEvent.EventName == "StartRun")
            {
                _currentRunBattleClip = gameplayBGM.Pick(rand);
                _musicManager.UpdateMusics(_currentRunBattleClip.clip, gameplayBGM.volume, 2f, _currentRunBattleClip.fadeIn, _currentRunBattleClip.fadeOut);
            }

            if (gameEvent.EventName == "NextFloor")
            {
                // Same clip and fades as StartRun, but with 0 instead of 2 as the third argument.
                _musicManager.UpdateMusics(_currentRunBattleClip.clip, gameplayBGM.volume, 0f, _currentRunBattleClip.fadeIn, _currentRunBattleClip.fadeOut);
            }

            if (gameEvent.EventName == "EnterStartZone")
            {
                _musicManager.UpdateMusics(startAreaBGM.audioClips.Pick(), gameplayBGM.volume, 0, defaultFadeDuration, defaultFadeDuration);
            }
            
            if (gameEvent.EventName == "MainMenu")
            {
                _musicManager.UpdateMusics(mainMenuBGM.audioClips.Pick(), gameplayBGM.volume, 0, defaultFadeDuration, defaultFadeDuration);

            }
        }
    }
}
