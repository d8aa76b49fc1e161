using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    [System.Serializable]
    public class FBSS_VerticalMove : WeaponSubSkill
    {
        public List<Preset> presets = new ();
        public bool activeTrailOnMove;
        public AudioBundle moveSFX;
        
        [CasterProvider] private ITransformProvider _transformProvider;
        [CasterProvider(isRequireLatest:false)] private ITrailsProvider _trailsProvider;
        
        /// <summary>
        /// Never assigned, so unknown keys get a zero duration and height.
        /// </summary>
        private Preset defaultPreset;
        
        ///////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Move Up Down
        /// </summary>
        /// <param name="presetKey">up/down preset key</param>
        /// <returns>Enumerator for move up down coroutine</returns>
        public IEnumerator IMove(string presetKey)
        {
            return IMove(GetPreset(presetKey));
        }
        
        ///////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Move Up Down
        /// </summary>
        /// <param name="preset">up/down preset</param>
        /// <returns>Enumerator for move up down coroutine</returns>
        public IEnumerator IMove(Preset preset)
        {
            return IMove(preset.duration, preset.height);
        }
        ///////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Move Up Down
        /// </summary>
        /// <param name="height">absolute move up height</param>
        /// <param name="duration">move duration</param>
        /// <returns>Enumerator for move up down coroutine</returns>
        public IEnumerator IMove(float duration, float height)
        {
            // The tween is killed with the skill; the wait still runs the full duration.
            _owner.KillOnStop(DOMove(duration, height));
            yield return new WaitForSeconds(duration);
        }
            
        ///////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Move Up Down
        /// </summary>
        /// <param name="presetKey">up/down preset key</param>
        /// <returns>A tween instance for control range point beyond sub skill</returns>
        public Tweener DOMove(string presetKey)
        {
            return DOMove(GetPreset(presetKey));
        }
            
        ///////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Move Up Down
        /// </summary>
        /// <param name="preset">up/down preset</param>
        /// <returns>A tween instance for control range point beyond sub skill</returns>
        public Tweener DOMove(Preset preset)
        {
            return DOMove(preset.duration, preset.height);
        }
            
        ///////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Move Up Down
        /// </summary>
        /// <param name="height">absolute move up height</param>
        /// <param name="duration">move duration</param>
        /// <returns>A tween instance for control range point beyond sub skill</returns>
        public Tweener DOMove(float duration, float height)
        {
            // Trails are only switched off in OnComplete, so a killed tween leaves them as set
            // here; Reset clears them.
            _trailsProvider.SetActiveTrails(activeTrailOnMove);

            if (moveSFX != null)
            {
                _owner.SoundPlayer.PlayThrottledSFXSound(moveSFX);
            }

            // height is an absolute Y target, not an offset; only Y changes, X and Z follow the
            // live position.
            return DOTween.To(
                    () => _transformProvider.Position.y, 
                    value =>
                    {
                        var newPosition = _transformProvider.Position;
                        newPosition.y = value;
                        _transformProvider.Position = newPosition;
                    },
                    height, duration)
                .OnComplete(() =>
                {
                    _trailsProvider.SetActiveTrails(false);
                });
        }
            
        public void Reset()
        {
            // Snaps back to ground height instantly.
            _transformProvider.Position = _transformProvider.Position.ToPinnedY();
            _trailsProvider.SetActiveTrails(false);
        }

        /// <summary>
        /// First preset with a matching key wins.
        /// </summary>
        private Preset GetPreset(string key)
        {
            foreach (var preset in presets)
            {
                if (preset.key == key)
                {
                    return preset;
                }
            }

            return defaultPreset;
        }
        
        [System.Serializable]
        public struct Preset
        {
            public string key;
            public float duration;
            public float height;
        }
    }
}
