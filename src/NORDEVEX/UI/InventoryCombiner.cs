/*
 * Drives the inventory combine flow, in which a pinned item is chosen, matching items are picked
 * to be consumed, and a DOTween sequence dissolves them into it before it rises one tier.
 * BeginCombine sets how many picks are needed, ChoseAnotherItem toggles picks and counts down, and
 * UpdateCombine reports through OnUpdateUICombine whether Combine may run. Combine locks the flow
 * and builds one sequence from CombineByDissolve and the grid colour tweens. That sequence's
 * completion callback removes the consumed items, frees particles and material helpers, then calls
 * FinishCombine to reset the shared session state. Initialization must run first, since it
 * resolves the services that later calls use.
 */
namespace NORDEVEX.UI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.UI;
    using VContainer;
    using VLB;
    using Utils = VLB.Utils;

    /// <summary>
    /// Holds one combine session at a time in _combiningItem, _listAnotherItems, numberCombine and
    /// the lock flag; IsCombining is true from BeginCombine until FinishCombine clears the item.
    /// </summary>
    public class InventoryCombiner : MonoBehaviour, IInventoryCombiner
    {
        /// <summary>
        /// Duration of each grid and pin-highlight colour tween in the completion part of the
        /// sequence.
        /// </summary>
        [SerializeField] private float tweenDuration = 0.2f;
        [SerializeField] private Ease scaleEase = Ease.Linear;
        [SerializeField] private Ease translateEase = Ease.Linear;
        /// <summary>
        /// Scaled by the percent passed to Shake; with the default of 1 the full strength is used.
        /// </summary>
        [SerializeField] private Vector3 shakeStrength;

        [SerializeField] private float shakeDuration = 0.1f;
        [SerializeField] private int shakeVibrato = 10;
        [SerializeField] [Range(0, 1)] private float choseItemShakePercent = 0.3f;


        /// <summary>
        /// Written to _DissolveStep on materials that expose _USEDISSOLVE; of the two noise scales
        /// below, the arcane anvil one is used for upgrade sessions.
        /// </summary>
        [SerializeField] private float dissolveStep = 0.02f;
        [SerializeField] private float dissolveNoiseScale = 300;
        [SerializeField] private float dissolveNoiseScaleArcaneAnvil = 500;
        /// <summary>
        /// Length of each material fade from 0 to 1, and of the straight-line particle move used
        /// when no curve control points are found.
        /// </summary>
        [SerializeField] private float durationDissolve = 0.5f;
        [SerializeField] private Ease easeDissolve = Ease.Linear;
        [SerializeField] private Vector2 tilingUV = new Vector2(1, 1);

        /// <summary>
        /// Length of the curved trail-particle flight toward the combining item.
        /// </summary>
        [SerializeField] private float durationMovePartical = 0.5f;
        [SerializeField] private Ease easeMovePartical = Ease.OutQuad;
        /// <summary>
        /// Name of the child looked up on the spawned dissolve effect, whose particle shape is
        /// bound to the dissolved item's renderer.
        /// </summary>
        [SerializeField] private string meshParticleName = "MeshBurst";

        [Header("Inventory combine controller")] [SerializeField]
        private InventoryCombineController _controller;


        /// <summary>
        /// HDR colours the combining item's grid cells take in the first completion step, before
        /// the new tier's scheme colours are applied.
        /// </summary>
        [ColorUsage(true, true)] [SerializeField]
        private Color colorReadyUpdateTier;

        [ColorUsage(true, true)] [SerializeField]
        private Color colorInterReadyUpdateTier;

        [SerializeField] protected ColorSchemeCollection colorScheme;
        [ColorUsage(true, true)] [SerializeField] private Color dissolveColor;
        [SerializeField] private bool useCustomNoise;
        [SerializeField] private Vector2 offsetUV;
        [SerializeField] private Texture textureNoise;

        /// <summary>
        /// One instance is spawned per dissolved item and flown to the combining item.
        /// </summary>
        [SerializeField] private GameObject trailParticalPrefab;
        /// <summary>
        /// When false, InitializeDissolveVfx spawns nothing; when true, the anvil prefab is used
        /// for upgrade sessions and the weapon prefab otherwise.
        /// </summary>
        [SerializeField] private bool useDissolveVfx;
        [SerializeField] private GameObject weaponDissolveParticle;
        [SerializeField] private GameObject anvilDissolveParticle;

        [Header("All In One Config")] [SerializeField]
        private AllInOneCustomConfigManifest _allInOneCustomConfigManifest;

        [Header("Bezier Curve")] [SerializeField]
        private BezierCurveDataManifest _bezierCurveDataManifest;

        /// <summary>
        /// When set, each particle's curve type is drawn at random from all BezierCurveType values
        /// instead of using _curveType.
        /// </summary>
        [SerializeField] private bool isRandomCurveType;
        [SerializeField] private BezierCurveType _curveType;

        public event Action OnBeginCombine;
        public event Action OnFinishCombine;
        public event Action<bool> OnUpdateUICombine;

        private ISoundPlayer _soundPlayer;
        private IInventoryManager _inventoryManager;
        private IGameStateProvider _gameStateProvider;
        private ICharacterActor _characterActor;

        /// <summary>
        /// Items picked to be consumed; emptied by BeginCombine and by DestroyListAnotherItems
        /// after the sequence completes.
        /// </summary>
        private List<GridPlacedItem> _listAnotherItems = new List<GridPlacedItem>();
        /// <summary>
        /// Per-renderer material helpers for items being dissolved; disposed and cleared before
        /// each dissolve setup and again after completion.
        /// </summary>
        private List<InstancedMaterialHelper> helpers = new List<InstancedMaterialHelper>();
        /// <summary>
        /// Trail particles in flight; each destroys itself when its tween ends, and any left over
        /// are destroyed on completion.
        /// </summary>
        private List<GameObject> _objectsPartical = new List<GameObject>();

        private bool _initialized;

        private GridPlacedItem _combiningItem;
        /// <summary>
        /// Count of picks still needed. It falls as items are picked and rises as they are
        /// unpicked, and Combine is only allowed once it reaches zero or below.
        /// </summary>
        private int numberCombine = 0;
        private bool canCombine = false;

        private bool isUpgradeable = false;

        public int NumberCombine => numberCombine;
        public bool IsUpgradeable => isUpgradeable;
        public List<GridPlacedItem> ListAnotherItems => _listAnotherItems;

        /// <summary>
        /// Set while a combine sequence plays, so CancelCombine and a second Combine call do
        /// nothing until FinishCombine clears it.
        /// </summary>
        private bool isLock = false;

        public bool IsLock => isLock;

        /// <summary>
        /// Only the first call does any setup; later calls return at once. It subscribes the UI
        /// show and hide handlers and the controller's button state to this class's own events, and
        /// binds the combine button to Combine.
        /// </summary>
        public void Initialization()
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;

            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();

            _controller.Initialization();
            OnBeginCombine += OnShowUICombine;
            OnFinishCombine += OnHideUICombine;
            OnUpdateUICombine += _controller.UpdateUICombine;
            _controller.CombineButton.Button.onClick.AddListener(Combine);

            _controller.Hide();
        }


        public bool IsCombining()
        {
            return _combiningItem != null;
        }

        public GridPlacedItem CombiningItem => _combiningItem;


        /// <summary>
        /// Starts a session around placedItem by clearing old combine highlights, pinning the item
        /// and setting the pick count. For a normal combine the count is the item data's
        /// numberCombine minus one, so 3 gives 2 picks; an upgrade session needs exactly one pick.
        /// </summary>
        public void BeginCombine(GridPlacedItem placedItem, bool _isUpgradeable = false)
        {
            _combiningItem = placedItem;
            _combiningItem.InventoryGrid.InventoryHighlighter.ClearAnotherPlaceItemCombine();
            _combiningItem.InventoryGrid.InventoryHighlighter.Pin(_combiningItem);
            _listAnotherItems.Clear();
            isUpgradeable = _isUpgradeable;
            if (!_isUpgradeable)
            {
                numberCombine = _combiningItem.ItemData.numberCombine;
                numberCombine--; //the combining item need destroy too
            }
            else
            {
                numberCombine = 1;
            }

            OnBeginCombine?.Invoke();
        }

        /// <summary>
        /// Ignored while a sequence is playing, so the session cannot be torn down mid-animation.
        /// </summary>
        public void CancelCombine()
        {
            if (isLock) return;

            FinishCombine();
        }

        /// <summary>
        /// Unpins the item, resets the session and raises OnFinishCombine; isLock is cleared last,
        /// so handlers of that event still see the lock set.
        /// </summary>
        void FinishCombine()
        {
            if (_combiningItem != null)
            {
                _combiningItem.InventoryGrid.InventoryHighlighter.UnPin();
            }

            _combiningItem = null;

            numberCombine = 0;
            canCombine = false;
            OnFinishCombine?.Invoke();
            isLock = false;
        }

        /// <summary>
        /// Toggles anotherItem in the pick list. A non-matching item is shaken and not added, and
        /// an already picked item is removed with its count restored. A new item is added only
        /// while picks remain, so extra picks are ignored. The same highlighter pin call is made on
        /// both add and remove. For example, with 2 picks left, picking A and then B reaches 0 and
        /// enables Combine; picking A again brings the count back to 1.
        /// </summary>
        public void ChoseAnotherItem(GridPlacedItem anotherItem)
        {
            if (_combiningItem == anotherItem)
            {
                return;
            }

            if (!IsCombinable(_combiningItem.InstancedItem, anotherItem.InstancedItem))
            {
                Shake(anotherItem);
                return;
            }

            if (_listAnotherItems.Contains(anotherItem))
            {
                _listAnotherItems.Remove(anotherItem);
                numberCombine++;
                anotherItem.InventoryGrid.InventoryHighlighter.PinAnotherPlaceItemCombine(anotherItem);
            }
            else
            {
                if (numberCombine > 0)
                {
                    _listAnotherItems.Add(anotherItem);
                    numberCombine--;
                    anotherItem.InventoryGrid.InventoryHighlighter.PinAnotherPlaceItemCombine(anotherItem);
                }
            }

            UpdateCombine();
        }


        /// <summary>
        /// Recomputes canCombine from the pick count and pushes it to the UI through
        /// OnUpdateUICombine.
        /// </summary>
        void UpdateCombine()
        {
            if (numberCombine <= 0)
            {
                canCombine = true;
            }
            else
            {
                canCombine = false;
            }

            OnUpdateUICombine?.Invoke(canCombine);
        }

        /// <summary>
        /// Needs every pick made, a non-empty list and no sequence already playing; any earlier
        /// sequence is killed before a new one is built.
        /// </summary>
        public void Combine()
        {
            if (!canCombine) return;
            if (_listAnotherItems.Count <= 0) return;

            if (isLock) return;

            if (_sequence != null)
            {
                _sequence.Kill();
                _sequence = null;
            }

            isLock = true;
            _sequence = DOTween.Sequence();
            // A normal combine dissolves the picked items into the pinned item.
            if (!isUpgradeable)
            {
                _combiningItem.InventoryGrid.InventoryHighlighter.ClearAnotherPlaceItemCombine();
                CombineByDissolve(_sequence, _listAnotherItems);
            }
            else
            {
                //swap combining item with _listAnotherItems[0]
                if (_listAnotherItems[0] != null)
                {
                    // In an upgrade session the roles swap: the picked item becomes the combining
                    // item that gains the tier, and the previously pinned item becomes the one
                    // dissolved.
                    var combining = _listAnotherItems[0];
                    _combiningItem.InventoryGrid.InventoryHighlighter.UnPin();

                    _listAnotherItems.Clear();
                    _listAnotherItems.Add(_combiningItem);
                    _combiningItem = combining;
                    _combiningItem.InventoryGrid.InventoryHighlighter.Pin(_combiningItem);
                    CombineByDissolve(_sequence, _listAnotherItems);
                }
            }

            // After the dissolve tweens, the grid cells move to the ready colours while the pin
            // highlight fades in; then the new tier colours are applied while the highlight
            // reverts.
            _sequence.Append(_combiningItem.InventoryGrid.UpdateColorGrid(_combiningItem, tweenDuration,
                translateEase, colorReadyUpdateTier, colorInterReadyUpdateTier));
            _sequence.Join(UpdateColorCombineComplete(_combiningItem, false));
            // AnimationCombineComplete is called here while the sequence is built, so gold is
            // removed and the tier is raised at once, not when this step plays.
            _sequence.Append(AnimationCombineComplete());
            _sequence.Join(UpdateColorCombineComplete(_combiningItem, true));
            // Cleanup waits for the whole sequence: consumed items leave the grid, leftover
            // particles and material helpers are released, the item is refreshed at its new tier,
            // and the session resets.
            _sequence.OnComplete(() =>
            {
                DestroyListAnotherItems();
                ClearObjectsPartical();
                ClearInstancedMaterialHelper();
                _combiningItem.InventoryGrid.InventoryHighlighter.ActiveHideTooltip(_combiningItem);
                _combiningItem.InventoryGrid.RefreshPlacedItem(_combiningItem);
                FinishCombine();
            });

            _soundPlayer.PlayUISound(GameSoundID.UpgradeSlot);
        }

        /// <summary>
        /// percent scales both strength and vibrato; for example, 0.3 with a vibrato of 10 gives 3
        /// vibrations, with the int cast dropping any fraction.
        /// </summary>
        void Shake(GridPlacedItem item, float percent = 1f)
        {
            item.OriginTransform.DOShakePosition(shakeDuration, shakeStrength * percent,
                (int)(shakeVibrato * percent));
        }

        /// <summary>
        /// Applies two rules. Weapon on weapon needs the same weapon data, equal rarity, a rarity
        /// below MaximumCombinableRarity and a non-shield weapon, so two Rare copies pass while two
        /// Epic copies fail. Otherwise, a combining item whose data is marked upgradeable accepts
        /// any non-shield weapon below that rarity. Anything else returns false. enableSound plays
        /// a select or reject sound to match the result.
        /// </summary>
        bool IsCombinable(InstancedItem combiningItem, InstancedItem anotherItem, bool enableSound = true)
        {
            if (combiningItem.ItemData is InventoryWeaponData weaponItem)
            {
                if (anotherItem.ItemData is InventoryWeaponData anotherWeaponItem)
                {
                    var result = weaponItem == anotherWeaponItem &&
                                 combiningItem.Rarity == anotherItem.Rarity &&
                                 combiningItem.Rarity < MaximumCombinableRarity() &&
                                 ShouldUpgrade(weaponItem);
                    if (enableSound)
                    {
                        if (result)
                        {
                            _soundPlayer.PlayUISound(GameSoundID.ButtonSelect);
                        }
                        else
                        {
                            _soundPlayer.PlayUISound(GameSoundID.CloseBox);
                        }
                    }

                    return result;
                }
            }

            var item = combiningItem.ItemData;
            if (item is not null && anotherItem.ItemData is InventoryWeaponData weaponData &&
                ShouldUpgrade(weaponData) && item.isUpgradeable)
            {
                var result = anotherItem.Rarity < MaximumCombinableRarity();
                if (enableSound)
                {
                    if (result)
                    {
                        // Under the upgrade rule, the select sound plays only if the upgrading
                        // item has an upgrade sound set.
                        if (combiningItem.ItemData.upgradeSFX != GameSoundID.None)
                        {
                            _soundPlayer.PlayUISound(GameSoundID.ButtonSelect);
                        }
                    }
                    else
                    {
                        _soundPlayer.PlayUISound(GameSoundID.CloseBox);
                    }
                }

                return result;
            }


            return false;
        }

        /// <summary>
        /// Silent check of anotherItem against the current combining item; it returns false when no
        /// session is active or the item is null.
        /// </summary>
        public bool CheckAnotherItemCombinable(InstancedItem anotherItem)
        {
            if (!IsCombining())
                return false;
            if (anotherItem == null)
                return false;
            if (IsCombinable(_combiningItem.InstancedItem, anotherItem, false))
                return true;
            return false;
        }

        /// <summary>
        /// Shields are the only weapons kept out of combining.
        /// </summary>
        bool ShouldUpgrade(InventoryWeaponData weaponItem)
        {
            if (weaponItem.isShieldItem) return false;
            return true;
        }

        /// <summary>
        /// Comparisons against this value use strict less-than, so items already at this rarity can
        /// be neither picked nor combined further.
        /// </summary>
        public ItemRarity MaximumCombinableRarity()
        {
            return ItemRarity.Epic;
        }

        private void OnShowUICombine()
        {
            _controller.Show();
            _controller.EmitFeedbackBeginCombine();
        }

        private void OnHideUICombine()
        {
            _controller.EmitFeedbackFinishCombine();
        }

        /// <summary>
        /// Undoes the subscriptions made by Initialization and kills any playing sequence so its
        /// callbacks do not run after destruction.
        /// </summary>
        private void OnDestroy()
        {
            OnBeginCombine -= OnShowUICombine;
            OnFinishCombine -= OnHideUICombine;
            OnUpdateUICombine -= _controller.UpdateUICombine;
            _controller.CombineButton.Button.onClick.RemoveListener(Combine);
            if (_sequence != null)
            {
                _sequence.Kill();
                _sequence = null;
            }
        }

        /// <summary>
        /// Upgrade sessions always pass here since they cost nothing; otherwise the inventory
        /// manager is asked whether a copy of the item at the next rarity can be afforded.
        /// </summary>
        public bool CheckCanPurchaseItem()
        {
            if (!IsCombining())
                return false;

            if (isUpgradeable)
            {
                return true;
            }

            // The next tier is capped at the maximum, e.g. Rare + 1 becomes Epic, while Epic + 1
            // stays Epic. Based on BaseRarity, like the price in GetPriceCombine.
            var nextRarity = _combiningItem.InstancedItem.BaseRarity + 1 < MaximumCombinableRarity()
                ? _combiningItem.InstancedItem.BaseRarity + 1
                : MaximumCombinableRarity();
            InstancedItem nextInstance = new InstancedItem(_combiningItem.ItemData, nextRarity);
            if (_inventoryManager.CheckCanPurchaseItem(nextInstance, false))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns 0 when no session is active or for upgrades. For a normal combine the price is
        /// the buy price of the item at the next rarity, or int.MaxValue when item combining is
        /// turned off in the game config.
        /// </summary>
        public float GetPriceCombine()
        {
            if (IsCombining())
            {
                if (isUpgradeable)
                {
                    return 0f;
                }

                var price = int.MaxValue;

                if (_gameStateProvider.GameConfig.enableItemCombining)
                {
                    // Price is based on BaseRarity + 1, as is the purchase check.
                    var nextRarity = _combiningItem.InstancedItem.BaseRarity + 1 < MaximumCombinableRarity()
                        ? _combiningItem.InstancedItem.BaseRarity + 1
                        : MaximumCombinableRarity();
                    InstancedItem nextInstance = new InstancedItem(_combiningItem.ItemData, nextRarity);
                    price = _inventoryManager.GetBuyPrice(nextInstance);
                }

                return price;
            }

            return 0f;
        }

        /// <summary>
        /// Charges the combine price while the current rarity is still in place, then raises the
        /// tier. It returns a grid colour tween using the scheme for the new rarity, falling back
        /// to the first scheme entry when none matches.
        /// </summary>
        private Tween AnimationCombineComplete()
        {
            var goldAddition = (int) GetPriceCombine();
            _characterActor.RemoveGold(goldAddition, true);

            _combiningItem.InstancedItem.UpTier();
            TierScheme.TierColor schemes = colorScheme.cellSchemes.colors.Find(x =>
                                               x.tier == _combiningItem.InstancedItem.Rarity) ??
                                           colorScheme.cellSchemes.colors.First();

            return _combiningItem.InventoryGrid.UpdateColorGrid(_combiningItem, tweenDuration,
                translateEase, schemes.colorPrimary, schemes.colorBackground);
        }

        /// <summary>
        /// Prepares each listed item except the combining item itself: it sets up the item's
        /// materials, spawns its effects and trail particle, resets its grid cell colours and adds
        /// its kill count to the combining item. All fades and particle flights are joined into the
        /// sequence so they play together.
        /// </summary>
        void CombineByDissolve(Sequence sequence, List<GridPlacedItem> listAnotherItems)
        {
            //dissolve another items to combining item
            ClearInstancedMaterialHelper();
            if (sequence != null)
            {
                Transform targetTf = null;
                foreach (var another in listAnotherItems)
                {
                    if (another == _combiningItem)
                    {
                        continue;
                    }

                    var meshRenderers = another.GetComponentsInChildren<MeshRenderer>();
                    var skinMeshRenderers = another.GetComponentsInChildren<SkinnedMeshRenderer>();
                    MeshRenderer meshRenderer = null;
                    SkinnedMeshRenderer skinMeshRenderer = null;
                    // Mesh renderers are preferred, and skinned renderers are used only when an
                    // item has no mesh renderer; the first renderer found drives the particle
                    // shape.
                    if (meshRenderers != null && meshRenderers.Length > 0)
                    {
                        meshRenderer = meshRenderers[0];
                        foreach (var mesh in meshRenderers)
                        {
                            InitializationMat(mesh, another);
                        }
                    }
                    else if (skinMeshRenderers is {Length: > 0})
                    {
                        skinMeshRenderer = skinMeshRenderers[0];
                        foreach (var skinMesh in skinMeshRenderers)
                        {
                            InitializationMat(skinMesh, another);
                        }
                    }

                    InitializeDissolveVfx(another, meshRenderer, skinMeshRenderer);
                    var partical = Instantiate(trailParticalPrefab, another.OriginTransform.parent);
                    partical.transform.localPosition = another.OriginTransform.localPosition;
                    _objectsPartical.Add(partical);

                    another.InventoryGrid.UpdateColorFreeGrid(another);

                    var anotherKillCount = another.InstancedItem.KillCount;
                    _combiningItem.InstancedItem.KillCount += anotherKillCount;
                }

                //init dissolve eff
                if (helpers != null && helpers.Count > 0)
                {
                    foreach (var helper in helpers)
                    {
                        if (helper.InstancedMaterials is {Length: > 0})
                        {
                            foreach (var instancedMat in helper.InstancedMaterials)
                            {
                                // Each material fades from 0 to 1 on whichever dissolve property
                                // its shader has.
                                sequence.Join(DOTween.To(() => 0f,
                                        x =>
                                        {
                                            if (instancedMat.HasProperty("_FadeAmount"))
                                            {
                                                instancedMat.SetFloat("_FadeAmount", x);
                                            }
                                            else if (instancedMat.HasProperty("_USEDISSOLVE"))
                                            {
                                                instancedMat.SetFloat("_DissolveIntensity", x);
                                            }
                                        }, 1, durationDissolve)
                                    .SetEase(easeDissolve)
                                );
                            }
                        }
                    }
                }


                // Particles fly toward the combining item's transform, whose position is read on
                // each update, so the curve end follows the item if it moves.
                targetTf = _combiningItem.OriginTransform;
                if (_objectsPartical != null && _objectsPartical.Count > 0)
                {
                    foreach (var obj in _objectsPartical)
                    {
                        if (obj != null)
                        {
                            var startPos = obj.gameObject.transform.position;
                            // Bezier control points come from the manifest; if none are returned,
                            // the particle moves straight to the target instead.
                            if (_bezierCurveDataManifest.TryGetP2P3(GetBezierCurveType(), startPos,
                                    targetTf.position, out var p2, out var p3))
                            {
                                sequence.Join(DOTween
                                    .To(() => 0f,
                                        x =>
                                        {
                                            obj.gameObject.transform.position =
                                                ProjectileSystem.CalculateCubicBezierPoint(x, startPos, p2, p3,
                                                    targetTf.position);
                                        },
                                        1, durationMovePartical)
                                    .SetEase(easeMovePartical)
                                    .OnComplete(() => { Destroy(obj.gameObject); })
                                );
                            }
                            else
                            {
                                sequence.Join(obj.gameObject.transform.DOMove(targetTf.position, durationDissolve)
                                    .SetEase(translateEase)
                                    .SetEase(easeMovePartical)
                                    .OnComplete(() =>
                                    {
                                        Destroy(obj.gameObject);
                                    }));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spawns the dissolve effect at the item's place. When the named child exists, it binds
        /// that child's particle shape to emit from the edges of the given renderer, trying the
        /// mesh renderer before the skinned one.
        /// </summary>
        void InitializeDissolveVfx(GridPlacedItem another, MeshRenderer outMesh, SkinnedMeshRenderer outSkinMesh)
        {
            if (useDissolveVfx)
            {
                var vfx = Instantiate(isUpgradeable ? anvilDissolveParticle : weaponDissolveParticle,
                    another.OriginTransform.parent);

                vfx.transform.localPosition = another.OriginTransform.localPosition;
                var meshBurstTf = vfx.transform.Find(meshParticleName);
                if (meshBurstTf != null)
                {
                    var shape = meshBurstTf.GetComponent<ParticleSystem>().shape;
                    if (outMesh)
                    {
                        shape.shapeType = ParticleSystemShapeType.MeshRenderer;
                        shape.meshShapeType = ParticleSystemMeshShapeType.Edge;
                        shape.meshSpawnMode = ParticleSystemShapeMultiModeValue.Loop;
                        shape.meshRenderer = outMesh;
                    }
                    else if (outSkinMesh)
                    {
                        shape.shapeType = ParticleSystemShapeType.SkinnedMeshRenderer;
                        shape.meshShapeType = ParticleSystemMeshShapeType.Edge;
                        shape.meshSpawnMode = ParticleSystemShapeMultiModeValue.Loop;
                        shape.skinnedMeshRenderer = outSkinMesh;
                    }
                }
            }
        }

        /// <summary>
        /// Removes every consumed item from its grid; in an upgrade session this is the previously
        /// pinned item.
        /// </summary>
        void DestroyListAnotherItems()
        {
            if (_listAnotherItems != null && _listAnotherItems.Count > 0)
            {
                foreach (var item in _listAnotherItems)
                {
                    item.InventoryGrid.RemoveItem(item);
                }

                _listAnotherItems.Clear();
            }
        }

        void ClearInstancedMaterialHelper()
        {
            if (helpers != null && helpers.Count > 0)
            {
                foreach (var instancedMaterial in helpers)
                {
                    instancedMaterial.Dispose();
                }

                helpers.Clear();
            }
        }

        /// <summary>
        /// Particles already destroyed by their own tween compare equal to null in Unity and are
        /// skipped.
        /// </summary>
        void ClearObjectsPartical()
        {
            if (_objectsPartical != null && _objectsPartical.Count > 0)
            {
                foreach (var obj in _objectsPartical)
                {
                    if (obj != null)
                    {
                        Destroy(obj);
                    }
                }

                _objectsPartical.Clear();
            }
        }

        /// <summary>
        /// Uses the scheme's combine colour for the rarity, or the dissolveColor field when no
        /// scheme or matching entry is found.
        /// </summary>
        Color GetColorDissolve(ItemRarity rarity)
        {
            if (colorScheme != null)
            {
                var c = colorScheme.combineColor.Find(x => x.tier == rarity);

                if (c != null)
                {
                    return c.color;
                }
            }

            return dissolveColor;
        }

        /// <summary>
        /// Wraps the renderer's materials in a helper and configures two kinds of shader. Materials
        /// with _USEDISSOLVE get the step, colour, noise and UV settings from this component.
        /// Materials with _FadeAmount get the item-specific manifest config and a burn colour.
        /// Colours follow the dissolved item's base rarity. The helper is kept only if it has
        /// materials, so that its fades can be tweened later.
        /// </summary>
        void InitializationMat(Renderer renderer, GridPlacedItem anotherPlacedItem)
        {
            var instanceMaterialHelper = new InstancedMaterialHelper(renderer);
            if (instanceMaterialHelper.InstancedMaterials is {Length: > 0})
            {
                foreach (var instancedMat in instanceMaterialHelper.InstancedMaterials)
                {
                    if (instancedMat.HasProperty("_USEDISSOLVE"))
                    {
                        Utils.SetKeywordEnabled(instancedMat, "_USEDISSOLVE", true);
                        instancedMat.SetFloat("_USEDISSOLVE", 1);
                        instancedMat.SetFloat("_DissolveStep", dissolveStep);
                        instancedMat.SetColor("_DissolveColor",
                            GetColorDissolve(anotherPlacedItem.InstancedItem.BaseRarity));
                        instancedMat.SetFloat("_DissolveNoiseScale",
                            isUpgradeable ? dissolveNoiseScaleArcaneAnvil : dissolveNoiseScale);

                        instancedMat.SetFloat("_UseCustomNoise", useCustomNoise ? 1 : 0);
                        instancedMat.SetTexture("_TextureNoise", textureNoise);
                        instancedMat.SetVector("_TilingUV", tilingUV);
                        instancedMat.SetVector("_OffsetUV", offsetUV);
                    }
                    else if (instancedMat.HasProperty("_FadeAmount"))
                    {
                        _allInOneCustomConfigManifest.MaterialConfig(instancedMat,
                            anotherPlacedItem.ItemData.ItemID);
                        instancedMat.SetColor("_FadeBurnColor",
                            GetColorDissolve(anotherPlacedItem.InstancedItem.BaseRarity));
                    }
                }

                helpers.Add(instanceMaterialHelper);
            }
        }

        /// <summary>
        /// Random.Range with int bounds excludes the upper bound, so every enum value can be picked
        /// and none past the end.
        /// </summary>
        BezierCurveType GetBezierCurveType()
        {
            if (isRandomCurveType)
            {
                var types = Enum.GetValues(typeof(BezierCurveType));
                return (BezierCurveType) types.GetValue(UnityEngine.Random.Range(0, types.Length));
            }

            return _curveType;
        }

        /// <summary>
        /// Tweens from 0 to 1 into the pin highlight; revert selects the direction the highlighter
        /// applies.
        /// </summary>
        Tween UpdateColorCombineComplete(GridPlacedItem combining, bool revert)
        {
            return DOTween.To(() => { return 0f; },
                value =>
                {
                    combining.InventoryGrid.InventoryHighlighter.UpdateColorPinnedPlacedItem(value, revert);
                }, 1, tweenDuration).SetEase(translateEase);
        }

        #region Sequence

        /// <summary>
        /// Holds the single combine sequence; Combine kills any earlier one before building a new
        /// one.
        /// </summary>
        private Sequence _sequence;

        #endregion
    }
}
