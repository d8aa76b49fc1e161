using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// The state shared between the boss behaviour and its entity. Each field is synced on its own
    /// through SyncData.
    /// </summary>
    public class BossSyncData
    {
        public SyncData<float3> entityPosition;
        public SyncData<quaternion> entityRotation;
        public SyncData<float> health;
        public SyncData<float> maxHealth;
        public SyncData<float> damage;
        public SyncData<float> damageProjectile;
        public SyncData<float> damageMod;
        public SyncData<float> flashValue;
        public SyncData<bool> die;
        public SyncData<bool> keepAlive;
        public SyncData<float> knockBackForce;
        public SyncData<float> seekTargetSpeed;
        
        
        // if invulnerable = true, the boss cannot get hurt
        public SyncData<bool> invulnerable;
        
        // untargetable = true, the boss is removed from target list
        public SyncData<bool> untargetable;

        // charging = true, the boss cannot damage player (ex: the spider's charging stab)
        public SyncData<bool> charging;
        
        // charge system => attack charging
        public SyncData<bool> chargeSystem;
    }
}
