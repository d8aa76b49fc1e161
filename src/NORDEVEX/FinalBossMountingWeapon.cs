/*
 * Creates a fixed number of melee weapons for the final boss and hands them out for use. In Start
 * it builds a container child, sizes the mounting manager, and instantiates weaponData's prefab
 * synchronously once per weapon. Each copy is linked to an InstancedItem, a mounting slot, an
 * AttackWeapon and a MountedWeapon through one PamWeapon. SetManager must supply both managers
 * before Start. Free weapons are found by lock state, and GetFreePamWeapon locks the one it
 * returns.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using VContainer;

namespace NORDEVEX
{
    public class FinalBossMountingWeapon : MonoBehaviour, IWeaponManagerProvider
    {
        public InventoryWeaponData weaponData;

        public int numberWeapon;
        public int WeaponCount => numberWeapon;

        private Transform _weaponContainer;
        private FinalBossMountingManager _mountingManager;
        private FinalBossAnchoringManager _anchoringManager;

        private readonly List<PamWeapon> _pamWeapons = new();

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<PamWeapon> GetPamWeapons() => _pamWeapons;

        public List<PamWeapon> GetFreeWeapons() =>
            _pamWeapons.Where(pam => !pam.IsLock).ToList();

        public List<PamWeapon> GetLockWeapons() =>
            _pamWeapons.Where(pam => pam.IsLock).ToList();

        public PamWeapon GetPamWeapon(int index) => _pamWeapons[index];

        public PamWeapon GetFreePamWeapon()
        {
            var weaponList = GetFreeWeapons();
            // Returns null when every weapon is locked, so callers must check the result.
            if (weaponList is null || weaponList.Count == 0) return null;
            var weapon = weaponList.Pick();
            // The weapon is locked before it is returned, so the next call cannot return it again.
            weapon.IsLock = true;
            return weapon;
        }

        #region Unity

        void Start()
        {
            CreateWeaponContainerTransform();
            LoadWeapons(numberWeapon);
        }

        #endregion

        public void Shutdown()
        {
            ClearWeapon();
        }

        public void SetManager(FinalBossMountingManager mounting, FinalBossAnchoringManager anchoring)
        {
            _mountingManager = mounting;
            _anchoringManager = anchoring;
        }

        private void CreateWeaponContainerTransform()
        {
            _weaponContainer = new GameObject("WeaponContainer").transform;
            _weaponContainer.SetParent(transform);
            _weaponContainer.localPosition = Vector3.zero;
            _weaponContainer.localRotation = Quaternion.identity;
            _weaponContainer.localScale = Vector3.one;
        }

        #region SYSTEM

        private void LoadWeapons(int numberOfWeapons)
        {
            // The mounting manager is sized to the weapon count before any item is added.
            _mountingManager.ConfigureCapacity(numberOfWeapons, true);
            for (var i = 0; i < numberOfWeapons; i++)
            {
                var weaponHandle = weaponData.playerPrefabRef.InstantiateAsync(_weaponContainer, false);
                // WaitForCompletion blocks until the prefab exists, so all weapons are ready when
                // Start returns.
                weaponHandle.WaitForCompletion();
                var weaponObj = weaponHandle.Result;
                weaponObj.transform.localPosition = Vector3.zero;
                weaponObj.transform.localRotation = Quaternion.identity;

                // Create instance item first
                var weaponItemInstance = new InstancedItem(weaponData);

                // Get base components
                var behavior = weaponObj.GetComponent<BossMeleeWeapon>();
                behavior.SetData(weaponItemInstance);
                behavior.SetAnchorProvider(_anchoringManager);
                behavior.SetMountingProvider(_mountingManager);
                // Init runs here, before injection and before the weapon's own Start, which then
                // skips it because of its guard.
                behavior.Init();
                CoreLifetimeScope.SharedContainer.Inject(behavior);

                // Get Attack Behavior if available
                if (weaponObj.TryGetComponent<AttackBehavior>(out var attackBehavior))
                {
                    CoreLifetimeScope.SharedContainer.Inject(attackBehavior);
                }
                
                // Create Mounted Weapon instance
                _mountingManager.AddItem(weaponItemInstance);
                // The slot is looked up after AddItem, so it holds the mounted item created for
                // this instance.
                var slot = _mountingManager.GetSlot(weaponItemInstance);
                var mountedWeapon = new MountedWeapon(slot.mountedItem);

                // Create Attack Weapon instance
                var attackWeapon = new AttackWeapon(behavior.AttackTransform, behavior.WeaponMaterial,
                    behavior.AttackEntity, slot);

                // Create Pam Weapon
                var pam = new PamWeapon(behavior, attackWeapon, mountedWeapon);
                // Both wrappers point back to the same PamWeapon, which links them to each other.
                mountedWeapon.SetPam(pam);
                attackWeapon.SetPam(pam);

                _pamWeapons.Add(pam);
            }
        }

        private void ClearWeapon()
        {
            foreach (var pam in GetPamWeapons())
            {
                pam.ShutDown();
            }

            // The second pass shuts down and destroys only weapon players not already shut down by
            // pam.ShutDown.
            foreach (var pam in _pamWeapons)
            {
                var wp = pam.GetItemPlayer();
                if (!wp.IsShutdown)
                {
                    wp.Shutdown();
                    wp.DestroySelf();
                }
            }
        }

        #endregion
    }
}
