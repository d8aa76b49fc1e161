/*
 * Keeps three timed lists for a character: debuffs, powerup bonuses, and powerup effects tied to
 * an item's cooldown. Update counts each entry down by deltaTime and drops the expired ones,
 * recomputing the cached modifiers if any went; the add and removal calls also recompute.
 * CalculateStats takes the strongest slow and cooldown penalty among active debuffs, then lowers
 * the slow by the MoveSpeed powerup percent. SpeedMod and CooldownMod are read-only results of
 * that pass.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace NORDEVEX
{
    public class DebuffManager
    {
        /// <summary>
        /// At most one state exists per DebuffID, because AddDebuff refreshes an existing one
        /// instead of adding a second.
        /// </summary>
        public class DebuffState
        {
            public DebuffID debuffID;
            public float remainTime;
        }
        List<DebuffState> debuffStates = new List<DebuffState>();
        
        //Stat from debuff
        public class DebuffStat
        {
            public float speedMod;
            public float cooldownMod;
        }

        DebuffStat _debuffStat = new DebuffStat();

        public List<PowerupBonus> PowerupBonusList => _powerupBonus;

        public class PowerupBonus
        {
            public Powerup powerup;

            public float remainTime;
        }

        public List<DebuffDuringCooldown> DebuffDuringCooldowns => _debuffDuringCooldowns;

        public class DebuffDuringCooldown
        {
            public Powerup powerup;
            public float remainTime;

            public InstancedItem item;
        }
        
        List<PowerupBonus> _powerupBonus = new List<PowerupBonus>();
        List<DebuffDuringCooldown> _debuffDuringCooldowns = new List<DebuffDuringCooldown>();
        
        public float SpeedMod => _debuffStat.speedMod;
        public float CooldownMod => _debuffStat.cooldownMod;
        
        void Reset()
        {
            _debuffStat.speedMod = 0f;
            _debuffStat.cooldownMod = 0f;
        }
        
        public void Update(float deltaTime)
        {
            bool recalculate = false;
            
            // Each list is walked backwards so RemoveAt does not shift the next unvisited element.
            for (int i = debuffStates.Count - 1; i >= 0; --i)
            {
                //Time 
                debuffStates[i].remainTime -= deltaTime;
                
                //Remove Debuff
                if (debuffStates[i].remainTime <= 0)
                {
                    debuffStates.RemoveAt(i);
                    recalculate = true;

                }
            }

            for (int i = _powerupBonus.Count - 1; i >= 0; i--)
            {
                _powerupBonus[i].remainTime -= deltaTime;
                
                if (_powerupBonus[i].remainTime <= 0)
                {
                    _powerupBonus.RemoveAt(i);
                    recalculate = true;
                }
            }
            
            for (int i = _debuffDuringCooldowns.Count - 1; i >= 0; i--)
            {
                _debuffDuringCooldowns[i].remainTime -= deltaTime;
                
                if (_debuffDuringCooldowns[i].remainTime <= 0)
                {
                    _debuffDuringCooldowns.RemoveAt(i);
                    recalculate = true;
                }
            }

            if (recalculate)
                 CalculateStats();
        }
        
        public void AddDebuff(DebuffID debuffID, float duration)
        {
            // Reapplying an active debuff sets its timer to the new duration, even a shorter one.
            // It skips CalculateStats, since the same set of debuffs gives the same modifiers.
            var state = debuffStates.Find(x => x.debuffID == debuffID);
            if(state != null)
            {
                state.remainTime = duration;
                return;
            }
            else
            {
                debuffStates.Add(new DebuffState{debuffID = debuffID, remainTime = duration});
                CalculateStats();
            }
        }
        
        public void AddPowerupBonus(Powerup powerup,float duration)
        {
            // Entries are never merged, so the same powerup added twice counts twice, each on its
            // own timer.
            _powerupBonus.Add(new PowerupBonus()
                {
                    powerup = powerup,
                    remainTime = duration
                }
            );
            
            CalculateStats();
        }

        public void AddDebuffDuringCooldown(Powerup powerup, float duration, InstancedItem instancedItem)
        {
            _debuffDuringCooldowns.Add(new DebuffDuringCooldown()
                {
                    powerup = powerup,
                    remainTime = duration,
                    item = instancedItem
                }
            );
            
            CalculateStats();
        }

        /// <summary>
        /// Sums the value of every entry in both lists whose powerupStatID matches, so MoveSpeed
        /// bonuses of 10 and 20 give 30.
        /// </summary>
        public float GetPowerupBonus(PowerUpStatID statID)
        {
            //Check bonus
            float powerUpBonus = 0;
            if (_powerupBonus.Count > 0)
            {
                for (var i = _powerupBonus.Count - 1; i >= 0; i--) powerUpBonus += _powerupBonus[i].powerup.powerupStatID == statID ? _powerupBonus[i].powerup.value : 0;
            }

            //Check debuff during cooldown
            if (_debuffDuringCooldowns.Count > 0)
            {
                for (var i = _debuffDuringCooldowns.Count - 1; i >= 0; i--) powerUpBonus += _debuffDuringCooldowns[i].powerup.powerupStatID == statID ? _debuffDuringCooldowns[i].powerup.value : 0;     
            }
            
            return powerUpBonus;
        }
        
        /// <summary>
        /// Starts from zero each time. The MoveSpeed percent is divided by 100 and subtracted, and
        /// the result is capped at 1 with no lower bound. speedMod 0.5 with a bonus of 20 becomes
        /// 0.3, and no debuff with that bonus gives -0.2. CooldownMod is not changed by powerups.
        /// </summary>
        void CalculateStats()
        {
            //Update Debuff Stats
            Reset();
            
            foreach (var debuff in debuffStates)
            {
                // Mathf.Max keeps the single strongest effect per modifier, so Root (0.5) with
                // SlimeBossDebuff (0.25) gives speedMod 0.5, not 0.75.
                switch(debuff.debuffID)
                {
                    case DebuffID.Root:
                        _debuffStat.speedMod = Mathf.Max(_debuffStat.speedMod, 0.5f);
                        break;
                    case DebuffID.SpiderWeb:
                        _debuffStat.speedMod = Mathf.Max(_debuffStat.speedMod, 0.65f);
                        break;
                    case DebuffID.SwampDebuff:
                        _debuffStat.cooldownMod = Mathf.Max(_debuffStat.cooldownMod, 0.5f);
                        break;
                    case DebuffID.SlimeBossDebuff:
                        _debuffStat.speedMod = Mathf.Max(_debuffStat.speedMod, 0.25f);
                        break;
                    case DebuffID.PullDebuff:
                        _debuffStat.speedMod = Mathf.Max(_debuffStat.speedMod, 0.5f);
                        break;
                }
            }

            //Update powerup bonus Stats
            _debuffStat.speedMod = Mathf.Min(_debuffStat.speedMod - GetPowerupBonus(PowerUpStatID.MoveSpeed) / 100, 1f);
        }

        /// <summary>
        /// Returns value unchanged; nameVariable has no effect.
        /// </summary>
        public object UpdateValue(object value, string nameVariable)
        {
            return value;
        }

        /// <summary>
        /// Clears both powerup lists and zeroes the modifiers, but debuffStates stay. The next
        /// CalculateStats therefore brings back the slows of any debuff still running.
        /// </summary>
        public void ClearDeBuff()
        {
            _powerupBonus.Clear();
            _debuffDuringCooldowns.Clear();
            Reset();
        }

        /// <summary>
        /// Only cooldown-bound entries are dropped; debuffs and timed powerup bonuses continue.
        /// </summary>
        public void ClearPerFloor()
        {
            _debuffDuringCooldowns.Clear();
            CalculateStats();
        }

        public void UpdateDebuffDuringCooldowns(InstancedItem item , ItemPlayStatus status)
        {
            // Acts only when the item reports Ready, removing the first entry bound to that item
            // before its timer runs out.
            if(_debuffDuringCooldowns.Count > 0 && status == ItemPlayStatus.Ready)
            {
                var buff = _debuffDuringCooldowns.Find(x => x.item == item);

                if (buff != null)
                {
                    _debuffDuringCooldowns.Remove(buff);
                    CalculateStats();
                }
            }
        }
        
    }
}
