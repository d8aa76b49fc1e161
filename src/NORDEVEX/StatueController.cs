/*
 * Reports a Hero entering or leaving this trigger through eventOnTrigger: true with
 * HeroActions.Statue on enter, false with HeroActions.None on exit, and never a slot.
 */
using System;

namespace NORDEVEX
{
    using UnityEngine;

    public class StatueController : MonoBehaviour
    {
        public event Action<bool, HeroActions, CharacterSelectSlot> eventOnTrigger;
        private bool isEnter;
        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.GetComponent(typeof(Hero)))
            {
                eventOnTrigger?.Invoke(true, HeroActions.Statue, null);
                isEnter = true;
            }
                
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.gameObject.GetComponent(typeof(Hero)))
            {
                eventOnTrigger?.Invoke(false, HeroActions.None, null);
                isEnter = false;
            }
                
        }

        /// <summary>
        /// If the object is disabled while isEnter is still set, this sends the exit notice so
        /// listeners are not left with a hero marked inside.
        /// </summary>
        private void OnDisable()
        {
            if (isEnter)
            {
                eventOnTrigger?.Invoke(false, HeroActions.None, null);
                isEnter = false;
            }
        }
    }
}
