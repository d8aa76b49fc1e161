// Stand-in for Hellmade.Sound.Audio (Eazy Sound Manager): one music, sound or UI sound with its volume fades, played on an AudioSource stand-in.
using UnityEngine;

namespace Hellmade.Sound
{
    public class Audio
    {
        public enum AudioType { Music, Sound, UISound }

        static int audioCounter;
        internal static void ResetCounter() => audioCounter = 0;

        float targetVolume, initTargetVolume, tempFadeSeconds = -1f, fadeInterpolater, onFadeStartVolume;

        public int AudioID { get; }
        public AudioType Type { get; }
        public bool IsPlaying { get; private set; }
        public bool Paused { get; private set; }
        public bool Stopping { get; private set; }
        public bool Activated { get; private set; }
        public bool Pooled { get; set; }
        public float Volume { get; private set; }
        public AudioSource AudioSource { get; private set; }
        public Transform SourceTransform { get; set; }
        public AudioClip Clip { get; set; }
        public bool Loop { get; set; }
        public int Priority { get; set; } = 128;
        public bool Persist { get; set; }
        public float FadeInSeconds { get; set; }
        public float FadeOutSeconds { get; set; }

        public Audio(AudioType audioType, AudioClip clip, bool loop, bool persist, float volume, float fadeInValue, float fadeOutValue, Transform sourceTransform)
        {
            AudioID = audioCounter++;
            Type = audioType;
            Clip = clip;
            Loop = loop;
            Persist = persist;
            targetVolume = initTargetVolume = volume;
            FadeInSeconds = fadeInValue;
            FadeOutSeconds = fadeOutValue;
            SourceTransform = sourceTransform;
        }

        public void Play() => Play(initTargetVolume);

        public void Play(float volume)
        {
            // A finished audio waits in the manager's pool; playing it again brings it back.
            if (Pooled && !EazySoundManager.RestoreAudioFromPool(Type, AudioID)) return;
            if (AudioSource == null)
            {
                var owner = SourceTransform != null ? SourceTransform.gameObject : EazySoundManager.Instance.gameObject;
                AudioSource = owner.AddComponent<AudioSource>();
            }
            // Only the clip and loop flag reach the AudioSource here, so Priority stays on the
            // Audio alone, unlike Eazy Sound Manager, which also sets it on the source.
            AudioSource.clip = Clip;
            AudioSource.loop = Loop;
            AudioSource.Play();
            IsPlaying = true;
            Paused = Stopping = false;
            fadeInterpolater = 0f;
            onFadeStartVolume = Volume;
            targetVolume = volume;
        }

        // Fades out over FadeOutSeconds, then stops.
        public void Stop()
        {
            fadeInterpolater = 0f;
            onFadeStartVolume = Volume;
            targetVolume = 0f;
            Stopping = true;
        }

        public void Pause()
        {
            AudioSource?.Pause();
            Paused = true;
        }

        public void UnPause() => Resume();

        public void Resume()
        {
            AudioSource?.UnPause();
            Paused = false;
        }

        public void SetVolume(float volume) => SetVolume(volume, volume > targetVolume ? FadeInSeconds : FadeOutSeconds);
        public void SetVolume(float volume, float fadeSeconds) => SetVolume(volume, fadeSeconds, Volume);
        public void SetVolume(float volume, float fadeSeconds, float startVolume)
        {
            targetVolume = Mathf.Clamp01(volume);
            fadeInterpolater = 0f;
            onFadeStartVolume = startVolume;
            tempFadeSeconds = fadeSeconds;
        }

        // Called by the manager every frame: moves the volume toward its target and follows the source's play state.
        internal void Update()
        {
            if (AudioSource == null) return;
            Activated = true;
            if (Volume != targetVolume)
            {
                fadeInterpolater += Time.unscaledDeltaTime;
                float fade = tempFadeSeconds != -1f ? tempFadeSeconds : Volume > targetVolume ? FadeOutSeconds : FadeInSeconds;
                Volume = fade > 0f ? Mathf.Lerp(onFadeStartVolume, targetVolume, fadeInterpolater / fade) : targetVolume;
            }
            else tempFadeSeconds = -1f;

            float global = Type == AudioType.Music ? EazySoundManager.GlobalMusicVolume
                : Type == AudioType.Sound ? EazySoundManager.GlobalSoundsVolume : EazySoundManager.GlobalUISoundsVolume;
            AudioSource.volume = Volume * global * EazySoundManager.GlobalVolume;

            if (Volume == 0f && Stopping)
            {
                AudioSource.Stop();
                Stopping = false;
                Paused = false;
            }
            IsPlaying = AudioSource.isPlaying;
        }

        internal void ReleaseSource()
        {
            if (AudioSource != null) Object.Destroy(AudioSource);
            AudioSource = null;
            IsPlaying = false;
        }
    }
}
