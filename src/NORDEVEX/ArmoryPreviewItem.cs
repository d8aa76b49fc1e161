/*
 * Animates an armory preview object: each frame it sets the object's position to a spawn offset
 * plus a vertical bob sampled from an animation curve, reapplies its scale and sets a fixed world
 * rotation. The preview data comes from a manifest entry matching the instanced item's ID when one
 * exists, otherwise from the value supplied. The weapon flag picks which offset and rotation pair
 * is used. Services come from the core container, and one frame after Start the grid controller
 * under the screen's preview object is realigned.
 */
using System.Collections;
using NORDEVEX.UI;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class ArmoryPreviewItem : MonoBehaviour
    {
        IArmoryRoomManagementScreen _armoryRoomManagementScreen;
        IGameStateProvider _gameStateProvider;
        IArmoryRoomTooltipManager _armoryRoomTooltip;

        /// <summary>
        /// Position along the bob curve; it grows by speed times frame time and wraps to zero after
        /// the curve's last key.
        /// </summary>
        float _timer;

        bool _isWeaponItem = false;

        public bool IsWeaponItem { set { _isWeaponItem = value; } }

        Vector3 offsetConfigItemReview;
        Vector3 scale;

        ArmoryPreviewItemData _armoryPreviewItemData;

        public ArmoryPreviewItemData ArmoryPreviewItemData
        {
            set
            {
                if(_armoryRoomManagementScreen == null)
                    _armoryRoomManagementScreen = CoreLifetimeScope.SharedContainer.Resolve<IArmoryRoomManagementScreen>();

                if(_gameStateProvider == null)
                    _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();

                var listItem = _armoryRoomManagementScreen.ItemShowArmoryManifest.listItemArmoryReview;
                // The lookup reads _instancedItem, so InstancedItem must be set before this
                // property.
                int index = listItem.FindIndex(x => x.itemID == _instancedItem.ItemData.ItemID);
                
                // A listed ID overrides the supplied value: the entry's position, rotation and
                // scale fill both the weapon and non-weapon fields, so the weapon flag changes
                // nothing here, while speed, curve and bob height come from the screen's defaults.
                if (index != -1)
                {
                    _armoryPreviewItemData = new()
                    {
                        speedItemDynamic = _armoryRoomManagementScreen.ArmoryPreviewItemData.speedItemDynamic,
                        offsetSpawnItem = listItem[index].position,
                        offsetSpawnWeaponItem = listItem[index].position,
                        offsetItemRotation = listItem[index].rotation.eulerAngles,
                        offsetWeaponItemRotation = listItem[index].rotation.eulerAngles,
                        animationItemDynamic = _armoryRoomManagementScreen.ArmoryPreviewItemData.animationItemDynamic,
                        animationScale = _armoryRoomManagementScreen.ArmoryPreviewItemData.animationScale,
                        itemScale = listItem[index].scale,
                    };
                }
                else
                {
                    _armoryPreviewItemData = value;
                }
            }
        }

        InstancedItem _instancedItem;

        public InstancedItem InstancedItem
        {
            set
            {
                _instancedItem = value;
            }
        }

        public Vector3 Scale
        {
            set
            {
                scale = value;
            }
        }

        void Awake()
        {
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _armoryRoomManagementScreen = CoreLifetimeScope.SharedContainer.Resolve<IArmoryRoomManagementScreen>();
            _armoryRoomTooltip = CoreLifetimeScope.SharedContainer.Resolve<IArmoryRoomTooltipManager>();

            offsetConfigItemReview = _gameStateProvider.GameConfig.offsetConfigItemReview;

            // Base scale plus item scale; SetItemDynamic reapplies this sum every frame, so later
            // Scale changes still show.
            transform.localScale = (scale + _armoryPreviewItemData.itemScale);
        }

        void Start()
        {
            StartCoroutine(Delay());
        }

        IEnumerator Delay()
        {
            // Resumes on the next frame, after this frame's Start calls, before aligning the grid.
            yield return null;
            GridItemController gridItem = _armoryRoomManagementScreen.PreviewItem.GetComponentInChildren<GridItemController>();
            if (gridItem)
            {
                gridItem.AlignArmoryOrigin();
            }
        }

        void Update()
        {
            SetItemDynamic();
            SetRotation();
        }

        public void SetItemDynamic()
        {
            Vector3 offset = _isWeaponItem ? _armoryPreviewItemData.offsetSpawnWeaponItem : _armoryPreviewItemData.offsetSpawnItem;
            _timer += _armoryPreviewItemData.speedItemDynamic * Time.deltaTime;

            Vector3 posItem = new Vector3(
                offset.x,
                offset.y + (_armoryPreviewItemData.animationItemDynamic.Evaluate(_timer) * _armoryPreviewItemData.animationScale),
                offset.z
            );
            transform.localPosition = posItem;

            transform.localScale = (scale + _armoryPreviewItemData.itemScale);

            // With speed 0.5 and a last key at time 2, the timer passes 2 after about four seconds
            // and resets to 0, so the bob loops.
            float maxTimeAniCurve = _armoryPreviewItemData.animationItemDynamic[_armoryPreviewItemData.animationItemDynamic.length - 1].time;

            if (_timer > maxTimeAniCurve)
            {
                _timer = 0;
            }
        }

        public void SetRotation()
        {
            Quaternion rot = Quaternion.Euler(_isWeaponItem ? _armoryPreviewItemData.offsetWeaponItemRotation : _armoryPreviewItemData.offsetItemRotation);
            // Sets world rotation, so the parent's rotation does not turn the preview.
            transform.rotation = rot;
        }

        void ConfigItemPreview()
        {
        }
    }
}
