/*
 * Runs the armory exhibit scene: it spawns the hero, points a Cinemachine camera at it, and
 * switches between free walking and fixed camera profiles when a shelf or item is focused. It
 * tracks the focused shelf and item, the items the user has selected and the wall shelves placed,
 * and removing an entry updates both its list and the ItemShowArmoryManifest. Each frame it reads
 * Escape to step back from item to shelf to free view, R to reset the selected item, and Tab to
 * toggle the exhibit UI. SetActiveShelf isolates one shelf and hides the hero, while
 * SetProfileDefault and the Escape handling undo this.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;

namespace NORDEVEX.EA
{
    public class EAManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first EAManager to run Awake; any later one leaves it pointing at the first.
        /// </summary>
        public static EAManager Instance;

        [SerializeField] private GameObject _characterData;
        [SerializeField] private CinemachineVirtualCamera _trackingCamera;
        [SerializeField] private CameraProfile profileDefault;
        [SerializeField] private Camera _cameraMain;
        [SerializeField] private ItemShowArmoryManifest _showArmoryManifest;
        [SerializeField] private UIExhibitArmory _uiExhibitArmory;
        [SerializeField] private CameraExhibitArmoryController _cameraExhibitArmoryController;
        [SerializeField] private Transform wallShelves;
        public Camera CameraMain => _cameraMain;
        /// <summary>
        /// Spawned in Awake; SetActiveShelf hides it and the Escape handling in ResetCam shows it
        /// again.
        /// </summary>
        private HeroMoveBaseEditor _hero;
        /// <summary>
        /// Kept so SetProfileDefault can make the camera follow the hero again after a shelf
        /// profile has cleared Follow.
        /// </summary>
        private Transform targetTransform;
        private bool isLockMovement;
        /// <summary>
        /// Read by HeroMoveBaseEditor every frame to stop walking; SetProfileDefault clears it.
        /// </summary>
        public bool IsLockMovement
        {
            get => isLockMovement;
            set
            {
                isLockMovement = value;
            }
        }
        private ShelfArmory currentShelfArmory;
        public ShelfArmory CurrentShelfArmory => currentShelfArmory;


        /// <summary>
        /// Items the user has selected at least once, in first-selection order and without
        /// duplicates; RemoveItemToList takes them out.
        /// </summary>
        private List<ItemShowArmory> _listItemShow = new List<ItemShowArmory>();
        public List<ItemShowArmory> ListItemShow => _listItemShow;
        
        private List<ShelfWallEditor> _listShelfWall = new List<ShelfWallEditor>();
        public List<ShelfWallEditor> ListShelfWall => _listShelfWall;
        
        private ItemShowArmory currentItem;
        /// <summary>
        /// Setting it raises OnSelectItem even for null, and a non-null item not yet listed is
        /// added to ListItemShow; ResetCam writes the field directly and so skips both.
        /// </summary>
        public ItemShowArmory CurrentItem
        {
            get { return currentItem; }
            set
            {
                currentItem = value;
                OnSelectItem?.Invoke(value);
                // Thêm Item Vào Danh Sách
                if (value != null && !_listItemShow.Contains(value))
                {
                    // user đã thao tác lựa chọn đồ dùng để trưng bày
                    _listItemShow.Add(currentItem);
                }
            }
        }
        
        public event Action OnResetCam;
        
        public event Action<ItemShowArmory> OnSelectItem;
        public event Action<ShelfArmory> OnSetCamShelf;

        /// <summary>
        /// The hero is spawned before the shelves are gathered, and _list is filled only here, so
        /// SetActiveShelf never sees shelves added under this object later.
        /// </summary>
        private void Awake()
        {
            if(Instance == null)
                Instance = this;
            
            InitializeCharacter();
            
            _list = GetComponentsInChildren<ShelfArmory>();
        }
        
        private void InitializeCharacter(Vector3? spawnPosition = null, Quaternion? spawnRotation = null)
        {
            // With no arguments the hero appears at the origin, turned 180 degrees about Y.
            GameObject hero = Instantiate(this._characterData, spawnPosition ?? Vector3.zero, spawnRotation ?? Quaternion.Euler(0f, 180f, 0f));
            _hero = hero.GetComponent<HeroMoveBaseEditor>();
            // Gives the hero this manager and the main camera before its first Update reads them.
            _hero.SetUp(this);
            targetTransform = _hero.transform;
            UpdateTargetTransform(targetTransform);
            // Overrides the zero damping that UpdateTargetTransform just set, so the first follow
            // eases with damping 1 on each axis, while later re-follows from SetProfileDefault
            // keep damping 0.
            SetVirtualCameraDamping(1f, 1f, 1f);
        }
        
        private void UpdateTargetTransform(Transform aTargetTransform)
        {
            this.SetCameraFollow(aTargetTransform, 0);
        }
        
        
        public void SetCameraFollow(Transform target, float damping)
        {
            if (_trackingCamera != null)
            {
                _trackingCamera.Follow = target;
            }

            SetVirtualCameraDamping(damping, damping, damping);
        }
        
        public void SetVirtualCameraDamping(float xDamping, float yDamping, float zDamping)
        {
            // Only a Transposer body is changed; with another body component the call has no
            // effect.
            CinemachineTransposer cinemachineTransposer = _trackingCamera.GetCinemachineComponent<CinemachineTransposer>();
            if (cinemachineTransposer != null)
            {
                cinemachineTransposer.m_XDamping = xDamping;
                cinemachineTransposer.m_YDamping = yDamping;
                cinemachineTransposer.m_ZDamping = zDamping;
            }
        }
        
        public void SetProfile(CameraProfile profile)
        {
            if (_trackingCamera == null) return;
            // Follow is cleared first so Cinemachine stops moving the camera and the fixed pose
            // below stays; followOffset is written as a world position.
            if (_trackingCamera.Follow != null)
            {
                _trackingCamera.Follow = null;
            }

            _trackingCamera.transform.rotation = Quaternion.Euler(profile.cameraRotation);
            _trackingCamera.m_Lens.FieldOfView = profile.verticalFOV;
            _trackingCamera.transform.position = profile.followOffset;
        }
        
        /// <summary>
        /// Restores free walking: default pose, movement unlocked, the focused shelf's collider
        /// re-enabled and focus cleared, then the camera re-follows the hero with damping 0, so it
        /// snaps back instead of easing.
        /// </summary>
        public void SetProfileDefault()
        {
            SetProfile(profileDefault);
            isLockMovement = false;
            if (currentShelfArmory)
            {
                currentShelfArmory.SetOnCollider(true);
            }
            currentShelfArmory = null;
            
            UpdateTargetTransform(targetTransform);
            OnResetCam?.Invoke();
        }
        
        /// <summary>
        /// Escape steps back one level: with a shelf and an item, it drops the item and returns to
        /// the shelf view; with a shelf only, or with an item but no shelf, it returns to free view
        /// and shows all shelves and the hero. With neither, it does nothing.
        /// </summary>
        void ResetCam()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && currentShelfArmory != null)
            {
                if (currentItem)
                {
                    currentItem = null;
                    // The field is cleared directly, so OnSelectItem does not fire; listeners
                    // reframe the shelf through OnSetCamShelf instead.
                    OnSetCamShelf?.Invoke(currentShelfArmory);
                }
                else
                {
                    SetProfileDefault();
                    SetActiveShelf();
                    _hero.gameObject.SetActive(true);
                }
            } else if (Input.GetKeyDown(KeyCode.Escape) && currentShelfArmory == null)
            {
                if (currentItem)
                {
                    SetProfileDefault();
                    SetActiveShelf();
                    _hero.gameObject.SetActive(true);
                }
            }

            // R restores the selected item's transform from its cached spawn values.
            if (Input.GetKeyDown(KeyCode.R))
            {
                if (currentItem != null)
                {
                    currentItem.ResetTransform();
                }
            }
        }

        private bool isShowUI;
        public bool IsShowUI => isShowUI;
        public bool IsInsertWallShelf { get; set; }
        private void Update()
        {
            ResetCam();
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                // Searching inactive objects too is needed because the screen is hidden while
                // isShowUI is false; it is looked up on each press rather than taken from
                // _uiExhibitArmory.
                UIExhibitArmory screen = FindObjectOfType<UIExhibitArmory>(true);
                isShowUI = !isShowUI;
                screen.SetActive(isShowUI);
            }
        }
        
        private ShelfArmory[] _list;
        
        /// <summary>
        /// Null shows every shelf and clears the focus; a shelf shows only that one, focuses it and
        /// hides the hero. A shelf not in _list hides them all and leaves focus and hero unchanged,
        /// and with no gathered shelves nothing changes at all, not even the focus.
        /// </summary>
        public void SetActiveShelf(ShelfArmory shelfArmory = null)
        {
            if (_list == null || _list.Length == 0) return;
            
            if (shelfArmory == null)
            {
                foreach (var shelf in _list)
                {
                    shelf.gameObject.SetActive(true);
                }
                currentShelfArmory = null;
            }
            else
            {
                foreach (var shelf in _list)
                {
                    if (shelf == shelfArmory)
                    {
                        shelf.gameObject.SetActive(true);
                        currentShelfArmory = shelf;
                        //set do character mất
                        _hero.gameObject.SetActive(false);
                    }
                    else
                    {
                        shelf.gameObject.SetActive(false);
                    }
                }
            }
        }
        
        /// <summary>
        /// Ignores items not in ListItemShow; otherwise it removes the manifest entry for the
        /// item's ItemID, refreshes the UI, and reframes the camera on the focused shelf if there
        /// is one.
        /// </summary>
        public void RemoveItemToList(ItemShowArmory itemShowArmory)
        {
            if (_listItemShow.Contains(itemShowArmory))
            {
                _listItemShow.Remove(itemShowArmory);
                _showArmoryManifest.RemoveItemsShowShelf(itemShowArmory.ItemID);
                _uiExhibitArmory.InsertItemID();
                if (currentShelfArmory)
                {
                    _cameraExhibitArmoryController.HandleSetCameraShelf(currentShelfArmory);
                }
            }
        }
        
        /// <summary>
        /// Ignores walls not in ListShelfWall; otherwise the manifest entry is removed by the
        /// wall's GuiID.
        /// </summary>
        public void RemoveShelfWallToList(ShelfWallEditor shelfWall)
        {
            if (_listShelfWall.Contains(shelfWall))
            {
                _listShelfWall.Remove(shelfWall);
                _showArmoryManifest.RemoveShelfWall(shelfWall.GuiID);
            }
        }
        
        /// <summary>
        /// Debug labels: the first while an item is selected, the second only while a shelf is
        /// focused with no item selected.
        /// </summary>
        private void OnGUI()
        {
            if (currentItem)
            {
                GUI.Label(new Rect(500, 20, 100, 30), "Đang chọn: Item");
            }
            
            if (currentShelfArmory && currentItem == null)
            {
                GUI.Label(new Rect(500, 35, 100, 30), "Đang chọn: shelf");
            }
        }
        
        /// <summary>
        /// Nothing is placed when the manifest has no prefab for type or the prefab lacks
        /// ShelfWallEditor. Facing comes from the focused shelf's Dir: Front or Back faces -Z, Left
        /// or Right faces -X, and any other Dir, or no focused shelf, faces +X.
        /// </summary>
        public void InsertShelfWall(Vector3 pos, Vector3 rot, Vector3 scale, ShelfWallType type)
        {
            GameObject prefab = _showArmoryManifest.GetPrefabShelfWall(type);
            if (prefab != null)
            {
                GameObject wall = Instantiate(prefab, wallShelves);
                ShelfWallEditor wallShelf = wall.GetComponent<ShelfWallEditor>();
                if (wallShelf != null)
                {
                    // A fresh GUID string is what RemoveShelfWallToList later passes to the
                    // manifest to remove this wall.
                    wallShelf.GuiID = Guid.NewGuid().ToString();
                    wallShelf.transform.position = pos;
                    Vector3 directionVector;
                    
                    if (currentShelfArmory != null)
                    {
                        switch (currentShelfArmory.Dir)
                        {
                            case Dir.Front:
                            case Dir.Back:
                                directionVector = Vector3.back;
                                break;

                            case Dir.Left:
                            case Dir.Right:
                                directionVector = Vector3.left;
                                break;
                            default:
                                directionVector = Vector3.right;
                                break;
                        }
                    }
                    else
                    {
                        directionVector = Vector3.right;
                    }

                    // Thiết lập hướng cho đối tượng
                    wallShelf.transform.rotation = Quaternion.LookRotation(directionVector);
                    wallShelf.transform.localScale = scale;
                    // Position is cached relative to wallShelves because
                    // ShelfWallEditor.ResetTransform writes these values as local ones.
                    wallShelf.TransformCache = new TransformCache()
                    {
                        initialPosition = wallShelves.InverseTransformPoint(pos),
                        initialRotation = Quaternion.LookRotation(directionVector),
                        initialScale = scale,
                    };

                    _listShelfWall.Add(wallShelf);
                }
            }
        }
    }
    
}
