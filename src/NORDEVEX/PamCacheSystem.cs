/*
 * Pairs a player item's attack-form weapon with its mounted form and switches visibility between
 * them with DOTween transitions. PamWeapon runs the switch, choosing for each mode which form
 * animates and which changes instantly. PamWeaponElement holds the per-element state: the current
 * transition mode, the easing and the single tween in flight, which each new transition kills
 * first.
 */
using DG.Tweening;
using UnityEngine;

namespace NORDEVEX
{
    public class PamWeapon
    {
        private ItemPlayerBase _itemPlayer;

        public AttackWeapon Attack => _attackWeapon;

        private AttackWeapon _attackWeapon;

        public MountedWeapon Mounted => _mountedWeapon;

        private MountedWeapon _mountedWeapon;


        public bool IsLock { get; set; }
        
        public PamWeapon(ItemPlayerBase itemPlayer, AttackWeapon attack, MountedWeapon mounted)
        {
            _itemPlayer = itemPlayer;
            _attackWeapon = attack;
            _mountedWeapon = mounted;
        }

        public void ToAttackWeapon(float duration, PamTransitionMode mode)
        {
            switch (mode)
            {
                case PamTransitionMode.Dissolve:
                    Mounted.DOHide(duration, mode);
                    Attack.DOShow(duration, mode);
                    break;
                case PamTransitionMode.Blend:
                    // Mounted weapons throw on Blend transitions, so in Blend mode the mounted
                    // form is hidden instantly and only the attack form animates.
                    Mounted.Hide();
                    Attack.DOShow(duration, mode);
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }

        public void ToMountedWeapon(float duration, PamTransitionMode mode)
        {
            switch (mode)
            {
                case PamTransitionMode.Dissolve:
                    // The two halves run back to back: with a duration of 1, the attack form
                    // dissolves out over 0.5 and then the mounted form dissolves in over 0.5.
                    var halfDuration = duration / 2;
                    Attack.DOHide(halfDuration, mode).onComplete += () => Mounted.DOShow(halfDuration, mode);
                    break;
                case PamTransitionMode.Blend:

                    // Show runs only when the attack form's tween completes; a kill through
                    // StopTransition does not complete the tween, so the callback does not fire.
                    Attack.DOHide(duration, mode).onComplete += Mounted.Show;
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }

        public ItemPlayerBase GetItemPlayer() => _itemPlayer;

        public T GetItemPlayer<T>() where T : ItemPlayerBase => _itemPlayer as T;

        /// <summary>
        /// Forces the resting state of attack hidden and mounted visible, and kills any running
        /// tweens so that a pending completion callback cannot change that state afterwards.
        /// </summary>
        public void ShutDown()
        {
            Attack.Hide();
            Attack.StopTransition();
            Mounted.Show();
            Mounted.StopTransition();
        }
       
    }

    public abstract class PamWeaponElement
    {
        protected PamWeaponElement()
        {
        }

        /// <summary>
        /// Cached shader property ID; a value of 0 on this property means fully visible and 1 means
        /// fully dissolved.
        /// </summary>
        protected static readonly int DissolveIntensityID = Shader.PropertyToID("_DissolveIntensity");

        protected PamWeapon _pamWeapon;

        protected Ease _transitionEase = Ease.OutQuad;

        /// <summary>
        /// Only the latest tween is tracked; SetTransition replaces it and StopTransition kills it.
        /// </summary>
        protected Tween transitionTween;

        protected PamTransitionMode _transitionMode;


        public abstract void Show();

        public abstract void Hide();

        public abstract Tween DOShow(float duration);

        public abstract Tween DOHide(float duration);

        public void SetPam(PamWeapon pam)
        {
            _pamWeapon = pam;
        }

        public Tween DOShow(float duration, PamTransitionMode mode)
        {
            // The mode is stored on the element and also applies to later calls to the
            // single-argument overloads.
            _transitionMode = mode;
            return DOShow(duration);
        }

        public Tween DOHide(float duration, PamTransitionMode mode)
        {
            _transitionMode = mode;
            return DOHide(duration);
        }

        public void StopTransition()
        {
            transitionTween?.Kill();
        }

        protected T SetTransition<T>(T tween) where T : Tween
        {
            transitionTween = tween;
            tween.SetEase(_transitionEase);
            return tween;
        }

        public T SetDefaultTransitionMode<T>() where T : PamWeaponElement =>
            SetTransitionMode<T>(PamTransitionMode.Dissolve);
        /// <summary>
        /// Fluent setter; the cast returns null when T does not match this element's type.
        /// </summary>
        public virtual T SetTransitionMode<T>(PamTransitionMode mode) where T : PamWeaponElement
        {
            _transitionMode = mode;
            return this as T;
        }

        public T SetTransitionEase<T>(Ease ease) where T : PamWeaponElement
        {
            _transitionEase = ease;
            return this as T;
        }
    }
}
