/*
 * Waits for an object on the layer named "Hero" to enter its trigger or hit its collider, then
 * enables physics on every ECS entity in PhysicsEntities and destroys its own GameObject. Callers
 * fill the list and may supply an EntityManager; otherwise the default world's manager is used.
 */
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    public class ColliderTriggerEntityPhysics : MonoBehaviour
    {
        private List<Entity> _physicsEntities = new List<Entity>();

        public List<Entity> PhysicsEntities { get { return _physicsEntities; } }

        public EntityManager EntityManager
        {
            // Returns the default world's manager until the setter has been called at least once.
            get { return _setEntityManager ? _entityManager : World.DefaultGameObjectInjectionWorld.EntityManager; }
            set
            {
                _entityManager = value;
                _setEntityManager = true;
            }
        }
        
        private EntityManager _entityManager;
        private bool _setEntityManager = false;
        /// <summary>
        /// Set right after the first hero contact so further trigger or collision events, which can
        /// still arrive before Destroy takes effect at the end of the frame, are ignored.
        /// </summary>
        private bool _isSet = false;

        private void OnTriggerEnter(Collider other)
        {
            if (_isSet)
            {
                return;
            }
            if (other.gameObject.layer == LayerMask.NameToLayer("Hero"))
            {
                SetUpPhysics();
                _isSet = true;
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (_isSet)
            {
                return;
            }
            if (collision.gameObject.layer == LayerMask.NameToLayer("Hero"))
            {
                SetUpPhysics();
                _isSet = true;
            }
        }

        private void SetUpPhysics()
        {
            if (_isSet)
            {
                return;
            }
            if (PhysicsEntities.Count > 0)
            {
                foreach (var entity in PhysicsEntities)
                {
                    // This uses the EntityManager property, so the default-world fallback
                    // applies here.
                    ECSUtils.EnablePhysics(EntityManager, entity);
                }
                PhysicsEntities.Clear();
            }
            Destroy(gameObject);
            
        }
    }
}
