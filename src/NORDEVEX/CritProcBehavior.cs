/*
 * Writes the inspector-set critProcID onto every attack component it post-processes, narrowed to
 * short.
 */
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class CritProcBehavior : MeleeWeaponBehavior
    {
        [SerializeField] private int critProcID;

        public override void PostProcessAttackComponent(ref AttackComponent attackComponent)
        {
            attackComponent.critProc = (short) this.critProcID;
        }
    }
}
