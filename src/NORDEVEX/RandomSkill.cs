/*
 * Action that picks a skill index at random, weighted by a blackboard list of chances, writes it
 * to chooseSkillID and succeeds in the same call.
 */
using System.Collections.Generic;
using System.Linq;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NORDEVEX
{
    [Category("Skill System")]
    public class RandomSkill : ActionTask<ICaster>
    {
        public BBParameter<List<float>> skillChances;
        
        public BBParameter<int> chooseSkillID;
        
        protected override void OnExecute() 
        {
            chooseSkillID.SetValue(PickByChances(skillChances.value));
            EndAction(true);
        }
        
        /// <summary>
        /// Returns -1 for a null or empty list or a total at or below zero. Draws r in [0, total]
        /// and subtracts weights until r fits one; weights 1 and 3 with r 2.5 give index 1.
        /// </summary>
        static int PickByChances(IReadOnlyList<float> chances)
        {
            if (chances == null || chances.Count == 0) return -1;

            var total = chances.Sum();
            if (total <= 0f) return -1;

            var r = Random.Range(0f, total);

            for (var i = 0; i < chances.Count; i++)
            {
                if (r <= chances[i]) return i;
                r -= chances[i];
            }

            // Reached only if r is still above the last weight after the loop.
            return 0; 
        }
    }
}
