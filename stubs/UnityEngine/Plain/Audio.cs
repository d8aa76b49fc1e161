// Stand-in for UnityEngine.AudioClip and AudioSource (Unity engine): clip, volume and play state kept, no sound.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public sealed class AudioSource : Behaviour
    {
        bool playing, paused;
        float startTime, pausedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }

        // Plays until stopped, or until the clip's length has passed when it has one and does not loop.
        public bool isPlaying => playing && !paused && (loop || clip == null || clip.length <= 0f || Time.time - startTime < clip.length);

        public void Play() { playing = true; paused = false; startTime = Time.time; }
        public void Stop() { playing = false; paused = false; }
        public void Pause() { if (!paused) { paused = true; pausedAt = Time.time; } }
        public void UnPause() { if (paused) { paused = false; startTime += Time.time - pausedAt; } }
    }
}
