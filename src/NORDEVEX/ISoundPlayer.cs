/*
 * Declares the sound contract. UI and SFX play by GameSoundID or AudioBundle, with throttled
 * variants, and music can be stopped or resumed after a delay. Controllable sounds return an int
 * that is later passed to StopSound or PauseSound.
 */
using UnityEngine;

namespace NORDEVEX
{
    public interface ISoundPlayer
    {
        void PlayUISound(GameSoundID soundID);
        void PlayThrottledSFXSound(GameSoundID soundID);
        void PlaySFXSound(GameSoundID soundID);
        void PlayThrottledSFXSound(AudioBundle audioBundle);
        /// <summary>
        /// This overload takes an explicit interval; the other AudioBundle overload takes none.
        /// </summary>
        void PlayThrottledSFXSound(AudioBundle audioBundle, float interval);
        
        void StopMusic();
        void ResumeMusic(float delay);

        int PlayControllableSFXSound(GameSoundID sfxElevatorUp, bool loop, float fadeIn, float fadeOut);
        int PlayControllableSfxSoundAudioBundle(AudioBundle audioBundle, bool loop, float fadeIn, float fadeOut);
        void StopSound(int audioID);
        void StopSound(GameSoundID soundID);
        /// <summary>
        /// One method covers both directions, chosen by the bool.
        /// </summary>
        void PauseSound(int audioID, bool isUnpause);

        AudioClip FindSoundClip(GameSoundID soundID);
    }
}
