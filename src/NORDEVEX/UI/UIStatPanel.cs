using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
    /// <summary>
    /// The character's stats as rows of StatValue, grouped with spacers; the screen builds the rows
    /// from the StatManifest, then this panel keeps their values, flickers and highlights current.
    /// </summary>
    public class UIStatPanel : MonoBehaviour
    {
        [SerializeField] protected StatValue statValuePrefab;
        [SerializeField] protected RectTransform container;

        protected readonly List<StatValue> _statValues = new List<StatValue>();
        protected UIDescriptionStatManager _descriptionManager;
        private IInventoryManager _inventoryManager;
        private bool _initialized;

        protected RectTransform Container => container != null ? container : (RectTransform)transform;

        public void Initialization()
        {
            if (_initialized) return;
            _initialized = true;
            _descriptionManager = GetComponent<UIDescriptionStatManager>();
        }

        public void ClearContents()
        {
            _descriptionManager?.CleanStatValues();
            _statValues.Clear();
            RGUtility.ClearChildren(Container);
        }

        public void CreateStatValue(StructStatValue stat, object value)
        {
            var row = Instantiate(statValuePrefab, Container);
            row.Setup(stat, value, _descriptionManager);
            _statValues.Add(row);
            _descriptionManager?.AddStatValue(row);
        }

        public void CreateSpace(int height)
        {
            var space = new GameObject("Space", typeof(RectTransform), typeof(LayoutElement));
            space.transform.SetParent(Container, false);
            space.GetComponent<LayoutElement>().minHeight = height;
        }

        /// <summary>
        /// Every row but the two health rows takes its value from the stat's key; the health rows
        /// read the live values from CharacterManager.
        /// </summary>
        public void UpdateStatValue(CharacterStat characterStat)
        {
            if (characterStat == null) return;
            var statDict = CharacterStat.GetListStat(characterStat);
            foreach (var row in _statValues)
            {
                if (row._ID == "currentHealth" || row._ID == "maxHealth") continue;
                if (statDict.TryGetValue(row._ID, out var value))
                {
                    row.SetValue(value);
                }
            }

            UpdateCurrentHealth();
            UpdateMaxHealth();
        }

        public void UpdateCurrentHealth()
        {
            SetRowValue("currentHealth", Mathf.Floor(CharacterManager.Instance.Health).ToString());
        }

        public void UpdateMaxHealth()
        {
            SetRowValue("maxHealth", Mathf.Floor(CharacterManager.Instance.MaxHealth).ToString());
        }

        public void SetStatFlicker(string id)
        {
            _statValues.Find(x => x._ID == id)?.Flicker();
        }

        /// <summary>
        /// Lights the rows of every stat the item's powerups (its own and the ones the grid gives
        /// it) change.
        /// </summary>
        public void HighlightItemAffectedStats(InstancedItem item)
        {
            if (_descriptionManager == null || item == null) return;
            _inventoryManager ??= CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            var statIDs = _inventoryManager.GetAllPowerUpOfItem(item)
                .Select(x => x.powerupStatID).Distinct().ToList();
            _descriptionManager.ClearItemModifiedStatsHighlight();
            _descriptionManager.HighlightItemModifiedStats(statIDs);
        }

        public void ClearHighlightItemAffectedStats()
        {
            _descriptionManager?.ClearItemModifiedStatsHighlight();
        }

        private void SetRowValue(string id, object value)
        {
            _statValues.Find(x => x._ID == id)?.SetValue(value);
        }
    }
}
