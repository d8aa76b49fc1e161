/*
 * Shows short floating texts above the hero for healing, nullified damage, dodges and power-ups.
 * Each public method formats its text and hands it to Spawn. Spawn takes an instance from the
 * PoolManager pool of that prefab, writes the text into the first TMP_Text found, and starts a
 * coroutine. The coroutine raises the text for lifetime seconds and then releases it to the pool.
 * The hero actor is resolved lazily from the shared container.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Floating texts over the hero: healing, nullified damage, dodges and power-ups. Each text is
    /// a pooled prefab with a TMP_Text that rises and goes back to its pool.
    /// </summary>
    public class PlayerDamageNumber : MonoBehaviour, IDamageNumberProvider
    {
        [SerializeField] private GameObject healthNumberPrefab;
        [SerializeField] private GameObject nullifiedNumberPrefab;
        [SerializeField] private GameObject dodgedTextPrefab;
        [SerializeField] private GameObject powerUpTextPrefab;
        [SerializeField] private Vector3 spawnOffset = new Vector3(0f, 2f, 0f);
        [SerializeField] private float riseHeight = 1f;
        [SerializeField] private float lifetime = 0.8f;

        private ICharacterActor _characterActor;

        private Transform HeroTransform
        {
            get
            {
                if (_characterActor == null)
                {
                    // Resolution is retried on each call while the actor is still null, so a hero
                    // registered later is picked up.
                    _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
                }

                return _characterActor?.CharacterTransform;
            }
        }

        public void SpawnHealthNumber(float value)
        {
            // The value is rounded up, so 2.1 healing shows as +3.
            Spawn(healthNumberPrefab, "+" + Mathf.CeilToInt(value));
        }

        public void SpawnNullifiedNumber(float value)
        {
            Spawn(nullifiedNumberPrefab, Mathf.CeilToInt(value).ToString());
        }

        public void SpawnDodgedText()
        {
            Spawn(dodgedTextPrefab, TranslationUtil.GetTermTranslationSafe("Dodged", "Dodged"));
        }

        public void SpawnPowerUpText(float value, PowerUpStatID powerUpStatID)
        {
            var sign = value >= 0f ? "+" : "";
            // The value is shown with at most two decimals and no trailing zeros, followed by the
            // enum name. For example, 1.5 gives +1.5 and -0.25 gives -0.25, since negative values
            // get their minus sign from formatting.
            Spawn(powerUpTextPrefab, $"{sign}{value:0.##} {powerUpStatID}");
        }

        private void Spawn(GameObject prefab, string text)
        {
            var hero = HeroTransform;
            // A missing prefab or no hero makes the call do nothing.
            if (prefab == null || hero == null)
            {
                return;
            }

            var instance = PoolManager.GetPool(prefab).RetrieveObject(hero.position + spawnOffset, Quaternion.identity);
            var label = instance.GetComponentInChildren<TMP_Text>();
            if (label != null)
            {
                label.text = text;
            }

            // The coroutine runs on this component, so it stops if this GameObject is deactivated
            // or destroyed.
            StartCoroutine(Rise(instance));
        }

        private IEnumerator Rise(GameObject instance)
        {
            var start = instance.transform.position;
            float timer = 0f;
            // The null check each frame ends the rise if the instance was destroyed elsewhere.
            while (timer < lifetime && instance != null)
            {
                // The rise is linear. With a lifetime of 0.8, at 0.4 seconds the text is
                // riseHeight/2 above its start.
                instance.transform.position = start + Vector3.up * (riseHeight * timer / lifetime);
                timer += Time.deltaTime;
                yield return null;
            }

            if (instance != null)
            {
                PoolManager.Release(instance);
            }
        }
    }
}
