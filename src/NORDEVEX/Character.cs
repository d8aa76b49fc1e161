/*
 * Holds the hero's animator and renderers, applies shader keywords, floats and colours to every
 * material of every renderer, and runs the death and revive sequences as coroutines. Die marks the
 * Hero as dead, triggers the death animation and waits dieDuration. StartRevive plays the same
 * fall, waits reviveDelay and asks the character actor to revive. Revive triggers the revive
 * animation, clears both dead flags, restores full health, grants immunity and unlocks movement.
 * The actor's IsReviving flag stays true for the whole revive wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// The hero's body: its renderers' material properties and the death and revive sequences.
    /// </summary>
    public class Character : MonoBehaviour
    {
        /// <summary>
        /// The trigger names are hashed once; they must match the parameters of the animator
        /// controller.
        /// </summary>
        private static readonly int DieHash = Animator.StringToHash("Die");
        private static readonly int ReviveHash = Animator.StringToHash("Revive");

        [SerializeField] private Animator animator;
        [SerializeField] private List<Renderer> renderers = new List<Renderer>();
        [SerializeField] private float dieDuration = 1.5f;
        [SerializeField] private float reviveDelay = 1f;
        [SerializeField] private float reviveDuration = 1f;
        [SerializeField] private float reviveImmunityDuration = 2f;

        /// <summary>
        /// These are filled by injection, not in Awake; StartRevive and Revive use them without
        /// null checks.
        /// </summary>
        [Inject] private ICharacterActor _characterActor;
        [Inject] private ICharacterStatProvider _characterStatProvider;
        [Inject] private IHeroSystemStat _heroSystemStat;

        private Hero _hero;

        public Animator Animator => animator;

        private void Awake()
        {
            _hero = GetComponent<Hero>();
            // Empty serialized fields fall back to the first Animator among the children and to
            // every child renderer, inactive ones included.
            if (animator == null)
            {
                animator = GetComponentInChildren<Animator>();
            }

            if (renderers == null || renderers.Count == 0)
            {
                renderers = new List<Renderer>(GetComponentsInChildren<Renderer>(true));
            }
        }

        /// <summary>
        /// A bool property is a shader keyword: true enables it, false disables it.
        /// </summary>
        public void SetMaterialProperty(string propertyName, bool value)
        {
            foreach (var r in renderers)
            {
                if (r == null) continue;
                // Renderer.materials gives this renderer its own material instances, so changes
                // affect only this hero and not the shared material assets.
                foreach (var material in r.materials)
                {
                    if (value) material.EnableKeyword(propertyName);
                    else material.DisableKeyword(propertyName);
                }
            }
        }

        public void SetMaterialProperty(string propertyName, float value)
        {
            foreach (var r in renderers)
            {
                if (r == null) continue;
                foreach (var material in r.materials)
                {
                    material.SetFloat(propertyName, value);
                }
            }
        }

        public void SetMaterialProperty(string propertyName, Color value)
        {
            foreach (var r in renderers)
            {
                if (r == null) continue;
                foreach (var material in r.materials)
                {
                    material.SetColor(propertyName, value);
                }
            }
        }

        public void SetRenderersEnabled(bool value)
        {
            foreach (var r in renderers)
            {
                if (r != null) r.enabled = value;
            }
        }

        /// <summary>
        /// Plays the death and waits for it to end; the game-over state is entered by the caller.
        /// </summary>
        public IEnumerator Die()
        {
            if (_hero != null)
            {
                // IsDie is set before the animation starts; the coroutine ends after dieDuration
                // without resetting anything.
                _hero.IsDie = true;
            }

            if (animator != null)
            {
                animator.SetTrigger(DieHash);
            }

            yield return new WaitForSeconds(dieDuration);
        }

        /// <summary>
        /// The hero falls, then spends a revival through the actor, which runs Revive.
        /// </summary>
        public IEnumerator StartRevive()
        {
            if (animator != null)
            {
                // StartRevive fires the Die trigger, not Revive: the hero falls first and only
                // stands up once the actor starts Revive.
                animator.SetTrigger(DieHash);
            }

            yield return new WaitForSeconds(reviveDelay);

            _characterActor.Revive();
        }

        /// <summary>
        /// Stands the hero up with full health and a short immunity, then gives back control.
        /// </summary>
        public IEnumerator Revive()
        {
            // IsReviving stays true through the whole reviveDuration wait and is cleared only
            // after health and immunity are set.
            _characterActor.IsReviving = true;
            _characterActor.SpawnVFXRevive(transform.position);
            if (animator != null)
            {
                animator.SetTrigger(ReviveHash);
            }

            yield return new WaitForSeconds(reviveDuration);

            if (_hero != null)
            {
                _hero.IsDie = false;
            }

            // Both the Hero flag and the shared hero stat are cleared, since Die sets only the
            // Hero flag.
            _heroSystemStat.IsHeroDead = false;

            // Health returns to MaxHealth as read at this moment, not to the value before death.
            _characterActor.RestoreHealthpoint(_characterStatProvider.MaxHealth, false, false, HealthRestorationSource.HealthGain, false);
            // Immunity starts once health is full and lasts reviveImmunityDuration (2 s by
            // default); unlocking movement comes last and gives back control.
            _characterActor.SetInvulnerability(reviveImmunityDuration, true, true);
            _characterActor.IsReviving = false;
            _characterActor.IsMovementLocked = false;
        }
    }
}
