/*
 * Health contract whose default HealthProgress is Health divided by MaxHealth; 25 of 100 gives
 * 0.25.
 */
using UnityEngine;

namespace NORDEVEX
{
    public interface IHealthProvider
    {
        public float Health { get; set; }
        public float MaxHealth { get; set; }
        
        public float HealthProgress => Health / MaxHealth;
    }
}
