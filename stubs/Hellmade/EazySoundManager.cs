// Stand-in for Hellmade.Sound.EazySoundManager (Eazy Sound Manager): plays clips on AudioSource stand-ins of a "EazySoundManager"
// GameObject, one music at a time, with global volumes; no sound is heard. What plays: GetAudio(id), or (stand-in only) ActiveAudio.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Hellmade.Sound
{
    public class EazySoundManager : MonoBehaviour
    {
        static EazySoundManager instance;
        static readonly Dictionary<int, Audio> musicAudio = new Dictionary<int, Audio>(), soundsAudio = new Dictionary<int, Audio>(),
            uiSoundsAudio = new Dictionary<int, Audio>(), audioPool = new Dictionary<int, Audio>();

        static EazySoundManager()
        {
            // Eazy Sound Manager has no such reset. Here, every hook in Host.ResetHooks clears the
            // instance, all four dictionaries, the ID counter, the global volumes and the
            // duplicate flags, so IDs start from 0 again.
            Host.ResetHooks.Add(() =>
            {
                instance = null;
                musicAudio.Clear(); soundsAudio.Clear(); uiSoundsAudio.Clear(); audioPool.Clear();
                Audio.ResetCounter();
                GlobalVolume = GlobalMusicVolume = GlobalSoundsVolume = GlobalUISoundsVolume = 1f;
                IgnoreDuplicateMusic = IgnoreDuplicateSounds = IgnoreDuplicateUISounds = false;
            });
        }

        public static float GlobalVolume { get; set; } = 1f;
        public static float GlobalMusicVolume { get; set; } = 1f;
        public static float GlobalSoundsVolume { get; set; } = 1f;
        public static float GlobalUISoundsVolume { get; set; } = 1f;
        public static bool IgnoreDuplicateMusic { get; set; }
        public static bool IgnoreDuplicateSounds { get; set; }
        public static bool IgnoreDuplicateUISounds { get; set; }

        // Stand-in only: every audio that is playing, paused or fading out.
        public static IEnumerable<Audio> ActiveAudio => musicAudio.Values.Concat(soundsAudio.Values).Concat(uiSoundsAudio.Values).ToList();

        internal static EazySoundManager Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("EazySoundManager");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<EazySoundManager>();
                }
                return instance;
            }
        }

        /// <summary>
        /// The update here only ticks and pools audio. Nothing removes audio whose Persist is false
        /// when a scene loads, as Eazy Sound Manager does.
        /// </summary>
        void Update()
        {
            UpdateAll(musicAudio);
            UpdateAll(soundsAudio);
            UpdateAll(uiSoundsAudio);
        }

        // A finished audio loses its source and moves to the pool, where GetAudio still finds it.
        static void UpdateAll(Dictionary<int, Audio> audioDict)
        {
            foreach (var key in audioDict.Keys.ToList())
            {
                var audio = audioDict[key];
                audio.Update();
                if (audio.IsPlaying || audio.Paused) continue;
                audio.ReleaseSource();
                audioPool[key] = audio;
                audio.Pooled = true;
                audioDict.Remove(key);
            }
        }

        static Dictionary<int, Audio> Dict(Audio.AudioType type) =>
            type == Audio.AudioType.Music ? musicAudio : type == Audio.AudioType.Sound ? soundsAudio : uiSoundsAudio;

        internal static bool RestoreAudioFromPool(Audio.AudioType type, int audioID)
        {
            if (!audioPool.TryGetValue(audioID, out var audio) || audio.Type != type) return false;
            Dict(type)[audioID] = audio;
            audio.Pooled = false;
            audioPool.Remove(audioID);
            return true;
        }

        static int Prepare(Audio.AudioType type, AudioClip clip, float volume, bool loop, bool persist, float fadeIn, float fadeOut, Transform source, bool ignoreDuplicate)
        {
            if (clip == null) Debug.LogError("[Eazy Sound Manager] The audio clip is null");
            if (ignoreDuplicate)
            {
                var duplicate = Dict(type).Values.Concat(audioPool.Values).FirstOrDefault(a => a.Type == type && a.Clip == clip);
                if (duplicate != null) return duplicate.AudioID;
            }
            var audio = new Audio(type, clip, loop, persist, volume, fadeIn, fadeOut, source);
            Dict(type)[audio.AudioID] = audio;
            return audio.AudioID;
        }

        // ---- music: a new track stops the others, fading them out over their own (or the given) fade-out time
        public static int PlayMusic(AudioClip clip) => PlayMusic(clip, 1f, false, false, 1f, 1f, -1f, null);
        public static int PlayMusic(AudioClip clip, float volume) => PlayMusic(clip, volume, false, false, 1f, 1f, -1f, null);
        public static int PlayMusic(AudioClip clip, float volume, bool loop, bool persist) => PlayMusic(clip, volume, loop, persist, 1f, 1f, -1f, null);
        public static int PlayMusic(AudioClip clip, float volume, bool loop, bool persist, float fadeInSeconds, float fadeOutSeconds) =>
            PlayMusic(clip, volume, loop, persist, fadeInSeconds, fadeOutSeconds, -1f, null);
        public static int PlayMusic(AudioClip clip, float volume, bool loop, bool persist, float fadeInSeconds, float fadeOutSeconds,
            float currentMusicfadeOutSeconds, Transform sourceTransform)
        {
            int id = Prepare(Audio.AudioType.Music, clip, volume, loop, persist, fadeInSeconds, fadeOutSeconds, sourceTransform, IgnoreDuplicateMusic);
            foreach (var other in musicAudio.Values)
                if (other.AudioID != id) StopWithFade(other, currentMusicfadeOutSeconds);
            var audio = GetMusicAudio(id);
            if (!audio.IsPlaying || audio.Stopping) audio.Play();
            return id;
        }

        // ---- sounds and UI sounds
        public static int PlaySound(AudioClip clip) => PlaySound(clip, 1f, false, null);
        public static int PlaySound(AudioClip clip, float volume) => PlaySound(clip, volume, false, null);
        public static int PlaySound(AudioClip clip, bool loop) => PlaySound(clip, 1f, loop, null);
        public static int PlaySound(AudioClip clip, float volume, bool loop, Transform sourceTransform)
        {
            int id = Prepare(Audio.AudioType.Sound, clip, volume, loop, false, 0f, 0f, sourceTransform, IgnoreDuplicateSounds);
            GetSoundAudio(id).Play();
            return id;
        }

        public static int PlayUISound(AudioClip clip) => PlayUISound(clip, 1f);
        public static int PlayUISound(AudioClip clip, float volume)
        {
            int id = Prepare(Audio.AudioType.UISound, clip, volume, false, false, 0f, 0f, null, IgnoreDuplicateUISounds);
            GetUISoundAudio(id).Play();
            return id;
        }

        // ---- lookup: an audio that finished is still found (from the pool), with no AudioSource and IsPlaying false
        public static Audio GetAudio(int audioID) => GetMusicAudio(audioID) ?? GetSoundAudio(audioID) ?? GetUISoundAudio(audioID);
        public static Audio GetMusicAudio(int audioID) => Get(Audio.AudioType.Music, audioID);
        public static Audio GetSoundAudio(int audioID) => Get(Audio.AudioType.Sound, audioID);
        public static Audio GetUISoundAudio(int audioID) => Get(Audio.AudioType.UISound, audioID);

        static Audio Get(Audio.AudioType type, int audioID) =>
            Dict(type).TryGetValue(audioID, out var audio) || audioPool.TryGetValue(audioID, out audio) && audio.Type == type ? audio : null;

        // ---- stopping
        public static void StopAll() => StopAll(-1f);
        public static void StopAll(float musicFadeOutSeconds)
        {
            StopAllMusic(musicFadeOutSeconds);
            StopAllSounds();
            StopAllUISounds();
        }
        public static void StopAllMusic() => StopAllMusic(-1f);
        public static void StopAllMusic(float fadeOutSeconds) { foreach (var a in musicAudio.Values) StopWithFade(a, fadeOutSeconds); }
        public static void StopAllSounds() { foreach (var a in soundsAudio.Values) a.Stop(); }
        public static void StopAllUISounds() { foreach (var a in uiSoundsAudio.Values) a.Stop(); }

        static void StopWithFade(Audio audio, float fadeOutSeconds)
        {
            if (fadeOutSeconds > 0f) audio.FadeOutSeconds = fadeOutSeconds;
            audio.Stop();
        }
    }
}
