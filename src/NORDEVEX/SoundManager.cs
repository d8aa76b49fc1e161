/*
 * Sound front end over EazySoundManager. On Awake it indexes the sound collection by GameSoundID
 * and restores the saved volume. It then plays UI and effect sounds by ID or by AudioBundle, with
 * throttled variants that skip a repeat of the same key within an interval, timed with unscaled
 * time. Controllable sounds return the library's audio ID so callers can stop or pause them. Those
 * played by GameSoundID are also remembered, so StopSound(GameSoundID) can stop them all.
 * StopMusic pauses the music that is playing, and ResumeMusic later resumes exactly those tracks.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Hellmade.Sound;
using UnityEngine;

namespace NORDEVEX
{
    public class SoundManager : MonoBehaviour, ISoundPlayer
    {
        /// <summary>
        /// Only the first instance to wake becomes Instance. Later ones still index their own
        /// collection but are not exposed here.
        /// </summary>
        public static SoundManager Instance { get; private set; }

        [SerializeField] private SoundCollection soundCollection;
        /// <summary>
        /// In seconds. It is shared by the ID-based throttles and by the AudioBundle overload that
        /// takes no interval.
        /// </summary>
        [SerializeField] private float throttleInterval = 0.08f;

        private readonly Dictionary<GameSoundID, GameSoundElement> _sounds = new Dictionary<GameSoundID, GameSoundElement>();
        private readonly Dictionary<GameSoundID, GameSoundVariantElements> _soundVariants = new Dictionary<GameSoundID, GameSoundVariantElements>();
        /// <summary>
        /// The UI and SFX throttles share one time map, so playing an ID as a UI sound also holds
        /// back an SFX play of that ID within the interval.
        /// </summary>
        private readonly Dictionary<GameSoundID, float> _lastPlayTimes = new Dictionary<GameSoundID, float>();
        private readonly Dictionary<AudioBundle, float> _lastBundlePlayTimes = new Dictionary<AudioBundle, float>();
        /// <summary>
        /// Audio IDs per GameSoundID for StopSound(GameSoundID). Only that method empties these
        /// lists.
        /// </summary>
        private readonly Dictionary<GameSoundID, List<int>> _controllableSounds = new Dictionary<GameSoundID, List<int>>();
        /// <summary>
        /// Music paused by StopMusic, waiting for ResumeMusicRoutine.
        /// </summary>
        private readonly List<Audio> _stoppedMusics = new List<Audio>();
        private Coroutine _resumeMusicRoutine;

        public float Volume
        {
            get => EazySoundManager.GlobalSoundsVolume;
            set
            {
                // One setter drives both the sounds volume and the UI sounds volume, and saves the
                // value at once under soundVol.
                EazySoundManager.GlobalSoundsVolume = value;
                EazySoundManager.GlobalUISoundsVolume = value;
                PlayerPrefs.SetFloat("soundVol", value);
                PlayerPrefs.Save();
            }
        }

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }

            if (soundCollection != null)
            {
                if (soundCollection.sounds != null)
                {
                    foreach (var sound in soundCollection.sounds)
                    {
                        // A later entry with the same ID overwrites an earlier one.
                        _sounds[sound.soundID] = sound;
                    }
                }

                if (soundCollection.soundVariants != null)
                {
                    foreach (var variant in soundCollection.soundVariants)
                    {
                        _soundVariants[variant.soundID] = variant;
                    }
                }
            }

            // Volume defaults to 1 when nothing was saved. Assigning through Volume also writes
            // the value back to PlayerPrefs.
            Volume = PlayerPrefs.HasKey("soundVol") ? PlayerPrefs.GetFloat("soundVol") : 1f;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// A variant entry wins over a single-clip entry of the same ID. Null when the ID has no clip.
        /// </summary>
        private AudioClip GetClip(GameSoundID soundID, out float volume)
        {
            volume = 1f;
            if (_soundVariants.TryGetValue(soundID, out var variant) && variant.clips != null && variant.clips.Count > 0)
            {
                volume = variant.volume;
                // The integer overload of Random.Range excludes the upper bound, so every index
                // from 0 to Count-1 can be picked.
                return variant.clips[Random.Range(0, variant.clips.Count)];
            }

            if (_sounds.TryGetValue(soundID, out var sound))
            {
                volume = sound.volume;
                // A single-clip entry may hold a null clip, which the callers treat as no sound.
                return sound.clip;
            }

            return null;
        }

        private static AudioClip GetClip(AudioBundle audioBundle)
        {
            if (audioBundle == null || audioBundle.audioClips == null || audioBundle.audioClips.Count == 0)
            {
                return null;
            }

            return audioBundle.audioClips[Random.Range(0, audioBundle.audioClips.Count)];
        }

        private static bool Throttle<T>(Dictionary<T, float> lastPlayTimes, T key, float interval)
        {
            var now = Time.unscaledTime;
            // A true result means skip. For example, a key played 0.05 s ago with an interval of
            // 0.08 is skipped. A skip doesn't refresh the time, so the window runs from the last
            // play that went through.
            if (lastPlayTimes.TryGetValue(key, out var lastTime) && now - lastTime < interval)
            {
                return true;
            }

            lastPlayTimes[key] = now;
            return false;
        }

        public AudioClip FindSoundClip(GameSoundID soundID)
        {
            return GetClip(soundID, out _);
        }

        public void PlayUISound(GameSoundID soundID)
        {
            var clip = GetClip(soundID, out var volume);
            if (clip == null)
            {
                return;
            }

            EazySoundManager.PlayUISound(clip, volume);
        }

        public void PlayThrottledUISound(GameSoundID soundID)
        {
            if (Throttle(_lastPlayTimes, soundID, throttleInterval))
            {
                return;
            }

            PlayUISound(soundID);
        }

        public void PlaySFXSound(GameSoundID soundID)
        {
            var clip = GetClip(soundID, out var volume);
            if (clip == null)
            {
                return;
            }

            EazySoundManager.PlaySound(clip, volume);
        }

        public void PlayThrottledSFXSound(GameSoundID soundID)
        {
            if (Throttle(_lastPlayTimes, soundID, throttleInterval))
            {
                return;
            }

            PlaySFXSound(soundID);
        }

        public void PlayThrottledSFXSound(AudioBundle audioBundle)
        {
            PlayThrottledSFXSound(audioBundle, throttleInterval);
        }

        public void PlayThrottledSFXSound(AudioBundle audioBundle, float interval)
        {
            var clip = GetClip(audioBundle);
            // A bundle with no clips returns before its time is recorded, so it doesn't start a
            // throttle window.
            if (clip == null || Throttle(_lastBundlePlayTimes, audioBundle, interval))
            {
                return;
            }

            EazySoundManager.PlaySound(clip, audioBundle.volume);
        }

        public int PlayControllableSFXSound(GameSoundID sfxElevatorUp, bool loop, float fadeIn, float fadeOut)
        {
            var clip = GetClip(sfxElevatorUp, out var volume);
            if (clip == null)
            {
                // -1 tells the caller that nothing was played.
                return -1;
            }

            var audioID = PlayControllable(clip, volume, loop, fadeIn, fadeOut);
            if (!_controllableSounds.TryGetValue(sfxElevatorUp, out var audioIDs))
            {
                // A list is created for an ID on first use and reused afterwards.
                _controllableSounds[sfxElevatorUp] = audioIDs = new List<int>();
            }

            audioIDs.Add(audioID);
            return audioID;
        }

        public int PlayControllableSfxSoundAudioBundle(AudioBundle audioBundle, bool loop, float fadeIn, float fadeOut)
        {
            var clip = GetClip(audioBundle);
            if (clip == null)
            {
                return -1;
            }

            // Bundle sounds are not added to _controllableSounds, so only the returned ID can stop
            // them.
            return PlayControllable(clip, audioBundle.volume, loop, fadeIn, fadeOut);
        }

        private static int PlayControllable(AudioClip clip, float volume, bool loop, float fadeIn, float fadeOut)
        {
            // Plays with the requested loop flag, then sets fades on the returned Audio when the
            // library has one.
            var audioID = EazySoundManager.PlaySound(clip, volume, loop, null);
            var audio = EazySoundManager.GetSoundAudio(audioID);
            if (audio != null)
            {
                audio.FadeInSeconds = fadeIn;
                audio.FadeOutSeconds = fadeOut;
            }

            return audioID;
        }

        public void StopSound(int audioID)
        {
            var audio = EazySoundManager.GetAudio(audioID);
            if (audio != null)
            {
                audio.Stop();
            }
        }

        public void StopSound(GameSoundID soundID)
        {
            if (!_controllableSounds.TryGetValue(soundID, out var audioIDs))
            {
                return;
            }

            foreach (var audioID in audioIDs)
            {
                StopSound(audioID);
            }

            // The IDs are cleared, so a repeated call does nothing until new sounds are
            // registered.
            audioIDs.Clear();
        }

        public void PauseSound(int audioID, bool isUnpause)
        {
            var audio = EazySoundManager.GetAudio(audioID);
            if (audio == null)
            {
                return;
            }

            if (isUnpause)
            {
                audio.Resume();
            }
            else
            {
                audio.Pause();
            }
        }

        /// <summary>
        /// Pauses the playing music; ResumeMusic picks it up where it stopped.
        /// </summary>
        public void StopMusic()
        {
            // A pending resume is cancelled so it can't restart music right after this pause.
            if (_resumeMusicRoutine != null)
            {
                StopCoroutine(_resumeMusicRoutine);
                _resumeMusicRoutine = null;
            }

            // Only music that is playing and not already paused is collected, so music paused
            // elsewhere is left alone by ResumeMusic.
            foreach (var audio in EazySoundManager.ActiveAudio.Where(a => a.Type == Audio.AudioType.Music && a.IsPlaying && !a.Paused))
            {
                audio.Pause();
                // Tracks are appended, so several StopMusic calls before a resume add up in one
                // list.
                _stoppedMusics.Add(audio);
            }
        }

        public void ResumeMusic(float delay)
        {
            if (_resumeMusicRoutine != null)
            {
                // A newer resume replaces a pending one and starts its delay over.
                StopCoroutine(_resumeMusicRoutine);
            }

            _resumeMusicRoutine = StartCoroutine(ResumeMusicRoutine(delay));
        }

        private IEnumerator ResumeMusicRoutine(float delay)
        {
            if (delay > 0f)
            {
                // A realtime wait, so the delay still elapses when timeScale is 0.
                yield return new WaitForSecondsRealtime(delay);
            }

            foreach (var audio in _stoppedMusics)
            {
                audio.Resume();
            }

            // Cleared after resuming so the same tracks are not resumed twice.
            _stoppedMusics.Clear();
            _resumeMusicRoutine = null;
        }
    }
}
