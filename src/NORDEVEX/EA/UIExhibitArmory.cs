/*
 * A Unity panel for choosing a weapon item that is not yet on the armory shelves, previewing its
 * sprite, filtering the choices by typed text, and saving placed shelf items into a manifest.
 * Initialization wires the UI listeners, loads two manifests from Resources, fills the dropdown
 * and then hides the panel. Dropdown entries use the format "ItemID - name", and
 * OnDropdownValueChange parses the first token back into an ItemID, so InsertItemID, Search and
 * that parser must keep the same format. The wall-shelf toggle writes its state through to
 * EAManager.IsInsertWallShelf.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VContainer;
using VContainer.Unity;
using Object = UnityEngine.Object;

namespace NORDEVEX.EA
{
    public class UIExhibitArmory : MonoBehaviour
    {
        [SerializeField] private InventoryItemManifest    _inventoryItemManifest;
        [SerializeField] private ItemShowArmoryManifest   _itemShowArmoryManifest;
        [SerializeField] private TMP_Dropdown             _dropdown;
        [SerializeField] private TMP_InputField           _inputField;
        [SerializeField] private Image                    previewImage;
        [SerializeField] private Button                   btnInsert;
        [SerializeField] private Button                   btnSave;
        [SerializeField] private Toggle                   _toggle;

        private EAManager _eaManager;
        private CameraExhibitArmoryController _cameraExhibit;
        
        private bool          isInitialization;
        private ItemID        currentItemID;
        private bool          isWallShelf;

        private void Awake()
        {
            // The flag makes Awake run Initialization only once for this component.
            if (!isInitialization)
            {
                isInitialization = true;
                Initialization();
            }
        }

        public void Initialization()
        {
            _eaManager       = FindObjectOfType<EAManager>();
            _cameraExhibit   = FindObjectOfType<CameraExhibitArmoryController>();
            _inputField.onValueChanged.AddListener(Search);
            _dropdown.onValueChanged.AddListener(OnDropdownValueChange);
            btnInsert.onClick.AddListener(OnInsert);
            btnSave.onClick.AddListener(OnSave);
            _toggle.onValueChanged.AddListener(x =>
            {
                isWallShelf = x;
                _eaManager.IsInsertWallShelf = x;
            });
            // The manifests loaded here replace any references assigned in the inspector.
            _inventoryItemManifest = Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest");
            _itemShowArmoryManifest = Resources.Load<ItemShowArmoryManifest>("Manifests/ItemShowArmoryManifest");
            // currentItemID still holds its default value here, so the preview shows whatever
            // GetItem returns for that value, or is disabled.
            SetImage(currentItemID);
            InsertItemID();
            // The panel starts hidden and is shown later through SetActive(true).
            gameObject.SetActive(false);
        }

        public void InsertItemID()
        {
            _dropdown.options.Clear();
            // Index 0 is a fixed "None" entry that does not come from any item.
            _dropdown.options.Add(new TMP_Dropdown.OptionData("None"));
            _dropdown.value = 0;
            foreach (InventoryItemData itemData in _inventoryItemManifest.AllItems())
            {
                if (itemData is InventoryWeaponData weaponData)
                {
                    // A weapon is listed only if the armory manifest does not contain it and no
                    // entry in ListItemShow has its ItemID.
                    if (!_itemShowArmoryManifest.CheckItemContain(weaponData.ItemID) && !_eaManager.ListItemShow.Find(x => x.ItemID == weaponData.ItemID))
                    {
                        _dropdown.options.Add(new TMP_Dropdown.OptionData($"{weaponData.ItemID} - {weaponData.itemName}"));
                    }
                }
            }
        }
        
        public void OnDropdownValueChange(int index)
        {
            try
            {
                // Split() with no arguments splits on whitespace, so for "Rifle - Assault Rifle"
                // the first token is "Rifle", which Enum.TryParse matches as a name or a numeric
                // string. If parsing fails, currentItemID keeps its previous value.
                if (Enum.TryParse(_dropdown.options[index].text.Split()[0], out ItemID itemID))
                {
                    currentItemID = itemID;
                }
            }
            catch
            {
                // This path runs when index is outside the options list, for example after a
                // search that matched nothing and left the list empty.
                currentItemID = 0;
            }
            SetImage(currentItemID);
        }

        private void OnDestroy()
        {
            _inputField.onValueChanged.RemoveListener(Search);
            _dropdown.onValueChanged.RemoveListener(OnDropdownValueChange);
        }
        
        public void Search(string value)      
        {	
            // Clearing the text restores the full list and keeps keyboard focus on the input
            // field.
            if(value == "") 
            {
                InsertItemID();
                _dropdown.Hide();
                EventSystem.current.SetSelectedGameObject(_inputField.gameObject);
                return; 
            }           

            _dropdown.Hide();

            _dropdown.options.Clear();


            RabinKarpStringSearch AlgorithmSelected = new RabinKarpStringSearch();
					
			
			foreach (InventoryItemData itemData in _inventoryItemManifest.AllItems())
			{
	            if (itemData is InventoryWeaponData weaponData)
	            {
		            if (!_itemShowArmoryManifest.CheckItemContain(weaponData.ItemID) && !_eaManager.ListItemShow.Find(x => x.ItemID == weaponData.ItemID))
		            {
			            string s = $"{itemData.ItemID} - {itemData.itemName}";
			            // Both strings are lowercased so the match ignores case, and a non-empty
			            // result list means the typed text occurs somewhere in the entry.
			            if (AlgorithmSelected.Search(s.ToLower(), value.ToLower()).Count > 0)
			            {
				            var o = new TMP_Dropdown.OptionData($"{itemData.ItemID} - {itemData.itemName}");
				            _dropdown.options.Add(o); 
			            }
		            }
	            }
	        }
			
			// This refreshes the preview for the rebuilt list, which may have shifted under the
			// current index.
			OnDropdownValueChange(_dropdown.value);
			_dropdown.Show();
            EventSystem.current.SetSelectedGameObject(_inputField.gameObject);
            // SetTextWithoutNotify puts the text back without firing onValueChanged, so Search is
            // not called again.
            _inputField.SetTextWithoutNotify(_inputField.text);
        }
        
        public void SetImage(ItemID itemID)
        {
            // The manifest is loaded here as well in case SetImage runs before Initialization.
            if (_inventoryItemManifest == null)
            {
                _inventoryItemManifest = Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest");
            }
            InventoryItemData item = _inventoryItemManifest.GetItem(itemID);
            // The Unity object truth test hides the preview when the manifest has no item for this
            // ID.
            if (item)
            {
                previewImage.enabled         = true;
                previewImage.sprite          = item.sprite;
                previewImage.preserveAspect = true;
            }
            else
            {
                previewImage.enabled = false;
            }
        }

        public void SetActive(bool isOn)
        {
            gameObject.SetActive(isOn);
        }
        
        private void OnInsert()
        {
            
        }

        private void OnSave()
        {
            // Each placed shelf item is stored with its local transform under its ParentGuiID, and
            // null entries are skipped.
            foreach (var shelf in _eaManager.ListItemShow)
            {
                if(shelf == null)
                    continue;
                _itemShowArmoryManifest.UpdateItemsShowShelf(new ItemShowArmoryData()
                {
                    itemID = shelf.ItemID,
                    position = shelf.transform.localPosition,
                    rotation = shelf.transform.localRotation,
                    scale    = shelf.transform.localScale
                }, shelf.ParentGuiID);
            }
        }
        
        void Update()
        {
        }
    }
}
