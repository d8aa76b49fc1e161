/*
 * Runs a shield item with a ready and cooldown cycle. Start spawns the shield model, parents it to
 * an anchor taken from the ring provider and sets up an optional ShieldBaseBehavior. Activate is
 * accepted only while ready; it starts the cooldown, plays the block sound, runs an immediate
 * begin/end action and tells the ShieldController to parry. Update counts the cooldown down and
 * restores readiness, sound and controller state when it expires, while emission intensity mirrors
 * readiness. Shutdown releases everything Start acquired.
 */
using DG.Tweening;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Standard shield weapon.
    /// The player does a regular parry when detects an attack.
    /// After the parry, the shield enters a cooldown state.
    /// </summary>
    public class StandardShieldPlayer : ItemPlayerBase
    {
        [SerializeField] private GameObject shieldPrefab;
        [SerializeField] private Color emissionColor = Color.white;
        [SerializeField] private float emissionIntensityOnCooldown;
        [SerializeField] private float emissionIntensityReady = 1.0f;
        [SerializeField] AudioBundle blockSFX;
        [SerializeField] AudioBundle activateSFX;
        [SerializeField] private ShieldBaseBehavior behavior;

        /// <summary>
        /// Computed on every access from the stat provider for the current weapon data, rarity and
        /// item.
        /// </summary>
        public float BlockValue => _statProvider.GetShieldBlockValue(_weaponData, _instancedItem.Rarity, _instancedItem);

        private Transform _shieldTransform;
        private IMountingSlot _slot;
        private InstancedMaterialHelper _instancedMaterialHelper;
        private AnchorHandle _anchorHandle;
        private ShieldController _shieldController;
        private Tween _tween;
        
        public override AttackComponent CreateAttackComponent()
        {
            return new AttackComponent();
        }

        protected override void Start()
        {
            base.Start();
            // A behavior assigned in the inspector wins; otherwise one on the same GameObject is
            // used, and without either the shield runs with none.
            if(behavior == null)
            {
                var embeddedBehavior = GetComponent<ShieldBaseBehavior>();
                if (embeddedBehavior)
                {
                    behavior = embeddedBehavior;
                } 
            }
            if (behavior != null)
            {
                behavior.Setup(this);
            }

            var obj = Instantiate(shieldPrefab);
            _shieldTransform = obj.transform;
            _shieldController = _shieldTransform.GetComponent<ShieldController>();
            _slot = WeaponStatProvider.GetMountingSlot(InstancedItem);

            //Get a hold onto the ring anchor
            _anchorHandle = _anchorProvider.GetRingProvider().GetAnchor();
            Debug.Log($"Shield Grab Anchor Handle {_anchorHandle.id} {_anchorHandle.transform}");
            _shieldTransform.SetParent(_anchorHandle.transform);
            _shieldTransform.localPosition = Vector3.zero;
            
            // Starts ready, with no cooldown pending.
            actionTimer = 0.0f;
            _isReady = true;

            // Only the first MeshRenderer in the model gets an instanced material; without one,
            // ConfigureVisuals does nothing.
            var meshRenderer = _shieldTransform.GetComponentInChildren<MeshRenderer>();
            if (meshRenderer)
            {
                _instancedMaterialHelper = new InstancedMaterialHelper(meshRenderer);
            }
            ConfigureVisuals(_isReady);
        }
        
        public override bool Activate()
        {
            if (_isReady == false)
                return false;
            // A cooldown of 0 or less leaves the shield ready, so Update never runs the ready
            // transition for it.
            actionTimer = GetCooldown();
            IsReady = actionTimer <= 0.0f;
            ConfigureVisuals(_isReady);
            if (blockSFX != null)
            {
                _soundPlayer.PlayThrottledSFXSound(blockSFX, 0.1f);
            }
            
            // BeginBlock starts and ends the action in one call, so the block itself is
            // instantaneous.
            BeginBlock();
            _shieldController.SetParry();
            return true;
        }

        protected override float GetCooldown()
        {
            return _statProvider.GetWeaponCooldownShield(_weaponData, _instancedItem.Rarity, _instancedItem);
        }

        private void ConfigureVisuals(bool isReady)
        {
            // With the default values, intensity is 1.0 when ready and 0 on cooldown.
            if(_instancedMaterialHelper != null)
            {
                _instancedMaterialHelper.InstancedMaterial.SetColor(EmissionColorID, emissionColor);
                _instancedMaterialHelper.InstancedMaterial.SetFloat(EmissionIntensityID,
                    isReady ? emissionIntensityReady : emissionIntensityOnCooldown);
            }
        }

        protected override void Update()
        {
            // Example: a 3 second cooldown loses Time.deltaTime each frame. On the frame it
            // reaches 0 or below, the shield becomes ready exactly once, because _isReady is then
            // true and this branch stops running.
            if (actionTimer > 0 || _isReady == false)
            {
                actionTimer -= Time.deltaTime;
                if (actionTimer <= 0 && _isReady == false)
                {
                    IsReady = true;
                    ConfigureVisuals(IsReady);
                    if (activateSFX != null)
                    {
                        _soundPlayer.PlayThrottledSFXSound(activateSFX, 0.1f);
                    }
                    _shieldController.SetReady();
                }
            }

            UpdateTransform();
            UpdateLookAt();
        }

        private void UpdateTransform()
        {
            // Keeps the slot's mounted item hidden, reapplied every frame.
            _slot.MountedItemTransform.gameObject.SetActive(false);
        }

        private void UpdateLookAt()
        {
            // Takes the direction from the shield to this object, passes it through ToPinnedY
            // before normalizing, and uses world up as the up vector.
            var direction = (transform.position - _shieldTransform.position).ToPinnedY().normalized;
            _shieldTransform.rotation = Quaternion.LookRotation(direction, Vector3.up);
        }

        public override void Shutdown()
        {
            base.Shutdown();
            // Releases in the order Start acquired them: model, material instance, anchor, then
            // behavior.
            Destroy(_shieldTransform.gameObject);
            _instancedMaterialHelper?.Dispose();
            _anchorProvider.GetRingProvider().ReleaseAnchor(_anchorHandle);
            if (behavior)
            {
                behavior.ShutDown();
            }
        }

        private void BeginBlock()
        {
            BeginAction();
            EndAction();
        }

        private void SetReadyShield()
        {
            IsReady = true;
            ConfigureVisuals(IsReady);
            _shieldController.SetReady();
        }
    }
}
