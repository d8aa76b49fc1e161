/*
 * Hangs item visuals on anchor points supplied by a sibling PointContainer and tracks which item
 * occupies which point. Initialize runs from Awake, initializes the container and builds one
 * MountingSlot per point, binding each slot to its PointTransform so the container's per-frame
 * animation can find occupied points. AddItem picks a free slot, and Mount instantiates the item's
 * prefab, parents it to the slot's bone and asks the container to re-place that point for the
 * measured item height. Hiding and showing either toggle the item's active state or, when useTween
 * is set, scale the item with DOTween tweens stored per slot id in _tweenDict.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using DG.Tweening;

namespace NORDEVEX
{
    /// <summary>
    /// Slot lookups by item compare references, so a slot is found only with the exact
    /// InstancedItem instance that was passed to AddItem, and GetSlot returns the first match in
    /// slot order.
    /// </summary>
    public class MountingManager : MonoBehaviour, IMountingProvider
    {
        [SerializeField] private Transform rootBoneTransform;
        [SerializeField] private GameObject protoItemPrefab;
        [SerializeField] private int seed = 1;
        [SerializeField] private float slotMinDistance = 0.025f;
        [SerializeField] private string boneNamePrefix = "bagbone_";

        [SerializeField]
        private Vector3 jitterOriginMin = new Vector3(0.0f, 0.0f, 0.0f);
        [SerializeField]
        private Vector3 jitterOriginMax = new Vector3(0.0f, 0.0f, 0.0f);
        [SerializeField]
        private Vector2 randRotationRange = new Vector2(-5.0f, 20.0f);

        [Header("Orientation")]
        [SerializeField] private Vector3 lookPointOrigin;
        [SerializeField] private float lookPointDistance;

        private PointContainer _pointContainer;
        private Transform _containerTransform;

        [Header("Tween Config")]
        [SerializeField] protected Ease weaponHideEase = Ease.OutQuad;
        [SerializeField] protected float weaponHideDuration = 0.25f;
        [SerializeField] protected Ease weaponShowEase = Ease.InBounce;
        [SerializeField] protected float weaponShowDuration = 0.25f;

        /// <summary>
        /// Index-aligned with the container's points: entry i has id i and uses point i's mount
        /// transform as its bone.
        /// </summary>
        private List<MountingSlot> _mountingSlots = new List<MountingSlot>();
        /// <summary>
        /// Keyed by slot id. StopTween kills any earlier tween before a new one is stored, so each
        /// slot has at most one tracked tween.
        /// </summary>
        protected Dictionary<int, Tween> _tweenDict = new Dictionary<int, Tween>();


        /// <summary>
        /// Reset to false in Initialize, so a subclass must set it after calling the base
        /// Initialize to get tweened hide and show.
        /// </summary>
        protected bool useTween;

        private void Awake()
        {
            Initialize();
        }

        /// <summary>
        /// PointContainer.Initialization returns early once it has run, so calling it here works
        /// whether or not the container's own Awake has already run. The PointContainer must sit on
        /// the same GameObject, or the Initialization call throws.
        /// </summary>
        protected virtual void Initialize()
        {
            useTween = false;
            _pointContainer = GetComponent<PointContainer>();
            _pointContainer.Initialization();
            
            BuildMountingSlots();
        }

        /// <summary>
        /// Discards all slot objects and creates fresh empty ones, so earlier mount data is
        /// dropped. UnbindAll runs first so no point keeps a reference to a discarded slot. For
        /// capacity 3 this gives ids 0, 1, 2 with seeds 1, 2, 3.
        /// </summary>
        private void BuildMountingSlots()
        {
            _mountingSlots.Clear();

            _pointContainer.UnbindAll();
            for (int i = 0; i < _pointContainer.PointCount; i++)
            {
                var t = _pointContainer.GetTransform(i);

                var slot = new MountingSlot();
                slot.id = i;
                slot.bone = t.mountTransform;
                slot.seed = i + 1;
                slot.instancedItem = null;
                slot.status = ItemPlayStatus.Stored;

                _mountingSlots.Add(slot);
                t.Bind(slot);
            }
        }

        /// <summary>
        /// With clear set, occupied slots are emptied and their bone children removed before the
        /// rebuild. The rebuild that follows always produces empty slots.
        /// </summary>
        public void ConfigureCapacity(int capacity, bool clear)
        {
            if (clear)
            {
                ClearSlots();
            }

            // The setter regenerates point positions only when the count changes, or on the same
            // count when the container's forceReGeneratePoints is set.
            _pointContainer.PointCount = capacity;
            BuildMountingSlots();
        }
        
        /// <summary>
        /// Gathers the slots whose instancedItem is null and returns what RGUtility.Pick yields for
        /// that list. AddItem treats a null result as having no free slot.
        /// </summary>
        private MountingSlot GetFreeSlot(float minDistance)
        {
            var freeList = new List<MountingSlot>();
            foreach (var v in _mountingSlots)
            {
                if (v.IsFree)
                {
                    freeList.Add(v);
                }
            }

            return RGUtility.Pick(freeList);
        }

        /// <summary>
        /// The slot is marked occupied first. Scale and height are then read while the object is
        /// still unparented, so the bone's transform does not affect them. ConfigureSlot then lifts
        /// that point's top joint by measuredHeight.
        /// </summary>
        private void Mount(MountingSlot slot, InstancedItem item)
        {
            slot.instancedItem = item;
            
            // Falls back to protoItemPrefab when the item data has no mountedPrefab.
            var go = Instantiate(item.ItemData.mountedPrefab != null ? item.ItemData.mountedPrefab : protoItemPrefab);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;

            // The prefab needs a MountedItem component, or MeasureHeight below throws a
            // NullReferenceException.
            slot.mountedItem = go.GetComponent<MountedItem>();
            // The tweened show returns the item to this scale after a tweened hide has shrunk it
            // to zero.
            slot.itemScale = go.transform.localScale;
            slot.measuredHeight = slot.mountedItem.MeasureHeight();
            
            // set parent to bone after initialization of scale
            go.transform.SetParent(slot.bone);
            go.transform.localPosition = Vector3.zero;

            _pointContainer.ConfigureSlot(slot);
        }

        private void TestMount(ItemID item)
        {
            var itemManifest = Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest");
            var manifest = itemManifest.GetItem(item);
            var instItem = new InstancedItem(manifest, ItemRarity.Common);
            AddItem(instItem);
        }

        /// <summary>
        /// DOTween's Kill does not complete the tween by default, so the killed tween's OnComplete
        /// callback does not run.
        /// </summary>
        protected void StopTween(MountingSlot slot)
        {
            if (_tweenDict.ContainsKey(slot.id))
            {
                _tweenDict[slot.id].Kill();
                _tweenDict.Remove(slot.id);
            }
        }

        /// <summary>
        /// Only forgets the entry. It is called from OnComplete, where the tween has already
        /// finished.
        /// </summary>
        protected void RemoveTween(MountingSlot slot)
        {
            if (_tweenDict.ContainsKey(slot.id))
            {
                _tweenDict.Remove(slot.id);
            }
        }

        /// <summary>
        /// Does nothing for an item that is not mounted. The tween path shrinks the object to zero
        /// scale but leaves it active. The other path deactivates only ItemTransform, so the
        /// mounted root keeps being animated by the container.
        /// </summary>
        public virtual void HideItem(InstancedItem item)
        {
            var slot = GetSlot(item);
            if (slot == null)
            {
                return;
            }

            if (useTween)
            {
                StopTween(slot);
                var tween = slot.mountedItem.transform
                    .DOScale(0.0f, weaponHideDuration)
                    .SetEase(weaponHideEase)
                    .OnComplete(() =>
                    {
                        RemoveTween(slot);
                    });

                _tweenDict[slot.id] = tween;
            }
            else
            {
                if (slot.ItemTransform != null)
                {
                    slot.ItemTransform.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Does nothing for an item that is not mounted. With tweens, the item is scaled back up
        /// from whatever scale it currently has.
        /// </summary>
        public virtual void ShowItem(InstancedItem item)
        {
            var slot = GetSlot(item);
            if (slot == null)
            {
                return;
            }

            if (useTween)
            {
                MakeItemVisible(item);
            }
            else
            {
                if (slot.ItemTransform != null)
                {
                    slot.ItemTransform.gameObject.SetActive(true);
                }
            }
        }

        public IMountingSlot GetMountingSlot(InstancedItem item)
        {
            return GetSlot(item);
        }

        /// <summary>
        /// For example, with itemScale (1,1,1) and weaponShowDuration 0.25, the item grows from its
        /// current scale to full size in a quarter second using weaponShowEase.
        /// </summary>
        protected void MakeItemVisible(InstancedItem item)
        {
            var slot = GetSlot(item);
            if (slot == null)
            {
                return;
            }

            StopTween(slot);

            var tween = slot.mountedItem.transform
                .DOScale(slot.itemScale, weaponShowDuration)
                .SetEase(weaponShowEase)
                .OnComplete(() =>
                {
                    RemoveTween(slot);
                });

            _tweenDict[slot.id] = tween;

        }

        /// <summary>
        /// Ignores items that have no slot. The status is kept on the slot and also forwarded to
        /// the mounted visual.
        /// </summary>
        public void UpdateItemStatus(InstancedItem item, ItemPlayStatus status)
        {
            var slot = GetSlot(item);
            if (slot == null || slot.IsFree)
            {
                return;
            }

            slot.status = status;
            slot.mountedItem.SetStatus(status);
        }

        public MountingSlot GetSlot(InstancedItem item)
        {
            return _mountingSlots.Find((x) =>
            {
                return ReferenceEquals(x.instancedItem, item);
            });
        }

        /// <summary>
        /// Only occupied slots are touched. Their status field is left unchanged, and everything
        /// parented under the bone is handed to RGUtility.ClearChildren.
        /// </summary>
        public void ClearSlots()
        {
            foreach(var slot in _mountingSlots)
            {
                if (slot.IsFree) continue;

                slot.instancedItem = null;
                slot.mountedItem = null;
                
                RGUtility.ClearChildren(slot.bone);
            }
        }

        public void AddItem(InstancedItem item)
        {
            var spot = GetFreeSlot(slotMinDistance);

            if (spot != null)
            {
                Mount(spot, item);
            }
            else
            {
                Debug.LogError("No free slot to spawn");
            }
        }
    }

    /// <summary>
    /// IsFree depends only on instancedItem, so a slot holding an item counts as occupied even when
    /// mountedItem is null.
    /// </summary>
    public class MountingSlot : IMountingSlot
    {
        public int id;
        public Transform bone;
        public int seed;

        public InstancedItem instancedItem;
        public MountedItem mountedItem;

        public Vector3 itemScale;
        public ItemPlayStatus status;
        public float measuredHeight;

        public bool IsFree => instancedItem == null;
        public Transform Transform => bone;
        public Transform MountedItemTransform => mountedItem != null ? mountedItem.transform : null;
        public Transform ItemTransform => mountedItem != null ? mountedItem.ItemTransform : null;
        public InstancedItem InstancedItem => instancedItem;
    }

    /// <summary>
    /// Per-point state. transform is the root node that the simulation moves, and mountTransform is
    /// its child that items are parented to. The joint positions are local to the container root,
    /// and the particles hold world-space positions that trail the joints.
    /// </summary>
    public class PointTransform
    {
        public class Particle
        {
            public Vector3 position;
        }
        
        public Transform transform;
        public Transform mountTransform;
        public Vector3 localMidJointPosition;
        public Vector3 localTopJointPosition;
        public MountingSlot slot;
        /// <summary>
        /// Phase timers for the floating cycle (timer) and the rotation cycle (timer2), randomized
        /// per point so points don't move in sync.
        /// </summary>
        public float timer;
        public float timer2;
        public float randRotation;
        public float lookAtAmount;
        public float simAngleScale;

        public Particle midParticle;
        public Particle topParticle;

        public PointTransform(Transform tf, Transform subTf)
        {
            transform = tf;
            mountTransform = subTf;

            midParticle = new Particle();
            midParticle.position = tf.position;
            
            topParticle = new Particle();
            topParticle.position = tf.position;
        }

        public void Bind(MountingSlot aSlot)
        {
            slot = aSlot;
        }
    }
}
