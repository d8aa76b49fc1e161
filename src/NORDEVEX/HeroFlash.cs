/*
 * Flashes the hero's materials: Flash restarts a coroutine that ramps the flash amount in a
 * straight line from 1 to 0 over flashDuration, and StopFlash cancels it and sets the amount to
 * zero.
 */
using System.Collections;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Flashes the hero's body when a hit gets through.
    /// </summary>
    public class HeroFlash : MonoBehaviour
    {
        private static readonly string FlashColorProperty = "_FlashColor";
        private static readonly string FlashAmountProperty = "_FlashAmount";

        [SerializeField] private Color flashColor = Color.white;
        [SerializeField] private float flashDuration = 0.15f;

        private Character _character;
        private Coroutine _flashRoutine;

        private void Awake()
        {
            _character = GetComponent<Character>();
        }

        public void Flash()
        {
            // Stopping first means a new hit restarts the flash at full strength instead of
            // running two coroutines at once.
            StopFlash();
            _flashRoutine = StartCoroutine(FlashRoutine());
        }

        public void StopFlash()
        {
            if (_flashRoutine != null)
            {
                StopCoroutine(_flashRoutine);
                _flashRoutine = null;
            }

            SetFlash(0f);
        }

        private IEnumerator FlashRoutine()
        {
            float timer = 0f;
            while (timer < flashDuration)
            {
                // At 0.05 s of a 0.15 s flash the amount is about 0.67. With a flashDuration of 0
                // the loop is skipped and only SetFlash(0) runs.
                SetFlash(1f - timer / flashDuration);
                timer += Time.deltaTime;
                yield return null;
            }

            SetFlash(0f);
            _flashRoutine = null;
        }

        private void SetFlash(float amount)
        {
            if (_character == null)
            {
                return;
            }

            _character.SetMaterialProperty(FlashColorProperty, flashColor);
            _character.SetMaterialProperty(FlashAmountProperty, amount);
        }
    }
}
