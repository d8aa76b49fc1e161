using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A boss driven by its simulation entity: the tasks of its behaviour tree read the entity's
    /// pose and write its abilities through this component.
    /// </summary>
    public class BossControllerBase : MonoBehaviour
    {
        [SerializeField] protected BossData_SO bossDataSO;

        protected Entity bossEntity;

        public BossData_SO BossDataSO => bossDataSO;

        public Entity BossEntity => bossEntity;

        public EntityManager EntityManager => World.DefaultGameObjectInjectionWorld.EntityManager;

        /// <summary>
        /// True once the boss entity is set and still alive.
        /// </summary>
        public bool IsReady => bossEntity != Entity.Null && EntityManager.Exists(bossEntity);

        public Vector3 BossPosition => IsReady && EntityManager.HasComponent<Translation>(bossEntity)
            ? (Vector3)EntityManager.GetComponentData<Translation>(bossEntity).Value
            : transform.position;

        public Quaternion BossRotation => IsReady && EntityManager.HasComponent<Rotation>(bossEntity)
            ? (Quaternion)EntityManager.GetComponentData<Rotation>(bossEntity).Value
            : transform.rotation;

        public void SetEntity(Entity entity)
        {
            bossEntity = entity;
        }
    }
}
