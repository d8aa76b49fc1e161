/*
 * Builds and runs one 3D shop slot: SetItem spawns the item's model under a container and moves it
 * onto this object's layer. It then adds UIItemToolTip3D hit targets and colliders, works out
 * tooltip and spotlight anchor points from mesh bounds, turns any "ParticleSystem" child effects
 * into periodic bursts, and tints a spawned VFX by rarity. Awake resolves shared services and
 * wires the optional buy button, and AddEvent wires each new tooltip component, so hovering either
 * drives the emission tween, the shared spotlight and OnHover. A click goes through HandleOnClick:
 * left raises OnPurchase, and right toggles the lock, which plays a sound and animates the lock
 * tag through OnLockItem. Update bobs the model along a curve, and BuildTooltip fills a
 * TooltipBuilder with localized name, stats, powerups and descriptions. SetItem relies on Awake
 * having run first, since SetLock reads the game state provider that Awake resolves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    /// <summary>
    /// Lives on a shop slot object; other code calls SetItem to fill it and listens to the public
    /// events to react to buying, hovering, locking and destruction.
    /// </summary>
    public class UIShopItem3D : MonoBehaviour
    {
        [Header("UI Elements")]
        [SerializeField] private TextMeshPro textItemPrice;

        /// <summary>
        /// Optional; when null, HaveBuyButton is false, so price text, button event wiring and the
        /// ButtonBuy forwarding methods all do nothing.
        /// </summary>
        [SerializeField] protected ButtonBuy buyButton;
        /// <summary>
        /// Searched by rarity tier in SetItemData to tint the VFX; when no scheme matches the
        /// rarity, the VFX object is destroyed instead.
        /// </summary>
        [SerializeField] private ColorSchemeCollection colorScheme;

        /// <summary>
        /// Cleared at the start of every SetItem and used as parent for the model and VFX; its own
        /// parent receives the tooltip position marker.
        /// </summary>
        [SerializeField] private Transform itemContainer;
        /// <summary>
        /// Local position given to the marker object that SetItem creates under the container's
        /// parent; GetPositionShowToolTip reads its x.
        /// </summary>
        [SerializeField] private Vector3 positionShowToolTip = new Vector3(0.275f, 1.05f, 0.275f);
        private GameObject posShowToolTipObj;
        /// <summary>
        /// Root of the spawned model; stays null until SetItem runs, and SetItemDynamic does
        /// nothing while it is null.
        /// </summary>
        protected GameObject _item3DObj;

        /// <summary>
        /// Base scale for weapon models, multiplied per axis by the item data's scale in
        /// InstantiateItemPrefab.
        /// </summary>
        [SerializeField]
        private Vector3 weaponScale = new Vector3(0.541404f, 0.541404f, 0.541404f);

        /// <summary>
        /// Base scale for non-weapon models, used the same way as weaponScale.
        /// </summary>
        [SerializeField]
        private Vector3 itemScale = new Vector3(0.180468f, 0.180468f, 0.180468f);

        /// <summary>
        /// Base local position of the model; InstantiateItemPrefab and SetItemDynamic both add the
        /// item's offsetPosition to it, and the per-frame write overrides any other local position
        /// set on the model.
        /// </summary>
        [SerializeField] protected Vector3 offetSpawn;

        /// <summary>
        /// Applied before the item's own rotation: the model's world rotation is
        /// Euler(offsetRotation) * Euler(item offsetRotation).
        /// </summary>
        [SerializeField] private Vector3 offsetRotation;
        /// <summary>
        /// Sampled with timer to give the vertical bob; the time of its last key sets the loop
        /// length.
        /// </summary>
        [SerializeField] protected AnimationCurve animationItemDynamic;
        /// <summary>
        /// Multiplies the curve output into a y offset, e.g. a curve value of 0.2 with a scale of
        /// 0.5 lifts the model by 0.1.
        /// </summary>
        [SerializeField] protected float animationScale = 0.5f;
        /// <summary>
        /// How much timer advances per second of Time.deltaTime.
        /// </summary>
        [SerializeField] protected float speedItemDynamic = 1f;
        /// <summary>
        /// The base scale last passed to InstantiateItemPrefab, kept so SetScale can rebuild the
        /// same scale later.
        /// </summary>
        private Vector3 _parentScale;

        /// <summary>
        /// Root of the lock tag visuals; when null, lock changes skip the tag animation entirely.
        /// </summary>
        [SerializeField] private Transform lockTagTransform;
        /// <summary>
        /// Supplies the tag and pin transforms, start and target positions, duration and pin/tag
        /// delay used by the lock animations.
        /// </summary>
        [SerializeField] private LockTagAnimationSetup lockTagAnimationSetup;

        /// <summary>
        /// Spawned by SetItem only when a mesh filter and mesh renderer were found on the model.
        /// </summary>
        [Header("VFX")] [SerializeField] private GameObject vfxPrefab;

        private GameObject vfxObject;

        /// <summary>
        /// Set from each child that has a mesh, so after SetItem it holds the last such child's
        /// first MeshFilter; its shared mesh bounds feed the tooltip, light and collider placement.
        /// </summary>
        protected MeshFilter childMeshFilter;

        protected MeshRenderer childMeshRenderer;


        /// <summary>
        /// The ParticleSystem on the spawned VFX object; its shape emits from childMeshRenderer and
        /// its start color comes from the rarity scheme.
        /// </summary>
        private ParticleSystem _particleSystem;

        [Header("Emission On Hover")]
        [SerializeField]
        private float targetEmissionValue; // The target emission value

        /// <summary>
        /// For weapons it is taken from MountedItem.InstancedMaterial; for other items it is a copy
        /// of the first child renderer's shared material, assigned back to that renderer so
        /// emission edits leave the shared asset untouched.
        /// </summary>
        protected Material _weaponItemMaterialInstance; // Instance variable for the Material
        /// <summary>
        /// Cached shader property ID so the SetItem reset avoids a string lookup.
        /// </summary>
        private static readonly int EmissionIntensityID = Shader.PropertyToID("_EmissionIntensity");

        /// <summary>
        /// The emission tween currently running; it is killed with completion before a new one
        /// starts, so only one tween writes the intensity at a time.
        /// </summary>
        private Sequence _emissionSequence;

        private MountedItem _mountedItem;

        protected InstancedItem _instancedItem;
        protected InventoryItemData _inventoryItemData;
        private IInventoryManager _inventoryManager;
        private IGameStateProvider _gameStateProvider;

        protected bool HaveBuyButton => buyButton != null;

        /// <summary>
        /// Holds the most recently added UIItemToolTip3D; AddEvent wires whichever one is stored
        /// here, and OnDestroy unwires that same one.
        /// </summary>
        protected UIItemToolTip3D _toolTip3D;
        public UIItemToolTip3D UIItemToolTip3D => _toolTip3D;

        public Transform ItemContainer => itemContainer;

        /// <summary>
        /// Owner of the shared shop spotlight; Awake and AddTooltipEventLight resolve it from the
        /// shared container only when it is still null.
        /// </summary>
        protected IShopItem3DProvider _shopItem3DProvider;

        private CursorManager _cursorManager;
        private ICharacterStatProvider _characterStatProvider;

        /// <summary>
        /// Raised with the item on a left click that HandleOnClick lets through.
        /// </summary>
        public event Action<InstancedItem> OnPurchase;
        /// <summary>
        /// Raised when the buy button or a tooltip hit target is hovered.
        /// </summary>
        public event Action<InstancedItem> OnHover;
        /// <summary>
        /// Raised first thing in OnDestroy, before any handlers are removed.
        /// </summary>
        public event Action<UIShopItem3D> OnItemDestroy;
        /// <summary>
        /// Raised by EmitOnInternalHideTooltip; AddEventLight hooks it to end the shared light.
        /// </summary>
        public event Action OnInternalHideTooltip;
        /// <summary>
        /// Raised by EmitOnInternalShowTooltip; AddEventLight hooks it to start and place the
        /// shared light.
        /// </summary>
        public event Action OnInternalShowTooltip;

        public InstancedItem InstancedItem => _instancedItem;

        /// <summary>
        /// Empty marker object parented to this transform and placed at the model's top centre;
        /// SetLight offsets its position to aim the shared spotlight.
        /// </summary>
        private GameObject lightObject;

        /// <summary>
        /// Upper bound corner in the child's own mesh space, chosen after the z ordering swap.
        /// </summary>
        private Vector3 localPositionToChild;
        /// <summary>
        /// Holds the world-space result of TransformPoint on localPositionToChild.
        /// </summary>
        private Vector3 localPositionToThisTransform;

        /// <summary>
        /// A world-space point near the model's top corner; GetPositionShowToolTip returns its y
        /// and z.
        /// </summary>
        private Vector3 localPositionTooltipTransform;

        private ISoundPlayer _soundPlayer;

        /// <summary>
        /// Current lock state, changed only through SetLock.
        /// </summary>
        public bool IsLock => _isLock;

        /// <summary>
        /// Raised after SetLock changes the state; Awake subscribes SetLockTagObject so the tag
        /// animation follows every change.
        /// </summary>
        public event Action<bool> OnLockItem;

        /// <summary>
        /// Falls back to -1 when no item has been set.
        /// </summary>
        private int ItemKillCount => _instancedItem?.KillCount ?? -1;

        /// <summary>
        /// Rebuilds the slot for a new item: resets the lock, clears the container, spawns the
        /// model through one of two branches (weapons or other item data), then creates the tooltip
        /// position marker, the rarity VFX and the price. isTempItem changes where tooltip
        /// components go and suppresses the colliders added for shop items.
        /// </summary>
        public virtual void SetItem(InstancedItem item, Vector3 scale, bool isTempItem = false)
        {
            _instancedItem = item;
            _inventoryItemData = item.ItemData;
            _isTempItem = isTempItem;
            // Returns early when already unlocked, so a fresh slot makes no sound; a locked slot
            // plays the OFF sound and runs the unlock animation.
            SetLock(false);
            // Removes the previous model and VFX before spawning, so only one model lives in the
            // container.
            itemContainer.transform.ClearChildren();

            if (item.ItemData is InventoryWeaponData)
            {
                // Grid prefabs are used whole when useGridPrefab is set, otherwise the mounted
                // prefab; both get weaponScale times the item's per-axis scale.
                _item3DObj = InstantiateItemPrefab(
                    item.ItemData.useGridPrefab ? item.ItemData.gridPrefab : item.ItemData.mountedPrefab
                    , itemContainer.transform, weaponScale, scale);
                _item3DObj.SetLayer(gameObject.layer);
                // The copy keeps its meshes but loses GridItemController; Destroy takes effect at
                // the end of the frame, so the component still exists for the rest of this call.
                if (item.ItemData.useGridPrefab)
                    Destroy(_item3DObj.GetComponent<GridItemController>());
                // GetComponentsInChildren includes the root itself, so every active transform in
                // the model ends up on this slot's layer.
                foreach (Transform child in _item3DObj.GetComponentsInChildren<Transform>())
                {
                    child.gameObject.SetLayer(gameObject.layer);
                }

                if (_item3DObj.transform.childCount > 0)
                {
                    // Walks direct children of the model; each child may get its own tooltip,
                    // collider, anchors and light marker.
                    for (int i = 0; i < _item3DObj.transform.childCount; i++)
                    {
                        GameObject childObj = _item3DObj.transform.GetChild(i).gameObject;
                        // For a non-temporary grid prefab, every pass works on the model root
                        // instead of the child, so the whole model acts as one hit target.
                        if(item.ItemData.useGridPrefab && !_isTempItem)
                            childObj = _item3DObj.transform.gameObject;
                        bool isNewToolTip = false;
                        // Temporary items put one tooltip on the child's parent (the model root);
                        // later passes find it already there and create nothing.
                        if (isTempItem)
                        {
                            if (childObj.transform.parent.GetComponent<UIItemToolTip3D>() == null)
                            {
                                _toolTip3D = childObj.transform.parent.gameObject.AddComponent<UIItemToolTip3D>();
                                isNewToolTip = true;
                            }
                        }
                        else if (!item.ItemData.useGridPrefab || i == 0)
                        {
                            
                            _toolTip3D = childObj.AddComponent<UIItemToolTip3D>();
                            isNewToolTip = true;
                        }

                        // Only newly created tooltips are set up and wired, so AddEvent runs once
                        // per tooltip component and handlers are not stacked.
                        if (isNewToolTip)
                        {
                            _toolTip3D.Setup(_instancedItem, this, isTempItem);
                            _toolTip3D.TooltipDelay = 0.25f;
                            AddEvent();
                        }
                        
                        // Shop (non-temporary) non-grid children get a convex MeshCollider; grid
                        // prefabs and temporary items get no collider here.
                        if (!isTempItem)
                        {
                            if(!item.ItemData.useGridPrefab)
                                childObj.AddComponent<MeshCollider>().convex = true;
                        }

                        // Uses the first MeshFilter in the child's subtree; since the field is
                        // overwritten each pass, the last child with a mesh decides the anchors
                        // and the VFX source.
                        var childMesh = childObj.GetComponentsInChildren<MeshFilter>();
                        if (childMesh.Length > 0)
                        {
                            childMeshFilter = childMesh[0];
                            if (childMeshFilter)
                            {
                                var childRenderer = childObj.GetComponentsInChildren<MeshRenderer>();
                                if (childRenderer.Length > 0)
                                {
                                    childMeshRenderer = childRenderer[0];
                                }

                                // Mesh bounds are in the mesh's local space; the max and min
                                // corners are converted to world space so the anchors follow the
                                // child's rotation and scale.
                                Bounds bounds = childMeshFilter.sharedMesh.bounds;
                                Vector3 max = bounds.center + (bounds.extents);
                                Vector3 min = bounds.center - (bounds.extents);
                                Vector3 worldMax = childObj.transform.TransformPoint(max);
                                Vector3 worldMin = childObj.transform.TransformPoint(min);
                                Vector3 worldCenter = childObj.transform.TransformPoint(bounds.center);
                                // Keeps worldMax as the corner further along world +z, swapping
                                // the local corners too so they stay paired; e.g. a child turned
                                // 180° about y maps local max to the lower world z and triggers
                                // the swap.
                                if (worldMax.z < worldMin.z)
                                {
                                    (worldMax, worldMin) = (worldMin, worldMax);
                                    (max, min) = (min, max);
                                }

                                localPositionTooltipTransform = worldMax;
                                // When the x axis is mirrored in world space, e.g. worldMax.x =
                                // -0.5 with worldCenter.x = 0, the anchor takes worldMin.x so it
                                // stays on the +x side of the model.
                                if (worldCenter.x > worldMax.x)
                                {
                                    localPositionTooltipTransform = new Vector3(worldMin.x, worldMax.y, worldMax.z);
                                }

                                // Weapons always use the (possibly swapped) max corner for the
                                // light and tooltip reference point.
                                localPositionToChild = max;
                                localPositionToThisTransform = childObj.transform.TransformPoint(localPositionToChild);
                                // One marker is made per child that has a mesh, at the child's
                                // local (0, maxY, 0) in world space; SetParent keeps that world
                                // position, and the field keeps only the last marker.
                                lightObject = new GameObject("Spot Light Position");
                                lightObject.transform.position = childObj.transform.TransformPoint(
                                    new Vector3(0, localPositionToChild.y, 0));
                                lightObject.transform.SetParent(transform);
                                lightObject.SetLayer(gameObject.layer);
                            }
                        }
                        // Transform.Find with a plain name only searches direct children, so only
                        // an immediate child called "ParticleSystem" gets its effects
                        // reconfigured.
                        if (childObj.transform.childCount > 0)
                        {
                            // Find the child transform named "ParticleSystem"
                            Transform particleSystemTransform = childObj.transform.Find("ParticleSystem");

                            if (particleSystemTransform != null)
                            {
                                ParticleSystem[] particleSystems =
                                    particleSystemTransform.GetComponentsInChildren<ParticleSystem>();
                                foreach (ParticleSystem particleSystem in particleSystems)
                                {
                                    // Stops and clears first because the main module's duration
                                    // cannot be changed while the system is playing.
                                    particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

                                    var main = particleSystem.main;
                                    main.duration = 5;

                                    var emmission = particleSystem.emission;
                                    // A system with no bursts gets one at time 0 using its rate as
                                    // the count, with a cycle count of 1.
                                    if (emmission.burstCount == 0)
                                    {
                                        emmission.SetBursts(new[]
                                                { new ParticleSystem.Burst(0, emmission.rateOverTime, 1, intervalTime) },
                                            1);
                                    }

                                    // The count is read before the rate is zeroed, so continuous
                                    // emission becomes a burst: a rate of 10 per second turns into
                                    // 10 particles per burst, repeated every intervalTime seconds
                                    // when the burst has several cycles.
                                    var burst = emmission.GetBurst(0);
                                    burst.count = emmission.rateOverTime;
                                    emmission.rateOverTime = 0;
                                    burst.repeatInterval = intervalTime;

                                    // Burst structs are copies, so the edited burst has to be
                                    // written back before Play restarts the system.
                                    emmission.SetBurst(0, burst);
                                    particleSystem.Play();
                                }
                            }
                        }
                    }
                }

                // Weapons take their emission material from a MountedItem on the model root;
                // without that component no material is taken in this branch.
                _mountedItem = _item3DObj.GetComponent<MountedItem>();
                if (_mountedItem)
                {
                    _weaponItemMaterialInstance = _mountedItem.InstancedMaterial;
                }
            }
            else if (item.ItemData != null)
            {
                // Non-weapons spawn only the first child of the grid prefab, scaled by itemScale,
                // and the copy is renamed after the grid prefab.
                _item3DObj = InstantiateItemPrefab(item.ItemData.gridPrefab.transform.GetChild(0).gameObject,
                    itemContainer.transform, itemScale, scale);
                _item3DObj.SetLayer(gameObject.layer);
                _item3DObj.name = item.ItemData.gridPrefab.transform.name;
                // Each direct child of the spawned copy gets its layer, a tooltip, anchors, a
                // collider and particle setup, as in the weapon branch.
                for (int i = 0; i < _item3DObj.transform.childCount; i++)
                {
                    GameObject childObj = _item3DObj.transform.GetChild(i).gameObject;
                    foreach (Transform child in childObj.GetComponentsInChildren<Transform>())
                    {
                        child.gameObject.SetLayer(gameObject.layer);
                    }

                    // Only the first child with a MeshRenderer gets a material copy; later
                    // children keep their shared materials and do not take part in emission.
                    if (_weaponItemMaterialInstance == null && childObj.GetComponent<MeshRenderer>() != null)
                    {
                        _weaponItemMaterialInstance =
                            Instantiate(childObj.GetComponent<MeshRenderer>().sharedMaterial);
                        childObj.GetComponent<MeshRenderer>().material = _weaponItemMaterialInstance;
                    }

                    // Starts the copied material with zero emission intensity so the hover tween
                    // fades in from dark; later passes find it already at 0.
                    if (_weaponItemMaterialInstance != null &&
                        _weaponItemMaterialInstance.HasFloat(EmissionIntensityID) &&
                        _weaponItemMaterialInstance.GetFloat(EmissionIntensityID) != 0)
                    {
                        _weaponItemMaterialInstance.SetFloat(EmissionIntensityID, 0);
                    }

                    bool isNewToolTip = false;
                    if (isTempItem)
                    {
                        if (childObj.transform.parent.GetComponent<UIItemToolTip3D>() == null)
                        {
                            _toolTip3D = childObj.transform.parent.gameObject.AddComponent<UIItemToolTip3D>();
                            isNewToolTip = true;
                        }
                    }
                    else
                    {
                        // Non-temporary items put a tooltip on every child, so each child is its
                        // own hover target.
                        _toolTip3D = childObj.AddComponent<UIItemToolTip3D>();
                        isNewToolTip = true;
                    }


                    if (isNewToolTip)
                    {
                        _toolTip3D.Setup(_instancedItem, this, isTempItem);
                        _toolTip3D.TooltipDelay = 0.25f;
                        AddEvent();
                    }
                    var childMesh = childObj.GetComponentsInChildren<MeshFilter>();
                    if (childMesh.Length > 0)
                    {
                        childMeshFilter = childMesh[0];
                        if (childMeshFilter)
                        {
                            var childRenderer = childObj.GetComponentsInChildren<MeshRenderer>();
                            if (childRenderer.Length > 0)
                            {
                                childMeshRenderer = childRenderer[0];
                            }

                            Bounds bounds = childMeshFilter.sharedMesh.bounds;
                            Vector3 max = bounds.center + (bounds.extents);
                            Vector3 min = bounds.center - (bounds.extents);
                            Vector3 worldMax = childObj.transform.TransformPoint(max);
                            Vector3 worldMin = childObj.transform.TransformPoint(min);
                            Vector3 worldCenter = childObj.transform.TransformPoint(bounds.center);
                            if (worldMax.z < worldMin.z)
                            {
                                (worldMax, worldMin) = (worldMin, worldMax);
                                (max, min) = (min, max);
                            }

                            localPositionTooltipTransform = worldMax;
                            if (worldCenter.x > worldMax.x)
                            {
                                localPositionTooltipTransform = new Vector3(worldMin.x, worldMax.y, worldMax.z);
                            }

                            // Picks whichever corner sits higher in world y, so the light marker
                            // is at the visual top even when the child is flipped; e.g. worldMax.y
                            // 0.2 against worldMin.y 0.8 selects min.
                            localPositionToChild = worldMax.y > worldMin.y ? max : min;
                            localPositionToThisTransform = childObj.transform.TransformPoint(localPositionToChild);
                            lightObject = new GameObject("Spot Light Position");
                            lightObject.transform.position = childObj.transform.TransformPoint(
                                new Vector3(0, localPositionToChild.y, 0));
                            lightObject.transform.SetParent(transform);
                            lightObject.SetLayer(gameObject.layer);
                            
                        }
                    }


                    if (!_isTempItem)
                    {
                        // Shop items get a BoxCollider fitted to the mesh bounds in the child's
                        // local space; without a mesh, the size is a unit cube divided by local x
                        // scale.
                        var boxCollider = item.ItemData.gridPrefab.GetComponent<BoxCollider>();
                        Vector3 center = Vector3.zero, size = Vector3.zero;
                        if (childMeshFilter)
                        {
                            Bounds bounds = childMeshFilter.sharedMesh.bounds;
                            center = bounds.center;
                            size = bounds.size;
                        }

                        var newBoxCollider = childObj.AddComponent<BoxCollider>();
                        newBoxCollider.center = childMeshFilter != null ? center : Vector3.zero;
                        // Example without a mesh: localScale.x of 0.5 gives a size of (2, 2, 2),
                        // which is one unit across in the parent's space.
                        newBoxCollider.size = childMeshFilter != null
                            ? size
                            : (Vector3.one / childObj.transform.localScale.x);
                    }

                    if (childObj.transform.childCount > 0)
                    {
                        // Find the child transform named "ParticleSystem"
                        Transform particleSystemTransform = childObj.transform.Find("ParticleSystem");

                        if (particleSystemTransform != null)
                        {
                            ParticleSystem[] particleSystems =
                                particleSystemTransform.GetComponentsInChildren<ParticleSystem>();
                            foreach (ParticleSystem particleSystem in particleSystems)
                            {
                                particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

                                var main = particleSystem.main;
                                main.duration = 5;

                                var emmission = particleSystem.emission;
                                if (emmission.burstCount == 0)
                                {
                                    emmission.SetBursts(new[]
                                            { new ParticleSystem.Burst(0, emmission.rateOverTime, 1, intervalTime) },
                                        1);
                                }

                                var burst = emmission.GetBurst(0);
                                burst.count = emmission.rateOverTime;
                                emmission.rateOverTime = 0;
                                burst.repeatInterval = intervalTime;

                                emmission.SetBurst(0, burst);
                                particleSystem.Play();
                            }
                        }
                    }
                }
                
            }

            // A new marker is created on every call and placed under the container's parent;
            // GetPositionShowToolTip adds its local x to the parents' offsets.
            posShowToolTipObj = new GameObject("Position Show Tool Tip");
            posShowToolTipObj.transform.SetParent(itemContainer.transform.parent);
            posShowToolTipObj.transform.localPosition = positionShowToolTip;

            // The VFX needs both a mesh filter and a renderer because its shape module emits from
            // that renderer's mesh; the subclass hook then receives the renderer's object.
            if (childMeshFilter && childMeshRenderer)
            {
                vfxObject = Instantiate(vfxPrefab, itemContainer.transform);
                vfxObject.SetLayer(gameObject.layer);
                // Placed at the model's spawn offset so the effect lines up with the model inside
                // the container.
                vfxObject.transform.localPosition = _item3DObj.transform.localPosition;
                _particleSystem = vfxObject.transform.GetComponent<ParticleSystem>();
                var partShape = _particleSystem.shape;
                partShape.meshRenderer = childMeshRenderer;
                AddVFXDissolveTemporaryItem(childMeshRenderer.gameObject);
            }

            // Runs last because it tints the VFX created just above and needs the item's rarity
            // and price.
            SetItemData(item);
        }

        /// <summary>
        /// Recomputes the tooltip anchor and the reference corner from the current transforms,
        /// without creating markers, tooltips or colliders, for use after the model moves or
        /// rotates. It measures the stored mesh's bounds against each child's transform in turn, so
        /// the last child sets the result. No item means no change.
        /// </summary>
        public void UpdatePositionTooltip()
        {
            if (_instancedItem == null)
                return;
            if (_instancedItem.ItemData is InventoryWeaponData)
            {
                if (_item3DObj.transform.childCount > 0)
                {
                    for (int i = 0; i < _item3DObj.transform.childCount; i++)
                    {
                        GameObject childObj = _item3DObj.transform.GetChild(i).gameObject;
                        if (childMeshFilter)
                        {
                            // The weapon branch also reassigns the renderer from each child, which
                            // becomes null for a child without its own MeshRenderer.
                            childMeshRenderer = childObj.GetComponent<MeshRenderer>();

                            Bounds bounds = childMeshFilter.sharedMesh.bounds;
                            Vector3 max = bounds.center + (bounds.extents);
                            Vector3 min = bounds.center - (bounds.extents);
                            Vector3 worldMax = childObj.transform.TransformPoint(max);
                            Vector3 worldMin = childObj.transform.TransformPoint(min);
                            Vector3 worldCenter = childObj.transform.TransformPoint(bounds.center);
                            if (worldMax.z < worldMin.z)
                            {
                                (worldMax, worldMin) = (worldMin, worldMax);
                                (max, min) = (min, max);
                            }

                            localPositionTooltipTransform = worldMax;
                            if (worldCenter.x > worldMax.x)
                            {
                                localPositionTooltipTransform = new Vector3(worldMin.x, worldMax.y, worldMax.z);
                            }

                            localPositionToChild = max;
                            localPositionToThisTransform = childObj.transform.TransformPoint(localPositionToChild);
                        }
                    }

                    // Returns once children exist; a weapon model with no children changes
                    // nothing.
                    return;
                }
            }
            else if (_instancedItem.ItemData != null)
            {
                for (int i = 0; i < _item3DObj.transform.childCount; i++)
                {
                    GameObject childObj = _item3DObj.transform.GetChild(i).gameObject;
                    BoxCollider boxCollider = childObj.GetComponent<BoxCollider>();
                    if (childMeshFilter)
                    {
                        Bounds bounds = childMeshFilter.sharedMesh.bounds;
                        Vector3 max = bounds.center + (bounds.extents);
                        Vector3 min = bounds.center - (bounds.extents);
                        Vector3 worldMax = childObj.transform.TransformPoint(max);
                        Vector3 worldMin = childObj.transform.TransformPoint(min);
                        Vector3 worldCenter = childObj.transform.TransformPoint(bounds.center);
                        if (worldMax.z < worldMin.z)
                        {
                            (worldMax, worldMin) = (worldMin, worldMax);
                            (max, min) = (min, max);
                        }

                        localPositionTooltipTransform = worldMax;
                        if (worldCenter.x > worldMax.x)
                        {
                            localPositionTooltipTransform = new Vector3(worldMin.x, worldMax.y, worldMax.z);
                        }

                        // Non-weapons again choose whichever corner is higher in world y, matching
                        // SetItem.
                        localPositionToChild = worldMax.y > worldMin.y ? max : min;
                        localPositionToThisTransform = childObj.transform.TransformPoint(localPositionToChild);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when the state is unchanged or when the game config has enableLockItemRoll
        /// off, in which case every call, SetItem's reset included, is skipped. Otherwise it plays
        /// the on or off UI sound and raises OnLockItem, which runs the tag animation.
        /// </summary>
        public void SetLock(bool isLock)
        {
            if (_isLock == isLock || !_gameStateProvider.GameConfig.enableLockItemRoll)
                return;
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _isLock = isLock;
            if (isLock == true)
            {
                _soundPlayer.PlayUISound(GameSoundID.UI_ItemToggleON01);
            }
            else
            {
                _soundPlayer.PlayUISound(GameSoundID.UI_ItemToggleOFF01);
            }

            OnLockItem?.Invoke(isLock);
        }

        /// <summary>
        /// Subscribed to OnLockItem in Awake; skips the animation when no lock tag is assigned.
        /// </summary>
        private void SetLockTagObject(bool isLock)
        {
            if (lockTagTransform != null)
            {
                SetLockTagAnimation(isLock);
            }
        }

        /// <summary>
        /// Empty hook that receives the object holding the model's mesh renderer once the VFX
        /// exists.
        /// </summary>
        protected virtual void AddVFXDissolveTemporaryItem(GameObject childObject)
        {
        }

        /// <summary>
        /// Spawns the prefab under the parent at offetSpawn plus the item's offset, applies the
        /// combined rotation to the world rotation, and sets the scale per axis with a zero item
        /// scale treated as 1. Example: parentScale (0.5, 0.5, 0.5) and item scale (2, 0, 1) give
        /// (1, 0.5, 0.5). It reads _instancedItem, so SetItem assigns that field first. The base
        /// version does not read deepChildScale; overrides receive it.
        /// </summary>
        protected virtual GameObject InstantiateItemPrefab(GameObject itemPrefab, Transform parentTransform,
            Vector3 parentScale, Vector3 deepChildScale)
        {
            GameObject _item3DObj = Instantiate(itemPrefab, parentTransform);
            _item3DObj.transform.localPosition = offetSpawn + _instancedItem.ItemData.offsetPosition;
            _item3DObj.transform.rotation =
                Quaternion.Euler(offsetRotation) * Quaternion.Euler(_instancedItem.ItemData.offsetRotation);
            // Stored so SetScale can reapply the same base scale later.
            _parentScale = parentScale;
            _item3DObj.transform.localScale = new Vector3(
                _parentScale.x * (_instancedItem.ItemData.scale.x != 0 ? _instancedItem.ItemData.scale.x : 1),
                _parentScale.y * (_instancedItem.ItemData.scale.y != 0 ? _instancedItem.ItemData.scale.y : 1),
                _parentScale.z * (_instancedItem.ItemData.scale.z != 0 ? _instancedItem.ItemData.scale.z : 1));

            return _item3DObj;
        }

        private void DebugMesh()
        {
            for (int i = 0; i < _item3DObj.transform.childCount; i++)
            {
                GameObject childObj = _item3DObj.transform.GetChild(i).gameObject;
                childObj.SetLayer(gameObject.layer);
                _weaponItemMaterialInstance =
                    Instantiate(childObj.GetComponent<MeshRenderer>().sharedMaterial);
                childObj.GetComponent<MeshRenderer>().material = _weaponItemMaterialInstance;

                if (_weaponItemMaterialInstance.HasFloat("_EmissionIntensity") &&
                    _weaponItemMaterialInstance.GetFloat("_EmissionIntensity") != 0)
                {
                    _weaponItemMaterialInstance.SetFloat("_EmissionIntensity", 0);
                }

                _toolTip3D = childObj.AddComponent<UIItemToolTip3D>();
                _toolTip3D.Setup(_instancedItem, this, false);
                AddEvent();

                var newBoxCollider = childObj.AddComponent<BoxCollider>();
                newBoxCollider.center = Vector3.zero;
                newBoxCollider.size = (Vector3.one / childObj.transform.localScale.x);
                childMeshFilter = childObj.GetComponent<MeshFilter>();
                if (childMeshFilter)
                {
                    childMeshRenderer = childObj.GetComponent<MeshRenderer>();
                    Bounds bounds = childMeshFilter.sharedMesh.bounds;
                    Vector3 max = bounds.center + (bounds.extents);
                    Vector3 min = bounds.center - (bounds.extents);
                    Vector3 worldMax = childObj.transform.TransformPoint(max);
                    Vector3 worldMin = childObj.transform.TransformPoint(min);
                    Vector3 worldCenter = childObj.transform.TransformPoint(bounds.center);
                    if (worldMax.z < worldMin.z)
                    {
                        (worldMax, worldMin) = (worldMin, worldMax);
                        (max, min) = (min, max);
                    }

                    localPositionTooltipTransform = worldMax;
                    if (worldCenter.x > worldMax.x)
                    {
                        localPositionTooltipTransform = new Vector3(worldMin.x, worldMax.y, worldMax.z);
                    }

                    localPositionToChild = max;
                    localPositionToThisTransform = childObj.transform.TransformPoint(localPositionToChild);

                    Dictionary<string, Vector3> keyValuePairs = new Dictionary<string, Vector3>();
                    keyValuePairs.Add("center", bounds.center);
                    keyValuePairs.Add("extents", bounds.extents);
                    keyValuePairs.Add("max", max);
                    keyValuePairs.Add("min", min);
                    keyValuePairs.Add("transformPointMax", worldMax);
                    keyValuePairs.Add("transformPointMin", worldMin);
                    keyValuePairs.Add("size", bounds.size);
                    keyValuePairs.Add("localPositionTooltipTransform",localPositionTooltipTransform);
                    foreach (var VARIABLE in keyValuePairs)
                    {
                        var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        cube.transform.SetParent(childObj.transform);
                        cube.transform.localPosition = VARIABLE.Value;
                        cube.transform.localScale = new Vector3(0.05f, 0.05f, 0.05f);
                        cube.name = VARIABLE.Key;
                        cube.SetLayer(gameObject.layer);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing without a buy button. The suffix is "g", or "hp" when the character can pay
        /// with health ("lp" when the current language is German). A price of 25 shows "25g" or
        /// "25hp". It is public so callers can refresh the text when the price changes.
        /// </summary>
        public void SetPrice(InstancedItem item)
        {
            if (!HaveBuyButton)
                return;

            // Resolved on first use, since nothing else sets this provider before SetPrice may
            // run.
            if (_characterStatProvider == null)
                _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            string currencySymbol = "g"; // gold
            if (_characterStatProvider.CanPayHpToBuyItem)
            {
                currencySymbol = "hp";
                if (LocalizationManager.CurrentLanguage == "German")
                    currencySymbol = "lp";
            }

            var priceItem = InventoryManager.GetBuyPrice(item);
            textItemPrice.text = $"{priceItem.ToString()}{currencySymbol}";
        }

        /// <summary>
        /// Sets the price and then colours the VFX by rarity; Simulate(2) advances the fresh system
        /// two seconds so it appears already running, and Play then resumes it from that state.
        /// </summary>
        private void SetItemData(InstancedItem item)
        {
            ItemRarity itemRarity = item.Rarity;

            SetPrice(item);

            if (vfxObject)
            {
                var find = colorScheme.vfxItem3DSchemes.colors.Find(x => x.tier == itemRarity);
                if (find != null)
                {
                    _particleSystem.startColor = find.colorPrimary;

                    _particleSystem.Simulate(2);
                    _particleSystem.Play();
                }
                else
                {
                    Destroy(vfxObject);
                }
            }
        }
        /// <summary>
        /// Resolves the inventory manager and game state provider from the shared container, and
        /// the shop provider only if it is still unset. When a buy button exists, hovering it runs
        /// HandleOnHover and also calls StartLight and SetLight directly, and leaving it runs
        /// HandleOnExit and EndLight; OnDestroy removes the same set.
        /// </summary>
        protected virtual void Awake()
        {

            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            if (_shopItem3DProvider == null)
            {
                _shopItem3DProvider = CoreLifetimeScope.SharedContainer.Resolve<IShopItem3DProvider>();
            }
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            
            if (HaveBuyButton)
            {
                buyButton.UIShopItem3D = this;
                buyButton.eventOnMouseClick += HandleOnClick;
                buyButton.eventOnMouseHover += HandleOnHover;
                buyButton.eventOnMouseExit += HandleOnExit;

                buyButton.eventOnMouseHover += _shopItem3DProvider.StartLight;
                buyButton.eventOnMouseHover += SetLight;
                buyButton.eventOnMouseExit += _shopItem3DProvider.EndLight;
            }

            // Makes the lock tag animation follow every lock change, including the reset in
            // SetItem.
            OnLockItem += SetLockTagObject;

            AddEventLight();
        }

        /// <summary>
        /// Links the internal show and hide events to the shared spotlight; RemoveEventLight must
        /// remove exactly what an override adds here.
        /// </summary>
        protected virtual void AddEventLight()
        {
            OnInternalShowTooltip += _shopItem3DProvider.StartLight;
            OnInternalShowTooltip += SetLight;
            OnInternalHideTooltip += _shopItem3DProvider.EndLight;
        }
        
        /// <summary>
        /// Lazily resolves the manager, so SetPrice and HandleOnClick also work when called before
        /// Awake has run.
        /// </summary>
        public IInventoryManager InventoryManager
        {
            get
            {
                if (_inventoryManager == null)
                {
                    _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
                }

                return _inventoryManager;
            }
        }
        /// <summary>
        /// Wires the tooltip stored in _toolTip3D: hovering it raises OnHover and starts emission,
        /// leaving ends emission, and clicking routes to HandleOnClick. When a buy button exists,
        /// the button records this tooltip and its hover and exit show and hide it. Called once for
        /// each newly created tooltip.
        /// </summary>
        protected virtual void AddEvent()
        {
            if (!_toolTip3D)
                return;

            _toolTip3D.eventOnMouseHover += HandleTooltipHover; // Emit On Tooltip Hover
            _toolTip3D.eventOnMouseHover += StartEmission;
            _toolTip3D.eventOnMouseExit += EndEmission;
            _toolTip3D.eventOnMouseClick += HandleOnClick;
            AddTooltipEventLight();
            if (!HaveBuyButton) return;
            buyButton.UIItemToolTip3D = _toolTip3D;
            buyButton.eventOnMouseHover += _toolTip3D.EventInternalShowTooltip;
            buyButton.eventOnMouseExit += _toolTip3D.InternalHideTooltip;
        }

        /// <summary>
        /// Resolves the shop provider when it is still unset, then hooks the tooltip's hover to
        /// start and place the light and its exit to end it.
        /// </summary>
        protected virtual void AddTooltipEventLight()
        {
            if (_shopItem3DProvider == null)
            {
                _shopItem3DProvider = CoreLifetimeScope.SharedContainer.Resolve<IShopItem3DProvider>();
            }

            _toolTip3D.eventOnMouseHover += _shopItem3DProvider.StartLight;
            _toolTip3D.eventOnMouseHover += SetLight;
            _toolTip3D.eventOnMouseExit += _shopItem3DProvider.EndLight;
        }

        /// <summary>
        /// Raises OnItemDestroy before anything is unwired, then removes every handler added in
        /// Awake, AddEventLight and AddEvent, in mirror order, for the tooltip stored in
        /// _toolTip3D.
        /// </summary>
        protected virtual void OnDestroy()
        {
            OnItemDestroy?.Invoke(this);
            OnLockItem -= SetLockTagObject;
            if (HaveBuyButton)
            {
                buyButton.eventOnMouseClick -= HandleOnClick;
                buyButton.eventOnMouseHover -= HandleOnHover;
                buyButton.eventOnMouseExit -= HandleOnExit;

                buyButton.eventOnMouseHover -= _shopItem3DProvider.StartLight;
                buyButton.eventOnMouseHover -= SetLight;
                buyButton.eventOnMouseExit -= _shopItem3DProvider.EndLight;
            }

            RemoveEventLight();
            if (!_toolTip3D)
                return;
            _toolTip3D.eventOnMouseHover -= StartEmission;
            _toolTip3D.eventOnMouseHover -= HandleTooltipHover;
            _toolTip3D.eventOnMouseExit -= EndEmission;
            _toolTip3D.eventOnMouseClick -= HandleOnClick;
            RemoveTooltipEventLight();
            if (!HaveBuyButton) return;
            buyButton.eventOnMouseHover -= _toolTip3D.EventInternalShowTooltip;
            buyButton.eventOnMouseExit -= _toolTip3D.InternalHideTooltip;
        }

        /// <summary>
        /// Mirror of AddEventLight; both are overridden together.
        /// </summary>
        protected virtual void RemoveEventLight()
        {
            OnInternalShowTooltip -= _shopItem3DProvider.StartLight;
            OnInternalShowTooltip -= SetLight;
            OnInternalHideTooltip -= _shopItem3DProvider.EndLight;
        }

        /// <summary>
        /// Mirror of AddTooltipEventLight.
        /// </summary>
        protected virtual void RemoveTooltipEventLight()
        {
            _toolTip3D.eventOnMouseHover -= _shopItem3DProvider.StartLight;
            _toolTip3D.eventOnMouseHover -= SetLight;
            _toolTip3D.eventOnMouseExit -= _shopItem3DProvider.EndLight;
        }

        /// <summary>
        /// Clicks are ignored while the inventory is in the Reroll, Expired or Locked state. Button
        /// 0 raises OnPurchase and button 1 toggles the lock; any other button does nothing.
        /// </summary>
        public void HandleOnClick(int mouse)
        {
            if (InventoryManager.InventoryState == InventoryState.Reroll || InventoryManager.InventoryState == InventoryState.Expired || InventoryManager.InventoryState == InventoryState.Locked)
                return;
            if (mouse == 0)
            {
                OnPurchase?.Invoke(this.InstancedItem);
            }
            else if (mouse == 1)
            {
                SetLock(!_isLock);
            }
        }

        /// <summary>
        /// Buy button hover: emission, light and OnHover together.
        /// </summary>
        protected void HandleOnHover()
        {
            StartEmission();
            _shopItem3DProvider.StartLight();
            OnHover?.Invoke(this.InstancedItem);
        }

        /// <summary>
        /// Tooltip hover only raises OnHover; emission and light come from their own subscriptions
        /// in AddEvent.
        /// </summary>
        protected void HandleTooltipHover()
        {
            OnHover?.Invoke(this.InstancedItem);
        }

        protected void HandleOnExit()
        {
            EndEmission();
            _shopItem3DProvider.EndLight();
        }

        /// <summary>
        /// Places the shared spotlight at the marker plus the provider's and the item's offsets,
        /// e.g. marker (0, 1, 0), provider (0, 0.5, -1) and item (0, 0.2, 0) give (0, 1.7, -1). The
        /// rotation is built from the sum of both Euler offsets. It does nothing before SetItem has
        /// made a marker.
        /// </summary>
        protected void SetLight()
        {
            if (lightObject == null || _instancedItem == null)
                return;
            var position = lightObject.transform.position +  _shopItem3DProvider.OffsetLightPosition + _instancedItem.ItemData.lightOffsetPosition;
            var rotation = Quaternion.Euler( _instancedItem.ItemData.lightOffsetRotation + _shopItem3DProvider.OffsetLightRotation);
            _shopItem3DProvider.SetLightObject(position , rotation);
        }


        private bool _isLock = false;

        /// <summary>
        /// A material without an _ENABLEEMISSION property never glows; a null material falls
        /// through to the second check and also does nothing. The first hover on a material whose
        /// flag is 0 turns on the keyword and flag, sets a white emission colour and copies the
        /// main texture into the emission texture, then starts the fade up.
        /// </summary>
        protected void StartEmission()
        {
            if (_weaponItemMaterialInstance != null && !_weaponItemMaterialInstance.HasFloat("_ENABLEEMISSION"))
                return;
    
            if (_weaponItemMaterialInstance && _instancedItem.ItemData.useEmission)
            {
                if (_weaponItemMaterialInstance.GetFloat("_ENABLEEMISSION") == 0)
                {
                    _weaponItemMaterialInstance.EnableKeyword("_ENABLEEMISSION");
                    _weaponItemMaterialInstance.SetFloat("_ENABLEEMISSION", 1);// Set Value
                    _weaponItemMaterialInstance.SetColor("_EmissionColor", Color.white);
                    var texture = _weaponItemMaterialInstance.GetTexture("_MainTex");
                    _weaponItemMaterialInstance.SetTexture("_EmissionTex",texture);
                }
          

                // If a tween is already running, kill it.
                if (_emissionSequence != null)
                {
                    // Kill(true) completes the old tween, snapping the intensity to its end value,
                    // so the new tween reads a settled start value; e.g. leaving mid-fade and
                    // hovering again snaps to 0 and then rises to the target.
                    _emissionSequence.Kill(true);
                    _emissionSequence = null;
                }


                _emissionSequence = WeaponItemEmission(targetEmissionValue);
            }
        }

        /// <summary>
        /// Fades the intensity back to 0 under the same useEmission condition, without touching the
        /// keyword or flag set by StartEmission.
        /// </summary>
        protected void EndEmission()
        {
            if (_weaponItemMaterialInstance && _instancedItem.ItemData.useEmission)
            {
                // If a tween is already running, kill it.
                if (_emissionSequence != null)
                {
                    _emissionSequence.Kill(true);
                    _emissionSequence = null;
                }

                _emissionSequence = WeaponItemEmission(0);
            }
        }

        // Method to perform the tweening of the emission value
        private Sequence WeaponItemEmission(float targetValue)
        {
            Sequence seq = DOTween.Sequence();
            if(_weaponItemMaterialInstance != null && _weaponItemMaterialInstance.HasFloat("_EmissionIntensity"))
            {
                // Get the current emission value
                float currentValue = _weaponItemMaterialInstance.GetFloat("_EmissionIntensity");

                Tween ct = DOTween.To(() => currentValue,
                    x =>
                    {
                        _weaponItemMaterialInstance.SetFloat("_EmissionIntensity", x);
                    },
                    targetValue, durationEmission);
                seq.Append(ct);
            }


            return seq;
        }

        /// <summary>
        /// Position along animationItemDynamic for the bob; it wraps to 0 after the curve's last
        /// key.
        /// </summary>
        protected float timer;

        private void Update()
        {
            SetItemDynamic();
        }

        /// <summary>
        /// Rewrites the model's whole local position each frame from the base offsets plus the
        /// curve offset on y. Example: speed 1 and last key time 2 means the timer passes 2 after
        /// about two seconds and resets; that frame still uses the value just past the end.
        /// </summary>
        protected virtual void SetItemDynamic()
        {
            if (_item3DObj == null)
                return;
            timer += speedItemDynamic * Time.deltaTime;
            Vector3 itemPosition = _item3DObj.transform.localPosition;

            itemPosition = new Vector3(offetSpawn.x + _instancedItem.ItemData.offsetPosition.x
                , offetSpawn.y + _instancedItem.ItemData.offsetPosition.y + (animationItemDynamic.Evaluate(timer) * animationScale)
                , offetSpawn.z + _instancedItem.ItemData.offsetPosition.z);
            _item3DObj.transform.localPosition = itemPosition;
            float t = animationItemDynamic[animationItemDynamic.length - 1].time;
            if (timer > t)
            {
                timer = 0;
            }
        }

        /// <summary>
        /// Reapplies the same rotation formula that InstantiateItemPrefab uses.
        /// </summary>
        protected virtual void SetRotation()
        {
            _item3DObj.transform.rotation =
                Quaternion.Euler(offsetRotation) * Quaternion.Euler(_instancedItem.ItemData.offsetRotation);
        }

        /// <summary>
        /// Rebuilds the spawn scale from the stored base scale, with the same zero-as-one rule.
        /// </summary>
        protected virtual void SetScale()
        {
            _item3DObj.transform.localScale = new Vector3(
                _parentScale.x * (_instancedItem.ItemData.scale.x != 0 ? _instancedItem.ItemData.scale.x : 1),
                _parentScale.y * (_instancedItem.ItemData.scale.y != 0 ? _instancedItem.ItemData.scale.y : 1),
                _parentScale.z * (_instancedItem.ItemData.scale.z != 0 ? _instancedItem.ItemData.scale.z : 1));
        }

        /// <summary>
        /// Resolves the tooltip manager on each call and picks a tooltip by item data; when none
        /// exists nothing happens. Showing passes BuildTooltip as the callback that fills the
        /// content.
        /// </summary>
        public virtual void ShowTooltip(bool isShow)
        {
            var inventoryTooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>();
            var tooltip = inventoryTooltipManager.ResolveTooltip(_instancedItem.ItemData);
            if (tooltip == null)
                return;

            if (isShow)
                tooltip.ShowTooltip<UIShopItem3D>(BuildTooltip, this);
            else
                tooltip.Hide();
        }

        /// <summary>
        /// Fills the tooltip in a fixed order: item header, title, tags, then a weapon or
        /// non-weapon stat block, then descriptions, then consumable routine lines. All translated
        /// headers are fetched up front, whether or not they end up shown.
        /// </summary>
        protected virtual void BuildTooltip(TooltipBuilder builder)
        {
            var itemName = TranslationUtil.GetTermTranslationSafe(_instancedItem.ItemData.GetTermItemName(),
                _instancedItem.ItemData.itemName);
            var damageName = TranslationUtil.GetTermTranslationSafe(ItemStatID.BaseDamage.GetItemStat());
            var attackSpeedHeader =
                TranslationUtil.GetTermTranslationSafe(ItemStatID.BaseAttackSpeed.GetItemStat());
            var critChanceHeader = TranslationUtil.GetTermTranslationSafe(ItemStatID.CritChance.GetItemStat());
            var critModifierHeader = TranslationUtil.GetTermTranslationSafe(ItemStatID.CritModifier.GetItemStat());

            var rangeHeader = TranslationUtil.GetTermTranslationSafe(ItemStatID.Range.GetItemStat());
            var lifeStealHeader = TranslationUtil.GetTermTranslationSafe(ItemStatID.LifeSteal.GetItemStat());

            var dmgPerSecond = TranslationUtil.GetTermTranslationSafe("Item_Stat_DPS");
            var scalingHeader = TranslationUtil.GetTermTranslationSafe("Item_Stat_Scaling");

            var blockDamageHeader = TranslationUtil.GetTermTranslationSafe("Item_Stat_Block_Damage");
            var cooldownBlockHeader = TranslationUtil.GetTermTranslationSafe("Item_Stat_Cooldown_Block");
            var superCritChance = TranslationUtil.GetTermTranslationSafe("Item_Stat_SuperCritChance");
            var superCritModifier = TranslationUtil.GetTermTranslationSafe("Item_Stat_SuperCritModifier");
            var killCountTxt = TranslationUtil.GetTermTranslationSafe("Weapon_KillCount");
            var accuracyHeader = TranslationUtil.GetTermTranslationSafe(ItemStatID.Accuracy.GetItemStat());
            builder.AddItem(_instancedItem,true);
            builder.AddLine(itemName, UILineStyle.Title);
            List<string> tags = _instancedItem.ItemData.ListKeyTag();
            builder.AddLine(Utilities.TagString(tags), UILineStyle.Subtitle);
            // Weapon stats pair a base value tiered by rarity with a final value from the stat
            // provider; each delta passed to AddStatLine is final minus base.
            if (_instancedItem.ItemData is InventoryWeaponData weaponData)
            {
                var weaponStatProvider = CoreLifetimeScope.SharedContainer.Resolve<IWeaponStatProvider>();
                var damage = InventoryItemData.GetTieredDamage(weaponData.damage, _instancedItem.Rarity, 0f);
                var attackSpeed = InventoryItemData.GetTieredValue(weaponData.attackSpeed, _instancedItem.Rarity, 0f);
                var critChance = InventoryItemData.GetTieredValue(weaponData.critChance, _instancedItem.Rarity, 0f);
                var critModifier = InventoryItemData.GetTieredValue(weaponData.critModifier, _instancedItem.Rarity, 0f);
                var blockValue = InventoryItemData.GetTieredBlock(weaponData.blockValues, _instancedItem.Rarity, 0f);

                // The intrinsic accuracy value is passed into the damage and DPS lines.
                _instancedItem.GetIntrinsicStat(ItemStatID.DamageRollAccuracy, out var accuracy);

                {
                var finalDamage = weaponStatProvider.GetWeaponDamage(weaponData, _instancedItem.Rarity, _instancedItem);
                var finalAttackSpeed =
                    weaponStatProvider.GetWeaponAttackSpeed(weaponData, _instancedItem.Rarity, _instancedItem);
                var finalCritChance =
                    weaponStatProvider.GetWeaponCritChance(weaponData, _instancedItem.Rarity, _instancedItem);
                var finalCritModifier =
                    weaponStatProvider.GetWeaponCritModifier(weaponData, _instancedItem.Rarity, _instancedItem);
                var finalBlockValue = weaponStatProvider.GetShieldBlockValue(weaponData, _instancedItem.Rarity, _instancedItem);
                var projectileNumber =
                    weaponStatProvider.GetWeaponProjectiles(weaponData, _instancedItem.Rarity, _instancedItem);
                var finalCooldownShield = weaponStatProvider.GetWeaponCooldownShield(weaponData, _instancedItem.Rarity, _instancedItem);

                builder.AddSpacer(16);


                // Non-shield weapons show damage, scaling, DPS, crit, range, life steal, accuracy
                // and a few special stat lines; shields show only block damage here.
                if (!weaponData.isShieldItem)
                {
                    builder.AddStatLine(damageName, finalDamage, finalDamage - damage.baseDamage, "",
                        damage.baseDamage, true, WeaponStatType.Normal, projectileNumber,
                        accuracy);
                    builder.AddScalingDescriptionLine(scalingHeader, damage);
                    // DPS appears only when the base attack speed is non-zero; it divides damage
                    // by the attack time, e.g. final damage 20 and attack time 0.5 s give 40.
                    if (attackSpeed != 0)
                    {
                        builder.AddStatLine(dmgPerSecond, finalDamage / finalAttackSpeed,
                            (finalDamage - damage.baseDamage) / finalAttackSpeed , "", damage.baseDamage/attackSpeed,
                            true, WeaponStatType.DamagePerSecond,
                            projectileNumber, accuracy);
                    }

                    // Crit chance is held as a fraction and shown as a percentage: 0.15 shows 15 %
                    // and a delta of 0.05 shows 5 %.
                    var delta = finalCritChance - critChance;
                    builder.AddStatLine(critChanceHeader, finalCritChance * 100, delta * 100, "%",
                        critChance * 100, true, WeaponStatType.Percentage, 0, 0);
                    var deltaMod = finalCritModifier - critModifier;
                    builder.AddStatLine(critModifierHeader, finalCritModifier, deltaMod, "",
                        critModifier, true, WeaponStatType.CritDamage, 0, 0);
                    TooltipBuilder.AppendDetailedStatLine(rangeHeader, StatDisplayMode.OpacityFilled, builder, weaponData.range,
                        _instancedItem, null, ItemStatID.Range, true, weaponStatProvider, WeaponStatType.Range);
                    TooltipBuilder.AppendDetailedStatLine(lifeStealHeader, StatDisplayMode.Percentage, builder, weaponData.lifeSteal,
                        _instancedItem, null, ItemStatID.LifeSteal, true, weaponStatProvider, WeaponStatType.LifeSteal);
                    TooltipBuilder.AppendDetailedStatLine(accuracyHeader, StatDisplayMode.Percentage, builder, weaponData.secondaryStats,
                        _instancedItem, null, ItemStatID.Accuracy, true, weaponStatProvider, WeaponStatType.Percentage);
                    
                    // One empty list is shared by the three AppendStatLine calls that follow.
                    var statPowerUps = new List<ItemPowerUp>();
                    TooltipBuilder.AppendStatLine(builder, _instancedItem, statPowerUps, ItemStatID.MarkTarget, true, WeaponStatType.MarkTarget);
                    TooltipBuilder.AppendStatLine(builder, _instancedItem, statPowerUps, ItemStatID.DamageRollAccuracy, true, WeaponStatType.LongTermConsciousness);
                    TooltipBuilder.AppendStatLine(builder, _instancedItem, statPowerUps, ItemStatID.Summon, true, WeaponStatType.Summon);
                }
                else
                {
                    // The block line's suffix is a space plus the translated damage header.
                    var deltaBlockValue = finalBlockValue - blockValue.value;
                    builder.AddStatLine(blockDamageHeader, finalBlockValue, deltaBlockValue, " " + damageName,
                        blockValue.value, true, WeaponStatType.BlockDamage, 0, 0);
                }

                // Shields show their block cooldown and other weapons their attack time, both
                // against the base attack speed; the delta is absolute, so base 1.0 against final
                // 0.8 gives 0.2.
                float finalAttackSpeedHeaderValue = weaponData.isShieldItem ? finalCooldownShield : finalAttackSpeed;
                var deltaAttackSpeed = System.Math.Abs(finalAttackSpeedHeaderValue - attackSpeed);
                builder.AddStatLine(weaponData.isShieldItem ? cooldownBlockHeader : attackSpeedHeader, finalAttackSpeedHeaderValue,
                    deltaAttackSpeed, "s", attackSpeed, true, WeaponStatType.Time, 0, 0);

                if (_characterStatProvider == null)
                    _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
                // Super crit lines pass a zero delta and the final value as the base, so they show
                // no change.
                if (_characterStatProvider.AllowSuperCrit)
                {
                    var superCritValue =
                        weaponStatProvider.GetWeaponSuperCritChance(weaponData, _instancedItem.Rarity, _instancedItem) *
                        100;
                    var superCritMod =
                        weaponStatProvider.GetWeaponSuperCritModifier(weaponData, _instancedItem.Rarity, _instancedItem);

                    builder.AddStatLine(superCritChance, superCritValue, 0, "%", superCritValue, true,
                        WeaponStatType.Percentage, 0, 0);
                    builder.AddStatLine(superCritModifier, superCritMod, 0, "", superCritMod, true,
                        WeaponStatType.CritDamage, 0, 0);
                }
                
                AddPowerupLines();

                // A StasisMiracle perk whose categories match any of the item's tags turns on the
                // kill count line even for weapons that do not count kills.
                IEnumerable<CharacterPerk> perks = _characterStatProvider.CharacterData.perks;
                var hasCharacterPerk = perks.Any(p =>
                {
                    return p.perkType == CharacterPerk.PerkType.StasisMiracle &&
                           p.categories.Any(category => _instancedItem.HasTag(category));
                });

                var hasKillCount = weaponData.IsKillCount() || hasCharacterPerk;
                
                // Kill counts appear only for temporary items; ItemKillCount is -1 if no item is
                // set.
                if (_isTempItem && hasKillCount)
                {
                    builder.AddSpacer(0);
                    builder.AddLine(killCountTxt, ItemKillCount, UILineStyle.Custom);
                }

                // Runtime bonuses show a damage bonus line when it is above 0, then one line for
                // each stored powerup bonus.
                if (weaponData.showBonusRuntimePowerup)
                {
                    if (_instancedItem != null)
                    {
                        if (weaponData.showDamageBonus && _instancedItem.DamageBonus > 0)
                        {
                            builder.AddSpacer(0);
                            builder.AddLine(damageName, _instancedItem.DamageBonus,
                                UILineStyle.Custom);
                        }
                        // a foreach loop that also destructs!
                       if(_instancedItem.runtimeBonusPowerup != null)
                        foreach (var (powerUpStatId, bonusDmg) in _instancedItem.runtimeBonusPowerup)
                        {
                            builder.AddSpacer(0);
                            // Powerups without a translation fall back to the stat ID's name.
                            var statName = TranslationUtil.GetTermTranslationSafe(
                                I2TermsUtility.GetPowerup(powerUpStatId.ToString()), powerUpStatId.ToString());
                            builder.AddLine(statName, bonusDmg, UILineStyle.Custom);
                        }
                    }
                }
                
                }
            }
            else // else = not a weapon
            {
                // dynamic in game description
                 if (_instancedItem.ItemData.hasStatInGame)
                 {
                     foreach (var stat in _instancedItem.ItemData.statInGames)
                     {
                         var hasStatInGameDescription = TranslationUtil.GetTermStatInGame(_instancedItem.ItemData, _instancedItem,
                             builder.StyleManifest, _characterStatProvider, stat);
                        builder.AddLine(hasStatInGameDescription,UILineStyle.Default);
                     }
                 }

                AddPowerupLines();
            }

            // The main description is added when its key exists, and each behaviour routine adds
            // its own text plus an optional in-game line. When neither added anything, the main
            // description is added as a fallback, so an item with no key and no routines still
            // gets one.
            if (_instancedItem.ItemData.hasDescription)
            {
                var needBackupDescription = false;
                if (TranslationUtil.HasI2Key(I2TermsUtility.GetItemDescription(_instancedItem.ItemData.ItemID)))
                {
                    var desStr = TranslationUtil.GetTermDescription(_instancedItem.ItemData, _instancedItem);
                    builder.AddLine(desStr, UILineStyle.Description);
                    needBackupDescription = true;
                }
                
                if (_instancedItem.ItemData.behaviourRoutines != null 
                    && _instancedItem.ItemData.behaviourRoutines.Count > 0)
                {
                    foreach (var behaviourRoutine in _instancedItem.ItemData.behaviourRoutines)
                    { 
                        var str = TranslationUtil.GetTermDescription(behaviourRoutine);
                        builder.AddLine(str, UILineStyle.Description);
                        if (!string.IsNullOrEmpty(behaviourRoutine.DescriptionInGame()))
                            builder.AddLine(behaviourRoutine.DescriptionInGame(), UILineStyle.Description);
                        needBackupDescription = true;
                    }
                }
                
                if (!needBackupDescription)
                {
                    var desStr = TranslationUtil.GetTermDescription(_instancedItem.ItemData, _instancedItem);
                    builder.AddLine(desStr, UILineStyle.Description);
                }

                // The in-game description and the extra terms lines are added after the main text,
                // each only when its flag is set.
                if (_instancedItem.ItemData.hasDescriptionInGame)
                {
                    var desStrInGame = TranslationUtil.GetTermDescriptionInGame(_instancedItem.ItemData, _instancedItem,
                        builder.StyleManifest, _characterStatProvider);
                    builder.AddLine(desStrInGame, UILineStyle.Description);
                }

                if (_instancedItem.ItemData.hasTermsDescription)
                {
                    foreach (var descriptionTerms in _instancedItem.ItemData.descriptionTermsList)
                    { 
                        var terms = TranslationUtil.GetTermDescription(_instancedItem.ItemData, _instancedItem, null,
                            descriptionTerms);
                        builder.AddLine(terms, UILineStyle.TermsDescription);
                    }

                }
            }

            // Each consumable routine looks up "ROUTINE_" plus its key, with the routine's own
            // text as the fallback. A plural form is used only when the "_PLURAL" key exists;
            // otherwise null is passed.
            if (_instancedItem.ItemData.isConsumable)
            {
                foreach (var routine in _instancedItem.ItemData.routines)
                {
                    if (routine.routine != null)
                    {
                        var key = "ROUTINE_" + routine.routine.i2Key;
                        var keyPrural = key + "_PLURAL";
                        var des = routine.routine.Description(routine);
                        var finalDes = TranslationUtil.GetTermTranslationSafe(key, des);

                        var finalPluralDes = TranslationUtil.HasI2Key(keyPrural) ?
                            TranslationUtil.GetTermTranslationSafe(keyPrural, des) : null;

                        builder.AddLine(routine.routine.Description(routine,finalDes,finalPluralDes),UILineStyle.Default);
                    }
                }
            }

            // Powerups
            void AddPowerupLines()
            {
                builder.AddSpacer(16);
                foreach (var iPowerup in _instancedItem.ItemData.powerups)
                {
                    var powerup = iPowerup;
                    var powerupStatIDTxt =
                        TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(powerup.powerupStatID.ToString()),
                            powerup.powerupStatID.ToString());
                    var statDM = Powerup.GetDisplayMode(powerup.powerupStatID);
                    builder.AddFormattedStatLine(powerupStatIDTxt, powerup, statDM, UILineStyle.Default);
                }

                // add dynamic from dynamic powerups
                if (_instancedItem.ItemData.dynamicPowerups != null 
                    && _instancedItem.ItemData.dynamicPowerups.Count > 0)
                {
                    foreach (var dynamicPowerUp in _instancedItem.ItemData.dynamicPowerups)
                    {
                        var des = TranslationUtil.GetTermTranslationItemDynamicPowerUp(dynamicPowerUp);
                        builder.AddLine(des, UILineStyle.Default);
                    }
                }

                if (_instancedItem.ItemData.nativeResolvers != null 
                    && _instancedItem.ItemData.nativeResolvers.Count > 0 
                    && !_instancedItem.ItemData.isNativeResolversDes)
                {
                    foreach (var nativeResolver in _instancedItem.ItemData.nativeResolvers)
                    {
                        var des = nativeResolver.GetDescription();
                        builder.AddLine(des, UILineStyle.Default);
                    }
                }

                if (_instancedItem.ItemData.isUpgradeable)
                {
                    var key = "Item_Upgrade_" + _instancedItem.ItemData.ItemID;
                    var str = TranslationUtil.GetTermTranslationSafe(key," ");
                    builder.AddLine(str, UILineStyle.Default);
                }
            }
        }

        /// <summary>
        /// Raises OnInternalHideTooltip, which AddEventLight has linked to ending the shared light.
        /// </summary>
        public void EmitOnInternalHideTooltip()
        {
            OnInternalHideTooltip?.Invoke();
        }

        /// <summary>
        /// Raises OnInternalShowTooltip, which AddEventLight has linked to starting and placing the
        /// shared light.
        /// </summary>
        public void EmitOnInternalShowTooltip()
        {
            OnInternalShowTooltip?.Invoke();
        }

        /// <summary>
        /// Adds the x of the marker, this object's parent and its grandparent's local positions,
        /// then keeps the larger of that and the anchor's x. Example: a sum of 0.9 against an
        /// anchor x of 0.6 gives 0.9. Needs SetItem to have made the marker and needs two parent
        /// levels.
        /// </summary>
        public Vector3 GetPositionShowToolTip()
        {
            Transform tempParent = this.transform.parent;
            float xLocalPositionShowToolTip =
                (this.posShowToolTipObj.transform.localPosition + tempParent.localPosition +
                 tempParent.parent.localPosition).x;
            xLocalPositionShowToolTip =
                xLocalPositionShowToolTip > localPositionTooltipTransform.x
                    ? xLocalPositionShowToolTip
                    : localPositionTooltipTransform.x;
            return new Vector3(xLocalPositionShowToolTip, localPositionTooltipTransform.y,
                localPositionTooltipTransform.z);
        }



        [Header("ShakeConfig")] [SerializeField]
        private float shakeDuration = 0.2f;

        [SerializeField] private float shakeStrength = 15f;
        [SerializeField] private int shakeVibrato = 25;

        [HeaderAttribute("VFX Item Setting")]
        [TooltipAttribute("If Item Have Own VFX")]
        [SerializeField] private float intervalTime = 2f;

        /// <summary>
        /// Length of each emission fade, up or down.
        /// </summary>
        [SerializeField] private float durationEmission = 0.5f;
        private Sequence _sequence;

        /// <summary>
        /// Kill(false) stops a running shake where it is instead of completing it, so a new shake
        /// starts from the current position.
        /// </summary>
        public void PlayErrorFeedback()
        {
            if (_sequence != null)
            {
                _sequence.Kill(false);
                _sequence = null;
            }

            _sequence = DOTween.Sequence();

            _sequence.Append(Shake());

            _sequence.Play();
        }

        private Tween Shake()
        {
            return transform.DOShakePosition(shakeDuration, shakeStrength, shakeVibrato);
        }

        /// <summary>
        /// Forwards a hover to the buy button as if the pointer entered it.
        /// </summary>
        public void ButtonBuyHover()
        {
            if (!HaveBuyButton) return;
            buyButton.MouseEnter();
        }

        /// <summary>
        /// Forwards a pointer exit to the buy button.
        /// </summary>
        public void ButtonBuyExit()
        {
            if (!HaveBuyButton) return;
            buyButton.MouseExit();
        }

        /// <summary>
        /// Forwards a left mouse press (button 0) to the buy button.
        /// </summary>
        public void ButtonBuyEnter()
        {
            if (!HaveBuyButton) return;
            buyButton.MouseDown(0);
        }

        /// <summary>
        /// Set by SetItem; decides where tooltips go, whether colliders are added and whether the
        /// kill count line is shown.
        /// </summary>
        private bool _isTempItem = false;

        /// <summary>
        /// Toggles the rarity VFX; does nothing when it was never created or was destroyed because
        /// no scheme matched the rarity.
        /// </summary>
        public void OnShowVfxSmoke(bool isShow)
        {
            if (vfxObject)
            {
                ParticleSystem particle = vfxObject.GetComponent<ParticleSystem>();
                if (isShow)
                {
                    particle.Play();
                }
                else
                {
                    particle.Stop();
                }
            }
        }

        #region Lock Tag Animation

        private Sequence _pinSequence;
        private Sequence _tagSequence;
        private Sequence _buttonParentSequence;

        /// <summary>
        /// Called through SetLockTagObject on every lock change; each direction kills the running
        /// tag and pin tweens first, so quick toggles restart cleanly.
        /// </summary>
        public void SetLockTagAnimation(bool isLock)
        {
            if (isLock)
            {
                LockAnimation();
            }
            else
            {
                UnlockAnimation();
            }
        }

        /// <summary>
        /// Kills tweens without completing them, shows the tag and resets tag and pin to zero scale
        /// at the start position. The tag then moves home over duration while reaching full scale
        /// in half of it, and the pin does the same after the delay. Example: duration 0.4 and
        /// delay 0.1 finish the tag at 0.4 and the pin at 0.5.
        /// </summary>
        private void LockAnimation()
        {
            if (_pinSequence != null)
            {
                _pinSequence.Kill(false);
                _pinSequence = null;
            }

            if (_tagSequence != null)
            {
                _tagSequence.Kill(false);
                _tagSequence = null;
            }

            if (_buttonParentSequence != null)
            {
                _buttonParentSequence.Kill(false);
                _buttonParentSequence = null;
            }

            _tagSequence = DOTween.Sequence();
            _pinSequence = DOTween.Sequence();
            lockTagTransform.gameObject.SetActive(true);
            // Set Tag Data
            lockTagAnimationSetup.tagTransform.localScale = Vector3.zero;
            lockTagAnimationSetup.tagTransform.localPosition = lockTagAnimationSetup.startLockPosition;

            // Set Pin Data
            lockTagAnimationSetup.pinTransform.localScale = Vector3.zero;
            lockTagAnimationSetup.pinTransform.localPosition = lockTagAnimationSetup.startLockPosition;

            // Tag
            _tagSequence.Append(lockTagAnimationSetup.tagTransform.DOLocalMove(Vector3.zero,
                lockTagAnimationSetup.duration));
            _tagSequence.Join(lockTagAnimationSetup.tagTransform.DOScale(Vector3.one, lockTagAnimationSetup.duration / 2));

            // Pin
            _pinSequence.Append(DOTween.To(
                () => 0f,
                (value) =>
                {
                },
                1f,
                lockTagAnimationSetup.delayBetweenPinAndTag));
            _pinSequence.Append(
                lockTagAnimationSetup.pinTransform.DOLocalMove(Vector3.zero, lockTagAnimationSetup.duration));
            _pinSequence.Join(
                lockTagAnimationSetup.pinTransform.DOScale(Vector3.one, lockTagAnimationSetup.duration / 2));
        }

        /// <summary>
        /// Snaps tag and pin to the locked pose, then each moves to the unlock target, pauses for a
        /// third of duration and shrinks over half of it, with the tag starting after the delay.
        /// Example: duration 0.3 and delay 0.1 end the pin at 0.55 and the tag at 0.65.
        /// </summary>
        private void UnlockAnimation()
        {
            if (_pinSequence != null)
            {
                _pinSequence.Kill(false);
                _pinSequence = null;
            }

            if (_tagSequence != null)
            {
                _tagSequence.Kill(false);
                _tagSequence = null;
            }

            _tagSequence = DOTween.Sequence();
            _pinSequence = DOTween.Sequence();

            // Set Pin Data
            lockTagAnimationSetup.pinTransform.localScale = Vector3.one;
            lockTagAnimationSetup.pinTransform.localPosition = Vector3.zero;

            // Set Tag Data
            lockTagAnimationSetup.tagTransform.localScale = Vector3.one;
            lockTagAnimationSetup.tagTransform.localPosition = Vector3.zero;

            // Pin
            _pinSequence.Append(
                lockTagAnimationSetup.pinTransform.DOLocalMove(lockTagAnimationSetup.targetUnlockPosition,
                    lockTagAnimationSetup.duration));
            _pinSequence.Append(DOTween.To(
                () => 0f,
                (value) =>
                {
                },
                1f,
                lockTagAnimationSetup.duration / 3));
            _pinSequence.Append(
                lockTagAnimationSetup.pinTransform.DOScale(Vector3.zero, lockTagAnimationSetup.duration / 2));

            // Tag
            _tagSequence.Append(DOTween.To(
                () => 0f,
                (value) =>
                {
                },
                1f,
                lockTagAnimationSetup.delayBetweenPinAndTag));
            _tagSequence.Append(lockTagAnimationSetup.tagTransform.DOLocalMove(
                lockTagAnimationSetup.targetUnlockPosition,
                lockTagAnimationSetup.duration));
            _tagSequence.Append(DOTween.To(
                () => 0f,
                (value) =>
                {
                },
                1f,
                lockTagAnimationSetup.duration / 3));
            _tagSequence.Append(
                lockTagAnimationSetup.tagTransform.DOScale(Vector3.zero, lockTagAnimationSetup.duration / 2));
            // The tag root is hidden only at the end of the tag sequence; LockAnimation
            // reactivates it if locking interrupts this.
            _tagSequence.AppendCallback(() => { lockTagTransform.gameObject.SetActive(false); });
        }

        #endregion
    }
}
