/*
 * Plays background music through EazySoundManager. A random clip from musics is played, its audio
 * ID is kept, and Update starts another clip when that audio is gone or has stopped with no
 * source. UpdateMusics swaps in a single clip with its own volume, now or after a delay, and
 * StopMusics halts playback and turns off the automatic restart. The Volume property sets the
 * global music volume and stores it in PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using Hellmade.Sound;
using UnityEngine;

namespace NORDEVEX
{
    public class MusicManager : MonoBehaviour
    {
        /// <summary>
        /// Set only by the first Awake; later instances leave it unchanged.
        /// </summary>
        public static MusicManager Instance { get; private set; }

        [SerializeField] private float fadeDuration = 1;
        [SerializeField] private float fadeOutDuration = 2;
        [SerializeField] private int priority = 10;
        /// <summary>
        /// Multiplied by the clip's own volume from clipSettings when a clip is played.
        /// </summary>
        public float volume = 0.8f;
        /// <summary>
        /// Controls whether Update restarts music; it is turned off when the list is empty, while a
        /// delayed clip is waiting and by StopMusics.
        /// </summary>
        public bool enablePlay = true;

        [SerializeField] private List<AudioClip> musics;
        [SerializeField] private bool selectTrackAtStart;
        [SerializeField] private List<AudioClip> gameTracks;

        private int currentMusicID;

        public float Volume
        {
            get => EazySoundManager.GlobalMusicVolume;
            set
            {
                EazySoundManager.GlobalMusicVolume = value;
                PlayerPrefs.SetFloat("musicVol", value);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Per-clip volume factors; a clip without an entry plays at 1.
        /// </summary>
        private Dictionary<AudioClip, PlaySettings> clipSettings = new Dictionary<AudioClip, PlaySettings>();

        public struct PlaySettings
        {
            public float volume; 
        }

        public void SetMusics(List<AudioClip> clips)
        {
            musics.Clear();
            musics.AddRange(clips);
           
        }
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }

            // Uses the stored volume, or 1 the first time. Either way the setter writes the key
            // back.
            if (PlayerPrefs.HasKey("musicVol"))
            {
                float d = PlayerPrefs.GetFloat("musicVol");
                Volume = d;
            }
            else Volume = 1f;
            Debug.Log("IgnoreDuplicateMusic SETTING: " + EazySoundManager.IgnoreDuplicateMusic);
        }

        private void Start()
        {
            // Replaces the list with one random game track before the first clip is played.
            if (selectTrackAtStart)
            {
                var rngTrack = gameTracks.Pick<AudioClip>();
                var trackList = new List<AudioClip>();
                trackList.Add(rngTrack);
                SetMusics(trackList);
            }

            if (enablePlay)
            {
                PlayRandomClip();
            }
        }

        private void PlayRandomClip()
        {
            // With nothing to play, auto-play is turned off so Update does not try again every
            // frame.
            if (musics.Count == 0)
            {
                enablePlay = false;
                return;
            }
            var musicClip = RGUtility.Pick(musics);
            if (musicClip == null)
            {
                return;
            }
            float soundVolume = 1f;
            if (clipSettings.ContainsKey(musicClip))
            {
                soundVolume = clipSettings[musicClip].volume;
            }
            // Example: volume 0.8 and a clip setting of 0.5 play at 0.4.
            currentMusicID = EazySoundManager.PlayMusic(musicClip, volume * soundVolume, false, false, fadeDuration, fadeOutDuration);
            var audio = EazySoundManager.GetAudio(currentMusicID);
            if (audio != null)
            {
                audio.Priority = priority;
            }
            Debug.Log("Play AUDIO ID " + currentMusicID);
        }

        /// <summary>
        /// The volume parameter hides the field; it is stored as the clip's setting and later
        /// multiplied by the field.
        /// </summary>
        public void UpdateMusics(AudioClip clip, float volume, float playDelay, float fadeIn, float fadeOut)
        {
            fadeDuration = fadeIn;
            fadeOutDuration = fadeOut;
            var audio = EazySoundManager.GetAudio(currentMusicID);
            if (audio != null)
            {
                audio.Stop();
            }

            musics.Clear();
            musics.Add(clip);
            clipSettings[clip] = new MusicManager.PlaySettings
            {
                volume = volume
            };
            if (_delayedRoutine != null)
            {
                StopCoroutine(_delayedRoutine);
                _delayedRoutine = null;
            }
            // During the delay, enablePlay stays false so Update cannot start the new clip early.
            if (playDelay > 0)
            {
                enablePlay = false;
                // An earlier delayed routine was stopped above; the field keeps only the newest
                // one.
                _delayedRoutine = StartCoroutine(DelayedPlayRandomClip(playDelay));
            }
            else
            {
                enablePlay = true;
                PlayRandomClip();
            }
        }

        public void StopMusics()
        {
            var audio = EazySoundManager.GetAudio(currentMusicID);
            if (audio != null)
            {
                audio.Stop();
            }
            musics.Clear();
            enablePlay = false;
            if (_delayedRoutine != null)
            {
                StopCoroutine(_delayedRoutine);
                _delayedRoutine = null;
            }
        }

        private Coroutine _delayedRoutine;
        private IEnumerator DelayedPlayRandomClip(float delay)
        {
            yield return new WaitForSeconds(delay);
            enablePlay = true;
            PlayRandomClip();
        }

        private void Update()
        {
            if (!enablePlay)
            {
                return;
            }
            var audio = EazySoundManager.GetAudio(currentMusicID);
            if (audio == null)
            {
                PlayRandomClip();
            }
            else
            {
                // Moves to the next track only when the audio is not playing and has no source
                // left.
                if (audio.IsPlaying == false && audio.AudioSource == null)
                {
                    Debug.Log("AUDIO ID " + currentMusicID + " Is stopped. Play next track");
                    PlayRandomClip();
                }
            }
        }
    }
}
